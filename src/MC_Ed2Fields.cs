/*
 * Adds extra unit-editor rows whose parameter names start with Prefix, and serves their values
 * through Read and Write, which switch on the name after the prefix. Skin, hair and eye colours
 * are the material holders on the unit base's MC_Matlist whose original material name contains a
 * token. Eye style rescales a stored neutral eye size. Mirror copies one hand's weapon and its
 * settings to the other hand through the open editor's fields. Prop attach points are stored per
 * prop name in MC_UnitPowerStore, and ApplyAttach later reads them to re-parent the spawned prop
 * objects onto rig bones.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Landfall.TABS;
using GarneNo.Assets;
using GarneNo.Fields;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Standalone extended-editor fields (MCE2): eye styles are a dropdown, skin/hair/eye colours
    /// are the unit base's own material slots coloured with the vanilla picker.
    /// </summary>
    public static class MC_Ed2Fields
    {
        /// <summary>
        /// Read and Write strip exactly this many characters, so every name passed to them must
        /// start with it or the Substring call throws.
        /// </summary>
        public const string Prefix = "MCE2:";

        /// <summary>
        /// The position in this array is the stored style index. It must stay the same length as
        /// EyeScale (nine entries each), because SetEyeStyle indexes EyeScale by a value clamped to
        /// this array.
        /// </summary>
        public static readonly string[] EyeStyles =
        {
            "Default", "Big", "Huge", "Small", "Tiny", "Tall", "Wide", "Squashed (sleepy)", "Bulging"
        };

        /// <summary>
        /// Per-axis multipliers for the neutral eye size. Entry 0 is the identity, so choosing
        /// Default restores the neutral size exactly.
        /// </summary>
        private static readonly Vector3[] EyeScale =
        {
            Vector3.one,
            new Vector3(1.4f, 1.4f, 1.4f), new Vector3(2f, 2f, 2f), new Vector3(0.7f, 0.7f, 0.7f), new Vector3(0.45f, 0.45f, 0.45f),
            new Vector3(1f, 1.55f, 1f), new Vector3(1.55f, 1f, 1f), new Vector3(1.2f, 0.5f, 1f), new Vector3(1.7f, 1.7f, 1.7f)
        };

        /// <summary>
        /// The tokens are matched as lowercase substrings of each holder's original material name.
        /// Each colour group searches independently, so one slot can belong to more than one group.
        /// </summary>
        private static readonly string[] SkinTokens = { "skin", "flesh", "face" };

        private static readonly string[] HairTokens = { "hair", "beard", "mustache", "moustache" };

        private static readonly string[] EyeTokens = { "eye", "iris", "pupil" };

        // ------------------------------------------------------------ row groups

        public static void AddBaseRows(MC_UIGroup unitBase)
        {
            // The R,G,B components are read back rounded and clamped to 0-1 on write.
            unitBase.AddData(UI_FieldType.VECTOR3, Prefix + "skin", "Skin colour R,G,B (0-1)", AssetType.UNIT, false, true);
            unitBase.AddData(UI_FieldType.VECTOR3, Prefix + "hair", "Hair colour R,G,B (0-1)", AssetType.UNIT, false, true);
            unitBase.AddData(UI_FieldType.VECTOR3, Prefix + "eyes", "Eye colour R,G,B (0-1)", AssetType.UNIT, false, true);
        }

        public static void AddEyeRows(MC_UIGroup eyes)
        {
            // The options are joined with slashes in EyeStyles order, and Read returns a clamped
            // index into EyeStyles for this row.
            eyes.AddData(UI_FieldType.DROPDOWN, Prefix + "eyeStyle", "Eye style:" + string.Join("/", EyeStyles), AssetType.UNIT, false, true);
        }

        public static void AddWeaponRows(MC_UIGroup left, MC_UIGroup right)
        {
            // The button rows hold no value: Read returns null for them and Write runs Mirror. The
            // FLOAT rows use an MCU: prefix instead of Prefix, while Mirror copies the edhands
            // per-hand multipliers in the unit store.
            left.AddData(UI_FieldType.BUTTON, Prefix + "mirror:L", "Mirror this weapon to the right hand", AssetType.UNIT, false, true);
            left.AddData(UI_FieldType.FLOAT, "MCU:edhands:lDamage", "Damage x (this hand)", AssetType.UNIT, false, true);
            left.AddData(UI_FieldType.FLOAT, "MCU:edhands:lSpeed", "Attack speed x (this hand)", AssetType.UNIT, false, true);
            left.AddData(UI_FieldType.FLOAT, "MCU:edhands:lRange", "Range x (this hand)", AssetType.UNIT, false, true);

            right.AddData(UI_FieldType.BUTTON, Prefix + "mirror:R", "Mirror this weapon to the left hand", AssetType.UNIT, false, true);
            right.AddData(UI_FieldType.FLOAT, "MCU:edhands:rDamage", "Damage x (this hand)", AssetType.UNIT, false, true);
            right.AddData(UI_FieldType.FLOAT, "MCU:edhands:rSpeed", "Attack speed x (this hand)", AssetType.UNIT, false, true);
            right.AddData(UI_FieldType.FLOAT, "MCU:edhands:rRange", "Range x (this hand)", AssetType.UNIT, false, true);
        }

        public static void AddPropRows(MC_UIGroup prop)
        {
            // Index 0 means leave the prop where it spawned, and Write deletes the stored key for
            // it.
            prop.AddData(UI_FieldType.DROPDOWN, Prefix + "attach:Prop", "Attach to (rigid props only):" + string.Join("/", MC_Ed2.AttachPoints), AssetType.UNIT, false, true);
        }

        // ---------------------------------------------------- getter

        public static object Read(string paramName, UnitBlueprint unit, int listIndex, int parentListIndex)
        {
            string n = paramName.Substring(Prefix.Length);
            switch (n)
            {
                case "skin": return SlotColour(unit, SkinTokens);
                case "hair": return SlotColour(unit, HairTokens);
                case "eyes": return SlotColour(unit, EyeTokens);
                // A stored value out of range is clamped, so 12 shows as 8 and -1 shows as 0.
                case "eyeStyle": return Mathf.Clamp(MC_UnitPowerStore.I(unit, "edeye.style"), 0, EyeStyles.Length - 1);
                case "attach:Prop":
                {
                    // parentListIndex is the prop's slot in m_props. When PropKey returns null for
                    // an invalid or empty slot, the dropdown shows 0.
                    string key = PropKey(unit, parentListIndex);
                    string raw = key != null ? MC_UnitPowerStore.Raw(unit, key) : null;
                    int p;
                    // A missing or unparsable stored value reads as 0. For example, a stored "3"
                    // reads as 3 when AttachPoints has at least four entries.
                    return raw != null && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out p)
                        ? (object)Mathf.Clamp(p, 0, MC_Ed2.AttachPoints.Length - 1) : 0;
                }
                case "mirror:L":
                case "mirror:R":
                    return null;
            }
            // An unknown name returns this string instead of throwing, while Write returns false
            // for the same case.
            return "ParamNotFound";
        }

        // ---------------------------------------------------- setter

        public static bool Write(string paramName, UnitBlueprint unit, object value, int listIndex, int parentListIndex)
        {
            string n = paramName.Substring(Prefix.Length);
            switch (n)
            {
                case "skin": SetSlotColour(unit, SkinTokens, value, "skin"); break;
                case "hair": SetSlotColour(unit, HairTokens, value, "hair"); break;
                case "eyes": SetSlotColour(unit, EyeTokens, value, "eye"); break;
                // A value that is not an int is treated as style 0, which resets the eyes to their
                // neutral size.
                case "eyeStyle": SetEyeStyle(unit, value is int ? (int)value : 0); break;
                case "attach:Prop":
                {
                    string key = PropKey(unit, parentListIndex);
                    if (key != null)
                    {
                        int p = Mathf.Clamp(value is int ? (int)value : 0, 0, MC_Ed2.AttachPoints.Length - 1);
                        // Removing the key instead of storing "0" keeps default props out of the
                        // store. ApplyAttach skips them either way, since it needs a point above
                        // 0.
                        if (p == 0)
                        {
                            MC_UnitPowerStore.Get(unit, true).Remove(key);
                        }
                        else
                        {
                            MC_UnitPowerStore.Get(unit, true)[key] = p.ToString(CultureInfo.InvariantCulture);
                            GameObject prefab = unit.m_props[parentListIndex];
                            // The choice is still stored, but this only warns: Attach also refuses
                            // spawned objects that contain a SkinnedMeshRenderer.
                            if (prefab != null && prefab.GetComponentInChildren<SkinnedMeshRenderer>() != null)
                            {
                                MC_Banner.Show("Stitched clothing can't change body part (only rigid props like hats and pads)", new Color(1f, 0.8f, 0.4f));
                            }
                        }
                    }
                    break;
                }
                case "mirror:L": Mirror(unit, true); break;
                case "mirror:R": Mirror(unit, false); break;
                // Returning false tells the caller the name was not handled here.
                default: return false;
            }
            return true;
        }

        // ---------------------------------------------------- colours / eye style

        private static List<MC_MatHolder> Holders(UnitBlueprint unit, string[] tokens)
        {
            // Returns an empty list when the unit, its base or its MC_Matlist is missing. The
            // break after the first matching token adds each holder only once. Matching uses
            // originalMaterial, so recolouring the current material never changes which slots
            // belong to a group.
            var found = new List<MC_MatHolder>();
            MC_Matlist matlist = unit != null && unit.UnitBase != null ? unit.UnitBase.GetComponent<MC_Matlist>() : null;
            if (matlist == null || matlist.MatHolderList == null) return found;
            foreach (MC_MatHolder holder in matlist.MatHolderList)
            {
                if (holder == null || holder.originalMaterial == null) continue;
                string n = holder.originalMaterial.name.ToLowerInvariant();
                foreach (string t in tokens)
                {
                    if (!n.Contains(t)) continue;
                    found.Add(holder);
                    break;
                }
            }
            return found;
        }

        private static MC_MatSpec SpecOf(Material mat)
        {
            // Names containing CUSTOM_ are parsed back into a spec. Any other material gets a
            // fresh spec with only its _Color copied, when it has that property.
            if (mat != null && mat.name.Contains("CUSTOM_")) return MC_MatSpec.Parse(mat.name);
            var spec = new MC_MatSpec();
            if (mat != null && mat.HasProperty("_Color")) spec.color = mat.GetColor("_Color");
            return spec;
        }

        private static Vector3 SlotColour(UnitBlueprint unit, string[] tokens)
        {
            try
            {
                var holders = Holders(unit, tokens);
                // With no matching slot, or on any exception below, the row reads as zero, the
                // same value as real black.
                if (holders.Count == 0) return Vector3.zero;
                // Only the first matching holder's current colour is shown, even though
                // SetSlotColour recolours every match.
                Color c = SpecOf(holders[0].curMaterial).color;
                return new Vector3(MC_Ed2Rows.Round(c.r), MC_Ed2Rows.Round(c.g), MC_Ed2Rows.Round(c.b));
            }
            catch (System.Exception) { return Vector3.zero; }
        }

        private static void SetSlotColour(UnitBlueprint unit, string[] tokens, object value, string what)
        {
            // Values that are not a Vector3 are ignored without a banner.
            if (!(value is Vector3)) return;
            Vector3 v = (Vector3)value;
            var holders = Holders(unit, tokens);
            if (holders.Count == 0)
            {
                MC_Banner.Show("This unit base has no " + what + " material slot (colour the slots under Materials)", new Color(1f, 0.8f, 0.4f));
                return;
            }
            foreach (MC_MatHolder holder in holders)
            {
                MC_MatSpec s = SpecOf(holder.curMaterial);
                // Each channel is clamped and the existing alpha is kept. For example, (1.3, 0.5,
                // -0.2) becomes (1, 0.5, 0).
                s.color = new Color(Mathf.Clamp01(v.x), Mathf.Clamp01(v.y), Mathf.Clamp01(v.z), s.color.a);
                // Every matching holder receives a new material that the picker builds from the
                // spec's name.
                holder.SetMaterial(MCPickerColor._instance.NewMat(s.Name()));
            }
        }

        private static void SetEyeStyle(UnitBlueprint unit, int style)
        {
            // The neutral size is captured once, into edeye.neutral, on the first write that finds
            // none stored. Every later style multiplies that neutral size instead of the current
            // one, so styles never compound. With neutral (1,1,1), choosing Big and then Tiny
            // gives 0.45, not 0.63.
            style = Mathf.Clamp(style, 0, EyeStyles.Length - 1);

            Vector3 baseSize;
            string raw = MC_UnitPowerStore.Raw(unit, "edeye.neutral");
            object parsed;
            // If no neutral size is stored or it fails to parse, the current EyeSize is taken as
            // the neutral size.
            if (raw != null && MC_Abilities.TryParse(typeof(Vector3), raw, out parsed)) baseSize = (Vector3)parsed;
            else
            {
                object owner = MC_AssetHandler_Unit._instance.DataFromAsset("EyeSize", unit, -1, -1);
                // A non-Vector3 EyeSize is treated as "no eyes": nothing is stored and the style
                // is left unchanged.
                if (!(owner is Vector3)) { MC_Banner.Show("This unit base has no eyes to style", new Color(1f, 0.8f, 0.4f)); return; }
                baseSize = (Vector3)owner;
                MC_UnitPowerStore.Set(unit, "edeye.neutral", baseSize);
            }

            MC_UnitPowerStore.Set(unit, "edeye.style", style);
            Vector3 m = EyeScale[style];
            // Example: neutral (0.5, 0.5, 0.5) with Tall gives (0.5, 0.775, 0.5), each component
            // then passed through Round.
            MC_AssetHandler_Unit._instance.DataToAsset("EyeSize", unit, new Vector3(MC_Ed2Rows.Round(baseSize.x * m.x), MC_Ed2Rows.Round(baseSize.y * m.y), MC_Ed2Rows.Round(baseSize.z * m.z)), -1, -1);

            // At style 0 the size already equals neutral, so the stored neutral is dropped and the
            // next style captures the current size afresh. edeye.style is still kept as 0.
            if (style == 0) MC_UnitPowerStore.Get(unit, true).Remove("edeye.neutral");
        }

        // -------------------------------------------------------------- mirror weapon

        public static MC_UIElement FindElement(string param)
        {
            // Searches depth-first from the root field of the current edit field holder. Returns
            // null when there is no holder or root, or when anything throws.
            try
            {
                MC_FieldHolder fh = MC_FieldMaster._instance.GetEditFieldHolder();
                return fh != null && fh.RootField != null ? Find(fh.RootField, param) : null;
            }
            catch (System.Exception) { return null; }
        }

        private static MC_UIElement Find(MC_UIElement e, string param)
        {
            // Pre-order search: the first element whose ParamName matches wins, checking a parent
            // before its children.
            if (e.ParamName == param) return e;
            if (e.ChildList != null)
                foreach (MC_UIElement c in e.ChildList)
                {
                    MC_UIElement f = Find(c, param);
                    if (f != null) return f;
                }
            return null;
        }

        // normalise to 0-360 and kill float noise so the rewrite of m_rotation doesn't drift
        private static float Norm(float a)
        {
            // Examples: -30 becomes 330 and 370 becomes 10, then the result is rounded.
            return MC_Ed2Rows.Round(Mathf.Repeat(a, 360f));
        }

        private static void Mirror(UnitBlueprint unit, bool fromLeft)
        {
            string aFrom = fromLeft ? "LeftWeapon" : "RightWeapon";
            string aTo = fromLeft ? "RightWeapon" : "LeftWeapon";
            MC_AssetHandler h = MC_AssetHandler._instance;

            object obj = h.DataFromAsset(aFrom, -1, -1);
            // A non-DatabaseID value, or the default ID, counts as an empty hand and aborts before
            // anything changes.
            if (!(obj is DatabaseID) || (DatabaseID)obj == default(DatabaseID))
            {
                MC_Banner.Show("No weapon in that hand to mirror", new Color(1f, 0.8f, 0.4f));
                return;
            }

            // The target hand's row must exist in the open panel. If it does not, Mirror returns
            // without writing or showing a banner.
            MC_UIElement target = FindElement(aTo);
            if (target == null) return;
            // HoldDisplay stays raised for the whole batch of field writes and is lowered in
            // finally, so it cannot remain set if a write throws.
            MC_Ed2Rows.HoldDisplay = true;
            try
            {
                // All source values are read before the first write to the other hand.
                object pos = h.DataFromAsset("PositionOffset:" + aFrom, -1, -1);
                object rot = h.DataFromAsset("Rotation:" + aFrom, -1, -1);
                object scale = h.DataFromAsset("Scale:" + aFrom, -1, -1);

                target.DataToAsset(obj);                  // assigns the same weapon in the other hand
                // SetField skips null values and rows that cannot be found, so a missing offset or
                // scale is simply not copied.
                SetField("PositionOffset:" + aTo, pos);

                // the hand bones are mirrored, so the y and z angles flip sign
                if (rot is Vector3)
                {
                    Vector3 r = (Vector3)rot;
                    // The x angle is kept. For example, (10, 30, -45) becomes (10, 330, 45) on the
                    // other hand.
                    SetField("Rotation:" + aTo, new Vector3(Norm(r.x), Norm(-r.y), Norm(-r.z)));
                }
                SetField("Scale:" + aTo, scale);

                string src = fromLeft ? "l" : "r";
                string dst = fromLeft ? "r" : "l";
                // Copies each of the three per-hand multipliers from the source hand's key to the
                // other hand's, for example edhands.lDamage to edhands.rDamage.
                foreach (string s in new[] { "Damage", "Speed", "Range" })
                    MC_UnitPowerStore.Set(unit, "edhands." + dst + s,
                        MC_UnitPowerStore.F(unit, "edhands." + src + s));
            }
            finally
            {
                MC_Ed2Rows.HoldDisplay = false;
            }

            // The redraw is requested only after HoldDisplay has been lowered.
            MC_EditorTools.RequestPanelRedraw();
            MC_Banner.Show("Mirrored the " + (fromLeft ? "left" : "right") + " weapon to the " + (fromLeft ? "right" : "left") + " hand",
                new Color(0.7f, 0.85f, 1f));
        }

        private static void SetField(string param, object value)
        {
            if (value == null) return;
            MC_UIElement el = FindElement(param);
            if (el != null) el.DataToAsset(value);
        }

        // -------------------------------------------------------------- prop attachment

        /// <summary>
        /// UnitBlueprint.m_props and the prefabs a UnitRig actually spawns (rig.m_items[i]
        /// .gameObjects) can disagree in size and order, so each prefab is matched back to its
        /// prop by name - rigs instantiate CharacterItem components on the prop objects.
        /// </summary>
        internal static string Clean(string name)
        {
            // A null name becomes "". "(Clone)" is stripped wherever it appears, so a spawned
            // instance's name compares equal to its prefab's name.
            return (name ?? "").Replace("(Clone)", "").Trim();
        }

        internal static string PropKey(UnitBlueprint unit, int index)
        {
            // Returns null for a null unit, missing props, an out-of-range index or an empty slot.
            // Props with the same cleaned prefab name share one key, and so share one attach
            // setting.
            if (unit == null || unit.m_props == null || index < 0 || index >= unit.m_props.Length || unit.m_props[index] == null) return null;
            return "edprop.p_" + Clean(unit.m_props[index].name);
        }

        /// <summary>
        /// Both are non-public fields read by reflection. If either lookup returns null,
        /// ApplyAttach does nothing.
        /// </summary>
        internal static readonly FieldInfo ItemsField = typeof(UnitRig).GetField("m_items", BindingFlags.NonPublic | BindingFlags.Instance);
        internal static readonly FieldInfo GameObjectsField = typeof(CharacterItem).GetField("m_gameObjects", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void ApplyAttach(Unit unit, UnitBlueprint bp)
        {
            // For each spawned item, the first still-unmatched prop with the same cleaned name
            // supplies its m_equip value as the side. The matched set pairs duplicate names in
            // order. The stored attach point is then applied through Attach.
            if (unit == null || bp == null || bp.m_props == null || ItemsField == null || GameObjectsField == null) return;
            Dictionary<string, string> store = MC_UnitPowerStore.Get(bp, false);
            // Passing false means a unit with no store is left untouched instead of getting an
            // empty store.
            if (store == null) return;
            UnitRig rig = unit.GetComponentInChildren<UnitRig>();
            var items = rig == null ? null : ItemsField.GetValue(rig) as List<CharacterItem>;
            if (items == null) return;

            var matched = new HashSet<int>();
            foreach (CharacterItem item in items)
            {
                if (item == null) continue;
                string prefab = Clean(item.gameObject.name);

                string raw = null;
                int point = 0;
                // The side stays 0 when no prop matches or m_propData has no entry for the matched
                // prop.
                int index = 0;
                for (int j = 0; j < bp.m_props.Length; j++)
                {
                    if (bp.m_props[j] == null || matched.Contains(j) || Clean(bp.m_props[j].name) != prefab) continue;
                    matched.Add(j);
                    if (bp.m_propData != null && j < bp.m_propData.Length && bp.m_propData[j] != null) index = (int)bp.m_propData[j].m_equip;
                    break;
                }

                // The lookup uses the spawned object's cleaned name, not the matched prop's index.
                // A stored point of 0 or an unparsable value leaves the item as spawned.
                if (store.TryGetValue("edprop.p_" + prefab, out raw) && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out point) && point > 0)
                {
                    GameObject[] gos = GameObjectsField.GetValue(item) as GameObject[];
                    if (gos != null && gos.Length > 0) Attach(unit, rig, gos, point, index);
                }
            }
        }

        private static void Attach(Unit unit, UnitRig rig, GameObject[] objs, int point, int side)
        {
            Transform bone = null;
            Transform bone2 = null;
            // Points 1 to 6 choose bones. Point 5 uses the torso but is pushed backwards below,
            // and any other value has no bone, so Attach returns.
            switch (point)
            {
                case 1: bone = rig.m_head; break;
                case 2: bone = rig.m_torso; break;
                case 3: bone = rig.m_waist; break;
                case 4: bone = rig.m_wristLeft; bone2 = rig.m_wristRight; break;
                case 5: bone = rig.m_torso; break;
                case 6: bone = rig.m_footLeft; bone2 = rig.m_footRight; break;
            }
            if (bone == null) return;

            // objs[0] is the primary object and objs[1] an optional alternate. If the primary is
            // null, the alternate is used alone.
            GameObject mesh = objs[0];
            GameObject alt = objs.Length > 1 ? objs[1] : null;
            if (mesh == null) { mesh = alt; alt = null; }
            // Objects with a skinned mesh, including one on an inactive child, are left where they
            // spawned.
            if (mesh == null || mesh.GetComponentInChildren<SkinnedMeshRenderer>(true) != null) return;

            if (bone2 == null)
            {
                // With a single bone, side 2 chooses the alternate object when there is one, and
                // the object not placed is hidden.
                GameObject lone = side == 2 && alt != null ? alt : mesh;
                Place(lone, bone, false);
                // The offset is 0.22 along the unit's backward direction, times its y scale
                // clamped to 0.3-6. A unit of scale 10 moves the prop 1.32 units.
                if (point == 5) lone.transform.position -= unit.transform.forward.normalized * 0.22f * Mathf.Clamp(unit.transform.lossyScale.y, 0.3f, 6f);
                Hide(lone == mesh ? alt : mesh);
                return;
            }

            // For paired bones, side 1 uses only the first bone, side 2 only the second, and any
            // other side fills both.
            if (side == 1)
            {
                Place(mesh, bone, false);
                Hide(alt);
            }
            else if (side == 2)
            {
                // With no alternate object, the primary is placed on the second bone with its x
                // scale flipped.
                Place(alt != null ? alt : mesh, bone2, alt == null);
                if (alt != null) Hide(mesh);
            }
            else
            {
                Place(mesh, bone, false);
                if (alt == null)
                {
                    // one mesh only: copy it onto the other bone, mirrored
                    alt = UnityEngine.Object.Instantiate(mesh, mesh.transform.parent, false);
                    alt.name = mesh.name + " (mirror)";
                    Place(alt, bone2, true);
                }
                else Place(alt, bone2, false);
            }
        }

        private static void Place(GameObject g, Transform bone, bool mirror)
        {
            // The local pose is saved before SetParent with worldPositionStays false and restored
            // after it, so the object keeps its local offset but relative to the new bone.
            // Mirroring negates only the x scale, and the object is always activated.
            Transform t = g.transform;
            Vector3 lp = t.localPosition;
            Quaternion lr = t.localRotation;
            Vector3 ls = t.localScale;
            t.SetParent(bone, false);
            t.localPosition = lp;
            t.localRotation = lr;
            t.localScale = mirror ? new Vector3(-ls.x, ls.y, ls.z) : ls;
            g.SetActive(true);
        }

        private static void Hide(GameObject g)
        {
            // Null is allowed, since callers pass an alternate object that may not exist.
            if (g != null) g.SetActive(false);
        }
    }
}
