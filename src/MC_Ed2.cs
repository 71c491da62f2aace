/*
 * Adds a batch of per-unit editor settings to the unit power store and applies them to live units.
 * MC_Ed2.Register does three things, once: it hands the store the section definitions the editor
 * shows, adds a summary line builder, and adds a per-scan check that attaches an MC_Ed2Unit to any
 * unit whose blueprint holds one of these keys. Each MC_Ed2Unit reads its settings once when it is
 * added. After a short delay, Update applies weapon multipliers (retrying until the weapons
 * exist), then colour variation, attachments and the spawn effect, each once. FixedUpdate
 * separately pushes free hands toward a stance pose on every physics step.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // =======================================================================
    //  Batch 2 of the editor's own effects:
    //
    //    - Spawn effect        - a particle/beam/light burst when the unit appears
    //    - Random colour       - the whole unit comes out a slightly different shade
    //    - Idle stance         - crossed arms, hands up, hands behind the back...
    //    - Health bar          - over the unit's head
    //    - Name tag            - the unit's name floats above it
    //    - Weapon multipliers  - damage / speed / range per hand
    //
    //  Each spawned unit that uses any of these gets a small MonoBehaviour
    //  that applies them. Every value is clamped. The idle stance backs off
    //  while the unit is fighting (unless told otherwise) and never pulls a
    //  hand that is holding something; health bars and name tags are drawn
    //  by MC_Ed2Bars.
    // =======================================================================
    public static class MC_Ed2
    {
        /// <summary>
        /// Guards Register so a second call neither adds the sections again nor subscribes the
        /// hooks twice.
        /// </summary>
        private static bool registered;

        public static void Register()
        {
            if (registered) return;
            registered = true;

            // The store calls AddSections back with its list. The prefix before the bar in each
            // section name matches the prefix the reads use before a dot, e.g. "ed2fx|..." and
            // "ed2fx.kind".
            MC_UnitPowerStore.AddSections(AddSections);

            // The summary names what is on.
            MC_Hooks.Summary += Summary;

            // Every scanned unit is checked once (MC_Ed2Unit.Ensure is a
            // no-op once the component is there).
            MC_Hooks.UnitScanned += MC_Ed2Unit.Ensure;

            // One editor tab for all of this.
            try
            {
                // A failure here is only logged; the sections and hooks above are already in place
                // by then.
                MC_EditorTools.PowerGroups.Add("MCX_cat_More looks");
                // Assigning by key replaces any earlier LOOKS list instead of adding to it.
                MC_EditorTools.TabPowers["LOOKS"] = new[]
                {
                    "MCU_looks", "MCX_cat_More looks"
                };
            }
            catch (Exception e) { MC_Debug.Caught("editor batch 2 tabs", e); }
        }

        /// <summary>
        /// Index order matters: the stored dropdown index is the case number in PlaySpawn's switch,
        /// and index 0 means no effect.
        /// </summary>
        public static readonly string[] SpawnKinds = { "None", "Smoke puff", "Light beam", "Portal",
                                                       "Lightning strike", "Dust ring", "Flash and sparks" };
        /// <summary>
        /// Index order matches the cases in FixedUpdate: 0 leaves the pose to the game, and 7 falls
        /// through to the salute default.
        /// </summary>
        public static readonly string[] Stances = { "Game default", "Arms crossed", "Hands on hips", "Hands behind back",
                                                    "Fists up (ready)", "Arms wide (confident)", "Arms low (relaxed)", "Salute" };
        public static readonly string[] AttachPoints = { "Item's own place", "Head", "Chest", "Hips",
                                                         "Hands", "Back", "Feet" };

        /// <summary>
        /// Shortens the many definition calls below; it only forwards to MC_UnitPowerStore.D.
        /// </summary>
        private static MC_UnitPowerStore.Def D(string key, GarneNo.Fields.UI_FieldType type, string label, object def)
        {
            return MC_UnitPowerStore.D(key, type, label, def);
        }

        private static void AddSections(List<KeyValuePair<string, MC_UnitPowerStore.Def[]>> sections)
        {
            // The dropdown label carries its options after the colon, joined with slashes. The
            // default of 0 picks "None".
            sections.Add(new KeyValuePair<string, MC_UnitPowerStore.Def[]>("ed2fx|Spawn Effect", new[]
            {
                D("kind", GarneNo.Fields.UI_FieldType.DROPDOWN, "Spawn effect:" + string.Join("/", SpawnKinds), 0),
                D("colour", GarneNo.Fields.UI_FieldType.VECTOR3, "Effect colour R,G,B (0-1)", new Vector3(0.6f, 0.85f, 1f)),
                D("size", GarneNo.Fields.UI_FieldType.FLOAT, "Effect size (x)", 1f),
                D("sound", GarneNo.Fields.UI_FieldType.SOUND, "Spawn sound", ""),
            }));

            // Off by default, so the centre colour and ranges do nothing until enabled is set.
            // Vary clamps each range when it reads it.
            sections.Add(new KeyValuePair<string, MC_UnitPowerStore.Def[]>("ed2vary|Random Colour per Spawn", new[]
            {
                D("enabled", GarneNo.Fields.UI_FieldType.BOOL, "Enabled", false),
                D("base", GarneNo.Fields.UI_FieldType.VECTOR3, "Centre colour R,G,B (0-1)", new Vector3(0.9f, 0.55f, 0.35f)),
                D("hue", GarneNo.Fields.UI_FieldType.FLOAT, "Hue variation (+/- degrees)", 25f),
                D("brightness", GarneNo.Fields.UI_FieldType.FLOAT, "Brightness variation (+/- %)", 15f),
                D("strength", GarneNo.Fields.UI_FieldType.FLOAT, "Tint strength (0-1)", 0.6f),
            }));

            // Strength is clamped to 0.1-3 in ReadSettings and scales both the pull and its cap in
            // Pull.
            sections.Add(new KeyValuePair<string, MC_UnitPowerStore.Def[]>("ed2stance|Idle Stance", new[]
            {
                // Dropdowns keep their choice as the index.
                D("pose", GarneNo.Fields.UI_FieldType.DROPDOWN, "Stance:" + string.Join("/", Stances), 0),
                D("fighting", GarneNo.Fields.UI_FieldType.BOOL, "Keep the stance while fighting (free hands only)", false),
                D("strength", GarneNo.Fields.UI_FieldType.FLOAT, "Strength (x)", 1f),
            }));

            // These values are copied onto MC_Ed2Unit fields in ReadSettings, where width,
            // thickness and tag size are clamped.
            sections.Add(new KeyValuePair<string, MC_UnitPowerStore.Def[]>("ed2bar|Health Bar and Name Tag", new[]
            {
                D("bar", GarneNo.Fields.UI_FieldType.BOOL, "Health bar over its head", false),
                D("colour", GarneNo.Fields.UI_FieldType.VECTOR3, "Bar colour R,G,B (0-1)", new Vector3(0.35f, 0.9f, 0.35f)),
                D("lowColour", GarneNo.Fields.UI_FieldType.VECTOR3, "Bar colour when low R,G,B (0-1)", new Vector3(0.95f, 0.25f, 0.2f)),
                D("width", GarneNo.Fields.UI_FieldType.FLOAT, "Bar width (x)", 1f),
                D("height", GarneNo.Fields.UI_FieldType.FLOAT, "Bar thickness (x)", 1f),
                D("hurtOnly", GarneNo.Fields.UI_FieldType.BOOL, "Only show it once hurt", false),
                D("tag", GarneNo.Fields.UI_FieldType.BOOL, "Name tag over its head", false),
                D("tagColour", GarneNo.Fields.UI_FieldType.VECTOR3, "Name tag colour R,G,B (0-1)", new Vector3(1f, 1f, 1f)),
                D("tagSize", GarneNo.Fields.UI_FieldType.FLOAT, "Name tag size (x)", 1f),
            }));

            // Defaults of 1 mean unchanged; Multiply skips a hand whose three values are all
            // approximately 1.
            sections.Add(new KeyValuePair<string, MC_UnitPowerStore.Def[]>("edhands|Weapon multipliers", new[]
            {
                D("lDamage", GarneNo.Fields.UI_FieldType.FLOAT, "Damage x (left hand)", 1f),
                D("lSpeed", GarneNo.Fields.UI_FieldType.FLOAT, "Attack speed x (left hand)", 1f),
                D("lRange", GarneNo.Fields.UI_FieldType.FLOAT, "Range x (left hand)", 1f),
                D("rDamage", GarneNo.Fields.UI_FieldType.FLOAT, "Damage x (right hand)", 1f),
                D("rSpeed", GarneNo.Fields.UI_FieldType.FLOAT, "Attack speed x (right hand)", 1f),
                D("rRange", GarneNo.Fields.UI_FieldType.FLOAT, "Range x (right hand)", 1f),
            }));
        }

        /// <summary>
        /// Adds one line per active setting to the blueprint summary. For example, a left hand with
        /// damage 1.5 and the rest at 1 gives "Weapon multipliers (left): damage x1.5, speed x1,
        /// range x1".
        /// </summary>
        private static void Summary(UnitBlueprint bp, List<string> list)
        {
            // Any exception stops the summary at that point and is otherwise ignored; lines
            // already added stay in the list.
            try
            {
                int sp = MC_UnitPowerStore.I(bp, "ed2fx.kind");
                // Index 0 ("None") and out-of-range indexes are skipped, so a bad stored value
                // adds no line.
                if (sp > 0 && sp < SpawnKinds.Length) list.Add("Spawn effect: " + SpawnKinds[sp]);
                if (MC_UnitPowerStore.B(bp, "ed2vary.enabled")) list.Add("Random colour per spawn");
                int st = MC_UnitPowerStore.I(bp, "ed2stance.pose");
                if (st > 0 && st < Stances.Length) list.Add("Idle stance: " + Stances[st]);
                foreach (string pre in new[] { "l", "r" })
                {
                    string h = pre == "l" ? "left" : "right";
                    float dm = MC_UnitPowerStore.F(bp, "edhands." + pre + "Damage");
                    float sp2 = MC_UnitPowerStore.F(bp, "edhands." + pre + "Speed");
                    float rg = MC_UnitPowerStore.F(bp, "edhands." + pre + "Range");
                    // Approximately keeps a hand whose values differ from 1 only by float rounding
                    // out of the summary.
                    if (!Mathf.Approximately(dm, 1f) || !Mathf.Approximately(sp2, 1f) || !Mathf.Approximately(rg, 1f))
                        list.Add("Weapon multipliers (" + h + "): damage x" + dm.ToString("0.##") +
                                 ", speed x" + sp2.ToString("0.##") + ", range x" + rg.ToString("0.##"));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Decides whether a unit needs MC_Ed2Unit. It returns true as soon as any stored key
        /// starts with one of the three prefixes.
        /// </summary>
        internal static bool Wants(UnitBlueprint bp)
        {
            Dictionary<string, string> s = MC_UnitPowerStore.Get(bp, false);
            if (s == null) return false;
            foreach (KeyValuePair<string, string> p in s)
            {
                // The "ed2" test has no dot, so it covers the ed2fx., ed2vary., ed2stance. and
                // ed2bar. keys at once.
                if (p.Key.StartsWith("edprop.", StringComparison.Ordinal) ||
                    p.Key.StartsWith("ed2", StringComparison.Ordinal) ||
                    p.Key.StartsWith("edhands.", StringComparison.Ordinal)) return true;
            }
            return false;
        }
    }

    // =======================================================================
    //  The per-unit behaviour, added to every unit whose blueprint has any
    //  edprop.*, ed2* or edhands.* value set. It waits a moment after spawn
    //  before doing anything.
    // =======================================================================
    public class MC_Ed2Unit : MonoBehaviour
    {
        /// <summary>
        /// Ensure sets unit, data and bp right after AddComponent. Update and FixedUpdate return
        /// early while unit or data is null.
        /// </summary>
        internal Unit unit;
        internal DataHandler data;
        internal UnitBlueprint bp;
        /// <summary>
        /// Time.time at creation. Every delay used below (0.12 s, 0.5 s, 1.5 s, 3 s) is measured
        /// from it.
        /// </summary>
        private float born;
        /// <summary>
        /// Each flag stops its step from running again. handsDone is the only one that can stay
        /// false over several frames.
        /// </summary>
        private bool handsDone, varyDone, attachDone, spawnDone;

        // Idle stance bits.
        private int stance;
        /// <summary>
        /// When false, the stance yields whenever the unit has a living target.
        /// </summary>
        private bool stanceFight;
        /// <summary>
        /// Cached lazily in FixedUpdate from the rigidbody above each hand transform.
        /// </summary>
        private Rigidbody rightHand, leftHand;

        // Health bar and name tag bits (read by MC_Ed2Bars).
        internal bool bar, tag;
        internal Color barColour, barLow;
        internal float barWidth, barHeight;
        internal bool hurtOnly;
        internal Color tagColour;
        internal float tagSize;
        /// <summary>
        /// Set once in ReadSettings; it is empty if reading the name throws.
        /// </summary>
        internal string tagText;

        /// <summary>
        /// Instance IDs of units already found to have no settings. The set is shared by all units,
        /// so Ensure can skip the blueprint check for them.
        /// </summary>
        private static readonly HashSet<int> skip = new HashSet<int>();
        private static readonly System.Reflection.FieldInfo ItemsField =
            typeof(UnitRig).GetField("m_items", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        private static readonly System.Reflection.FieldInfo GameObjectsField =
            typeof(CharacterItem).GetField("m_gameObjects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        // Called for every scanned unit.
        public static void Ensure(Unit u)
        {
            if (u == null || u.unitBlueprint == null) return;
            // A unit that already has the component is done, which keeps repeated scans cheap.
            if (u.GetComponent<MC_Ed2Unit>() != null) return;
            int id = u.GetInstanceID();
            if (skip.Contains(id)) return; // looked at once: this unit has nothing of ours
            // Once the set passes 3000 entries it is cleared before the current ID is added, so it
            // stays bounded. Cleared units are simply checked again on a later scan.
            if (!MC_Ed2.Wants(u.unitBlueprint)) { if (skip.Count > 3000) skip.Clear(); skip.Add(id); return; }
            MC_Ed2Unit c = u.gameObject.AddComponent<MC_Ed2Unit>();
            c.unit = u;
            c.data = u.data;
            c.bp = u.unitBlueprint;
            // Recorded before ReadSettings, so the delays in Update start from the moment the
            // component is added.
            c.born = Time.time;
            // Runs once per component; a blueprint change made later is not picked up by this
            // unit.
            c.ReadSettings();
        }

        private void ReadSettings()
        {
            // Clamped to 0-7, so FixedUpdate's default case is reached only by 7 (salute).
            stance = Mathf.Clamp(MC_UnitPowerStore.I(bp, "ed2stance.pose"), 0, MC_Ed2.Stances.Length - 1);
            stanceFight = MC_UnitPowerStore.B(bp, "ed2stance.fighting");
            stanceStrength = Mathf.Clamp(MC_UnitPowerStore.F(bp, "ed2stance.strength"), 0.1f, 3f);
            bar = MC_UnitPowerStore.B(bp, "ed2bar.bar");
            tag = MC_UnitPowerStore.B(bp, "ed2bar.tag");
            barColour = MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "ed2bar.colour"), 1f);
            barLow = MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "ed2bar.lowColour"), 1f);
            // Example: a stored width of 10 becomes 5, and 0 becomes 0.2.
            barWidth = Mathf.Clamp(MC_UnitPowerStore.F(bp, "ed2bar.width"), 0.2f, 5f);
            barHeight = Mathf.Clamp(MC_UnitPowerStore.F(bp, "ed2bar.height"), 0.3f, 5f);
            hurtOnly = MC_UnitPowerStore.B(bp, "ed2bar.hurtOnly");
            tagColour = MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "ed2bar.tagColour"), 1f);
            tagSize = Mathf.Clamp(MC_UnitPowerStore.F(bp, "ed2bar.tagSize"), 0.3f, 4f);
            // Prefers the entity's name. It falls back to the blueprint asset's name when the
            // entity or its name is missing or empty.
            try { tagText = bp.Entity != null && !string.IsNullOrEmpty(bp.Entity.Name) ? MC_Names.Pretty(bp.Entity.Name) : MC_Names.Pretty(bp.name); }
            catch (Exception) { tagText = ""; }
            // Registers with the bar drawer only when something is to be drawn; OnDestroy removes
            // it either way.
            if (bar || tag) MC_Ed2Bars.Add(this);
        }

        private void OnDestroy() { MC_Ed2Bars.Remove(this); }

        private void Update()
        {
            // Nothing runs until the unit has its main rig. The 0.12 s wait below gives the unit
            // time to finish setting up.
            if (unit == null || data == null || data.mainRig == null) return;
            if (Time.time - born < 0.12f) return;
            // Any exception disables the component. That also stops FixedUpdate, and so the
            // stance.
            try
            {
                // Weapon multipliers retry until the unit has its weapons (or
                // has had time enough to get them); the rest run once.
                if (!handsDone) handsDone = Hands();
                // The flag is set before the call, so a step that throws is not retried.
                if (!varyDone) { varyDone = true; Vary(); }
                // Order: weapons, colour, attachments, spawn effect. All four start on the first
                // frame after the delay; only the weapons step may take more frames.
                if (!attachDone) { attachDone = true; MC_Ed2Fields.ApplyAttach(unit, bp); }
                if (!spawnDone) { spawnDone = true; Spawned(); }
            }
            catch (Exception e) { MC_PFx.Note("editor batch 2 unit: " + e.Message); enabled = false; }
        }

        // ---- weapon multipliers ------------------------------------------
        private bool Hands()
        {
            // Returning false makes Update call this again on the next frame.
            WeaponHandler wh = unit.GetComponentInChildren<WeaponHandler>();
            // With no handler it keeps retrying for 3 s, then reports done so that Update stops
            // calling.
            if (wh == null) return Time.time - born > 3f;
            // If both hands are empty it waits up to 1.5 s for weapons. After that it applies to
            // whatever exists, and Multiply skips null weapons.
            if (wh.rightWeapon == null && wh.leftWeapon == null && Time.time - born < 1.5f) return false;
            Multiply(wh.leftWeapon, "l");
            Multiply(wh.rightWeapon, "r");
            // Done: the multipliers are applied only this once, so they do not stack frame after
            // frame.
            return true;
        }

        private void Multiply(Weapon w, string side)
        {
            if (w == null) return;
            // Damage may be 0 but not negative. Speed and range have a 0.05 floor, which also
            // keeps the cooldown division away from zero.
            float dm = Mathf.Max(0f, MC_UnitPowerStore.F(bp, "edhands." + side + "Damage"));
            float spd = Mathf.Max(0.05f, MC_UnitPowerStore.F(bp, "edhands." + side + "Speed"));
            float rng = Mathf.Max(0.05f, MC_UnitPowerStore.F(bp, "edhands." + side + "Range"));
            if (Mathf.Approximately(dm, 1f) && Mathf.Approximately(spd, 1f) && Mathf.Approximately(rng, 1f)) return;
            w.maxRange *= rng;
            // Speed divides the cooldown: speed 2 turns a 1 s cooldown into 0.5 s.
            w.internalCooldown /= spd;
            // Damage scales the weapon's levelMultiplier and also that of a Level component,
            // adding one if the weapon has none.
            w.levelMultiplier *= dm;
            Level lv = w.GetComponent<Level>();
            if (lv == null) lv = w.gameObject.AddComponent<Level>();
            lv.levelMultiplier *= dm;
        }

        // ---- random colour per spawn -------------------------------------
        private static MaterialPropertyBlock block;

        /// <summary>
        /// Picks one random tint per unit around the centre colour and multiplies it into the
        /// colour of the unit's body materials.
        /// </summary>
        private void Vary()
        {
            if (!MC_UnitPowerStore.B(bp, "ed2vary.enabled")) return;
            Vector3 c = MC_UnitPowerStore.V(bp, "ed2vary.base");
            // Ranges become fractions of the HSV scale: 25 degrees gives 25/360 ≈ 0.069 of hue,
            // and 15% gives 0.15 of brightness.
            float hueRange = Mathf.Clamp(MC_UnitPowerStore.F(bp, "ed2vary.hue"), 0f, 180f) / 360f;
            float briRange = Mathf.Clamp(MC_UnitPowerStore.F(bp, "ed2vary.brightness"), 0f, 90f) / 100f;
            float strength = Mathf.Clamp01(MC_UnitPowerStore.F(bp, "ed2vary.strength"));
            float h, s, v;
            Color.RGBToHSV(new Color(c.x, c.y, c.z), out h, out s, out v);
            // Repeat wraps hue past 0 or 1 back round, e.g. 0.98 + 0.05 gives 0.03.
            h = Mathf.Repeat(h + UnityEngine.Random.Range(-hueRange, hueRange), 1f);
            // Brightness scales relative to the base: v 0.9 with +0.15 gives 1.035, which is
            // clamped to 1.
            v = Mathf.Clamp01(v * (1f + UnityEngine.Random.Range(-briRange, briRange)));
            Color tint = Color.HSVToRGB(h, s, v);
            // Strength blends from white. At 0.6 each channel is 0.4 + 0.6 × tint, and at 0 the
            // colours stay as they are.
            Color mix = Color.Lerp(Color.white, tint, strength);
            // One static block is shared by all units. It is refilled from each renderer before
            // use.
            if (block == null) block = new MaterialPropertyBlock();
            // Meshes that come from the blueprint's props are left untinted.
            HashSet<Mesh> body = new HashSet<Mesh>();
            // Prop meshes are gathered including inactive children, so a prop hidden at spawn is
            // still recognised.
            if (bp.m_props != null)
                foreach (GameObject gb in bp.m_props)
                {
                    if (gb == null) continue;
                    foreach (Renderer r in gb.GetComponentsInChildren<Renderer>(true))
                    { Mesh m = MeshOf(r); if (m != null) body.Add(m); }
                }
            // Only active renderers are tinted. Effects, googly eyes, anything under a weapon and
            // prop meshes are skipped.
            foreach (Renderer r in unit.GetComponentsInChildren<Renderer>())
            {
                if (r == null || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                if (r.GetComponentInParent<GooglyEye>() != null) continue;
                if (r.GetComponentInParent<Weapon>() != null) continue;
                // A renderer with no mesh gives null, which the set never holds, so that renderer
                // is tinted.
                if (body.Contains(MeshOf(r))) continue;
                Material[] mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    // The material's own colour times the tint, set through
                    // the property block so shared materials stay untouched.
                    Color own = mats[i] != null && mats[i].HasProperty("_Color") ? mats[i].GetColor("_Color") : Color.white;
                    // Reading the existing block first keeps any other properties already set on
                    // that material slot.
                    r.GetPropertyBlock(block, i);
                    block.SetColor("_Color", new Color(own.r * mix.r, own.g * mix.g, own.b * mix.b, own.a));
                    r.SetPropertyBlock(block, i);
                }
            }
        }

        /// <summary>
        /// A skinned renderer keeps its mesh on itself, other renderers on a MeshFilter beside
        /// them; anything else gives null.
        /// </summary>
        private static Mesh MeshOf(Renderer r)
        {
            SkinnedMeshRenderer sk = r as SkinnedMeshRenderer;
            if (sk != null) return sk.sharedMesh;
            MeshFilter f = r.GetComponent<MeshFilter>();
            return f != null ? f.sharedMesh : null;
        }

        // Units shown in the editor's model viewer get no spawn effect.
        private bool IsEditorPreview()
        {
            List<GameObject> spawned = MCModelViewer._instance.DisplayModel_SpawnedList;
            if (spawned == null) return false;
            foreach (GameObject g in spawned)
            {
                if (g == null) continue;
                // Matches the spawned object itself or any object the unit sits under.
                if (g == unit.gameObject || unit.transform.IsChildOf(g.transform)) return true;
            }
            return false;
        }

        // ---- spawn effect --------------------------------------------------
        private void Spawned()
        {
            // Reached only once, from Update. The kind test comes first, so units with no effect
            // never look at the viewer.
            if (MC_UnitPowerStore.I(bp, "ed2fx.kind") <= 0 || IsEditorPreview()) return;
            PlaySpawn(unit, bp);
        }

        /// <summary>
        /// Public, so the effect can be played for any unit and blueprint. It reads every setting
        /// again instead of using the component's fields.
        /// </summary>
        public static void PlaySpawn(Unit u, UnitBlueprint bp)
        {
            int kind = MC_UnitPowerStore.I(bp, "ed2fx.kind");
            // When MC_FxBudget.Allow refuses, neither the effect nor the sound plays.
            if (kind <= 0 || u == null || !MC_FxBudget.Allow()) return;
            Color c = MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "ed2fx.colour"), 1f);
            // The size is clamped to 0.2-6 and multiplied by the height scale clamped to 0.5-4.
            // Size 2 on a unit of scale 1.5 gives x = 3.
            float x = Mathf.Clamp(MC_UnitPowerStore.F(bp, "ed2fx.size"), 0.2f, 6f) * Mathf.Clamp(u.transform.lossyScale.y, 0.5f, 4f);
            // Effects centre on the main rig if there is one, else on the unit's root. g is the
            // point MC_PFx.Ground returns for that origin.
            Vector3 o = u.data != null && u.data.mainRig != null ? u.data.mainRig.position : u.transform.position;
            Vector3 g = MC_PFx.Ground(o);
            // Kinds above 6 match no case, so only the sound plays.
            switch (kind)
            {
                case 1: MC_FxStyle.Smoke(g + Vector3.up * 0.4f * x, c, 1.4f, 1.6f * x, MC_FxStyle.Family.Other); break;
                case 2: MC_FxPlus.Pillar(g, c, 0.7f * x, 8f * x, 1.1f); MC_Vfx.Flash(o, c, 7f * x, 3f, 0.3f); break;
                case 3: MC_FxStyle.Portal(g, c, 1.8f * x, MC_FxStyle.Family.Other); break;
                case 4:
                    MC_FxStyle.Lightning(g + Vector3.up * 14f * x, g, c, 0.2f * x, MC_FxStyle.Family.Other);
                    MC_Vfx.Flash(o, c, 9f * x, 4f, 0.25f);
                    MC_Vfx.Burst(g + Vector3.up * 0.2f, c, 14, 4f * x, 0.14f, 0.5f, 0.3f, 0.2f);
                    break;
                case 5:
                    // The dust ring uses fixed brown tones and ignores the chosen colour.
                    MC_FxStyle.Shockwave(g, new Color(0.55f, 0.48f, 0.4f), 2.2f * x, 0.5f, MC_FxStyle.Family.Other);
                    MC_Vfx.Burst(g + Vector3.up * 0.1f, new Color(0.5f, 0.45f, 0.38f), 16, 2.5f * x, 0.3f, 0.9f, -0.1f, 0.6f * x);
                    break;
                case 6:
                    MC_FxStyle.Burst(o, c, 1.4f * x, MC_FxStyle.Family.Other);
                    MC_Vfx.Flash(o, c, 8f * x, 3f, 0.2f);
                    MC_Vfx.Burst(o, c, 22, 6f * x, 0.12f, 0.6f, 0.3f, 0.2f);
                    break;
            }
            // If a sound is set, it plays at the effect origin whatever the kind.
            string snd = MC_UnitPowerStore.S(bp, "ed2fx.sound");
            if (!string.IsNullOrEmpty(snd)) MC_Sound.Play(snd, o, 1f, 1f);
        }

        // ---- idle stance ---------------------------------------------------
        private void FixedUpdate()
        {
            // Stance 0 and dead units are left to the game. The 0.5 s wait lets the body settle
            // before any pull.
            if (stance <= 0 || data == null || data.Dead || data.mainRig == null || data.torso == null) return;
            if (Time.time - born < 0.5f) return;
            // An exception sets stance to 0, which turns the stance off for this unit for good.
            try
            {
                if (!stanceFight && data.targetData != null && !data.targetData.Dead) return; // the fight owns it
                // A routine holding this unit owns its arms.
                if (MC_Hooks.RoutineHeld != null && MC_Hooks.RoutineHeld(data)) return;
                // Cached once found. A hand with no rigidbody above it stays null, and Pull skips
                // it.
                if (rightHand == null && data.rightHand != null) rightHand = data.rightHand.GetComponentInParent<Rigidbody>();
                if (leftHand == null && data.leftHand != null) leftHand = data.leftHand.GetComponentInParent<Rigidbody>();
                // Only a hand that holds nothing is pulled; with both hands
                // full there is nothing to do at all.
                bool ownsR = unit.holdingHandler != null && unit.holdingHandler.rightObject != null;
                bool ownsL = unit.holdingHandler != null && unit.holdingHandler.leftObject != null;
                if (ownsR && ownsL) return;
                // The unit's own forward (from the main rig) and a sideways line.
                Vector3 f = data.mainRig.transform.forward; f.y = 0f;
                // If the rig faces nearly straight up or down, the flattened vector is under 0.1
                // long. World forward is used then, so a tiny vector is never normalised.
                f = f.sqrMagnitude < 0.01f ? Vector3.forward : f.normalized;
                Vector3 side = Vector3.Cross(Vector3.up, f); // the unit's right
                Vector3 chest = data.torso.position;
                // A missing head is placed 0.5 above the chest.
                Vector3 head = data.head != null ? data.head.position : chest + Vector3.up * 0.5f;
                // The offsets below are metres for a scale-1 unit. Scale 2 doubles each one, and
                // the scale is clamped to 0.3-6.
                float s = Mathf.Clamp(unit.transform.lossyScale.y, 0.3f, 6f);
                Vector3 dr, dl; // where the right and left hand want to go
                switch (stance)
                {
                    case 1: // arms crossed over the chest
                        // Arms crossed swaps the sides: the right hand goes to -side (the unit's
                        // left) and the left hand to +side.
                        dr = chest + f * 0.3f * s - side * 0.22f * s - Vector3.up * 0.05f * s;
                        dl = chest + f * 0.38f * s + side * 0.22f * s - Vector3.up * 0.05f * s;
                        break;
                    case 2: // hands on the hips
                        dr = chest + side * 0.42f * s - Vector3.up * 0.4f * s;
                        dl = chest - side * 0.42f * s - Vector3.up * 0.4f * s;
                        break;
                    case 3: // hands behind the back
                        dr = chest - f * 0.28f * s - Vector3.up * 0.42f * s + side * 0.1f * s;
                        dl = chest - f * 0.28f * s - Vector3.up * 0.42f * s - side * 0.1f * s;
                        break;
                    case 4: // fists up, ready
                        dr = chest + f * 0.45f * s + Vector3.up * 0.2f * s + side * 0.2f * s;
                        dl = chest + f * 0.4f * s + Vector3.up * 0.28f * s - side * 0.2f * s;
                        break;
                    case 5: // arms spread wide
                        dr = chest + side * 0.8f * s + Vector3.up * 0.12f * s;
                        dl = chest - side * 0.8f * s + Vector3.up * 0.12f * s;
                        break;
                    case 6: // hands down at the sides, relaxed
                        dr = chest + side * 0.3f * s - Vector3.up * 0.62f * s;
                        dl = chest - side * 0.3f * s - Vector3.up * 0.62f * s;
                        break;
                    default: // salute: the right hand to the head, the left low
                        dr = head + f * 0.22f * s + side * 0.2f * s;
                        dl = chest - side * 0.35f * s - Vector3.up * 0.5f * s;
                        break;
                }
                // Each free hand is pulled on its own, so a unit holding one item still poses its
                // other hand.
                if (!ownsR) Pull(rightHand, dr);
                if (!ownsL) Pull(leftHand, dl);
            }
            catch (Exception e) { MC_PFx.Note("idle stance: " + e.Message); stance = 0; }
        }

        private void Pull(Rigidbody rb, Vector3 target)
        {
            // Kinematic bodies ignore forces, so they are left alone.
            if (rb == null || rb.isKinematic) return;
            Vector3 to = target - rb.position;
            // A spring toward the target with damping on velocity, capped in size. With strength
            // 1, a hand 0.5 away and at rest gets an acceleration of 45, under the cap of 160.
            // Acceleration mode makes the pull independent of the hand's mass.
            rb.AddForce(Vector3.ClampMagnitude((to * 90f - rb.velocity * 9f) * stanceStrength, 160f * stanceStrength), ForceMode.Acceleration);
        }

        /// <summary>
        /// Defaults to 1 and is replaced by the clamped setting in ReadSettings, which runs before
        /// FixedUpdate first uses it.
        /// </summary>
        private float stanceStrength = 1f;
    }
}
