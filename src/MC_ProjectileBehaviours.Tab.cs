/*
 * Defines the row data for the projectile editor's Behaviours tab and holds the help text shown
 * for each behaviour. Each row definition holds a key, a display label, the behaviour's component
 * type, an optional game behaviour it depends on, a flag for whether it acts on impact, tooltip
 * text, and a list of field definitions. Each field definition gives an editor key, an asset kind,
 * a widget type, a caption and an options string. Two static arrays are built when the type
 * initializes: BaseDefs joins four definition groups, and Defs places one group before BaseDefs
 * and one after it. Descs is a dictionary from short behaviour keys to tooltip sentences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Serialization;
using Unity.Entities;
using UnityEngine;
using GarneNo.Fields;
using UnityEngine.UI;
using InControl;

namespace GarneNo
{
    // The Behaviours tab for the projectile editor. Each projectile behaviour is one row:
    // enable checkbox + value box(es).
    public static partial class MC_ProjectileBehaviours
    {
        // A field shown in a row's value section.
        private class FieldDef
        {
            /// <summary>
            /// Plain string, so the compiler cannot check it. A misspelt key stays a valid value
            /// here and only fails wherever the key is looked up.
            /// </summary>
            public string Field;                 // editor key
            /// <summary>
            /// The initializer sets this to AssetType.PROJECTILE on every new instance. A
            /// definition only needs to set Asset when it wants a different AssetType; object
            /// initializers that leave it out keep PROJECTILE.
            /// </summary>
            public AssetType Asset = AssetType.PROJECTILE;
            /// <summary>
            /// Chooses the kind of input control for this field. If a definition leaves it unset,
            /// it takes the default value of UI_FieldType, so every definition should set it
            /// explicitly.
            /// </summary>
            public UI_FieldType UiType;
            /// <summary>
            /// Caption for the field. Like the other string members of this class it has no
            /// initializer, so it is null unless a definition sets it.
            /// </summary>
            public string Label;
            /// <summary>
            /// Kept as a single unparsed string. Its format is whatever the reading code expects,
            /// so enum lists and number ranges must be written in that format. It is null when
            /// unset.
            /// </summary>
            public string Options;               // for enum lists / number ranges
        }

        // A row in the table.
        private class BehaviourDef
        {
            /// <summary>
            /// Row identifier. Descs uses short lowercase keys such as "wave" and "gatechance".
            /// Dictionary lookups with the default string comparer are case-sensitive and ordinal,
            /// so a key that differs here only in case or spelling finds no Descs entry.
            /// </summary>
            public string Key;                   // tag value
            /// <summary>
            /// Kept separate from Key, so changing the visible name leaves Key, and anything
            /// matched against Key, unchanged.
            /// </summary>
            public string Label;                 // display name
            /// <summary>
            /// Holds a System.Type, not a component instance, so each row describes a behaviour
            /// class rather than one object. It is null unless the definition sets it.
            /// </summary>
            public Type Type;                    // the projectile behaviour MonoBehaviour
            // Optional game behaviour this one needs.
            public Type Requires;
            /// <summary>
            /// Value fields for the row, in the order given. The array has no initializer and is
            /// null when a definition omits it. Code that loops over it has to handle null, or
            /// every definition has to supply at least an empty array.
            /// </summary>
            public FieldDef[] Fields;
            // Whether this behaviour acts on impact.
            public bool Impact;
            // Tooltip text shown for this row.
            public string Desc;
        }

        /// <summary>
        /// Built once, during static initialization, by passing four definition groups to Join in a
        /// fixed order. In C#, static field initializers in one part of a partial class run in
        /// textual order. BaseDefs therefore gets its value before Defs, on the next line, reads
        /// it. If Defs were moved above this line, it would read BaseDefs while it is still null.
        /// </summary>
        private static readonly BehaviourDef[] BaseDefs = Join(DefsOriginal(), DefsHits(), DefsMotion(), DefsEffects());
        /// <summary>
        /// Full row list. LeadDefs comes before BaseDefs and BuilderDefs after it, in the order
        /// they are passed to Join. BaseDefs stays available as its own array, apart from the lead
        /// and builder groups. Both arrays are readonly, so the references cannot be reassigned
        /// after initialization, though array elements could still be written. effectLabels and
        /// Descs are declared after this line, so they are still null while this initializer runs.
        /// </summary>
        private static readonly BehaviourDef[] Defs = Join(LeadDefs(), BaseDefs, BuilderDefs());

        // Friendly display names for game behaviours.
        private static readonly Dictionary<string, string> effectLabels = new Dictionary<string, string>();
        
        /// <summary>
        /// Tooltip text for each behaviour, keyed by the same kind of short lowercase string as
        /// BehaviourDef.Key. The collection initializer calls Add for each entry. A repeated key
        /// would throw during static initialization and make the whole class unusable, so each key
        /// must be unique. Lookups are case-sensitive. The texts follow fixed conventions: units
        /// are given in parentheses, such as (s), (m), (hp), (hp/s) and (deg/s). Ratios come with a
        /// worked example, such as 0.75 = 75% or 2 = doubles each second. Count limits are written
        /// as ranges, such as 1 to 10. The gating behaviours (gatetype, gatehurt, gatenth,
        /// gatechance) start with "Condition:" and describe when the other impact behaviours
        /// trigger. New entries should keep these conventions so tooltips read consistently.
        /// </summary>
        private static readonly Dictionary<string, string> Descs = new Dictionary<string, string>
        {
            { "wave", "Weaves side to side (or up and down) while flying. Amplitude is how far it swings (m); frequency is swings per second." },
            { "spin", "Makes the projectile model spin around while it flies. Each axis is a rotation speed in degrees per second; Local Axes spins around the projectile's own axes instead of the world's." },
            { "trail", "Draws a coloured streak behind the projectile. Width is how thick it is (m), length is how long it lingers (s); colour is red, green, blue from 0 to 1, and opacity 0 is invisible, 1 is solid." },
            { "boomerang", "Flies out in a curve, then turns around and comes back to the shooter, hitting things both ways. It turns back after the out distance (m) and vanishes on reaching the shooter or after the max flight time (s)." },
            { "rocket", "Starts slow, then after a delay (s) ignites and keeps speeding up (m/s gained every second) until it hits the top speed (m/s), trailing a flame. Ignore Gravity keeps it flying straight while boosting." },
            { "orbit", "Circles around the shooter at the given radius and height (m), hitting anything it touches, then flies off straight when the duration (s) ends. Speed is the spin around the shooter (deg/s); it can re-hit the same unit every Rehit seconds." },
            { "blink", "Vanishes and reappears further along its path at regular intervals (s), jumping the given distance (m) each time. The jump skips any hit check in between, so it can pass through things." },
            { "bounce", "Bounces off what it hits. Each bounce multiplies speed and damage by a random factor between the minimum and maximum (1 = unchanged, above 1 = stronger). Min Speed is the lowest speed it keeps after a bounce (m/s)." },
            { "stick", "Sticks into the unit it hits and rides along with it. Min Target Weight is the lightest body part it will stick to (mass); Hard Stick fixes it rigidly, otherwise Drag and Spring set how loosely it follows." },
            { "stickdmg", "While the projectile is stuck in a unit, keeps hurting it for the damage per second (hp/s), for up to the duration (s). Needs Stick Into Target to be enabled." },
            { "effect", "Applies a status effect, picked from the list, to every unit the projectile hits. Tick Affect Dead Units to also apply it to units that are already dead." },
            { "chain", "After hitting a unit, arcs to the nearest other enemy, up to the number of jumps, each within the jump range (m). Each jump deals damage (hp) and keeps a share of the last one (0.75 = 75%)." },
            { "well", "Where it lands, makes a field that drags units toward its centre for the duration (s) within the radius (m), pulling hardest in the middle. Negative strength throws them outward and up instead. Allies are only moved if ticked." },
            { "fuse", "On hit it stops and sticks (to the target if ticked), shows a pulsing warning ring, then explodes after the fuse time (s). Set the explosion damage (hp), radius (m) and push force." },
            { "zone", "Leaves a circular zone on the ground where it hits, lasting the duration (s). Enemies inside take damage per second (hp/s) and can get a status effect; allies inside are healed (hp/s)." },
            { "lifesteal", "Heals the shooter for a percentage of the damage this projectile deals (50 = half). Optionally it heals friendly units it touches by a fixed amount (hp) instead of hurting them." },
            { "summon", "Spawns the chosen unit on the shooter's team where the projectile lands (1 to 10 of them, spread slightly). Tick Only On First Hit to summon just once per shot." },
            { "speedchange", "Speeds up or slows down continuously in flight. The multiplier is applied every second (2 = doubles each second, 0.5 = halves), and speed always stays between the minimum and maximum (m/s)." },
            { "zigzag", "Swerves left and right in sharp turns while flying. Every turn-every seconds it changes heading by the turn angle (deg), alternating sides, so the path zigzags around the original line." },
            { "corkscrew", "Spirals around its flight line like a drill. Radius is how wide the spiral is (m); turns per second is how fast it winds round. It eases into the spiral over the first quarter second." },
            { "hover", "Flies briefly, freezes in mid-air, then dashes at the nearest enemy within range (m). Hover After is when it stops (s), Hover Time how long it waits (s), Strike Speed the dash speed (m/s)." },
            { "skydrop", "Climbs steeply for the climb time (s) at the climb speed (m/s), then dives onto the nearest enemy within range (m) at the drop speed (m/s)." },
            { "gravscale", "Rescales how much gravity pulls on the projectile: 1 is normal, 0 flies dead straight, above 1 drops faster, below 0 floats upward." },
            { "grow", "Smoothly changes the projectile's size in flight, from normal to the end size multiplier (2 = twice as big, 0.5 = half) over the given time (s)." },
            { "seekallies", "Instead of attacking, homes in on the most wounded friendly unit within range (m) below the health threshold and heals it by that many hit points on contact. The projectile is used up when it heals." },
            { "aim", "Once, after a short delay (s), re-aims at the nearest enemy within range (m), allowing for gravity and optionally for the target's movement, then keeps its speed. Makes shots nearly impossible to miss." },
            { "ring", "After the set time (s) it fires a flat ring of pieces in all directions, evenly spaced (1 to 40). Tilt raises the ring upward (deg). Pieces are copies unless you pick a projectile; the original can disappear." },
            { "bomber", "Drops a bomb below itself at regular intervals (s) while flying. Each bomb explodes for the set damage (hp) in the set radius (m); pick a projectile to drop instead and damage and radius are ignored." },
            { "turret", "Fires shots at the nearest enemy within range (m) at regular intervals (s) while it flies. Shots travel at the shot speed (m/s) and are copies of this projectile unless you pick another." },
            { "scorch", "Burns every enemy within the radius (m) around it as it flies, dealing the damage per second (hp/s) to each one while they stay close." },
            { "suck", "Pulls enemies within the radius (m) toward it while it flies, harder the closer they are. Negative strength pushes them away instead. Tick Affect Allies to move friendly units too." },
            { "plow", "Shoves aside and hurts each enemy it passes within the radius (m), once per unit. Force is how hard they are thrown away from its path; damage (hp) is dealt once to each." },
            { "trailzone", "Leaves a hazard patch on the ground behind it every interval (s). Each patch has a radius (m), lasts a set time (s), deals damage per second (hp/s) and can add a status effect. Skipped when it flies over 4 m up." },
            { "glow", "Makes the projectile light up its surroundings with a coloured point light. Brightness is the light strength, light range is how far it reaches (m)." },
            { "fizzle", "Ends the projectile after a set time (s) or distance travelled (m), whichever comes first; 0 turns a limit off. Optionally it blows up at that point (damage in hp, radius in m) instead of just vanishing." },
            { "warp", "Once, after the delay (s), teleports to just in front of the nearest enemy within range (m) and shoots straight at it. Appears This Far Away is how far in front of the target it reappears (m)." },
            { "explode", "Explodes where the projectile hits, hurting enemies within the radius (m) for the given damage (hp) and throwing them back with the given force. Pick an effect, or leave it empty for the default explosion. The Explosion Builder has more settings." },
            { "knock", "Knocks the enemy it hits away along the projectile's flight direction. Force is the push strength; Upward tilts the push upward (0 = flat, 1 = 45 degrees up)." },
            { "launch", "Throws the enemy it hits straight up into the air. Force is the strength of the launch." },
            { "harpoon", "Yanks the enemy it hits toward the shooter, with a small lift. Strength is the pull force, capped so a nearby target is not flung past the shooter." },
            { "grapple", "Pulls the shooter toward the spot the projectile hits (a unit or a wall), like a grappling hook. Strength is the pull force." },
            { "swap", "Swaps places between the shooter and the enemy hit. It only works if they are no further apart than the max distance (m)." },
            { "freeze", "Freezes the enemy it hits in place for the duration (s)." },
            { "fear", "Makes the enemy it hits run away from where the shot came from for the duration (s)." },
            { "shrink", "Shrinks the enemy it hits by a percentage of its size (limited to 5 to 90) for the duration (s), then it returns to normal." },
            { "charm", "Turns the enemy it hits to the shooter's side for the duration (s). Chance is the percent likelihood that each hit works (100 = always)." },
            { "slow", "Slows the enemy it hits by the given percent (50 = half speed) for the duration (s)." },
            { "weaken", "Weakens the enemy it hits, cutting its attack speed by the given percent (up to 95) for the duration (s)." },
            { "execute", "After the hit lands, instantly kills the enemy if its health has fallen to the given percent of its maximum or lower (20 = a fifth)." },
            { "percent", "Deals extra damage equal to a percent of the target's health, on top of the normal hit. Tick Of Current Health to use its remaining health instead of its maximum." },
            { "crit", "Each hit has a percent chance to be critical, which multiplies the projectile's damage (2.5 = two and a half times) and shows CRIT! over the target." },
            { "raise", "If the hit kills an enemy, it may rise again as an ally of the shooter after the delay (s), with the given percent of its maximum health. Chance is the percent likelihood." },
            { "killheal", "When the hit kills a unit, heals the shooter by the given amount (hp)." },
            { "frenzy", "Every enemy hit makes the shooter attack faster by the given percent, stacking up to the max stacks. The bonus lasts the given time (s) after the latest hit." },
            { "shieldally", "Hitting a friendly unit gives it a shield that cuts the damage it takes by the given percent for the duration (s). The projectile is used up on the ally." },
            { "smite", "A moment after hitting (delay, s), a lightning bolt strikes the spot and damages every enemy within the radius (m) for the given damage (hp)." },
            { "ricochet", "After hitting an enemy, turns toward the nearest enemy it has not hit yet within the jump range (m), up to the number of bounces, keeping a share of its damage each time (0.8 = 80%)." },
            { "mark", "Marks the enemy it hits so it takes the given percent extra on all damage it suffers (50 = half again as much) for the duration (s)." },
            { "bleed", "Makes the enemy it hits bleed, taking damage per second (hp/s) for the duration (s). With Stacks, repeated hits add separate wounds that add up; without it a new hit replaces the old one." },
            { "disarm", "Gives the enemy it hits a percent chance to drop everything it is holding, such as its weapon." },
            { "silence", "Stops the enemy it hits from using its special unit abilities for the duration (s)." },
            { "prop", "Places the chosen prop on the ground where it hits, scaled by the multiplier and frozen in place. It stays for the given time (s, 0 = forever). Tick Only On First Hit to place just one." },
            { "healburst", "On hit, heals every friendly unit within the radius (m) of the impact by the given amount (hp)." },
            { "levitate", "Lifts the enemy it hits off the ground for the duration (s) by pushing its whole body upward. Lift is the upward force; the default 13 is enough to float it up." },
            { "echo", "After hitting an enemy, repeats the damage as echoes (up to 10), one every delay (s), each dealing the given percent of the projectile's damage." },
            { "rain", "On hit, makes bombs (or copies of a chosen projectile) fall from the given height (m) at random points within the radius (m) of the impact, one every 0.12 s. Bombs deal the damage (hp) in a small blast." },
            { "sound", "Plays the chosen sound where the projectile hits. Tick Only When Hitting Units to stay quiet against walls and ground." },
            { "curveball", "Bends its path steadily to one side while flying, like a curveball. Curve is how fast it turns (deg/s); tick Curve Left to bend left instead of right." },
            { "stall", "Speeds up for the boost time (s), then stops dead in mid-air for the stall time (s), then drops. Acceleration is the speed gained each second." },
            { "spiralout", "Starts turning sharply and eases off, so it spirals outward into a widening curve. Turn speed is the starting turn rate (deg/s); widen is how quickly the turning relaxes (higher = wider spiral)." },
            { "snake", "Slithers side to side while gently steering toward the nearest enemy within range (m). Amplitude is the width of the weave (m), frequency is weaves per second, homing is the steering rate (deg/s)." },
            { "orbittarget", "Flies to the nearest enemy within range (m), circles it for the given number of turns at the orbit radius (m) and orbit speed (deg/s), then dives into it." },
            { "return", "Flies out, and after travelling the turn-back distance (m) heads back to the shooter at the return speed (m/s), hitting things on the way. It vanishes when it reaches the shooter." },
            { "skip", "When it comes down to the ground it bounces back up like a skipping stone, up to the number of skips, keeping a share of its speed each time (0.7 = 70%)." },
            { "burrow", "After the delay (s) it turns invisible and tunnels underground toward the nearest enemy within range (m) at the dig speed (m/s), then bursts up beneath it at the erupt speed (m/s)." },
            { "lob", "At launch, aims a high arcing throw at the nearest enemy within range (m), like a mortar. Arc height is how far above the start the shot peaks (m)." },
            { "delayed", "Freezes in mid-air where it was fired for the hold time (s), then shoots at the nearest enemy within range (m) at the launch speed (m/s), or straight on if none. Launch speed 0 keeps its original speed." },
            { "followaim", "Steers toward the shooter's current target while it flies, so it can be guided after firing. Turn speed is how fast it can change direction (deg/s)." },
            { "formation", "On launch, fires extra copies of itself alongside, in a line or a V shape (1 to 10 copies). Spacing is the gap between them (m)." },
            { "mirror", "On launch, spawns harmless decoy copies beside the projectile (1 to 6) that look the same but deal no damage and have no effects. Offset is the gap between them (m)." },
            { "invisible", "Hides the projectile while it flies, so it cannot be seen coming. It shows again once it has hit something." },
            { "phaseshield", "Lets the projectile slip past enemy shields and blocks instead of being stopped by them, and its on-hit effects still trigger against armour." },
            { "deflect", "Knocks enemy projectiles that come within the radius (m) out of the air, scattering them upward and ending their flight." },
            { "intercept", "Steers toward the nearest enemy projectile within range (m) and destroys both it and itself on contact. Turn speed is how sharply it can curve (deg/s)." },
            { "magnetic", "Pulls the weapons held by enemies within the radius (m) toward the projectile, tugging them out of reach. Strength is the pull force." },
            { "absorb", "Swallows enemy projectiles that come within the radius (m). Each one makes it bigger by the grow share (0.15 = 15%) and raises its damage by the given percent." },
            { "clonedist", "Every set number of metres it flies, fires off a copy at an angle, alternating left and right (spread, deg), up to the max clones. Copies do not clone again." },
            { "seekstrong", "Steers toward the enemy with the most current health within range (m). Turn speed is how sharply it can curve (deg/s)." },
            { "seekweak", "Steers toward the enemy with the least current health within range (m). Turn speed is how sharply it can curve (deg/s)." },
            { "seekbig", "Steers toward the biggest enemy within range (m), judged by maximum health times body height. Turn speed is how sharply it can curve (deg/s)." },
            { "boostallies", "Gives a speed boost to each friendly unit it passes within the radius (m), by the given percent for the duration (s). Each unit is boosted once per shot." },
            { "lighttrail", "Draws a glowing line along the ground under its path (visual only). A new segment appears every interval (s) and each one fades after the lasts time (s)." },
            { "smoketrail", "Drops patches of smoke on the ground as it flies, one every interval (s). Enemies standing in a patch (radius, m) are slowed by the given percent while it lasts (s)." },
            { "icetrail", "Drops patches of ice on the ground as it flies, one every interval (s). Enemies standing in a patch (radius, m) are slowed by the given percent while it lasts (s)." },
            { "spinup", "The longer it flies, the faster it spins and the harder it hits. Damage grows by the given percent of its base damage per second of flight, up to the max bonus." },
            { "gravflip", "After a delay (s), gravity is reversed for the flip time (s), so the projectile is pulled upward instead of down, then gravity goes back to normal." },
            { "stutter", "Alternates between flying and freezing in mid-air: it moves for the move time (s), pauses for the pause time (s), and repeats, giving a jerky stop-start flight." },
            { "loop", "After a delay (s) it flies one full vertical loop, taking the loop time (s) to complete the circle, then carries on in its original direction." },
            { "swarm", "After the delay (s) it breaks into several smaller homing minis (1 to 20) that fan out and chase enemies. Minis are scaled by the size multiplier; together they deal about twice the original damage." },
            { "lightningstep", "Jumps forward in lightning-like steps: every interval (s) it teleports ahead by the step length (m), stopping short of walls, and leaves a bolt behind." },
            { "pendulum", "Swings its heading left and right like a pendulum. Swing is the largest angle either side of straight (deg); period is the time for one full back-and-forth (s)." },
            { "mine", "Flies for the stop time (s), then hangs in mid-air like a mine. When an enemy comes within the trigger range (m) it darts at it at the dart speed (m/s); after the max wait (s) it launches anyway." },
            { "wind", "Pushes the projectile sideways like a constant wind. The three numbers are the speed added every second along each world axis (m/s per s)." },
            { "chaosblink", "Randomly jumps a short way every interval (s), mostly sideways, by up to the jump size (m), making its path erratic and hard to dodge." },
            { "afterimages", "Leaves short faint streaks behind it as it flies (visual only): a new one every interval (s), each fading out over the fade time (s)." },
            { "laser", "Locks the projectile to its launch velocity, so gravity and other pushes cannot bend its path. It flies dead straight at constant speed, like a laser." },
            { "yoyo", "Flies out to the distance (m), then snaps back to where it started at the given speed (m/s), and repeats for the number of throws, hitting things each way. It vanishes after the last return." },
            { "leech", "Drains every enemy within the radius (m) around it as it flies, dealing the drain per second (hp/s) to each and healing the shooter by the same amount." },
            { "crossfire", "At launch it splits into two shots that start apart and veer toward each other by the angle (deg), crossing paths. The original is replaced." },
            { "clash", "Lets this shot collide with enemy projectiles that come within the hit radius (m). The one with clearly more damage breaks the other and flies on weakened; similar damage cancels both." },
            { "chargeshot", "The longer the shooter waited since its last shot, the bigger and stronger this one is. Waiting the full charge time (s) gives the max bonus damage (%) and the max size multiplier." },
            { "leadhoming", "Homing that aims where the nearest enemy will be rather than where it is, allowing for its movement and gravity. Turn speed is how sharply it steers (deg/s); range (m) is how far it looks." },
            { "releasesplit", "When a held shot (such as Delayed Launch or Hover Then Strike) is let go, it bursts into a fan of copies spread from minus to plus the spread angle (deg). Keep Original lets the first shot fly on as well." },
            { "holdglow", "While a held shot waits in mid-air it swells and glows. After the full charge time (s) it reaches the max size multiplier and the max bonus damage (%), and keeps both when launched. Needs a behaviour that holds the shot." },
            { "portal", "When an enemy comes within the opens-within distance (m), it vanishes into a portal and reappears the exit distance (m) behind that enemy, then flies back at it. Range (m) is how far it looks for targets." },
            { "airwell", "After the stop time (s) it hangs in mid-air as a black hole for the duration (s), pulling enemies within the radius (m) toward it and damaging them (hp/s). Then it flies on, or collapses and disappears." },
            { "stickybomb", "Sticks a blinking charge onto the enemy it hits, which explodes after the fuse time (s), dealing damage (hp) to enemies within the radius (m)." },
            { "shieldbreak", "Deals extra damage, as a percent of its own damage, to enemies holding a shield or with damage reduction or armour. Goes Through Shields also lets it pass shields and blocks." },
            { "distdmg", "Hits harder the further the shot has travelled. Each metre flown adds the given percent of its base damage, up to the max bonus." },
            { "pointblank", "Extra damage when the shooter is close to the target: the full bonus (% of base damage) within the first distance (m), fading to nothing at the second distance (m)." },
            { "armourbreak", "Each hit makes the enemy take more damage from everything, permanently, by the given percent per hit, building up to the max percent." },
            { "headshot", "Deals extra damage, as a percent of the projectile's damage, when it hits an enemy's head or neck." },
            { "backstab", "Deals extra damage, as a percent of the projectile's damage, when it hits an enemy from behind (the shot travels the same way the enemy is facing)." },
            { "overkill", "When a hit kills with damage to spare, the leftover damage is split between other enemies within the radius (m) of the victim." },
            { "shrapnel", "On impact, shards fly out in a cone in front of it. Enemies within the length (m) and inside the cone angle (deg) of the shot's direction take damage (hp) each. Shards only sets how many streaks are shown." },
            { "curse", "Curses the enemy it hits: for the duration (s), every time it attacks it hurts itself for the given damage (hp)." },
            { "burn", "Sets the enemy it hits on fire, taking damage per second (hp/s) for the duration (s). The fire can spread to up to two other enemies within the spread radius (m), and on once more from them." },
            { "poisoncloud", "Leaves a poison cloud on the ground where it hits. Enemies inside the radius (m) take damage per second (hp/s) until the duration (s) ends." },
            { "acid", "Corrodes the enemy it hits: for the duration (s) it attacks slower by the given percent and takes damage per second (hp/s)." },
            { "implode", "On hit, drags enemies within the radius (m) toward the impact, then after the pop time (s) explodes for the given damage (hp). The blast covers 70% of the pull radius." },
            { "pin", "Pins the enemy it hits in place for the duration (s), so it cannot move." },
            { "knockdown", "Topples the enemy it hits: its upper body is thrown along the shot and its lower body the other way, and it is briefly slowed. Force is the push strength." },
            { "stun", "Stuns the enemy it hits for the duration (s): it almost stops moving and attacking." },
            { "blind", "Blinds the enemy it hits for the duration (s), cutting its movement and attack speed." },
            { "confuse", "Confuses the enemy it hits for the duration (s), so it fights for the shooter's side and attacks its own friends." },
            { "taunt", "On hit, enemies within the radius (m) are tugged toward the shooter for the duration (s). Pull is how hard they are dragged." },
            { "root", "Roots the enemy it hits to the spot for the duration (s): it cannot move but can still attack." },
            { "sleep", "Puts the enemy it hits to sleep: it barely moves or attacks until the max duration (s) runs out or it takes any damage, which wakes it." },
            { "polymorph", "Turns the enemy it hits into the chosen unit for the duration (s), then back again. If no unit is picked it shrinks and weakens the enemy instead." },
            { "sizeswap", "Shrinks the enemy it hits and makes the shooter grow by the same percent (5 to 80) for the duration (s)." },
            { "pushline", "On hit, shoves enemies within the radius (m) sideways so they end up lined up along the shot's path. Force is the push strength." },
            { "tether", "Ties the enemy it hits to the shooter with a rope for the duration (s). If it gets further than the rope length (m) it is dragged back." },
            { "tpshooter", "Teleports the shooter to where the projectile lands. Tick Only When Hitting Units to ignore walls and ground." },
            { "recall", "Marks the spot where it hits; after the recall time (s) the shooter is teleported back to that spot." },
            { "healarrow", "Heals the friendly unit it hits by the given amount (hp) instead of harming it, and is used up." },
            { "reviveimpact", "Where it lands, revives fallen allies within the radius (m), up to the count, bringing them back with the given percent of their maximum health." },
            { "stealbuff", "Takes the positive effects (buffs) from the enemy it hits and gives them to the shooter for the keep-for time (s)." },
            { "cdrefund", "Each enemy it hits shortens the shooter's ability cooldowns by the given number of seconds." },
            { "reload", "Each enemy hit makes the shooter attack faster by the given percent for the duration (s)." },
            { "spawnturret", "Places a turret on the ground where it hits. For the lasts time (s) it fires at the nearest enemy within range (m) every interval (s), dealing damage (hp) per shot, or shooting a chosen projectile instead." },
            { "trap", "Places a mine on the ground where it lands. When an enemy comes within the trigger radius (m) it explodes for the given damage (hp); if never triggered it disappears after the lasts time (s)." },
            { "coverwall", "Raises a solid wall from the ground where it hits, across the shot's path. It stands for the lasts time (s), then sinks away. Width and height are in metres." },
            { "totem", "Places a healing totem on the ground where it hits. For the lasts time (s) it heals friendly units within the radius (m) by the given amount per second (hp/s)." },
            { "summonkill", "When the hit kills an enemy, spawns units on the shooter's side at that spot: the chosen unit, or a copy of the victim if none is picked (1 to 10)." },
            { "bounty", "Each kill gives the shooter a stacking bonus to attack speed and movement speed (percent per kill), up to the max stacks. The stacks reset if no kill happens within the duration (s)." },
            { "shake", "Shakes the camera when the projectile hits, at the given strength for the duration (s)." },
            { "slowmo", "When the hit kills a unit, slows the whole game to the given speed (0.3 = 30%) for the duration in real seconds. Only one slow motion runs at a time." },
            { "flash", "Flashes the unit it hits in the chosen colour for the duration (s)." },
            { "numbers", "Shows the projectile's damage as a floating number over the unit it hits, in the chosen colour." },
            { "hitsounds", "Plays one sound when the projectile hits a unit and another when it hits the ground or a wall." },
            { "confetti", "Bursts into confetti where it hits (1 to 300 pieces). Tick Fireworks for a faster, higher spray." },
            { "scorchmark", "Leaves a dark burn mark on the ground at the impact point, of the given radius (m), which disappears after the lasts time (s)." },
            { "gatetype", "Condition: the other impact behaviours on this projectile only trigger when the target is ranged (carries a ranged weapon) or melee, depending on which box is ticked." },
            { "gatehurt", "Condition: the other impact behaviours on this projectile only trigger while the shooter's health is at or below the given percent of its maximum." },
            { "gatenth", "Condition: the other impact behaviours on this projectile only trigger on every Nth shot the shooter fires (3 = every third shot)." },
            { "gatechance", "Condition: each hit has only the given percent chance of triggering the other impact behaviours on this projectile." }
        };
    }
}
