/*
 * Adds auto-balance finishing, the in-battle summary panel, host setup and teardown, the per-frame
 * update and the shared IMGUI styles to the editor-tools component. EnsureHost builds one
 * persistent host object carrying this component, and Awake publishes it as Instance. Each frame
 * Update runs the time-scale watchdog. While the editor canvas is visible it drives the preview,
 * test, balance and ability tools; when the canvas hides it restores time, cursor and input and
 * shuts those tools down. Panels register their rectangles with Block, MouseOverTools tests the
 * pointer against them, and GuardPanelClicks uses that test to pause the EventSystem so clicks on
 * a panel do not reach the game UI underneath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using GarneNo.Helpers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarneNo
{
    public partial class MC_EditorTools : MonoBehaviour
    {
        /// <summary>
        /// Sets the fair cost to the geometric mean of the balance bounds, rounded to the nearest
        /// 10 and clamped to 10..65000. For example, lo 150 and hi 260 give sqrt(39000) ≈ 197.5,
        /// then 19.75 rounds to 20, so the cost is 200. The unit is held in a local, and the old
        /// cost is read before CancelBalance runs and before the custom cost is written, so newCost
        /// is the cost from before balancing.
        /// </summary>
        internal void FinishBalance()
        {
            var u = balanceUnit;
            int newCost = (int)u.GetUnitCost(true);
            float geo = Mathf.Sqrt(balanceLo * balanceHi);
            int fair = Mathf.Clamp(Mathf.RoundToInt(geo / 10f) * 10, 10, 65000);

            CancelBalance();

            u.useCustomCost = true;
            u.customCost = fair;
            // The spawned-model list is swapped for an empty one before RefreshDisplay, so the
            // refresh starts with no earlier models recorded.
            MCModelViewer._instance.DisplayModel_SpawnedList = new List<GameObject>();
            MCModelViewer._instance.RefreshDisplay();
            RequestPanelRedraw();
            testResult = "Auto balance: cost " + newCost + " -> " + fair;
            MC_Debug.Crumb("balance", testResult);
            MC_Banner.Show("Fair cost " + fair, new Color(1f, 0.85f, 0.30f));

            MCCreator._instance.Message_OK(
                "Auto balance set the cost from " + newCost + " to " + fair + ".\n\n" + string.Join("\n", balanceLog.ToArray())
                + "\n\nFights are random, so running it again can give a slightly different number. REVERT puts the old cost back.");
        }

        /// <summary>
        /// Puts the balance status in front of the fight line only while a balance run is active;
        /// otherwise the line comes back unchanged.
        /// </summary>
        internal string BalanceLine(string fightLine)
        {
            if (!balanceRunning) return fightLine;
            return balanceStatus + "   " + fightLine;
        }

        /// <summary>
        /// Builds the label/value rows for the summary panel from the blueprint's weapons, its 32
        /// ability slots, its passive lines and a suggested cost.
        /// </summary>
        internal List<KeyValuePair<string, string>> SummaryRows(UnitBlueprint unit)
        {
            var rows = new List<KeyValuePair<string, string>>();
            // A zero multiplier is read as 1, so an unset value does not make the weapon damage
            // per second zero.
            float ias = unit.attackSpeedMultiplier == 0f ? 1f : unit.attackSpeedMultiplier;
            float dm = unit.damageMultiplier == 0f ? 1f : unit.damageMultiplier;
            float dps = WeaponDps(unit.RightWeapon, ias, dm) + WeaponDps(unit.LeftWeapon, ias, dm);

            rows.Add(Row("Cost / health", unit.GetUnitCost(true) + " gold, " + unit.health.ToString("0") + " HP"));
            rows.Add(Row("Weapon damage", "~" + dps.ToString("0.#") + " per second"));

            float abilityDps = 0f;
            var spotsAll = new List<string>();
            // Ability settings are stored under keys "ab1" to "ab32" plus a field name, for
            // example "ab3.trigger".
            for (int slot = 1; slot <= 32; slot++)
            {
                string sfx = "ab" + slot;
                // A slot whose enabled flag reads false is skipped entirely, so it gets no row and
                // adds no damage or trigger.
                if (MC_UnitPowerStore.B(unit, sfx + ".enabled") == false) continue;

                var main = MC_AbilityEd.MainAction(unit, sfx);
                var trig = MC_AbilityCatalog.Trigger(MC_UnitPowerStore.I(unit, sfx + ".trigger"));

                var conds = new List<string>();
                int ci = MC_UnitPowerStore.I(unit, sfx + ".condition");
                // Only condition indexes from 1 to Length-1 add a phrase, so 0 and out-of-range
                // values add nothing. The value is formatted with the invariant culture so the
                // decimal mark does not depend on the locale.
                if (ci > 0 && ci < MC_AbilityCatalog.Conditions.Length)
                    conds.Add("only if " + MC_AbilityCatalog.Conditions[ci].ToLowerInvariant() + " " + MC_UnitPowerStore.F(unit, sfx + ".condValue").ToString("0.#", System.Globalization.CultureInfo.InvariantCulture));
                int tgt = MC_UnitPowerStore.I(unit, sfx + ".target");
                if (tgt > 0 && tgt < MC_AbilityCatalog.Targets.Length)
                    conds.Add("at " + MC_AbilityCatalog.Targets[tgt].ToLowerInvariant());
                float chance = MC_UnitPowerStore.F(unit, sfx + ".chance");
                // Chance is shown only when it is strictly between 0 and 100; 0 and 100 or more
                // add no text.
                if (chance > 0f && chance < 100f)
                    conds.Add(chance.ToString("0") + "% chance");
                if (MC_UnitPowerStore.B(unit, sfx + ".ultimate")) conds.Add("ultimate");
                if (MC_UnitPowerStore.F(unit, sfx + ".energy") > 0f) conds.Add(MC_UnitPowerStore.F(unit, sfx + ".energy").ToString("0") + " energy");
                int uses = MC_UnitPowerStore.I(unit, sfx + ".maxUses");
                if (uses > 0) conds.Add(uses + "x per battle");

                rows.Add(Row("Ability " + slot, MC_AbilityEd.Describe(unit, sfx) + (conds.Count > 0 ? "  (" + string.Join(", ", conds.ToArray()) + ")" : "")));

                // Damage this slot can deal, per second at most.
                float cd = trig.Name == "Every X seconds" ? MC_UnitPowerStore.F(unit, sfx + ".value") : trig.HasCooldown ? MC_UnitPowerStore.F(unit, sfx + ".cooldown") : 0f;
                // Counts only Attack actions that use an amount, have a cooldown above 0.2 s and
                // have unlimited uses. For example, amount 30, repeat 2 and cooldown 3 add 30*2/3
                // = 20 per second. A repeat of 0 counts as 1.
                if (main.Category == "Attack" && main.Uses_(AbUse.Amount) && cd > 0.2f && uses == 0)
                    abilityDps += MC_UnitPowerStore.F(unit, sfx + ".amount") * Mathf.Max(1, MC_UnitPowerStore.I(unit, sfx + ".repeat")) / cd;

                // Triggers named in TimerTriggers are left out, so this list holds only slots that
                // fire in response to something.
                if (!TimerTriggers.Contains(trig.Name)) spotsAll.Add(trig.Name.ToLowerInvariant() + " (" + slot + ")");
            }

            if (abilityDps > 0f)
                rows.Add(Row("Ability damage", "~" + abilityDps.ToString("0.#") + " per second (one target, if every cast hits)"));
            rows.Add(Row("Reacts to", spotsAll.Count > 0 ? string.Join(", ", spotsAll.ToArray()) : "nothing (only timers or none)"));
            // Warnings are collected in a second pass over all 32 slots, so they appear after the
            // ability rows and the damage and trigger rows.
            for (int slot = 1; slot <= 32; slot++)
                foreach (string w in SlotWarnings(unit, "ab" + slot))
                    rows.Add(Row("Warning (" + slot + ")", w));
            // Store summary lines that start with "Ability: " are dropped because the ability rows
            // above already describe them.
            foreach (string line in MC_UnitPowerStore.Summary(unit))
                if (!line.StartsWith("Ability: ")) rows.Add(Row("Passive", line));

            // A suggested cost of 0 or less adds no row; otherwise WithAbilities formats it for
            // display.
            int fair = SuggestedCost(unit);
            if (fair > 0) rows.Add(Row("Fair cost", "~" + MC_AbilityEd.WithAbilities(unit, fair) + " (estimate; AUTO BALANCE tests it)"));
            return rows;
        }

        /// <summary>
        /// Draws the summary as a right-hand scrolling panel. If building the rows throws, a single
        /// Error row holding the message is shown, so the panel still opens and can still be
        /// closed.
        /// </summary>
        internal void DrawSummary(UnitBlueprint unit, float width)
        {
            List<KeyValuePair<string, string>> rows;
            try { rows = SummaryRows(unit); }
            catch (Exception e) { rows = new List<KeyValuePair<string, string>> { Row("Error", e.Message) }; }

            float ww = 620f;
            float rowH = 30f;
            // The height is a 64 px frame plus 30 px per row, up to 620. For example, 10 rows give
            // 364 px, while 19 rows would give 634 and are capped, so the rest scrolls.
            float wh = Mathf.Min(620f, 64f + rows.Count * rowH);
            var r = new Rect(width - ww - 24f, 110f, ww, wh);
            // Registering the rectangle lets MouseOverTools treat the pointer over this panel as
            // over the tools.
            Block(r);
            GUI.Box(r, GUIContent.none, uiBox);
            GUI.Label(new Rect(r.x + 16f, r.y + 10f, ww - 120f, 32f), "IN BATTLE: " + MC_Names.Pretty(unit.Entity.Name).ToUpperInvariant(), uiHeader);
            if (MC_Pad.Button(new Rect(r.xMax - 90f, r.y + 12f, 74f, 30f), "CLOSE", uiButton)) summaryOpen = false;

            var view = new Rect(r.x, r.y + 50f, ww - 4f, wh - 56f);
            // The content is as tall as all the rows and narrower than the view, so the scroll
            // area shows the overflow.
            var content = new Rect(0f, 0f, ww - 24f, rows.Count * rowH);
            summaryScroll = MC_Pad.BeginScroll(view, summaryScroll, content);
            float ly = 0f;
            foreach (var row in rows)
            {
                GUI.Label(new Rect(8f, ly, 150f, rowH), row.Key, uiLabel);
                GUI.Label(new Rect(160f, ly, ww - 190f, rowH), row.Value, uiValue);
                ly += rowH;
            }
            MC_Pad.EndScroll();
        }

        public bool IsTesting => testRunning;

        // ------------------------------------------------------------------
        // Lifecycle
        // ------------------------------------------------------------------

        public static void EnsureHost()
        {
            // Returns at once when the host already exists, so repeated calls install the hooks
            // and add the components only once.
            if (host != null) return;
            MC_CombatHooks.Install();
            MC_Ed2.Register();
            host = new GameObject("MC_EditorToolsHost");
            // The host survives scene loads, so the component and its Update keep running across
            // scenes.
            UnityEngine.Object.DontDestroyOnLoad(host);
            host.AddComponent<MC_TextReadability>();
            host.AddComponent<MC_EditorTools>();
            MC_Hooks.EditorHost?.Invoke(host);
            MC_ViewGuard.Ensure(host);
        }

        internal void Awake()
        {
            // Publishes the live component for the static helpers such as MouseOverTools, which
            // return false while Instance is null.
            Instance = this;
            MC_Log.Info("UC++ editor tools loaded");
        }

        internal void OnDestroy()
        {
            StopTest(false);
            ClearFx();
            // Clears Instance only if it still points here, so a newer component that has already
            // taken the slot is not cleared.
            if (Instance == this) Instance = null;
        }

        internal static AssetType CurrentAssetType =>
            MC_HelperFunctions.ModeTypeToAssetType(MCCreatorController._instance.CurrentMode);

        internal static bool EditorVisible
        {
            get
            {
                var c = MCCreator._instance;
                return c != null && c.CreatorCanvas != null && c.CreatorCanvas.activeInHierarchy;
            }
        }

        internal IEnumerator EnsureMenuInput()
        {
            // Checks six times, every half second of real time, so the checks still run when
            // Time.timeScale is 0.
            for (int i = 0; i < 6; i++)
            {
                yield return new WaitForSecondsRealtime(0.5f);
                var live = UnityEngine.Object.FindObjectsOfType<EventSystem>();
                bool any = false;
                foreach (var x in live) any |= x.isActiveAndEnabled;
                if (!any)
                {
                    // Their instance, looked up by type, not by name: a custom
                    // object can carry the same name.
                    foreach (var es in Resources.FindObjectsOfTypeAll<EventSystem>())
                    {
                        // FindObjectsOfTypeAll also returns inactive and asset objects. The
                        // valid-scene and active-hierarchy checks keep this to a disabled event
                        // system on a live object, and only the first match is re-enabled.
                        if (es != null && es.gameObject.scene.IsValid() && es.gameObject.activeInHierarchy && !es.enabled)
                        {
                            es.enabled = true;
                            MC_Log.Info("UC++ : re-enabled the menu's input (event system was left off).");
                            break;
                        }
                    }
                }
            }
        }

        internal void HideLogo()
        {
            // Throttled: the search runs at most once a second during the burst window that Update
            // opens when the editor appears, and once every 20 seconds after that.
            if (Time.unscaledTime < nextLogoCheck) return;
            // Right after the editors open the corner logo has not been drawn yet.
            nextLogoCheck = Time.unscaledTime + (Time.unscaledTime < logoBurstUntil ? 1f : 20f);
            var c = MCCreator._instance;
            if (c == null || c.CreatorCanvas == null) return;
            var corners = new Vector3[4];
            foreach (var g in c.CreatorCanvas.GetComponentsInChildren<Graphic>())
            {
                if (g == null || !g.enabled) continue;
                string s = g.gameObject.name;
                var img = g as Image;
                if (img != null && img.sprite != null) s += " " + img.sprite.name;
                var txt = g as Text;
                if (txt != null) s += " " + txt.text;
                var tmp = g as TMP_Text;
                if (tmp != null) s += " " + tmp.text;
                string l = s.ToLowerInvariant();
                // A graphic is a candidate when its object name, sprite name or text contains one
                // of these keywords.
                if (l.Contains("logo") || l.Contains("beta") || l.Contains("unitcreator")
                    || l.Contains("midnight") || l.Contains("v2.0") || l.Contains("version"))
                {
                    // Real screen position, not the local one: the logo is not the
                    // canvas's child, so its local x only said "small" by luck.
                    g.rectTransform.GetWorldCorners(corners);
                    var cam = g.canvas;
                    Vector2 sp = RectTransformUtility.WorldToScreenPoint(
                        cam != null && cam.renderMode != RenderMode.ScreenSpaceOverlay ? cam.worldCamera : null,
                        (corners[0] + corners[2]) * 0.5f);
                    // Only graphics centred in the bottom-right are hidden. On a 1920x1080 screen
                    // the centre must have x at least 1152 and y at most 378, since screen y
                    // counts up from the bottom.
                    if (sp.x < Screen.width * 0.6f) continue;
                    if (sp.y > Screen.height * 0.35f) continue;
                    g.enabled = false;
                    MC_Log.Info("UC++ : hid corner logo part '" + g.gameObject.name + "'");
                }
            }
        }

        internal void Watchdog()
        {
            // The expected speed is the slow-motion value during a test and 1 otherwise.
            float want = testRunning ? slowMo : 1f;
            bool theirs = MC_Hooks.Stopped || MC_TryAbility.Running != 0;
            bool ours = testRunning || MC_TimeGuard.StuckOnOurs(0f);
            // Acts only when the time scale is below 80% of the expected speed, nothing else has
            // stopped time, and a test or the time guard accounts for the slowdown. For example,
            // an expected 1 with a time scale of 0.5 qualifies.
            if (Time.timeScale < want * 0.8f && !theirs && ours)
            {
                // The time scale is reset only after it has stayed low for more than 4 real
                // seconds without a break. Any frame that does not qualify clears the timer, and
                // the message is logged just once.
                if (slowSince < 0f) slowSince = Time.unscaledTime;
                else if (Time.unscaledTime - slowSince > 4f)
                {
                    if (!slowFixedLogged) { slowFixedLogged = true; Debug.Log("UC++ : the game was stuck at speed " + Time.timeScale.ToString("0.00") + "; put it back to " + want); }
                    Time.timeScale = want;
                    slowSince = -1f;
                }
            }
            else slowSince = -1f;

            // Puts the paused event system back on whenever no option picker is open.
            if (optionTitle == null && pausedEvents != null && !pausedEvents.enabled)
            {
                pausedEvents.enabled = true;
            }
        }

        internal static bool TakeKept(out string kept)
        {
            // With no handler attached, or when the handler returns null, this returns false and
            // kept is null.
            kept = MC_Hooks.TakeMessage?.Invoke();
            return kept != null;
        }

        internal void Update()
        {
            // Watchdog exceptions are swallowed so the rest of the frame still runs.
            try { Watchdog(); } catch (Exception) { }
            bool visible = EditorVisible;
            if (visible)
            {
                HideLogo();
                MC_LoadTiming.EditorFrame(Time.unscaledDeltaTime);
            }
            // The failed-load list is shown once per session. Because of the else-if, a kept
            // message waits until a later visible frame.
            if (visible && !failuresShown && MC_SaveLoad.FailedLoads.Count > 0)
            {
                failuresShown = true;
                try { MCCreator._instance.Message_OK("These saves could not be loaded and were skipped (details in the BepInEx log):\n" + string.Join("\n", MC_SaveLoad.FailedLoads.ToArray())); }
                catch (Exception) { }
            }
            else if (visible && TakeKept(out var kept))
            {
                try { MCCreator._instance.Message_OK(kept); }
                catch (Exception) { }
            }
            if (visible != lastVisible)
            {
                lastVisible = visible;
                if (visible)
                {
                    // Showing the editor opens an 8-second burst of one-second logo checks, and
                    // setting nextLogoCheck to 0 makes the next HideLogo call search immediately.
                    logoBurstUntil = Time.unscaledTime + 8f;
                    nextLogoCheck = 0f;
                }
                if (!visible)
                {
                    // On hiding, time is set back to normal speed, the cursor is freed, and a
                    // watchdog is started to restore menu input.
                    Time.timeScale = 1f;
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                    if (optionTitle != null) CloseOptionPicker();
                    StartCoroutine(EnsureMenuInput());
                    // The game holds onto released screens and sprites; that is
                    // what pushes a long editing session into an out-of-memory.
                    GC.Collect();
                }
                var mc = MCCreator._instance;
                MC_Log.Info("UC++ editor tools " + (visible ? "shown" : "hidden")
                    + " (mode " + MCCreatorController._instance.CurrentMode
                    + ", canvas=" + (mc != null && mc.CreatorCanvas != null && mc.CreatorCanvas.activeInHierarchy)
                    + ", welcome=" + (mc != null && mc.WelcomeScreen != null && mc.WelcomeScreen.activeInHierarchy)
                    + ", main=" + (mc != null && mc.MainScreen != null && mc.MainScreen.activeInHierarchy) + ")");

            }
            // On every hidden frame the tools are shut down, and the method returns before any key
            // handling or tool ticks.
            if (!visible)
            {
                Ed2Tick(false, false, null);
                EndSwingPreview();
                swingPreview = false;
                MC_ShootingRange.Close();
                MC_FrozenShot.Clear();
                CancelArena(false);
                if (testRunning) StopTest(false);
                if (fxSpawned.Count > 0) ClearFx();
                if (optionTitle != null) CloseOptionPicker();
                return;
            }

            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (ctrl)
            {
                // Shift is checked with Z first, so Ctrl+Shift+Z redoes instead of undoing.
                if (Input.GetKeyDown(KeyCode.Y) || (shift && Input.GetKeyDown(KeyCode.Z))) MC_Undo.Redo();
                else if (Input.GetKeyDown(KeyCode.Z)) MC_Undo.Undo();
            }

            // The two-sided test target belongs to projectiles only.
            GameObject shootTarget = testRunning || CurrentAssetType != AssetType.PROJECTILE || !MC_HelperFunctions.IsEditMode(MCCreatorController._instance.CurrentMode)
                ? null : MCCreatorController._instance.ActiveAsset as GameObject;
            // The shooting range closes as soon as there is no projectile asset being edited, or a
            // test is running.
            if (MC_ShootingRange.Open)
            {
                if (shootTarget == null) MC_ShootingRange.Close();
                else MC_ShootingRange.Tick(shootTarget);
            }
            if (MC_FrozenShot.On)
            {
                var live = MCModelViewer._instance.DisplayModel_SpawnedList;
                var shot = live != null && live.Count > 0 ? live[0] : null;
                // Outside a test and in projectile mode, the frozen shot falls back to the first
                // spawned preview model when no shooting target exists.
                GameObject drop = shootTarget != null ? shootTarget
                    : (!testRunning && CurrentAssetType == AssetType.PROJECTILE ? shot : null);
                if (drop == null) MC_FrozenShot.Clear();
                else MC_FrozenShot.Tick(drop, shot);
            }

            // The preview effects update only when no test, shooting range or frozen shot is using
            // the scene.
            if (!testRunning && previewFx && !MC_ShootingRange.Open && !MC_FrozenShot.On)
                UpdatePreviewFx();

            MC_MeleeRange.Tick();

            // Ability tool window: key one ability at a time, see it on the preview.
            bool editMode = MC_HelperFunctions.IsEditMode(MCCreatorController._instance.CurrentMode);
            // The ability tool gets a blueprint only when a unit is open in edit mode; otherwise
            // it gets null.
            Ed2Tick(true, editMode, editMode && CurrentAssetType == AssetType.UNIT
                ? MCCreatorController._instance.ActiveAsset as UnitBlueprint : null);
            if (swingPreview)
            {
                // The swing preview stops once a test starts or the open asset is not a weapon in
                // edit mode.
                if (testRunning || CurrentAssetType != AssetType.WEAPON || !MC_HelperFunctions.IsEditMode(MCCreatorController._instance.CurrentMode))
                { EndSwingPreview(); swingPreview = false; }
                else UpdateSwingPreview();
            }

            if (testRunning)
            {
                if (tryingSlot != 0) UpdateTry();
                // testRunning is checked again because UpdateTry may have ended the test.
                if (testRunning) UpdateTestFight();
            }
            BalanceTick();
            ArenaTick();
            SmokeKeys();
            SmokeTick();
            GalleryKeys();
            GalleryTick();
            Shortcuts();
        }

        // ------------------------------------------------------------------
        // Drawing
        // ------------------------------------------------------------------

        internal static Texture2D Solid(Color c)
        {
            // Textures are cached by Color32, so colours that round to the same 8-bit values share
            // one texture. A destroyed cached texture compares as null and is rebuilt.
            var key = (Color32)c;
            if (solids.TryGetValue(key, out var t) && t != null) return t;
            t = new Texture2D(1, 1);
            t.SetPixel(0, 0, c);
            t.Apply();
            // HideAndDontSave keeps the texture out of the hierarchy and out of scene unloads, so
            // the cache entry stays valid.
            t.hideFlags = HideFlags.HideAndDontSave;
            solids[key] = t;
            return t;
        }

        internal void EnsureStyles()
        {
            // Styles are built once; a non-null uiButton marks that they already exist.
            if (uiButton != null) return;
            Font font = null;
            try
            {
                // Borrows the font of the first Text under the creator canvas, inactive ones
                // included. Any failure leaves the font null, which gives the default font.
                var label = MCCreator._instance.CreatorCanvas.GetComponentInChildren<Text>(true);
                font = label != null ? label.font : null;
            }
            catch (Exception) { }

            var slate = new Color(0.270f, 0.270f, 0.270f, 0.97f);
            var slyBright = new Color(0.38f, 0.38f, 0.38f, 0.97f);
            var gold = new Color(0.83f, 0.82f, 0.28f, 1f);

            uiButton = new GUIStyle
            {
                font = font,
                fontSize = 20,
                alignment = TextAnchor.MiddleCenter,
                padding = new RectOffset(10, 10, 6, 6),
            };
            uiButton.normal.background = Solid(slate);
            uiButton.normal.textColor = Color.white;
            uiButton.hover.background = Solid(slyBright);
            uiButton.hover.textColor = Color.white;
            uiButton.active.background = Solid(gold);
            uiButton.active.textColor = new Color(0.15f, 0.15f, 0.15f);

            // uiButtonActive and uiSmall start as copies of uiButton, so they keep its font and
            // padding unless they set their own.
            uiButtonActive = new GUIStyle(uiButton);
            uiButtonActive.normal.background = Solid(gold);
            uiButtonActive.normal.textColor = new Color(0.15f, 0.15f, 0.15f);
            uiButtonActive.hover.background = Solid(new Color(0.92f, 0.90f, 0.40f, 1f));
            uiButtonActive.hover.textColor = new Color(0.15f, 0.15f, 0.15f);

            uiBox = new GUIStyle
            {
                padding = new RectOffset(16, 16, 12, 12),
            };
            uiBox.normal.background = Solid(new Color(0.45f, 0.45f, 0.45f, 0.94f));

            uiHeader = new GUIStyle
            {
                font = font,
                fontSize = 24,
                normal = { textColor = Color.white },
                padding = new RectOffset(0, 0, 2, 6),
            };
            uiLabel = new GUIStyle
            {
                font = font,
                fontSize = 18,
                alignment = TextAnchor.MiddleRight,
                normal = { textColor = new Color(0.98f, 0.92f, 0.20f) },
                padding = new RectOffset(0, 8, 2, 2),
                clipping = TextClipping.Clip,
            };
            uiValue = new GUIStyle
            {
                font = font,
                fontSize = 18,
                alignment = TextAnchor.MiddleLeft,
                normal = { textColor = Color.white },
                padding = new RectOffset(4, 4, 2, 2),
            };
            // This reads GUI.skin, so EnsureStyles has to be called from OnGUI code.
            uiField = new GUIStyle(GUI.skin.textField)
            {
                font = font,
                fontSize = 17,
            };
            uiField.normal.background = Solid(new Color(0.25f, 0.25f, 0.25f, 1f));
            uiField.focused.background = Solid(new Color(0.18f, 0.18f, 0.18f, 1f));
            uiField.normal.textColor = Color.white;
            uiField.focused.textColor = Color.white;

            uiSmall = new GUIStyle(uiButton)
            {
                fontSize = 16,
                padding = new RectOffset(6, 6, 3, 3),
            };
        }

        /// <summary>
        /// Gives the right edge of a GUI space scaled to 1080 px high, less a 16 px margin. For
        /// example, 2560x1440 gives a scale of 1.333 and a width of 1920, so the result is 1904.
        /// The 0.01 floor prevents division by zero.
        /// </summary>
        internal static float GuiRight => Screen.width / Mathf.Max(0.01f, Screen.height / 1080f) - 16f;

        /// <summary>
        /// Both Block and BlockRect add to the same list that MouseOverTools checks against.
        /// </summary>
        internal static void Block(Rect r) => blockRects.Add(r);

        internal static void BlockRect(Rect r) => blockRects.Add(r);

        internal GUIStyle StyleBox => uiBox;

        internal GUIStyle StyleHeader => uiHeader;

        internal GUIStyle StyleButton => uiButton;

        internal GUIStyle StyleButtonActive => uiButtonActive;

        internal GUIStyle StyleValue => uiValue;

        internal GUIStyle StyleSmall => uiSmallLabel();

        internal GUIStyle StyleSmallRich
        {
            get
            {
                if (smallRich == null)
                {
                    // Built lazily from uiSmallLabel the first time it is used, then reused.
                    smallRich = new GUIStyle(uiSmallLabel()) { richText = true, wordWrap = true, fontSize = 15 };
                }
                return smallRich;
            }
        }

        /// <summary>
        /// Pauses the current EventSystem while the pointer is over the tools or a picker is open,
        /// so the game UI underneath ignores it. Pausing waits until no mouse button is held and no
        /// input field is focused, so a click, drag or typing in progress is not cut off. The same
        /// event system is re-enabled once it is no longer wanted, and an exception leaves wanted
        /// false, which also re-enables it.
        /// </summary>
        internal void GuardPanelClicks()
        {
            bool wanted = false;
            try
            {
                wanted = EditorVisible
                         && MCPicker._instance != null
                         && !MCPicker._instance.IsOpen
                         && (optionTitle != null || MC_ColorExtras.IsOpen || MouseOverTools());
            }
            catch (Exception) { }

            if (wanted)
            {
                if (hoverPaused != null) return;
                var es = EventSystem.current;
                if (es == null || !es.enabled || Input.GetMouseButton(0) || Input.GetMouseButton(1) || PanelTyping(es)) return;
                es.enabled = false;
                hoverPaused = es;
            }
            else if (hoverPaused != null)
            {
                hoverPaused.enabled = true;
                hoverPaused = null;
            }
        }

        static bool PanelTyping(EventSystem es)
        {
            // Counts as typing only when the selected object has a focused InputField; TMP input
            // fields are not checked.
            var g = es.currentSelectedGameObject;
            var f = g != null ? g.GetComponent<InputField>() : null;
            return f != null && f.isFocused;
        }


        public static bool MouseOverTools()
        {
            // Returns false whenever there is no instance or the editor is hidden.
            if (Instance == null || !EditorVisible) return false;
            // Dragging the target or the gizmo arrows sends the mouse through
            // the spots those panels are drawn over: that is the drag, not the
            // picker hover around it.
            if (Instance.optionTitle != null || MC_ColorExtras.MouseOver() || MC_ShootingRange.Dragging || MC_Ed2Gizmo.Dragging) return true;
            // Holding Shift while the shooting range is open counts as over the tools wherever the
            // pointer is.
            if (MC_ShootingRange.Open && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) return true;
            // The mouse y is flipped, because input counts from the bottom and GUI from the top,
            // and then divided by blockScale to match the rectangles registered by Block.
            var gp = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) / blockScale;
            foreach (var r in blockRects)
                if (r.Contains(gp)) return true;
            return false;
        }
    }
}
