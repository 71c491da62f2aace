/*
 * Runs the editor's live test fights and single-ability tries, and supplies the unit-stable tools:
 * slot reordering, copying a slot to other custom units, and bulk edits across a faction. StartTry
 * spawns the active unit on the red side against three vanilla dummies on the blue side, sets the
 * shared try state (tryingSlot, timers, fighters, testResult) and enters battle state. UpdateTry
 * and UpdateTestFight read and advance that state on repeated calls. StopTest tears it all down
 * and removes whatever the test spawned. The slot board and bulk panel are immediate-mode GUI that
 * change the per-unit power values and save the affected units.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using Landfall.TABS.GameState;
using GarneNo.Database;
using TFBGames;
using UnityEngine;

namespace GarneNo
{
    public partial class MC_EditorTools : MonoBehaviour
    {
        // ---------------- the live test fight ----------------
        internal void UpdateTestFight()
        {
            // Throttled to one check per 0.5 s of unscaled time, so slow motion does not slow the
            // checks down.
            if (Time.unscaledTime < nextTestCheck) return;
            nextTestCheck = Time.unscaledTime + 0.5f;

            // Despite its name, alive counts only red units; blue counts every living unit on any
            // other team.
            int alive = 0, blue = 0;
            foreach (var unit in MC_PFx.Units())
                if (MC_PFx.Alive(unit))
                {
                    if (unit.team == Team.Red) alive++; else blue++;
                }

            // The fight is over once one side is gone. It is judged after a calm spell,
            // so a blow mid-swing keeps it rolling.
            if (alive > 0 && blue > 0) sideOutSince = -1f;
            else if (sideOutSince < 0f) sideOutSince = Time.time;

            // tryingSlot 0 means a plain fight rather than an ability try. testResult stays null
            // until written, so the report is made once. A side must have been gone for 2.5 s of
            // game time: if blue drops out at t=10, the report comes at t>=12.5.
            if (tryingSlot == 0 && testResult == null && sideOutSince >= 0f && Time.time - sideOutSince >= 2.5f)
            {
                // The length is measured to the moment a side went out, so the 2.5 s calm spell is
                // not counted.
                float length = sideOutSince - testStartTime;
                // Both sides at zero is a draw. Otherwise whichever side still has units is the
                // winner.
                string outcome = alive == 0 && blue == 0 ? "Draw" : (alive > 0 ? "Red (yours) won" : "Blue won");
                testResult = outcome + " in " + length.ToString("0.0") + " s  -  red dealt "
                             + DamageDealt(redSide).ToString("0") + ", blue dealt " + DamageDealt(blueSide).ToString("0")
                             + "  -  " + alive + " vs " + blue + " left";
                Debug.Log("UC++ test fight: " + testResult);
                // Handing over to a balance or arena run returns before the camera framing below.
                if (balanceRunning) { BalanceFightDone(alive, blue); return; }
                else if (arenaRunning) { ArenaFightDone(alive, blue, false); return; }
            }
            else if ((balanceRunning || arenaRunning) && testResult == null && Time.time - testStartTime > 75f)
            {
                // a fight that drags on is called after 75 s
                if (balanceRunning) BalanceFightDone(alive, blue);
                else ArenaFightDone(alive, blue, true);
                // The timeout only applies inside a balance or arena run; a lone test fight has no
                // time limit here.
                return;
            }

            // Frame the action: the box around the living units, leaving out anything
            // flung high or far off.
            Bounds box = new Bounds();
            // seen marks whether the box has been started, since a default Bounds would always
            // include the world origin.
            bool seen = false;
            foreach (var unit in MC_PFx.Units())
            {
                if (!MC_PFx.Alive(unit) || unit.mainRig == null) continue;
                Vector3 pos = unit.mainRig.position;
                if (pos.y > 12f) continue;                                                        // flung high
                if (new Vector2(pos.x, pos.z).magnitude > SmokeTryLimit) continue;                // flung far off
                // The first unit seeds a 2-unit cube, and later units grow it.
                if (!seen) { box = new Bounds(pos, Vector3.one * 2f); seen = true; }
                else box.Encapsulate(pos);
            }
            // With no unit left to frame, the camera is left where it is.
            if (!seen) return;
            // A cluster hovering at y=3 gets its box stretched down to y=0, so the ground stays in
            // shot.
            box.Encapsulate(new Vector3(box.center.x, 0f, box.center.z));   // down to the ground
            // Bounds.Expand grows the total size, adding 1.5 on each side in x and z and 1 on each
            // side in y.
            box.Expand(new Vector3(3f, 2f, 3f));

            float longest = box.size.magnitude;    // the diagonal: direction independent
            lastFrameSize = longest;
            lastFrameCentre = box.center;
            // The stored size and centre are kept for use elsewhere; the viewer is framed on the
            // same box.
            MCModelViewer._instance.FrameArea(box.center, box.size);
        }

        /// <summary>
        /// n is the slot number. Nothing happens unless the active asset is a UnitBlueprint with
        /// that slot enabled.
        /// </summary>
        public void StartTry(int n)
        {
            var u = MCCreatorController._instance.ActiveAsset as UnitBlueprint;
            if (u == null || !MC_UnitPowerStore.B(u, "ab" + n + ".enabled")) return;

            // Any previous test is stopped first without a display refresh, because the display is
            // cleared right after.
            StopTest(false);
            EndSwingPreview();
            ClearFx();
            MCModelViewer._instance.ClearDisplay();

            // Records every unit already in the scene, so StopTest can delete only the units that
            // appear after this point.
            unitsBeforeTest.Clear();
            MC_TestCleanup.Snapshot();                          // remember the live scene
            foreach (var unit in UnityEngine.Object.FindObjectsOfType<Unit>())
                if (unit != null) unitsBeforeTest.Add(unit.gameObject);

            try
            {
                tryName = MC_AbilityEd.MainAction(u, "ab" + n).Name;
                MC_FightReadout.Begin(u);
                redSide.Clear(); blueSide.Clear();
                // The tested unit stands at x=-4 facing +x, toward the dummies.
                var red = u.Spawn(new Vector3(-4f, 0f, 0f), Quaternion.LookRotation(Vector3.right), Team.Red, 1f);
                fighters.AddRange(red);
                TrackSide(red, redSide);

                // The first keyword that matches wins, so a squire is preferred over a peasant.
                UnitBlueprint dummy = FindVanillaUnit("SQUIRE", "PEASANT", "FARMER", "HALFLING");
                if (dummy != null)
                {
                    // One dummy stands 5.5 units straight ahead, and two stand 8.5 units ahead,
                    // 2.6 to either side.
                    var points = new[] { new Vector3(1.5f, 0f, 0f), new Vector3(4.5f, 0f, 2.6f), new Vector3(4.5f, 0f, -2.6f) };
                    foreach (var p in points)
                    {
                        var blue = dummy.Spawn(p, Quaternion.LookRotation(Vector3.left), Team.Blue, 1f);
                        fighters.AddRange(blue);
                        TrackSide(blue, blueSide);
                        // MC_TestDummy is added only to spawned objects that carry a Unit
                        // component.
                        if (blue != null)
                            foreach (var g in blue)
                                if (g != null && g.GetComponent<Unit>() != null) g.AddComponent<MC_TestDummy>();
                    }
                }

                // The state set below is reset on every try; StopTest resets the other half.
                MC_CombatHooks.Install();
                testResult = null;
                sideOutSince = -1f;
                testStartTime = Time.time;
                lastFrameSize = 0f;
                Time.timeScale = slowMo;
                // A non-zero tryingSlot puts the class in try mode, which UpdateTestFight checks
                // so that it never reports a win or loss for a try.
                tryingSlot = n;
                MC_TryAbility.Running = n;
                // Left null so that UpdateTry fetches the ability component once the caster
                // exists.
                tryPowers = null;
                tryFireAt = Time.time + 0.7f;       // let the fighters settle first
                // -1 means not fired yet, which keeps UpdateTry in its waiting phase.
                tryFiredAt = -1f;
                // A provisional deadline; UpdateTry replaces it with one based on the slot's
                // timings once the ability fires.
                tryEndAt = Time.time + 40f;
                tryDummyHealth = DummyHealth();

                // Battle state for the whole time the fight runs.
                ServiceLocator.GetService<GameStateManager>().EnterBattleState();

                testRunning = true;

                MCModelViewer._instance.displayItemType = MCModelViewer.DisplayItemType.UNIT;
                MCModelViewer._instance.DisplayModel_SpawnedList = new List<GameObject>(fighters);
                MCModelViewer._instance.DisplayModel_SetupCamAndScript();
                MC_Debug.Crumb("try", "TRY " + n + " (" + tryName + ")");
            }
            catch (Exception e)
            {
                // Any failure during setup is rolled back with a full StopTest, and the message is
                // shown to the player.
                Debug.LogError("UC++ TRY failed: " + e);
                StopTest(true);
                MCCreator._instance.Message_OK("Couldn't try this ability: " + e.Message);
            }
        }

        /// <summary>
        /// Sums the current health of the tracked blue units, skipping entries that are null or
        /// destroyed.
        /// </summary>
        internal float DummyHealth()
        {
            float h = 0f;
            foreach (var u in blueSide) if (u != null && u.data != null) h += u.data.health;
            return h;
        }

        /// <summary>
        /// The caster is the first red unit. Its ability component is looked up lazily, and TryOnly
        /// is set again on every call to the slot being tried.
        /// </summary>
        internal void UpdateTry()
        {
            Unit caster = redSide.Count > 0 ? redSide[0] : null;
            if (tryPowers == null && caster != null) tryPowers = caster.GetComponent<IAbilityUnit>();
            if (tryPowers != null) tryPowers.TryOnly = tryingSlot;

            // Waiting phase: the ability is fired once the settle delay is over and the ability
            // component exists.
            if (tryFiredAt < 0f)
            {
                if (Time.time >= tryFireAt && tryPowers != null)
                {
                    tryFiredAt = Time.time;
                    // The dummies' health is sampled again at the moment of firing, so only damage
                    // done after the ability fires is counted.
                    tryDummyHealth = DummyHealth();
                    // Extend the clock to cover the slot's own timings: castTime + charge + duration.
                    var b = tryPowers.Blueprint;
                    // For example, castTime 1 plus charge 0.5 plus duration 2 plus 3.5 gives 7 s,
                    // kept within 4 to 30 s.
                    float t = MC_UnitPowerStore.F(b, "ab" + tryingSlot + ".castTime") + MC_UnitPowerStore.F(b, "ab" + tryingSlot + ".charge");
                    float d = Mathf.Max(0f, MC_UnitPowerStore.F(b, "ab" + tryingSlot + ".duration"));
                    tryEndAt = Time.time + Mathf.Clamp(t + d + 3.5f, 4f, 30f);
                    // An exception from the ability is logged, and the try keeps running until its
                    // deadline.
                    try { tryPowers.TryFire(tryingSlot); }
                    catch (Exception e) { MC_Debug.Caught("TRY " + tryingSlot + " (" + tryName + ")", e); }
                }
                else if (Time.time >= tryFireAt + 3f)
                {
                    // Reached when 3 s have passed after the planned fire time and the caster
                    // still has no ability component.
                    string failed = "TRY " + tryingSlot + ": the unit didn't load its abilities (see F11)";
                    // Setting tryFiredAt stops the waiting phase from running again. The message
                    // is stored after StopTest, because StopTest may rewrite testResult.
                    tryEndAt = Time.time; tryFiredAt = Time.time;
                    StopTest(true);
                    testResult = failed;
                }
                // Nothing more happens until the ability has fired.
                return;
            }

            // Keep the clock running while the unit is still busy.
            if (Time.unscaledTime >= tryBusyCheck)
            {
                // The busy hook is polled at most every 0.3 s of unscaled time, and the result is
                // cached in tryBusy.
                tryBusyCheck = Time.unscaledTime + 0.3f;
                tryBusy = MC_Hooks.Busy != null && MC_Hooks.Busy();
            }
            // While the unit is busy, the deadline is kept at least 1.5 s ahead, but only for the
            // first 30 s after firing.
            if (tryBusy && Time.time < tryFiredAt + 30f)
                tryEndAt = Mathf.Max(tryEndAt, Time.time + 1.5f);

            // Damage: what the dummies lost plus what the red side dealt.
            float dealt = Mathf.Max(0f, tryDummyHealth - DummyHealth()) + DamageDealt(redSide);
            // The hit count comes from the ability itself, not from the damage figures.
            int swings = tryPowers != null ? tryPowers.SlotHits(tryingSlot) : 0;   // its own hit count
            // The trailing "(RESTART fires it again)" marks a try still in progress; StopTest
            // looks for it.
            testResult = "TRY " + tryingSlot + ": " + tryName + "  -  " + swings
                         + " hit(s), about " + dealt.ToString("0") + " damage to the dummies  -  "
                         + Mathf.Max(0f, tryEndAt - Time.time).ToString("0.0") + " s left  (RESTART fires it again)";

            // The final text is written after StopTest, so it is not replaced by StopTest's
            // "stopped" wording.
            if (Time.time >= tryEndAt)
            {
                string outcome = "TRY " + tryingSlot + " done: " + tryName + "  -  " + swings + " hit(s), about " + dealt.ToString("0") + " damage";
                Debug.Log("UC++ " + outcome);
                StopTest(true);
                testResult = outcome;
            }
        }

        /// <summary>
        /// Ends any test or try. refresh controls whether the model viewer is rebuilt afterwards;
        /// StartTry passes false because it clears the display itself.
        /// </summary>
        public void StopTest(bool refresh = true)
        {
            MC_MeleeRange.End();
            // The snapshot-based cleanup and the state change below only run if a test was
            // actually running.
            bool wasOn = testRunning;
            testRunning = false;
            // A try that still reads as running reports that it was stopped.
            if (tryingSlot > 0 && testResult != null && testResult.EndsWith("(RESTART fires it again)"))
                testResult = "TRY " + tryingSlot + " stopped: " + tryName;
            tryingSlot = 0;
            MC_TryAbility.Running = 0;
            tryPowers = null;
            // Undoes the slow motion set by StartTry.
            Time.timeScale = 1f;

            foreach (var f in fighters)
                if (f != null) UnityEngine.Object.Destroy(f);
            fighters.Clear();

            // Any Unit that was not in the StartTry snapshot is destroyed, which covers units
            // summoned during the test.
            if (wasOn)
                foreach (var unit in UnityEngine.Object.FindObjectsOfType<Unit>())
                    if (unit != null && !unitsBeforeTest.Contains(unit.gameObject))
                        UnityEngine.Object.Destroy(unit.gameObject);   // anything the test left behind
            // testTemp holds the blueprint and launcher copies made by BuildTestBlueprint.
            foreach (var g in testTemp)
                if (g != null) UnityEngine.Object.Destroy(g);
            testTemp.Clear();
            MC_UnitOps.ClearWorld();
            if (wasOn) MC_TestCleanup.Sweep();   // and anything else the test spawned into the scene

            // Only when the test was actually on.
            if (wasOn)
            {
                // Errors when leaving battle state are ignored, so the rest of the cleanup still
                // runs.
                try { ServiceLocator.GetService<GameStateManager>().EnterNoneState(); } catch (Exception) { }
                MC_Compat.ClearProjectilePools();
                if (refresh)
                {
                    MCModelViewer._instance.DisplayModel_SpawnedList = new List<GameObject>();
                    MCModelViewer._instance.RefreshDisplay();
                }
            }
        }

        // ---------------- helpers ----------------
        internal UnitBlueprint BuildTestBlueprint()
        {
            // Builds the blueprint to test for the active asset. A unit is used as it is, a weapon
            // goes on a copy of a vanilla melee unit, and a projectile goes on a copy of a ranged
            // unit through a copied launcher. Any other asset type gives null. Every copy goes
            // into testTemp so that StopTest destroys it.
            object asset = MCCreatorController._instance.ActiveAsset;
            switch (CurrentAssetType)
            {
                case AssetType.UNIT:
                    return asset as UnitBlueprint;

                case AssetType.WEAPON:
                {
                    UnitBlueprint host = FindVanillaUnit("SQUIRE", "PEASANT", "FARMER", "HALFLING");
                    if (host == null) return null;
                    UnitBlueprint clone = UnityEngine.Object.Instantiate(host);
                    testTemp.Add(clone);
                    // The tested weapon goes in the right hand, and the left hand is emptied.
                    clone.RightWeapon = asset as GameObject;
                    clone.LeftWeapon = null;
                    return clone;
                }

                case AssetType.PROJECTILE:
                {
                    UnitBlueprint host = FindVanillaUnit("ARCHER");
                    GameObject launcherPrefab = host != null ? host.RightWeapon : null;
                    // If the archer is missing or its weapon has no RangeWeapon, any ranged weapon
                    // is used, on the archer if there is one, or else on a squire or peasant.
                    if (launcherPrefab == null || launcherPrefab.GetComponentInChildren<RangeWeapon>(true) == null)
                    {
                        launcherPrefab = FindRangedWeapon();
                        host = host ?? FindVanillaUnit("SQUIRE", "PEASANT");
                    }
                    if (host == null || launcherPrefab == null) return null;

                    // The launcher is copied so the projectile can be set without changing the
                    // shared prefab.
                    GameObject launcher = UnityEngine.Object.Instantiate(launcherPrefab, MC_ItemPool._instance.ObjectPool.transform);
                    testTemp.Add(launcher);
                    // Always non-null here, since both launcher sources were checked for a
                    // RangeWeapon.
                    launcher.GetComponentInChildren<RangeWeapon>(true).ObjectToSpawn = asset as GameObject;

                    UnitBlueprint clone = UnityEngine.Object.Instantiate(host);
                    testTemp.Add(clone);
                    clone.RightWeapon = launcher;
                    clone.LeftWeapon = null;
                    return clone;
                }
            }
            return null;
        }

        // A vanilla unit whose name holds one of the keywords and whose prefab is loaded.
        internal static UnitBlueprint FindVanillaUnit(params string[] keywords)
        {
            // Keywords are tried in the order given, and each scans the whole unit list, so the
            // order sets priority. Keywords must be upper case because names are upper-cased
            // before comparing.
            var db = MC_DatabaseMaster._instance.db;
            foreach (string k in keywords)
                foreach (IDatabaseEntity entry in db.UnitList)
                {
                    var u = entry as UnitBlueprint;
                    if (u == null || !MC_DatabaseMaster._instance.IsVanilla(u.Entity.GUID)) continue;
                    // A missing name counts as empty. Units whose UnitBase is not loaded are
                    // skipped.
                    if ((u.Entity.Name ?? "").ToUpperInvariant().Contains(k) && u.UnitBase != null) return u;
                }
            return null;
        }

        /// <summary>
        /// Returns the first ranged weapon whose name contains BOW, or else the first ranged
        /// weapon, or else null.
        /// </summary>
        internal static GameObject FindRangedWeapon()
        {
            GameObject any = null;
            foreach (GameObject w in MC_DatabaseMaster._instance.db.WeaponList)
            {
                if (w == null || w.GetComponentInChildren<RangeWeapon>(true) == null) continue;
                any = any ?? w;
                if (w.name.ToUpperInvariant().Contains("BOW")) return w;
            }
            return any;
        }

        // ---------------- unit stable tools ----------------
        internal static MC_DatabaseMaster Db { get { return MC_DatabaseMaster._instance; } }

        // Is this unit the player's own creation?
        internal static bool Custom(UnitBlueprint u)
        {
            // Both conditions must hold: a non-vanilla GUID, and a save file named MC_UNIT_ plus
            // the display name plus .mc in the save folder.
            return u != null && u.Entity != null && !Db.IsVanilla(u.Entity.GUID)
                && System.IO.File.Exists(System.IO.Path.Combine(MCInit._instance.Path_SaveFiles, "MC_UNIT_" + NameOf(u) + ".mc"));
        }

        internal static string NameOf(UnitBlueprint u)
        {
            return Db.GetDisplayNameFromItem(u, AssetType.UNIT);
        }

        internal static void SaveUnit(UnitBlueprint u)
        {
            string n = NameOf(u);
            // The display name is passed for both name arguments of the save call.
            MC_SaveLoad._instance.Save(Db.GetItemGUID(u, AssetType.UNIT), AssetType.UNIT, n, n);
        }

        // The player's units, for the copy/bulk pickers.
        internal static List<UnitBlueprint> CustomUnits()
        {
            // Sorted by display name, ignoring case.
            var list = new List<UnitBlueprint>();
            foreach (IDatabaseEntity entry in Db.db.UnitList)
            {
                var u = entry as UnitBlueprint;
                if (u != null && Custom(u)) list.Add(u);
            }
            list.Sort((a, b) => string.Compare(NameOf(a), NameOf(b), StringComparison.OrdinalIgnoreCase));
            return list;
        }

        // Reorder: drag one slot onto another. Everything hanging off a slot number moves with it - the
        // unit's stored power values, and chain/combo references pointing at renumbered slots.
        internal static void MoveSlot(UnitBlueprint u, int from, int to)
        {
            // The slot is moved by adjacent swaps. Moving 2 to 5 swaps 2-3, 3-4 and 4-5, so the
            // old slot 2 ends up at 5 and slots 3 to 5 shift down by one. When from equals to,
            // nothing moves.
            int step = to > from ? 1 : -1;
            for (int n = from; n != to; n += step)
                MC_AbilityEd.SwapSlots(u, "ab" + n, "ab" + (n + step));

            var vals = MC_UnitPowerStore.Get(u, true);
            // The keys are copied first, because values are written while looping over them.
            foreach (string key in new List<string>(vals.Keys))
            {
                if (!key.EndsWith(".chainTo") && !key.EndsWith(".comboAfter")) continue;
                int target;
                // A value that does not parse becomes 0 and is left as it is; only positive slot
                // references are remapped.
                int.TryParse(vals[key], out target);
                if (target > 0) vals[key] = Remap(target, from, to).ToString();
            }
            // The changed values are applied back to the blueprint, and the panel is asked to
            // redraw.
            MC_UnitPowerStore.ApplyBlueprint(u);
            RequestPanelRedraw();
        }

        /// <summary>
        /// Gives where slot n ends up after MoveSlot. From 2 to 5: 2 becomes 5, 3 to 5 each drop by
        /// one, and the rest stay put. From 5 to 2: 5 becomes 2, and 2 to 4 each rise by one.
        /// </summary>
        internal static int Remap(int n, int from, int to)
        {
            if (n == from) return to;
            if (from < to && n > from && n <= to) return n - 1;
            if (from > to && n >= to && n < from) return n + 1;
            return n;
        }

        internal void DrawSlotBoard(UnitBlueprint u, float width)
        {
            float w = 620f;
            float row = 46f;
            int shown = MC_AbilityCatalog.ShownSlots(u);
            // Rows shrink so that all the shown slots fit in 760 pixels; with 20 slots, each row
            // is 38.
            row = Mathf.Min(row, 760f / shown);
            // 330 extra pixels make room for the copy-target picker while a copy is open.
            float h = 70f + shown * row + (copySlot > 0 ? 330f : 0f);
            Rect r = new Rect(width - w - 24f, 110f, w, h);
            Block(r);
            GUI.Box(r, GUIContent.none, uiBox);
            GUI.Label(new Rect(r.x + 16f, r.y + CardGap, w - 120f, 32f), "ABILITY SLOTS", uiHeader);
            if (MC_Pad.Button(new Rect(r.xMax - 90f, r.y + 12f, 74f, 30f), "CLOSE", uiButton)) { slotsOpen = false; copySlot = 0; }
            GUI.Label(new Rect(r.x + 16f, r.y + 42f, w - 32f, 22f), "Drag a slot onto another to move it there. COPY TO puts it on other units.", uiSmallLabel());

            Event e = Event.current;
            float y = r.y + 66f;
            for (int i = 1; i <= shown; i++)
            {
                Rect cell = new Rect(r.x + 12f, y, w - 24f - 120f, row - 6f);
                bool on = MC_UnitPowerStore.B(u, "ab" + i + ".enabled");
                string label = i + ".  " + (on ? MC_AbilityEd.Describe(u, "ab" + i) : "(off)");
                GUI.Box(cell, GUIContent.none, dragSlot == i ? uiButtonActive : uiButton);
                GUI.Label(new Rect(cell.x + CardGap, cell.y, cell.width - ToolGroupGap, cell.height), label, uiSmallLabel());

                // Pressing on a cell starts a drag. Releasing over a different cell moves the
                // dragged slot there.
                if (e.type == EventType.MouseDown && cell.Contains(e.mousePosition)) { dragSlot = i; e.Use(); }
                else if (e.type == EventType.MouseUp && dragSlot > 0 && cell.Contains(e.mousePosition))
                {
                    if (dragSlot != i) { MoveSlot(u, dragSlot, i); MC_Banner.Show("Slot " + dragSlot + " moved to " + i, new Color(0.7f, 0.85f, 1f)); }
                    dragSlot = 0; e.Use();
                }

                // COPY TO is disabled for slots that are off.
                GUI.enabled = on;
                if (MC_Pad.Button(new Rect(cell.xMax + 6f, y, 108f, row - 6f), copySlot == i ? "COPYING" : "COPY TO", copySlot == i ? uiButtonActive : uiButton))
                { copySlot = copySlot == i ? 0 : i; copyTargets.Clear(); }
                GUI.enabled = true;
                y += row;
            }
            // Releasing the mouse anywhere else cancels the drag.
            if (e.type == EventType.MouseUp) dragSlot = 0;

            if (copySlot > 0) DrawCopyTargets(u, new Rect(r.x + 12f, y + 4f, w - 24f, 320f));
        }

        internal void DrawCopyTargets(UnitBlueprint u, Rect area)
        {
            // The unit being edited is never offered as a target.
            var list = CustomUnits();
            list.Remove(u);
            GUI.Label(new Rect(area.x, area.y, area.width, 24f), "Copy slot " + copySlot + " to (into their first free slot):", uiSmallLabel());
            Rect inner = new Rect(area.x, area.y + 28f, area.width, area.height - 76f);
            copyScroll = MC_Pad.BeginScroll(inner, copyScroll, new Rect(0f, 0f, inner.width - ToolGroupGap, list.Count * 30f));
            for (int i = 0; i < list.Count; i++)
            {
                string n = NameOf(list[i]);
                // Targets are remembered by display name.
                bool was = copyTargets.Contains(n);
                bool now = MC_Pad.Toggle(new Rect(0f, i * 30f, inner.width - 24f, 28f), was, "  " + MC_Names.Pretty(n), GUI.skin.toggle);
                if (now != was) { if (now) copyTargets.Add(n); else copyTargets.Remove(n); }
            }
            MC_Pad.EndScroll();
            GUI.enabled = copyTargets.Count > 0;
            if (MC_Pad.Button(new Rect(area.x, area.yMax - 42f, 260f, 40f), "COPY TO " + copyTargets.Count + " UNIT" + (copyTargets.Count == 1 ? "" : "S"), uiButtonPrimary ?? uiButton))
            {
                int done = 0;
                var full = new List<string>();
                var values = MC_AbilityEd.SlotValues(u, "ab" + copySlot);
                foreach (var t in list)
                {
                    if (!copyTargets.Contains(NameOf(t))) continue;
                    int free = 0;
                    // The first slot from 1 to 32 that is not enabled is chosen. A unit with none
                    // is listed as full and skipped.
                    for (int n = 1; n <= 32 && free == 0; n++)
                        if (!MC_UnitPowerStore.B(t, "ab" + n + ".enabled")) free = n;
                    if (free == 0) { full.Add(MC_Names.Pretty(NameOf(t))); continue; }
                    var vals = MC_UnitPowerStore.Get(t, true);
                    // chainTo and comboAfter are left out, because they hold slot numbers from the
                    // source unit.
                    foreach (var kv in values) if (kv.Key != "chainTo" && kv.Key != "comboAfter") vals["ab" + free + "." + kv.Key] = kv.Value;
                    vals["ab" + free + ".enabled"] = "True";
                    MC_UnitPowerStore.ApplyBlueprint(t);
                    // Each target is saved straight away.
                    SaveUnit(t);
                    done++;
                }
                MCCreator._instance.Message_OK("Copied ability " + copySlot + " to " + done + " unit" + (done == 1 ? "" : "s") + " (saved)." + (full.Count > 0 ? "\nNo free slot on: " + string.Join(", ", full.ToArray()) : ""));
                // Resetting copySlot closes the picker.
                copySlot = 0;
            }
            GUI.enabled = true;
        }

        internal static List<Faction> FactionsWithCustomUnits()
        {
            var list = new List<Faction>();
            foreach (IDatabaseEntity entry in Db.db.FactionList)
            {
                var f = (Faction)entry;
                if (f == null || f.Units == null) continue;
                // A faction is listed once if it holds at least one custom unit.
                foreach (var u in f.Units) if (Custom(u)) { list.Add(f); break; }
            }
            return list;
        }

        internal void DrawBulk(UnitBlueprint me, float width)
        {
            float w = 620f;
            float h = 330f;
            Rect r = new Rect(width - w - 24f, 110f, w, h);
            Block(r);
            GUI.Box(r, GUIContent.none, uiBox);
            GUI.Label(new Rect(r.x + 16f, r.y + CardGap, w - 120f, 32f), "BULK EDIT", uiHeader);
            if (MC_Pad.Button(new Rect(r.xMax - 90f, r.y + 12f, 74f, 30f), "CLOSE", uiButton)) bulkOpen = false;

            var factions = FactionsWithCustomUnits();
            // With no such faction, only the notice is drawn.
            if (factions.Count == 0) { GUI.Label(new Rect(r.x + 16f, r.y + 56f, w - 32f, 30f), "No faction has custom units yet.", uiSmallLabel()); return; }
            // The index is clamped, because the faction list can shrink between draws.
            bulkFaction = Mathf.Clamp(bulkFaction, 0, factions.Count - 1);
            var fac = factions[bulkFaction];
            var made = new List<UnitBlueprint>();
            foreach (var u in fac.Units) if (Custom(u)) made.Add(u);

            float y = r.y + 54f;
            GUI.Label(new Rect(r.x + 16f, y, ArenaRealLimit, 34f), "Faction", uiLabel);
            // Stepping wraps around at both ends. Any change of faction or operation disarms the
            // apply button.
            if (MC_Pad.Button(new Rect(r.x + 120f, y, 40f, 34f), "<", uiButton)) { bulkFaction = (bulkFaction + factions.Count - 1) % factions.Count; bulkArmed = false; }
            GUI.Label(new Rect(r.x + 168f, y, 340f, 34f), MC_Names.Pretty(Db.GetDisplayNameFromItem(fac, AssetType.FACTION)) + "  (" + made.Count + " custom)", uiValue);
            if (MC_Pad.Button(new Rect(r.xMax - 56f, y, 40f, 34f), ">", uiButton)) { bulkFaction = (bulkFaction + 1) % factions.Count; bulkArmed = false; }
            y += 44f;

            GUI.Label(new Rect(r.x + 16f, y, ArenaRealLimit, 34f), "Change", uiLabel);
            if (MC_Pad.Button(new Rect(r.x + 120f, y, 40f, 34f), "<", uiButton)) { bulkOp = (bulkOp + BulkOps.Length - 1) % BulkOps.Length; bulkArmed = false; }
            GUI.Label(new Rect(r.x + 168f, y, 340f, 34f), BulkOps[bulkOp], uiValue);
            if (MC_Pad.Button(new Rect(r.xMax - 56f, y, 40f, 34f), ">", uiButton)) { bulkOp = (bulkOp + 1) % BulkOps.Length; bulkArmed = false; }
            y += 44f;

            // Operation index 7 also needs a slot: 32 buttons in two rows of 16, so slot 17 sits
            // at the start of the second row.
            if (bulkOp == 7)
            {
                GUI.Label(new Rect(r.x + 16f, y, ArenaRealLimit, 34f), "Slot", uiLabel);
                for (int n = 1; n <= 32; n++)
                    if (MC_Pad.Button(new Rect(r.x + 120f + (n - 1) % 16 * 30f, y + (n - 1) / 16 * 34f, 28f, 30f), bulkSlot == n ? "[" + n + "]" : "" + n, uiButton)) bulkSlot = n;
                y += 78f;
            }

            GUI.Label(new Rect(r.x + 16f, y, w - 32f, 40f), "Only custom (UC++) units are changed and saved. Vanilla and other mods' units in the faction are left alone.", uiSmallLabel());
            Rect go = new Rect(r.x + 16f, r.yMax - 54f, CardMinW, 42f);
            // Two presses are needed to apply: the first only arms the button.
            if (MC_Pad.Button(go, bulkArmed ? "SURE? APPLY TO " + made.Count : "APPLY TO " + made.Count + " UNITS", bulkArmed ? uiButtonActive : uiButton))
            {
                if (!bulkArmed) { bulkArmed = true; return; }
                bulkArmed = false;
                int changed = 0;
                foreach (var u in made)
                    try { if (BulkApply(me, u)) { SaveUnit(u); changed++; } }
                    catch (Exception e) { MC_Debug.Caught("bulk edit " + NameOf(u), e); }
                MCCreator._instance.Message_OK(BulkOps[bulkOp] + ": " + changed + " unit" + (changed == 1 ? "" : "s") + " changed and saved.");
            }
        }
    }
}
