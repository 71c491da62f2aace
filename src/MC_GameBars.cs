using System.Collections.Generic;
using HarmonyLib;
using Landfall.TABC;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    // Hides the game's own unit health bars while the knob is on, by switching their root
    // canvas off. Canvases hidden this way are switched back on once the knob is off again.
    public static class MC_GameBars
    {
        static readonly HashSet<TABCUnitUI> hidden = MC_BattleReset.Track(new HashSet<TABCUnitUI>());

        public static void Install(Harmony h)
        {
            h.Patch(AccessTools.Method(typeof(TABCUnitUI), "LateUpdate"), postfix: new HarmonyMethod(typeof(MC_GameBars), "After"));
        }

        static void After(TABCUnitUI __instance)
        {
            if (__instance == null) return;
            bool off = MC_CombatHooks.GameBarsHidden;
            // With the knob off and nothing hidden, this skips the canvas lookup every frame.
            if (!off && hidden.Count == 0) return;
            try
            {
                var c = RootCanvas(__instance);
                if (c == null) return;
                if (off)
                {
                    // Only canvases this code switched off are recorded, so one the game disabled
                    // itself is never switched back on.
                    if (c.enabled) { c.enabled = false; hidden.Add(__instance); }
                }
                else if (hidden.Remove(__instance)) c.enabled = true;
            }
            catch (System.Exception ex) { MC_PatchGuard.Fail("MC_GameBars.After", ex); }
        }

        // The health bar's own root canvas, but only if it belongs to this unit.
        static Canvas RootCanvas(TABCUnitUI ui)
        {
            if (ui.m_HealthBar == null) return null;
            var c = ui.m_HealthBar.canvas;
            if (c == null) return null;
            c = c.rootCanvas;
            // A root canvas outside this unit's hierarchy is left alone, so a shared canvas is
            // never toggled.
            if (c == null || (c.transform != ui.transform && !c.transform.IsChildOf(ui.transform))) return null;
            return c;
        }
    }
}
