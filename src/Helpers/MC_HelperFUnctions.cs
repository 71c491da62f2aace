/*
 * Static helpers for the editor UI: reading and cleaning InputField text, stretching a
 * RectTransform to anchor fractions, replacing or appending array elements, and converting between
 * the ModeType, PropType and AssetType enums. Several ModeType and AssetType conversions work on
 * the enum member's name and test substrings such as "UNIT" or "FACTION" in a fixed order, where
 * the first match wins. Adding a member whose name holds one of these words therefore changes what
 * it maps to. Names that match nothing fall back to the unit entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BillyTheKid.Main;
using Document.StartScreen.Character;
using Sirenix.Serialization;
using Landfall.TABS;
using Landfall.TABS.AI;
using StatusEffect = TABS_ENUMS.StatusEffect;
using Movement = MovementAnimation.MovementType;
using TargetingType = TABS_ENUMS.TargetingType;
using Stats = TABS_ENUMS.Stats;
using System.Linq;
using System.Reflection.Emit;
using TABS_ENUMS;
using Localization = TABS_Localization.Localization;
using System.Globalization;
using GarneNo.Database;

namespace GarneNo.Helpers {
    public static class MC_HelperFunctions {

        
        /// <summary>
        /// Parses with the invariant culture, so "1.5" reads as one and a half whatever the system
        /// locale; empty or non-numeric text makes float.Parse throw, so callers get an exception
        /// rather than a default.
        /// </summary>
        public static float ValidateFloatInput(InputField input) {
            return float.Parse(input.text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Strips every character that Path.GetInvalidFileNameChars reports, writes the cleaned
        /// text back into the field and returns it, so the value fits in a file name; e.g.
        /// "Knight/2" becomes "Knight2".
        /// </summary>
        public static string ValidateStringInput(InputField input) {
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            if (input.text.IndexOfAny(invalidChars) >= 0) {
                string invalidRegStr = new string(System.IO.Path.GetInvalidFileNameChars());

                for (int i = 0; i < invalidRegStr.Length; i++) {
                    var charx = invalidRegStr[i];
                    input.text = input.text.Replace(charx.ToString(), "");
                }
            }
            return input.text;
        }

        /// <summary>
        /// Replaces the element at index, or appends when index is past the end, e.g. index 5 on 3
        /// elements gives 4 elements; a null asset leaves the array as it is, and a null array counts as empty.
        /// </summary>
        public static T[] _UpdateOrAppendArray<T>(this T[] array, int index, T asset) {

            if (asset == null) { return array; }
            // Copies into a list, so the input array itself is not modified and the caller must
            // keep the returned array.
            List<T> tempList = new List<T>(array ?? new T[0]);
            if (index < tempList.Count) {
                tempList[index] = asset;
            } else {
                tempList.Add(asset);
            }
            return tempList.ToArray();
        }

        /// <summary>
        /// Makes the object fill the box given by fractions of its parent, e.g. xmin 0, xmax 0.5,
        /// ymin 0, ymax 1 covers the left half; a RectTransform is added when missing.
        /// </summary>
        public static void SetRect(ref GameObject gameObject, float xmin, float xmax, float ymin, float ymax) {
            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();

            if (rectTransform == null) {
                rectTransform = gameObject.AddComponent<RectTransform>();
            }

            rectTransform.pivot = new Vector3(0.0f, 0.5f);
            rectTransform.anchorMin = new Vector2(xmin, ymin);
            rectTransform.anchorMax = new Vector2(xmax, ymax);
            // Zeroing sizeDelta and both offsets after the anchors are set makes the rect match
            // the anchor box exactly, with no padding.
            rectTransform.sizeDelta = new Vector3(0, 0);
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.hasChanged = true;
        }


        /// <summary>
        /// True for any mode whose enum name contains "EDIT", so a new edit mode counts only if it
        /// is named that way.
        /// </summary>
        public static bool IsEditMode(ModeType modeType) {
            var modeName = System.Enum.GetName(typeof(ModeType), modeType);
            if (modeName.Contains("EDIT")) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only these five prop types have a home list; others, such as SPRITE or FACTIONUNIT, fall
        /// back to HOME_UNITS.
        /// </summary>
        public static ModeType PropTypeToListModeType(PropType propType) {
            if (propType == PropType.UNIT) { return ModeType.HOME_UNITS; }
            else if (propType == PropType.FACTION) { return ModeType.HOME_FACTIONS; }
            else if (propType == PropType.PROP) { return ModeType.HOME_PROPS; }
            else if (propType == PropType.WEAPON) { return ModeType.HOME_WEAPONS; }
            else if (propType == PropType.PROJECTILE) { return ModeType.HOME_PROJECTILES; }

            return ModeType.HOME_UNITS;
        }

        /// <summary>
        /// FACTIONUNIT maps to UNIT and SPRITE to ICON; any type not listed falls back to PROP.
        /// </summary>
        public static AssetType PropTypeToAssetType(PropType propType) {
            if (propType == PropType.UNIT) { return AssetType.UNIT; }
            else if (propType == PropType.FACTIONUNIT) { return AssetType.UNIT; }
            else if (propType == PropType.FACTION) { return AssetType.FACTION; }
            else if (propType == PropType.UNITBASE) { return AssetType.UNITBASE; }
            else if (propType == PropType.WEAPON) { return AssetType.WEAPON; }
            else if (propType == PropType.PROP) { return AssetType.PROP; }
            else if (propType == PropType.COMBATMOVE) { return AssetType.COMBATMOVE; }
            else if (propType == PropType.MATERIAL) { return AssetType.MATERIAL; }
            else if (propType == PropType.SPRITE) { return AssetType.ICON; }
            else if (propType == PropType.PROJECTILE) { return AssetType.PROJECTILE; }
            else if (propType == PropType.SOUND) { return AssetType.SOUND; }

            return AssetType.PROP;
        }

        /// <summary>
        /// E.g. EDIT_WEAPON contains "WEAPON" and maps to WEAPON, while a mode name with none of
        /// the keywords maps to UNIT.
        /// </summary>
        public static AssetType ModeTypeToAssetType(ModeType type) {
            var modeName = System.Enum.GetName(typeof(ModeType), type);
            if (modeName.Contains("UNIT")) {
                return AssetType.UNIT;
            }
            if (modeName.Contains("FACTION")) {
                return AssetType.FACTION;
            }
            if (modeName.Contains("WEAPON")) {
                return AssetType.WEAPON;
            }
            if (modeName.Contains("PROP")) {
                return AssetType.PROP;
            }
            if (modeName.Contains("PROJECTILE")) {
                return AssetType.PROJECTILE;
            }

            return AssetType.UNIT;
        }

        /// <summary>
        /// Because "UNITBASE" contains "UNIT", UNITBASE maps to HOME_UNITS; ICON matches no keyword
        /// and also ends at HOME_UNITS.
        /// </summary>
        public static ModeType AssetTypeToListMode(this AssetType type) {
            var modeName = System.Enum.GetName(typeof(AssetType), type);
            if (modeName.Contains("UNIT")) { return ModeType.HOME_UNITS; }
            if (modeName.Contains("FACTION")) { return ModeType.HOME_FACTIONS; }
            if (modeName.Contains("WEAPON")) { return ModeType.HOME_WEAPONS; }
            if (modeName.Contains("PROP")) { return ModeType.HOME_PROPS; }
            if (modeName.Contains("PROJECTILE")) { return ModeType.HOME_PROJECTILES; }
            return ModeType.HOME_UNITS;
        }

        /// <summary>
        /// Folds an edit or home mode to its home list, e.g. EDIT_PROPS gives HOME_PROPS, and a
        /// home mode maps to itself.
        /// </summary>
        public static ModeType ModeTypeToListMode(this ModeType type) {
            var modeName = System.Enum.GetName(typeof(ModeType), type);
            if (modeName.Contains("UNIT")) { return ModeType.HOME_UNITS; }
            if (modeName.Contains("FACTION")) { return ModeType.HOME_FACTIONS; }
            if (modeName.Contains("WEAPON")) { return ModeType.HOME_WEAPONS; }
            if (modeName.Contains("PROP")) { return ModeType.HOME_PROPS; }
            if (modeName.Contains("PROJECTILE")) { return ModeType.HOME_PROJECTILES; }

            return ModeType.HOME_UNITS;
        }

        /// <summary>
        /// E.g. HOME_WEAPONS gives EDIT_WEAPON and HOME_PROPS gives EDIT_PROPS.
        /// </summary>
        public static ModeType ModeTypeToEditMode(this ModeType type) {
            var modeName = System.Enum.GetName(typeof(ModeType), type);
            if (modeName.Contains("UNIT")) { return ModeType.EDIT_UNIT; }
            if (modeName.Contains("FACTION")) { return ModeType.EDIT_FACTION; }
            if (modeName.Contains("WEAPON")) { return ModeType.EDIT_WEAPON; }
            if (modeName.Contains("PROP")) { return ModeType.EDIT_PROPS; }
            if (modeName.Contains("PROJECTILE")) { return ModeType.EDIT_PROJECTILES; }

            return ModeType.HOME_UNITS;
        }


    }
}
