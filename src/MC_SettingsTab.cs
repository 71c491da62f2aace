/*
 * Adds a seventh tab to the game's settings menu and fills its page with rows bound to BepInEx
 * config entries. After the settings handler's Awake, Build turns the entries into Row records
 * once, and Organise sorts them behind nine group heads that open and close. Each row then becomes
 * a SettingsInstance, and AddPhrases writes the rows' labels and tips into the game's localizer
 * tables. The tab is a clone of the last existing tab and dot, spliced into the handler's private
 * arrays by reflection. When tab 6 is asked for, the prefix returns the visible rows instead of
 * the game's list, and edits flow back into the config entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GarneNo
{
    // A "UC++" tab in the game's own settings menu. The tab is a copy of the
    // game's own last tab and dot, and its page is filled by the game's own
    // SettingsInstance machinery from the UC++ config entries, sorted into
    // groups that open and close.
    public static class MC_SettingsTab
    {
        /// <summary>
        /// Index 6 is the first slot after the six top buttons the game has. AfterAwake puts the
        /// copied tab in that slot, and both the tab's own listener and Reopen ask the handler to
        /// open this index.
        /// </summary>
        private const int TabIndex = 6; // the seventh tab's own value in the game's own settings handler
        /// <summary>
        /// Stays null until Build runs, which makes the null check in Build a run-once guard for
        /// the session. After Organise it holds every group head followed by that group's rows, in
        /// the order the page shows them.
        /// </summary>
        private static List<Row> rows;
        /// <summary>
        /// Every row's SettingsInstance in row order, set at the end of Build.
        /// </summary>
        private static SettingsInstance[] instances;
        /// <summary>
        /// The handler from the most recent Awake. SetGroup needs it to start the Reopen coroutine,
        /// and Reopen invokes OpenSettingsMenu on it.
        /// </summary>
        private static SettingsHandler handlerRef;
        /// <summary>
        /// True from the moment a Reopen is queued until it runs, so several group changes within
        /// one frame start only one coroutine.
        /// </summary>
        private static bool reopening;

        // Hook the game's own settings handler once. Nothing here touches the
        // game unless its settings menu is opened.
        public static void Patch(Harmony h)
        {
            // A postfix, so AfterAwake reads the tab, button, jiggle and dot fields only after the
            // game's own Awake has run on that handler.
            h.Patch(AccessTools.Method(typeof(SettingsHandler), "Awake"), postfix: new HarmonyMethod(typeof(MC_SettingsTab), nameof(AfterAwake)));
            // A prefix returning bool: for the UC++ tab it supplies the result itself and skips
            // the game's method, and for every other tab it lets the method run.
            h.Patch(AccessTools.Method(typeof(SettingsHandler), "GetSettingsForTab"), prefix: new HarmonyMethod(typeof(MC_SettingsTab), nameof(BeforeGetSettings)));
            // every change on the page goes through UpdateValue: write-through
            // to its config entry.
            h.Patch(AccessTools.Method(typeof(MenuSettingsButton), "UpdateValue", Type.EmptyTypes), postfix: new HarmonyMethod(typeof(MC_SettingsTab), nameof(AfterUpdateValue)));
        }

        // Build the menu's rows once, then turn them into the game's own
        // settings instances.
        private static void Build()
        {
            // A second Awake or a later GetSettingsForTab call reuses what the first call built.
            // The set of rows, their groups and the debug-only section therefore reflect the
            // entries as they stood the first time.
            if (rows != null) return;
            rows = new List<Row>();
            // The helpers below drop any row whose entry is null, so the config classes get their
            // Init calls before any row is added.
            MC_FxStyle.Init();
            MC_Mech2Cfg.Init();
            MC_FrameCfg.Init();
            MC_SettingsMerge.Apply();

            // A header starts a section. Every row after it, up to the next header, goes into the
            // group GroupOf gives for this name, however far apart those groups are listed here.
            Header("VISUALS AND SOUND");
            // Each helper keys its row by the row count at that moment. With every entry present,
            // the header above gets UCPP_SET_0 and this row gets UCPP_SET_1; a null entry adds no
            // row, so every later key moves down by one.
            Toggle("Damage numbers", "Numbers pop off units when they are hit.", MC_CombatHooks.DamageNumbers);
            Toggle("Hide tiny damage numbers", "Hides hits under 1 damage (bumps, falls, effects ticking).", MC_CombatHooks.HideTinyNumbers);
            // Min and max are in the entry's own units (50 to 200 here). The last argument asks
            // the game to show the value as a percentage, which only takes effect if the
            // m_displayPercentage field was found.
            Slider("Damage number size", "How big the damage numbers are.", MC_CombatHooks.NumberSize, 50f, 200f, true);
            // The entry stores an index into the names array. Build and Refresh clamp that index
            // to the array's range before the menu sees it.
            Choice("Overhead bars and text mode", "Everything drawn over units' heads in a battle: hero meters (Nen, power level, One For All...), Mob's counter, cyberware and stamina bars, ability bars, the editor's health bar and name tag, glitch text (BERSERK, CAMO...), floating ability names and battle cries. Off (UC++ only) hides all of that. Off (also the game's health bars) also hides the game's own red/blue health bars, stars and name plates. Applies at once. Damage numbers and the screen-edge team bars keep their own switches.", MC_CombatHooks.OverheadMode, MC_CombatHooks.OverheadNames);
            Toggle("Ability bars over units", "The small ability, energy and ultimate bars above units with abilities.", MC_CombatHooks.UnitBars);
            Toggle("Team ability bars", "Each team's units with abilities and their cooldowns along the screen edges (F10).", MC_CombatHooks.TeamHud);
            Toggle("Move shouts", "Ability names, chants (KA... ME... HA...) and character lines called out over units when moves fire.", MC_CombatHooks.Shouts);
            Toggle("Ability names over units", "The floating text when an ability fires (names, DODGE, ADAPTED...).", MC_CombatHooks.FloatText);
            Toggle("Big title banners", "The big text across the screen (ultimates, DOMAIN CLASH...).", MC_CombatHooks.Banners);
            Toggle("Battle log opens when a battle ends", "Otherwise it only opens with its key (F8).", MC_CombatHooks.LogAtEnd);
            Toggle("Camera shake and zoom", "Screen shake and the short zoom on big moments.", MC_CombatHooks.CameraShake);
            Toggle("Screen flashes and tints", "Red flash when a big unit dies, colour wash inside domains.", MC_CombatHooks.ScreenFx);
            Toggle("Status looks", "Ice casings on frozen units, flames on burning ones, stars over stunned ones, wisps on scared ones.", MC_CombatHooks.StatusLooksCfg);
            // The whole text is kept on the row, but TipOf passes on only the first sentence. This
            // one runs past 170 characters, so the tooltip shows its first 167 characters and
            // "...".
            Toggle("Ability-specific wind-ups", "Every kind of ability charges up in its own way: Ki gathers rocks and a cupped-hands orb, cursed energy flickers and cracks the ground, the Force ripples the air, Haki darkens the arm or crackles red, breathing coils a ribbon round the blade, chakra flashes hand seals, psychic powers float rocks, tech glitches the screen, heavy blows draw back. Each kind has several wind-ups (coils, stomps, spins, palm gathers, orbiting sparks, sigils, chant rings, afterimages...) and a unit never plays the same one twice in a row. After a big move lets go, the unit's own body eases out of a short recovery pose that fits the move (hands still pushed out after a blast, the blade arm carried through after a cut, a low crouch after a slam, a skid after a dash) instead of snapping straight back; it is only a look, the move's timing is unchanged. Off: the same plain ground disc for everything, and no recovery poses.", MC_CombatHooks.UniqueWindupsCfg);
            Toggle("Unit weather, footsteps and trails", "The Looks & Effects visuals on units (weather, footprints, weapon trails).", MC_CombatHooks.UnitLooks);
            Toggle("Ground cracks", "Thin cracks left on the ground by heavy ability hits (off by default).", MC_CombatHooks.GroundCracks);
            Toggle("Ability sounds", "Charge, release and hit sounds for abilities (each slot can also pick its own set or none).", MC_CombatHooks.AbilitySounds);
            Slider("Ability sound volume", "How loud the ability sounds are.", MC_CombatHooks.AbilitySoundVolume, 0f, 200f, true);

            MC_FxStyle.Init();
            Header("EFFECTS STYLE");
            Choice("Effects style", "Classic: the original look (soft glows, particles). Anime cel: flat colour bands, hard eroding edges and dark outlines. Switch any time; nothing is lost.", MC_FxStyle.StyleCfg, MC_FxStyle.StyleNames);
            // One choice per effect family. FamilyNames is read with the same index, so it has to
            // hold at least as many names as FamilyCfg has entries. Every family row uses
            // OverrideNames as its options, not StyleNames.
            for (int f = 0; f < MC_FxStyle.FamilyCfg.Length; f++)
                Choice(MC_FxStyle.FamilyNames[f] + " effects", "Follow the main effects style, or always draw this family's effects Classic or Anime cel.", MC_FxStyle.FamilyCfg[f], MC_FxStyle.OverrideNames);
            Choice("Effect textures", "Hand-made (the default): flame, smoke, aura, beam and energy-orb swirl textures drawn from scripted shapes, no AI. Original (AI-made): the older textures made with local AI, if you prefer them. Separate from the effects style; shows on the next effect spawned.", MC_FxStyle.TexturesCfg, MC_HandTex.Names);
            Toggle("Procedural effect textures", "Scripted textures (maths only, no AI) for effects that still draw plain soft dots: smoke puffs get lumpy noise smoke that thins out, sparks get streaks with a hot core, ground shockwaves get a ring with a firm edge and a soft falloff, heat haze gets cloudy shimmer, Mob's foil aura cracks into shards. Where a hand-made texture already covers an effect (steam and smoke puffs use the hand-made smoke) or a CustomFX file exists, that one is used. Classic style; Anime cel draws its own. Off by default; shows on the next effect spawned.", MC_FxStyle.ProcTexCfg);
            Toggle("Lightning strikes", "Classic lightning drawn like a real strike: the bolt holds its shape for a few frames, strikes again 2-3 times down nearly the same path with new branching forks, a thin white core in a wide soft halo of its colour, then fades out; each strike lights the area (at most 3 strike lights at once). Small aura crackles strike once. Photosensitive mode: one strike, dim light. Off by default.", MC_FxStyle.LightningStrikes);
            Toggle("TABS-style slashes and explosions (preview)", "A preview of the ability-effects rework: sword-arc moves draw a solid crescent that sweeps out and is eaten from its tail (white edge, its colour inside), and fireballs / explosions become chunky low-poly fire balls, rising grey smoke, a ground dust ring and tumbling debris, like the game's own effects. Replaces the Classic and Anime cel look for those two kinds of effect only. Off by default.", MC_TabsFx.Preview);

            Header("HIT FEEL");
            // The tooltip keeps text only up to the first ". ". Here that leaves "A tiny freeze
            // when a heavy hit or heavy ability hit lands, and how long it lasts." and drops the
            // sentence about 0, and sliders get no default suffix.
            Slider("Hit stop strength", "A tiny freeze when a heavy hit or heavy ability hit lands, and how long it lasts. 0 turns hit stop off.", MC_CombatHooks.HitStopScale, 0f, 200f, true);
            Toggle("Impact frames", "Huge hits flash one inverted frame and one dark frame, at most once every 1.5 s. Off by default: it is a full-screen flash (never shown in Photosensitive mode).", MC_FxStyle.ImpactFrames);
            Toggle("Speed lines on dashes", "Speed lines across the screen when a unit near the camera dashes.", MC_FxStyle.SpeedLines);
            Toggle("Speed lines on big hits", "Radial anime speed lines rush in round the biggest hits (huge damage, an ultimate's hit, Black Flash, nukes) for a third of a second, with a brief zoom (the zoom follows Camera shake and zoom; a Cinematic ultimate keeps its own). At most once every 0.6 s. Off by default.", MC_FxStyle.HitSpeedLines);
            Toggle("Chromatic split", "Colours pull apart for a moment on heavy hits.", MC_FxStyle.ChromaSplit);
            Toggle("Damage shake", "Extra camera shake that grows with the damage of each ability hit.", MC_FxStyle.DamageShake);

            Header("TIME");
            Toggle("Slow motion effects", "Slow motion from ultimates, Bullet Time and the like.", MC_CombatHooks.SlowMotion);
            Toggle("Ultimate kill cam", "Slow motion with a zoom when an ultimate lands a killing blow.", MC_CombatHooks.UltKillCam);

            Header("BEAMS");
            // BEAMS and DOMAINS both map to group 3, so these rows and the domain rows share one
            // group head on the page.
            Choice("Beam struggles", "Enemy beams that meet lock together and push until one wins (or both blow up). UC++ beams: the main beam (Kamehameha and the like). Every beam: also the beams that don't use it (eye beams, Special Beam Cannon, Cero, Hollow Purple...).", MC_SettingsMerge.BeamMode, MC_SettingsMerge.BeamNames);
            Toggle("Beam struggle slow motion", "Slow motion when a beam struggle locks in and when it ends.", MC_CombatHooks.ClashSlowMo);
            Slider("Beam struggle length", "How long beam struggles last.", MC_CombatHooks.ClashLengthCfg, 30f, 300f, true);
            Slider("Beam struggle stalemate chance", "How often a beam struggle ends with neither side winning (an explosion). Even beams split the rest 50 / 50.", MC_CombatHooks.StalemateCfg, 0f, 100f, true);
            Toggle("Projectile clashes (all shots)", "Shots from enemy teams collide in the air and cancel out. Changes normal battles too.", MC_CombatHooks.ProjectileClash);

            Header("DOMAINS");
            Toggle("Domain clashes", "Enemy domains that overlap push against each other until one swallows the other (or both collapse).", MC_CombatHooks.DomainClashes);
            Slider("Domain clash length", "How long domain clashes last.", MC_CombatHooks.DomainClashLengthCfg, 30f, 300f, true);
            Slider("Domain clash: both collapse chance", "How often a domain clash ends with both domains breaking.", MC_CombatHooks.DomainStalemateCfg, 0f, 100f, true);
            Toggle("Domain expansion look", "A black sphere unfolds and the domain's name appears when a domain opens.", MC_CombatHooks.DomainExpansionFx);
            Toggle("Domain scenery", "Domains build their worlds (off: just a glowing ring on the ground, lighter on slow PCs).", MC_CombatHooks.DomainScenery);
            Toggle("Domain slow motion", "Slow motion when a domain opens and when two domains clash.", MC_CombatHooks.DomainSlowMo);
            Toggle("Domain barriers", "Closed domains hold the enemies caught inside, and enemies outside can break the wall.", MC_CombatHooks.DomainBarrierRules);

            Header("PROJECTION SORCERY");
            Toggle("Show the plan", "Naoya's moves show their 24-frame path before moving.", MC_CombatHooks.NaoyaPlan);
            Toggle("Breaking the rule", "A plan that fails (knocked off course, target moved away, ran into a wall) freezes the user in a frame for a second.", MC_CombatHooks.NaoyaRuleBreak);
            Toggle("Touch frames", "Melee hits while accelerated can trap the target in a frame (more stacks, more often).", MC_CombatHooks.NaoyaTouch);
            Toggle("Frame breakouts", "Very heavy hits break a frame early, and speedsters in the Speed Force can't be framed.", MC_CombatHooks.NaoyaBreakouts);
            Toggle("24 fps body (experimental)", "An accelerated user's body is drawn at 24 frames a second. Turn off if bodies twitch.", MC_CombatHooks.Naoya24fps);
            Toggle("Frame-by-frame hits", "Each dash hit lands on a visible frame: a pane of glass, a one-frame pause and a frame counter.", MC_CombatHooks.NaoyaFrameHit);
            Toggle("Ghost colours by kind", "Plan afterimages stay blue, counters (dodges, cancels, rule breaks) are pink and rewinds are gold.", MC_CombatHooks.NaoyaGhostColours);
            Toggle("Frame counter", "A FRAME n/24 counter over the user while a plan plays, with a click every few frames.", MC_CombatHooks.NaoyaCounter);
            Toggle("Clan Head: Brink hold", "Naoya Zenin (Clan Head): plain hits leave an enemy on about a tenth of its health until it is staggered or a finisher lands.", MC_CombatHooks.ClanBrinkHold);
            Toggle("Clan Head: sprint pose", "Naoya Zenin (Clan Head): a forward-leaning sprint pose while he is pressing an enemy.", MC_CombatHooks.ClanRun);
            Toggle("Queued plans", "A plan move used while another plan is running waits its turn (up to 3) instead of overlapping.", MC_CombatHooks.NaoyaQueue);
            Toggle("Auto frame cancel", "A very heavy hit during a plan cancels it automatically and dodges once.", MC_CombatHooks.NaoyaAutoCancel);
            Toggle("Aim while possessing", "Hold a 24 FPS Dash slot's key to see the path to where you look; let go to dash.", MC_CombatHooks.NaoyaAim);

            Header("PERFORMANCE");
            // Percent is false here, so the slider shows the plain 0 to 2 value rather than a
            // percentage.
            Slider("Ability look (0 simple, 1 normal, 2 cinematic)", "How many effect layers the anime abilities draw. 2 adds camera push-ins, freeze frames, letterbox bars and colour flashes on ultimates.", MC_CombatHooks.LookQualityCfg, 0f, 2f, false);
            Slider("Bloom strength", "How strong the glow around bright light is, in percent of the game's own. Lower stops bright abilities and time stop from washing the screen out white.", MC_CombatHooks.BloomCfg, 0f, 100f, true);
            Slider("Effects quality", "One dial for heavy effects: particle counts, line-art afterimages, how many effects can be alive at once, and (below 50%) domain scenery. Lower is faster.", MC_CombatHooks.EffectsQualityCfg, 25f, 100f, true);
            Toggle("Forced punches", "Barrage and rush moves (ORA, MUDA, Rapid Barrage, Gatling...) drive the user's hands through real alternating punches, with the torso twisting into them. A Stand copies the user, so its arms throw the barrage too.", MC_CombatHooks.ForcedPunches);
            Toggle("Auto effect thinning", "In battle, when the frame rate drops under about 50, heavy effects are thinned automatically (never below a third) and come back once it recovers.", MC_CombatHooks.AutoQualityCfg);
            Toggle("Detailed log", "Routine UC++ lines in the BepInEx log (what loaded, what was checked). Off keeps the log to problems, which makes it easier to share. Warnings and errors are always logged.", MC_CombatHooks.DetailedLog);
            Slider("Particle amount", "How many sparks and particles ability effects make (on top of Effects quality).", MC_CombatHooks.ParticleAmount, 10f, 200f, true);

            Header("ABILITY EFFECTS");
            Toggle("Series energy meters (Ki, Stand energy...)", "JoJo Stand Energy, Dragon Ball Ki, Demon Slayer breathing forms and Chainsaw Man Blood: a meter under the unit that makes each next move of that series stronger or weaker. Off: every move is always full strength.", MC_CombatHooks.SeriesMeters);
            Toggle("Moves swing the unit's weapon", "Dashes through enemies, barrages, heavy strikes and short swipes make the unit swing its own weapon at the target, the way the game's units attack. The move's damage is unchanged.", MC_CombatHooks.GameSwings);
            Toggle("Use reworked ability versions", "The overhauled versions of the abilities rated bad in the gallery. Off: the older versions, to compare.", MC_CombatHooks.ReworkedMoves);
            Toggle("Mob's rage moves need rage", "On: Mob's stage 1-4 moves only work once its rage reaches that stage. Off: every Mob move can be used at any time, which makes them easy to test.", MC_CombatHooks.MobRageLocks);
            Toggle("Luffy classic arms", "Off (default): Luffy's moves stretch the unit's own arms and legs, clothes and all, with afterimage copies for Gatling and the gears tinting the real body. On: the old separate skin-coloured tube arms with ball fists.", MC_CombatHooks.LuffyClassicArms);
            Toggle("Ability hit effects (flash, sparks, ring)", "Ability hits get a flash, sparks, a shockwave ring, dust and a light flicker, sized by damage.", MC_CombatHooks.ImpactFx);
            Toggle("Elemental styles", "Fire, ice, lightning, dark, holy, wind, water and poison abilities get their own particles, decals and sounds.", MC_CombatHooks.ElementStyles);
            Toggle("Ground decals", "Scorch marks, frost, cracks, blood and magic circles left on the ground.", MC_CombatHooks.Decals);
            // A count rather than a share, so this limit is also shown as a plain number.
            Slider("Ground decal limit", "Most ground decals at once; the oldest fade first.", MC_CombatHooks.DecalLimit, 10f, 200f, false);
            Toggle("Screen shockwaves", "Heat-haze rings that bend the picture around big blasts, domains and ultimates.", MC_CombatHooks.ScreenWaves);
            Toggle("Soft particles", "Effects fade where they touch the ground instead of cutting off with a hard line.", MC_CombatHooks.SoftParticles);
            Slider("Effect pieces limit per unit", "Most effect pieces (glows, rings, particle bursts) one unit can have alive at once.", MC_CombatHooks.EffectsPerUnit, 20f, 200f, false);
            Toggle("Less detail far away", "Far-away effects and effects in huge battles use fewer particles.", MC_CombatHooks.FxLod);
            Toggle("Styled ability names", "Ability names shown in a style that fits their series.", MC_CombatHooks.StyledCallouts);
            Toggle("Photosensitive mode", "Turns off screen flashes, strobing lights and full-screen colour tints.", MC_CombatHooks.Photosensitive);

            MC_Mech2Cfg.Init();
            Header("MECHANICS");
            Toggle("AI picks its own moves (natural move use)", "Units use their moves like the game's own units: at random moments when they make sense, not on a clock. \"Every 6 s\" becomes about every 6 s on average (never twice in a row quickly); other triggers (enemy within, low health, battle start...) and cooldowns still have to hold, with a short random reaction. Moves wait while they would do nothing (no enemy in reach, nobody hurt), ultimates come rarer, and a unit doesn't fire two moves at once unless they are chained. Off by default; applies at once. Units can choose for themselves: Ability Settings > Move timing.", MC_CombatHooks.NaturalAbilities);
            Toggle("Infinity blocks ranged ability damage", "On (default): Infinity (Gojo's Six Eyes, the Infinity passive) stops all ranged ability damage from outside its field: ability projectiles and beams hang on the shell, and ability damage from an enemy standing outside never lands. Off: Infinity only stops physical projectiles and thrown objects (arrows, bullets, cannonballs, thrown props and units, bombs); ability damage from outside applies normally. Applies at once.", MC_CombatHooks.InfinityBlocksAbilities);
            Toggle("Combo chains", "Units with a Combo Chain fire their ability slots one after another in the set order, each step only if its condition holds.", MC_Mech2Cfg.Combos);
            Toggle("Chains stop when stunned", "Slot chains (Then fires) and combo chains break off when the unit is stunned, frozen, staggered or interrupted before the next step; a short CHAIN BROKEN shows. Off by default: chains go on as before and only stop when the unit dies.", MC_Mech2Cfg.ChainsStopOnStun);
            Toggle("Auto follow-ups", "Units that pick their own moves follow a move that landed with a second ready move a beat later, so premades string attacks together. Slots with their own Then fires are left alone.", MC_Mech2Cfg.AutoFollowUps);
            // One row drives three entries. A change writes the same bool to all three, and
            // Refresh shows On when any of them is on, so entries that disagree in the config file
            // show On until the row is next changed.
            Toggle("Damage types", "One switch for all of it. Hits can be slash, blunt, pierce, fire, ice, lightning, ki or cursed, and units can resist them or be weak to them. Everything is neutral until a unit, weapon or ability sets a type. Also gives existing units sensible types from the weapon they hold and the move they use, and typed hits sometimes cause their status (slash bleeds, fire burns, ice freezes, lightning shocks). Settings on the unit, weapon or slot always win.", MC_Mech2Cfg.DamageTypes, MC_Mech2Cfg.DamageTypesAuto, MC_Mech2Cfg.TypeStatuses);
            Toggle("Status effects on hit", "Units set up with Status Effects On Hit can make their targets bleed, burn, freeze, shock, poison, flee in fear or fight for them (charm).", MC_Mech2Cfg.Statuses);
            Toggle("Limb damage", "Heavy hits can take off arms and legs: losing an arm drops what that hand held, losing a leg makes the unit crawl. Off by default.", MC_Mech2Cfg.Limbs);
            Slider("Limb toughness", "How much a limb can take before it comes off (100% = 45% of the unit's health on one limb).", MC_Mech2Cfg.LimbToughness, 25f, 400f, true);
            Toggle("Mounts for any unit", "Units with Ride Another Unit start the battle riding it: a wolf, a dragon, a giant, anything.", MC_Mech2Cfg.Mounts);
            Toggle("Mount sitting pose", "A rider sits on its mount: its legs are pulled to the mount's flanks and its hips and chest stay upright, instead of standing stiff on the mount's back.", MC_Mech2Cfg.MountPose);
            Toggle("Mounts are steered by their rider", "The mount a unit rides goes for the rider's target instead of choosing its own enemy; its own AI comes back when the rider has no target for a while, is thrown off or dies. Off by default. Riders can choose for themselves (Unit Powers > Ride Another Unit).", MC_Mech2Cfg.MountSteer);
            Toggle("Riders climb on free mounts", "A rider whose mount unit is already on the field, on its team and carrying nobody (within 9 m), leaps onto it instead of spawning a new mount; a rider thrown off by its mount's death looks for another one after 3 s. Off by default. Riders can choose for themselves.", MC_Mech2Cfg.MountClimb);
            MC_Mech3Cfg.Init();
            Toggle("Teamwork moves", "Units with Teamwork Moves team up with an ally next to them for a joint attack: cross slash, combo slam, launch and spike or twin blast.", MC_Mech3Cfg.Teamwork);
            Toggle("Teamwork for all units", "Any two allied melee units next to the same enemy sometimes do a joint attack. Off by default.", MC_Mech3Cfg.TeamworkAll);
            Toggle("Morale and rout", "Units lose heart when allies die around them, when they are outnumbered or badly hurt, and run (rout) when their morale breaks; they rally after a few seconds. Leaders steady allies. Off by default.", MC_Mech3Cfg.Morale);
            Slider("Courage", "How much it takes to break a unit's morale.", MC_Mech3Cfg.Courage, 25f, 400f, true);
            Toggle("Level up in battle", "Kills give units levels: more damage, health and speed, a flash of aura on each level and a lasting aura from level 3. Off by default.", MC_Mech3Cfg.LevelUp);
            Slider("Max level", "Highest level a unit can reach in one battle (units can set their own).", MC_Mech3Cfg.MaxLevel, 1f, 20f, false);
            Toggle("Level aura", "Units of level 3 and up keep a glowing aura.", MC_Mech3Cfg.LevelAura);
            Toggle("Pick up and throw", "Melee units pick up the weapons of the dead and broken rocks (or rip a rock out of the ground) and throw them at enemies. Off by default.", MC_Mech3Cfg.Pickups);
            Choice("Picked-up weapons", "What units with pick-up do with a weapon they pick up. Throw (default): hurl it at an enemy. Wield: hold it as their own weapon with the game's own weapon handling when it is better than what they hold (or their hands are empty); the old weapon is dropped and handed back when the battle ends. Both: wield a better weapon, throw the rest. Rocks are always thrown. Units can choose for themselves in Unit Powers > Pick Up and Throw.", MC_Mech3Cfg.PickupUse, MC_Mech3Cfg.PickupUseNames);
            Toggle("Custom weapon hits need contact", "Damage from UC++ weapons (extra moves on their swings and signature moves) lands only where something reaches the enemy: the blade, the unit's body, or the move's own thrown weapon, wave or beam. Effects that follow a real hit (cleave, splash, bleed, finishers) still work. Off: the old behaviour, where some moves hit every enemy in range. On by default.", MC_MeleeRuntime.NeedContactCfg);
            Choice("Drop / pick up weapon key", "While possessing a unit: this key drops the weapon it holds (right hand first, then the left), or, with empty hands, picks up the nearest weapon on the ground (within 2.5 m). While you possess a unit, the weapons of units that die fall loose so you can take them. Off: no key.", MC_Mech3Cfg.DropKey, MC_Mech3Cfg.DropKeyNames);
            Toggle("Hits knock weapons loose", "Heavy melee and ability hits can knock the weapon out of a unit's hand; it fights with its fists until it picks one up. The bigger the hit (share of the unit's health), the bigger the chance; at most once every 4 s per unit. On by default.", MC_Mech3Cfg.DisarmHits);
            Toggle("Unarmed units pick up weapons", "A unit whose weapon was knocked loose picks up a weapon lying within 4 m and fights with it. On by default.", MC_Mech3Cfg.UnarmedPickUp);
            Toggle("Unit behaviour profiles", "Units with a behaviour (aggressive, defensive, kite, protect, skirmisher) or a target priority in Unit Powers use it. Off: they fight with the game's own AI.", MC_Mech3Cfg.Behaviours);
            Toggle("Aim leads moving targets", "Moves that lock where their target is when they are cast aim where a moving target will be instead: straight shots, flying slashes (Getsuga...), travelling waves, piercing orbs, beams that charge before they fire, ground-targeted strikes (meteors, eruptions) and leaps. The lead is the target's speed times the flight or wind-up time, clamped (at most 8 m/s, 1.2 s, 6 m); a target standing still is hit where it stands, the aim never moves through a wall, and melee leaps don't lead into a crowd of other units. Off by default: moves aim as before. Applies at once.", MC_Mech3Cfg.AimLeads);

            MC_FrameCfg.Init();
            // Install runs before MC_Debug.Enabled is read just below.
            MC_Debug.Install();
            // the test frameworks only show while the debug tools are on
            if (MC_Debug.Enabled != null && MC_Debug.Enabled.Value)
            {
                // These rows exist only if the debug tools switch is on when Build runs. Build
                // runs once, so switching it later in the session neither adds nor removes them.
                // The header has no case in GroupOf and lands in group 8.
                Header("COMBAT FRAMEWORKS (TEST)");
                Toggle("Combat states (test)", "Units keep combat states (blocking, parrying, staggered, airborne, grabbed, guard broken) and a hidden posture value, filled in by the existing blocks, parries, stuns and launches. Shown only in the F11 debug window (Combat tab), never as a meter. Demo: every parry plays ParrySparks (a spark burst, a clang flash, anime clash lines and a tiny hit stop), every block plays BlockChip, and a unit whose posture runs out (many blocks, or being parried) gets GuardBreak (a heavy impact, shards and a ring; screen speed lines too with \"Speed lines on big hits\"). Posture changes nothing else yet. Off by default.", MC_FrameCfg.CombatStates);
                Toggle("Ability timelines (test)", "Moves that define a timeline run as wind-up, active and recovery phases with timed effects, sounds, hit windows, states and poses; a stagger or death cancels them and they pause in stopped time. No move uses one yet. Off by default: every move runs as before.", MC_FrameCfg.Timelines);
                Toggle("Effect recipes (test)", "Lets moves and timelines play effect recipes (sparks, flashes, clash lines, rings built from the existing effects, pooled and capped, thinner far away). A file CustomFX/fx_recipes.json (you make it; see CustomFX/README.md) can change or add recipes; with this on, edits to it apply without a restart. The parry demo plays its recipes whenever \"Combat state + parry FX\" is on. Off by default.", MC_FrameCfg.Recipes);
            }

            Header("ABILITY OVERHAUL");
            // The pose switch and the auto-poses switch share this row and always receive the same
            // value from it.
            Toggle("Casting and ability poses", "Most moves play a body pose while they wind up and fire: a punch drawn back and thrown, a slam from overhead, both hands pushed out for a beam, an arm whipped through for a throw, a raised hand for a spell, a pointed arm for a shot or a quickhack, a stomp, an uppercut, a lunge, a sword cut or draw, palms out for a barrier, a hand sign for a summon or a domain, a flex for a power-up, a reach for a grab. Gentle capped forces on the unit's own limbs that let go at once if it is knocked down, tipped over, frozen or dies (at most 24 units at once). Moves with their own body animation (Luffy's rubber arms, Mahito's reshaping, ODM gear) and passives, eye and voice moves keep none. Each ability slot can switch its own off (Looks and sound > Animation). Also the casting poses: hands forward for beams, raised for Spirit Bomb, crossed for shields. On by default.", MC_FrameCfg.AbilityPoses, MC_CombatHooks.AutoPosesCfg);
            Toggle("Sandevistan rework", "NPCs use the Sandevistan only in short bursts: to dodge a shot or an incoming hit with a quick side dash, or to close in and land one big hit, then a real cooldown. A unit you possess switches it on and off at once with its key (the slot's possession key, E by default) and moves and attacks at full speed while the world is slowed and tinted. Overload builds while it runs and fades when it is off: full overload shuts it off, stuns and hurts (David); only a high overload feeds cyberpsychosis, and other cyberware strains the mind a quarter as much per use. An NPC's Sandevistan stays local (no screen tint). On by default; off = the old Sandevistan.", MC_FrameCfg.SandeSmart);
            Slider("Ability pose strength", "How hard ability poses pull the unit's own arms, head and body (100% = default). Higher = bigger, clearer poses; the pose still lets go at once if the unit is knocked down, frozen, tipped over or flung.", MC_FrameCfg.AbilityPoseStrength, 25f, 250f, true);

            Header("SANDEVISTAN LOOKS");
            Toggle("Sandevistan screen tint", "The screen is tinted green-teal with a dark vignette while your Sandevistan runs (possessed unit; an NPC's never tints the screen). On by default.", MC_FrameCfg.SandeTint);
            Toggle("Sandevistan drains colour", "The slowed world is drained of colour, with a little more contrast, while your Sandevistan runs. On by default.", MC_FrameCfg.SandeDesat);
            Toggle("Sandevistan edges and flashes", "The broken-signal rainbow screen edges, the colour split and the screen flashes when your Sandevistan switches on and off. On by default.", MC_FrameCfg.SandeEdges);
            Toggle("Sandevistan afterimages", "Solid coloured afterimages trail the user. On by default; at most 60 alive for all users together.", MC_FrameCfg.SandeGhosts);
            Toggle("Afterimages on any movement", "An afterimage drops whenever any part of the user moves, even a little (an arm swing, a step, a lean), instead of only on a timer (NPCs) or after 0.7 m of travel (you). A unit standing still leaves none. On by default.", MC_FrameCfg.SandeGhostAnyMove);
            Slider("Afterimage density", "How often afterimages drop: 100% = one every 0.055 s. The 60-afterimage cap and the effect quality setting still apply.", MC_FrameCfg.SandeGhostDensity, 25f, 300f, true);
            Toggle("Sandevistan body effects", "Glowing eyes, spine lights and glass shards when it switches on, and the ring on the ground when time snaps back. On by default.", MC_FrameCfg.SandeBodyFx);
            Toggle("Sandevistan overload warnings", "The OVERLOAD / OVERLOADED / SANDEVISTAN OVERLOAD warnings above the unit and the red flash on a crash. The overload still happens with this off. On by default.", MC_FrameCfg.SandeWarnings);

            Header("ABILITY OVERHAUL (STANDS, TIME STOP)");
            Toggle("New Stand look", "Stands are solid two-tone figures with a glowing rim instead of a see-through glowing copy of their user. They punch with real forearms, fill a rush with arm afterimages, and grow out of their user when summoned. On by default; off = the old look.", MC_FrameCfg.StandLook);
            Toggle("Stand signature powers", "Each Stand's finisher (Summon Stand and Rapid Barrage) does its own thing: Star Platinum hits harder and stuns, The World freezes the target, Crazy Diamond heals its user and an ally, Gold Experience overloads the target with life, King Crimson skips behind the target, Killer Queen plants a bomb, Magician's Red burns, Hierophant Green splashes nearby foes, Silver Chariot jabs faster, Sticky Fingers zips the target open, Requiem returns it to zero. Off by default.", MC_FrameCfg.StandPowers);
            Toggle("Stands stay out all battle", "Summon Stand stays out for the whole battle instead of its duration. The Stand guards its user (a foe right next to the user comes first) and otherwise fights the nearest foe within 7 m of the user (or the slot's radius if larger). Casting it again calls it back. Off by default.", MC_FrameCfg.StandFree);
            Toggle("Time stop rework", "A held beat as the call lands, the battle goes quiet while time is stopped (the sound fades down, then back), a clock tick each second, and a ripple of colour from the user when time resumes. Looks and sound only. On by default; off = the old time stop.", MC_FrameCfg.TimeStopLook);

            Header("IMPACT");
            Toggle("Impact bounce and dust", "A unit knocked flying bounces off the ground and walls with a burst of dust and a few rock chips. On by default.", MC_FrameCfg.ImpactDust);
            Toggle("Impact marks", "A unit slammed hard into the ground or a wall leaves an imprint (scorch and cracks in the wall, a small crater in the ground) that fades after about 10 s. On by default.", MC_FrameCfg.ImpactMarks);
            Toggle("Ultimate launch", "Ultimates send the units they hit anime-far, across the map, trailing dust; other heavy hits knock a little further than before. Off by default.", MC_FrameCfg.UltLaunch);
            Toggle("Launched units hit others", "A unit knocked flying knocks down and hurts the units it flies into. Off by default.", MC_FrameCfg.ImpactHitUnits);
            Toggle("Launched units break props", "A unit knocked flying knocks loose what it hits: trees, objects and walls up to 14 m topple or fly (it smashes through and keeps going); ground, terrain and big buildings stay. Everything goes back where it was when the battle ends. Off by default.", MC_FrameCfg.ImpactProps);
            Toggle("Torn clothes", "Clothes are scuffed a little darker by every hit and a heavy hit tears the piece nearest it off (it flutters away; a unit always keeps at least one piece). Off by default.", MC_FrameCfg.BodyClothes);
            Toggle("Bruises and cracks", "Hits leave a bruise where they land (strong hits a crack) that rides on the body and fades after about 10 s. No blood. On by default.", MC_FrameCfg.BodyBruises);
            Toggle("Clean limb loss", "A killing blow from a blade (sword, katana, axe, scythe...) or a slashing move cuts off the arm or leg nearest it with a clean white cut: no blood. Off by default.", MC_FrameCfg.BodyLimbs);

            Header("PASSIVES");
            Choice("Passive trigger look", "What shows when a passive triggers (Awakening, Counter, Backstab, Ward, Stunning Blows...): a subtle glint (default), a glint with its name over the unit, or nothing.", MC_FrameCfg.PassiveLook, MC_FrameCfg.PassiveLookNames);

            Header("TIERS");
            Toggle("Power tiers", "Units with a power tier (Street, City, Country, Planet, Top; Unit Powers > Tier, premades have their own) hit harder, take less and cost more: City = 1x, each tier above 3x stronger overall (split evenly between damage dealt and damage taken), each tier below 3x weaker. Units without a tier (the game's own) are unchanged. Off by default.", MC_FrameCfg.Tiers);
            Toggle("Anime-accurate tier gap", "Each tier is 10x stronger instead of 3x: a Planet tier unit wipes out armies of City tier. Off by default.", MC_FrameCfg.TierAnimeGap);

            Header("BLOCKS & PARRIES");
            Toggle("Blocks and parries rework", "Parries work like the game's Teacher: when an enemy starts a swing, the unit's blade lunges out, the swing is stopped and the weapon knocked away. Parry skill per unit (Unit Powers > Blocks & Parries; Auto = from the power tier, Street 25 to Top 85). Only hits from the front. Off by default.", MC_FrameCfg.GuardRework);
            Toggle("Parry staggers", "A parried attacker recoils and can't attack for a moment.", MC_FrameCfg.ParryStagger);
            Toggle("Parry deflects shots", "Shots from the front can be batted away; units with skill 70+ split beams.", MC_FrameCfg.ParryDeflect);
            Toggle("Blocking", "Front melee hits that aren't parried can be blocked: swords take 30% chip, shields 15%, fists 45%. Enough heavy hits break the guard (full hit, a stumble, no attacks for a moment).", MC_FrameCfg.Blocking);
            Toggle("Energy guards", "A unit holding up a barrier (Guard abilities) blocks most shots and beams from the front.", MC_FrameCfg.EnergyGuards);
            Toggle("Full parry look", "Perfect parries get a spark burst, a clang flash, clash lines and a short hit stop. Off = sparks only.", MC_FrameCfg.ParryLook);
            Toggle("Swing-back parry (all units)", "Every melee unit can parry: a hit that lands while it is swinging back at its attacker is turned away with sparks, part of it is reflected and the attacker is stunned. Separate from the rework's Teacher parry above; both can be on. Units can also choose for themselves (Unit Powers > Blocks & Parries).", MC_Mech2Cfg.Parry);
            Toggle("Stamina and guard break (all units)", "Blocking and parrying drain guard stamina; when it runs out the guard breaks: the unit staggers, can't block and takes more damage until it recovers. Units can also choose for themselves (Unit Powers > Blocks & Parries).", MC_Mech2Cfg.Stamina);
            Toggle("Stamina bars", "A small yellow bar over units whose guard stamina is not full.", MC_Mech2Cfg.StaminaBars);
            // A change writes to both the guard animation and pose entries; Refresh shows On if
            // either is on.
            Toggle("Block and parry animations", "Guard stance by weapon (a blade held across, a shield pushed out, forearms crossed for fists) whenever a unit blocks or parries, the parry swing, the attacker's recoil and the guard-break stumble.", MC_FrameCfg.GuardAnims, MC_FrameCfg.Poses);

            Header("SERIES STYLES");
            Toggle("Series styles", "Every move from a series gets that series' accent when cast, in the character's own colours: cursed-energy ink (Jujutsu Kaisen), an aura flare (Dragon Ball), a chakra swirl (Naruto), impact rings and speed lines (My Hero Academia, One Punch Man), rainbow sparkles (Mob Psycho), a menacing haze (JoJo). Also World-Cutting Slash's redone look and a set piece around every ultimate. Off = the older looks.", MC_FrameCfg.SeriesStyles);
            Toggle("Stronger ultimates", "Abilities marked Ultimate hit 50% harder and reach 20% further. Off by default.", MC_FrameCfg.StrongerUltimates);

            Header("ALL MIGHT");
            Toggle("All Might Smashes", "Each Smash gets its own shape: a spiral for Detroit, a tube of air for Texas, an X for Carolina, a tornado ring for Oklahoma, a bullet for Delaware, an axe kick for Manchester, a pillar of wind and a dust dome for United States of Smash. Off = the older looks.", MC_FrameCfg.MightSmashes);

            Header("SHIGARAKI");
            Toggle("Decay spreads", "A unit decaying from Shigaraki's moves passes the decay to allies touching it. Off by default.", MC_FrameCfg.DecaySpreads);

            Header("MOVES");
            Toggle("Melee wind-ups", "Melee swings wait for a short pull-back before they land: light, medium or heavy by the weapon (or Unit Powers > Moves > Wind-up). On by default.", MC_FrameCfg.Windups);
            Toggle("Auto grabs", "Every melee unit sometimes grabs the enemy it hits and throws it into the biggest group of enemies. Units with their own Moves > Grab use theirs either way. Off by default.", MC_FrameCfg.AutoGrabs);
            Slider("Auto grab chance", "Chance per melee hit that an auto grab happens.", MC_FrameCfg.AutoGrabChanceCfg, 0f, 50f, true);
            Toggle("Air combos", "Every melee unit dashes up to an enemy in the air, hits it a few times and spikes it back down. Units with their own Moves > Air moves use theirs either way. Off by default.", MC_FrameCfg.AirCombos);

            Header("ARENA");
            Toggle("Rain", "It rains in every battle: fire hits are weaker, lightning hits a little stronger.", MC_Mech3Cfg.Rain);
            Slider("Rain weakens fire", "How much weaker fire hits are in the rain.", MC_Mech3Cfg.RainFire, 0f, 100f, true);
            Toggle("Night", "Battles are fought at night: dark blue moonlight and thin fog; shots from over 15 m hit 20% less.", MC_Mech3Cfg.Night);
            Slider("Gravity", "Gravity in battles: lower = floaty jumps and long knockbacks, higher = heavy.", MC_Mech3Cfg.Gravity, 10f, 300f, true);
            Choice("Wind", "A steady wind that pushes units and bends shots, with dust blowing across.", MC_Mech3Cfg.Wind, MC_Mech3Cfg.WindNames);
            Choice("Wind from", "Where the wind blows from.", MC_Mech3Cfg.WindDir, MC_Mech3Cfg.WindFrom);
            Choice("Cover walls", "Stone walls rise between the armies when the battle starts: they block shots and shelter units behind them, crack under hits and break into rocks.", MC_Mech3Cfg.Cover, MC_Mech3Cfg.CoverNames);
            Slider("Cover toughness", "How much the walls take before they break.", MC_Mech3Cfg.CoverToughness, 25f, 400f, true);

            Header("UNITS");
            Toggle("Controller support in editor", "Use a gamepad in the UC++ editor: d-pad or left stick move between fields and then onto UC++'s own toolbar, tabs, pickers and windows (a highlight frame shows where you are), A presses, B closes the top window or goes back, X / Y undo and save (edit) or new and edit (lists), LB / RB switch tabs (page a long picker), the right stick turns the preview or scrolls the list or panel you are in, the triggers zoom. It only acts on pad input: the mouse or keyboard takes over again as soon as you use them, and during a test fight or arena run the game keeps the pad (B stops the fight). Off: mouse and keyboard only.", MC_CombatHooks.ControllerSupport);
            Toggle("Advanced editor view", "Shows every folder of every ability slot (combos, modifiers, conditions, casting, cost). Off: the Basic view, where a slot's own Show advanced options reveals them.", MC_CombatHooks.AdvancedEditor);
            Toggle("Show premades in the Local list", "Off (default): UC++ premade characters and the sample units are hidden in the Local list of the unit browsers, so only your own units show there. They stay in the Item Picker and in battles. On: show them in the Local list too. Reopen the browser to refresh.", MC_CombatHooks.ShowPremadesLocal);
            Toggle("Keep my edits to premades", "Premade characters you changed are not replaced when UC++ updates the premades. A copy of every premade is kept in SavedFiles/BackupFiles/Premades before it is updated.", MC_CombatHooks.KeepPremadeEdits);

            MC_Debug.Install();
            // DEBUGGING has no case in GroupOf either, so this section joins the test frameworks
            // in group 8, "Debug and experimental".
            Header("DEBUGGING");
            Toggle("Debug tools", "Catch errors, keep a list of recent events and watch for trouble. F11 shows them, Ctrl+F11 saves a report, Ctrl+F12 resets the view.", MC_Debug.Enabled);
            Toggle("Save reports automatically", "Write a report to the UCpp_Reports folder (next to the BepInEx folder) when the watchdog catches trouble (black screen, no camera, error bursts, very low fps, broken units).", MC_Debug.AutoReports);
            Toggle("Fix black screens", "When the screen stays black (and no domain is open), save a report and reset the view.", MC_Debug.BlackScreenFix);
            Toggle("Catch other mods' errors", "Also keep errors that don't come from UC++ (other mods, the game) in the debug window and reports.", MC_Debug.CatchAllErrors);
            Toggle("Input trace (crash hunting)", "Keeps a log of window focus, keyboard layout and resolution changes in UCpp_Reports/input_trace.log (next to the BepInEx folder), written as it happens, so the moments before a crash survive it.", MC_CombatHooks.InputTrace);

            // Organise runs before the instances are made, so the instance list follows display
            // order and includes the group heads.
            Organise();

            // every row becomes one of the game's own settings instances
            List<SettingsInstance> list = new List<SettingsInstance>();
            // The kinds are tested in the order slider, choice, group head, header, toggle. A row
            // made by Toggle sets neither Slider, Choice, GroupHead nor Header, so it falls
            // through to the last branch.
            foreach (Row r in rows)
            {
                // m_settingsKey and toolTip are localizer keys, not display text: AddPhrases
                // stores the label under Key and the tip under Key + "_TIP". localizeOptions is
                // false because the options are already passed through MC_Lang here.
                SettingsInstance inst = new SettingsInstance
                {
                    m_settingsKey = r.Key,
                    settingName = r.Name,
                    toolTip = r.Key + "_TIP",
                    localizeOptions = false
                };
                if (r.Slider != null)
                {
                    inst.settingsType = SettingsInstance.SettingsType.Slider;
                    inst.min = r.Min;
                    inst.max = r.Max;
                    // DefaultValue is an object; the cast unboxes the entry's float default and
                    // would throw for any other boxed type.
                    inst.defaultSliderValue = (float)r.Slider.DefaultValue;
                    // If the reflected field is missing, the slider still works but shows the
                    // plain value instead of a percentage.
                    if (r.Percent && F_percent != null) F_percent.SetValue(inst, true);
                    // Since C# 5 each foreach pass has its own r, so every lambda writes to its
                    // own row's entry. The value is written as given, and the slider's own min and
                    // max bound it.
                    inst.OnSliderValueChanged += v => r.Slider.Value = v;
                }
                else if (r.Choice != null)
                {
                    inst.settingsType = SettingsInstance.SettingsType.Options;
                    string[] options = new string[r.Options.Length];
                    // Options are translated once here. A later language change does not reach
                    // them, because Build does not run again.
                    for (int k = 0; k < options.Length; k++) options[k] = MC_Lang.T(r.Options[k]);
                    inst.options = options;
                    // The default shown by the menu is kept inside the options: with three
                    // options, a stored default of 5 becomes 2 and a negative one becomes 0.
                    inst.defaultValue = Mathf.Clamp((int)r.Choice.DefaultValue, 0, options.Length - 1);
                    inst.OnValueChanged += v => r.Choice.Value = v;
                }
                else if (r.GroupHead)
                {
                    // A group head is a two-option choice, 0 closed and 1 open. Its default of 0
                    // matches groupOpen, which starts all false.
                    inst.settingsType = SettingsInstance.SettingsType.Options;
                    inst.options = new string[] { MC_Lang.T("Closed"), MC_Lang.T("Open") };
                    inst.defaultValue = 0;
                    // Flipping the head opens or closes its group. SetGroup ignores a value equal
                    // to the current state, so this and the AfterUpdateValue path can both fire
                    // without reopening twice.
                    inst.OnValueChanged += v => SetGroup(r.Group, v == 1);
                }
                else if (r.Header)
                {
                    // A header is a choice with a single empty option and no change handler. It
                    // only carries its label, which AddPhrases sets to the bare name between
                    // dashes.
                    inst.settingsType = SettingsInstance.SettingsType.Options;
                    inst.options = new string[] { "" };
                    inst.defaultValue = 0;
                }
                else
                {
                    inst.settingsType = SettingsInstance.SettingsType.Options;
                    inst.options = new string[] { MC_Lang.T("Off"), MC_Lang.T("On") };
                    // Option 1 is On, so the menu's default comes from the entry's own default.
                    inst.defaultValue = r.Toggle != null && (bool)r.Toggle.DefaultValue ? 1 : 0;
                    // Writes the same bool to the row's main entry and to any linked entries, as
                    // AfterUpdateValue does.
                    inst.OnValueChanged += v =>
                    {
                        if (r.Toggle == null) return;
                        r.Toggle.Value = v == 1;
                        if (r.Also != null) r.Also.Value = v == 1;
                        if (r.Also2 != null) r.Also2.Value = v == 1;
                    };
                }
                // Refresh and AfterUpdateValue find a row by this reference, so each row keeps the
                // one instance made here for the whole session.
                r.Instance = inst;
                list.Add(inst);
            }
            instances = list.ToArray();
        }

        // which of the groups a heading's rows go into
        private static int GroupOf(string header)
        {
            // Maps a header's bare name to an index into GroupNames and groupOpen. Any name
            // without a case gets 8. The numbers set the order of groups on the page, not the
            // order headers appear in Build: PERFORMANCE comes before MECHANICS there but is group
            // 6 after it here.
            switch (header)
            {
                case "VISUALS AND SOUND":
                case "HIT FEEL":
                case "TIME":
                    return 0;
                case "EFFECTS STYLE":
                case "ABILITY EFFECTS":
                case "IMPACT":
                    return 1;
                case "PASSIVES":
                case "MECHANICS":
                case "ABILITY OVERHAUL":
                case "BLOCKS & PARRIES":
                case "MOVES":
                case "TIERS":
                    return 2;
                case "BEAMS":
                case "DOMAINS":
                    return 3;
                case "SANDEVISTAN LOOKS":
                case "SERIES STYLES":
                case "ALL MIGHT":
                case "SHIGARAKI":
                case "ABILITY OVERHAUL (STANDS, TIME STOP)":
                case "PROJECTION SORCERY":
                case "ALL FOR ONE":
                    return 4;
                case "ARENA":
                    return 5;
                case "PERFORMANCE":
                    return 6;
                case "UNITS":
                    return 7;
                default:
                    return 8;
            }
        }

        // sort the rows into their groups, each behind its own group head
        private static void Organise()
        {
            // A row added before any header would go to group 8. Build always adds a header first,
            // so every row takes the group of the header before it.
            int group = 8;
            foreach (Row r in rows)
            {
                // Raw is the header's bare name; Name carries the dashes and would match no case.
                if (r.Header) group = GroupOf(r.Raw);
                r.Group = group;
            }
            List<Row> sorted = new List<Row>();
            // For each of the nine groups, in order: a group head, then all rows of that group.
            // Headers are not counted. With every entry present, group 3 counts 5 BEAMS rows plus
            // 7 DOMAINS rows, so its head shows 12.
            for (int g = 0; g < GroupNames.Length; g++)
            {
                int count = 0;
                foreach (Row r in rows)
                    if (r.Group == g && !r.Header) count++;
                // The head's key uses the group number, so it cannot clash with the UCPP_SET_
                // keys. Raw stays null, so AddPhrases labels it through GroupLabel.
                sorted.Add(new Row
                {
                    Key = "UCPP_GRP_" + g.ToString(),
                    Name = GroupNames[g],
                    Tip = "Click to open or close this group.",
                    GroupHead = true,
                    Group = g,
                    Count = count
                });
                // Headers are copied along with their rows in their first order, so within a group
                // the sections appear in the order Build lists them.
                foreach (Row r in rows)
                    if (r.Group == g) sorted.Add(r);
            }
            // Every earlier row appears exactly once, since each has a group from 0 to 8 and the
            // loop covers all nine. Nine group heads are added even if a group has no rows.
            rows = sorted;
        }

        /// <summary>
        /// The page's list: group heads always, other rows only while their group is open.
        /// groupOpen starts all false, so the first view shows just the nine heads.
        /// </summary>
        private static SettingsInstance[] Visible()
        {
            List<SettingsInstance> list = new List<SettingsInstance>();
            foreach (Row r in rows)
                if (r.GroupHead || groupOpen[r.Group]) list.Add(r.Instance);
            return list.ToArray();
        }

        /// <summary>
        /// Builds the head's label, for example "[+]  BEAMS AND DOMAINS  (12)" while closed and
        /// "[-]  ..." once open. The name is translated first and then upper-cased with the
        /// invariant culture.
        /// </summary>
        private static string GroupLabel(Row r)
        {
            return (groupOpen[r.Group] ? "[-]  " : "[+]  ") + MC_Lang.T(r.Name).ToUpperInvariant() + "  (" + r.Count.ToString() + ")";
        }

        /// <summary>
        /// Rejects indices outside groupOpen and calls that change nothing. The second of two calls
        /// for one click therefore returns here.
        /// </summary>
        private static void SetGroup(int g, bool open)
        {
            if (g < 0 || g >= groupOpen.Length || groupOpen[g] == open) return;
            groupOpen[g] = open;
            // Without a handler the new state is only stored and shows on the next opening. With
            // one, the page is reopened once, however many groups change before the next frame.
            if (handlerRef != null && !reopening)
            {
                reopening = true;
                handlerRef.StartCoroutine(Reopen());
            }
        }

        // reopen the page a frame later so the opened or closed group shows
        private static IEnumerator Reopen()
        {
            // Waits one frame. The flag is cleared before the call below, so a change made during
            // the reopen can queue another one.
            yield return null;
            reopening = false;
            // The same call the tab's own listener makes. Opening tab 6 again leads back to
            // BeforeGetSettings, where AddPhrases rewrites the head labels and Visible includes or
            // leaves out the group's rows.
            if (handlerRef != null) M_open.Invoke(handlerRef, new object[] { TabIndex });
        }

        // the first sentence of the tip (at most 170 characters) and the default
        private static string TipOf(Row r)
        {
            // The tip is translated before it is cut, so the cut applies to the translated text.
            string tip = MC_Lang.T(r.Tip ?? "");
            int end = tip.IndexOf(". ", StringComparison.Ordinal);
            // Cuts after the first period followed by a space: "A. B." becomes "A.". With no ". ",
            // or one at index 0, the whole tip is kept.
            if (end > 0) tip = tip.Substring(0, end + 1);
            // A 200-character sentence keeps its first 167 characters plus "...", so this part is
            // at most 170 long.
            if (tip.Length > 170) tip = tip.Substring(0, 167) + "...";
            // The suffix is added after the cap, so it is never cut. Toggles report only the main
            // entry's default. Choices name the clamped default option, and sliders, headers and
            // group heads get no suffix.
            if (r.Toggle != null)
                tip += (bool)r.Toggle.DefaultValue ? " Default: on." : " Default: off.";
            else if (r.Choice != null && r.Options != null)
                tip = tip + " Default: " + MC_Lang.T(r.Options[Mathf.Clamp((int)r.Choice.DefaultValue, 0, r.Options.Length - 1)]) + ".";
            return tip;
        }

        private static void Header(string name)
        {
            // Name carries the dashes for the row itself. Raw keeps the bare name for GroupOf and
            // for AddPhrases, which translates it and adds the dashes again.
            rows.Add(new Row { Key = "UCPP_SET_" + rows.Count.ToString(), Name = "——  " + name + "  ——", Tip = "", Header = true, Raw = name });
        }

        private static void Toggle(string name, string tip, ConfigEntry<bool> entry)
        {
            // A missing entry adds no row, so the setting simply does not appear.
            if (entry == null) return;
            rows.Add(new Row { Key = "UCPP_SET_" + rows.Count.ToString(), Name = name, Tip = tip, Toggle = entry });
        }

        /// <summary>
        /// Adds the row through the two-entry overload, then links a third entry to it.
        /// </summary>
        private static void Toggle(string name, string tip, ConfigEntry<bool> entry, ConfigEntry<bool> also, ConfigEntry<bool> also2)
        {
            Toggle(name, tip, entry, also);
            // The null check matters because a null entry adds no row, and without it Also2 would
            // land on whatever row was added before.
            if (entry != null) rows[rows.Count - 1].Also2 = also2;
        }

        private static void Toggle(string name, string tip, ConfigEntry<bool> entry, ConfigEntry<bool> also)
        {
            // The same reason as in the three-entry overload: without this check, Also would be
            // set on the previous row.
            if (entry == null) return;
            Toggle(name, tip, entry);
            rows[rows.Count - 1].Also = also;
        }

        private static void Choice(string name, string tip, ConfigEntry<int> entry, string[] options)
        {
            // Options need at least one name, since the clamps elsewhere use Options.Length - 1 as
            // the upper bound.
            if (entry == null || options == null || options.Length == 0) return;
            rows.Add(new Row { Key = "UCPP_SET_" + rows.Count.ToString(), Name = name, Tip = tip, Choice = entry, Options = options });
        }

        /// <summary>
        /// Percent only sets the display; the entry always stores the raw value between min and
        /// max.
        /// </summary>
        private static void Slider(string name, string tip, ConfigEntry<float> entry, float min, float max, bool percent)
        {
            if (entry == null) return;
            rows.Add(new Row { Key = "UCPP_SET_" + rows.Count.ToString(), Name = name, Tip = tip, Slider = entry, Min = min, Max = max, Percent = percent });
        }

        // the rows' labels and tips go into every language of the game's own localizer
        private static void AddPhrases()
        {
            try
            {
                // m_localization is a static field, hence GetValue(null). It is read as a
                // dictionary of languages, and anything not found or of another type ends the
                // method quietly.
                IDictionary languages = AccessTools.Field(typeof(Localizer), "m_localization")?.GetValue(null) as IDictionary;
                if (languages == null) return;
                foreach (object o in languages.Values)
                {
                    // Each language's table is expected to be a string-to-string dictionary; other
                    // values are skipped.
                    Dictionary<string, string> phrases = o as Dictionary<string, string>;
                    if (phrases == null) continue;
                    // The tab's own label key. Label also writes "UC++" straight into the tab's
                    // texts.
                    phrases["UCPP_TAB"] = "UC++";
                    foreach (Row r in rows)
                    {
                        // The same text goes into every language's table, translated by MC_Lang
                        // rather than per table. Group heads get their current open or closed
                        // label, which is why AddPhrases runs again on every opening.
                        phrases[r.Key] = r.GroupHead ? GroupLabel(r)
                            : r.Raw != null ? "——  " + MC_Lang.T(r.Raw) + "  ——"
                            : MC_Lang.T(r.Name);
                        // The tooltip key matches the toolTip field Build set on the instance.
                        phrases[r.Key + "_TIP"] = TipOf(r);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure leaves the tables as they were; AfterAwake and BeforeGetSettings carry
                // on after it.
                Debug.LogWarning("UC++ : settings labels: " + ex.Message);
            }
        }

        // the instances show the config entries' current values
        private static void Refresh()
        {
            // Runs on every opening of the tab, so values changed elsewhere since the last opening
            // (the config file, other code) show on the page.
            foreach (Row r in rows)
            {
                if (r.Slider != null)
                    r.Instance.currentSliderValue = Mathf.Clamp(r.Slider.Value, r.Min, r.Max);
                else if (r.Toggle != null)
                    r.Instance.currentValue = r.Toggle.Value || (r.Also != null && r.Also.Value) || (r.Also2 != null && r.Also2.Value) ? 1 : 0;
                else if (r.Choice != null)
                    r.Instance.currentValue = Mathf.Clamp(r.Choice.Value, 0, r.Options.Length - 1);
                else if (r.GroupHead)
                    r.Instance.currentValue = groupOpen[r.Group] ? 1 : 0;
            }
        }

        // copy the game's last tab and dot into a seventh tab
        private static void AfterAwake(SettingsHandler __instance)
        {
            try
            {
                // Build and AddPhrases come first, so the rows and their labels exist before the
                // tab can be clicked.
                Build();
                AddPhrases();
                handlerRef = __instance;
                // These private fields are read by reflection. A missing field throws here and is
                // caught below, which leaves the menu without the tab.
                UnityEngine.UI.Toggle lastTab = F_tabTwitch.GetValue(__instance) as UnityEngine.UI.Toggle;
                UnityEngine.UI.Toggle[] topButtons = F_topButtons.GetValue(__instance) as UnityEngine.UI.Toggle[];
                List<GameObject> dots = F_dots.GetValue(__instance) as List<GameObject>;
                // The copy relies on exactly six top buttons and at least one dot. Anything else
                // means the menu's layout is not the one this code expects, so no tab is added.
                if (lastTab == null || topButtons == null || topButtons.Length != 6 || dots == null || dots.Count == 0)
                {
                    Debug.LogWarning("UC++ : settings menu layout changed; no UC++ tab added");
                    return;
                }
                Transform parent = lastTab.transform.parent;
                // The copies go under the same parent as the last tab, so they share its layout
                // and scale.
                GameObject dot = UnityEngine.Object.Instantiate(dots[dots.Count - 1], parent);
                dot.name = "UCPP_Dot";
                UnityEngine.UI.Toggle tab = UnityEngine.Object.Instantiate(lastTab, parent);
                tab.name = "UCPP_Tab";
                // Clearing the copy's listeners keeps it from doing what the original tab did when
                // clicked.
                tab.onValueChanged.RemoveAllListeners();
                // Starts unselected and without firing the change event.
                tab.SetIsOnWithoutNotify(false);
                // Dot first, then tab, right after the last tab. With the last tab at sibling 11,
                // the dot becomes 12 and the tab 13.
                int index = lastTab.transform.GetSiblingIndex();
                dot.transform.SetSiblingIndex(index + 1);
                tab.transform.SetSiblingIndex(index + 2);
                // A layout group places the copies itself; without one they would sit exactly on
                // top of the originals.
                if (parent.GetComponent<LayoutGroup>() == null)
                {
                    // no layout group: place them one step further along
                    RectTransform lastRect = lastTab.GetComponent<RectTransform>();
                    RectTransform prevRect = topButtons[4].GetComponent<RectTransform>();
                    // The step is the gap between the fifth top button and the last tab. With
                    // these at x = 400 and x = 520, the step is 120 and the copy lands at x = 640.
                    Vector2 step = lastRect.anchoredPosition - prevRect.anchoredPosition;
                    tab.GetComponent<RectTransform>().anchoredPosition = lastRect.anchoredPosition + step;
                    RectTransform lastDot = dots[dots.Count - 1].GetComponent<RectTransform>();
                    // The dot moves by the same step from the last dot, so it keeps the same
                    // offset from its tab.
                    dot.GetComponent<RectTransform>().anchoredPosition = lastDot.anchoredPosition + step;
                }
                // Destroyed tabs from earlier menus compare equal to null in Unity and are
                // dropped, so the list holds only live tabs.
                tabs.RemoveAll(t => t == null);
                tabs.Add(tab);
                Label(tab);
                // A new array of seven: the six existing buttons, then the copy at index 6. The
                // handler's field is pointed at it.
                UnityEngine.UI.Toggle[] buttons = new UnityEngine.UI.Toggle[7];
                Array.Copy(topButtons, buttons, 6);
                buttons[TabIndex] = tab;
                F_topButtons.SetValue(__instance, buttons);
                if (F_jiggles != null)
                {
                    // If this field is missing or empty the jiggle step is skipped. If the copy
                    // has no UIScaleJiggle, slot 6 stays null.
                    UIScaleJiggle[] jiggles = F_jiggles.GetValue(__instance) as UIScaleJiggle[];
                    if (jiggles != null)
                    {
                        UIScaleJiggle[] more = new UIScaleJiggle[7];
                        // Copies at most six jiggles, so a longer array still fits into the seven
                        // slots with the copy's jiggle at index 6.
                        Array.Copy(jiggles, more, Mathf.Min(jiggles.Length, 6));
                        more[TabIndex] = tab.GetComponent<UIScaleJiggle>();
                        F_jiggles.SetValue(__instance, more);
                    }
                }
                // The dots list is the handler's own object, so adding here extends the handler's
                // list in place.
                dots.Add(dot);
                SettingsHandler handler = __instance;
                // Only turning the tab on opens the page; turning it off does nothing here.
                tab.onValueChanged.AddListener(on =>
                {
                    if (on) M_open.Invoke(handler, new object[] { TabIndex });
                });
                MC_Log.Info("UC++ : added the UC++ tab to the settings menu");
            }
            catch (Exception ex)
            {
                Debug.LogWarning("UC++ : could not add the settings tab: " + ex);
            }
        }

        // the copied tab reads "UC++" in every text it has
        private static void Label(UnityEngine.UI.Toggle tab)
        {
            // Takes a null tab, since entries in tabs can be destroyed objects.
            if (tab == null) return;
            // Inactive children are included (the true argument), so texts hidden at this moment
            // are relabelled too. Turning localisation off stops LocalizeText from writing the
            // copied tab's original text back.
            foreach (LocalizeText lt in tab.GetComponentsInChildren<LocalizeText>(true))
            {
                lt.Localized = false;
                lt.LocaleID = "UC++";
            }
            // Only texts that differ are written, both TextMeshPro and legacy UI Text.
            foreach (TMP_Text t in tab.GetComponentsInChildren<TMP_Text>(true))
                if (t.text != "UC++") t.text = "UC++";
            foreach (Text t in tab.GetComponentsInChildren<Text>(true))
                if (t.text != "UC++") t.text = "UC++";
        }

        /// <summary>
        /// Relabels every live, active tab. Destroyed tabs compare equal to null and are skipped.
        /// </summary>
        public static void KeepLabels()
        {
            foreach (UnityEngine.UI.Toggle t in tabs)
                if (t != null && t.isActiveAndEnabled) Label(t);
        }

        // the UC++ tab's page: the visible rows, with their current values
        private static bool BeforeGetSettings(int tabID, ref SettingsInstance[] __result)
        {
            try
            {
                // Runs for every tab the menu asks for, so the copied tabs read "UC++" whichever
                // page is opened.
                foreach (UnityEngine.UI.Toggle t in tabs) Label(t);
                // True lets the game's own method fill pages for the other six tabs.
                if (tabID != TabIndex) return true;
                // Build and AddPhrases also run here for a tab that somehow opens before
                // AfterAwake built anything. AddPhrases then refreshes the group head labels, and
                // Refresh loads the current values.
                Build();
                AddPhrases();
                Refresh();
                // The page gets only the heads and the rows of open groups.
                __result = Visible();
                return false;
            }
            catch (Exception ex)
            {
                MC_PatchGuard.Fail("MC_SettingsTab.BeforeGetSettings", ex);
                // After a failure, true lets the game's method build the page instead.
                return true;
            }
        }

        // write-through of a changed row to its config entry
        private static void AfterUpdateValue(MenuSettingsButton __instance)
        {
            // Does nothing until Build has made the rows, so buttons on the game's own tabs pass
            // through.
            if (rows == null || __instance == null) return;
            try
            {
                // A linear search by reference. Only the row owning this instance reacts, and rows
                // of the game's tabs match nothing.
                SettingsInstance inst = __instance.settingsInstance;
                foreach (Row r in rows)
                {
                    if (r.Instance != inst) continue;
                    if (r.Slider != null)
                        r.Slider.Value = inst.currentSliderValue;
                    else if (r.Toggle != null)
                    {
                        // Option 1 means On. All linked entries get the same value, as in the
                        // instance's change handler.
                        r.Toggle.Value = inst.currentValue == 1;
                        if (r.Also != null) r.Also.Value = inst.currentValue == 1;
                        if (r.Also2 != null) r.Also2.Value = inst.currentValue == 1;
                    }
                    else if (r.Choice != null)
                        r.Choice.Value = inst.currentValue;
                    else if (r.GroupHead)
                        SetGroup(r.Group, inst.currentValue == 1);
                }
            }
            catch (Exception ex)
            {
                MC_PatchGuard.Fail("MC_SettingsTab.AfterUpdateValue", ex);
            }
        }

        /// <summary>
        /// These are looked up once when the class is first used. AccessTools returns null for a
        /// missing member; F_jiggles and F_percent are null-checked where they are used.
        /// </summary>
        private static readonly FieldInfo F_tabTwitch = AccessTools.Field(typeof(SettingsHandler), "m_tabTwitch");
        private static readonly FieldInfo F_topButtons = AccessTools.Field(typeof(SettingsHandler), "m_topButtons");
        private static readonly FieldInfo F_jiggles = AccessTools.Field(typeof(SettingsHandler), "m_topButtonsScaleJiggles");
        private static readonly FieldInfo F_dots = AccessTools.Field(typeof(SettingsHandler), "m_dots");
        /// <summary>
        /// The int overload, which takes the tab index; Reopen and the copied tab's listener both
        /// invoke it.
        /// </summary>
        private static readonly MethodInfo M_open = AccessTools.Method(typeof(SettingsHandler), "OpenSettingsMenu", new Type[] { typeof(int) });
        private static readonly FieldInfo F_percent = AccessTools.Field(typeof(SettingsInstance), "m_displayPercentage");
        /// <summary>
        /// One name per group number from GroupOf, 0 to 8. Organise makes one head for each, so the
        /// order here is the order of groups on the page.
        /// </summary>
        private static readonly string[] GroupNames = new string[]
        {
            "Visuals and sound", "Effects and looks", "Combat", "Beams and domains", "Series specials",
            "Arena", "Performance", "Editor and units", "Debug and experimental"
        };
        /// <summary>
        /// Open or closed per group, indexed like GroupNames. It is static, so groups stay open
        /// across menu openings within a session.
        /// </summary>
        private static readonly bool[] groupOpen = new bool[9];
        /// <summary>
        /// Every copied tab made so far, one per Awake that added a tab. Label and KeepLabels go
        /// through it.
        /// </summary>
        private static readonly List<UnityEngine.UI.Toggle> tabs = new List<UnityEngine.UI.Toggle>();

        /// <summary>
        /// One line on the UC++ page. Exactly one of Slider, Choice, Toggle, Header or GroupHead
        /// decides its kind.
        /// </summary>
        private class Row
        {
            /// <summary>
            /// The localizer key for the label; the tooltip uses Key + "_TIP".
            /// </summary>
            public string Key;
            /// <summary>
            /// The untranslated label. Headers also carry the dashes, and group heads hold a
            /// GroupNames entry.
            /// </summary>
            public string Name;
            public string Tip;
            public ConfigEntry<bool> Toggle;
            /// <summary>
            /// Also and Also2 are entries that follow Toggle: they are written with the same value
            /// and shown as On when any is on.
            /// </summary>
            public ConfigEntry<bool> Also;
            public ConfigEntry<bool> Also2;
            public ConfigEntry<float> Slider;
            public ConfigEntry<int> Choice;
            /// <summary>
            /// The untranslated option names for a Choice row; the entry stores an index into them.
            /// </summary>
            public string[] Options;
            /// <summary>
            /// Min and Max bound a slider's value in the entry's own units; Percent only sets the
            /// display.
            /// </summary>
            public float Min;
            public float Max;
            public bool Percent;
            /// <summary>
            /// The game's instance made for this row in Build.
            /// </summary>
            public SettingsInstance Instance;
            public bool Header;
            /// <summary>
            /// A header's name without dashes, used by GroupOf and AddPhrases.
            /// </summary>
            public string Raw;
            public bool GroupHead;
            /// <summary>
            /// For group heads: the number of non-header rows in the group, shown in brackets.
            /// </summary>
            public int Count;
            /// <summary>
            /// -1 until Organise gives every row a group from 0 to 8.
            /// </summary>
            public int Group = -1;
        }
    }
}
