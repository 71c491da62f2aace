/*
 * Adds extra unit-editor fields, each keyed by "MCUE:" plus a short name, and moves their values
 * between the editor and a UnitBlueprint. The Add*Fields methods register the fields on MC_UIGroup
 * panels. DataFromAsset strips the prefix and switches on the rest to read a value, and
 * DataToAsset does the same to write one back. Static state is shared across calls: PreviewTeam,
 * autoCostField (set by AddMainFields and used by CostLabel) and a cached, sorted voice list whose
 * order fixes the voice dropdown's indices. Save and Load copy description, cost, voice, pitch and
 * projectile overrides to and from MC_SerializedUnitBlueprint, and voice changes end in
 * SyncVoicePaths.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DM;
using TFBGames;
using UnityEngine;
using UnityEngine.UI;
using Landfall.TABS;
using GarneNo.Database;
using GarneNo.Fields;

namespace GarneNo
{
    // Extra unit editor fields: blueprint description, a preview team switch, icon/cost
    // rows under "Main", weapon flip, per-weapon projectiles, voice settings and a per-prop equip side.
    public static class MC_UnitEditorExtras
    {
        /// <summary>
        /// DataFromAsset and DataToAsset drop exactly Prefix.Length characters before switching, so
        /// every key they receive must start with this prefix.
        /// </summary>
        public const string Prefix = "MCUE:";
        /// <summary>
        /// Any custom cost this class writes is clamped into MinCost..MaxCost, both in the editor
        /// and when loading a save that uses a custom cost.
        /// </summary>
        public const int MinCost = 20;
        public const int MaxCost = 65535;

        /// <summary>
        /// Reaches the blueprint's instance fields whether they are public or not.
        /// </summary>
        private const BindingFlags AnyField = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Each field is looked up by name once and may be null if the blueprint lacks it. Every
        /// use here checks for null before reading or writing.
        /// </summary>
        private static readonly FieldInfo CostCached = typeof(UnitBlueprint).GetField("calculatedCost", AnyField);
        private static readonly FieldInfo VocalPath = typeof(UnitBlueprint).GetField("vocalPathData", AnyField);
        private static readonly FieldInfo DeathPath = typeof(UnitBlueprint).GetField("deathPathData", AnyField);
        private static readonly FieldInfo VocalRefField = typeof(UnitBlueprint).GetField("vocalRef", AnyField);
        private static readonly FieldInfo DeathRefField = typeof(UnitBlueprint).GetField("deathRef", AnyField);
        private static readonly FieldInfo LeftWeaponId = typeof(UnitBlueprint).GetField("m_leftWeaponDatabaseId", AnyField);
        private static readonly FieldInfo RightWeaponId = typeof(UnitBlueprint).GetField("m_rightWeaponDatabaseId", AnyField);

        /// <summary>
        /// This is an editor preview setting shared by all units. It is read and written through
        /// the "team" field and is never stored by Save.
        /// </summary>
        public static Team PreviewTeam = Team.Blue;

        /// <summary>
        /// Stays null until AddMainFields runs. CostLabel does nothing while it is null.
        /// </summary>
        private static MC_UIData autoCostField;

        // ---- Fields ----

        public static void AddIconFields(MC_UIGroup main)
        {
            // Buttons have no value: DataFromAsset returns null for them, and their action runs in
            // DataToAsset when the editor writes to the key.
            main.AddData(UI_FieldType.BUTTON, Prefix + "takePhoto", "Take photo (use the preview as the icon)",
                         AssetType.UNIT, false, true);
        }

        public static void AddMainFields(MC_UIGroup main)
        {
            FixDescriptionField(main.AddData(UI_FieldType.EDITTEXT, Prefix + "description", "Description",
                                             AssetType.UNIT, false, true));
            // The text after the colon lists the dropdown options separated by '/'. The written
            // index is 0 for Blue and 1 for Red.
            main.AddData(UI_FieldType.DROPDOWN, Prefix + "team", "Preview team:Blue/Red",
                         AssetType.UNIT, false, true);

            MC_UIGroup cost = main.AddGroup("MCUE_cost", "Cost", false, true);
            autoCostField = cost.AddData(UI_FieldType.BOOL, Prefix + "autoCost", "Auto cost",
                                         AssetType.UNIT, true, true);
            cost.AddData(UI_FieldType.INT, Prefix + "customCost", "Custom cost (20-65535)",
                         AssetType.UNIT, true, true);
        }

        public static void AddWeaponFields(MC_UIGroup combat, MC_UIGroup left, MC_UIGroup right)
        {
            combat.AddData(UI_FieldType.BUTTON, Prefix + "flip", "Flip weapons (swap left and right)",
                           AssetType.UNIT, false, true);
            // The picker works with DatabaseIDs. ProjId converts the unit's projectile into one,
            // and ProjClone turns a chosen ID back into a projectile.
            left.AddData(UI_FieldType.LISTITEM, Prefix + "projL", "Projectile override (ranged only)",
                         AssetType.PROJECTILE, false, true);
            right.AddData(UI_FieldType.LISTITEM, Prefix + "projR", "Projectile override (ranged only)",
                          AssetType.PROJECTILE, false, true);
        }

        public static void AddPropFields(MC_UIGroup prop)
        {
            // One field per prop entry. parentListIndex picks the entry in m_propData, and the
            // option index is clamped into the equip-type range when written.
            prop.AddData(UI_FieldType.DROPDOWN, Prefix + "equip:Prop", "Equip side:Both/Left/Right",
                         AssetType.UNIT, false, true);
        }

        public static void AddSoundFields(MC_UIGroup sounds)
        {
            // VoiceLabel reads the cached voice list here, so option i stays tied to Voices()[i -
            // 1] for as long as that cache lives.
            sounds.AddData(UI_FieldType.DROPDOWN, Prefix + "voice", VoiceLabel(), AssetType.UNIT, false, true);
            sounds.AddData(UI_FieldType.BUTTON, Prefix + "voicePlay", "Play voice", AssetType.UNIT, false, true);
            sounds.AddData(UI_FieldType.FLOAT, Prefix + "voicePitch", "Voice pitch (0.25-3)", AssetType.UNIT, false, true);
            sounds.AddData(UI_FieldType.NOTE, Prefix + "note",
                           "A voice replaces the vocal and death sounds below. Pick None to use them.",
                           AssetType.UNIT, false, true);
        }


        // Update the description when editing ends rather than on every change, and make the
        // input multi-line so Enter adds a new line.
        private static void FixDescriptionField(MC_UIData field)
        {
            try
            {
                // Passing true also finds the InputField on an inactive child.
                InputField input = field.FieldItem.fieldObject.GetComponentInChildren<InputField>(true);
                if (input == null) return;

                // Removing the per-keystroke listeners means the text reaches the blueprint once,
                // through onEndEdit. A null end value is stored as an empty string.
                input.onValueChanged.RemoveAllListeners();
                input.lineType = InputField.LineType.MultiLineNewline;
                input.onEndEdit.AddListener(value => field.UpdateFromField(value ?? ""));
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : description field: " + e.Message);
            }
        }

        // ---- Values ----

        public static object DataFromAsset(string paramName, UnitBlueprint unit, int listIndex, int parentListIndex)
        {
            // For example, "MCUE:projL" becomes "projL".
            switch (paramName.Substring(Prefix.Length))
            {
                case "description":  return unit.UnitDescription ?? "";
                case "team":         return PreviewTeam == Team.Red ? 1 : 0;
                // Reading this field also refreshes the checkbox label with the current auto cost.
                // The box shows ticked when no custom cost is in use.
                case "autoCost":     CostLabel(unit); return !unit.useCustomCost;
                // A stored custom cost is shown clamped, so 10 displays as 20. Without a custom
                // cost the field shows the unclamped auto cost.
                case "customCost":   return (int)(unit.useCustomCost ? (uint)Mathf.Clamp(unit.customCost, MinCost, MaxCost) : AutoCost(unit));
                case "voice":        return VoiceIndex(unit.voiceBundle);
                // A pitch of zero or below is shown as 1.
                case "voicePitch":   return unit.VoicePitch > 0 ? unit.VoicePitch : 1f;
                case "projL":        return ProjId(unit.leftProjectile);
                case "projR":        return ProjId(unit.rightProjectile);
                case "equip:Prop":
                    // Returns 0, the first option, when the list, the index or the entry is
                    // missing.
                    if (unit.m_propData != null && parentListIndex >= 0 && parentListIndex < unit.m_propData.Length && unit.m_propData[parentListIndex] != null)
                        return (int)unit.m_propData[parentListIndex].m_equip;
                    return 0;
                case "flip":
                case "note":
                case "takePhoto":
                case "voicePlay":
                    return null;
                // Unknown keys return the string "ParamNotFound" rather than null, which keeps
                // them distinct from the buttons.
                default:             return "ParamNotFound";
            }
        }

        public static bool DataToAsset(string paramName, UnitBlueprint unit, object value, int listIndex, int parentListIndex)
        {
            switch (paramName.Substring(Prefix.Length))
            {
                case "description":
                    unit.UnitDescription = (value as string) ?? "";
                    break;
                case "team":
                    // Any value other than the int 1, including a non-int, selects Blue.
                    PreviewTeam = value is int && (int)value == 1 ? Team.Red : Team.Blue;
                    break;
                case "autoCost":
                {
                    // A value that is not a bool counts as unticked, meaning a custom cost.
                    bool auto = value is bool && (bool)value;
                    // Switching to a custom cost with an out-of-range stored value seeds it from
                    // the auto cost, clamped. A stored 0 with an auto cost of 150 becomes 150, and
                    // an auto cost of 5 becomes 20.
                    if (!auto && (unit.customCost < MinCost || unit.customCost > MaxCost))
                        unit.customCost = Mathf.Clamp((int)AutoCost(unit), MinCost, MaxCost);
                    unit.useCustomCost = !auto;
                    break;
                }
                case "customCost":
                    if (value is int)
                    {
                        // Editing the number also switches the unit to a custom cost. For example,
                        // 70000 is stored as 65535.
                        unit.customCost = Mathf.Clamp((int)value, MinCost, MaxCost);
                        unit.useCustomCost = true;
                    }
                    break;
                case "voice":
                {
                    List<VoiceBundle> all = Voices();
                    int i = value is int ? (int)value : 0;
                    // Index 0 or any index past the list clears the voice. Index 3 selects
                    // Voices()[2].
                    unit.voiceBundle = (i > 0 && i <= all.Count) ? all[i - 1] : null;
                    SyncVoicePaths(unit);
                    break;
                }
                case "voicePitch":
                    // Only a float is accepted; 5 is stored as 3 and 0.1 as 0.25.
                    if (value is float)
                        unit.VoicePitch = Mathf.Clamp((float)value, 0.25f, 3f);
                    break;
                case "voicePlay":
                    PlayVoice(unit);
                    break;
                case "projL":
                    // Every write builds a fresh clone. A default ID gives null, which clears the
                    // override.
                    unit.leftProjectile = ProjClone(value);
                    break;
                case "projR":
                    unit.rightProjectile = ProjClone(value);
                    break;
                case "equip:Prop":
                    if (unit.m_propData != null && parentListIndex >= 0 && parentListIndex < unit.m_propData.Length && value is int)
                    {
                        // A missing entry is replaced by a new PropItemData, so the choice is
                        // stored even for an empty slot.
                        PropItemData pd = unit.m_propData[parentListIndex] ?? new PropItemData();
                        pd.m_equip = (UnitRig.EquipType)Mathf.Clamp((int)value, (int)UnitRig.EquipType.Both, (int)UnitRig.EquipType.Right);
                        unit.m_propData[parentListIndex] = pd;
                    }
                    break;
                case "flip":
                    Flip(unit);
                    // Redraws the panel so the swapped weapons and projectiles show.
                    MC_EditorTools.RequestPanelRedraw();
                    break;
                case "takePhoto":
                    // Redraws only when Take reports a photo was taken.
                    if (MC_UnitPhoto.Take(unit))
                        MC_EditorTools.RequestPanelRedraw();
                    break;
                default:
                    // Unknown keys return false. Every handled key returns true, even when its
                    // value was ignored.
                    return false;
            }

            return true;
        }


        // Clear the cached cost so GetAutoCost calculates it again.
        public static uint AutoCost(UnitBlueprint unit)
        {
            try
            {
                // The cached flag is reset first so GetAutoCost(true) recalculates. Any exception
                // gives 0, which the "autoCost" branch then clamps up to 20 when seeding a custom
                // cost.
                if (CostCached != null) CostCached.SetValue(unit, false);
                return unit.GetAutoCost(true);
            }
            catch (Exception) { return 0; }
        }

        // The "Auto cost" checkbox keeps its own label, so shoehorn the gold figure into it.
        private static void CostLabel(UnitBlueprint unit)
        {
            try
            {
                if (autoCostField == null || autoCostField.FieldItem == null || autoCostField.FieldItem.fieldObject == null) return;
                // Expects the label's Text on the first child of the first child; any failure
                // leaves the label unchanged.
                Text t = autoCostField.FieldItem.fieldObject.transform.GetChild(0).GetChild(0).GetComponent<Text>();
                if (t != null) t.text = "Auto cost (" + AutoCost(unit) + " gold)";
            }
            catch (Exception) { }
        }


        // ---- Voices ----

        private static List<VoiceBundle> voices;

        private static List<VoiceBundle> Voices()
        {
            // The list is built once and kept even if building threw partway or found nothing.
            // Dropdown indices therefore stay stable, and voices added later are not listed.
            if (voices != null) return voices;

            voices = new List<VoiceBundle>();
            try
            {
                foreach (VoiceBundle b in ContentDatabase.Instance().GetAllVoiceBundles())
                    if (b != null) voices.Add(b);
                // The list is sorted case-insensitively by display name, and this order is the
                // dropdown's option order.
                voices.Sort((a, b) => string.Compare(VoiceName(a), VoiceName(b), StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : voice list: " + e.Message);
            }
            return voices;
        }

        private static string VoiceName(VoiceBundle b)
        {
            // Prefers the entity's name and falls back to the object name, then to "Voice" if both
            // are null. '/' and ':' are replaced because they would split the dropdown label.
            string n = b.Entity != null && !string.IsNullOrEmpty(b.Entity.Name) ? b.Entity.Name : b.name;
            return (MC_Names.Pretty(n) ?? n ?? "Voice").Replace("/", "-").Replace(":", "-");
        }

        private static string VoiceLabel()
        {
            List<string> names = new List<string> { "None (sounds below)" };
            foreach (VoiceBundle b in Voices()) names.Add(VoiceName(b));
            return "Voice:" + string.Join("/", names.ToArray());
        }

        private static int VoiceIndex(VoiceBundle b)
        {
            // A voice missing from the list gives -1 + 1 = 0, so it shows as None.
            return b == null ? 0 : Voices().IndexOf(b) + 1;
        }

        private static VoiceBundle FindVoice(DatabaseID id, string name)
        {
            // A GUID match wins. Names are compared only when no entity GUID matches.
            foreach (VoiceBundle b in Voices())
                if (b.Entity != null && b.Entity.GUID == id) return b;
            foreach (VoiceBundle b in Voices())
                if (b.name == name) return b;
            return null;
        }

        // Cuts a sound reference off at its first '('.
        private static string StripPitch(string r)
        {
            if (string.IsNullOrEmpty(r)) return r;
            // A '(' at index 0 leaves the string whole, because i must be above 0.
            int i = r.IndexOf('(');
            return i > 0 ? r.Substring(0, i) : r;
        }

        // Mirror the voice's sound references into the unit's audio paths.
        public static void SyncVoicePaths(UnitBlueprint unit)
        {
            try
            {
                // Without a voice, the unit's own vocalRef and deathRef are used with anything
                // from '(' onwards removed.
                string vocal = unit.voiceBundle != null ? unit.voiceBundle.VocalRef : StripPitch(VocalRefField?.GetValue(unit) as string);
                string death = unit.voiceBundle != null ? unit.voiceBundle.DeathRef : StripPitch(DeathRefField?.GetValue(unit) as string);

                SetPath(VocalPath, unit, vocal);
                SetPath(DeathPath, unit, death);
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : voice paths: " + e.Message);
            }
        }

        private static void SetPath(FieldInfo f, UnitBlueprint unit, string r)
        {
            if (f == null) return;

            // An empty reference stores a null path. Otherwise ValidateAndAssignPathData fills p.
            AudioPathData p = null;
            if (!string.IsNullOrEmpty(r))
                AudioPathData.ValidateAndAssignPathData(r, ref p, unit);

            // Null is written too, so an empty reference clears the unit's path.
            f.SetValue(unit, p);
        }

        private static void PlayVoice(UnitBlueprint unit)
        {
            string vocal = unit.voiceBundle != null ? unit.voiceBundle.VocalRef : StripPitch(VocalRefField?.GetValue(unit) as string);
            // Shows a banner instead of trying to play an empty reference.
            if (string.IsNullOrEmpty(vocal))
            {
                MC_Banner.Show("No voice set", new Color(1f, 0.6f, 0.4f));
                return;
            }

            try
            {
                // Plays at the main camera so it can be heard, or at the origin if there is none.
                // A pitch of zero or below plays at 1.
                Vector3 position = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
                ServiceLocator.GetService<SoundPlayer>().PlaySoundEffect(vocal, 1f, position, default(SoundEffectVariations.MaterialType),
                                                                        null, unit.VoicePitch > 0 ? unit.VoicePitch : 1f);
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : play voice: " + e.Message);
            }
        }


        // ---- Projectile overrides ----

        private static DatabaseID ProjId(ProjectileEntity p)
        {
            // Null, or a failed lookup, gives the default DatabaseID. LoadProj and ProjClone read
            // that as no override.
            if (p == null) return default;
            try { return MC_DatabaseMaster._instance.GetItemGUID(p.gameObject, AssetType.PROJECTILE); }
            catch (Exception) { return default; }
        }

        // The picker gives back a DatabaseID; the unit owns a registered clone.
        private static ProjectileEntity ProjClone(object value)
        {
            object source = null;

            // The default ID means no override. A failed lookup leaves source null, and
            // ProjCloneOf then returns null.
            if (value is DatabaseID id && id != default(DatabaseID))
            {
                try { source = MC_DatabaseMaster._instance.GetItemByGUID(id, AssetType.PROJECTILE); }
                catch (Exception) { }
            }

            return ProjCloneOf(source);
        }

        private static ProjectileEntity ProjCloneOf(object template)
        {
            // Anything that is not a GameObject, null included, gives no override.
            if (!(template is GameObject)) return null;

            GameObject clone = MC_DatabaseMaster._instance.CloneItemGameObject(template, AssetType.PROJECTILE);
            if (clone == null) return null;

            // Adds a Projectile component if missing. The clone is still only used when it carries
            // a ProjectileEntity; otherwise null is returned and the override is cleared.
            if (clone.GetComponent<Projectile>() == null) clone.AddComponent<Projectile>();

            ProjectileEntity entity = clone.GetComponent<ProjectileEntity>();
            if (entity == null)
                Debug.LogWarning("UC++ : projectile '" + clone.name + "' has no ProjectileEntity; override skipped.");
            return entity;
        }


        // ---- Weapon flip ----

        // Swap every left/right pair.
        public static void Flip(UnitBlueprint unit)
        {
            // Weapons, their prop data and projectile overrides are each swapped through a
            // temporary.
            GameObject lw = unit.LeftWeapon;
            GameObject rw = unit.RightWeapon;
            unit.LeftWeapon = rw;
            unit.RightWeapon = lw;

            PropItemData ld = unit.LeftWeaponData;
            unit.LeftWeaponData = unit.RightWeaponData;
            unit.RightWeaponData = ld;

            ProjectileEntity lp = unit.leftProjectile;
            unit.leftProjectile = unit.rightProjectile;
            unit.rightProjectile = lp;

            try
            {
                // The stored database IDs are swapped by reflection only when both fields exist. A
                // failure there is ignored and keeps the swaps already made.
                if (LeftWeaponId != null && RightWeaponId != null)
                {
                    object id = LeftWeaponId.GetValue(unit);
                    LeftWeaponId.SetValue(unit, RightWeaponId.GetValue(unit));
                    RightWeaponId.SetValue(unit, id);
                }
            }
            catch (Exception) { }
        }


        // ---- Save / load ----

        public static void Save(UnitBlueprint unit, MC_SerializedUnitBlueprint s)
        {
            // Load returns straight away unless this flag is set, so saves without these fields
            // leave the unit untouched.
            s.m_extrasSaved = true;
            s.m_description = unit.UnitDescription;
            s.m_useCustomCost = unit.useCustomCost;
            s.m_customCost = unit.customCost;

            // The voice GUID and name are written only when a voice is set. Load treats a default
            // GUID with an empty name as no voice.
            if (unit.voiceBundle != null)
            {
                s.m_voiceBundle = unit.voiceBundle.Entity != null ? unit.voiceBundle.Entity.GUID : default(DatabaseID);
                s.m_voiceBundleName = unit.voiceBundle.name;
            }
            // A pitch of zero or below is saved as 1.
            s.m_voicePitch = unit.VoicePitch > 0 ? unit.VoicePitch : 1f;

            s.m_leftProjectile_id = ProjId(unit.leftProjectile);
            // The display name is saved so LoadProj can look the projectile up by name if the GUID
            // lookup fails.
            s.m_leftProjectile_name = unit.leftProjectile != null
                ? MC_DatabaseMaster._instance.GetDisplayNameFromItem(unit.leftProjectile.gameObject, AssetType.PROJECTILE) : "";
            s.m_rightProjectile_id = ProjId(unit.rightProjectile);
            s.m_rightProjectile_name = unit.rightProjectile != null
                ? MC_DatabaseMaster._instance.GetDisplayNameFromItem(unit.rightProjectile.gameObject, AssetType.PROJECTILE) : "";
        }

        public static void Load(UnitBlueprint unit, MC_SerializedUnitBlueprint s)
        {
            if (!s.m_extrasSaved) return;

            try
            {
                unit.UnitDescription = s.m_description;
                unit.useCustomCost = s.m_useCustomCost;
                // The saved cost is clamped only when a custom cost is in use; otherwise it is
                // stored as saved.
                unit.customCost = s.m_useCustomCost ? Mathf.Clamp(s.m_customCost, MinCost, MaxCost) : s.m_customCost;

                // A save without a voice clears it; a voice that can't be found keeps the current one.
                bool hadVoice = s.m_voiceBundle != default(DatabaseID) || !string.IsNullOrEmpty(s.m_voiceBundleName);
                if (!hadVoice)
                {
                    unit.voiceBundle = null;
                }
                else
                {
                    VoiceBundle voice = FindVoice(s.m_voiceBundle, s.m_voiceBundleName);
                    if (voice != null)
                        unit.voiceBundle = voice;
                    else
                        Debug.LogWarning("UC++ : voice '" + s.m_voiceBundleName + "' not found; keeping the unit's own voice.");
                }
                // A saved pitch of zero or below loads as 1.
                unit.VoicePitch = s.m_voicePitch > 0 ? s.m_voicePitch : 1f;

                // Each override becomes a fresh clone, or null when the saved ID is default or
                // nothing is found.
                unit.leftProjectile = LoadProj(s.m_leftProjectile_id, s.m_leftProjectile_name);
                unit.rightProjectile = LoadProj(s.m_rightProjectile_id, s.m_rightProjectile_name);

                // Runs after the voice is settled so the audio paths follow the loaded voice or
                // the unit's own references.
                SyncVoicePaths(unit);
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : unit editor extras of " + unit.name + ": " + e.Message);
            }
        }

        private static ProjectileEntity LoadProj(DatabaseID id, string name)
        {
            // A default ID gives no override even when a name is saved. The name is only a
            // fallback for a failed GUID lookup.
            if (id == default(DatabaseID)) return null;

            object source = null;
            try { source = MC_DatabaseMaster._instance.GetItemByGUID(id, AssetType.PROJECTILE); }
            catch (Exception) { }

            // Includes inactive matches by name only as the same call's third argument allows.
            if (source == null && !string.IsNullOrEmpty(name))
            {
                try { source = MC_DatabaseMaster._instance.GetItemByName(name, AssetType.PROJECTILE, true); }
                catch (Exception) { }
            }

            // A warning is logged when neither lookup finds the projectile, and ProjCloneOf then
            // returns null.
            if (source == null)
                Debug.LogWarning("UC++ : projectile override '" + name + "' not found.");

            return ProjCloneOf(source);
        }
    }
}
