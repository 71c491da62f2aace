/*
 * Runs the unit being edited through repeated test fights and turns the results into a summary
 * panel. An auto balance routine searches for a price by fighting the game's own units. StartArena
 * resets the per-run state. ArenaTick then starts each round through StartArenaRound and
 * StartTest, lowers the speed on slow frames and ends a round that runs past a real-time limit.
 * ArenaFightDone records the round, stops the test and either schedules the next round or calls
 * FinishArena. ArenaRows builds the panel text, cached until arenaRowsDirty is set. Balance works
 * the same way: BalanceTick starts a fight at the midpoint of a price range and BalanceFightDone
 * narrows that range. Both runs store slowMo before they start and restore it when they end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using UnityEngine.UI;

using Landfall.TABS;
using Landfall.TABS.AI.Components;

using GarneNo.Database;

namespace GarneNo
{
    public partial class MC_EditorTools : MonoBehaviour
    {
        /// <summary>
        /// Wraps MC_Abilities.SetValue so a failed edit is only logged as an error and never
        /// propagates to the UI code that called it.
        /// </summary>
        internal void Apply(UnitBlueprint unit, int index, MC_AbilityField field, object value)
        {
            try { MC_Abilities.SetValue(unit, index, field, value); }
            catch (Exception ex) { Debug.LogError("UC++ ability edit failed: " + ex); }
        }

        /// <summary>
        /// Returns a reference unit whose cost is nearest the basis unit's cost, and never the
        /// basis itself. The result is cached by basis and rounded price, so a basis costing 500.4
        /// is looked up as 500. Repeat calls reuse the cached unit until either the basis or that
        /// rounded price changes.
        /// </summary>
        internal UnitBlueprint SimilarCostUnit(UnitBlueprint basis)
        {
            if (basis == null) return null;
            int price = Mathf.RoundToInt(basis.GetUnitCost(true));
            if (similarFor == basis && similarCost == price && similarUnit != null) return similarUnit;
            // The reference list is rebuilt only when it is missing or has fewer than three units.
            // If the game offers fewer than three, the scan therefore runs again on every cache
            // miss.
            if (arenaRefs == null || arenaRefs.Count < 3) arenaRefs = ReferenceUnits();
            similarFor = basis;
            similarCost = price;
            // The search price is raised to at least ToolGroupGap. The basis is passed as leaveOut
            // so a unit is never matched with itself here.
            similarUnit = ClosestByCost(arenaRefs, Mathf.Max(ToolGroupGap, price), basis);
            return similarUnit;
        }

        /// <summary>
        /// Label text for the cost-matched opponent; shows "COST" when there is no unit
        /// UnitBlueprint being edited or no match is found.
        /// </summary>
        internal string ArenaSimilarName()
        {
            UnitBlueprint u = SimilarCostUnit(MCCreatorController._instance.ActiveAsset as UnitBlueprint);
            return u != null ? MC_Names.Pretty(MC_DatabaseMaster._instance.GetDisplayNameFromItem(u, AssetType.UNIT)) : "COST";
        }

        /// <summary>
        /// Picks the opponent in priority order: the balance reference while auto balance runs,
        /// then a mirror match while smokeBlueprint is set, then the cost-matched unit if that
        /// option is on, then the chosen opponent. If none of those applies, the unit fights
        /// itself.
        /// </summary>
        internal UnitBlueprint ChooseEnemy(UnitBlueprint blueprint)
        {
            if (balanceRunning) return balanceRef;
            if (smokeBlueprint != null) return blueprint;
            if (opponentSimilar)
            {
                UnitBlueprint u = SimilarCostUnit(blueprint);
                if (u != null) return u;
            }
            return opponent ?? blueprint;
        }

        /// <summary>
        /// While an arena runs, only the cancel button is offered. Otherwise the arena buttons
        /// appear only for a unit asset that can be tested while no other test, smoke, gallery or
        /// balance run is active. The bool passed to add is true for CANCEL, for any speed other
        /// than 1x, and for RESULT while the panel is open.
        /// </summary>
        internal void ArenaButtons(Action<string, Action, bool, string> add, AssetType type, UnitBlueprint editedUnit, List<ToolButton> buttons)
        {
            if (arenaRunning)
            {
                // The arena is cancelled before the test is stopped, so ArenaTick no longer starts
                // or judges rounds once the test ends.
                add("CANCEL ARENA", delegate { CancelArena(true); StopTest(true); },
                    true, "Stops the arena run now. The rounds already fought stay in the result panel.");
                return;
            }
            if (testRunning || editedUnit == null || type != AssetType.UNIT || !CanTest || smokeRunning || galleryRunning || balanceRunning) return;
            UnitBlueprint unit = editedUnit;
            buttons.Add(new ToolButton { Label = "RUN " + arenaRoundsWanted + (arenaRoundsWanted == 1 ? " ROUND" : " ROUNDS"),
                Click = delegate { StartArena(unit); },
                Tip = "Fights the unit against the VS opponent round after round (SIZE and GAP as for START), resets between rounds, then shows the win rate, fight time, damage, HP left, ability use, costs and a fair cost. Space or CANCEL ARENA stops it.",
                Group = "ARENA", Primary = true });
            add("ROUNDS " + arenaRoundsWanted, delegate
                {
                    // If the current count is not in ArenaRoundChoices, IndexOf gives -1, and (-1
                    // + 1) % length selects the first choice.
                    int at = Array.IndexOf(ArenaRoundChoices, arenaRoundsWanted);
                    // Wraps from the last choice back to the first.
                    arenaRoundsWanted = ArenaRoundChoices[(at + 1) % ArenaRoundChoices.Length];
                },
                false, "How many rounds the arena fights in a row: 1, 5 or 10. More rounds make the win rate steadier.");
            add("SPEED " + arenaSpeed.ToString("0.#", CultureInfo.InvariantCulture) + "x", delegate { ArenaNextSpeed(); },
                arenaSpeed != 1f, "How fast the arena rounds run: 1x, 2x or 4x. It drops a step by itself if the game gets slow.");
            if (arenaRounds.Count > 0)
                add("RESULT", delegate { arenaPanelOpen = !arenaPanelOpen; }, arenaPanelOpen, "Shows or hides the result of the last arena run.");
        }

        internal void ArenaNextSpeed()
        {
            // Cycles the speed the same way as the round count; an unknown current speed resets to
            // the first entry.
            int at = Array.IndexOf(ArenaSpeeds, arenaSpeed);
            arenaSpeed = ArenaSpeeds[(at + 1) % ArenaSpeeds.Length];
            // During a run the new speed applies at once. Time.timeScale changes only while a test
            // fight is active; otherwise StartArenaRound picks up arenaSpeed when it starts the
            // next round.
            if (arenaRunning)
            {
                slowMo = arenaSpeed;
                if (testRunning) Time.timeScale = slowMo;
            }
        }

        /// <summary>
        /// Prefixes the fight status line with the arena progress only while a run is active.
        /// </summary>
        internal string ArenaLine(string fightLine)
        {
            if (!arenaRunning) return fightLine;
            return arenaStatus + "   " + fightLine;
        }

        /// <summary>
        /// Refuses to start while any other run or test is active. It resets every per-run field
        /// and saves slowMo so that CancelArena and FinishArena can restore it. Setting arenaNextAt
        /// to the current time makes the next ArenaTick call start round one at once.
        /// </summary>
        internal void StartArena(UnitBlueprint unit)
        {
            if (unit == null || arenaRunning || testRunning || balanceRunning || galleryRunning || smokeRunning) return;
            arenaUnit = unit;
            arenaRunning = true;
            arenaCancelled = false;
            arenaTotal = arenaRoundsWanted;
            arenaRounds.Clear();
            arenaSlots.Clear();
            arenaFair = 0;
            arenaThrottled = false;
            arenaSlowMoBefore = slowMo;
            arenaUnitName = MC_Names.Pretty(unit.Entity.Name);
            arenaPanelOpen = true;
            arenaScroll = Vector2.zero;
            arenaRowsDirty = true;
            arenaStatus = "Arena: starting";
            arenaNextAt = Time.unscaledTime;
            MC_Debug.Crumb("arena", "arena of " + arenaUnitName + ", " + arenaTotal + " round(s) at " + arenaSpeed + "x");
        }

        /// <summary>
        /// StartArena refuses while an arena or test is running, so both are stopped first, without
        /// redrawing the view, before the same unit starts again.
        /// </summary>
        internal void RestartArena()
        {
            UnitBlueprint unit = arenaUnit;
            CancelArena(false);
            if (testRunning) StopTest(false);
            StartArena(unit);
        }

        /// <summary>
        /// Ends a run early but keeps the rounds already fought. arenaCancelled makes ArenaRows
        /// show a "Stopped" row, and ArenaSettle still estimates a fair cost from the partial
        /// results.
        /// </summary>
        internal void CancelArena(bool refreshView = true)
        {
            if (!arenaRunning) return;
            arenaRunning = false;
            arenaNextAt = 0f;
            arenaStatus = null;
            arenaCancelled = true;
            slowMo = arenaSlowMoBefore;
            ArenaSettle();
            arenaRowsDirty = true;
            // Hide the units that are still up; the result panel stays.
            if (!testRunning && refreshView)
            {
                MCModelViewer._instance.DisplayModel_SpawnedList = new List<GameObject>();
                MCModelViewer._instance.RefreshDisplay();
            }
        }

        /// <summary>
        /// Advances the arena state. If the edited asset is no longer the arena unit, the run is
        /// cancelled and any running test is stopped.
        /// </summary>
        internal void ArenaTick()
        {
            if (!arenaRunning) return;
            if (arenaUnit == null || !(MCCreatorController._instance.ActiveAsset is UnitBlueprint) || (MCCreatorController._instance.ActiveAsset as UnitBlueprint) != arenaUnit)
            {
                CancelArena(false);
                if (testRunning) StopTest(false);
                return;
            }
            // Between fights, a positive arenaNextAt is a scheduled round start. A zero value here
            // means the test ended without ArenaFightDone scheduling another round, so the run is
            // cancelled.
            if (!testRunning)
            {
                if (arenaNextAt > 0f)
                {
                    if (Time.unscaledTime >= arenaNextAt) { arenaNextAt = 0f; StartArenaRound(); }
                }
                else CancelArena(false);
                return;
            }
            // Smoothed real frame time, with each frame weighted 5%. An average of 0.016 followed
            // by a 0.05 frame becomes 0.016 + 0.05 × 0.034 ≈ 0.0177.
            arenaFrameAvg = Mathf.Lerp(arenaFrameAvg, Time.unscaledDeltaTime, 0.05f);
            // Give the round a moment before judging the frame rate.
            if (slowMo > 1.01f && Time.unscaledTime - arenaRoundReal > 2f && arenaFrameAvg > ArenaSlowFrame)
            {
                // Drops one step, from above 2.5x to 2x or from 2x to 1x. The average is reset to
                // 0.016 so a further drop needs a new run of slow frames.
                arenaSpeed = slowMo > 2.5f ? 2f : 1f;
                slowMo = arenaSpeed;
                Time.timeScale = slowMo;
                arenaThrottled = true;
                arenaFrameAvg = 0.016f;
                arenaRowsDirty = true;
            }
            // A round still undecided after ArenaRealLimit seconds of real time is ended as time
            // up, using the units still alive on each side.
            if (tryingSlot == 0 && testResult == null && Time.unscaledTime - arenaRoundReal > ArenaRealLimit)
                ArenaFightDone(AliveCount(redSide), AliveCount(blueSide), true);
        }

        /// <summary>
        /// Starts one arena round. Costs, size and the enemy name are recorded again each round, so
        /// the panel reports the values from the latest round. If StartTest does not actually start
        /// a test, the run is cancelled rather than left waiting.
        /// </summary>
        internal void StartArenaRound()
        {
            UnitBlueprint enemy = ChooseEnemy(arenaUnit);
            if (enemy == null)
            {
                CancelArena(true);
                MCCreator._instance.Message_OK("The arena found no opponent to fight.");
                return;
            }
            arenaEnemyName = MC_Names.Pretty(MC_DatabaseMaster._instance.GetDisplayNameFromItem((IDatabaseEntity)enemy, AssetType.UNIT));
            arenaMyCost = arenaUnit.GetUnitCost(true);
            arenaTheirCost = enemy.GetUnitCost(true);
            arenaSize = testSize;
            arenaStatus = "Arena " + (arenaRounds.Count + 1) + "/" + arenaTotal + " vs " + arenaEnemyName + ": " + ArenaScoreText();
            arenaRowsDirty = true;
            arenaRoundReal = Time.unscaledTime;
            arenaFrameAvg = 0.016f;
            slowMo = arenaSpeed;
            StartTest();
            if (!testRunning) CancelArena(true);
        }

        /// <summary>
        /// Counts a positive result as a win, a negative one as a loss and zero as a draw, the same
        /// rule ArenaRows uses.
        /// </summary>
        private string ArenaScoreText()
        {
            int w = 0, d = 0, l = 0;
            foreach (ArenaRound r in arenaRounds) { if (r.result > 0) w++; else if (r.result < 0) l++; else d++; }
            return w + " won, " + d + " drawn, " + l + " lost so far";
        }

        // How much of an army's hit points it still has, 0 to 1.
        internal static float HpShare(List<Unit> side)
        {
            float now = 0f, full = 0f;
            int gone = 0, counted = 0;
            foreach (Unit u in side)
            {
                // Units that are null or have no data still count as part of the army. Each one
                // adds the average max HP of the counted units to the total while adding nothing
                // to the current HP. Example: counted max HP 100 and 200, health 50 and dead, plus
                // one gone unit, gives full = 300 + 150 = 450 and a share of 50 / 450 ≈ 0.11. Max
                // HP is floored at 1, and an army with no counted units returns 0.
                if (u == null || u.data == null) { gone++; continue; }
                counted++;
                float max = Mathf.Max(1f, u.data.maxHealth);
                full += max;
                now += u.data.Dead ? 0f : Mathf.Clamp(u.data.health, 0f, max);
            }
            if (counted > 0) full += gone * (full / counted);
            return full > 0f ? now / full : 0f;
        }

        /// <summary>
        /// Records one finished round. A fight with time up measures its duration from
        /// testStartTime to the current game time; otherwise it measures to sideOutSince. Damage
        /// dealt is read from the red side and damage taken from the blue side.
        /// </summary>
        internal void ArenaFightDone(int red, int blue, bool timeUp)
        {
            ArenaRound r = new ArenaRound
            {
                timeUp = timeUp,
                time = timeUp ? Time.time - testStartTime : Mathf.Max(0f, sideOutSince - testStartTime),
                dealt = DamageDealt(redSide), taken = DamageDealt(blueSide),
                hpMine = HpShare(redSide), hpTheirs = HpShare(blueSide), left = red, theirLeft = blue
            };
            // If only one side has units left, that side wins. If neither does, the round is a
            // draw. If both remain, HP shares decide, with a 2% margin counted as a draw: 0.40 vs
            // 0.39 is a draw, while 0.45 vs 0.40 is a win.
            if (red > 0 && blue == 0) r.result = 1;
            else if (blue > 0 && red == 0) r.result = -1;
            else if (red == 0 && blue == 0) r.result = 0;
            else r.result = Mathf.Abs(r.hpMine - r.hpTheirs) < 0.02f ? 0 : r.hpMine > r.hpTheirs ? 1 : -1;
            arenaRounds.Add(r);
            // Fire and damage counts from the fight readout are added only when the readout
            // belongs to this unit. They add up across rounds, and ArenaRows divides them by the
            // round count.
            if (MC_FightReadout.Last == arenaUnit)
                foreach (KeyValuePair<int, MC_FightReadout.Stat> kv in MC_FightReadout.Rows())
                {
                    ArenaSlot slot = SlotOf(kv.Key);
                    slot.name = kv.Value.name;
                    slot.fires += kv.Value.fires;
                    slot.damage += kv.Value.damage;
                }
            // Ability hits are read from each red unit that has an IAbilityUnit, for slots 1 to
            // 32, and added into the same per-slot totals.
            foreach (Unit u in redSide)
            {
                IAbilityUnit core = u != null ? u.GetComponent<IAbilityUnit>() : null;
                if (core == null) continue;
                for (int i = 1; i <= 32; i++)
                {
                    int n = core.SlotHits(i);
                    if (n > 0) SlotOf(i).hits += n;
                }
            }
            arenaRowsDirty = true;
            StopTest(false);
            // Waits half a second of real time before ArenaTick starts the next round.
            if (arenaRounds.Count < arenaTotal) { arenaNextAt = Time.unscaledTime + 0.5f; return; }
            FinishArena();
        }

        /// <summary>
        /// Returns the totals for a slot, creating an empty entry the first time that slot is seen.
        /// </summary>
        private ArenaSlot SlotOf(int slot)
        {
            ArenaSlot s;
            if (!arenaSlots.TryGetValue(slot, out s)) { s = new ArenaSlot(); arenaSlots[slot] = s; }
            return s;
        }

        /// <summary>
        /// Estimates a fair cost only after at least one round: the suggested base cost is adjusted
        /// for abilities by WithAbilities. Any failure is logged and leaves arenaFair at 0, which
        /// hides the fair cost text.
        /// </summary>
        private void ArenaSettle()
        {
            arenaFair = 0;
            try
            {
                if (arenaUnit != null && arenaRounds.Count > 0)
                {
                    int basic = SuggestedCost(arenaUnit);
                    arenaFair = basic > 0 ? MC_AbilityEd.WithAbilities(arenaUnit, basic) : 0;
                }
            }
            catch (Exception ex) { MC_Debug.Caught("arena fair cost", ex); }
        }

        /// <summary>
        /// Ends a completed run. It restores the speed and settles the fair cost like CancelArena,
        /// but always clears the displayed models. It also puts the summary line into testResult
        /// and shows a banner with the win count.
        /// </summary>
        internal void FinishArena()
        {
            arenaRunning = false;
            arenaNextAt = 0f;
            arenaStatus = null;
            slowMo = arenaSlowMoBefore;
            ArenaSettle();
            arenaRowsDirty = true;
            MCModelViewer._instance.DisplayModel_SpawnedList = new List<GameObject>();
            MCModelViewer._instance.RefreshDisplay();
            testResult = ArenaSummaryLine();
            Debug.Log("UC++ " + testResult);
            MC_Debug.Crumb("arena", testResult);
            MC_Banner.Show("Arena: " + ArenaWins() + " of " + arenaRounds.Count + " won", new Color(0.45f, 0.85f, 0.8f));
        }

        private int ArenaWins()
        {
            int w = 0;
            foreach (ArenaRound r in arenaRounds) if (r.result > 0) w++;
            return w;
        }

        /// <summary>
        /// Averages fight time over the rounds; Mathf.Max(1, …) makes a run with no rounds report
        /// 0.0 s instead of dividing by zero.
        /// </summary>
        internal string ArenaSummaryLine()
        {
            float time = 0f;
            foreach (ArenaRound r in arenaRounds) time += r.time;
            time /= Mathf.Max(1, arenaRounds.Count);
            return "Arena: " + arenaUnitName + " vs " + arenaEnemyName + " - won " + ArenaWins() + " of " + arenaRounds.Count + ", " + time.ToString("0.0", CultureInfo.InvariantCulture) +
                " s a fight, cost " + Mathf.RoundToInt(arenaMyCost) + " vs " + Mathf.RoundToInt(arenaTheirCost) + (arenaFair > 0 ? ", fair cost about " + arenaFair : "");
        }

        /// <summary>
        /// Builds the label and value rows for the result panel. It totals every round, then
        /// divides by the round count to get per-fight figures.
        /// </summary>
        internal List<KeyValuePair<string, string>> ArenaRows()
        {
            List<KeyValuePair<string, string>> rows = new List<KeyValuePair<string, string>>();
            CultureInfo c = CultureInfo.InvariantCulture;
            int n = arenaRounds.Count;
            // Mathf.Min keeps the shown round number within the total. For example, 3 rounds done
            // of 5 shows "Round 4 of 5".
            if (arenaRunning)
                rows.Add(Row("Now", "Round " + Mathf.Min(n + 1, arenaTotal) + " of " + arenaTotal + ", speed " + slowMo.ToString("0.#", c) + "x" +
                    (arenaThrottled ? " (lowered: slow frames)" : "")));
            else if (arenaCancelled) rows.Add(Row("Stopped", "after " + n + " of " + arenaTotal + " rounds"));
            if (arenaEnemyName.Length > 0)
                rows.Add(Row("Fight", arenaSize + " " + arenaUnitName + " vs " + arenaSize + " " + arenaEnemyName));
            if (n == 0)
            {
                if (!arenaRunning) rows.Add(Row("Result", "No round was finished."));
                return rows;
            }
            int won = 0, lost = 0, drawn = 0, wentOn = 0;
            // quick starts at float.MaxValue; this is safe because at least one round exists past
            // the n == 0 return.
            float time = 0f, quick = float.MaxValue, slow = 0f, dealt = 0f, taken = 0f, hpMine = 0f, hpTheirs = 0f, left = 0f, theirLeft = 0f;
            foreach (ArenaRound r in arenaRounds)
            {
                if (r.result > 0) won++;
                if (r.result < 0) lost++;
                if (r.result == 0) drawn++;
                if (r.timeUp) wentOn++;
                time += r.time;
                quick = Mathf.Min(quick, r.time);
                slow = Mathf.Max(slow, r.time);
                dealt += r.dealt;
                taken += r.taken;
                hpMine += r.hpMine;
                hpTheirs += r.hpTheirs;
                left += r.left;
                theirLeft += r.theirLeft;
            }
            // The win rate counts only wins; draws lower it and are counted only in the verdict
            // score.
            float rate = (float)won / n;
            rows.Add(Row("Win rate", Mathf.RoundToInt(rate * 100f) + "%  (" + won + " won, " + drawn + " drawn, " + lost + " lost)" +
                (wentOn > 0 ? "; " + wentOn + " not finished in " + 75f.ToString("0", c) + " s, decided by HP left" : "")));
            rows.Add(Row("Fight time", (time / n).ToString("0.0", c) + " s on average" + (n > 1 ? " (" + quick.ToString("0.0", c) + " to " + slow.ToString("0.0", c) + ")" : "")));
            rows.Add(Row("Damage", "dealt " + (dealt / n).ToString("0", c) + ", taken " + (taken / n).ToString("0", c) + " per fight"));
            rows.Add(Row("HP left", "yours " + Mathf.RoundToInt(hpMine / n * 100f) + "% (" + (left / n).ToString("0.#", c) + " units), theirs " +
                Mathf.RoundToInt(hpTheirs / n * 100f) + "% (" + (theirLeft / n).ToString("0.#", c) + " units)"));
            int myCost = Mathf.RoundToInt(arenaMyCost), theirCost = Mathf.RoundToInt(arenaTheirCost);
            // Costs are shown per unit and multiplied by the army size used in the latest round.
            rows.Add(Row("Cost", "yours " + myCost + " x " + arenaSize + " = " + myCost * arenaSize + ", theirs " + theirCost + " x " + arenaSize + " = " + theirCost * arenaSize));
            // The fair cost and the verdict appear only once the run is no longer active, because
            // ArenaSettle computes arenaFair at the end.
            if (!arenaRunning)
            {
                if (arenaFair > 0)
                    rows.Add(Row("Fair cost", "about " + arenaFair + " (estimate from health, damage, speed and abilities; yours is " + myCost + ")"));
                rows.Add(Row("Verdict", ArenaVerdict(rate, (float)drawn / n, myCost, theirCost)));
            }
            // Lists each ability slot that either has recorded activity or is enabled in the power
            // store. The name comes from the readout, or else from the slot's main action.
            for (int slot = 1; slot <= 32; slot++)
            {
                ArenaSlot s;
                arenaSlots.TryGetValue(slot, out s);
                bool offered = arenaUnit != null && MC_UnitPowerStore.B(arenaUnit, "ab" + slot + ".enabled");
                if (s == null && !offered) continue;
                string which = s != null && s.name.Length > 0 ? s.name : arenaUnit != null && offered ? MC_AbilityEd.MainAction(arenaUnit, "ab" + slot).Name : "";
                // A slot with no fires and no hits reads "never fired", even if it is enabled.
                if (s == null || (s.fires == 0 && s.hits == 0)) rows.Add(Row("Ability " + slot, which + ": never fired"));
                else rows.Add(Row("Ability " + slot, which + ": fired " + (s.fires / n).ToString("0.#", c) + "x, " + (s.hits / n).ToString("0.#", c) + " hits, " + (s.damage / n).ToString("0", c) + " dmg per fight"));
            }
            string notes = ArenaSettingsNote();
            if (notes.Length > 0) rows.Add(Row("Arena settings", notes + " (Settings > UC++ > ARENA; they change the numbers)"));
            if (dummies) rows.Add(Row("Note", "FOES: DUMMIES is ignored here; the other side fights back."));
            return rows;
        }

        /// <summary>
        /// Scores wins plus half the draws, then compares that score with the cost ratio. Example:
        /// a 0.6 win rate and a 0.2 draw rate give 0.7, which "clearly wins". At a cost of 120
        /// against 100, the ratio is 1.2, which is within 1.25, so the cost "looks too low". If the
        /// opponent's cost is 0, the ratio is taken as 1.
        /// </summary>
        private string ArenaVerdict(float rate, float drawRate, int myCost, int theirCost)
        {
            float score = rate + drawRate * 0.5f;
            float ratio = theirCost > 0 ? (float)myCost / theirCost : 1f;
            string mine = score >= 0.7f ? "It clearly wins" : score >= 0.55f ? "It is slightly ahead" : score > 0.45f ? "It is about even" :
                score > 0.3f ? "It is slightly behind" : "It clearly loses";
            string cost = ratio > 1.25f ? "while costing " + ratio.ToString("0.0", CultureInfo.InvariantCulture) + "x as much" :
                ratio < 0.8f ? "while costing only " + ratio.ToString("0.0", CultureInfo.InvariantCulture) + "x as much" : "at about the same cost";
            string say;
            if (score >= 0.7f && ratio <= 1.25f) say = "Its cost looks too low for what it does.";
            else if (score <= 0.3f && ratio >= 0.8f) say = "Its cost looks too high for what it does.";
            else if (score >= 0.7f) say = "That is fair, it costs more.";
            else if (score <= 0.3f) say = "That is fair, it costs less.";
            else say = "Its cost looks about right.";
            // With fewer than five rounds, the verdict is marked as a rough guide.
            return mine + " " + cost + ". " + say + (arenaRounds.Count < 5 ? " (Few rounds: only a rough guide.)" : "");
        }

        /// <summary>
        /// Lists only the fight settings that differ from their neutral values. Gravity counts only
        /// when it is more than half a percent away from 100%.
        /// </summary>
        private static string ArenaSettingsNote()
        {
            List<string> on = new List<string>();
            if (MC_Mech3Cfg.On(MC_Mech3Cfg.Rain)) on.Add("rain");
            if (MC_Mech3Cfg.On(MC_Mech3Cfg.Night)) on.Add("night");
            if (Mathf.Abs(MC_Mech3Cfg.Num(MC_Mech3Cfg.Gravity, 100f) - 100f) > 0.5f) on.Add("gravity " + MC_Mech3Cfg.Num(MC_Mech3Cfg.Gravity, 100f).ToString("0", CultureInfo.InvariantCulture) + "%");
            if (MC_Mech3Cfg.Int(MC_Mech3Cfg.Wind) > 0) on.Add("wind");
            if (MC_Mech3Cfg.Int(MC_Mech3Cfg.Cover) > 0) on.Add("cover walls");
            return string.Join(", ", on.ToArray());
        }

        // The result panel sits just left of the stats panel, under the menu.
        internal void DrawArenaPanel(UnitBlueprint unit, float width)
        {
            // Rows are rebuilt only when marked dirty, so the round loop is not repeated on every
            // draw.
            if (arenaRowsCache == null || arenaRowsDirty) { arenaRowsCache = ArenaRows(); arenaRowsDirty = false; }
            float right = Mathf.Min(width - 24f, GuiRight - 8f);
            float stats = StatsPanelWidth(width);
            // The panel sits beside the stats panel only if at least 320 px remain after the stats
            // panel and a fixed 1058 px. Otherwise, and always during a test or arena run, it
            // takes the stats panel's width and is placed below, and arenaSlotTaken records that
            // it uses that place.
            float available = right - stats - 8f - 1058f;
            bool below = testRunning || arenaRunning || available < 320f;
            float windowWidth = below ? stats : Mathf.Min(430f, available);
            float x = below ? right - windowWidth : right - stats - 8f - windowWidth;
            arenaSlotTaken = below;
            float bottom = Mathf.Max(StatsBottom(), 280f);
            string padTag = null;
            Rect box = DrawRowPanel(x, windowWidth, 110f, bottom, "ARENA", arenaRowsCache, ref arenaScroll, padTag);
            // During a run only CANCEL is drawn. CLOSE and AGAIN appear after the run, and AGAIN
            // only when no other tool run blocks a test.
            if (arenaRunning)
            {
                if (MC_Pad.Button(new Rect(box.xMax - 90f, box.y + CardGap, 78f, 30f), "CANCEL", uiSmall)) { CancelArena(true); StopTest(true); }
                return;
            }
            if (MC_Pad.Button(new Rect(box.xMax - 82f, box.y + CardGap, 70f, 30f), "CLOSE", uiSmall)) { arenaPanelOpen = false; arenaSlotTaken = false; }
            if (CanTest && !smokeRunning && !galleryRunning && !balanceRunning && MC_Pad.Button(new Rect(box.xMax - 82f - 78f, box.y + CardGap, 72f, 30f), "AGAIN", uiSmall))
                StartArena(unit);
        }

        /// <summary>
        /// Clicking again while balance runs cancels it. It needs at least three reference units.
        /// The search range runs from a quarter to four times the guessed price. Example: a guess
        /// of 200 gives 50 to 800, and the first price tried is sqrt(50 × 800) = 200. The guess is
        /// never below 20.
        /// </summary>
        internal void StartBalance(UnitBlueprint unit)
        {
            if (unit == null || testRunning) return;
            if (balanceRunning) { CancelBalance(); return; }
            balanceRefs = ReferenceUnits();
            if (balanceRefs.Count < 3)
            {
                MCCreator._instance.Message_OK("Auto balance needs the game's own units to fight against, and too few were found.");
                return;
            }
            int guess = SuggestedCost(unit);
            guess = guess > 0 ? MC_AbilityEd.WithAbilities(unit, guess) : (int)unit.GetUnitCost(true);
            guess = Mathf.Max(20, guess);
            balanceUnit = unit;
            balanceLo = guess / 4f;
            balanceHi = guess * 4f;
            balanceRound = 0;
            balanceLog.Clear();
            balanceSlowMoBefore = slowMo;
            balanceRunning = true;
            balanceNextAt = Time.unscaledTime;
            MC_Debug.Crumb("balance", "auto balance of " + MC_Names.Pretty(unit.Entity.Name) + " from a guess of " + guess);
        }

        /// <summary>
        /// Stops scheduling balance fights and restores the speed saved when balance started.
        /// </summary>
        internal void CancelBalance()
        {
            if (!balanceRunning) return;
            balanceRunning = false;
            balanceNextAt = 0f;
            balanceStatus = null;
            slowMo = balanceSlowMoBefore;
        }

        /// <summary>
        /// Collects the game's own units that have a base and a right weapon and cost between 50
        /// and 6000, sorted from cheapest to most expensive.
        /// </summary>
        internal static List<UnitBlueprint> ReferenceUnits()
        {
            List<UnitBlueprint> units = new List<UnitBlueprint>();
            foreach (IDatabaseEntity entity in MC_DatabaseMaster._instance.db.UnitList)
            {
                UnitBlueprint u = entity as UnitBlueprint;
                if (u == null || u.UnitBase == null || u.RightWeapon == null) continue;
                if (!MC_DatabaseMaster._instance.IsVanilla(u.Entity.GUID)) continue;
                int cost = (int)u.GetUnitCost(true);
                if (cost >= 50 && cost <= 6000) units.Add(u);
            }
            units.Sort((UnitBlueprint a, UnitBlueprint b) => { return a.GetUnitCost(true).CompareTo(b.GetUnitCost(true)); });
            return units;
        }

        internal UnitBlueprint ClosestReference(float price)
        {
            return ClosestByCost(balanceRefs, price, null);
        }

        /// <summary>
        /// Compares prices by their log ratio, so 200 and 450 are equally far from 300 (|ln(2/3)| =
        /// |ln(3/2)| ≈ 0.405). With strict &lt;, the first of equal candidates wins, which is the
        /// cheaper one in a cost-sorted list. An empty list returns null.
        /// </summary>
        internal static UnitBlueprint ClosestByCost(List<UnitBlueprint> list, float price, UnitBlueprint leaveOut)
        {
            UnitBlueprint best = null;
            float bestDiff = float.MaxValue;
            foreach (UnitBlueprint u in list)
            {
                if (u == leaveOut) continue;
                float diff = Mathf.Abs(Mathf.Log(u.GetUnitCost(true)) - Mathf.Log(price));
                if (diff < bestDiff) { bestDiff = diff; best = u; }
            }
            return best;
        }

        /// <summary>
        /// Chooses army sizes from 1 to 8 on each side so both sides' total gold match on a log
        /// scale, with a small bonus of 0.004 per unit for larger armies. Example: price 300
        /// against 200 gives 2 vs 3 a score of -0.02 and 4 vs 6 a score of -0.04, so 4 vs 6 is
        /// chosen.
        /// </summary>
        internal static void EvenGold(float price, float refCost, out int mine, out int theirs)
        {
            mine = 1;
            theirs = 1;
            float best = float.MaxValue;
            for (int a = 1; a <= 8; a++)
            {
                for (int b = 1; b <= 8; b++)
                {
                    float diff = Mathf.Abs(Mathf.Log(a * price) - Mathf.Log(b * refCost)) - (a + b) * 0.004f;
                    if (diff < best) { best = diff; mine = a; theirs = b; }
                }
            }
        }

        /// <summary>
        /// Starts the next balance fight once its scheduled time has passed and no test is running.
        /// The price tried is the geometric midpoint of the current range, and fights always run at
        /// 2x. If the edited asset changed, balance is cancelled instead.
        /// </summary>
        internal void BalanceTick()
        {
            if (!balanceRunning || testRunning) return;
            if (balanceNextAt <= 0f || Time.unscaledTime < balanceNextAt) return;
            balanceNextAt = 0f;
            if (balanceUnit == null || !(MCCreatorController._instance.ActiveAsset is UnitBlueprint) || (MCCreatorController._instance.ActiveAsset as UnitBlueprint) != balanceUnit)
            {
                CancelBalance();
                return;
            }
            balancePrice = Mathf.Sqrt(balanceLo * balanceHi);
            balanceRef = ClosestReference(balancePrice);
            EvenGold(balancePrice, balanceRef.GetUnitCost(true), out balanceRed, out balanceBlue);
            string theirName = MC_Names.Pretty(balanceRef.Entity.Name);
            balanceStatus = "Auto balance " + (balanceRound + 1) + "/" + 7 + ": " + balanceRed + " of yours at " + balancePrice.ToString("0") +
                " vs " + balanceBlue + " " + theirName + " (" + balanceRef.GetUnitCost(true) + ")";
            slowMo = 2f;
            StartTest();
            if (!testRunning) CancelBalance();
        }

        /// <summary>
        /// A win means the unit is worth at least the price tried, so the lower bound rises;
        /// otherwise the upper bound falls. When both sides survive, the side keeping the larger
        /// share of its starting count is ahead: 2 of 4 (0.5) beats 2 of 6 (0.33).
        /// </summary>
        internal void BalanceFightDone(int red, int blue)
        {
            bool better;
            string how;
            if (red > 0 && blue == 0) { better = true; how = "won"; }
            else if (blue > 0 && red == 0) { better = false; how = "lost"; }
            else
            {
                float mine = (float)red / Mathf.Max(1, balanceRed), theirs = (float)blue / Mathf.Max(1, balanceBlue);
                better = mine > theirs;
                how = (red == 0 && blue == 0 ? "draw" : "time up") + ", " + (better ? "ahead" : "behind");
            }
            if (better) balanceLo = balancePrice; else balanceHi = balancePrice;
            balanceLog.Add(
                (balanceRound + 1) + ". " + balanceRed + " at " + balancePrice.ToString("0") + " vs " + balanceBlue + " " +
                MC_Names.Pretty(balanceRef.Entity.Name) + ": " + how);
            balanceRound++;
            StopTest(false);
            // Each round halves the log width of the range. Starting from a 16x range, seven
            // rounds leave about 2.2% between the bounds, and FinishBalance then runs. Rounds are
            // spaced 0.6 s apart.
            if (balanceRound < 7) { balanceNextAt = Time.unscaledTime + 0.6f; return; }
            FinishBalance();
        }
    }
}
