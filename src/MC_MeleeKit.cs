/*
 * Holds the table of melee behaviours a weapon can carry, and the set of projectile on-hit keys
 * the melee menu reuses. Each table entry is a component type with a key, a menu label, a heading
 * index and the fields shown for it. F, A and B build the entries, and Host picks the object on a
 * weapon where those components live. The other half of the partial class reads this table to
 * build editor rows, to read and write field values by reflection, to save and reload behaviours
 * as text lines and to apply presets. The keys and field names here are therefore the ones that
 * end up in saved lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// Melee behaviours for a unit's weapon: the table of them, with the fields
    /// each one shows in the unit editor. Each behaviour is a component that goes
    /// on the weapon, next to its CollisionWeapon.
    /// </summary>
    public static partial class MC_MeleeKit
    {
        /// <summary>
        /// Heading index that AddGunGroups selects. It lies past the five entries of GroupNames, so
        /// AddGroups skips any def carrying it, and such a def shows only under the Gun Kit
        /// heading. No entry in the table below uses it; Add is the way shown here to append one.
        /// </summary>
        public const int GunGroup = 9;
        /// <summary>
        /// Start of every melee parameter name, built as Prefix + key + ':' + field. For example,
        /// MCM:combo:steps is the combo chain's steps field and MCM:combo:enabled is its on switch.
        /// Find cuts exactly Prefix.Length characters off the front, so changing this string
        /// changes every row name and how each is parsed.
        /// </summary>
        private const string Prefix = "MCM:";
        /// <summary>
        /// Start of the shared on-hit parameters. DataFromAsset and DataToAsset swap it for MCB:
        /// before handing the name to MC_ProjectileBehaviours, so MCMB:freeze:... reaches that side
        /// as MCB:freeze:....
        /// </summary>
        private const string SharedPrefix = "MCMB:";
        /// <summary>
        /// The preset dropdown's parameter. It also begins with Prefix, so both data methods test
        /// for it before their prefix checks; otherwise Find would split _preset:pick and look for
        /// a behaviour keyed _preset.
        /// </summary>
        private const string PresetParam = "MCM:_preset:pick";

        /// <summary>Field of a melee behaviour: just its name, its widget, and what it holds.</summary>
        public static FDef F(string field, GarneNo.Fields.UI_FieldType ui, string label)
        {
            // Builds one table field. field must match a field name on the behaviour's component,
            // because reads and writes find it by reflection. Asset keeps its FX default, which
            // AddRows ignores for any widget other than LISTITEM.
            return new FDef { Field = field, Ui = ui, Label = label };
        }

        /// <summary>
        /// An asset field: picks one by name.
        /// </summary>
        public static FDef A(string field, string label, AssetType asset)
        {
            // Builds an asset-picking field as a LISTITEM row of the given asset type. The
            // component field it names is read and written as a GameObject and shown by name. When
            // the type also has a field with a Name suffix (fx and fxName, say), that field keeps
            // the picked name.
            return new FDef { Field = field, Ui = GarneNo.Fields.UI_FieldType.LISTITEM, Label = label, Asset = asset };
        }

        /// <summary>One behaviour, with the group it sits in.</summary>
        public static BDef B(string key, string label, Type type, int group, params FDef[] fields)
        {
            // group indexes GroupNames, from 0 (Hitting) to 4 (On Block or Parry), or equals
            // GunGroup. key becomes part of every parameter name and of the saved on and set
            // lines. fields is the ordered list that the menu rows and saved set lines follow.
            // Desc is left null.
            return new BDef { Key = key, Label = label, Type = type, Group = group, Fields = fields };
        }

        /// <summary>
        /// Appends after the built-in table, so the def sorts last under its heading, last in
        /// EnabledLabels and last in saved lines. Its key is not checked against existing ones:
        /// with a duplicate, Find returns the first match while Apply and ApplyPreset keep the
        /// last.
        /// </summary>
        public static void Add(BDef def)
        {
            Defs.Add(def);
        }

        /// <summary>
        /// The object the behaviours go on: the child with the CollisionWeapon
        /// on it, or the weapon itself when it has none.
        /// </summary>
        public static GameObject Host(GameObject weapon)
        {
            // Null in, null out; EnabledLabels, Collect, Apply and PreviewHit turn that into doing
            // nothing.
            if (weapon == null)
            {
                return null;
            }
            // The search includes inactive objects and starts at weapon itself. A CollisionWeapon
            // on the root therefore makes the root the host, and a switched-off blade child still
            // counts.
            CollisionWeapon child = weapon.GetComponentInChildren<CollisionWeapon>(true);
            // Falling back to the weapon gives every non-null weapon a non-null host, so
            // behaviours can still go on weapons that have no CollisionWeapon.
            return child != null ? child.gameObject : weapon;
        }

        /// <summary>
        /// The headings the melee behaviours are sorted under.
        /// </summary>
        private static readonly string[] GroupNames = { "Hitting", "Swing Behaviours", "Melee On-Hit Effects", "Unique Hit Effects and Looks", "On Block or Parry" };

        // Short names for the field widgets, to keep the table narrow.
        public static readonly GarneNo.Fields.UI_FieldType Fl = GarneNo.Fields.UI_FieldType.FLOAT;
        public static readonly GarneNo.Fields.UI_FieldType In = GarneNo.Fields.UI_FieldType.INT;
        public static readonly GarneNo.Fields.UI_FieldType Bo = GarneNo.Fields.UI_FieldType.BOOL;
        public static readonly GarneNo.Fields.UI_FieldType V3 = GarneNo.Fields.UI_FieldType.VECTOR3;
        public static readonly GarneNo.Fields.UI_FieldType So = GarneNo.Fields.UI_FieldType.SOUND;

        /// <summary>
        /// The behaviour table in menu order. Its initializer calls F, A and B and reads Fl, In,
        /// Bo, V3 and So. Those are declared above it in this file, and static initializers within
        /// one file run top to bottom; moving this list above them would read them unset. The group
        /// index, not the position, picks the heading: finisher, form and chargeup sit among later
        /// entries but use group 0, so they show under Hitting after soulharvest. Dropdown labels
        /// hold a title, a colon, then slash-separated options.
        /// </summary>
        private static readonly List<BDef> Defs = new List<BDef>
        {
            // What it does when it lands.
            B("combo", "Combo Chain", typeof(MC_MeleeCombo), 0,
                F("steps", In, "Swings In The Chain"),
                F("damagePerStep", Fl, "Extra Damage Per Step %"),
                F("speedPerStep", Fl, "Faster Next Swing Per Step %"),
                F("knockPerStep", Fl, "Extra Knockback Per Step %"),
                F("resetAfter", Fl, "Chain Resets After (s)")),
            B("heavy", "Heavy Attack", typeof(MC_MeleeHeavy), 0,
                F("every", In, "Every Nth Swing"),
                F("damageMultiplier", Fl, "Damage Multiplier"),
                F("knockback", Fl, "Extra Knockback"),
                A("fx", "Heavy Hit Effect (None = built-in)", AssetType.FX),
                F("fxScale", Fl, "Effect Scale"),
                F("shake", Fl, "Screen Shake"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("cleave", "Sweep or Cleave", typeof(MC_MeleeCleave), 0,
                F("radius", Fl, "Radius"),
                F("arc", Fl, "Arc (degrees)"),
                F("damagePercent", Fl, "Damage To Others %"),
                F("maxTargets", In, "Max Extra Targets"),
                F("colour", V3, "Arc Colour R,G,B (0-1)")),
            B("crit", "Critical Hits", typeof(MC_MeleeCrit), 0,
                F("chance", Fl, "Chance %"),
                F("multiplier", Fl, "Damage Multiplier"),
                A("fx", "Crit Effect (None = built-in)", AssetType.FX),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("backstab", "Backstab or Flank Bonus", typeof(MC_MeleeBackstab), 0,
                F("angle", Fl, "Behind Angle (degrees)"),
                F("multiplier", Fl, "Damage Multiplier")),
            B("pierce", "Armour Pierce (ignores defences)", typeof(MC_MeleeArmourPierce), 0,
                F("chance", Fl, "Chance %")),
            B("sweetspot", "Sweet Spot (tip vs base)", typeof(MC_MeleeSweetSpot), 0,
                F("tipMultiplier", Fl, "Tip Damage x"),
                F("baseMultiplier", Fl, "Base Damage x")),
            B("berserk", "Berserk (stronger when hurt)", typeof(MC_MeleeBerserk), 0,
                F("maxSpeedPercent", Fl, "Max Attack Speed Bonus %"),
                F("maxDamagePercent", Fl, "Max Damage Bonus %")),
            B("giantslayer", "Giant Slayer", typeof(MC_MeleeGiantSlayer), 0,
                F("maxBonusPercent", Fl, "Max Bonus vs Bigger Units %")),
            B("velocity", "Velocity Damage", typeof(MC_MeleeVelocity), 0,
                F("fullSpeed", Fl, "Swing Speed For Full Bonus"),
                F("maxBonusPercent", Fl, "Max Bonus %")),
            B("counter", "Counter Stance", typeof(MC_MeleeCounterStance), 0,
                F("multiplier", Fl, "Next Hit Multiplier"),
                F("window", Fl, "Window After Being Hit (s)")),
            B("shatter", "Shatter (frozen or stunned)", typeof(MC_MeleeShatter), 0,
                F("multiplier", Fl, "Damage Multiplier")),
            B("soulharvest", "Soul Harvest (stacks on kill)", typeof(MC_MeleeSoulHarvest), 0,
                F("damagePerKill", Fl, "Damage Per Kill %"),
                F("maxStacks", In, "Max Stacks")),

            // How the swing is carried out.
            B("timing", "Swing Timing", typeof(MC_MeleeTiming), 1,
                F("attackRate", Fl, "Attack Rate x"),
                F("swingForce", Fl, "Swing Force x"),
                F("recoveryPause", Fl, "Recovery Pause After Swing (s)")),
            B("reach", "Reach", typeof(MC_MeleeReach), 1,
                F("multiplier", Fl, "Hitbox Length x")),
            B("lunge", "Lunge", typeof(MC_MeleeLunge), 1,
                F("force", Fl, "Force"),
                F("minDistance", Fl, "Min Distance"),
                F("maxDistance", Fl, "Max Distance"),
                F("upward", Fl, "Upward Push")),
            B("spin", "Spin Attack", typeof(MC_MeleeSpin), 1,
                F("every", In, "Every Nth Swing"),
                F("radius", Fl, "Radius"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("knockback", Fl, "Knockback"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("parry", "Parry", typeof(MC_MeleeParry), 1,
                F("chance", Fl, "Chance %"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("counter", Bo, "Instant Counter-Swing"),
                F("stagger", Fl, "Push Attacker Back")),
            B("throw", "Throw Weapon (and recall)", typeof(MC_MeleeThrow), 1,
                F("minDistance", Fl, "Throw When Further Than"),
                F("maxDistance", Fl, "Max Distance"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("speed", Fl, "Speed"),
                A("projectile", "Projectile Instead (None = the weapon)", AssetType.PROJECTILE)),
            B("slash", "Slash Projectile (blade beam)", typeof(MC_MeleeSlash), 1,
                F("every", In, "Every Nth Swing"),
                A("projectile", "Projectile (None = crescent)", AssetType.PROJECTILE),
                F("speed", Fl, "Speed"),
                F("range", Fl, "Range"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("width", Fl, "Crescent Width"),
                F("onlyAtFullHealth", Bo, "Only At Full Health"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("double", "Double Strike", typeof(MC_MeleeDoubleStrike), 1,
                F("chance", Fl, "Chance %"),
                F("delay", Fl, "Second Swing After (s)")),
            B("dash", "Dash Through", typeof(MC_MeleeDash), 1,
                F("minDistance", Fl, "Min Distance"),
                F("maxDistance", Fl, "Max Distance"),
                F("force", Fl, "Dash Force"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("leap", "Leap Slam", typeof(MC_MeleeLeap), 1,
                F("minDistance", Fl, "Min Distance"),
                F("maxDistance", Fl, "Max Distance"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("height", Fl, "Jump Height"),
                F("radius", Fl, "Landing Radius"),
                F("damagePercent", Fl, "Damage % Of Weapon")),
            B("uppercut", "Uppercut Launcher", typeof(MC_MeleeUppercut), 1,
                F("every", In, "Every Nth Swing"),
                F("force", Fl, "Launch Force"),
                F("hopWithIt", Bo, "Jump Up With It")),
            B("spikes", "Ground Spikes", typeof(MC_MeleeSpikes), 1,
                F("every", In, "Every Nth Swing"),
                F("count", In, "Spikes"),
                F("spacing", Fl, "Spacing"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("launch", Fl, "Launch"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("retreat", "Retreat Step (hit and run)", typeof(MC_MeleeRetreat), 1,
                F("chance", Fl, "Chance %"),
                F("force", Fl, "Force")),
            B("momentum", "Momentum (faster each hit)", typeof(MC_MeleeMomentum), 1,
                F("speedPerHit", Fl, "Attack Speed Per Hit %"),
                F("maxStacks", In, "Max Stacks"),
                F("decayAfter", Fl, "Resets After No Hits (s)")),
            B("teleport", "Teleport Strike", typeof(MC_MeleeTeleport), 1,
                F("minDistance", Fl, "Min Distance"),
                F("maxDistance", Fl, "Max Distance"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("charge", "Charge (bulldoze)", typeof(MC_MeleeCharge), 1,
                F("minDistance", Fl, "Charge When Further Than"),
                F("speedMultiplier", Fl, "Speed x"),
                F("seconds", Fl, "Duration (s)"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("damagePercent", Fl, "Ram Damage % Of Weapon"),
                F("knock", Fl, "Ram Knockback")),
            B("phantom", "Phantom Blades", typeof(MC_MeleePhantom), 1,
                F("count", In, "Blades Per Swing"),
                F("radius", Fl, "Radius"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("gravity", "Gravity Swing (pull in)", typeof(MC_MeleeGravity), 1,
                F("radius", Fl, "Radius"),
                F("angle", Fl, "Cone (degrees)"),
                F("strength", Fl, "Pull Strength")),
            B("lifesteal", "Lifesteal", typeof(MC_MeleeLifesteal), 2,
                F("percent", Fl, "Heal % Of Damage")),
            B("knockback", "Knockback Direction", typeof(MC_MeleeKnockback), 2,
                F("mode", GarneNo.Fields.UI_FieldType.DROPDOWN, "Direction:Away/Up (launcher)/Down (slam)/Pull Toward/Sideways"),
                F("force", Fl, "Force")),
            B("shockwave", "Shockwave", typeof(MC_MeleeShockwave), 2,
                F("chance", Fl, "Chance %"),
                F("radius", Fl, "Radius"),
                F("damagePercent", Fl, "Damage To Others %"),
                F("force", Fl, "Push"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("chain", "Chain Lightning", typeof(MC_MeleeChain), 2,
                F("chance", Fl, "Chance %"),
                F("jumps", In, "Jumps"),
                F("range", Fl, "Jump Range"),
                F("damagePercent", Fl, "Damage % Of Hit"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("shieldbreak", "Shield Breaker", typeof(MC_MeleeShieldBreak), 2,
                F("multiplier", Fl, "Damage x vs Shields"),
                F("disarmChance", Fl, "Knock Shield Away Chance %")),
            B("soullink", "Soul Link", typeof(MC_MeleeSoulLink), 2,
                F("sharePercent", Fl, "Shared Damage %"),
                F("seconds", Fl, "Duration (s)"),
                F("range", Fl, "Link Range")),
            B("bloodshield", "Blood Shield", typeof(MC_MeleeBloodShield), 2,
                F("percent", Fl, "Shield % Of Damage Dealt"),
                F("maxPercentOfHealth", Fl, "Max Shield % Of Health"),
                F("lasts", Fl, "Lasts (s)")),
            B("resetkill", "Reset Swing On Kill", typeof(MC_MeleeResetOnKill), 2),
            B("flames", "Lingering Flames", typeof(MC_MeleeFlames), 2,
                F("chance", Fl, "Chance %"),
                F("radius", Fl, "Radius"),
                F("seconds", Fl, "Lasts (s)"),
                F("dps", Fl, "Damage Per Second"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("toss", "Toss Over Shoulder", typeof(MC_MeleeToss), 2,
                F("chance", Fl, "Chance %"),
                F("force", Fl, "Force")),
            B("doom", "Doom Mark", typeof(MC_MeleeDoom), 2,
                F("chance", Fl, "Chance %"),
                F("delay", Fl, "Detonates After (s)"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("echo", "Echo Strike", typeof(MC_MeleeEcho), 2,
                F("delay", Fl, "Delay (s)"),
                F("damagePercent", Fl, "Damage % Of Hit"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("siphon", "Siphon Speed", typeof(MC_MeleeSiphon), 2,
                F("percent", Fl, "Speed Stolen %"),
                F("seconds", Fl, "Duration (s)")),
            B("finisher", "Combo Finisher (every N hits in a row)", typeof(MC_MeleeFinisher), 0,
                F("hitsNeeded", In, "Hits In A Row"),
                F("window", Fl, "Most Time Between Hits (s)"),
                F("style", GarneNo.Fields.UI_FieldType.DROPDOWN, "Finisher:Rush Of Hits/Launch/Blast/Slash Wave"),
                F("damageMultiplier", Fl, "Finisher Damage x"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("form", "Powered Form (Bankai, Kaioken)", typeof(MC_MeleeForm), 0,
                F("trigger", GarneNo.Fields.UI_FieldType.DROPDOWN, "Turns On:Health Below/After N Hits/Whichever First"),
                F("healthBelow", Fl, "Health Below %"),
                F("hitsNeeded", In, "After Hits"),
                F("seconds", Fl, "Lasts (s, 0 = rest of battle)"),
                F("damageMultiplier", Fl, "Damage x"),
                F("speedPercent", Fl, "Attack Speed +%"),
                F("weaponScale", Fl, "Weapon Size x"),
                F("colour", V3, "Aura Colour R,G,B (0-1)"),
                F("once", Bo, "Only Once Per Battle")),
            B("stretch", "Stretch Reach (one long swing)", typeof(MC_MeleeStretch), 1,
                F("every", In, "Every Nth Swing"),
                F("multiplier", Fl, "Reach x"),
                F("holdSeconds", Fl, "Stays Stretched (s)")),
            B("chargeup", "Charge Up Between Swings", typeof(MC_MeleeChargeUp), 0,
                F("chargeSeconds", Fl, "Full Charge After (s)"),
                F("maxMultiplier", Fl, "Full Charge Damage x"),
                F("colour", V3, "Glow Colour R,G,B (0-1)")),
            B("element", "Element", typeof(MC_MeleeElement), 2,
                F("element", GarneNo.Fields.UI_FieldType.DROPDOWN, "Element:" + string.Join("/", MC_MeleeElement.Names)),
                F("strength", Fl, "Strength x")),
            B("earthshatter", "Earthshatter", typeof(MC_MeleeEarthshatter), 2,
                F("chance", Fl, "Chance %"),
                F("radius", Fl, "Radius"),
                F("damagePercent", Fl, "Damage % Of Hit"),
                F("launch", Fl, "Launch")),

            // How it looks and sounds when it goes in.
            B("hitvisual", "Unique Hit Effect", typeof(MC_MeleeHitVisual), 3,
                F("style", GarneNo.Fields.UI_FieldType.DROPDOWN, MC_MeleeFx.DropdownLabel("Style")),
                F("colour", V3, "Colour R,G,B (0-1)"),
                F("size", Fl, "Size"),
                F("onGround", Bo, "Also On Ground Hits")),
            B("trailplus", "Swing Trail Upgrades", typeof(MC_MeleeTrailPlus), 3,
                F("endColour", V3, "Trail End Colour R,G,B (0-1)"),
                F("widthMultiplier", Fl, "Width x"),
                F("glow", Bo, "Glow")),
            B("glow", "Weapon Glow", typeof(MC_MeleeGlow), 3,
                F("colour", V3, "Colour R,G,B (0-1)"),
                F("intensity", Fl, "Intensity"),
                F("range", Fl, "Light Range"),
                F("pulseSpeed", Fl, "Pulse Speed")),
            B("impact", "Impact Feel", typeof(MC_MeleeImpact), 3,
                F("hitStop", Fl, "Hit Stop (s)"),
                F("shake", Fl, "Screen Shake"),
                F("fovPunch", Fl, "Camera Punch (degrees)")),
            B("decal", "Ground Impact Marks", typeof(MC_MeleeDecal), 3,
                F("size", Fl, "Size"),
                F("lasts", Fl, "Lasts (s)"),
                F("colour", V3, "Colour R,G,B (0-1)"),
                F("slashMark", Bo, "Slash Line")),
            B("sounds", "Hit Sound Variants", typeof(MC_MeleeSounds), 3,
                F("sound1", So, "Sound 1"),
                F("sound2", So, "Sound 2"),
                F("sound3", So, "Sound 3"),
                F("pitchVariation", Fl, "Pitch Variation"),
                F("volume", Fl, "Volume")),

            // What it does when an attack is blocked or parried.
            B("block", "Shield Block (chance to block)", typeof(MC_MeleeBlock), 4,
                F("chance", Fl, "Chance %"),
                F("reductionPercent", Fl, "Damage Blocked %"),
                F("angle", Fl, "Front Arc (degrees)"),
                F("alsoRanged", Bo, "Also Blocks Shots")),
            B("g_riposte", "Riposte", typeof(MC_GuardRiposte), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("multiplier", Fl, "Counter Hit Damage x"),
                F("window", Fl, "Counter Window (s)")),
            B("g_reflect", "Reflect Damage", typeof(MC_GuardReflect), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("range", Fl, "Max Range"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("g_stagger", "Stagger Attacker", typeof(MC_GuardStagger), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("force", Fl, "Push"),
                F("stunSeconds", Fl, "Stun (s)")),
            B("g_bash", "Shield Bash", typeof(MC_GuardBash), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("radius", Fl, "Radius"),
                F("angle", Fl, "Cone (degrees)"),
                F("force", Fl, "Push"),
                F("damagePercent", Fl, "Damage % Of Weapon")),
            B("g_disarm", "Disarm Attacker", typeof(MC_GuardDisarm), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("chance", Fl, "Chance %")),
            B("g_heal", "Heal On Guard", typeof(MC_GuardHeal), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("amount", Fl, "Heal"),
                F("percentOfMax", Fl, "Plus % Of Max Health")),
            B("g_barrier", "Guard Barrier (absorb)", typeof(MC_GuardBarrier), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("absorb", Fl, "Absorb Per Guard"),
                F("maxAbsorb", Fl, "Max Absorb"),
                F("lasts", Fl, "Lasts (s)")),
            B("g_haste", "Haste On Guard", typeof(MC_GuardHaste), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("moveBonusPercent", Fl, "Move Speed %"),
                F("attackBonusPercent", Fl, "Attack Speed %"),
                F("seconds", Fl, "Duration (s)")),
            B("g_burst", "Guard Burst", typeof(MC_GuardBurst), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("radius", Fl, "Radius"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("force", Fl, "Push"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("g_slash", "Counter Slash Wave", typeof(MC_GuardSlash), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("speed", Fl, "Speed"),
                F("range", Fl, "Range"),
                F("damagePercent", Fl, "Damage % Of Weapon"),
                F("width", Fl, "Width"),
                F("colour", V3, "Colour R,G,B (0-1)")),
            B("g_slowmo", "Slow Motion On Guard", typeof(MC_GuardSlowMo), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("timeScale", Fl, "Time Scale"),
                F("seconds", Fl, "Duration (s)")),
            B("g_sparks", "Guard Effect and Sound", typeof(MC_GuardSparks), 4,
                F("onBlock", Bo, "On Block"),
                F("onParry", Bo, "On Parry"),
                F("cooldown", Fl, "Cooldown (s)"),
                F("style", GarneNo.Fields.UI_FieldType.DROPDOWN, MC_MeleeFx.DropdownLabel("Effect")),
                F("colour", V3, "Colour R,G,B (0-1)"),
                F("size", Fl, "Size"),
                F("sound", So, "Sound"),
                F("hitStop", Fl, "Hit Stop (s)"))
        };

        /// <summary>
        /// The projectile on-hit behaviours that the melee kit offers too.
        /// </summary>
        public static readonly HashSet<string> SharedKeys = new HashSet<string>
        {
            "explode", "knock", "launch", "harpoon", "grapple", "swap", "freeze", "fear",
            "shrink", "charm", "slow", "weaken", "execute", "percent", "raise", "killheal",
            "frenzy", "smite", "mark", "bleed", "disarm", "silence", "prop", "healburst",
            "levitate", "rain", "sound", "armourbreak", "shrapnel", "curse", "burn",
            "poisoncloud", "acid", "implode", "pin", "knockdown", "stun", "blind", "confuse",
            "taunt", "root", "sleep", "sizeswap", "pushline", "tether", "tpshooter", "recall",
            "reviveimpact", "stealbuff", "cdrefund", "spawnturret", "trap", "totem", "summonkill",
            "bounty", "shake", "slowmo", "flash", "hitsounds", "scorchmark",
            "gatetype", "gatehurt", "gatechance"
        };

        /// <summary>
        /// One editable field of a behaviour: the component field it binds to, the widget that
        /// edits it, the row label, and for LISTITEM rows the asset type to pick from.
        /// </summary>
        public class FDef
        {
            /// <summary>
            /// Name of an instance field, public or not, on the behaviour's component. FieldOf
            /// looks it up by this exact name. When nothing matches, the row reads null, writes to
            /// it are dropped, and Collect leaves it out of saved lines.
            /// </summary>
            public string Field;
            /// <summary>
            /// LISTITEM makes AddRows pass Asset to the row; every other widget is added with
            /// AssetType.UNIT.
            /// </summary>
            public GarneNo.Fields.UI_FieldType Ui;
            /// <summary>
            /// Row text; for DROPDOWN fields it also carries the options after the colon, split by
            /// slashes.
            /// </summary>
            public string Label;
            /// <summary>
            /// Only entries built by A set this. FX is also what the data methods fall back to when
            /// a GameObject field has no FDef. PROJECTILE makes reads and loads look the asset up
            /// among the projectiles by name.
            /// </summary>
            public AssetType Asset = AssetType.FX;
        }

        /// <summary>
        /// One behaviour: the key in its parameter names and saved lines, its menu label, the
        /// component type whose presence means it is on, its heading, its fields in menu order, and
        /// an optional note.
        /// </summary>
        public class BDef
        {
            /// <summary>
            /// Written into the on and set lines that Collect saves and matched against preset
            /// keys. A renamed key makes Apply skip old lines and makes ApplyPreset log an unknown
            /// behaviour.
            /// </summary>
            public string Key;
            /// <summary>
            /// Subgroup title in the menu, and what EnabledLabels returns for this behaviour.
            /// </summary>
            public string Label;
            /// <summary>
            /// A component of this type on the host is what counts as enabled; reads and writes go
            /// to whatever host.GetComponent returns for it.
            /// </summary>
            public Type Type;
            /// <summary>
            /// An index into GroupNames, or GunGroup. Any other value at or past GroupNames.Length
            /// shows in no menu, yet such a behaviour still saves, loads and applies from presets.
            /// </summary>
            public int Group;
            /// <summary>
            /// Never null for entries built through B, whose params array is empty when no fields
            /// are given. resetkill is such an entry and gets only its Enabled row.
            /// </summary>
            public FDef[] Fields;
            /// <summary>
            /// Only AddGunGroups shows this, as a NOTE row above the fields. B never sets it.
            /// </summary>
            public string Desc;
        }
    }
}
