/*
 * Builds and draws a stats panel for the asset open in the creator, estimates a fair unit cost
 * from vanilla units, starts test fights, and closes smoke-test runs. BuildStatRows fills
 * key/value rows for the asset. DrawStats caches those rows and rebuilds them when the asset, type
 * or undo count changes, or after a quarter second, then lays them out with DrawRowPanel.
 * UnitValue and WeaponDps rate a unit; SuggestedCost compares that rating against vanilla units
 * and keeps its reference data in static fields between calls. StartTest spawns red and blue lines
 * of fighters and enters battle state; TrackSide, AliveCount and DamageDealt read those side
 * lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using TFBGames;
using Landfall.TABS;
using Landfall.TABS.GameState;
using GarneNo.Database;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GarneNo
{
    public partial class MC_EditorTools : MonoBehaviour
    {
        /// <summary>
        /// Ends the current smoke run and reports on it. It restores the slow-motion value and host
        /// powers saved before the run, writes the report to a timestamped file, and tells the user
        /// how many items ran and how many had problems.
        /// </summary>
        internal void FinishSmoke(string why)
        {
            // Returns at once when no run is active, so a second call does nothing.
            if (!smokeRunning) return;
            smokeRunning = false;
            smokeItemRunning = false;
            smokeBlueprint = null;
            // A test fight still in progress is stopped before slow motion and the powers are
            // restored.
            if (testRunning) StopTest(false);
            slowMo = smokeSlowMoBefore;
            RestorePowers(smokeHost, smokePowersBefore);
            // smokeIndex counts the items already run, so a run stopped early reports, for
            // example, "4 of 10 run".
            smokeReport.AppendLine("Ended: " + why + ". " + smokeIndex + " of " + smokeQueue.Count + " run, " + smokeProblems + " with problems.");
            // The yyyyMMdd_HHmmss stamp makes report names sort by time; two runs ending in the
            // same second would share one name.
            string path = Path.Combine(MC_Debug.Folder, "smoke_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
            // If creating the folder or writing the file fails, only a warning is logged; the
            // messages below still show the path.
            try { Directory.CreateDirectory(MC_Debug.Folder); File.WriteAllText(path, smokeReport.ToString()); }
            catch (Exception e) { Debug.LogWarning("UC++ : smoke report: " + e.Message); }
            Debug.Log("UC++ smoke test " + why + ": " + smokeIndex + " run, " + smokeProblems + " with problems, report " + path);
            MC_Debug.Crumb("smoke", "smoke test " + why + ", " + smokeProblems + " problems");
            MCCreator._instance.Message_OK("Smoke test " + why + ": " + smokeIndex + " of " + smokeQueue.Count + " run, " + smokeProblems + " with errors, hangs or low frame rates.\n\nReport: " + path);
        }

        /// <summary>
        /// Puts smoke progress in front of a status line while a run is active, for example "Smoke
        /// test 3/10 (1 problems, ...): name" when smokeIndex is 2. Outside a run, or once the
        /// index is past the end of the queue, the line comes back unchanged.
        /// </summary>
        internal string SmokeLine(string line)
        {
            if (!smokeRunning || smokeQueue == null || smokeIndex >= smokeQueue.Count) return line;
            return "Smoke test " + (smokeIndex + 1) + "/" + smokeQueue.Count + " (" + smokeProblems + " problems, Ctrl+Shift+F10 stops): " + smokeQueue[smokeIndex].Name + "   " + line;
        }

        /// <summary>
        /// Fills rows for the active asset and returns the panel title. The title is null when the
        /// asset does not match the requested type. Any exception clears the rows filled so far and
        /// returns null, so DrawStats then draws nothing.
        /// </summary>
        private string BuildStatRows(AssetType type, List<KeyValuePair<string, string>> rows)
        {
            string title = null;
            try {
            object asset = MCCreatorController._instance.ActiveAsset;
            if (type == AssetType.UNIT && asset is UnitBlueprint) {
                var u = (UnitBlueprint)asset;
                title = "UNIT STATS";
                rows.Add(Row("Cost", u.GetUnitCost(true).ToString()));
                rows.Add(Row("Health", u.health.ToString("0.#")));
                rows.Add(Row("Weight", u.massMultiplier.ToString("0.##") + "x"));
                rows.Add(Row("Size", u.sizeMultiplier.ToString("0.##") + "x"));
                // A multiplier of zero is treated as 1, so an unset field neither zeroes damage
                // nor divides the cooldown by zero.
                float ra = u.attackSpeedMultiplier == 0f ? 1f : u.attackSpeedMultiplier;
                float rd = u.damageMultiplier == 0f ? 1f : u.damageMultiplier;
                AddWeaponRows(rows, "Right", u.RightWeapon, ra, rd);
                AddWeaponRows(rows, "Left", u.LeftWeapon, ra, rd);
                // Counts the objectsToSpawnAsChildren entries; a null array counts as 0.
                int extra = u.objectsToSpawnAsChildren != null ? u.objectsToSpawnAsChildren.Length : 0;
                rows.Add(Row("Abilities", extra.ToString()));
                foreach (string power in MC_UnitPowerStore.Summary(u)) rows.Add(Row("Power", power));
                // The fair-cost row appears only when SuggestedCost finds a price. The suffix
                // shows whether WithAbilities changed that price.
                int suggested = SuggestedCost(u);
                if (suggested > 0) {
                    int withExtras = MC_AbilityEd.WithAbilities(u, suggested);
                    rows.Add(Row("Fair cost", "~" + withExtras + (withExtras != suggested ? " (abilities included)" : " (similar vanilla units)")));
                }
            } else if (type == AssetType.WEAPON && asset is GameObject) {
                title = "WEAPON STATS";
                // An empty side gives the rows no prefix and skips the "none" row. Multipliers of
                // 1 show the weapon's own figures.
                AddWeaponRows(rows, "", (GameObject)asset, 1f, 1f);
            } else if (type == AssetType.PROJECTILE && asset is GameObject) {
                title = "PROJECTILE STATS";
                var root = (GameObject)asset;
                // Passing true also finds components on inactive children.
                ProjectileHit hit = root.GetComponentInChildren<ProjectileHit>(true);
                if (hit != null) {
                    rows.Add(Row("Damage", hit.damage.ToString("0.#")));
                    rows.Add(Row("Force", hit.force.ToString("0.#")));
                    rows.Add(Row("Hits", hit.allowedHits.ToString()));
                    rows.Add(Row("Hit effects", (hit.objectsToSpawn != null ? hit.objectsToSpawn.Length : 0).ToString()));
                }
                MoveTransform move = root.GetComponentInChildren<MoveTransform>(true);
                if (move != null) {
                    // Speed is the length of the selfImpulse vector, whatever its direction.
                    rows.Add(Row("Speed", move.selfImpulse.magnitude.ToString("0.#")));
                    rows.Add(Row("Gravity", move.gravity.ToString("0.#")));
                }
                MC_ChainLightning chain = root.GetComponent<MC_ChainLightning>();
                if (chain != null) {
                    float total = 0f, dmg = chain.damage;
                    // Each jump deals the previous damage times falloff. For example, damage 100,
                    // falloff 0.5 and 3 jumps give 100+50+25 = 175. Zero jumps give 0.
                    for (int i = 0; i < chain.jumps; i++) { total += dmg; dmg *= chain.falloff; }
                    rows.Add(Row("Chain damage", "up to " + total.ToString("0") + " over " + chain.jumps + " jumps"));
                }
                MC_Pierce pierce = root.GetComponent<MC_Pierce>();
                if (pierce != null && hit != null) {
                    float total = 0f, dmg = hit.damage;
                    // Each pierced unit takes the previous damage times (1 - damageFalloff), and
                    // the loop runs at least once. For example, damage 40, falloff 0.5 and count 3
                    // give 40+20+10 = 70.
                    for (int i = 0; i < Mathf.Max(1, pierce.pierceCount); i++) { total += dmg; dmg *= 1f - pierce.damageFalloff; }
                    rows.Add(Row("Pierce damage", "up to " + total.ToString("0") + " over " + pierce.pierceCount + " units"));
                }
                MC_DelayedDetonation det = root.GetComponent<MC_DelayedDetonation>();
                if (det != null) rows.Add(Row("Detonation", det.damage.ToString("0") + " dmg, " + det.radius.ToString("0.#") + " m"));
                MC_HazardZone haz = root.GetComponent<MC_HazardZone>();
                // Total hazard damage is the rate times the duration; 10 per second for 5 s shows
                // 50.
                if (haz != null) rows.Add(Row("Hazard zone", (haz.damagePerSecond * haz.duration).ToString("0") + " dmg over " + haz.duration.ToString("0.#") + " s"));
                foreach (string label in MC_ProjectileBehaviours.EnabledLabels(root)) rows.Add(Row("Behaviour", label));
            }
            } catch (Exception) { rows.Clear(); return null; }
            return title;
        }

        /// <summary>
        /// Draws the stats panel, rebuilding the cached rows only when needed. The panel's right
        /// edge is the nearer of 24 px from the screen edge or 8 px left of GuiRight. Its top is
        /// fixed at 110 and its bottom comes from StatsBottom.
        /// </summary>
        internal void DrawStats(AssetType type, float width)
        {
            object asset = MCCreatorController._instance.ActiveAsset;
            // Rows are rebuilt on a new asset or type, a changed undo count, or after 0.25 s of
            // unscaled time. Edits that skip undo still show within a quarter second, and slow
            // motion does not delay the refresh.
            if (statsRows == null || statsAsset != asset || statsType != type || statsUndo != MC_Undo.Count || Time.unscaledTime - statsAt >= 0.25f) {
                statsRows = new List<KeyValuePair<string, string>>();
                statsTitle = BuildStatRows(type, statsRows);
                statsAsset = asset;
                statsType = type;
                statsUndo = MC_Undo.Count;
                statsAt = Time.unscaledTime;
            }
            List<KeyValuePair<string, string>> rows = statsRows;
            string title = statsTitle;
            // An empty or unmatched asset draws nothing, and neither does an arena that holds the
            // slot.
            if (title == null || rows.Count == 0) return;
            if (arenaSlotTaken) return;
            float panelW = StatsPanelWidth(width);
            float panelRight = Mathf.Min(width - 24f, GuiRight - 8f);
            DrawRowPanel(panelRight - panelW, panelW, 110f, StatsBottom(), title, rows, ref statsScroll, "DPS is approximate (direct hits only)");
        }

        /// <summary>
        /// Panel width is the space between PanelRight and the right edge less 8, at least DetailH
        /// and at most 430. The right-edge formula must match the one in DrawStats, or the panel
        /// will not line up.
        /// </summary>
        internal static float StatsPanelWidth(float width)
        {
            float panelRight = Mathf.Min(width - 24f, GuiRight - 8f);
            return Mathf.Min(430f, Mathf.Max(DetailH, panelRight - PanelRight - 8f));
        }

        /// <summary>
        /// Lays out a titled two-column panel and returns its rectangle. The key column is 42% of
        /// the width, clamped to 100–190; w 300 gives 126. The header takes 50 px. When the rows,
        /// footer, header and CardGap are taller than bottom minus top, a scroll view is used and
        /// the panel height is capped at that space.
        /// </summary>
        internal Rect DrawRowPanel(float x, float w, float top, float bottom, string title, List<KeyValuePair<string, string>> rows, ref Vector2 scrollPos, string footer)
        {
            float keyW = Mathf.Clamp(w * 0.42f, 100f, 190f);
            GUIStyle valueWrap = MC_GuiCache.Derived("stats.value", uiValue, delegate(GUIStyle v) { v.wordWrap = true; v.clipping = TextClipping.Clip; });
            GUIStyle keyStyle = MC_GuiCache.Derived("stats.key", uiLabel, delegate(GUIStyle k) { k.alignment = TextAnchor.UpperRight; });
            float valW = w - keyW - 18f;
            // The content is measured up front so a panel that fits is drawn without a scroll view.
            const float footerRow = 24f;
            float footerH = footer != null ? footerRow : 6f;
            float rowsH = StatsContentHeight(rows, valueWrap, valW) + footerH;
            bool scroll = 50f + rowsH + CardGap > bottom - top;
            // With a scroll bar the value column is 18 px narrower. Wrapped text can grow taller,
            // so the height is measured again.
            if (scroll) rowsH = StatsContentHeight(rows, valueWrap, w - keyW - 36f) + footerH;
            float panelH = Mathf.Min(50f + rowsH + CardGap, bottom - top);
            Rect r = new Rect(x, top, w, panelH);
            Block(r);
            GUI.Box(r, GUIContent.none, uiBox);
            GUI.Label(new Rect(r.x + 16, r.y + CardGap, w - 32, 32), title, uiHeader);
            float valueW = w - keyW - (scroll ? 36f : 18f);
            // The row area starts 50 px down, below the title.
            Rect area = new Rect(r.x, r.y + 50, w, panelH - 56);
            float y = 0f;
            if (scroll) {
                scrollPos = MC_Pad.BeginScroll(area, scrollPos, new Rect(0, 0, w - ToolGroupGap, rowsH));
            } else {
                MC_Pad.BeginGroup(area);
            }
            foreach (KeyValuePair<string, string> kv in rows) {
                // Each row is at least 28 px high and grows with the wrapped value, followed by a
                // 2 px gap. StatsContentHeight uses the same rule.
                float vh = Mathf.Max(28f, valueWrap.CalcHeight(new GUIContent(kv.Value), valueW));
                GUI.Label(new Rect(8, y + 4, keyW - 8, 28), kv.Key, keyStyle);
                GUI.Label(new Rect(keyW + 2, y, valueW, vh), kv.Value, valueWrap);
                y += vh + 2;
            }
            if (footer != null) GUI.Label(new Rect(16, y, w - 32, footerRow), footer, uiSmallLabel());
            // Closes whichever of the scroll view or group was opened above.
            if (scroll) MC_Pad.EndScroll(); else MC_Pad.EndGroup();
            return r;
        }

        /// <summary>
        /// Adds up row heights with the same rule as the drawing loop. If the two disagree, the
        /// scroll decision and the scroll content size come out wrong.
        /// </summary>
        private float StatsContentHeight(List<KeyValuePair<string, string>> rows, GUIStyle value, float valW)
        {
            float y = 0f;
            foreach (KeyValuePair<string, string> kv in rows) y += Mathf.Max(28f, value.CalcHeight(new GUIContent(kv.Value), valW)) + 2;
            return y;
        }

        /// <summary>
        /// Gives the lowest y the stats panel may reach. It sits 48 px higher when a gizmo mode is
        /// active on a unit.
        /// </summary>
        internal float StatsBottom()
        {
            float bottom = StackY - 152f - tabsExtra;
            if (MC_Ed2Gizmo.Mode != 0 && MCCreatorController._instance.ActiveAsset is UnitBlueprint) bottom -= 48;
            return bottom - CardGap;
        }

        /// <summary>
        /// Created on first use and kept in smallLabel: a copy of uiValue at 14 px in light grey.
        /// </summary>
        internal GUIStyle uiSmallLabel()
        {
            return smallLabel != null ? smallLabel : (smallLabel = new GUIStyle(uiValue) { fontSize = 14, normal = { textColor = new Color(0.85f, 0.85f, 0.85f) } });
        }
        /// <summary>
        /// Rates a unit as the geometric mean of its health and the DPS of both weapons, each
        /// floored at 1. Health 400 and DPS 25 give sqrt(10000) = 100.
        /// </summary>
        internal static float UnitValue(UnitBlueprint unit)
        {
            float am = unit.attackSpeedMultiplier == 0f ? 1f : unit.attackSpeedMultiplier;
            float dm = unit.damageMultiplier == 0f ? 1f : unit.damageMultiplier;
            float dps = WeaponDps(unit.RightWeapon, am, dm) + WeaponDps(unit.LeftWeapon, am, dm);
            return Mathf.Sqrt(Mathf.Max(1f, unit.health) * Mathf.Max(1f, dps));
        }

        /// <summary>
        /// Uses the same DPS formula as AddWeaponRows without building rows; keep the two in step.
        /// A missing Weapon means a 1 s cooldown. A weapon that is neither ranged nor melee, or a
        /// null weapon, scores 0.
        /// </summary>
        internal static float WeaponDps(GameObject weapon, float atkMult, float dmgMult)
        {
            if (weapon == null) return 0f;
            Weapon w = weapon.GetComponentInChildren<Weapon>(true);
            float cd = (w != null ? w.internalCooldown : 1f) / Mathf.Max(0.01f, atkMult);
            RangeWeapon rw = weapon.GetComponentInChildren<RangeWeapon>(true);
            CollisionWeapon cw = weapon.GetComponentInChildren<CollisionWeapon>(true);
            if (rw != null) {
                ProjectileHit hit = rw.ObjectToSpawn != null ? rw.ObjectToSpawn.GetComponentInChildren<ProjectileHit>(true) : null;
                float dmg = (hit != null ? hit.damage : 0f) * dmgMult * Mathf.Max(1, rw.numberOfObjects);
                // With a magazine, DPS is the magazine's damage over the time to fire it plus the
                // reload. Damage 20, magazine 5, cooldown 0.5 and reload 2.5 give 100/(2.5+2.5) =
                // 20.
                if (rw.magSize > 1) return dmg * rw.magSize / Mathf.Max(0.01f, rw.magSize * cd + rw.reloadTime);
                return dmg / Mathf.Max(0.01f, cd);
            }
            if (cw != null) return cw.damage * dmgMult / Mathf.Max(0.01f, cd);
            return 0f;
        }

        /// <summary>
        /// Suggests a cost rounded to the nearest 10, or 0 when none can be found or anything
        /// throws. The first call caches (log value, cost) pairs for vanilla units that have a
        /// right weapon and cost 50–5000. With five or more such pairs, the median cost of the five
        /// closest in log value is used. Otherwise a log-log line fitted once and cached in
        /// costFitA/costFitB sets the price.
        /// </summary>
        internal static int SuggestedCost(UnitBlueprint unit)
        {
            try {
                if (vanillaValues == null) {
                    vanillaValues = new List<KeyValuePair<float, float>>();
                    foreach (IDatabaseEntity entry in MC_DatabaseMaster._instance.db.UnitList) {
                        UnitBlueprint u = entry as UnitBlueprint;
                        if (u == null || !MC_DatabaseMaster._instance.IsVanilla(u.Entity.GUID) || u.RightWeapon == null) continue;
                        float c = u.GetUnitCost(true);
                        if (c < 50f || c > 5000f) continue;
                        vanillaValues.Add(new KeyValuePair<float, float>(Mathf.Log(Mathf.Max(1f, UnitValue(u))), c));
                    }
                }
                // With at least five vanilla units, the middle cost of the five closest in value sets the price.
                if (vanillaValues.Count >= 5) {
                    float mine = Mathf.Log(Mathf.Max(1f, UnitValue(unit)));
                    List<KeyValuePair<float, float>> byValue = new List<KeyValuePair<float, float>>(vanillaValues);
                    // Sorts a copy, so the cached list keeps its order.
                    byValue.Sort(delegate(KeyValuePair<float, float> a, KeyValuePair<float, float> b) { return Mathf.Abs(a.Key - mine).CompareTo(Mathf.Abs(b.Key - mine)); });
                    List<float> costs = new List<float>();
                    for (int i = 0; i < 5; i++) costs.Add(byValue[i].Value);
                    costs.Sort();
                    // Median of five: costs 120, 90, 200, 150 and 110 sort to 90, 110, 120, 150,
                    // 200, which gives 120.
                    return Mathf.RoundToInt(costs[2] / 10f) * 10;
                }
                if (float.IsNaN(costFitA)) {
                    List<float> lv = new List<float>(), lc = new List<float>();
                    foreach (IDatabaseEntity entry in MC_DatabaseMaster._instance.db.UnitList) {
                        UnitBlueprint u = entry as UnitBlueprint;
                        if (u == null || !MC_DatabaseMaster._instance.IsVanilla(u.Entity.GUID) || u.RightWeapon == null) continue;
                        float c = u.GetUnitCost(true);
                        float v = UnitValue(u);
                        if (c < 50f || c > 10000f || v <= 1f) continue;
                        lv.Add(Mathf.Log(v));
                        lc.Add(Mathf.Log(c));
                    }
                    // With fewer than five usable units, costFitA is set to 0. The NaN check then
                    // stops the fit from being tried again, and every later call returns 0.
                    if (lv.Count < 5) { costFitA = 0f; return 0; }
                    float mv = 0f, mc = 0f;
                    for (int i = 0; i < lv.Count; i++) { mv += lv[i]; mc += lc[i]; }
                    mv /= lv.Count; mc /= lv.Count;
                    float num = 0f, den = 0f;
                    for (int i = 0; i < lv.Count; i++) { num += (lv[i] - mv) * (lc[i] - mc); den += (lv[i] - mv) * (lv[i] - mv); }
                    // The slope is the covariance over the variance of the log values, clamped to
                    // 0.3–3. It is 1 when all values are equal.
                    costFitB = den > 0f ? Mathf.Clamp(num / den, 0.3f, 3f) : 1f;
                    costFitA = mc - costFitB * mv;
                    MC_Log.Info("UC++ fair cost fit over " + lv.Count + " units: cost = " + Mathf.Exp(costFitA).ToString("0.00") + " x value^" + costFitB.ToString("0.00"));
                }
                if (costFitA == 0f) return 0;
                // cost = exp(A + B·ln value). A = 2, B = 1 and value e³ give exp(5) ≈ 148.4, which
                // rounds to 150.
                float suggested = Mathf.Exp(costFitA + costFitB * Mathf.Log(UnitValue(unit)));
                return Mathf.RoundToInt(suggested / 10f) * 10;
            } catch (Exception) { return 0; }
        }

        internal static KeyValuePair<string,string> Row(string key, string value) { return new KeyValuePair<string,string>(key, value); }
        /// <summary>
        /// Adds weapon, damage, DPS, range and cooldown rows, prefixed by side. A null weapon adds
        /// only a "none" row, and only when a side is given. The cooldown is divided by the attack
        /// multiplier: 1.2 s at ×2 shows 0.6 s. When both ranged and collision components exist,
        /// the ranged figures are used.
        /// </summary>
        internal static void AddWeaponRows(List<KeyValuePair<string, string>> rows, string side, GameObject weapon, float atkMult, float dmgMult)
        {
            string prefix = side == "" ? "" : side + " ";
            if (weapon == null) { if (side != "") rows.Add(Row(prefix + "weapon", "none")); return; }
            Weapon baseWeapon = weapon.GetComponentInChildren<Weapon>(true);
            float cooldown = (baseWeapon != null ? baseWeapon.internalCooldown : 1f) / Mathf.Max(0.01f, atkMult);
            float range = baseWeapon != null ? baseWeapon.maxRange : 0f;
            RangeWeapon rw = weapon.GetComponentInChildren<RangeWeapon>(true);
            CollisionWeapon cw = weapon.GetComponentInChildren<CollisionWeapon>(true);
            float dmgPer = 0f, dps = 0f;
            if (rw != null) {
                ProjectileHit hit = rw.ObjectToSpawn != null ? rw.ObjectToSpawn.GetComponentInChildren<ProjectileHit>(true) : null;
                dmgPer = (hit != null ? hit.damage : 0f) * dmgMult;
                float perShot = dmgPer * Mathf.Max(1, rw.numberOfObjects);
                if (rw.magSize > 1) {
                    float magTime = rw.magSize * cooldown + rw.reloadTime;
                    dps = (perShot * rw.magSize) / Mathf.Max(0.01f, magTime);
                } else {
                    dps = perShot / Mathf.Max(0.01f, cooldown);
                }
            } else if (cw != null) {
                dmgPer = cw.damage * dmgMult;
                dps = dmgPer / Mathf.Max(0.01f, cooldown);
            }
            string wtype = rw != null ? "ranged" : cw != null ? "melee" : "other";
            rows.Add(Row(prefix + "weapon", MC_Names.Pretty(MC_DatabaseMaster._instance.GetDisplayNameFromItem(weapon, AssetType.WEAPON)) + " (" + wtype + ")"));
            // Damage is per projectile, with "xN" added when a shot fires several.
            rows.Add(Row(prefix + "damage", dmgPer.ToString("0.#") + (rw != null && rw.numberOfObjects > 1 ? " x" + rw.numberOfObjects : "")));
            rows.Add(Row(prefix + "DPS", "~" + dps.ToString("0.#")));
            rows.Add(Row(prefix + "range", range.ToString("0.#")));
            rows.Add(Row(prefix + "cooldown", cooldown.ToString("0.##") + "s"));
        }

        /// <summary>
        /// Writes the suggested cost, abilities included and clamped to 1–65000, into the unit's
        /// custom cost and turns custom cost on. When no price is found, the user is told and the
        /// unit is left unchanged. Exceptions are only logged.
        /// </summary>
        internal void SetFairCost(UnitBlueprint unit)
        {
            try {
                int suggested = SuggestedCost(unit);
                if (suggested <= 0) { MCCreator._instance.Message_OK("No fair cost could be worked out for this unit yet."); return; }
                int withExtras = MC_AbilityEd.WithAbilities(unit, suggested);
                int final = Mathf.Clamp(withExtras, 1, 65000);
                unit.useCustomCost = true;
                unit.customCost = final;
                RequestPanelRedraw();
                MC_Banner.Show("Cost set to " + final, new Color(1f, 0.85f, 0.30f));
            } catch (Exception e) {
                Debug.LogWarning("UC++ : fair cost failed: " + e.Message);
            }
        }

        /// <summary>
        /// True only when an asset is open and it is a unit, weapon or projectile.
        /// </summary>
        internal bool CanTest
        {
            get
            {
                AssetType type = CurrentAssetType;
                if (MCCreatorController._instance.ActiveAsset == null) return false;
                switch (type) {
                    case AssetType.UNIT:
                    case AssetType.WEAPON:
                    case AssetType.PROJECTILE:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Starts a test fight. The one-shot melee-range flag is read and cleared, any previous
        /// test is stopped, and the smoke blueprint is used in place of a built one when set. Setup
        /// failure shows a message before anything spawns. Units already in the scene are listed
        /// before spawning, so the list holds none of the fighters.
        /// </summary>
        public void StartTest()
        {
            bool measure = meleeRangeNext;
            meleeRangeNext = false;
            StopTest(false);
            EndSwingPreview();
            if (measure || (dummies && CurrentAssetType == AssetType.WEAPON)) MC_MeleeRange.Begin();
            ClearFx();
            UnitBlueprint player;
            try {
                player = smokeBlueprint ?? BuildTestBlueprint();
                MC_FightReadout.Begin(player);
            } catch (Exception e) {
                Debug.LogError("UC++ test setup failed: " + e);
                player = null;
            }
            if (player == null) {
                MCCreator._instance.Message_OK("Couldn't set up a test fight for this item."); return;
            }
            MCModelViewer._instance.ClearDisplay();
            unitsBeforeTest.Clear();
            MC_TestCleanup.Snapshot();
            foreach (Unit existing in Object.FindObjectsOfType<Unit>()) {
                if (existing != null) unitsBeforeTest.Add(existing.gameObject);
            }
            try {
                bool ranged = player.RightWeapon != null && player.RightWeapon.GetComponentInChildren<RangeWeapon>(true) != null;
                // Modes 1–3 place each side 4, 9 or 16 m from the centre. Any other mode uses 14 m
                // when the right weapon is ranged and 6 m otherwise.
                float gap = distanceMode == 1 ? 4f : distanceMode == 2 ? 9f : distanceMode == 3 ? 16f : (ranged ? 14f : 6f);
                UnitBlueprint enemy = ChooseEnemy(player);
                // Balance runs set their own side sizes; plain tests use testSize for both sides.
                int nRed = balanceRunning ? balanceRed : testSize;
                int nBlue = balanceRunning ? balanceBlue : testSize;
                redSide.Clear();
                blueSide.Clear();
                for (int i = 0; i < Mathf.Max(nRed, nBlue); i++) {
                    // Each line is centred on z = 0 with 2.5 m spacing; three units stand at -2.5,
                    // 0 and 2.5. The loop runs to the larger count, and the smaller side spawns
                    // nothing for the extra indices.
                    float offset = (i - (nRed - 1) / 2f) * 2.5f;
                    float offset2 = (i - (nBlue - 1) / 2f) * 2.5f;
                    GameObject[] he = i < nRed ? player.Spawn(new Vector3(-gap, 0f, offset), Quaternion.LookRotation(Vector3.right), Team.Red) : null;
                    GameObject[] foe = i < nBlue ? enemy.Spawn(new Vector3(gap, 0f, offset2), Quaternion.LookRotation(Vector3.left), Team.Blue) : null;
                    if (he != null) fighters.AddRange(he);
                    if (foe != null) fighters.AddRange(foe);
                    TrackSide(he, redSide);
                    TrackSide(foe, blueSide);
                    // Dummy components go only on blue units in plain tests, not in balance or
                    // arena runs.
                    if (dummies && !balanceRunning && !arenaRunning && foe != null) {
                        foreach (GameObject dummy in foe) if (dummy != null && dummy.GetComponent<Unit>() != null) dummy.AddComponent<MC_TestDummy>();
                    }
                }
                MC_CombatHooks.Install();
                testResult = null;
                sideOutSince = -1f;
                testStartTime = Time.time;
                lastFrameSize = 0f;
                Time.timeScale = slowMo;
                ServiceLocator.GetService<GameStateManager>().EnterBattleState();
                // testRunning is set only after spawning and battle-state entry succeed. Any
                // exception before that goes to StopTest(true) below.
                testRunning = true;
                MCModelViewer._instance.displayItemType = MCModelViewer.DisplayItemType.UNIT;
                MCModelViewer._instance.DisplayModel_SpawnedList = new List<GameObject>(fighters);
                MCModelViewer._instance.DisplayModel_SetupCamAndScript();
            } catch (Exception e) {
                Debug.LogError("UC++ test fight failed: " + e);
                StopTest(true);
                MCCreator._instance.Message_OK("Test fight failed: " + e.Message);
            }
        }

        /// <summary>
        /// Adds the Unit component of each spawned object to side. Null arrays, null objects and
        /// objects without a Unit are skipped.
        /// </summary>
        internal static void TrackSide(GameObject[] spawned, List<Unit> side)
        {
            if (spawned == null) return;
            foreach (GameObject unit in spawned) {
                Unit u = unit != null ? unit.GetComponent<Unit>() : null;
                if (u != null) side.Add(u);
            }
        }

        /// <summary>
        /// Counts units that still exist, have data and are not marked Dead. Destroyed Unity
        /// objects compare equal to null and are not counted.
        /// </summary>
        internal static int AliveCount(List<Unit> side)
        {
            int n = 0;
            foreach (Unit unit in side) {
                if (unit != null && unit.data != null && !unit.data.Dead) n++;
            }
            return n;
        }

        /// <summary>
        /// Sums damageDealt over units that still exist; destroyed ones drop out of the total.
        /// </summary>
        internal static float DamageDealt(List<Unit> side)
        {
            float total = 0f;
            foreach (Unit unit in side) if (unit != null) total += unit.damageDealt;
            return total;
        }
    }
}
