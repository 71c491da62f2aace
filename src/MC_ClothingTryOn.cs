using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GarneNo
{
    /// <summary>
    /// Shows the highlighted clothing item on the posed preview unit.
    /// </summary>
    public class MC_ClothingTryOn : MonoBehaviour
    {
        // Long enough that sweeping the pointer across rows shows nothing in between.
        private const float Delay = 0.1f;

        /// <summary>
        /// One hidden host object drives Update. It is created on the first Enter and survives
        /// scene loads.
        /// </summary>
        private static MC_ClothingTryOn instance;

        private static GameObject hoverRow;
        private static GameObject hoverProp;
        private static GameObject pickedProp;
        private static float changedAt;

        private static GameObject shown;
        private static List<GameObject> shownList;
        private static Landfall.TABS.UnitBlueprint shownUnit;
        private static ModeType shownMode;

        public static void Enter(GameObject row, GameObject prop)
        {
            // Ignored without a prop or when the picker has no try-on slot.
            if (prop == null || !MCPicker._instance.TryOnSlot(out int unused))
                return;
            hoverRow = row;
            hoverProp = prop;
            // Every change restarts the Delay wait.
            changedAt = Time.unscaledTime;
            Host();
        }

        /// <summary>Clears the hover only if it is still on this row.</summary>
        public static void Exit(GameObject row)
        {
            // An Exit arriving after Enter on a new row must not clear that new hover.
            if (row != hoverRow)
                return;
            hoverRow = null;
            hoverProp = null;
            changedAt = Time.unscaledTime;
        }

        public static void Picked(GameObject prop)
        {
            pickedProp = prop;
            changedAt = Time.unscaledTime;
        }

        /// <summary>
        /// Puts the preview's own list back if this still owns the display, and
        /// drops all tracking at once.
        /// </summary>
        public static void Stop()
        {
            hoverRow = null;
            hoverProp = null;
            pickedProp = null;
            if (shown != null && StillMine())
                Show(null);
            Forget();
        }

        private static void Host()
        {
            if (instance != null)
                return;
            GameObject go = new GameObject("MC_ClothingTryOn");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            instance = go.AddComponent<MC_ClothingTryOn>();
        }

        private static void Forget()
        {
            shown = null;
            shownList = null;
            shownUnit = null;
        }

        /// <summary>
        /// True only if the display list is the exact non-empty one Show recorded, for the same
        /// asset and mode.
        /// </summary>
        private static bool StillMine()
            => shownList != null
            && MCModelViewer._instance.DisplayModel_SpawnedList == shownList
            && shownList.Count > 0
            && ReferenceEquals(MCCreatorController._instance.ActiveAsset, shownUnit)
            && MCCreatorController._instance.CurrentMode == shownMode;

        private void Update()
        {
            try
            {
                Tick();
            }
            catch (Exception e)
            {
                // Drop all state so the fault does not repeat every frame.
                UnityEngine.Debug.LogWarning($"UC++ : clothing try-on: {e.Message}");
                hoverRow = null;
                hoverProp = null;
                pickedProp = null;
                Forget();
            }
        }

        private static void Tick()
        {
            if (!MCPicker._instance.IsOpen)
            {
                if (shown != null || hoverProp != null || pickedProp != null)
                    Stop();
                return;
            }

            // A row that was hidden without a pointer exit counts as exited.
            if (hoverRow != null && !hoverRow.activeInHierarchy)
                Exit(hoverRow);

            // The display list was rebuilt elsewhere: stop tracking it, but keep
            // what is shown so the same item is not shown again.
            if (shown != null && !StillMine())
            {
                GameObject keep = shown;
                Forget();
                shown = keep;
            }

            // Hover takes precedence over the picked item. With neither, null restores the
            // preview.
            GameObject wanted = hoverProp ?? pickedProp;
            // The wait is in unscaled time, so it runs while the game is paused. A hover at 2.00
            // shows at the first frame at or after 2.10.
            if (wanted == shown || Time.unscaledTime - changedAt < Delay)
                return;

            // Nothing is swapped in while the unit is being tested.
            if (MC_EditorTools.Instance != null && MC_EditorTools.Instance.IsTesting)
                return;

            // Restoring while not displaying would draw the preview unit for nothing.
            if (shownList == null && shown != null && wanted == null)
            {
                shown = null;
                return;
            }

            Show(wanted);
        }

        /// <summary>
        /// Rebuilds the preview with the item in the picker's try-on slot, then
        /// puts the blueprint's own lists back. A null item restores the preview.
        /// </summary>
        private static void Show(GameObject prop)
        {
            var unit = MCCreatorController._instance.ActiveAsset as Landfall.TABS.UnitBlueprint;
            // && binds first: stop if there is no unit, or if there is an item but no try-on slot.
            if (unit == null || prop != null && !MCPicker._instance.TryOnSlot(out int unusedSlot))
            {
                Forget();
                return;
            }

            if (prop == null)
            {
                MCModelViewer._instance.RefreshDisplay();
                Forget();
                return;
            }

            MCPicker._instance.TryOnSlot(out int slot);
            // The blueprint holds the trial arrays only during RefreshDisplay. finally restores
            // them even if that throws.
            GameObject[] propsWas = unit.m_props ?? new GameObject[0];
            Landfall.TABS.PropItemData[] propDataWas = unit.m_propData ?? new Landfall.TABS.PropItemData[0];

            var list = new List<GameObject>(propsWas);
            var data = new List<Landfall.TABS.PropItemData>(propDataWas);
            // Pad so both lists stay in step.
            while (data.Count < list.Count)
                data.Add(new Landfall.TABS.PropItemData());

            var props = new Landfall.TABS.PropItemData();
            string name = prop.name.ToLowerInvariant();
            // "left" is checked first, so a name with both sides gets Left. With neither, the enum
            // default is used.
            props.m_equip = name.Contains("left") ? Landfall.TABS.UnitRig.EquipType.Left
                : name.Contains("right") ? Landfall.TABS.UnitRig.EquipType.Right
                : default(Landfall.TABS.UnitRig.EquipType);

            // A slot outside the list appends the item instead.
            if (slot >= 0 && slot < list.Count)
            {
                list[slot] = prop;
                data[slot] = props;
            }
            else
            {
                list.Add(prop);
                data.Add(props);
            }

            try
            {
                unit.m_props = list.ToArray();
                unit.m_propData = data.ToArray();
                MCModelViewer._instance.RefreshDisplay();
            }
            finally
            {
                unit.m_props = propsWas;
                unit.m_propData = propDataWas;
            }

            shown = prop;
            // Kept by reference so a later rebuild elsewhere can be detected in StillMine.
            shownList = MCModelViewer._instance.DisplayModel_SpawnedList;
            shownUnit = unit;
            shownMode = MCCreatorController._instance.CurrentMode;
        }
    }
}
