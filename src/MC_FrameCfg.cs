/*
 * Holds the framework's feature switches and tuning values as BepInEx config entries and binds
 * them into MC_Cfg.File the first time Init runs. The properties call Init before reading their
 * entry, so callers need no set-up order: the first query does the binding, and later queries read
 * the entry's current Value at that moment. Binding runs once, inside the scope returned by
 * MC_Cfg.Quiet(), and a failure is caught and logged, leaving the entries not yet bound as null.
 * Each property then gives its own answer for a null entry, and the numeric readers clamp the
 * stored value into a usable range.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

// On/off switches and tuning values for the framework features, bound in the mod's config file
// under the Mechanics and Effects sections.
namespace GarneNo
{
    /// <summary>
    /// Static, so feature code anywhere can query a switch without holding an instance; all state
    /// lives in the static fields below.
    /// </summary>
    public static class MC_FrameCfg
    {
        public static ConfigEntry<bool> CombatStates;   // mechanic: combat states and a hidden posture value
        public static ConfigEntry<bool> Timelines;      // mechanic: timed wind-up / active / recovery phases
        public static ConfigEntry<bool> Poses;          // mechanic: guard poses + gentle limb forces
        public static ConfigEntry<bool> Recipes;        // effects: external FX recipes
        public static ConfigEntry<bool> SandeSmart;     // mechanic: Sandevistan as a real system
        public static ConfigEntry<bool> AbilityPoses;   // mechanic: per-ability poses (a punch drawn back and thrown, a guard raised, ...)
        public static ConfigEntry<float> AbilityPoseStrength; // how hard those poses pull the unit's limbs (percent)
        public static ConfigEntry<bool> StandLook;      // solid two-tone Stand look that grows out of the user
        public static ConfigEntry<bool> StandPowers;    // Stands get per-character powers on their finishers
        public static ConfigEntry<bool> StandFree;      // Stands stay out as combatants instead of despawning
        public static ConfigEntry<bool> TimeStopLook;   // held beat + quiet world during time stop
        public static ConfigEntry<bool> SandeTint;      // effects: Sandevistan screen feedback, switchable one by one
        /// <summary>
        /// These Sandevistan effect switches have no dedicated property below; callers can read
        /// them through On, which counts an unbound entry as on.
        /// </summary>
        public static ConfigEntry<bool> SandeDesat;
        public static ConfigEntry<bool> SandeEdges;
        public static ConfigEntry<bool> SandeGhosts;
        public static ConfigEntry<bool> SandeGhostAnyMove;
        /// <summary>
        /// A percent of the normal afterimage rate, read through GhostInterval, which turns it into
        /// seconds between afterimages.
        /// </summary>
        public static ConfigEntry<float> SandeGhostDensity;
        public static ConfigEntry<bool> SandeBodyFx;
        public static ConfigEntry<bool> SandeWarnings;
        public static ConfigEntry<bool> UltLaunch;      // ult launches across the map + bounce/props
        public static ConfigEntry<bool> ImpactDust;
        public static ConfigEntry<bool> ImpactMarks;
        public static ConfigEntry<bool> ImpactHitUnits;
        public static ConfigEntry<bool> ImpactProps;
        public static ConfigEntry<bool> BodyClothes;    // body damage looks
        public static ConfigEntry<bool> BodyBruises;
        public static ConfigEntry<bool> BodyLimbs;
        /// <summary>
        /// Stored as a raw int from the config file; PassiveLookMode clamps it to 0..2 before use,
        /// so it can index PassiveLookNames.
        /// </summary>
        public static ConfigEntry<int>  PassiveLook;
        public static ConfigEntry<bool> Tiers;          // power tiers
        /// <summary>
        /// Its description ties it to Tiers, but it is bound and read on its own here, so this
        /// class reports it as on even while Tiers is off.
        /// </summary>
        public static ConfigEntry<bool> TierAnimeGap;
        public static ConfigEntry<bool> GuardRework;       // gameplay behaviour (blocks and parries rework)
        /// <summary>
        /// ParryStagger, ParryDeflect, Blocking and EnergyGuards are described as parts of the
        /// GuardRework; their properties below treat an unbound entry as on, unlike GuardReworkOn.
        /// </summary>
        public static ConfigEntry<bool> ParryStagger;
        public static ConfigEntry<bool> ParryDeflect;
        public static ConfigEntry<bool> Blocking;
        public static ConfigEntry<bool> EnergyGuards;
        public static ConfigEntry<bool> ParryLook;         // looks only
        public static ConfigEntry<bool> GuardAnims;
        public static ConfigEntry<bool> QuirkStealing;   // All For One actually taking the quirk
        public static ConfigEntry<bool> AfoMass;         // Steal grabs several but keeps one
        /// <summary>
        /// A float count of Mass Steal targets; nothing in this class clamps it, and the 2 to 8
        /// range appears only in its description, so readers get whatever number the file holds.
        /// </summary>
        public static ConfigEntry<float> AfoTargets;
        /// <summary>
        /// A mode number whose description lists 0, 1 and 2; no property here exposes or clamps it.
        /// </summary>
        public static ConfigEntry<int> AfoPick;
        public static ConfigEntry<bool> AfoVanilla;      // Steal can also take the game's own abilities (assassin poof...)
        public static ConfigEntry<bool> SeriesStyles;       // per-series signature looks on its moves
        public static ConfigEntry<bool> StrongerUltimates;  // Ultimate flag: harder hits and more reach (off by default)
        public static ConfigEntry<bool> DecaySpreads;       // Shigaraki decay touch transmission (off by default)
        public static ConfigEntry<bool> MightSmashes;       // All Might: each Smash gets its own shape
        public static ConfigEntry<bool> Windups;            // melee swings wait for a short pull-back pose first
        public static ConfigEntry<bool> AutoGrabs;          // melee hits sometimes grab the enemy (off by default)
        /// <summary>
        /// Raw percent; AutoGrabChance clamps it to 0..100 and falls back to 8 when the entry was
        /// never bound.
        /// </summary>
        public static ConfigEntry<float> AutoGrabChanceCfg; // chance per melee hit, percent
        public static ConfigEntry<bool> AirCombos;          // melee units dash up and juggle an enemy in the air (off by default)

        /// <summary>
        /// Once set, never cleared, so Init does its binding work at most once per process.
        /// </summary>
        private static bool done;
        public static void Init()
        {
            if (done) return;
            // Setting the flag before the try means a Bind that throws is not retried, so every
            // later property read does not re-run the failing bind and log the warning again.
            done = true;
            try
            {
                // If MC_Cfg.File is null, the first Bind call throws a NullReferenceException,
                // which the catch turns into a logged warning with every entry left null.
                var h = MC_Cfg.File;
                // The object returned by MC_Cfg.Quiet() is disposed when this using block ends,
                // including when a Bind throws and control jumps to the catch.
                using (MC_Cfg.Quiet())
                {
                    // Each Bind takes section, key, default and description, and BepInEx matches
                    // saved values by section and key, not by field name; here the field
                    // CombatStates is stored as CombatStatesParryFx. Changing a key string leaves
                    // an existing saved value unmatched, and the entry starts again from its
                    // default.
                    CombatStates = h.Bind("Mechanics", "CombatStatesParryFx", false,
                        "Units keep combat states (blocking, parrying, staggered, airborne, grabbed, " +
                        "guard broken) and a hidden posture value, filled in by the existing blocks, " +
                        "parries, stuns and launches. Parries and blocks also play the ParrySparks / " +
                        "BlockChip effect recipes and a posture break plays GuardBreak. No meter is " +
                        "shown. Off by default.");
                    Timelines = h.Bind("Mechanics", "AbilityTimelines", false,
                        "Moves that define a timeline run as wind-up, active and recovery phases with " +
                        "timed events (effects, sounds, hit windows, states, poses); a stagger or " +
                        "death cancels them and they pause in stopped time. No move uses one yet. Off " +
                        "by default: moves run as before.");
                    Poses = h.Bind("Mechanics", "GuardPoses", false,
                        "The pose system: units raise a guard that fits their weapon (sword, shield or " +
                        "fists) while they block or parry, and moves that define a pose play it (each " +
                        "ability slot can switch its own animation off). Gentle capped forces on the " +
                        "unit's own arms and head that let go if it is knocked down. Off by default.");
                    SandeSmart = h.Bind("Mechanics", "SandevistanRework", true,
                        "Sandevistan rework: NPCs use it only in short bursts, to dodge a shot or an " +
                        "incoming hit with a quick side dash or to close in and land one big hit, with a " +
                        "real cooldown; a possessed unit switches it on and off at once with its key " +
                        "(the slot's possession key, E by default) and moves and attacks at full speed while it runs. " +
                        "Overload builds while it runs and fades when it is off: full overload shuts it " +
                        "off with a stun and a hit to health, and only a high overload feeds cyberpsychosis " +
                        "(other cyberware strains the mind a quarter as much per use). An NPC's Sandevistan stays local " +
                        "(no screen tint). On by default; off = the old Sandevistan.");
                    AbilityPoses = h.Bind("Mechanics", "AbilityPoses", true,
                        "Ability poses: most moves play a body pose while they wind up and fire (a punch " +
                        "drawn back and thrown, both hands pushed out for a beam, a hand sign for a " +
                        "summon or domain, a flex for a power-up...). Gentle capped forces on the unit's " +
                        "own arms, head and body that let go at once if it is knocked down, tipped over, " +
                        "frozen or dies; at most 24 units posed at once. " + "Each ability slot can switch its own off (Looks and sound > Animation). On by default.");
                    // The 100f literal makes BepInEx create a float entry that matches the
                    // ConfigEntry<float> field; an int literal would return ConfigEntry<int> and
                    // not compile against it. No clamp is applied, so the strength is whatever
                    // percent the file holds.
                    AbilityPoseStrength = h.Bind("Mechanics", "AbilityPoseStrength", 100f,
                        "How hard ability poses pull the unit's arms, head and body, in percent (100 = " +
                        "default; the safety checks that let go when a unit is knocked down, frozen or " +
                        "flung stay on at any strength).");
                    StandLook = h.Bind("Mechanics", "StandLook", true,
                        "New Stand look: Stands are solid two-tone figures with a glowing rim instead of " +
                        "a see-through glowing copy, punch with real forearms, fill a rush with arm " +
                        "afterimages, and grow out of their user when summoned. On by default; off = the " +
                        "old look.");
                    StandPowers = h.Bind("Mechanics", "StandPowers", false,
                        "Stand signature powers: each Stand's finisher (Summon Stand and Rapid Barrage) " +
                        "does its own thing. Star Platinum hits harder and stuns, The World freezes the " +
                        "target, Crazy Diamond heals, Gold Experience overloads with life, King Crimson " +
                        "skips behind the target, Killer Queen plants a bomb, Magician's Red burns, " +
                        "Hierophant Green splashes nearby foes, " +
                        "Silver Chariot jabs faster, Sticky Fingers zips the target open, Requiem " +
                        "returns it to zero. Off by default.");
                    // Its per-name counterpart is the StandUsers set at the end of the class;
                    // StandFreeFor combines the two.
                    StandFree = h.Bind("Mechanics", "StandsFightAlone", false,
                        "Stands fight on their own: Summon Stand stays out for the whole battle instead " +
                        "of its duration. The Stand guards its user (a foe right next to the user comes " +
                        "first) and otherwise fights the nearest foe within 7 m of the user (or the " +
                        "slot's radius if larger). Casting it again calls it back. Off by default.");
                    TimeStopLook = h.Bind("Mechanics", "TimeStopRework", true,
                        "Time stop rework: a held beat as the call lands, the battle goes quiet while " +
                        "time is stopped (sound fades down, then back), a clock tick each second, and a " +
                        "ripple of colour from the user when time resumes. Looks and sound only. On by " +
                        "default; off = the old time stop.");
                    // The section string only decides where the key is listed in the file; it is
                    // chosen per entry and does not follow field order or the comments above
                    // (Windups, for example, is bound under Effects).
                    SandeTint = h.Bind("Effects", "SandevistanScreenTint", true,
                        "Sandevistan: the screen is tinted green-teal with a dark vignette while the " +
                        "player's Sandevistan runs. On by default.");
                    SandeDesat = h.Bind("Effects", "SandevistanDesaturate", true,
                        "Sandevistan: the slowed world is drained of colour (and a little more contrast) " +
                        "while the player's Sandevistan runs. On by default.");
                    SandeEdges = h.Bind("Effects", "SandevistanEdges", true,
                        "Sandevistan: the broken-signal rainbow screen edges, the colour split and the " +
                        "screen flashes when it switches on and off. On by default.");
                    SandeGhosts = h.Bind("Effects", "SandevistanAfterimages", true,
                        "Sandevistan: solid coloured afterimages of the user. On by default (at most 60 " +
                        "alive for all users together).");
                    SandeGhostAnyMove = h.Bind("Effects", "SandevistanAfterimagesAnyMove", true,
                        "Sandevistan: an afterimage drops whenever any part of the user moves, even a " +
                        "little (an arm swing, a step), instead of only on a timer (NPCs) or after 0.7 m " +
                        "of travel (the player). A unit standing still leaves none. On by default.");
                    SandeGhostDensity = h.Bind("Effects", "SandevistanAfterimageDensity", 100f,
                        "Sandevistan: how often afterimages drop, in percent of the normal rate (one every " +
                        "0.055 s at 100%). The 60-afterimage cap and the effect quality still apply.");
                    SandeBodyFx = h.Bind("Effects", "SandevistanBodyEffects", true,
                        "Sandevistan: the effects on the user's body when it switches on and off (glowing " +
                        "eyes, spine lights, glass shards, the ring when time snaps back). On by default.");
                    SandeWarnings = h.Bind("Effects", "SandevistanWarnings", true,
                        "Sandevistan: the OVERLOAD / OVERLOADED / SANDEVISTAN OVERLOAD warnings above the " +
                        "unit and the red screen flash on a crash. The overload itself still happens. On by default.");
                    UltLaunch = h.Bind("Mechanics", "ImpactUltimateLaunch", false,
                        "Ultimates send the units they hit anime-far (across the map) with a dust trail; other heavy hits knock a little further. Off by default.");
                    ImpactDust = h.Bind("Effects", "ImpactBounceDust", true,
                        "A unit knocked flying bounces off the ground and walls with a burst of dust and a few rock chips. On by default.");
                    ImpactMarks = h.Bind("Effects", "ImpactMarks", true,
                        "A unit slammed hard into the ground or a wall leaves an imprint (scorch and " +
                        "cracks) that fades after about 10 s. On by default.");
                    ImpactHitUnits = h.Bind("Mechanics", "ImpactHitsUnits", false,
                        "A unit knocked flying knocks down and hurts the units it flies into. Off by default.");
                    ImpactProps = h.Bind("Mechanics", "ImpactBreaksProps", false,
                        "A unit knocked flying knocks loose the props it hits (trees, objects, walls up to " +
                        "14 m); everything goes back when the battle ends. Off by default.");
                    BodyClothes = h.Bind("Effects", "BodyTornClothesV2", false,
                        "Clothes are scuffed darker by hits and a heavy hit tears a piece off. Off by default (renamed key so existing configs start off).");
                    BodyBruises = h.Bind("Effects", "BodyBruises", true,
                        "Hits leave bruises (strong ones cracks) on the body where they land, fading after " +
                        "about 10 s. No blood. On by default.");
                    BodyLimbs = h.Bind("Mechanics", "BodyCleanLimbLoss", false,
                        "A killing blow from a blade or a slashing move cuts off the arm or leg nearest it, " +
                        "cleanly (no blood). Off by default.");
                    // The int literal 0 makes this an int entry; the 0, 1 and 2 meanings in its
                    // description line up with the order of PassiveLookNames.
                    PassiveLook = h.Bind("Effects", "PassiveTriggerLook", 0,
                        "What shows when a passive (batch 3 passives: Awakening, Counter, Backstab, " +
                        "Ward...) triggers: 0 a subtle glint, 1 a glint and its name over the unit, " +
                        "2 nothing.");
                    Tiers = h.Bind("Mechanics", "PowerTiers", false,
                        "Power tiers (Street, City, Country, Planet, Top): a unit's tier scales how hard it " +
                        "hits, how much it can take and its cost; City = 1x, each tier 3x stronger overall " +
                        "(or 10x with the anime-accurate gap). Units without a tier are unchanged. Off by default.");
                    TierAnimeGap = h.Bind("Mechanics", "PowerTiersAnimeGap", false,
                        "Power tiers: 10x per tier instead of 3x (a Planet tier unit wipes out armies of City tier). Off by default.");
                    // Defaults off, while the four switches after it, whose descriptions name the
                    // rework, default on; this class reads each of them on its own and does not
                    // combine them with this one.
                    GuardRework = h.Bind("Mechanics", "BlocksParriesRework", false,
                        "Blocks and parries rework: parry skill per unit (Auto = from the power tier), Teacher-style parries that stop the swing, front-only blocks with chip damage and guard breaks. Off by default.");
                    ParryStagger = h.Bind("Mechanics", "ParryStaggers", true,
                        "Blocks and parries rework: a parried attacker recoils and cannot attack for a moment.");
                    ParryDeflect = h.Bind("Mechanics", "ParryDeflectsShots", true,
                        "Blocks and parries rework: shots from the front can be batted away; units with skill 70+ split beams.");
                    Blocking = h.Bind("Mechanics", "BlockChipAndGuardBreak", true,
                        "Blocks and parries rework: front melee hits that are not parried can be blocked (chip damage by weapon style) until the guard breaks.");
                    EnergyGuards = h.Bind("Mechanics", "EnergyGuards", true,
                        "Blocks and parries rework: a unit holding up a barrier (Guard abilities) blocks most front shots and beams.");
                    ParryLook = h.Bind("Effects", "ParryFullLook", true,
                        "Blocks and parries rework: perfect parries get the full look (spark burst, clang flash, clash lines, hit stop). Off = sparks only.");
                    GuardAnims = h.Bind("Effects", "BlockParryAnimations", true,
                        "Blocks and parries rework: guard stances by weapon, the parry swing, the attacker recoil and the guard-break stumble.");
                    Windups = h.Bind("Effects", "MeleeWindups", true,
                        "Melee swings wait for a short pull-back pose before they land (Light / Medium / Heavy by weapon, or the unit's "
                        + "Unit Powers > Moves > Wind-up). On by default.");
                    AutoGrabs = h.Bind("Mechanics", "AutoGrabs", false,
                        "Every melee unit sometimes grabs the enemy it hits and throws it into the biggest " +
                        "group (chance below). Units with their own Moves > Grab use theirs either way. Off by default.");
                    // The default of 8 matches the fallback that AutoGrabChance returns when this
                    // entry is missing.
                    AutoGrabChanceCfg = h.Bind("Mechanics", "AutoGrabChance", 8f,
                        "Auto grabs: chance per melee hit, percent.");
                    MightSmashes = h.Bind("Effects", "AllMightSmashes", true,
                        "All Might's Smashes each get their own shape (spiral, tube, X, tornado, bullet, axe kick, pillar). Off = the older looks.");
                    DecaySpreads = h.Bind("Mechanics", "DecaySpreads", false,
                        "Shigaraki's decay passes from a decaying unit to allies touching it. Off by default.");
                    StrongerUltimates = h.Bind("Mechanics", "StrongerUltimates", false,
                        "Abilities marked Ultimate hit 50% harder and reach 20% further. Off by default.");
                    SeriesStyles = h.Bind("Effects", "SeriesStyles", true,
                        "Each series' moves get their own signature accent when cast (in the character's " +
                        "own colours), and World-Cutting Slash gets its redone look. Off = the older looks.");
                    QuirkStealing = h.Bind("Mechanics", "QuirkStealing", false,
                        "All For One's Steal really takes the quirk: the victim loses that ability or " +
                        "trait for the battle and he can use it, give it away or stack it. Off = the " +
                        "steal look and damage only.");
                    AfoMass = h.Bind("Mechanics", "AfoMassSteal", false,
                        "All For One's Steal grabs several enemies at once but keeps only ONE stolen " +
                        "ability at a time: the one that fits his kit best (needs Quirk stealing).");
                    // The 4f literal makes this a float entry even though it counts targets, which
                    // matches the ConfigEntry<float> field.
                    AfoTargets = h.Bind("Mechanics", "AfoMassTargets", 4f,
                        "How many enemies a Mass Steal grabs at once (2 to 8).");
                    AfoPick = h.Bind("Mechanics", "AfoPick", 0,
                        "Which ability a Mass Steal keeps: 0 = best fit for his kit, 1 = strongest, 2 = random.");
                    AfoVanilla = h.Bind("Mechanics", "AfoVanillaAbilities", true,
                        "Steal can also take the game's own abilities (assassin poof, crow wings...) from game units, " +
                        "not only UC++ abilities.");
                    AirCombos = h.Bind("Mechanics", "AirCombos", false,
                        "Every melee unit dashes up to an enemy in the air, hits it a few times and spikes it " +
                        "down. Units with their own Moves > Air moves use theirs either way. Off by default.");
                    // Bound last although its field is declared near the top; if any earlier Bind
                    // throws, Recipes stays null and RecipesOn reads false.
                    Recipes = h.Bind("Mechanics", "EffectRecipes", false,
                        "Lets moves and timelines play effect recipes (sparks, flashes, clash lines, rings) and " +
                        "re-reads CustomFX/fx_recipes.json when it changes. Off by default. The combat-state demo " +
                        "plays its own recipes either way.");
                }
            }
            catch (Exception e) { Debug.LogWarning("UC++ : framework settings could not be loaded: " + e.Message); }
        }

        /// <summary>
        /// These five read a missing entry as off. Each property repeats the null check because
        /// Init may have stopped part way, leaving the later entries null, and a plain Value read
        /// would then throw.
        /// </summary>
        public static bool CombatOn    { get { Init(); return CombatStates != null && CombatStates.Value; } }
        public static bool TimelinesOn { get { Init(); return Timelines != null && Timelines.Value; } }
        public static bool PosesOn     { get { Init(); return Poses != null && Poses.Value; } }
        public static bool AbilityPosesOn { get { Init(); return AbilityPoses != null && AbilityPoses.Value; } }
        public static bool SandeOn     { get { Init(); return SandeSmart != null && SandeSmart.Value; } }

        // A switch that could not be bound counts as on.
        public static bool On(ConfigEntry<bool> e) { Init(); return e == null || e.Value; }

        // Sandevistan afterimages: one every 0.055 s at 100, more often at higher density,
        // kept between 0.015 s and 0.6 s.
        public static float GhostInterval
        {
            get
            {
                Init();
                // An unbound density counts as 100, which gives the standard 0.055 s.
                float d = SandeGhostDensity != null ? SandeGhostDensity.Value : 100f;
                // Density is first held to 10..400, then 5.5 / d gives seconds. For example, 100
                // gives 0.055 s and 200 gives 0.0275 s; 1000 is held to 400 and gives 0.01375 s,
                // which the outer clamp raises to 0.015 s; 0 is held to 10 and gives 0.55 s.
                return Mathf.Clamp(5.5f / Mathf.Clamp(d, 10f, 400f), 0.015f, 0.6f);
            }
        }

        public static bool StandLookOn   { get { Init(); return StandLook  != null && StandLook.Value; } }
        public static bool StandPowersOn { get { Init(); return StandPowers != null && StandPowers.Value; } }
        /// <summary>
        /// A unit's Stand stays free if the global switch is on or the unit's name is in
        /// StandUsers. For example, StandFreeFor("DIO") is true even with the switch off. A null
        /// name falls back to the switch alone, and only the StandFreeOn side calls Init.
        /// </summary>
        public static bool StandFreeFor(string unitName) { return StandFreeOn || (unitName != null && StandUsers.Contains(unitName)); }
        public static bool StandFreeOn   { get { Init(); return StandFree  != null && StandFree.Value; } }
        public static bool TimeStopLookOn { get { Init(); return TimeStopLook != null && TimeStopLook.Value; } }
        public static bool UltLaunchOn   { get { Init(); return UltLaunch  != null && UltLaunch.Value; } }
        public static bool ImpactDustOn  { get { Init(); return ImpactDust != null && ImpactDust.Value; } }
        public static bool ImpactMarksOn { get { Init(); return ImpactMarks != null && ImpactMarks.Value; } }
        public static bool ImpactHitUnitsOn { get { Init(); return ImpactHitUnits != null && ImpactHitUnits.Value; } }
        public static bool ImpactPropsOn { get { Init(); return ImpactProps != null && ImpactProps.Value; } }
        public static bool BodyClothesOn { get { Init(); return BodyClothes != null && BodyClothes.Value; } }
        public static bool BodyBruisesOn { get { Init(); return BodyBruises != null && BodyBruises.Value; } }
        public static bool BodyLimbsOn   { get { Init(); return BodyLimbs != null && BodyLimbs.Value; } }
        /// <summary>
        /// Clamping maps any file value to a valid mode: 5 becomes 2 (nothing) and -1 becomes 0
        /// (subtle glint); a missing entry gives 0.
        /// </summary>
        public static int PassiveLookMode { get { Init(); return PassiveLook == null ? 0 : Mathf.Clamp(PassiveLook.Value, 0, 2); } }
        public static bool TiersOn       { get { Init(); return Tiers != null && Tiers.Value; } }
        public static bool TierAnimeGapOn{ get { Init(); return TierAnimeGap != null && TierAnimeGap.Value; } }
        public static bool GuardReworkOn  { get { Init(); return GuardRework != null && GuardRework.Value; } }
        /// <summary>
        /// From here on, the guard sub-switches read a missing entry as on, so they stay enabled if
        /// binding failed before reaching them. GuardReworkOn, just above, reads a missing entry as
        /// off. WindupsOn, MightSmashesOn and SeriesStylesOn below follow the same on-when-missing
        /// rule.
        /// </summary>
        public static bool ParryStaggerOn { get { Init(); return ParryStagger == null || ParryStagger.Value; } }
        public static bool ParryDeflectOn { get { Init(); return ParryDeflect == null || ParryDeflect.Value; } }
        public static bool BlockingOn     { get { Init(); return Blocking == null || Blocking.Value; } }
        public static bool EnergyGuardsOn { get { Init(); return EnergyGuards == null || EnergyGuards.Value; } }
        public static bool ParryLookFull  { get { Init(); return ParryLook == null || ParryLook.Value; } }
        public static bool GuardAnimsOn   { get { Init(); return GuardAnims == null || GuardAnims.Value; } }
        public static bool WindupsOn      { get { Init(); return Windups == null || Windups.Value; } }
        public static bool AutoGrabsOn    { get { Init(); return AutoGrabs != null && AutoGrabs.Value; } }
        /// <summary>
        /// For example, a file value of 150 reads as 100 and -5 reads as 0; a missing entry gives
        /// 8, the bound default.
        /// </summary>
        public static float AutoGrabChance { get { Init(); return AutoGrabChanceCfg == null ? 8f : Mathf.Clamp(AutoGrabChanceCfg.Value, 0f, 100f); } }
        public static bool MightSmashesOn { get { Init(); return MightSmashes == null || MightSmashes.Value; } }
        public static bool DecaySpreadsOn { get { Init(); return DecaySpreads != null && DecaySpreads.Value; } }
        public static bool StrongerUltimatesOn { get { Init(); return StrongerUltimates != null && StrongerUltimates.Value; } }
        public static bool SeriesStylesOn { get { Init(); return SeriesStyles == null || SeriesStyles.Value; } }
        public static bool AfoMassOn      { get { return AfoMass != null && AfoMass.Value; } }
        public static bool QuirkStealingOn{ get { Init(); return QuirkStealing != null && QuirkStealing.Value; } }
        public static bool AirCombosOn    { get { Init(); return AirCombos != null && AirCombos.Value; } }
        public static bool RecipesOn      { get { Init(); return Recipes != null && Recipes.Value; } }

        /// <summary>
        /// Indexed by PassiveLookMode, so the three labels need to stay in the 0, 1, 2 order given
        /// in the PassiveLook description.
        /// </summary>
        public static readonly string[] PassiveLookNames = { "Subtle glint", "Glint + name", "Nothing" };
        /// <summary>
        /// Checked by StandFreeFor with the HashSet's default string comparer, which is ordinal and
        /// case-sensitive, so "Jotaro Kujo" matches but "jotaro kujo" does not. The set is filled
        /// by the static initializer, so it needs no Init call.
        /// </summary>
        static readonly System.Collections.Generic.HashSet<string> StandUsers = new System.Collections.Generic.HashSet<string>
        {
            "DIO", "Jotaro Kujo", "Giorno Giovanna", "Josuke Higashikata", "Diavolo", "Yoshikage Kira",
            "Muhammad Avdol", "Noriaki Kakyoin", "Jean Pierre Polnareff", "Bruno Bucciarati", "Enrico Pucci"
        };
    }
}
