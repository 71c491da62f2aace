/*
 * Stores power settings for each unit blueprint as text key/value maps, and describes the editable
 * fields that those settings come from. Sections() builds a cached list of sections once; each
 * section is a "key|Title" string paired with field definitions, and addon callbacks are replayed
 * on every rebuild. FindDef resolves a section and field to its definition through a cache that is
 * cleared whenever the list is invalidated. AddGroups and AddMovementGroups turn the sections into
 * editor groups whose fields are filled lazily. DataFromAsset and DataToAsset translate parameter
 * names of the form "MCU:section:field" into reads and writes on the "section.field" keys stored
 * per blueprint. Writes and Apply end in ApplyBlueprint, which pushes the AI preset and mount into
 * the blueprint; Tick retries deferred mounts every 0.2 s of unscaled time and attaches movement
 * to scene units that want it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Modifiers;
using GarneNo.Database;
using GarneNo.Fields;
using Sirenix.Serialization;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// All state here is static, so every caller shares one section list, one definition cache, one
    /// store of per-blueprint values and one pending-mount list for the whole session.
    /// </summary>
    public static class MC_UnitPowerStore
    {
        /// <summary>
        /// DataFromAsset and DataToAsset strip exactly this many characters and split the rest on
        /// ':', so "MCU:body:enabled" becomes section "body" and field "enabled".
        /// </summary>
        public const string Prefix = "MCU:";

        public const int CrossSectionFields = 1;

        /// <summary>
        /// One editable field. Key is the field name within its section, or "section.field" for a
        /// shortcut that stores into another section.
        /// </summary>
        public class Def
        {
            public string Key;
            public UI_FieldType Type;
            public string Label;
            /// <summary>
            /// The runtime type of this value decides how Value parses stored text back, so it must
            /// match the field type. For example, a FLOAT field needs 6f, not 6, or it would read
            /// back as an int.
            /// </summary>
            public object Default;
            /// <summary>
            /// Read only for LISTITEM fields, where it picks the database list the picker shows and
            /// the kind of item a stored id is looked up as.
            /// </summary>
            public AssetType Asset;
        }

        /// <summary>
        /// Null until Sections() builds it. AddSections and InvalidateFields set it back to null,
        /// so the next call rebuilds it and reruns every addon callback.
        /// </summary>
        internal static List<KeyValuePair<string, Def[]>> sections;

        // Order of the category groups under Unit Powers.
        internal static readonly string[] CategoryOrder = new string[]
        {
            "Abilities", "Passives", "", "Looks", "Boss", "Mount"
        };

        // Ability field rows, top to bottom. Fields left out go after them, in their section's order.
        internal static readonly string[][] SlotLayout = new string[][]
        {
            new string[] { "", "enabled", "advanced", "preset", "action", "target", "amount", "radius", "duration", "count", "unit", "weapon", "projectile", "prop", "effect", "stand", "standUnit", "standNatural", "o1", "o2", "o3", "o4", "o5", "t1", "t2", "t3", "t4", "t5", "t6", "trigger", "possessKey", "value", "value2", "cooldown" },
            new string[] { "Combo: more actions after it", "action2", "action3", "rotation", "comboDelay", "onHit", "onMiss", "onKill", "chainTo", "chainDelay", "shareCd" },
            new string[] { "Modifiers (work on any ability)", "modSize", "modCopies", "modChain", "modLifesteal", "modStatus", "modPierce", "modHoming", "modEcho", "mastery" },
            new string[] { "Transformed: power-ups and unlocks", "formAction", "formPower", "formCd" },
            new string[] { "Beam struggles", "clashPower", "noClash" },
            new string[] { "Domain", "domLevel", "domType", "domRefine", "domSureHit", "domAllies", "domBurnout", "domScenery" },
            new string[] { "Conditions and limits", "condition", "condValue", "condValue2", "condition2", "cond2Value", "cond2Value2", "condition3", "cond3Value", "condition4", "cond4Value", "condJoin", "targetFilter", "smart", "chance", "pity", "firstDelay", "maxUses", "comboAfter", "comboWindow", "needsStage", "needsStance" },
            new string[] { "Casting and repeats", "castTime", "repeat", "repeatGap", "escalate", "randomAction", "stacks", "overchargeTime", "overchargeMax", "priority" },
            new string[] { "Cost and power", "energy", "ultimate", "charge", "growth", "team", "hpCost", "vow", "overheat", "sacrifice", "shareAllies", "shareRadius", "cdOnKill", "cdOnHit", "cdOnBlock" },
            new string[] { "Looks and sound", "intensity", "windup", "anim", "soundSet", "chargeSound", "releaseSound", "hitSound", "colour", "theme", "fx", "sound", "volume", "pitch", "shout", "taunt", "banner", "camera", "hidden" },
            new string[] { "Effects: size, colours, particles, impact", "fxSize", "fxColour2", "fxParticles", "fxTexture", "fxImpact" },
            new string[] { "", "tools" }
        };

        public static readonly string[] AuraKinds = { "Heal allies", "Burn enemies", "Haste allies", "Slow enemies", "Shield allies", "Scare enemies" };
        public static readonly string[] DeathKinds = { "Explode", "Split into units", "Rise again", "Leave hazard zone" };

        /// <summary>
        /// The index of each choice is the stored ai.preset value that ApplyBlueprint switches on.
        /// 0 leaves the blueprint's movement components untouched, and 1 to 4 replace them.
        /// </summary>
        public static readonly string[] AiPresets = { "Keep current", "Charge in", "Kite at range", "Skirmisher (kite + flee)", "Coward (flee when close)" };
        /// <summary>
        /// AuraKinds with "Keep" and "Off" put in front, so every aura here sits two indexes later
        /// than in AuraKinds. For example, "Burn enemies" is 1 there and 3 here.
        /// </summary>
        public static readonly string[] PhaseAuras = { "Keep", "Off", "Heal allies", "Burn enemies", "Haste allies", "Slow enemies", "Shield allies", "Scare enemies" };

        /// <summary>
        /// Builds a field definition from its parts. The default (bool, float, int, Vector3 or
        /// string) is what Value falls back to and parses stored text as, so a dropdown needs an
        /// int default.
        /// </summary>
        public static Def D(string key, UI_FieldType type, string label, object def)
        {
            return new Def { Key = key, Type = type, Label = label, Default = def };
        }

        /// <summary>
        /// A picker field whose stored value is an encoded database id. The empty default makes
        /// ItemById return null, which DataFromAsset shows as "None".
        /// </summary>
        public static Def L(string key, AssetType asset, string label)
        {
            return new Def { Key = key, Type = UI_FieldType.LISTITEM, Label = label, Default = "", Asset = asset };
        }

        public static Def W(string key, string label)
        {
            return L(key, AssetType.WEAPON, label);
        }

        /// <summary>
        /// Builds the list once and returns the same instance until it is invalidated. The order is
        /// mount, the movement sections, body, looks, moves and tier, then addon sections in
        /// registration order. AddGroups and AddMovementGroups walk this order, and FindDefSlow
        /// takes the first section whose key matches.
        /// </summary>
        internal static List<KeyValuePair<string, Def[]>> Sections()
        {
            if (sections != null) return sections;

            // The mount picker is made with D rather than L, so its Asset is left at the enum's
            // default value instead of being set explicitly.
            sections = new List<KeyValuePair<string, Def[]>>
            {
                new KeyValuePair<string, Def[]>("mount|Mount", new Def[]
                {
                    D("unit", UI_FieldType.LISTITEM, "RidesOn", ""),
                }),
            };
            // Movement sections live in the same list. IsMovementSection keeps them out of Unit
            // Powers and routes them to AddMovementGroups instead.
            AddMovementSections();
            sections.Add(new KeyValuePair<string, Def[]>("body|Body & Combat", new Def[]
                {
                    D("enabled", UI_FieldType.BOOL, "Enabled", false),
                    D("lastStand", UI_FieldType.BOOL, "Last stand (survives one killing blow at 1 HP, goes berserk)", true),
                    D("lastStandTime", UI_FieldType.FLOAT, "Last stand lasts (s)", 6f),
                    D("lastStandPower", UI_FieldType.FLOAT, "Last stand power (%)", 60f),
                    D("lastStandDies", UI_FieldType.BOOL, "Dies when the last stand ends", false),
                    D("armorBreak", UI_FieldType.BOOL, "Armor breaks off piece by piece", false),
                    D("armorReduction", UI_FieldType.FLOAT, "Full armor blocks (% of damage)", 40f),
                    D("armorEvery", UI_FieldType.FLOAT, "A piece breaks every (% of max health lost)", 15f),
                    D("limbs", UI_FieldType.BOOL, "Limb damage (arms drop weapons, legs limp)", false),
                    D("limbHealth", UI_FieldType.FLOAT, "Limb health (% of max health)", 30f),
                    D("stiffness", UI_FieldType.FLOAT, "Muscle strength (x, low = floppy ragdoll)", 1f),
                }));
            sections.Add(new KeyValuePair<string, Def[]>("looks|Looks & Effects", new Def[]
                {
                    D("enabled", UI_FieldType.BOOL, "Enabled", false),
                    D("trail", UI_FieldType.BOOL, "Glowing weapon trails", true),
                    D("trailColour", UI_FieldType.VECTOR3, "Trail colour R,G,B (0-1)", new Vector3(0.4f, 0.8f, 1f)),
                    D("trailWidth", UI_FieldType.FLOAT, "Trail width", 0.25f),
                    D("footsteps", UI_FieldType.DROPDOWN, "Footsteps:" + string.Join("/", MC_UnitLooks.Footsteps), 0),
                    D("weather", UI_FieldType.DROPDOWN, "Weather around it:" + string.Join("/", MC_UnitLooks.Weathers), 0),
                    D("deathLook", UI_FieldType.DROPDOWN, "Death look:" + string.Join("/", MC_UnitLooks.DeathLooks), 0),
                    D("footColour", UI_FieldType.VECTOR3, "Effect colour R,G,B (0-1)", new Vector3(1f, 0.8f, 0.2f)),
                    D("bodyTint", UI_FieldType.BOOL, "Tint its body", false),
                    D("bodyColour", UI_FieldType.VECTOR3, "Body tint R,G,B (0-1)", new Vector3(0.6f, 0.7f, 1f)),
                    D("bodyStrength", UI_FieldType.FLOAT, "Body tint strength (0-1)", 0.45f),
                    D("eyes", UI_FieldType.BOOL, "Eyes always glow", false),
                    D("eyeColour", UI_FieldType.VECTOR3, "Eye glow R,G,B (0-1)", new Vector3(0.5f, 0.85f, 1f)),
                }));
            // Neither Moves nor Tier has an "enabled" field, so HasPowers never counts these
            // sections as turning powers on.
            sections.Add(new KeyValuePair<string, Def[]>("move|Moves", new Def[]
                {
                    D("windup", UI_FieldType.DROPDOWN, "Wind-up:" + string.Join("/", MC_Moves.WindNames), 0),
                    D("grab", UI_FieldType.DROPDOWN, "Grab:" + string.Join("/", MC_Moves.GrabNames), 0),
                    D("grabChance", UI_FieldType.FLOAT, "Grab chance (%)", 25f),
                    D("grabDamage", UI_FieldType.FLOAT, "Grab damage", 60f),
                    D("air", UI_FieldType.DROPDOWN, "Air moves:" + string.Join("/", MC_Moves.AirNames), 0),
                }));
            sections.Add(new KeyValuePair<string, Def[]>("tier|Tier", new Def[]
                {
                    D("level", UI_FieldType.DROPDOWN, "Tier:" + string.Join("/", MC_Tiers.Names), 0),
                }));
            // Each addon callback gets the live list and may change it. A callback that throws is
            // logged and skipped, so the built-in sections and the remaining addons still load.
            foreach (Action<List<KeyValuePair<string, Def[]>>> add in extraSections)
            {
                try { add(sections); }
                catch (Exception ex) { UnityEngine.Debug.LogWarning("UC++ : unit power sections from an addon failed: " + ex.Message); }
            }
            return sections;
        }

        // Addons register their sections here; they are added each time the sections are built.
        public static void AddSections(Action<List<KeyValuePair<string, Def[]>>> add)
        {
            extraSections.Add(add);
            // Dropping the built list and the cached definitions makes the next Sections() call
            // rebuild from scratch. That rebuild runs the new callback together with every earlier
            // one.
            sections = null;
            defCache.Clear();
        }

        /// <summary>
        /// Callbacks are only ever added here, never removed, so each rebuild replays all of them
        /// in the order they were registered.
        /// </summary>
        internal static readonly List<Action<List<KeyValuePair<string, Def[]>>>> extraSections =
            new List<Action<List<KeyValuePair<string, Def[]>>>>();

        // Movement sections, shown in the Movement menu rather than under Unit Powers.
        internal static void AddMovementSections()
        {
            // Every movement section key starts with "mv", which is what IsMovementSection tests.
            // A new movement section must keep that prefix or it will show under Unit Powers, and
            // HasPowers will count its enabled switch.
            sections.Add(new KeyValuePair<string, Def[]>("mvbody|Body and Physics", new Def[]
                {
                    D("enabled", UI_FieldType.BOOL, "Enabled", false),
                    D("knockbackResist", UI_FieldType.FLOAT, "Knockback resistance %", 0f),
                    D("knockdownResist", UI_FieldType.FLOAT, "Knockdown resistance x (3 or more = never falls)", 1f),
                    D("getUp", UI_FieldType.FLOAT, "Get up speed x", 1f),
                    D("gravity", UI_FieldType.FLOAT, "Gravity x", 1f),
                    D("accel", UI_FieldType.FLOAT, "Acceleration x", 1f),
                    D("braking", UI_FieldType.FLOAT, "Braking x", 1f),
                    D("grip", UI_FieldType.FLOAT, "Ground grip x (low = slides like on ice)", 1f),
                    D("stepSpeed", UI_FieldType.FLOAT, "Step speed x", 1f),
                    D("stride", UI_FieldType.FLOAT, "Stride length x", 1f),
                    D("lean", UI_FieldType.FLOAT, "Lean into run", 0f),
                    D("maxSpeed", UI_FieldType.FLOAT, "Max speed (0 = no cap)", 0f),
                }));
            sections.Add(new KeyValuePair<string, Def[]>("mvstyle|Ways of Moving", new Def[]
                {
                    D("enabled", UI_FieldType.BOOL, "Enabled", false),
                    D("style", UI_FieldType.DROPDOWN, "Style:" + string.Join("/", MC_UnitMovement.Styles), 0),
                    D("lift", UI_FieldType.DROPDOWN, "Lift:Off/Hover/Fly", 0),
                    D("height", UI_FieldType.FLOAT, "Hover or fly height", 1.5f),
                    D("bob", UI_FieldType.FLOAT, "Bob amount", 0.15f),
                    D("swoop", UI_FieldType.BOOL, "Flyers swoop down to attack", true),
                    D("autoJump", UI_FieldType.BOOL, "Auto jump over things in the way", false),
                    D("jumpForce", UI_FieldType.FLOAT, "Jump force", 7f),
                    D("jumpCooldown", UI_FieldType.FLOAT, "Jump cooldown (s)", 1.5f),
                    D("burrow", UI_FieldType.BOOL, "Burrow to far targets", false),
                    D("burrowRange", UI_FieldType.FLOAT, "Burrow when target is further than (m)", 8f),
                    D("burrowSpeed", UI_FieldType.FLOAT, "Burrow travel speed", 12f),
                    D("burrowCooldown", UI_FieldType.FLOAT, "Burrow cooldown (s)", 8f),
                    D("burrowDamage", UI_FieldType.FLOAT, "Pop-up damage", 30f),
                    D("phaseAllies", UI_FieldType.BOOL, "Walk through allies", false),
                    D("climb", UI_FieldType.FLOAT, "Climb slopes x", 1f),
                    D("waterSpeed", UI_FieldType.FLOAT, "Speed in water x", 1f),
                    D("waterWalk", UI_FieldType.BOOL, "Walks on water", false),
                    D("unstuck", UI_FieldType.BOOL, "Blink forward when stuck", false),
                    D("unstuckAfter", UI_FieldType.FLOAT, "Stuck for (s)", 2f),
                    D("blinkDistance", UI_FieldType.FLOAT, "Blink distance (m)", 4f),
                }));
            sections.Add(new KeyValuePair<string, Def[]>("mvpos|Combat Positioning", new Def[]
                {
                    D("enabled", UI_FieldType.BOOL, "Enabled", false),
                    D("minDist", UI_FieldType.FLOAT, "Back off when closer than (m, 0 = off)", 0f),
                    D("maxDist", UI_FieldType.FLOAT, "Stop approaching at (m, 0 = off)", 0f),
                    D("strafe", UI_FieldType.DROPDOWN, "Strafe:Off/Side to side/Circle the target", 0),
                    D("strafeSpeed", UI_FieldType.FLOAT, "Strafe strength", 0.6f),
                    D("backpedal", UI_FieldType.BOOL, "Backpedal while attacking", false),
                    D("attackMove", UI_FieldType.DROPDOWN, "While attacking:Game default/Stand still/Keep moving", 0),
                    D("faceTarget", UI_FieldType.BOOL, "Always face the target", false),
                    D("flank", UI_FieldType.BOOL, "Flank (go round to the side or back)", false),
                    D("spread", UI_FieldType.FLOAT, "Spread out from allies (m, 0 = off)", 0f),
                    D("leash", UI_FieldType.FLOAT, "Stay near allies (m, 0 = off)", 0f),
                    D("guard", UI_FieldType.FLOAT, "Guard its spot: only fight enemies within (m, 0 = off)", 0f),
                    D("targeting", UI_FieldType.DROPDOWN, "Targets:" + string.Join("/", MC_UnitMovement.TargetModes), 0),
                }));
            sections.Add(new KeyValuePair<string, Def[]>("mvspeed|Speed Changes", new Def[]
                {
                    D("enabled", UI_FieldType.BOOL, "Enabled", false),
                    D("sprintRange", UI_FieldType.FLOAT, "Sprint when target is further than (m, 0 = off)", 0f),
                    D("sprintBonus", UI_FieldType.FLOAT, "Sprint speed %", 50f),
                    D("packRadius", UI_FieldType.FLOAT, "Pack radius (m)", 6f),
                    D("packBonus", UI_FieldType.FLOAT, "Speed % per ally nearby", 0f),
                    D("packMax", UI_FieldType.FLOAT, "Pack bonus max %", 50f),
                    D("loneBonus", UI_FieldType.FLOAT, "Speed % when no ally is near", 0f),
                    D("momentum", UI_FieldType.FLOAT, "Momentum (% per second of running)", 0f),
                    D("momentumMax", UI_FieldType.FLOAT, "Momentum max %", 60f),
                    D("killBonus", UI_FieldType.FLOAT, "Speed % after a kill", 0f),
                    D("killTime", UI_FieldType.FLOAT, "Kill boost lasts (s)", 3f),
                    D("wounded", UI_FieldType.FLOAT, "Slower when hurt (% slower at 0 HP)", 0f),
                    D("slowImmune", UI_FieldType.BOOL, "Immune to slows", false),
                    D("rootImmune", UI_FieldType.BOOL, "Immune to stuns and roots", false),
                }));
            sections.Add(new KeyValuePair<string, Def[]>("mvfx|Movement Looks and Sounds", new Def[]
                {
                    D("enabled", UI_FieldType.BOOL, "Enabled", false),
                    D("stepSound", UI_FieldType.SOUND, "Footstep sound", ""),
                    D("stepVolume", UI_FieldType.FLOAT, "Footstep volume", 0.6f),
                    D("stepPitch", UI_FieldType.FLOAT, "Footstep pitch", 1f),
                    D("footprints", UI_FieldType.BOOL, "Footprints", false),
                    D("printColour", UI_FieldType.VECTOR3, "Footprint colour R,G,B (0-1)", new Vector3(0.15f, 0.12f, 0.1f)),
                    D("printLife", UI_FieldType.FLOAT, "Footprints last (s)", 6f),
                    D("shake", UI_FieldType.FLOAT, "Ground shake per step", 0f),
                    D("afterimages", UI_FieldType.BOOL, "Afterimages when fast", false),
                    D("afterSpeed", UI_FieldType.FLOAT, "Afterimages above speed", 6f),
                    D("afterColour", UI_FieldType.VECTOR3, "Afterimage colour R,G,B (0-1)", new Vector3(0.5f, 0.8f, 1f)),
                    D("dust", UI_FieldType.BOOL, "Dust cloud when sprinting", false),
                    D("dustSpeed", UI_FieldType.FLOAT, "Dust above speed", 5f),
                }));
        }

        /// <summary>
        /// Does the same reset as AddSections without registering anything. The rebuild creates new
        /// Def objects, so a Def held from before is no longer the one FindDef returns.
        /// </summary>
        public static void InvalidateFields()
        {
            sections = null;
            defCache.Clear();
        }

        /// <summary>
        /// Keyed by "section.field". Null results are cached too, so an unknown field is not
        /// searched again until the cache is cleared.
        /// </summary>
        internal static readonly Dictionary<string, Def> defCache = new Dictionary<string, Def>();

        internal static Def FindDef(string section, string field)
        {
            string key = section + "." + field;
            Def hit;
            if (defCache.TryGetValue(key, out hit)) return hit;
            Def found = FindDefSlow(section, field);
            defCache[key] = found;
            return found;
        }

        /// <summary>
        /// First searches the sections whose key before '|' equals the section name. If that fails,
        /// it scans every section for a Def whose Key is the full "section.field". That way a
        /// shortcut with Key "ai.fleeBelow", placed in any section, answers FindDef("ai",
        /// "fleeBelow").
        /// </summary>
        internal static Def FindDefSlow(string section, string field)
        {
            foreach (var sec in Sections())
            {
                if (sec.Key.Split('|')[0] != section) continue;
                foreach (Def d in sec.Value)
                    if (d.Key == field) return d;
            }
            // Shortcut fields are listed in another section under the key "section.field".
            string shortcut = section + "." + field;
            foreach (var sec in Sections())
                foreach (Def d in sec.Value)
                    if (d.Key == shortcut) return d;
            return null;
        }

        /// <summary>
        /// The tests run in order, so "edh" and "ed2" are matched before the "ab" prefix. A section
        /// that matches none of them, such as "looks", "move", "tier" or "mount", gets the empty
        /// category.
        /// </summary>
        internal static string Category(string section)
        {
            if (section.StartsWith("edh")) return "Hidden";
            if (section.StartsWith("ed2")) return "More looks";
            if (section.StartsWith("ab") || section == "powerset" || section == "adapt") return "Abilities";
            if (section == "aura" || section == "curve" || section == "body" || section == "death"
                || section.StartsWith("psv") || section == "cyber") return "Passives";
            if (section == "boss" || section.StartsWith("phase")) return "Boss";
            return "";
        }

        /// <summary>
        /// Gives the CategoryOrder index under which AddGroups places a section. "edh" gets -1,
        /// which no loop index equals, so it is never shown. "templates" is pinned to 2, "looks"
        /// and "ed2" to 3, and "mount" to 5. Other sections use their category's index; for
        /// example, "body" is Passives at 1, and "tier", with category "", falls at 2.
        /// </summary>
        internal static int CategoryRank(string section)
        {
            if (section.StartsWith("edh")) return -1;
            if (section.StartsWith("ed2")) return 3;
            if (section == "templates") return 2;
            if (section == "looks") return 3;
            if (section == "mount") return 5;
            return Array.IndexOf(CategoryOrder, Category(section));
        }

        /// <summary>
        /// "ai" counts as movement along with every "mv" section, so it goes to the Movement menu
        /// as well.
        /// </summary>
        public static bool IsMovementSection(string section)
        {
            return section == "ai" || section.StartsWith("mv");
        }

        public static void AddGroups(MC_UIGroup root)
        {
            // Top group for all non-movement sections; its category sub-groups are created inside
            // it.
            MC_UIGroup powers = root.AddGroup("MCUnitPowers", "Unit Powers", false, true);

            // One sub-group per category, created on first use so nothing empty is left behind.
            for (int r = 0; r < CategoryOrder.Length; r++)
            {
                // Each rank starts at the top group. The first section in the rank with a
                // non-empty category creates a sub-group named after that category, and every
                // later section of that rank goes into it, categorised or not. Earlier
                // uncategorised sections stay directly under Unit Powers. So at rank 3, "looks"
                // sits under Unit Powers, and an "ed2" section added after it opens a "More looks"
                // group.
                MC_UIGroup home = powers;
                foreach (var pair in Sections())
                {
                    string section = pair.Key.Split('|')[0];
                    // Movement sections are left for AddMovementGroups, and a rank of -1 never
                    // equals r.
                    if (IsMovementSection(section) || CategoryRank(section) != r) continue;
                    string cat = Category(section);
                    if (cat != "" && home == powers)
                        home = powers.AddGroup("MCX_cat_" + cat, cat, cat == "Abilities", true);
                    AddSection(home, pair);
                }
            }
        }

        public static void AddMovementGroups(MC_UIGroup movement)
        {
            // Adds the sections flat into the given group, in list order, with no category
            // sub-groups.
            foreach (var pair in Sections())
            {
                if (!IsMovementSection(pair.Key.Split('|')[0])) continue;
                AddSection(movement, pair);
            }
        }

        /// <summary>
        /// The fields are not created here. Fill stores a delegate that runs FillSection later with
        /// this same pair. The section key must contain '|', since head[1] is read. The id "MCU_"
        /// plus the section key is the one DataToAsset passes to RequestPanelRedraw to redraw just
        /// this section.
        /// </summary>
        internal static void AddSection(MC_UIGroup parent, KeyValuePair<string, Def[]> s)
        {
            string[] head = s.Key.Split('|');
            MC_UIGroup sub = parent.AddGroup("MCU_" + head[0], head[1], false, true);
            sub.Fill = (Action<MC_UIGroup>)delegate(MC_UIGroup g) { FillSection(g, s); };
        }

        /// <summary>
        /// Ability sections ("ab..." keys) are laid out by SlotLayout. Each row collects the
        /// section's Defs it names, in row order. A row with an empty header adds those fields
        /// directly; otherwise a sub-group titled by the header gets them when it is filled. The
        /// final loop adds everything no row named, in section order.
        /// </summary>
        internal static void FillSection(MC_UIGroup group, KeyValuePair<string, Def[]> s)
        {
            string[] head = s.Key.Split('|');
            // Sections other than abilities list their fields in plain order.
            if (!head[0].StartsWith("ab"))
            {
                foreach (Def d in s.Value) AddField(group, head[0], d);
                return;
            }
            // Makes each field key appear once: in the first row that names it, or else in the
            // final loop. A key duplicated within the section is also added only once.
            HashSet<string> used = new HashSet<string>();
            string section = head[0];
            foreach (string[] row in SlotLayout)
            {
                List<Def> rowDefs = new List<Def>();
                // Index 0 of each row is the header, so field names start at 1.
                for (int i = 1; i < row.Length; i++)
                    foreach (Def d in s.Value)
                        if (d.Key == row[i] && used.Add(d.Key)) rowDefs.Add(d);
                if (row[0] == "")
                {
                    foreach (Def d in rowDefs) AddField(group, section, d);
                }
                else
                {
                    string header = row[0];
                    List<Def> inner = rowDefs;
                    // The sub-group id uses the header's first word, lower-cased, with a trailing
                    // ':' removed. For example, "Combo: more actions after it" in section "ab1"
                    // gives "MCX_ab1_combo".
                    MC_UIGroup sub = group.AddGroup("MCX_" + section + "_" + header.Split(' ')[0].TrimEnd(':').ToLowerInvariant(),
                        header, false, true);
                    sub.Fill = (Action<MC_UIGroup>)delegate(MC_UIGroup g)
                    {
                        foreach (Def d in inner) AddField(g, section, d);
                    };
                }
            }
            // Anything not listed above still gets a field, after the rows, in the section's order.
            foreach (Def d in s.Value)
                if (used.Add(d.Key)) AddField(group, head[0], d);
        }

        /// <summary>
        /// A Def key with a dot at index 1 or later is split, so the parameter uses the key's own
        /// section. For example, Key "ai.fleeBelow" shown in any section still becomes
        /// "MCU:ai:fleeBelow". A dot at index 0 is not treated as a shortcut.
        /// </summary>
        internal static void AddField(MC_UIGroup group, string section, Def d)
        {
            // Shortcut fields carry their own location: "section.field" in the saved key.
            string fieldKey = d.Key;
            int dot = fieldKey.IndexOf('.');
            if (dot > 0) { section = fieldKey.Substring(0, dot); fieldKey = fieldKey.Substring(dot + 1); }
            string key = Prefix + section + ":" + fieldKey;
            // The effect dropdown takes its choices from the projectile behaviours.
            if (d.Type == UI_FieldType.DROPDOWN && fieldKey == "effect")
            {
                group.AddData(UI_FieldType.DROPDOWN, key, MC_ProjectileBehaviours.EffectDropdownLabel(d.Label), AssetType.UNIT, false, true);
                return;
            }
            // Picker fields pass their Def's asset type so the right list is offered; every other
            // type passes UNIT.
            if (d.Type == UI_FieldType.LISTITEM)
                group.AddData(UI_FieldType.LISTITEM, key, d.Label, d.Asset, false, true);
            else
                group.AddData(d.Type, key, d.Label, AssetType.UNIT, false, true);
        }

        /// <summary>
        /// Raw text for each blueprint, keyed "section.field". A blueprint with nothing stored has
        /// no entry, which is why readers call Get(unit, false) and handle null.
        /// </summary>
        internal static readonly Dictionary<UnitBlueprint, Dictionary<string, string>> data = new Dictionary<UnitBlueprint, Dictionary<string, string>>();
        /// <summary>
        /// Pairs of a blueprint and an encoded mount id whose unit could not be found when
        /// ApplyBlueprint ran; ResolvePending retries them.
        /// </summary>
        internal static readonly List<KeyValuePair<UnitBlueprint, string>> pendingMounts = new List<KeyValuePair<UnitBlueprint, string>>();

        /// <summary>
        /// Returns null for a null unit. For a unit with nothing stored, it returns null unless
        /// create is true, in which case an empty map is added and returned.
        /// </summary>
        public static Dictionary<string, string> Get(UnitBlueprint unit, bool create = false)
        {
            if (unit == null) return null;
            Dictionary<string, string> d;
            if (!data.TryGetValue(unit, out d) && create)
            {
                d = new Dictionary<string, string>();
                data[unit] = d;
            }
            return d;
        }

        // Lines describing the unit's powers, filled in by other mods.
        public static List<string> Summary(UnitBlueprint unit)
        {
            // With no Summary handler registered, the list comes back empty.
            List<string> lines = new List<string>();
            MC_Hooks.Summary?.Invoke(unit, lines);
            return lines;
        }

        /// <summary>
        /// Powers count as on when any stored key ending in ".enabled" holds exactly the text
        /// "True", except "mv" keys, so "ai.enabled" still counts. Failing that, "ai.fleeBelow"
        /// counts only if a value is actually stored and reads above 0; its default is never
        /// consulted.
        /// </summary>
        public static bool HasPowers(UnitBlueprint unit)
        {
            Dictionary<string, string> d = Get(unit, false);
            if (d == null) return false;
            foreach (var kv in d)
                if (kv.Key.EndsWith(".enabled", StringComparison.Ordinal) && kv.Value == "True" && !kv.Key.StartsWith("mv", StringComparison.Ordinal))
                    return true;
            // Some movement also acts in combat (running away when hurt).
            return Raw(unit, "ai.fleeBelow") != null && F(unit, "ai.fleeBelow") > 0f;
        }

        /// <summary>
        /// Stored text, or null when unset, which Value treats as "use the default".
        /// </summary>
        internal static string Raw(UnitBlueprint unit, string key)
        {
            Dictionary<string, string> d = Get(unit, false);
            string s;
            return d != null && d.TryGetValue(key, out s) ? s : null;
        }

        // The stored value read as the type of the field's default; the default when nothing is stored or it doesn't parse.
        public static object Value(UnitBlueprint unit, string key)
        {
            // The key must have a dot, since p[1] is read. An unknown field gives null, and string
            // defaults return the stored text unparsed. Other text is parsed as the default's
            // type; for example, "body.lastStandTime" returns what TryParse makes of the stored
            // text, or 6f when it fails or nothing is stored.
            string[] p = key.Split('.');
            Def def = FindDef(p[0], p[1]);
            if (def == null) return null;
            string raw = Raw(unit, key);
            if (raw == null) return def.Default;
            Type t = def.Default.GetType();
            if (t == typeof(string)) return raw;
            object v;
            return MC_Abilities.TryParse(t, raw, out v) ? v : def.Default;
        }

        /// <summary>
        /// Ints convert too, so a dropdown index can be read as a float. Anything else, including
        /// null for an unknown key, gives 0.
        /// </summary>
        public static float F(UnitBlueprint u, string key)
        {
            object v = Value(u, key);
            return v is float ? (float)v : (v is int ? (int)v : 0f);
        }

        /// <summary>
        /// Floats are rounded by Mathf.RoundToInt, which rounds halves to even, so 2.5 gives 2 and
        /// 3.5 gives 4.
        /// </summary>
        public static int I(UnitBlueprint u, string key)
        {
            object v = Value(u, key);
            return v is int ? (int)v : (v is float ? Mathf.RoundToInt((float)v) : 0);
        }

        /// <summary>
        /// False for an unknown key or any non-bool value.
        /// </summary>
        public static bool B(UnitBlueprint u, string key)
        {
            object v = Value(u, key);
            return v is bool && (bool)v;
        }

        /// <summary>
        /// Falls back to (1,1,1), not zero, when the key is unknown or the value is not a Vector3.
        /// </summary>
        public static Vector3 V(UnitBlueprint u, string key)
        {
            object v = Value(u, key);
            return v is Vector3 ? (Vector3)v : new Vector3(1f, 1f, 1f);
        }

        public static string S(UnitBlueprint u, string key)
        {
            return Value(u, key) as string ?? "";
        }

        /// <summary>
        /// Creates the unit's map if needed and stores the value's formatted text. Unlike
        /// DataToAsset and Apply, this does not call ApplyBlueprint.
        /// </summary>
        public static void Set(UnitBlueprint unit, string key, object value)
        {
            Get(unit, true)[key] = MC_Abilities.Format(value);
        }

        // Stored items by stable id.
        public static object ItemById(string id, AssetType asset)
        {
            if (string.IsNullOrEmpty(id)) return null;
            try { return MC_DatabaseMaster._instance.GetItemByGUID(MC_Compat.DecodeID(id), asset); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Also null when the item found is not a UnitBlueprint.
        /// </summary>
        public static UnitBlueprint UnitById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            try { return MC_DatabaseMaster._instance.GetItemByGUID(MC_Compat.DecodeID(id), AssetType.UNIT) as UnitBlueprint; }
            catch (Exception) { return null; }
        }

        // The editor reads fields by parameter name, getting ParamNotFound when unknown.
        public static object DataFromAsset(string paramName, UnitBlueprint unit)
        {
            // The name must start with the prefix and hold a ':' after the section, or p[1] is
            // missing.
            string[] p = paramName.Substring(Prefix.Length).Split(':');
            Def def = FindDef(p[0], p[1]);
            if (def == null) return "ParamNotFound";
            // Ability presets, tools and themes always show their first choice.
            if (p[0].StartsWith("ab") && (p[1] == "preset" || p[1] == "tools" || p[1] == "theme")) return 0;
            // Other mods supply defaults for what they add; one that has stored a value keeps it.
            if (MC_Hooks.FieldDefault != null && Raw(unit, p[0] + "." + p[1]) == null)
            {
                object supplied = MC_Hooks.FieldDefault(unit, p[0], p[1]);
                if (supplied != null) return supplied;
            }
            object v = Value(unit, p[0] + "." + p[1]);
            if (def.Type == UI_FieldType.LISTITEM)
            {
                object item = ItemById(v as string ?? "", def.Asset);
                return item == null ? (object)"None" : MC_DatabaseMaster._instance.GetDisplayNameFromItem(item, def.Asset);
            }
            return v;
        }

        /// <summary>
        /// Returns false only for an unknown field. Every other path returns true, including writes
        /// that were ignored or refused.
        /// </summary>
        public static bool DataToAsset(string paramName, UnitBlueprint unit, object value)
        {
            string[] p = paramName.Substring(Prefix.Length).Split(':');
            Def def = FindDef(p[0], p[1]);
            if (def == null) return false;
            string full = p[0] + "." + p[1];
            // A value another mod took an interest in goes to that mod instead of being stored twice.
            if (MC_Hooks.FieldWrite != null && MC_Hooks.FieldWrite(unit, p[0], p[1], value)) return true;
            // Read before the write so the redraw below can tell whether the shown value actually
            // changed.
            string before = ValueText(unit, full);
            if (def.Type == UI_FieldType.LISTITEM)
            {
                // A non-null value that is not a DatabaseID is ignored. Null clears the pick to
                // "".
                if (value != null && !(value is DatabaseID)) return true;
                string newValue = value is DatabaseID ? MC_Compat.EncodeID((DatabaseID)value) : "";
                // Only the mount section is checked for loops. An empty id gives a null mount,
                // which SafeMount accepts, so clearing the mount is always allowed.
                if (p[0] == "mount" && !SafeMount(unit, UnitById(newValue)))
                {
                    MCCreator._instance.Message_OK("That mount would make the unit ride itself.");
                    return true;
                }
                // Stored directly rather than through Set, so the encoded id text is kept exactly
                // as encoded.
                Get(unit, true)[full] = newValue;
            }
            else Set(unit, full, value);
            // Runs after every stored write, so a new AI preset or mount reaches the blueprint at
            // once.
            ApplyBlueprint(unit);
            // A changed switch, dropdown or pick redraws its own section, or the whole panel for "enabled".
            if (!p[0].StartsWith("ab"))
                if (def.Type == UI_FieldType.BOOL || def.Type == UI_FieldType.DROPDOWN || def.Type == UI_FieldType.LISTITEM)
                    if (before != ValueText(unit, full))
                    {
                        // Ability sections never redraw. Other sections redraw only when the
                        // value's text changed, so picking the same dropdown entry again does
                        // nothing.
                        if (p[1] == "enabled") MC_EditorTools.RequestPanelRedraw();
                        else MC_EditorTools.RequestPanelRedraw("MCU_" + p[0]);
                    }
            return true;
        }

        // Value as text, for comparing before and after a change.
        private static string ValueText(UnitBlueprint unit, string key)
        {
            // Invariant culture gives text that does not depend on the system locale, so before
            // and after are formatted the same way. Any failure reads as "".
            try { return Convert.ToString(Value(unit, key), System.Globalization.CultureInfo.InvariantCulture) ?? ""; }
            catch (Exception) { return ""; }
        }

        // A unit must never ride itself, directly or through its own mount.
        internal static bool SafeMount(UnitBlueprint unit, UnitBlueprint mount)
        {
            // Follows the Mount chain up to 8 steps from the proposed mount. For example, if A is
            // to ride B and B already rides A, the chain from B reaches A on the second step, so
            // it is refused. A null mount passes.
            for (int i = 0; i < 8 && mount != null; mount = mount.Mount, i++)
                if (mount == unit) return false;
            return true;
        }

        // Writes the AI preset and the chosen mount into the blueprint.
        public static void ApplyBlueprint(UnitBlueprint unit)
        {
            // Preset 0, or any value outside 1 to 4, leaves MovementComponents as they are; 1 to 4
            // replace the whole list.
            int p = I(unit, "ai.preset");
            // Clamped to at least 0.5, so a stored 0 or a negative value, or an unknown field read
            // as 0, becomes 0.5.
            float dist = Mathf.Max(0.5f, F(unit, "ai.fleeDistance"));
            switch (p)
            {
                case 1: unit.MovementComponents = new List<IMovementComponent> { new KeepPreferredDistance() }; break;
                case 2: unit.MovementComponents = new List<IMovementComponent> { new KeepRangedDistance() }; break;
                case 3: unit.MovementComponents = new List<IMovementComponent> { new KeepRangedDistance(), new FleeDistance { Value = dist } }; break;
                case 4: unit.MovementComponents = new List<IMovementComponent> { new KeepPreferredDistance(), new FleeDistance { Value = dist } }; break;
            }
            string mount = S(unit, "mount.unit");
            // The mount is touched only when a value is stored. A stored "" gives a null unit that
            // SafeMount accepts, so the blueprint's Mount is cleared.
            if (Raw(unit, "mount.unit") != null)
            {
                UnitBlueprint found = UnitById(mount);
                // Units load in any order, so a chosen unit may not be there yet.
                if (found == null && mount != "") { pendingMounts.Add(new KeyValuePair<UnitBlueprint, string>(unit, mount)); return; }
                if (SafeMount(unit, found)) unit.Mount = found;
            }
        }

        // Mounts chosen on units that were not loaded yet.
        public static void ResolvePending()
        {
            // Walks backwards so RemoveAt does not shift the entries still to be visited. An entry
            // stays while its mount is missing. Once the mount is found, it is applied if
            // SafeMount allows it and then dropped either way. An entry whose blueprint is null is
            // dropped at once.
            for (int i = pendingMounts.Count - 1; i >= 0; i--)
            {
                UnitBlueprint found = UnitById(pendingMounts[i].Value);
                if (found == null && pendingMounts[i].Key != null) continue;
                if (pendingMounts[i].Key != null && SafeMount(pendingMounts[i].Key, found))
                    pendingMounts[i].Key.Mount = found;
                pendingMounts.RemoveAt(i);
            }
        }

        // One "key<TAB>value" line per stored power.
        public static string[] Collect(UnitBlueprint unit)
        {
            // Each value passes through MC_StableIds.ToSaved with its key, and lines follow the
            // dictionary's enumeration order.
            List<string> lines = new List<string>();
            Dictionary<string, string> d = Get(unit, false);
            if (d != null)
                foreach (var kv in d) lines.Add(kv.Key + "\t" + MC_StableIds.ToSaved(kv.Key, kv.Value));
            return lines.ToArray();
        }

        public static void Apply(UnitBlueprint unit, string[] lines)
        {
            // Does nothing for a null unit or no lines. Otherwise it merges into the existing map,
            // overwriting the keys present and keeping the others.
            if (unit == null || lines == null || lines.Length == 0) return;
            Dictionary<string, string> d = Get(unit, true);
            foreach (string ln in lines)
            {
                int t = ln.IndexOf('\t');
                // Skips lines with no tab and lines starting with a tab, which would give an empty
                // key. Only the first tab splits, so "body.enabled\tTrue" sets body.enabled, and a
                // value may itself contain tabs.
                if (t <= 0) continue;
                string key = ln.Substring(0, t);
                d[key] = MC_StableIds.FromSaved(key, ln.Substring(t + 1));
            }
            ApplyBlueprint(unit);
        }

        public static void CopyData(UnitBlueprint from, UnitBlueprint to)
        {
            // Gives the target its own copy of the map, replacing any it had. If the source has
            // nothing stored, the target's data is left alone. ApplyBlueprint is not run.
            Dictionary<string, string> d = Get(from, false);
            if (d != null && to != null) data[to] = new Dictionary<string, string>(d);
        }

        /// <summary>
        /// Cached MC_UnitMovement.Wants result for each blueprint, so each blueprint is asked at
        /// most once per cache period.
        /// </summary>
        private static readonly Dictionary<UnitBlueprint, bool> wantsMovement = new Dictionary<UnitBlueprint, bool>();
        private static float wantsMovementAt;

        private static bool WantsMovement(UnitBlueprint bp)
        {
            // Emptied once a second of unscaled time has passed or once it holds over 5000
            // entries, so a changed blueprint is picked up within about a second.
            if (Time.unscaledTime - wantsMovementAt > 1f || wantsMovement.Count > 5000)
            {
                wantsMovement.Clear();
                wantsMovementAt = Time.unscaledTime;
            }
            bool wants;
            if (!wantsMovement.TryGetValue(bp, out wants))
            {
                wants = MC_UnitMovement.Wants(bp);
                wantsMovement[bp] = wants;
            }
            return wants;
        }

        /// <summary>
        /// Unscaled time before which Tick skips its scan, so pausing or slow motion does not
        /// change the 0.2 s rhythm.
        /// </summary>
        internal static float nextScan;
        // Resolves pending mounts and gives movement to units in the scene that want it, a few times a second.
        public static void Tick()
        {
            // The three per-frame calls run on every Tick; the scan below waits for nextScan.
            MC_Hooks.EditorTick?.Invoke(); // other mods that need a per-frame pass
            MC_BloomControl.Tick();
            MC_PhysicsPacing.Tick();
            if (Time.unscaledTime < nextScan) return;
            nextScan = Time.unscaledTime + 0.2f;
            ResolvePending();
            // Units are scanned only when at least one blueprint has stored data.
            if (data.Count == 0) return;
            foreach (Unit u in MC_SceneCache.Units())
            {
                if (u == null || u.unitBlueprint == null) continue;
                // A unit that already carries MC_UnitMovement is skipped, so movement is attached
                // once. UnitScanned is still raised for every scanned unit on each pass.
                if (u.GetComponent<MC_UnitMovement>() == null && WantsMovement(u.unitBlueprint))
                    MC_UnitMovement.Attach(u);
                MC_Hooks.UnitScanned?.Invoke(u);
            }
        }
    }
}
