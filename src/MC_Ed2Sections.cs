/*
 * Copies the values of one editor section into a static clipboard and pastes them into a section
 * with the same parameter name, for example on another unit. List walks the edit field tree and
 * returns each copyable section with an indent level. Copy fills the group, collects its copyable
 * data fields depth-first and records each one's name, list indices and current value. Paste runs
 * only when the target has the same parameter name as the copied section. It finds each field by
 * name and both indices, writes the value, and then refreshes the viewer once. The clipboard keeps
 * its contents until the next Copy.
 */
using System;
using System.Collections.Generic;
using GarneNo.Fields;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Standard edition: per-section copy and paste. This is what you
    /// want when modeling one unit and reusing one slice of the look on
    /// another, rather than copying the whole unit.
    /// </summary>
    public static class MC_Ed2Sections
    {
        /// <summary>
        /// The name, list index and parent list index together identify one field, so fields
        /// repeated inside lists map back to the same slot.
        /// </summary>
        private class Item
        {
            public string param;
            public int listIndex;
            public int parentIndex;
            public object value;
        }

        /// <summary>
        /// The clipboard is cleared at the start of each Copy. clipGroup decides which section
        /// CanPaste accepts.
        /// </summary>
        private static readonly List<Item> clip = new List<Item>();
        private static string clipTitle;
        private static string clipGroup;
        public static string ClipTitle => clipTitle;
        public static int ClipCount => clip.Count;

        /// <summary>
        /// The copyable sections, in order: each top-level section plus
        /// the sub-sections nested within it, a few levels deep.
        /// </summary>
        public static List<KeyValuePair<MC_UIGroup, int>> List()
        {
            // Returns pairs of a group and its indent level. An exception is logged and the list
            // built so far is returned.
            List<KeyValuePair<MC_UIGroup, int>> each = new List<KeyValuePair<MC_UIGroup, int>>();
            try
            {
                MC_FieldHolder holder = MC_FieldMaster._instance.GetEditFieldHolder();
                if (holder != null && holder.RootField != null)
                    Walk(holder.RootField, 0, each);
            }
            catch (Exception ex)
            {
                MC_Debug.Caught("section list", ex);
            }
            return each;
        }

        /// <summary>
        /// Walk(root, 0) gives top-level groups indent 0, and their direct subgroups also get 0,
        /// because depth 1 minus 1 is 0. Groups at depth 2 get indent 1. A call with depth 5
        /// returns at once, so the deepest listed groups have indent 3.
        /// </summary>
        private static void Walk(MC_UIElement e, int depth, List<KeyValuePair<MC_UIGroup, int>> list)
        {
            if (e.ChildList == null || depth > 4)
                return;
            foreach (MC_UIElement child in e.ChildList)
            {
                MC_UIGroup g = child as MC_UIGroup;
                if (g != null)
                {
                    string name = g.ParamName ?? "";
                    // The walk does not go into skipped ability groups at all.
                    if (name.StartsWith("MCU_ab") || name.StartsWith("MCX_ab"))
                        continue;   // within-unit ability groups
                    // Category groups and the unit-powers page get no row
                    // of their own; their children are still listed.
                    if (!name.StartsWith("MCX_cat") && name != "MCUnitPowers")
                        list.Add(new KeyValuePair<MC_UIGroup, int>(g, Mathf.Max(0, depth - 1)));
                    Walk(g, depth + 1, list);
                }
                else
                {
                    // Lists get no row of their own, but their contents are walked, except for the
                    // list named Riders.
                    MC_UIList l = child as MC_UIList;
                    if (l != null && l.ParamName != "Riders")
                        Walk(l, depth + 1, list);
                }
            }
        }

        /// <summary>True for editable values; picks, materials, sprites
        /// and stored editor preferences are not copied.</summary>
        private static bool Copyable(MC_UIData d)
        {
            // Any field type not listed here returns false before the name checks run.
            switch (d.ParamType)
            {
                case UI_FieldType.EDITTEXT:
                case UI_FieldType.INT:
                case UI_FieldType.FLOAT:
                case UI_FieldType.BOOL:
                case UI_FieldType.DROPDOWN:
                case UI_FieldType.VECTOR3:
                case UI_FieldType.SOUND:
                case UI_FieldType.LISTITEM:
                    break;
                default:
                    return false;
            }
            string n = d.ParamName ?? "";
            // Name, icon and editor preferences stay out of the clipboard.
            if (n == "Name" || n == "SpriteIcon" || n.EndsWith(":preset")
                || n.EndsWith(":tools") || n.EndsWith(":theme") || n.EndsWith(":advanced"))
                return false;
            return true;
        }

        /// <summary>
        /// Collects depth-first with the parent before its children, the same order in which Locate
        /// searches.
        /// </summary>
        private static void Collect(MC_UIElement e, List<MC_UIData> into)
        {
            MC_UIData d = e as MC_UIData;
            if (d != null && Copyable(d))
                into.Add(d);
            if (e.ChildList != null)
                foreach (MC_UIElement child in e.ChildList)
                    Collect(child, into);
        }

        public static void Copy(MC_UIGroup group)
        {
            try
            {
                // Paste also calls FillAll on its target before searching, so both sides walk the
                // group after the same call.
                MC_UIGroup.FillAll(group, null);
                List<MC_UIData> found = new List<MC_UIData>();
                Collect(group, found);
                clip.Clear();
                foreach (MC_UIData d in found)
                {
                    object value;
                    try
                    {
                        // A field whose value cannot be read is left out of the clipboard.
                        value = MC_Undo.Current(d);
                    }
                    catch (Exception)
                    {
                        continue;   // not readable right now, skip it
                    }
                    // A null value is kept only for list items. The "ParamNotFound" marker string
                    // is never stored.
                    if (value == null && d.ParamType != UI_FieldType.LISTITEM)
                        continue;
                    if (value as string == "ParamNotFound")
                        continue;
                    clip.Add(new Item { param = d.ParamName, listIndex = d.ListIndex,
                        parentIndex = d.ParentListIndex, value = value });
                }
                // The group name and title are set even when no values were collected. CanPaste
                // still stays false while the clipboard is empty.
                clipGroup = group.ParamName;
                clipTitle = MC_Names.Pretty(group.DisplayName ?? group.ParamName);
                MC_Banner.Show("Copied " + clipTitle + " (" + clip.Count + " values)",
                    new Color(0.70f, 0.85f, 1.00f));
            }
            catch (Exception ex)
            {
                MC_Debug.Caught("copy section", ex);
            }
        }

        public static bool CanPaste(MC_UIGroup group)
        {
            return clip.Count > 0 && clipGroup == group.ParamName;
        }

        /// <summary>
        /// Returns the first field, in depth-first order, whose name and both indices match, or
        /// null if none does.
        /// </summary>
        private static MC_UIData Locate(MC_UIElement e, Item it)
        {
            MC_UIData d = e as MC_UIData;
            if (d != null && d.ParamName == it.param && d.ListIndex == it.listIndex
                && d.ParentListIndex == it.parentIndex)
                return d;
            if (e.ChildList != null)
                foreach (MC_UIElement child in e.ChildList)
                {
                    MC_UIData found = Locate(child, it);
                    if (found != null)
                        return found;
                }
            return null;
        }

        /// <summary>
        /// Paste copied look values into a section. Unit name and sprite
        /// picks, and the editor's own toggles, are not overwritten.
        /// </summary>
        public static void Paste(MC_UIGroup group)
        {
            if (!CanPaste(group))
                return;
            // Counts only the values actually written. For example, with 7 items of which 2 have
            // no matching field, the banner reads "5 of 7 values".
            int applied = 0;
            MC_Ed2Rows.HoldDisplay = true;   // one repaint at the end, not one per value
            try
            {
                MC_UIGroup.FillAll(group, null);
                foreach (Item it in clip)
                {
                    MC_UIData d;
                    try
                    {
                        d = Locate(group, it);
                        if (d == null)
                            continue;
                        d.DataToAsset(it.value);
                        applied++;
                    }
                    catch (Exception ex)
                    {
                        MC_Debug.Caught("paste value " + it.param, ex);
                    }
                }
            }
            finally
            {
                // Clears the hold even if a value write throws outside the inner catch, so later
                // edits are displayed again.
                MC_Ed2Rows.HoldDisplay = false;
            }
            try
            {
                // A failed viewer refresh is ignored, so the panel redraw and the banner still
                // happen.
                MCModelViewer._instance.RefreshDisplay();
            }
            catch (Exception)
            {
            }
            MC_EditorTools.RequestPanelRedraw();
            MC_Banner.Show("Pasted " + clipTitle + " (" + applied + " of " + clip.Count + " values)",
                new Color(0.70f, 0.85f, 1.00f));
        }
    }
}
