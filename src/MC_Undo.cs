using System;
using System.Collections.Generic;
using Landfall.TABS;
using GarneNo.Database;
using GarneNo.Fields;
using GarneNo.Helpers;
using UnityEngine;

namespace GarneNo
{
    /// <summary>Edit-mode undo/redo stack. Every field edit pushes one entry; ctrl+Z and ctrl+Y walk them.
    /// The record hooks the single write point (MC_UIElement.DataToAsset) so no caller has to opt in, and
    /// an Applying flag keeps undo/redo from recording themselves into the stack they are draining.</summary>
    public static class MC_Undo
    {
        /// <summary>
        /// Past 200 entries the oldest is dropped.
        /// </summary>
        const int MaxEntries = 200;

        class Entry
        {
            public MC_UIElement Element;
            /// <summary>
            /// The value before the edit; for list fields an asset ID or null.
            /// </summary>
            public object OldValue;
        }

        static readonly List<Entry> entries = new List<Entry>();
        static readonly List<Entry> redo = new List<Entry>();

        /// <summary>True while undo/redo is writing a value back, so DataToAsset does not re-record it.</summary>
        public static bool Applying { get; private set; }

        /// <summary>How many actions a ctrl+Z can take.</summary>
        public static int Count { get { return entries.Count; } }

        /// <summary>How many actions a ctrl+Y can retake.</summary>
        public static int RedoCount { get { return redo.Count; } }

        public static void Clear() { entries.Clear(); redo.Clear(); }

        /// <summary>The element's current value, normalised the same way the record path stores it.</summary>
        internal static object Current(MC_UIElement element)
        {
            // Normalised like Record, so undo and redo entries hold the same form.
            object value = element.DataFromAsset();
            if (element.ParamType == UI_FieldType.LISTITEM)
                value = NameToID(value, ((MC_UIData)element).valueAssetType);
            return value;
        }

        /// <summary>The oldest value still on the stack for this element, if there is one.</summary>
        public static bool OpenValue(MC_UIElement element, out object value)
        {
            // Searched from the oldest, so this is the value before the earliest edit still on the
            // stack.
            for (int i = 0; i < entries.Count; i++)
                if (entries[i].Element == element)
                {
                    value = entries[i].OldValue;
                    return true;
                }
            value = null;
            return false;
        }

        /// <summary>ctrl+Y: retake the latest undone action, pushing the current value back onto the stack.</summary>
        public static void Redo()
        {
            if (redo.Count == 0) return;
            Entry r = redo[redo.Count - 1];
            redo.RemoveAt(redo.Count - 1);
            // If the current value can't be read, no undo entry is pushed, but the redo still
            // applies.
            try { entries.Add(new Entry { Element = r.Element, OldValue = Current(r.Element) }); }
            catch (Exception) { }
            ApplyEntry(r);
        }

        /// <summary>Called at the single write point; entries must be the value being REPLACED, so this runs
        /// before the asset is mutated.</summary>
        public static void Record(MC_UIElement element, object newValue)
        {
            // Writes made by undo/redo, by a paused refresh or outside edit mode are never
            // recorded.
            if (Applying || element == null) return;
            if (MCCreatorController._instance.PauseRefresh) return;
            if (!MC_HelperFunctions.IsEditMode(MCCreatorController._instance.CurrentMode)) return;

            UI_FieldType fieldType = element.ParamType;
            object oldValue;
            // A field that can't be read records nothing.
            try { oldValue = element.DataFromAsset(); }
            catch (Exception) { return; }

            // List dropdowns are written as an asset ID; some read back an ID (the unit's weapon and prop
            // slots), others a display NAME, so normalise the stored value to an ID. A null / "None" /
            // "(...)" name or the empty ID means the slot was unset: record the id as null instead.
            if (fieldType == UI_FieldType.LISTITEM)
                oldValue = NameToID(oldValue, ((MC_UIData)element).valueAssetType);
            else
            {
                if (oldValue == null)
                    return;
                string s = oldValue as string;
                if (s != null && s == "ParamNotFound") return;
                // Unchanged values are skipped here; list fields skip this check and record even
                // when the ID is the same.
                if (Equals(oldValue, newValue)) return;
            }

            // One scrub gesture is a single undo step: the drag moves its ONE shared slider once
            // per frame, so every frame would push another entry, and ctrl+Z would walk the whole
            // drag back one frame at a time each press. A gesture keeps its ORIGINAL value: the
            // first entry is the step, the rest have nothing new to say.
            if (MC_Ed2Rows.Scrubbing && entries.Count > 0 && entries[entries.Count - 1].Element == element)
            {
                // The scrub is still a new edit, so redo history is dropped.
                redo.Clear();
                return;
            }

            entries.Add(new Entry { Element = element, OldValue = oldValue });
            redo.Clear();
            // RemoveAt(0) drops the oldest entry.
            if (entries.Count > MaxEntries)
                entries.RemoveAt(0);
        }

        /// <summary>Inverse of the record path for list entries: a display name back to its asset ID, or null
        /// when it names nothing real. An ID read back is kept.</summary>
        static object NameToID(object value, AssetType type)
        {
            if (value is DatabaseID) return (DatabaseID)value == new DatabaseID() ? null : value;
            string name = value as string;
            // Empty, "None" or "(" names mean unset; a name with no matching item also gives null.
            if (string.IsNullOrEmpty(name) || name == "None" || name.StartsWith("("))
                return null;
            object item = MC_DatabaseMaster._instance.GetItemByName(name, type, true);
            return item == null ? null : MC_DatabaseMaster._instance.GetItemGUID(item, type);
        }

        public static void Undo()
        {
            if (entries.Count == 0) return;
            Entry e = entries[entries.Count - 1];
            entries.RemoveAt(entries.Count - 1);
            // If the current value can't be read, nothing goes onto redo, but the undo still
            // applies.
            try { redo.Add(new Entry { Element = e.Element, OldValue = Current(e.Element) }); }
            catch (Exception) { }
            ApplyEntry(e);
        }

        static void ApplyEntry(Entry entry)
        {

            // Record checks this flag, so the write below is not pushed back onto the stack.
            Applying = true;
            try
            {
                // The element normalises and applies the value itself and fires its own component refresh, so
                // only the shared stat caption lags behind.
                entry.Element.DataToAsset(entry.OldValue);

                // Also keeps writes made during the redraw out of the stack.
                MCCreatorController._instance.PauseRefresh = true;
                try
                {
                    MC_FieldHolder holder = MC_FieldMaster._instance.GetEditFieldHolder();
                    if (holder != null && holder.RootField != null)
                        holder.RootField.Redraw();
                }
                finally
                {
                    MCCreatorController._instance.PauseRefresh = false;
                }
                MCModelViewer._instance.RefreshDisplay();
            }
            catch (Exception e)
            {
                // The entry has already moved between stacks; a failed write is only logged.
                UnityEngine.Debug.LogError("UC++ undo failed: " + e);
            }
            finally
            {
                Applying = false;
            }
        }
    }
}
