/*
 * Editor-side tools for the unit creator, drawn with Unity IMGUI: bulk edits applied to one unit
 * at a time, a list of saved versions that can be restored as new units, a wizard that builds a
 * unit from role, element and tier choices, starred favourites for the asset lists, an overflow
 * menu, an advanced-view switch and editor tabs. The Draw methods run on every GUI event and read
 * or write shared instance and static fields such as bulkOp, wizRole, Tab, listFavs and
 * favouritesOnly. Ability settings are written as string-keyed entries through MC_UnitPowerStore,
 * and MC_UnitPowerStore.ApplyBlueprint is called after each batch of writes. Favourites load
 * lazily on the first ListFavourites call and are written back as one whole file.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    public partial class MC_EditorTools : MonoBehaviour
    {
        #region Bulk editing: one chosen change applied to a unit
        /// <summary>
        /// Applies the change picked by bulkOp to u and returns true if u was changed, false if it
        /// was skipped; me is read only by the slot and aura copies (7 and 8) and is never changed.
        /// </summary>
        internal bool BulkApply(Landfall.TABS.UnitBlueprint me, Landfall.TABS.UnitBlueprint u)
        {
            switch (bulkOp)
            {
                case 0: case 1:
                {
                    u.useCustomCost = true;
                    // Scales the current cost by 1.2 or 0.8 and rounds to the nearest 10, then
                    // clamps to 10..65000; e.g. 437 × 1.2 = 524.4 → 52.44 → 52 → 520, and 437 ×
                    // 0.8 = 349.6 → 34.96 → 35 → 350.
                    u.customCost = Mathf.Clamp(Mathf.RoundToInt(u.GetUnitCost(true) * (bulkOp == 0 ? 1.2f : 0.8f) / 10f) * 10, 10, 65000);
                    return true;
                }
                // Health is raised by 1.25 or lowered by 0.8, so one of each returns to the
                // starting value (1.25 × 0.8 = 1), apart from float rounding; the size steps 1.1
                // and 0.9 give 0.99, so they do not cancel exactly.
                case 2: case 3: u.health = u.health * (bulkOp == 2 ? 1.25f : 0.8f); return true;
                case 4: case 5: u.sizeMultiplier = u.sizeMultiplier * (bulkOp == 4 ? 1.1f : 0.9f); return true;
                case 6:
                {
                    int s = SuggestedCost(u);
                    if (s <= 0) return false; // illegal combinations are never touched by bulk zaps either
                    // The suggestion is passed through MC_AbilityEd.WithAbilities before the same
                    // 10..65000 clamp that the cost cases use.
                    u.useCustomCost = true; u.customCost = Mathf.Clamp(MC_AbilityEd.WithAbilities(u, s), 10, 65000);
                    return true;
                }
                case 7:
                {
                    // Slot copy: skipped when there is no reference unit, when u is that unit
                    // itself, or when the B check on me's "ab<bulkSlot>.enabled" key fails.
                    if (me == null || u == me || !MC_UnitPowerStore.B(me, "ab" + bulkSlot + ".enabled")) return false;
                    var d = MC_UnitPowerStore.Get(u, true);
                    // Every value of the chosen slot on me overwrites the key of the same name on
                    // u; keys u has that me's slot lacks are left as they are.
                    foreach (var kv in MC_AbilityEd.SlotValues(me, "ab" + bulkSlot))
                        d["ab" + bulkSlot + "." + kv.Key] = kv.Value;
                    // The store is written first and applied after, the same order every case here
                    // that touches the store follows.
                    MC_UnitPowerStore.ApplyBlueprint(u);
                    return true;
                }
                case 8:
                {
                    if (me == null || u == me) return false;
                    var src = MC_UnitPowerStore.Get(me, false); var d = MC_UnitPowerStore.Get(u, true);
                    if (src == null) return false;
                    // Only keys starting with "aura." are copied; aura keys u already has that me
                    // lacks stay on u.
                    foreach (var kv in src) if (kv.Key.StartsWith("aura.")) d[kv.Key] = kv.Value;
                    MC_UnitPowerStore.ApplyBlueprint(u);
                    return true;
                }
                case 9:
                {
                    var d = MC_UnitPowerStore.Get(u, true);
                    // Disables slots 1 to 32 by writing the string "False" to each enabled key;
                    // the other settings of each slot are kept, so turning a slot back on restores
                    // them.
                    for (int i = 1; i <= 32; i++) d["ab" + i + ".enabled"] = "False";
                    MC_UnitPowerStore.ApplyBlueprint(u);
                    return true;
                }
            }
            // Any bulkOp outside 0..9 changes nothing and reports false.
            return false;
        }
        #endregion

        #region Version history: earlier saves of a unit, newest first
        /// <summary>
        /// Collects files named MC_UNIT_&lt;name&gt;_*.mc from the History and Premades subfolders
        /// of the backup path; a missing folder is skipped, so the result can be empty.
        /// </summary>
        internal static List<string> HistoryOf(string name)
        {
            var found = new List<string>();
            string[] folders = { "History", "Premades" }; // saved versions, and older copies kept from premade updates
            foreach (string folder in folders)
            {
                string dir = System.IO.Path.Combine(MCInit._instance.Path_BackupFiles, folder);
                if (System.IO.Directory.Exists(dir))
                    foreach (string f in System.IO.Directory.GetFiles(dir, "MC_UNIT_" + name + "_*.mc")) found.Add(f);
            }
            // Compares b with a, so the list is ordered by last write time, newest first.
            found.Sort((a, b) => System.IO.File.GetLastWriteTime(b).CompareTo(System.IO.File.GetLastWriteTime(a)));
            return found;
        }
        internal void DrawHistory(Landfall.TABS.UnitBlueprint u, float width)
        {
            string name = NameOf(u);
            var saves = HistoryOf(name);
            // The box grows by 46 per listed save, at most 8, and keeps room for one row when
            // there are none; e.g. 3 saves give 120 + 3 × 46 = 258.
            float w = 620f, h = 120f + Mathf.Min(8, Mathf.Max(1, saves.Count)) * 46f;
            Rect box = new Rect(width - w - 24f, 110f, w, h);
            Block(box);
            GUI.Box(box, GUIContent.none, uiBox);
            GUI.Label(new Rect(box.x + 16f, box.y + 10f, w - 120f, 32f), "SAVED VERSIONS", uiHeader);
            if (MC_Pad.Button(new Rect(box.xMax - 90f, box.y + 12f, 74f, 30f), "CLOSE", uiButton)) historyOpen = false;
            GUI.Label(new Rect(box.x + 16f, box.y + 44f, w - 32f, 40f), "UC++ keeps the last 5 saves of every unit. RESTORE adds the old version as a new unit next to this one (nothing is overwritten).", uiSmallLabel());
            if (saves.Count == 0)
            {
                GUI.Label(new Rect(box.x + 16f, box.y + 90f, w - 32f, 30f), "No earlier versions of this unit yet.", uiValue);
                return;
            }
            float y = box.y + 90f;
            // Only the 8 newest saves are listed, matching the height reserved above.
            for (int i = 0; i < Mathf.Min(8, saves.Count); i++)
            {
                string f = saves[i];
                DateTime when = System.IO.File.GetLastWriteTime(f);
                // A save is marked as a pre-update copy when its full path contains "Premades",
                // ignoring case.
                GUI.Label(new Rect(box.x + 16f, y, w - 200f, 40f), when.ToString("ddd d MMM HH:mm") + (f.IndexOf("Premades", StringComparison.OrdinalIgnoreCase) >= 0 ? "  (before a premade update)" : ""), uiValue);
                // The restore runs inside this GUI call as soon as the button reports a press.
                if (MC_Pad.Button(new Rect(box.xMax - 170f, y, 154f, 40f), "RESTORE", uiButton)) RestoreVersion(name, f, when);
                y += 46f;
            }
        }
        /// <summary>
        /// Reads the chosen file as Odin JSON, gives it a name built from the unit name and the
        /// save time, writes it to the save folder, loads it and adds it to the unit list; any
        /// failure is logged and shown as a message.
        /// </summary>
        internal void RestoreVersion(string name, string file, DateTime when)
        {
            try
            {
                var rec = Sirenix.Serialization.SerializationUtility.DeserializeValue<MC_SerializedUnitBlueprint>(
                    System.IO.File.ReadAllBytes(file), Sirenix.Serialization.DataFormat.JSON);
                // E.g. "Knight" saved on 5 March at 14:30 becomes "Knight (Mar 5 14-30)"; the time
                // uses a dash because the name is also used in the file path, and Windows does not
                // allow colons in file names.
                string newName = name + " (" + when.ToString("MMM d HH-mm") + ")";
                rec.m_name = newName;
                string path = System.IO.Path.Combine(MCInit._instance.Path_SaveFiles, "MC_UNIT_" + newName + ".mc");
                System.IO.File.WriteAllBytes(path, Sirenix.Serialization.SerializationUtility.SerializeValue(rec, Sirenix.Serialization.DataFormat.JSON));
                MC_SaveLoad._instance.LoadOne(AssetType.UNIT, path);
                Landfall.TABS.UnitBlueprint created = Db.GetOwnItemByName(newName, AssetType.UNIT) as Landfall.TABS.UnitBlueprint;
                // If the loaded unit cannot be found by its new name, the list is not updated, but
                // the success message below is still shown.
                if (created != null)
                    GarneNo.Fields.MC_FieldMaster._instance.GetListFieldHolder(AssetType.UNIT)?.AddItemToFieldList(newName, Db.GetItemGUID(created, AssetType.UNIT));
                MCCreator._instance.Message_OK("Restored the version from " + when.ToString("ddd d MMM HH:mm") + " as a new unit: \"" + MC_Names.Pretty(newName) + "\".");
            }
            catch (Exception e) { MC_Debug.Caught("restore version", e); MCCreator._instance.Message_OK("That version could not be restored: " + e.Message); }
        }
        #endregion

        #region Unit wizard
        internal void DrawWizard(float width)
        {
            float w = 620f, h = CardMinW;
            Rect box = new Rect(width - w - 24f, 110f, w, h);
            Block(box);
            GUI.Box(box, GUIContent.none, uiBox);
            GUI.Label(new Rect(box.x + 16f, box.y + 10f, w - 120f, 32f), "UNIT WIZARD", uiHeader);
            if (MC_Pad.Button(new Rect(box.xMax - 90f, box.y + 12f, 74f, 30f), "CLOSE", uiButton)) wizardOpen = false;
            float y = box.y + 56f;
            // Each chooser returns the index clicked this frame or the previous one, and moves y
            // down by one row.
            wizRole = Chooser(box, ref y, "Role", WizRoles, wizRole);
            wizElement = Chooser(box, ref y, "Element", WizElements, wizElement);
            wizTier = Chooser(box, ref y, "Tier", WizTiers, wizTier);
            // When uiButtonPrimary is null the plain button style is used instead.
            if (MC_Pad.Button(new Rect(box.x + 16f, box.yMax - 54f, CardMinW, 42f), "MAKE THE UNIT", uiButtonPrimary ?? uiButton)) MakeWizardUnit();
        }
        /// <summary>
        /// Draws a label and one button per option across the box, highlighting the current index;
        /// returns the index clicked, or value unchanged.
        /// </summary>
        internal int Chooser(Rect box, ref float y, string label, string[] options, int value)
        {
            GUI.Label(new Rect(box.x + 16f, y, 100, 34), label, uiLabel);
            // The width left after the label area is shared equally; e.g. a 620-wide box with 7
            // options gives (620 − 140) / 7 ≈ 68.6 per button, 4 of it used as spacing.
            float bw = (box.width - 140f) / options.Length;
            for (int i = 0; i < options.Length; i++)
                if (MC_Pad.Button(new Rect(box.x + 120f + i * bw, y, bw - 4f, 34f), options[i], value == i ? uiButtonActive : uiButton)) value = i;
            y += 44f;
            return value;
        }
        internal static int TriggerIndex(string name)
        {
            // An unknown trigger name gives −1 from FindIndex, which is raised to 0, so the first
            // trigger in the catalogue is used.
            int i = Array.FindIndex(MC_AbilityCatalog.Triggers, t => t.Name == name);
            return Mathf.Max(0, i);
        }
        /// <summary>
        /// Returns −1 for an unknown action name; Slot relies on this to skip the slot.
        /// </summary>
        internal static int ActionIndex(string name) { return Array.FindIndex(MC_AbilityCatalog.Actions, a => a.Name == name); }
        /// <summary>
        /// Fills ability slot n of u with an action, a trigger, value, cooldown, colour and sound
        /// set, all as "ab&lt;n&gt;."-prefixed keys in MC_UnitPowerStore.
        /// </summary>
        internal static void Slot(Landfall.TABS.UnitBlueprint u, int n, string action, string trigger, float value, float cooldown, Color colour, int soundSet)
        {
            int ai = ActionIndex(action);
            if (ai < 0) return;
            string pre = "ab" + n + ".";
            var a = MC_AbilityCatalog.Actions[ai];
            MC_UnitPowerStore.Set(u, pre + "enabled", true);
            MC_UnitPowerStore.Set(u, pre + "action", ai);
            MC_UnitPowerStore.Set(u, pre + "trigger", TriggerIndex(trigger));
            MC_UnitPowerStore.Set(u, pre + "value", value);
            MC_UnitPowerStore.Set(u, pre + "cooldown", cooldown);
            // Only the RGB parts are stored; the alpha of the colour is dropped.
            MC_UnitPowerStore.Set(u, pre + "colour", new Vector3(colour.r, colour.g, colour.b));
            MC_UnitPowerStore.Set(u, pre + "soundSet", soundSet);
            // Amount, radius, duration and count get the action's default only when the action has
            // a label for that setting; the others are not written.
            if (a.AmountLabel != null) MC_UnitPowerStore.Set(u, pre + "amount", a.Amount);
            if (a.RadiusLabel != null) MC_UnitPowerStore.Set(u, pre + "radius", a.Radius);
            if (a.DurationLabel != null) MC_UnitPowerStore.Set(u, pre + "duration", a.Duration);
            if (a.CountLabel != null) MC_UnitPowerStore.Set(u, pre + "count", a.Count);
        }
        internal void MakeWizardUnit()
        {
            try
            {
                string[] roles = WizRoles; string[] elements = WizElements;
                string role = roles[wizRole], element = elements[wizElement];
                // One list of candidate game units per role, indexed by wizRole, so the roles run
                // 0 to 6; when no candidate is found, a squire or peasant is tried next.
                Landfall.TABS.UnitBlueprint src = FindVanillaUnit((new[] { new[] { "VIKING", "SQUIRE", "PEASANT" }, new[] { "ARCHER", "HUNTER", "RANGER" }, new[] { "WIZARD", "MONK", "PRIEST" }, new[] { "PRIEST", "MONK", "CLERIC" }, new[] { "KNIGHT", "HOPLITE", "SHIELD" }, new[] { "NINJA", "SAMURAI", "SQUIRE" }, new[] { "NECROMANCER", "MONK", "PRIEST" } })[wizRole])
                              ?? FindVanillaUnit(new[] { "SQUIRE", "PEASANT" });
                if (src == null) { MCCreator._instance.Message_OK("No game unit to start from was found."); return; }
                // The new unit is a clone of the source found by GUID; the source itself is only
                // read, for its health below.
                Landfall.TABS.UnitBlueprint u = GarneNo.Assets.MC_AssetHandler._instance.CloneAsset(Db.GetItemGUID(src, AssetType.UNIT), AssetType.UNIT) as Landfall.TABS.UnitBlueprint;
                if (u == null) return;
                // Tier index 1 adds no tier word to the name; every other tier appends its label
                // from WizTiers.
                string basename = element + " " + role + (wizTier == 1 ? "" : " " + WizTiers[wizTier]);
                string name = basename; int tries = 2;
                // Appends a number until the name is free, so a taken "X" becomes "X 2", then "X
                // 3" and so on.
                while (Db.GetItemByName(name, AssetType.UNIT, true) != null) { name = basename + " " + tries; tries++; }
                Db.SetItemName(u, name, AssetType.UNIT);
                {
                    // Four entries each, so wizTier runs 0 to 3; health is scaled from the source,
                    // while size is set outright: e.g. a source with 100 health at tier 3 gets 600
                    // health and size 1.6.
                    float[] hp = { 0.6f, 1f, 2f, 6f }, size = { 0.9f, 1f, 1.15f, 1.6f };
                    u.health = src.health * hp[wizTier];
                    u.sizeMultiplier = size[wizTier];
                }
                // element colour and sound set
                Color[] cols = { new Color(1f, 0.45f, 0.1f), new Color(0.55f, 0.85f, 1f), new Color(0.7f, 0.85f, 1f), new Color(0.55f, 0.2f, 0.9f), new Color(1f, 0.92f, 0.55f), new Color(0.75f, 0.95f, 0.85f), new Color(0.3f, 0.6f, 1f), new Color(1f, 0.85f, 0.3f) };
                // These tables and the aura-style table below have 8 entries each, all indexed by
                // wizElement.
                int[] sets = { 2, 4, 3, 6, 7, 5, 9, 10 };
                // The element's attack name is used as an action name, so it only fills a slot if
                // the catalogue has an action with that name.
                string[] attacks = { "Fire nova", "Freeze", "Chain lightning", "Fear", "Lightning strike", "Push wave", "Push wave", "Meteor" };
                Color col = cols[wizElement];
                int soundSet = sets[wizElement];
                string attack = attacks[wizElement];
                // three abilities: opener, signature spell, finisher
                switch (wizRole)
                {
                    case 0: // brawler
                        Slot(u, 1, "Charge", "Enemy within X metres", 10f, 8f, col, soundSet);
                        Slot(u, 2, "Ground slam", "When surrounded", 3f, 6f, col, soundSet);
                        Slot(u, 3, "Rage", "Health below X %", 50f, 20f, col, soundSet);
                        break;
                    case 1: // archer
                        Slot(u, 1, "Volley", "Every X seconds", 6f, 6f, col, soundSet);
                        Slot(u, 2, "Retreat", "Enemy within X metres", 4f, 6f, col, soundSet);
                        Slot(u, 3, attack, "Crowd of enemies", 3f, 12f, col, soundSet);
                        break;
                    case 2: // caster
                        Slot(u, 1, attack, "Every X seconds", 6f, 6f, col, soundSet);
                        Slot(u, 2, "Freeze", "Enemy within X metres", 5f, 10f, col, soundSet);
                        Slot(u, 3, "Meteor", "Crowd of enemies", 4f, 15f, col, soundSet);
                        break;
                    case 3: // buffer
                        Slot(u, 1, "Heal burst", "Every X seconds", 6f, 6f, col, soundSet);
                        Slot(u, 2, "Shield allies", "Ally hurt nearby", 50f, 8f, col, soundSet);
                        Slot(u, 3, "Cleanse", "Every X seconds", 12f, 12f, col, soundSet);
                        break;
                    case 4: // tank
                        Slot(u, 1, "Shield allies", "At battle start", 0f, 30f, col, soundSet);
                        Slot(u, 2, "Pull", "Enemy within X metres", 8f, 10f, col, soundSet);
                        Slot(u, 3, "Become giant", "Health below X %", 40f, 30f, col, soundSet);
                        break;
                    case 5: // assassin
                        Slot(u, 1, "Teleport behind", "Enemy within X metres", 15f, 7f, col, soundSet);
                        Slot(u, 2, "Go invisible", "When hit", 80f, 8f, col, soundSet);
                        Slot(u, 3, "Execute", "Enemy within X metres", 4f, 6f, col, soundSet);
                        break;
                    // Catches wizRole 6 and any higher index.
                    default: // summoner
                        Slot(u, 1, "Summon units", "At battle start", 0f, 20f, col, soundSet);
                        Landfall.TABS.UnitBlueprint summoned = FindVanillaUnit(new[] { "SKELETON", "ZOMBIE", "PEASANT" });
                        // The summoned unit is stored after slot 1 is set up, as an encoded GUID;
                        // if none of the three candidates is found, the key is not written.
                        if (summoned != null) MC_UnitPowerStore.Set(u, "ab1.unit", MC_Compat.EncodeID(summoned.Entity.GUID));
                        Slot(u, 2, "Revive", "When an ally dies nearby", 10f, 12f, col, soundSet);
                        Slot(u, 3, attack, "Every X seconds", 9f, 9f, col, soundSet);
                        break;
                }
                MC_UnitPowerStore.Set(u, "powerset.auraStyle", new[] { 1, 0, 2, 5, 0, 3, 0, 0 }[wizElement]);
                // Tier index 3 also turns on the boss flag and the first phase.
                if (wizTier == 3) // a boss
                {
                    MC_UnitPowerStore.Set(u, "boss.enabled", true);
                    MC_UnitPowerStore.Set(u, "phase1.enabled", true);
                }
                // Applied once after all store writes and before the cost is worked out.
                MC_UnitPowerStore.ApplyBlueprint(u);
                int suggested = SuggestedCost(u);
                // Uses the same suggested-cost path as bulk case 6; with no suggestion above zero,
                // the cloned cost is kept.
                if (suggested > 0) { u.useCustomCost = true; u.customCost = Mathf.Clamp(MC_AbilityEd.WithAbilities(u, suggested), 10, 65000); }
                SaveUnit(u);
                // the wizard's units always go in the UC++ Wizard faction
                MC_Share.AddToFactionNamed(name, "UC++ Wizard");
                // The list entry uses the unit's GUID; the window is closed only after the unit is
                // saved and registered.
                GarneNo.Fields.MC_FieldMaster._instance.GetListFieldHolder(AssetType.UNIT)?.AddItemToFieldList(name, Db.GetItemGUID(u, AssetType.UNIT));
                wizardOpen = false;
                MCCreator._instance.Message_OK("Made \"" + name + "\" (" + u.GetUnitCost(true) + " gold) with three abilities, in the faction \"UC++ Wizard\".\nSelect it in the list and press EDIT to change it, or START a test fight.");
            }
            catch (Exception e) { MC_Debug.Caught("unit wizard", e); MCCreator._instance.Message_OK("The wizard could not make the unit: " + e.Message); }
        }

        #endregion

        #region Favourites for the Units, Factions, Weapons and Projectiles lists, kept in a file
        /// <summary>
        /// One file in the content root holds favourites for all four list types.
        /// </summary>
        internal static string FavFile { get { return System.IO.Path.Combine(MCInit._instance.Path_ContentRoot, "MC_ListFavourites.dat"); } }
        /// <summary>
        /// Returns the live set of starred display names for t, so changes to it change the cache;
        /// the file is read only on the first call.
        /// </summary>
        internal static HashSet<string> ListFavourites(AssetType t)
        {
            if (listFavs == null)
            {
                listFavs = new Dictionary<AssetType, HashSet<string>>();
                try
                {
                    if (System.IO.File.Exists(FavFile))
                        foreach (string line in System.IO.File.ReadAllLines(FavFile))
                        {
                            // Lines are "<AssetType>\t<name>"; lines without a tab, with the tab
                            // first or with an unknown type are skipped, and the name is
                            // everything after the first tab.
                            int tab = line.IndexOf('\t');
                            AssetType at;
                            if (tab > 0 && Enum.TryParse(line.Substring(0, tab), out at))
                            {
                                HashSet<string> set;
                                // Duplicate names in the file collapse into one entry of the set.
                                if (!listFavs.TryGetValue(at, out set)) { set = new HashSet<string>(); listFavs[at] = set; }
                                set.Add(line.Substring(tab + 1));
                            }
                        }
                }
                catch (Exception) { }
            }
            HashSet<string> s;
            // A type with no stored favourites gets a new empty set, so the caller never sees
            // null.
            if (!listFavs.TryGetValue(t, out s)) { s = new HashSet<string>(); listFavs[t] = s; }
            return s;
        }
        /// <summary>
        /// Rewrites the whole file from the cache, one line per starred name; types with empty sets
        /// leave no lines, and write errors are ignored.
        /// </summary>
        internal static void SaveListFavourites()
        {
            try
            {
                var lines = new List<string>();
                foreach (var kv in listFavs) foreach (string n in kv.Value) lines.Add(kv.Key.ToString() + "\t" + n);
                System.IO.File.WriteAllLines(FavFile, lines.ToArray());
            }
            catch (Exception) { }
        }
        internal void DrawListFavourites(AssetType type)
        {
            // Only the unit, faction, weapon and projectile lists get the star bar.
            if (type != AssetType.UNIT && type != AssetType.FACTION && type != AssetType.WEAPON && type != AssetType.PROJECTILE) return;
            var favs = ListFavourites(type);
            string sel = null;
            // Favourites are keyed by the display name of the selected asset, so a renamed asset
            // no longer matches its star.
            try { sel = Db.GetDisplayNameFromGUID(GarneNo.Fields.MC_FieldMaster._instance.CurrentlySelectedAssetID, type); }
            catch (Exception) { }
            // k scales both buttons down when less than 510 is free; e.g. 255 free gives k = 0.5,
            // making the buttons 125 and 127 wide.
            float x = PanelRight, y = StackY - 148f, k = Mathf.Clamp01((GuiRight - x) / 510f);
            Block(new Rect(x - 4f, y - 4f, 518f * k + 2f, 44f));
            bool marked = sel != null && favs.Contains(sel);
            // The star button is greyed out while nothing is selected, and GUI.enabled is set back
            // to true before the filter button.
            GUI.enabled = !string.IsNullOrEmpty(sel);
            if (MC_Pad.Button(new Rect(x, y, 250f * k, 36f), marked ? "UNSTAR SELECTED" : "STAR SELECTED", marked ? uiButtonActive : uiButton))
            {
                if (marked) favs.Remove(sel); else favs.Add(sel);
                SaveListFavourites();
                // While the list shows only starred items, the filter is redone so a star added or
                // removed shows at once.
                if (favouritesOnly) GarneNo.Fields.MC_FieldMaster._instance.GetListFieldHolder()?.FilterList(favs);
            }
            GUI.enabled = true;
            if (MC_Pad.Button(new Rect(x + 256f * k, y, 254f * k, 36f), favouritesOnly ? "SHOW ALL (" + favs.Count + " starred)" : "STARRED ONLY (" + favs.Count + ")", favouritesOnly ? uiButtonActive : uiButton))
            {
                favouritesOnly = !favouritesOnly;
                // Passes the set to filter by, or null when turning the filter off.
                GarneNo.Fields.MC_FieldMaster._instance.GetListFieldHolder()?.FilterList(favouritesOnly ? favs : null);
            }
        }
        #endregion

        internal void DrawMoreMenu(List<ToolButton> more)
        {
            // Nothing is drawn when the menu is closed, empty, or its toggle button has not been
            // laid out yet.
            if (!moreOpen || more.Count == 0 || moreRect.width <= 0f) return;
            MC_Pad.Back(() => moreOpen = false); // B to close the overflow menu
            float bw = 260f, bh = 42f, gap = 4f;
            // E.g. 5 entries give 5 × (42 + 4) + 8 = 238 in height.
            float menuH = more.Count * (bh + gap) + 8f;
            // The menu sits 30 above the higher of the toggle and the toolbar top, and is kept at
            // least 8 from the top of the screen.
            float y = Mathf.Min(moreRect.y, toolbarTop + 8f) - menuH - 30f; // opens upwards
            // The x position follows the toggle but stays between PanelRight and GuiRight minus
            // the menu width.
            Rect box = new Rect(Mathf.Max(PanelRight, Mathf.Min(moreRect.x, GuiRight - bw - 16f)), Mathf.Max(8f, y), bw + 16f, menuH);
            Block(box); GUI.Box(box, GUIContent.none, uiBox);
            GUI.Box(box, GUIContent.none, uiBox); // darker, second pass
            float my = box.y + 8f;
            Vector2 mp = Event.current.mousePosition;
            foreach (var t in more)
            {
                Rect r = new Rect(box.x + 8f, my, bw, bh);
                // The menu is closed before the entry's action runs.
                if (MC_Pad.Button(r, t.Label, t.On ? uiButtonActive : uiButton)) { moreOpen = false; t.Click(); }
                // Hovering an entry with a tip shows it through the shared toolbar tip.
                if (r.Contains(mp) && !string.IsNullOrEmpty(t.Tip)) toolbarTip = t.Tip;
                my += bh + gap;
            }
            // click outside closes it
            if (Event.current.type == EventType.MouseDown && !box.Contains(mp) && !moreRect.Contains(mp)) moreOpen = false;
        }

        #region Editor switches: advanced view of the hidden parameters
        /// <summary>
        /// False whenever the setting object is missing.
        /// </summary>
        public static bool AdvancedView { get { return MC_CombatHooks.AdvancedEditor != null && MC_CombatHooks.AdvancedEditor.Value; } }
        internal void ToggleAdvancedView()
        {
            // With no setting object nothing flips, but the panel is still redrawn and the banner
            // shows the current state.
            if (MC_CombatHooks.AdvancedEditor != null) MC_CombatHooks.AdvancedEditor.Value = !MC_CombatHooks.AdvancedEditor.Value;
            RequestPanelRedraw();
            MC_Banner.Show(AdvancedView ? "Advanced view" : "Basic view", new Color(0.7f, 0.85f, 1f));
        }

        #endregion

        #region Editor pages: one long editor, tabs that show one section at a time
        // which pieces a tab shows; used by the fields patch, so the paged view matches the tabs
        public static bool TabShows(string param)
        {
            // The ALL tab shows every section.
            if (Tab == "ALL") return true;
            if (string.IsNullOrEmpty(param) || CurrentAssetTypeStatic != AssetType.UNIT) return true; // weapons, armour, settings pages are short enough to show in full
            string[] only;
            // A top group shows only if the current tab lists it; a tab missing from TabTop shows
            // no top groups.
            if (TopGroups.Contains(param)) return TabTop.TryGetValue(Tab, out only) && Array.IndexOf(only, param) >= 0;
            // A power group is hidden only when the current tab has a list that leaves it out; a
            // tab missing from TabPowers shows every power group.
            if (PowerGroups.Contains(param)) return !TabPowers.TryGetValue(Tab, out only) || Array.IndexOf(only, param) >= 0;
            return true; // ordinary parameters stay where they are
        }
        /// <summary>
        /// Falls back to UNIT when the mode cannot be read.
        /// </summary>
        internal static AssetType CurrentAssetTypeStatic { get { try { return GarneNo.Helpers.MC_HelperFunctions.ModeTypeToAssetType(MCCreatorController._instance.CurrentMode); } catch (Exception) { return AssetType.UNIT; } } }
        internal void SetTab(string tab)
        {
            // Only opens groups, never closes them, so groups opened on another tab stay open.
            Tab = tab;
            try
            {
                var root = GarneNo.Fields.MC_FieldMaster._instance.GetEditFieldHolder()?.RootField;
                if (root != null && tab != "ALL")
                    foreach (var el in root.ChildList)
                    {
                        var top = el as GarneNo.Fields.MC_UIGroup;
                        // Skips entries that are not groups, are not top groups, or are hidden on
                        // this tab.
                        if (top == null || !TabShows(top.ParamName) || !TopGroups.Contains(top.ParamName)) continue;
                        if (!top.IsOpen) top.Toggle();
                        foreach (var child in top.ChildList)
                        {
                            var g = child as GarneNo.Fields.MC_UIGroup;
                            if (g != null && PowerGroups.Contains(g.ParamName) && TabShows(g.ParamName) && !g.IsOpen)
                                g.Toggle(); // open "All powers" right away, where it belongs to the tab
                        }
                    }
            }
            catch (Exception e) { MC_Debug.Caught("editor tab", e); }
            // Runs even when opening the groups failed, so the panel always follows the new tab.
            RequestPanelRedraw();
        }
        internal void DrawTabs()
        {
            float x = PanelRight, y = StackY - 148f, gap = 4f;
            // The shared button styles get their font size changed while fitting, so the old sizes
            // are saved and put back at the end.
            int oldB = uiButton.fontSize, oldA = uiButtonActive.fontSize;
            #region rows that fit the editor's width, the largest label size tried first
            var widths = new float[Tabs.Length];
            int rows = Tabs.Length;
            bool fitted = false;
            // rows holds the number of tabs per row: the first pass tries all tabs in one row, the
            // second half of them per row; e.g. 9 tabs give 9, then 5, which is two rows of 5 and
            // 4.
            for (int rowsTry = 0; rowsTry < 2 && !fitted; rowsTry++)
            {
                rows = rowsTry == 0 ? Tabs.Length : (Tabs.Length + 1) / 2;
                // Font sizes are tried in TabFonts order, and the first one whose widest row fits
                // ends the search.
                foreach (int fs in TabFonts)
                {
                    uiButton.fontSize = uiButtonActive.fontSize = fs;
                    // rowW starts at −gap so a row's width has no trailing gap.
                    float bestRowW = 0, rowW = -gap;
                    for (int i = 0; i < Tabs.Length; i++)
                    {
                        var st = Tab == Tabs[i] ? uiButtonActive : uiButton;
                        // Each tab is at least 2.6 times the font size wide, or its label width
                        // plus 8.
                        widths[i] = Mathf.Ceil(Mathf.Max(fs * 2.6f, st.CalcSize(new GUIContent(MC_Lang.T(Tabs[i]))).x + 8f)); // fat enough to hit
                        rowW += widths[i] + gap;
                        if ((i + 1) % rows == 0 || i == Tabs.Length - 1) { bestRowW = Mathf.Max(bestRowW, rowW); rowW = -gap; }
                    }
                    if (x + bestRowW <= GuiRight) { fitted = true; break; }
                }
            }
            // If nothing fits, the last font size tried stays and each tab gets an equal share of
            // the space, at least 30.
            if (!fitted) // still wider than the editor: share the space out instead of running off the screen
            {
                float each = (GuiRight - x - (rows - 1) * gap) / rows;
                for (int i = 0; i < widths.Length; i++) widths[i] = Mathf.Max(30f, each);
            }
            // Number of rows actually drawn: the tab count divided by tabs per row, rounded up.
            int maxRows = (Tabs.Length + rows - 1) / rows;
            #endregion
            // Extra height the rows above the first take up, 40 per row.
            tabsExtra = (maxRows - 1) * 40f; // height of the extra tab rows
            var plainStyle = MC_GuiCache.Derived("tabs.button", uiButton, s => s.clipping = TextClipping.Clip);
            var activeStyle = MC_GuiCache.Derived("tabs.active", uiButtonActive, s => s.clipping = TextClipping.Clip);
            // The clipping copies take the font size chosen above on every call.
            plainStyle.fontSize = activeStyle.fontSize = uiButton.fontSize;
            for (int r = 0; r < maxRows; r++)
            {
                // Rows are stacked upwards: the last row sits at y and earlier rows 40 higher
                // each.
                float ry = y - (maxRows - 1 - r) * 40f;
                float rowW = 0;
                for (int i = r * rows; i < Mathf.Min(Tabs.Length, (r + 1) * rows); i++) rowW += widths[i] + gap;
                Block(new Rect(x - 4f, ry - 4f, rowW + 4f, 44f));
                float tx = x;
                for (int i = r * rows; i < Mathf.Min(Tabs.Length, (r + 1) * rows); i++)
                {
                    if (MC_Pad.Button(new Rect(tx, ry, widths[i], 36f), MC_Lang.T(Tabs[i]), Tab == Tabs[i] ? activeStyle : plainStyle)) SetTab(Tabs[i]);
                    tx += widths[i] + gap;
                }
            }
            // Puts back the shared styles' font sizes so other buttons are not affected.
            uiButton.fontSize = oldB; uiButtonActive.fontSize = oldA;
        }
        #endregion

        // whether a text field anywhere has the keyboard focus
        internal static bool TypingSomewhere()
        {
            // A non-zero keyboardControl means an IMGUI control holds the keyboard.
            if (GUIUtility.keyboardControl != 0) return true; // an IMGUI text box has the focus
            var sel = UnityEngine.EventSystems.EventSystem.current != null ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null;
            // Otherwise checks whether the object selected in the uGUI event system has a legacy
            // InputField or a TextMeshPro input field.
            return sel != null && (sel.GetComponent<InputField>() != null || sel.GetComponent<TMPro.TMP_InputField>() != null); // a uGUI/TMP box has the focus
        }
    }
}
