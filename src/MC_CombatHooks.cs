/*
 * Binds the mod's battle, effects, editor and key settings to a config file, then uses Harmony to
 * hook the game's HealthHandler.TakeDamage and Die so every hit and death passes through this
 * class. Install has to run once before any of this works; each group of work sits in its own try,
 * so one failing part leaves the others running. PreDamage runs damage through a fixed chain of
 * extension hooks and modifiers and saves the victim's health before the hit in __state.
 * PostDamage uses that saved health to work out what actually landed, and passes it to the log,
 * HUD and effects. The shared static state (marks, links, amplified, CurrentAbility) is written by
 * passives and casts and read inside the damage chain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;
using HarmonyLib;
using BepInEx.Configuration;

namespace GarneNo
{
    /// <summary>Battle presentation: damage numbers, petrify flash, boss death bangs, low-health pulse, battle log.</summary>
    public static class MC_CombatHooks
    {
        /// <summary>
        /// Every ConfigEntry field stays null until Install binds it; the getters below and On fall
        /// back to defaults, so reading settings before binding, or after a failed bind, does not
        /// throw.
        /// </summary>
        public static ConfigEntry<bool> DamageNumbers, KillCam, ScreenFx, ProjectileClash, LogAtEnd, TeamHud, HideTinyNumbers;
        public static ConfigEntry<float> NumberSize;
        public static ConfigEntry<bool> UnitBars, Shouts;
        /// <summary>Overhead UC++ overlays: 0 = on, 1 = off for everything UC++ draws, 2 = off and the game's own
        /// overhead health bars too.</summary>
        public static ConfigEntry<int> OverheadMode;
        public static ConfigEntry<bool> DetailedLog, NaturalAbilities;
        /// <summary>Infinity (Six Eyes, Infinity passive) blocks ranged ability damage from outside its field: ability
        /// projectiles and beams, and any ability damage from an enemy standing outside. Melee and melee abilities
        /// still get through. Off: Infinity keeps its old behaviour (physical projectiles and thrown objects only).</summary>
        public static ConfigEntry<bool> InfinityBlocksAbilities, FloatText, Banners, SlowMotion, HitStop, CameraShake, UnitLooks, AbilitySounds;
        /// <summary>Local copies of the per-unit feel choices (saved with the unit), so each unit's own choice shows in the settings list.</summary>
        public static ConfigEntry<bool> AutoPosesCfg, StatusLooksCfg, UniqueWindupsCfg;
        public static ConfigEntry<float> AbilitySoundVolume;
        public static ConfigEntry<float> ParticleAmount;
        public static ConfigEntry<bool> BeamClashes, GroundCracks, NaoyaPlan, DomainClashes;
        public static ConfigEntry<float> DomainClashLengthCfg, DomainStalemateCfg;
        public static ConfigEntry<bool> DomainExpansionFx, DomainScenery, DomainSlowMo, DomainBarrierRules, NaoyaRuleBreak;
        public static ConfigEntry<bool> NaoyaTouch, NaoyaBreakouts, Naoya24fps, NaoyaAim, NaoyaFrameHit;
        public static ConfigEntry<bool> NaoyaGhostColours, NaoyaQueue, ClanBrinkHold, ClanRun, NaoyaCounter;
        public static ConfigEntry<bool> NaoyaAutoCancel;
        public static ConfigEntry<bool> ClashSlowMo;
        public static ConfigEntry<float> ClashLengthCfg;
        public static ConfigEntry<float> StalemateCfg;
        public static ConfigEntry<float> EffectsQualityCfg;
        public static ConfigEntry<bool> AutoQualityCfg, ForcedPunches;
        public static ConfigEntry<float> BloomCfg, LookQualityCfg;
        public static ConfigEntry<KeyCode> TeamHudKey, LogKey, NumbersKey;
        public static ConfigEntry<bool> KeepPremadeEdits;
        public static ConfigEntry<bool> ShowPremadesLocal;
        // Input/IME trace + editor controller support
        public static ConfigEntry<bool> InputTrace, ControllerSupport;
        public static ConfigEntry<string> LanguageCfg;
        public static ConfigEntry<bool> ImpactFx, GameSwings, MobRageLocks, LuffyClassicArms, ReworkedMoves, SeriesMeters, ElementStyles, Decals;
        public static ConfigEntry<float> DecalLimit;
        public static ConfigEntry<bool> ScreenWaves, SoftParticles, Photosensitive;
        public static ConfigEntry<float> EffectsPerUnit;
        public static ConfigEntry<bool> FxLod, StyledCallouts, UltKillCam;
        public static ConfigEntry<float> HitStopScale;
        public static ConfigEntry<bool> AdvancedEditor;

        /// <summary>
        /// While this holds a name, Kind reports every hit as kind 2 (ability), and the name is
        /// passed on to the shooting range counter, polish reactions, body effects and the battle
        /// log.
        /// </summary>
        public static string CurrentAbility;
        /// <summary>
        /// When true, PreDamage stops right after the attack modifiers, so defences, links,
        /// amplify, adaptation and body armour are all skipped for that hit.
        /// </summary>
        public static bool IgnoreDefences;

        /// <summary>
        /// True when the mode is unbound or at 0 or below; values 1 and 2 both hide UC++ overlays,
        /// and only 2 or more also hides the game's bars.
        /// </summary>
        public static bool OverheadShown => OverheadMode == null || OverheadMode.Value <= 0;
        public static bool GameBarsHidden => OverheadMode != null && OverheadMode.Value >= 2;
        /// <summary>
        /// Hiding only applies while a battle is running, so overlays still show outside battle
        /// when the mode is 1 or 2.
        /// </summary>
        public static bool OverheadHidden => !OverheadShown && MC_Battle.InBattleNow();
        // Getters fall back to the defaults while the config is not loaded
        public static bool AutoPoses => AutoPosesCfg == null || AutoPosesCfg.Value;
        public static bool StatusLooks => StatusLooksCfg == null || StatusLooksCfg.Value;
        public static bool UniqueWindups => UniqueWindupsCfg == null || UniqueWindupsCfg.Value;
        // Domain clash timing (fight time) and stalemate chance (collapse)
        public static float DomainClashLength => DomainClashLengthCfg == null ? 1f : Mathf.Clamp(DomainClashLengthCfg.Value, 30f, 300f) / 100f;
        /// <summary>
        /// Unlike the lengths, the stalemate chance stays in percent (0–100), with 10 as the
        /// unbound default.
        /// </summary>
        public static float DomainStalemate => DomainStalemateCfg == null ? 10f : Mathf.Clamp(DomainStalemateCfg.Value, 0f, 100f);
        public static float ClashLength => ClashLengthCfg == null ? 1f : Mathf.Clamp(ClashLengthCfg.Value, 30f, 300f) / 100f;
        public static float StalemateChance => StalemateCfg == null ? 10f : Mathf.Clamp(StalemateCfg.Value, 0f, 100f);
        // Effects multipliers
        public static float Quality => EffectsQualityCfg == null ? MC_AutoQuality.Scale : Mathf.Clamp(EffectsQualityCfg.Value, 25f, 100f) / 100f * MC_AutoQuality.Scale;
        /// <summary>
        /// Particle amount (clamped 10–200%) is multiplied again by Quality: 200% with Quality 0.4
        /// gives 2 × 0.4 = 0.8.
        /// </summary>
        public static float Particles => ((ParticleAmount == null ? 1f : Mathf.Clamp(ParticleAmount.Value, 10f, 200f) / 100f) * Quality);

        /// <summary>Reads a bool entry; if the config file ever fails to load (or the entry is missing), falls back to the default instead of null-reffing.</summary>
        public static bool On(ConfigEntry<bool> e, bool fallback = true) => e == null ? fallback : e.Value;

        /// <summary>
        /// Pair Key is the expiry time and Value is the cut fraction; PreDamage drops an entry only
        /// when an ability hit finds it expired.
        /// </summary>
        internal static readonly Dictionary<Unit, KeyValuePair<float, float>> amplified = MC_BattleReset.Track(new Dictionary<Unit, KeyValuePair<float, float>>());
        /// <summary>
        /// by is the marking unit, mult is the factor applied to that unit's hits, and until is the
        /// Time.time at which the mark ends.
        /// </summary>
        internal class MarkInfo { public Unit by; public float mult, until; }
        /// <summary>
        /// One mark per target: a newer Mark replaces the old one, even when a different unit sets
        /// it.
        /// </summary>
        internal static readonly Dictionary<Unit, MarkInfo> marks = MC_BattleReset.Track(new Dictionary<Unit, MarkInfo>());
        /// <summary>
        /// The pair is symmetric: damage taken by either a or b spreads to the other.
        /// </summary>
        internal class LinkInfo { public Unit a, b; public float share, until; }
        /// <summary>
        /// Expired or broken links are pruned only when Link adds a new one; ShareOut just skips
        /// them.
        /// </summary>
        internal static readonly List<LinkInfo> links = new List<LinkInfo>();

        internal static bool installed = false;

        public static void Install()
        {
            // The flag is set before any work, so a second call does nothing, even if the first
            // call failed partway.
            if (installed) return; installed = true;
            // Compat fixes first
            try { MC_ModCompat.Install(); }
            catch (Exception ex) { Debug.LogWarning("UC++ : mod compatibility fixes unavailable: " + ex.Message); }
            // Late plugins' battle hooks
            try { MC_Hooks.Installed?.Invoke(); } catch (Exception) { }
            // Survival guards on load
            try { MC_LoadFixes.Install(new Harmony("garneno.unitcreator.loadfixes")); }
            catch (Exception ex) { Debug.LogWarning("UC++ : load fixes unavailable: " + ex.Message); }
            // If a Bind throws partway, the entries after it stay null and rely on the fallbacks;
            // the Harmony patches below are still attempted.
            try
            {
                var f = MC_Cfg.File;
                using (MC_Cfg.Quiet())
                {
                    // Bind reads the value saved in the file, or writes the given default when the
                    // key is absent; the returned entry is kept so code can read or change .Value
                    // later.
                    DamageNumbers = f.Bind("Battle", "DamageNumbers", false, "Numbers pop off units when they are hit.");
                    KillCam = f.Bind("Battle", "KillCam", false, "No longer used: the FINAL BLOW kill cam was removed. Always false.");
                    // A saved true from an old config is forced back to false each time this runs.
                    if (KillCam.Value) KillCam.Value = false; // the option is gone; old configs end up off
                    ScreenFx = f.Bind("Battle", "ScreenEffects", true, "Red flash when a big unit dies, colour shift inside domains.");
                    ProjectileClash = f.Bind("Battle", "ProjectileClashes", false, "Shots from enemy teams collide in the air and cancel out (all projectiles, not just ones with the Clash behaviour).");
                    LogAtEnd = f.Bind("Battle", "OpenLogWhenBattleEnds", false, "Opens the battle log by itself when a battle is won (otherwise only with the key).");
                    TeamHud = f.Bind("Battle", "TeamAbilityBars", false, "Each team's units with abilities and their cooldowns along the screen edges.");
                    HideTinyNumbers = f.Bind("Battle", "HideTinyDamageNumbers", true, "Hides hits under 1 damage.");
                    NumberSize = f.Bind("Battle", "DamageNumberSize", 100f, "Size of the damage numbers in percent.");
                    UnitBars = f.Bind("Battle", "AbilityBarsOverUnits", false, "Ability, energy and ultimate bars above units.");
                    Shouts = f.Bind("Battle", "MoveShouts", false, "Ability names, chants (KA... ME... HA...) and lines called out over units when moves fire.");
                    // Old switch, replaced by the option below; once-only migration
                    var legacy = f.Bind("Battle", "InfoAboveUnits", true, "Old on/off switch, replaced by BarsAndTextAboveUnits (kept so a saved 'false' carries over once).");
                    OverheadMode = f.Bind("Battle", "BarsAndTextAboveUnits", 0, "Bars and text above units. 0 = on (default), 1 = off for everything UC++ draws, 2 = off and the game's own health bars too.");
                    var marker = f.Bind("Battle", "BarsAndTextAboveUnitsVersion", 0, "Internal: set once the old InfoAboveUnits value has been carried over.");
                    // One-time migration: an old InfoAboveUnits = false with the new mode still at
                    // 0 becomes mode 1; marker is then 1, so a user who later sets the mode back
                    // to 0 keeps it.
                    if (marker.Value < 1)
                    {
                        marker.Value = 1;
                        if (legacy.Value == false && OverheadMode.Value == 0) OverheadMode.Value = 1;
                    }
                    DetailedLog = f.Bind("Debug", "DetailedLog", false, "Routine UC++ lines in the BepInEx log (loading, checks). Problems are always logged.");
                    NaturalAbilities = f.Bind("Battle", "NaturalAbilityUse", false, "Natural move use: units use their moves like the game's own units, at random moments when they make sense. \"Every N s\" becomes about every N s on average; other triggers and cooldowns still apply. Units can choose for themselves (Ability Settings > Move timing).");
                    InfinityBlocksAbilities = f.Bind("Battle", "InfinityBlocksAbilityDamage", true, "Infinity (Six Eyes, the Infinity passive) stops ranged ability damage from outside its field: ability projectiles and beams, and any ability damage from an enemy standing outside. Off: Infinity only stops physical projectiles and thrown objects (arrows, bullets, cannonballs, thrown props, bombs); ability damage from outside lands normally.");
                    // Team bars, unit bars and damage numbers start OFF; applied once with the round counter below,
                    // so anyone who turns them on themselves afterwards keeps them on.
                    var hudRound = f.Bind("Battle", "HudDefaultsVersion", 0, "Internal: which round of default changes has been applied.");
                    // Runs once per config: it forces the three HUD options off even when an
                    // existing file had them on; after that the counter is 1 and the user's later
                    // choices are left alone.
                    if (hudRound.Value < 1) { hudRound.Value = 1; TeamHud.Value = false; UnitBars.Value = false; DamageNumbers.Value = false; }
                    FloatText = f.Bind("Battle", "AbilityNamesOverUnits", true, "Floating text when abilities fire.");
                    Banners = f.Bind("Battle", "BigBanners", true, "Big title text across the screen.");
                    SlowMotion = f.Bind("Battle", "SlowMotion", true, "Slow motion effects.");
                    HitStop = f.Bind("Battle", "HitStop", true, "Tiny freeze on heavy hits.");
                    CameraShake = f.Bind("Battle", "CameraShake", true, "Screen shake and zoom punches.");
                    UnitLooks = f.Bind("Battle", "UnitLooks", true, "Weather, footsteps and weapon trails on units.");
                    AbilitySounds = f.Bind("Battle", "AbilitySounds", true, "Charge, release and hit sounds for abilities, picked from the game's own sounds.");
                    AutoPosesCfg = f.Bind("Battle", "AutoPoses", true, "Units strike a pose while casting (hands forward for beams, raised for Spirit Bomb...).");
                    StatusLooksCfg = f.Bind("Battle", "StatusLooks", true, "Show status effects on bodies: ice casings, flames, stun stars, fear wisps.");
                    UniqueWindupsCfg = f.Bind("Battle", "UniqueWindups", true, "Each kind of ability charges up in its own way (Ki, cursed energy, the Force, Haki, breathing, chakra, psychic, tech, heavy melee). Off: the same yellow ground disc for everything.");
                    AbilitySoundVolume = f.Bind("Battle", "AbilitySoundVolume", 100f, "Volume of the ability sounds, in percent.");
                    ParticleAmount = f.Bind("Battle", "ParticleAmount", 100f, "Particles made by ability effects, in percent.");
                    LookQualityCfg = f.Bind("Battle", "AbilityLookQuality", 1f, "How much the anime abilities draw: 0 = Simple (fewest layers), 1 = Normal, 2 = Cinematic (camera beats, letterbox, freeze frames on ultimates).");
                    BloomCfg = f.Bind("Battle", "BloomStrength", 45f, "Bloom (glow around bright light) in percent of the game's own; lower keeps time stop and bright abilities from washing the screen out.");
                    EffectsQualityCfg = f.Bind("Battle", "EffectsQuality", 100f, "One dial for heavy effects (particles, afterimages, live effect cap, domain scenery below 50), in percent.");
                    AutoQualityCfg = f.Bind("Battle", "AutoEffectThinning", true, "When the frame rate drops under about 50 in a battle, heavy effects are thinned automatically and come back when it recovers.");
                    ForcedPunches = f.Bind("Battle", "ForcedPunches", true, "Barrage and rush moves (ORA, MUDA, Rapid Barrage, Gatling...) drive the user's hands through real alternating punches, with the torso twisting into them. The Stand copies the pose.");
                    BeamClashes = f.Bind("Battle", "BeamClashes", true, "Enemy beams that meet lock into a beam struggle.");
                    GroundCracks = f.Bind("Battle", "GroundCracks", false, "Cracks left on the ground by heavy ability hits.");
                    DomainClashes = f.Bind("Battle", "DomainClashes", true, "Enemy domains that overlap fight it out.");
                    DomainClashLengthCfg = f.Bind("Battle", "DomainClashLength", 100f, "How long domain clashes last, in percent.");
                    DomainStalemateCfg = f.Bind("Battle", "DomainClashStalemate", 10f, "Chance a domain clash ends with both domains collapsing, in percent.");
                    DomainExpansionFx = f.Bind("Battle", "DomainExpansionLook", true, "A black sphere unfolds, the domain's name appears.");
                    DomainScenery = f.Bind("Battle", "DomainScenery", true, "Domains build their scenery (off: just a glowing ring on the ground; lighter on slow PCs).");
                    DomainSlowMo = f.Bind("Battle", "DomainSlowMotion", true, "Slow motion when a domain opens and when two clash.");
                    DomainBarrierRules = f.Bind("Battle", "DomainBarrierRules", true, "Closed domains hold enemies caught inside, and enemies outside can break the wall.");
                    NaoyaPlan = f.Bind("Battle", "NaoyaPlannedPath", true, "Projection Sorcery shows its 24-frame plan before moving.");
                    NaoyaRuleBreak = f.Bind("Battle", "NaoyaRuleBreak", true, "Projection Sorcery: a plan that fails (knocked off course, target moved away, ran into a wall) freezes the user for a second.");
                    NaoyaTouch = f.Bind("Battle", "NaoyaTouchFrames", true, "Projection Sorcery: melee hits while accelerated can trap the target in a frame.");
                    NaoyaBreakouts = f.Bind("Battle", "NaoyaFrameBreakouts", true, "Frames break early from a very heavy hit, and speedsters in the Speed Force can't be held.");
                    Naoya24fps = f.Bind("Battle", "Naoya24fpsBody", false, "Experimental: an accelerated Projection Sorcery user's body is drawn at 24 frames a second.");
                    NaoyaFrameHit = f.Bind("Battle", "NaoyaFrameHits", true, "Projection Sorcery: each dash hit lands on a visible frame: a pane of glass, a one-frame pause and a frame counter.");
                    NaoyaGhostColours = f.Bind("Battle", "NaoyaGhostColours", true, "Projection Sorcery: plan afterimages stay blue, counters (dodges, cancels, rule breaks) are pink and rewinds are gold.");
                    NaoyaCounter = f.Bind("Battle", "NaoyaFrameCounter", true, "Projection Sorcery: a FRAME n/24 counter over the user while a plan plays, with a click every few frames.");
                    ClanBrinkHold = f.Bind("Battle", "ClanBrinkHold", true, "Naoya Zenin (Clan Head): his plain hits leave an enemy on about a tenth of its health until it is staggered or a finisher lands.");
                    ClanRun = f.Bind("Battle", "ClanRun", true, "Naoya Zenin (Clan Head): a forward-leaning sprint pose while he is pressing an enemy.");
                    NaoyaQueue = f.Bind("Battle", "NaoyaQueuedPlans", true, "Projection Sorcery: a plan move used while another plan is running waits its turn (up to 3) instead of overlapping.");
                    NaoyaAutoCancel = f.Bind("Battle", "NaoyaAutoCancel", true, "Projection Sorcery: a very heavy hit during a plan cancels it automatically (dodging once), at most every 6 seconds.");
                    NaoyaAim = f.Bind("Battle", "NaoyaPossessedAim", true, "While possessing, holding the key of a 24 FPS Dash slot shows the path to where you look; letting go dashes.");
                    ClashSlowMo = f.Bind("Battle", "BeamClashSlowMotion", true, "Slow motion when a beam struggle locks in and at its finish.");
                    ClashLengthCfg = f.Bind("Battle", "BeamClashLength", 100f, "How long beam struggles last, in percent.");
                    StalemateCfg = f.Bind("Battle", "BeamClashStalemate", 10f, "Chance a beam struggle ends in a stalemate, in percent.");
                    TeamHudKey = f.Bind("Keys", "TeamAbilityBars", KeyCode.F10, "Shows or hides the team ability bars.");
                    LogKey = f.Bind("Keys", "BattleLog", KeyCode.F8, "Shows or hides the battle log.");
                    NumbersKey = f.Bind("Keys", "DamageNumbers", KeyCode.F9, "Turns damage numbers on or off.");
                    ShowPremadesLocal = f.Bind("Units", "ShowPremadesInLocalList", false, "Shows UC++ premades and the sample units in the Local list of the unit browsers (off hides them there; they stay in the Item Picker and in battles).");
                    KeepPremadeEdits = f.Bind("Units", "KeepPremadeEdits", true, "Premade characters you changed are not replaced when UC++ updates the premades (a backup is kept either way).");
                    InputTrace = f.Bind("Debug", "InputTrace", true, "Keeps a running log of window focus, keyboard layout / IME and resolution changes, flushed to disk as it goes, so the last moments before a crash can be read.");
                    Photosensitive = f.Bind("Effects", "PhotosensitiveMode", false, "Turns off screen flashes, strobing lights and full-screen colour tints.");
                    SeriesMeters = f.Bind("Effects", "SeriesMeters", true, "JoJo Stand Energy, Dragon Ball Ki, Demon Slayer forms and Chainsaw Man Blood change how strong each next move of that series is.");
                    GameSwings = f.Bind("Effects", "GameSwings", true, "Close-range moves swing the unit's own weapon at the target, like the game's units do. The move's damage is unchanged.");
                    ReworkedMoves = f.Bind("Effects", "ReworkedMoves", true, "Abilities use their reworked versions from the ability overhaul. Off: the older versions, for comparison.");
                    MobRageLocks = f.Bind("Effects", "MobRageLocks", false, "Mob's rage-stage moves can only be used at that rage stage. Off: every Mob move works at any time (the meter still fires its own moves).");
                    LuffyClassicArms = f.Bind("Effects", "LuffyClassicArms", false, "Luffy's moves use the old separate skin-coloured tube arms instead of stretching the unit's own arms and legs.");
                    ImpactFx = f.Bind("Effects", "ImpactKit", true, "Ability hits get a flash, sparks, a shockwave ring, dust and a light flicker, sized by damage.");
                    ElementStyles = f.Bind("Effects", "ElementalStyles", true, "Fire, ice, lightning, dark, holy, wind, water and poison abilities get their own particles, decals and sounds.");
                    Decals = f.Bind("Effects", "GroundDecals", true, "Scorch marks, frost, cracks, blood and magic circles left on the ground, fading out.");
                    DecalLimit = f.Bind("Effects", "DecalLimit", 60f, "Most ground decals at once (the oldest fade first).");
                    ScreenWaves = f.Bind("Effects", "ScreenShockwaves", true, "Heat-haze rings that bend the picture around big blasts, domains and ultimates.");
                    SoftParticles = f.Bind("Effects", "SoftParticles", true, "Effects fade where they touch the ground instead of cutting off with a hard line.");
                    // Per-unit cap on live effect pieces
                    EffectsPerUnit = f.Bind("Effects", "EffectPiecesPerUnit", 60f, "Most UC++ effect pieces one unit can have alive at once (spammy abilities can't flood the screen).");
                    FxLod = f.Bind("Effects", "DistanceDetail", true, "Far-away effects and effects in huge battles use fewer particles.");
                    StyledCallouts = f.Bind("Effects", "StyledCallouts", true, "Ability names shown in a style that fits their series (brush strokes, JoJo menace, power-up bursts...).");
                    UltKillCam = f.Bind("Effects", "UltimateKillCam", true, "Slow motion and a zoom when an ultimate lands a killing blow.");
                    AdvancedEditor = f.Bind("Editor", "AdvancedView", false, "Shows every folder of every ability slot (combos, modifiers, conditions, casting, cost). Off: the Basic view.");
                    HitStopScale = f.Bind("Effects", "HitStopStrength", 100f, "How long heavy hits freeze the action (%; 0 turns hit stop off).");
                    // Gamepad support for the unit editor: tabs (bumpers / LT-RT), pickers (d-pad / sticks), sliders (flick in, nudge out)
                    ControllerSupport = f.Bind("Editor", "ControllerSupport", true, "Use a gamepad in the UC++ editor: d-pad / left stick move (also onto the toolbar, tabs, pickers and windows), A press, B back or close, LB / RB switch tabs, right stick turns the preview or scrolls the list in focus, triggers zoom.");
                    // Editor text language: Auto follows the game's setting; a file name fixes it regardless.
                    LanguageCfg = f.Bind("Editor", "Language", "Auto", "Which Lang/<name>.lang the editor texts come from. Auto follows the game's language; or write a file name, e.g. German.");
                    // Language and controller setup run after LanguageCfg and ControllerSupport
                    // are bound; if any earlier Bind throws, both are skipped.
                    MC_Lang.Init();
                    MC_Controller.Ensure();
                }
            }
            catch (Exception ex) { UnityEngine.Debug.LogWarning("UC++ : battle settings could not be loaded: " + ex.Message); }
            // Patching sits in a separate try, so hooks still install when settings binding
            // failed.
            try
            {
                var h = new Harmony("garneno.unitcreator.battle");
                // The exact TakeDamage overload is chosen by parameter types; Harmony passes
                // damage, damager and damageType to the prefix and postfix by parameter name, and
                // carries __state from prefix to postfix.
                var mi = AccessTools.Method(typeof(HealthHandler), "TakeDamage", new[] { typeof(float), typeof(Vector3), typeof(Unit), typeof(DamageType) });
                h.Patch(mi,
                    prefix: new HarmonyMethod(typeof(MC_CombatHooks), "PreDamage"),
                    postfix: new HarmonyMethod(typeof(MC_CombatHooks), "PostDamage"));
                // Die(Unit) gets only a postfix; its bool result reaches PostDie as __result.
                var die = AccessTools.Method(typeof(HealthHandler), "Die", new[] { typeof(Unit) });
                h.Patch(die, postfix: new HarmonyMethod(typeof(MC_CombatHooks), "PostDie"));
                // These installs share one try, so an exception in one skips every install listed
                // after it in this block.
                try
                {
                    MC_BlockEvents.Install(h);
                    MC_Tiers.Install(h);
                    MC_Moves.Install(h);
                    MC_Guard.Install();
                    MC_TeacherParry.Install();
                    // Look effects are attached through the scan event rather than a patch, so
                    // they apply to each unit the registry reports.
                    MC_Hooks.UnitScanned += MC_UnitLooks.Ensure;
                    MC_SoundExtras.Install(h);
                    MC_SceneCache.InstallShotTracking(h);
                    MC_UnitRegistry.Install(h);
                    // Extensions receive the same Harmony instance and can add their own patches.
                    MC_Hooks.Patch?.Invoke(h);
                }
                catch (Exception ex) { Debug.LogWarning("UC++ : block/parry hooks failed: " + ex.Message); }
                try { MC_HitFxStyle.Install(h); } catch (Exception ex) { Debug.LogWarning("UC++ : hit effect style hook failed: " + ex.Message); }
                // Overhead game health bars
                try { MC_GameBars.Install(h); } catch (Exception ex) { Debug.LogWarning("UC++ : game health bar hook failed: " + ex.Message); }
                // Settings tab hooks
                try { MC_SettingsTab.Patch(h); } catch (Exception ex) { Debug.LogWarning("UC++ : settings tab hooks failed: " + ex.Message); }
                // Reached only when the TakeDamage and Die patches went in without throwing.
                MC_Log.Info("UC++ : battle hooks installed (damage numbers, adaptation, armor, last stand, battle log)");
            }
            catch (Exception ex) { Debug.LogWarning("UC++ : battle hooks failed: " + ex); }
            // Runs outside every try, so the HUD is set up even when patching failed.
            MC_CombatHud.Ensure();
        }

        /// <summary>True if target is currently marked by 'by' (set by the Mark Prey passive).</summary>
        public static bool MarkedBy(Unit target, Unit by)
        {
            MarkInfo m;
            // An expired mark returns false here but stays in the dictionary until PreDamage meets
            // it.
            return target != null && by != null && marks.TryGetValue(target, out m) && m.by == by && Time.time <= m.until;
        }

        /// <summary>Marks a target: the marker's hits on it hit harder for a while (called by the Mark Prey passive).</summary>
        public static void Mark(Unit target, Unit by, float mult, float seconds)
        { if (target != null) marks[target] = new MarkInfo { by = by, mult = mult, until = Time.time + seconds }; }

        /// <summary>Links two units: damage one takes spreads part to the other for a while (used by Link of Fates).</summary>
        public static void Link(Unit a, Unit b, float share, float seconds)
        {
            // Drops expired links, links to destroyed units, and any existing link between the
            // same two units in either order, so relinking a pair refreshes it instead of adding a
            // duplicate.
            links.RemoveAll(l => l.a == null || l.b == null || Time.time > l.until || (l.a == a && l.b == b) || (l.a == b && l.b == a));
            links.Add(new LinkInfo { a = a, b = b, share = share, until = Time.time + seconds });
        }
        /// <summary>
        /// Example: a victim linked to two live partners with shares 0.3 and 0.5 takes 100. The
        /// largest share, 0.5, is used, so 50 is split and each partner loses 25, and the victim
        /// keeps 50. Partner health is written directly, so that part skips TakeDamage and its
        /// hooks, log and numbers.
        /// </summary>
        internal static float ShareOut(Unit victim, float damage)
        {
            if (links.Count == 0) return damage;
            List<Unit> partners = null; float pct = 0f;
            foreach (var l in links)
            {
                if (Time.time > l.until || l.a == null || l.b == null) continue;
                Unit p = l.a == victim ? l.b : (l.b == victim ? l.a : null);
                // Dead partners take no share, and if no live partner is left the full damage
                // stays with the victim.
                if (p == null || p.data == null || p.data.Dead) continue;
                if (partners == null) partners = new List<Unit>();
                partners.Add(p);
                pct = Mathf.Max(pct, l.share);
            }
            if (partners == null || pct <= 0f) return damage;
            var share = damage * pct;
            // Health is floored at 1, so shared damage alone can never kill a partner.
            foreach (var p in partners) p.data.health = Mathf.Max(1f, p.data.health - share / partners.Count);
            return damage - share;
        }

        /// <summary>Scales the ability damage a unit takes by (1 - cut) for a while (set by Dragon Roar's Vulnerable).</summary>
        public static void Amplify(Unit u, float cut, float seconds) { if (u != null) amplified[u] = new KeyValuePair<float, float>(Time.time + seconds, cut); }

        /// <summary>
        /// Keyed by instance id; a unit's answer is worked out once from its weapons and reused,
        /// and the whole cache is emptied once it holds more than 600 entries.
        /// </summary>
        internal static readonly Dictionary<int, bool> rangedCache = new Dictionary<int, bool>();
        public static bool IsRanged(Unit u)
        {
            if (u == null) return false;
            int id = u.GetInstanceID(); bool r;
            if (rangedCache.TryGetValue(id, out r)) return r;
            if (rangedCache.Count > 600) rangedCache.Clear();
            var w = u.GetComponentInChildren<WeaponHandler>();
            // Ranged if either hand holds a RangeWeapon; a unit with no WeaponHandler counts as
            // melee.
            r = w != null && (w.rightWeapon is RangeWeapon || w.leftWeapon is RangeWeapon);
            rangedCache[id] = r; return r;
        }
        /// <summary>0 melee, 1 ranged, 2 ability, 3 environment/other. Abilities are claimed while the cast hand is open.</summary>
        public static int Kind(Unit damager, DamageType type)
        {
            // Order matters: an open cast or electric damage wins over everything, so a ranged
            // unit's ability hit is 2. Only a null damager outside a cast gives 3.
            if (CurrentAbility != null || type == DamageType.Electricity) return 2;
            if (damager == null) return 3;
            return IsRanged(damager) ? 1 : 0;
        }

        public static string UnitName(Unit u)
        {
            if (u == null) return "Nothing";
            // The blueprint's entity name is preferred; any exception while reading it falls
            // through to the object name.
            try { if (u.unitBlueprint != null && u.unitBlueprint.Entity != null && !string.IsNullOrEmpty(u.unitBlueprint.Entity.Name)) return MC_Names.Pretty(u.unitBlueprint.Entity.Name); }
            catch (Exception) { }
            // Falls back to the GameObject name without "(Clone)"; if that leaves nothing, "Unit"
            // is returned.
            var n = u.name.Replace("(Clone)", "").Trim();
            return n.Length > 0 ? n : "Unit";
        }

        // ---------------- Patches ----------------

        internal static void PreDamage(HealthHandler __instance, ref float damage, Unit damager, DamageType damageType, out float __state)
        {
            // __state of -1 tells PostDamage there is nothing to report; every path that cancels
            // the hit sets it back to -1 along with damage 0.
            __state = -1f;
            if (damage <= 0f || __instance == null) return;
            try
            {
                // Outside battle, the shooting range, the melee range and a feel test, the hit
                // passes through untouched.
                if (!MC_Battle.InBattleNow() && !MC_ShootingRange.Open && !MC_MeleeRange.Active && !MC_Feel.TryActive) return;
                var target = __instance.GetComponent<DataHandler>();
                if (target == null || target.Dead || target.unit == null) return;
                // Health before the hit, saved for PostDamage to work out the damage that landed.
                __state = target.health;
                var hitKind = Kind(damager, damageType);
                // Extensions see every instance damage first.
                foreach (var fn in MC_Hooks.Intercepts)
                    if (fn(target, ref damage, damager, hitKind)) { __state = -1f; damage = 0f; return; }
                // A tiny memory of incoming hits, filled here where the whole delivered amount is still visible.
                MC_UnitMovement.NoteHurt(target, damager, damage);
                // The melee runtime can lower the damage and reports whether a power-only block
                // happened, which later skips defences.
                MC_MeleeRuntime.BeforeDamage(target, ref damage, damager, Kind(damager, damageType), out bool powerBlocked);
                // A hit reduced to zero or less here is cancelled, so later hooks and PostDamage
                // never see it.
                if (damage <= 0f) { __state = -1f; damage = 0f; return; }
                // Range target: eat the damage, count it, don't fight back
                if (MC_ShootingRange.IsTarget(target)) { MC_ShootingRange.Damage(target, damage, CurrentAbility); __state = -1f; damage = 0f; return; }
                int kind = Kind(damager, damageType);
                // Listeners see the amount before marks, attack modifiers, defences and adaptation
                // change it.
                MC_Hooks.HitLanding?.Invoke(target, damager, kind, damage, CurrentAbility);
                // Ability hits get their feel and polish reactions
                if (kind == 2) { MC_Feel.OnAbilityHit(target, damage, damager); MC_Polish.OnAbilityHit(target, damage, CurrentAbility); }
                // Mark Prey: a marked unit takes more from its marker
                if (damager != null)
                {
                    MarkInfo mk;
                    // The multiplier applies only when the hitter is the marker: mult 1.5 turns 40
                    // into 60. An expired mark is removed on the first hit it meets.
                    if (marks.TryGetValue(target.unit, out mk))
                    {
                        if (Time.time > mk.until) marks.Remove(target.unit);
                        else if (mk.by == damager) damage *= mk.mult;
                    }
                }
                // Attack modifiers can only change the amount; they have no way to cancel the hit.
                foreach (var fn in MC_Hooks.AttackMods) fn(target, damager, kind, ref damage);
                if (IgnoreDefences | powerBlocked) return; // Power-only block: untimed dash hits stay soft
                // A defence returning true cancels the whole hit.
                foreach (var fn in MC_Hooks.Defences)
                    if (fn(target, ref damage, damager, kind)) { __state = -1f; damage = 0f; return; }
                // Unit-to-unit links (Link of Fates) take a part of whatever the linked pair suffers
                damage = ShareOut(target.unit, damage);
                // Amplify: ability damage on an amplified unit is scaled while it lasts
                if (kind == 2)
                {
                    KeyValuePair<float, float> amp;
                    if (amplified.TryGetValue(target.unit, out amp))
                    {
                        // Continuing the chain: an ability hit of 120 on a unit with cut 0.25
                        // becomes 90. An expired entry is removed only when an ability hit finds
                        // it.
                        if (Time.time < amp.Key) damage *= (1f - amp.Value);
                        else amplified.Remove(target.unit);
                    }
                }
                // Counter-adaptation: the attacker's adaptation adds a bonus against this target
                if (damager != null) { var cad = damager.GetComponent<MC_Adaptation>(); if (cad != null) damage = damage * (1f + cad.CounterBonus(target.unit)); }
                // Adaptation: damage the victim has adapted against is reduced
                var ad = MC_Adaptation.For(target.unit);
                // Victim reduction is applied after the attacker bonus: 0.1 turns 108 into 97.2.
                // The adapted marker on the HUD shows only when some reduction applied.
                if (ad != null) { var red = ad.Reduction(kind, damager); if (red > 0f) { damage *= (1f - red); MC_CombatHud.MarkAdapted(target); } }
                // Body part armour / weak spots
                var bd = MC_BodyDamage.For(target.unit);
                // Body armour runs last, so it filters the final amount.
                if (bd != null) damage = bd.Filter(damage, target);
            }
            catch (Exception ex) { MC_PatchGuard.Fail("MC_CombatHooks.PreDamage", ex); }
        }

        internal static void PostDamage(HealthHandler __instance, Unit damager, DamageType damageType, float __state)
        {
            // Skips hits that PreDamage cancelled or never tracked.
            if (__state < 0f || __instance == null) return;
            try
            {
                var target = __instance.GetComponent<DataHandler>();
                if (target == null) return;
                // Example: 500 health before the hit and 419 after gives 81 dealt, whatever amount
                // was requested.
                float dealt = __state - target.health; // health before minus health after
                // Landed amounts of 0.01 or less count as no hit, so absorbed or healed-through
                // hits produce no log line, number or effect.
                if (dealt <= 0.01f) return;
                int kind = Kind(damager, damageType);
                // Critical exposure and per-unit body armour need the damage that actually landed (health diff)
                if (target.unit != null)
                {
                    var ex = MC_Adaptation.For(target.unit);
                    // Exposure and body-part hit tracking happen only while the target is still
                    // alive after the hit.
                    if (ex != null && !target.Dead) ex.Expose(kind, damager);
                    var bd = MC_BodyDamage.For(target.unit);
                    if (bd != null && !target.Dead) bd.TookHit(dealt, damager, target);
                }
                // Range targets get no body effects.
                if (!MC_ShootingRange.IsTarget(target)) MC_BodyFx.OnHit(target, damager, dealt, kind, CurrentAbility);
                // Damage type reactions (once per landed hit, after armour); trigger only, never edits the damage
                MC_Hooks.HitTaken?.Invoke(target, damager, kind, dealt);
                // Log and damage number both use the landed amount, not the requested damage.
                MC_BattleLog.Hit(damager, target, dealt, kind, CurrentAbility);
                MC_CombatHud.Number(target, dealt, kind);
            }
            catch (Exception ex) { MC_PatchGuard.Fail("MC_CombatHooks.PostDamage", ex); }
        }

        internal static void PostDie(HealthHandler __instance, Unit damager, bool __result)
        {
            // Acts only when Die returned true.
            if (!__result || __instance == null) return;
            try
            {
                var dead = __instance.GetComponent<DataHandler>();
                // Deaths outside a battle are ignored, including range and test deaths.
                if (dead == null || !MC_Battle.InBattleNow()) return;
                MC_BattleLog.Kill(damager, dead);
                MC_Hooks.Died?.Invoke(dead, damager);
                MC_UnitLooks.Died(dead);
                // A camera shake for big deaths: max health of 2000 or more, or a unit scaled to
                // 1.8 or more on x, and ScreenFx on (unbound counts as on).
                if ((dead.maxHealth >= 2000f || dead.unit != null && dead.unit.transform.localScale.x >= 1.8f) && On(ScreenFx)) MC_CamShake.Shake(0.3f, 0.4f);
                if (LastOfTeam(dead)) MC_BattleLog.BattleOver();
            }
            catch (Exception ex) { MC_PatchGuard.Fail("MC_CombatHooks.PostDie", ex); }
        }
        /// <summary>
        /// True only when no living teammate of the dead unit remains and at least one living unit
        /// of another team does, so a wipe that leaves no units at all does not end the log. Units
        /// without a mainRig are not counted.
        /// </summary>
        internal static bool LastOfTeam(DataHandler dead)
        {
            // Compare by team, counting living units on each side.
            int alive = 0, other = 0;
            foreach (var x in MC_PFx.Units())
            {
                if (x == null || x == dead || x.Dead || x.mainRig == null) continue;
                // Quick pass over the mod's unit list: any living teammate found there ends the
                // check early.
                if (x.team == dead.team) return false; // a teammate still going
            }
            // Full scene scan counts both sides, catching units missing from the mod's list.
            foreach (var x in UnityEngine.Object.FindObjectsOfType<DataHandler>())
            {
                if (x == null || x == dead || x.Dead || x.mainRig == null) continue;
                if (x.team == dead.team) alive++; else other++;
            }
            return alive == 0 && other > 0;
        }
        /// <summary>
        /// Indexed by the OverheadMode value 0–2.
        /// </summary>
        public static readonly string[] OverheadNames = { "On", "Off (UC++ only)", "Off (also the game's health bars)" };
        /// <summary>
        /// Indexed by the value Kind returns, 0–3.
        /// </summary>
        public static readonly string[] KindNames = { "Melee", "Ranged", "Technique", "Explosion" };
    }
}
