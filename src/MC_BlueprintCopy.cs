/*
 * Copies every DatabaseID and DatabaseID[] field declared on UnitBlueprint, plus the fields named
 * in extraNames, from one blueprint onto another through reflection. It then fills in movement,
 * base, weapons and props, but only where the target has none of its own. The field list is built
 * on the first read of Fields and cached in a static list, so later calls reuse it. Each field is
 * copied inside its own try, so a failing field logs a warning and the rest still copy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Modifiers;
using UnityEngine;

namespace GarneNo
{
    // Copies every DatabaseID reference from one blueprint to another.
    public static class MC_BlueprintCopy
    {
        // Further fields copied along with the database ids.
        private static readonly HashSet<string> extraNames = new HashSet<string>
        {
            "m_hasCustomRider", "_attackSpeedMultiplier", "_damageMultiplaier",
            "_healthMultiplier", "_rangeMultiplier", "useCustomCost",
            "<customCost>k__BackingField", "voicePitch",
            "<leftProjectile>k__BackingField", "<rightProjectile>k__BackingField",
        };

        /// <summary>
        /// Stays null until Fields is first read, then holds the cached selection.
        /// </summary>
        private static List<FieldInfo> fields;

        private static List<FieldInfo> Fields
        {
            get
            {
                if (fields == null)
                {
                    fields = new List<FieldInfo>();
                    // DeclaredOnly leaves out fields inherited from base classes. NonPublic picks
                    // up private fields and auto-property backing fields such as the ones listed
                    // in extraNames.
                    foreach (var f in typeof(UnitBlueprint).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.FieldType == typeof(DatabaseID)
                            || f.FieldType == typeof(DatabaseID[])
                            || extraNames.Contains(f.Name))
                        {
                            fields.Add(f);
                        }
                    }
                }
                return fields;
            }
        }

        // Copies the fields one by one, then carries over the MovementComponents
        // and any parts the target is missing.
        public static void CopyUnserialized(UnitBlueprint src, UnitBlueprint dst)
        {
            // Null on either side, or copying a blueprint onto itself, leaves everything
            // untouched.
            if (src == null || dst == null || src == dst)
            {
                return;
            }
            foreach (var f in Fields)
            {
                try
                {
                    object value = f.GetValue(src);
                    DatabaseID[] arr = value as DatabaseID[];
                    if (arr != null)
                    {
                        // Clone gives dst its own shallow array, so later edits to one blueprint's
                        // id array do not show in the other. Values that are not arrays are
                        // assigned as they are.
                        value = arr.Clone();
                    }
                    f.SetValue(dst, value);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("UC++ : could not copy " + f.Name + " of " + src.name + ": " + ex.Message);
                }
            }

            // Movement is kept when the target has none of its own.
            try
            {
                // Any exception in this block is swallowed without a log, unlike the field copies
                // above and the fix-up below.
                if (src.MovementComponents != null &&
                    (dst.MovementComponents == null || dst.MovementComponents.Count == 0))
                {
                    // The new list is separate from src's list, but the movement component objects
                    // in it are the same instances.
                    dst.MovementComponents = new List<IMovementComponent>(src.MovementComponents);
                }
            }
            catch (Exception) { }
            // Fill in what the copy is still missing.
            try
            {
                // Each part is copied only when dst's is null, so parts the target already has are
                // never overwritten.
                if (dst.UnitBase == null && src.UnitBase != null)
                {
                    dst.UnitBase = src.UnitBase;
                }
                if (dst.RightWeapon == null && src.RightWeapon != null)
                {
                    dst.RightWeapon = src.RightWeapon;
                }
                if (dst.LeftWeapon == null && src.LeftWeapon != null)
                {
                    dst.LeftWeapon = src.LeftWeapon;
                }
                var sp = src.m_props;
                var dp = dst.m_props;
                // Props are taken only when dst has a null or empty array and src has at least one
                // entry.
                if ((dp == null || dp.Length == 0) && sp != null && sp.Length > 0)
                {
                    dst.m_props = (GameObject[])sp.Clone();
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("UC++ : could not fix up the copy of " + src.name + ": " + ex.Message);
            }
        }
    }
}
