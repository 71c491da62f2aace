/*
 * Defines a fixed catalogue of named projectile setups, each a list of behaviour keys paired with
 * argument strings. B builds one key and its arguments, Preset gathers a name, a description and
 * those pairs in the order given, and All holds every preset. Names turns All into a list for a
 * picker, with a "(choose)" entry ahead of the presets. Nothing here parses or checks the argument
 * strings; they are kept exactly as written for whatever reads the presets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Ready-made sets of projectile behaviours for common effects.
    /// </summary>
    public static class MC_ProjectilePresets
    {
        /// <summary>
        /// Plain holder for one preset. Its fields are public and writable, and each preset in All
        /// is a single shared instance, so changing one changes it for every later reader of All.
        /// </summary>
        public class Preset
        {
            /// <summary>
            /// Display name; it is also the text that Names lists for this preset.
            /// </summary>
            public string Name;
            /// <summary>
            /// Short free-text description of what the preset does, not read by any code here.
            /// </summary>
            public string Desc;
            /// <summary>
            /// Pairs of behaviour key and argument strings, in the order given to the constructor.
            /// Arguments are mostly "name=value" text such as "radius=5", colours are three
            /// comma-separated numbers like "1,0.5,0.1", and some keys such as "_speed" take a bare
            /// number instead.
            /// </summary>
            public List<KeyValuePair<string, string[]>> Behaviours = new List<KeyValuePair<string, string[]>>();
            /// <summary>
            /// Because behaviours is a params array, a call with no pairs gives an empty list;
            /// passing null explicitly would make AddRange throw an ArgumentNullException.
            /// </summary>
            public Preset(string name, string desc, params KeyValuePair<string, string[]>[] behaviours)
            {
                // AddRange keeps the pairs in argument order, so the list reads the same way as
                // the entry written in All.
                Name = name; Desc = desc; Behaviours.AddRange(behaviours);
            }
        }

        /// <summary>
        /// Shorthand used by every entry in All so each behaviour fits on one line. With no values,
        /// as in B("laser"), the params array is empty rather than null, so readers can loop over
        /// it without a null check.
        /// </summary>
        public static KeyValuePair<string, string[]> B(string key, params string[] values)
        {
            return new KeyValuePair<string, string[]>(key, values);
        }

        /// <summary>
        /// Built fresh on every read, so it always matches the current contents of All, but each
        /// call allocates a new list and array.
        /// </summary>
        public static string[] Names
        {
            get
            {
                // The placeholder takes index 0, so entry i of the result names All[i - 1]:
                // Names[1] is "Sniper", the preset at All[0]. With the thirty presets listed below
                // the array has thirty-one entries.
                List<string> names = new List<string> { "(choose)" };
                // Names are not checked for uniqueness, so two presets with the same name would
                // both appear and only their position would tell them apart.
                foreach (Preset p in All) names.Add(p.Name);
                // The array is a new copy each time, so a caller may change it without affecting
                // All or later reads.
                return names.ToArray();
            }
        }

        /// <summary>
        /// Every preset is built once, when the class is first used, and the list order is the
        /// order Names shows. The same key can appear in many presets with different arguments:
        /// glow, for example, carries its own colour, intensity and range in each. Keys are not
        /// checked against any list of known behaviours here, so a misspelt key or argument name is
        /// stored as written.
        /// </summary>
        public static readonly List<Preset> All = new List<Preset>
        {
            new Preset("Sniper", "Very fast, flat, lands on the head and hurts more from far away.",
                B("_speed", "200"), B("_gravity", "1"), B("laser"), B("distdmg", "bonusPerMetre=4", "maxBonus=200"),
                B("headshot", "bonus=150"), B("trail", "width=0.05", "length=0.25", "colour=1,1,0.85")),
            new Preset("Shotgun", "Bursts into pellets right away and hits hard up close.",
                B("split", "delay=0.02", "count=8", "spread=10", "removeOriginal=true"),
                B("pointblank", "fullWithin=3", "noneBeyond=12", "bonus=150"), B("knock", "force=12", "upward=0.2")),
            new Preset("Artillery", "A high mortar arc that blows up a wide area and shakes the screen.",
                B("lob", "arcHeight=14", "range=80"), B("explode", "damage=90", "radius=5", "force=700"),
                B("shake", "amount=0.3", "duration=0.3"), B("scorchmark", "radius=2.5", "lasts=10")),
            new Preset("Magic Missile", "Glowing homing bolt that leads its target.",
                B("leadhoming", "turnSpeed=300", "range=60"), B("glow", "colour=0.6,0.4,1", "intensity=3", "range=4"),
                B("afterimages", "interval=0.04", "fade=0.25", "colour=0.6,0.4,1")),
            new Preset("Fireball", "Burning orb that explodes and sets enemies alight.",
                B("glow", "colour=1,0.5,0.1", "intensity=3", "range=5"), B("explode", "damage=60", "radius=3"),
                B("burn", "damagePerSecond=12", "duration=5", "spreadRadius=3"), B("trail", "width=0.3", "length=0.4", "colour=1,0.45,0.1")),
            new Preset("Frost Bolt", "Freezes what it hits and leaves an icy trail.",
                B("freeze", "duration=2"), B("icetrail"), B("glow", "colour=0.6,0.9,1", "intensity=2", "range=4")),
            new Preset("Lightning Bolt", "Crackling shot that chains between enemies.",
                B("lightningstep", "interval=0.12", "stepDistance=4"), B("chain", "jumps=5", "range=8", "damage=40"),
                B("glow", "colour=0.7,0.85,1", "intensity=3", "range=4")),
            new Preset("Poison Dart", "Small dart that bleeds the target and leaves a poison cloud.",
                B("_speed", "90"), B("bleed", "damagePerSecond=8", "duration=6"), B("poisoncloud", "radius=2.5", "duration=4", "damagePerSecond=12")),
            new Preset("Rocket", "Speeds up in flight, flies straight and explodes.",
                B("rocket", "delay=0.15", "acceleration=90", "maxSpeed=160"), B("explode", "damage=80", "radius=3.5"),
                B("trail", "width=0.25", "length=0.5", "colour=1,0.8,0.5")),
            new Preset("Homing Swarm", "Splits into a swarm of small homing shots.",
                B("swarm", "after=0.35", "count=6", "sizeScale=0.5"), B("homing", "turnSpeed=240", "range=50")),
            new Preset("Boomerang Blade", "Curves out and comes back, cutting on both ways.",
                B("boomerang", "outDistance=14", "curve=60"), B("spin"), B("bleed", "damagePerSecond=6", "duration=4")),
            new Preset("Ricochet Shot", "Bounces from enemy to enemy.",
                B("ricochet", "bounces=4", "range=12", "damageKept=0.85"), B("afterimages", "interval=0.05", "fade=0.2")),
            new Preset("Piercing Lance", "Goes straight through a whole line of enemies.",
                B("_gravity", "2"), B("pierce", "pierceCount=6", "damageFalloff=0.1"), B("laser"), B("trail", "width=0.12", "length=0.3")),
            new Preset("Cluster Bomb", "Mortar that scatters bomblets when it lands.",
                B("lob", "arcHeight=10"), B("explode", "damage=40", "radius=2.5"), B("cluster", "count=5", "spread=40", "onlyOnce=true")),
            new Preset("Black Hole", "Stops mid-air and drags enemies in, then collapses.",
                B("airwell", "after=0.4", "duration=2.5", "radius=7", "strength=30", "damagePerSecond=20", "thenContinue=false"),
                B("glow", "colour=0.5,0.2,1", "intensity=3", "range=6")),
            new Preset("Sticky Grenade", "Sticks to a unit and blows up after a moment.",
                B("lob", "arcHeight=4"), B("stickybomb", "fuse=1.5", "damage=140", "radius=3.5")),
            new Preset("Portal Arrow", "Goes through a portal and hits the target from behind.",
                B("portal", "triggerDistance=8", "exitDistance=3"), B("backstab", "bonus=100")),
            new Preset("Charged Orb", "Hangs in the air charging up, then fires off bigger and stronger.",
                B("delayed", "wait=1.2", "speed=60", "range=60"), B("holdglow", "fullAfter=1.2", "maxSize=2.5", "damageBonus=150")),
            new Preset("Starburst", "Holds, then bursts into a fan of shots aimed at the nearest enemy.",
                B("delayed", "wait=0.8", "speed=55", "range=60"), B("releasesplit", "count=7", "spread=30", "keepOriginal=true"),
                B("glow", "colour=1,0.9,0.5", "intensity=2", "range=4")),
            new Preset("Hover Strike Lance", "Rises, hovers glowing, then strikes like a spear from above.",
                B("hover", "hoverAfter=0.3", "hoverTime=0.8", "strikeSpeed=80"), B("holdglow", "fullAfter=0.8", "maxSize=1.6", "damageBonus=80"),
                B("pierce", "pierceCount=3")),
            new Preset("Smite Bolt", "Calls down lightning where it hits.",
                B("smite", "damage=100", "radius=2", "delay=0.2"), B("shake", "amount=0.2", "duration=0.2")),
            new Preset("Vampire Shot", "Heals the shooter for half the damage it does.",
                B("lifesteal", "lifestealPercent=50"), B("glow", "colour=0.8,0.05,0.1", "intensity=2", "range=3")),
            new Preset("Executioner", "Finishes off badly hurt enemies and hits harder on crits.",
                B("execute", "belowPercent=20"), B("crit", "chance=25", "multiplier=2.5")),
            new Preset("Shield Breaker", "Smashes through shields and armor.",
                B("shieldbreak", "bonus=200", "ignoreShieldBlock=true"), B("knock", "force=20", "upward=0.3")),
            new Preset("Mine Layer", "Stops and waits as a mine until an enemy comes close.",
                B("mine", "armAfter=0.3", "triggerRange=4", "dartSpeed=45", "maxWait=10"), B("explode", "damage=90", "radius=3.5")),
            new Preset("Snake Shot", "Winds left and right while homing in.",
                B("snake", "amplitude=1.5", "frequency=3", "homing=120", "range=50"), B("trail", "width=0.15", "length=0.4", "colour=0.4,1,0.4")),
            new Preset("Gravity Bomb", "Explodes inward: pulls enemies together on impact.",
                B("implode", "radius=6", "pull=14", "delay=0.6", "damage=60"), B("glow", "colour=0.5,0.3,1", "intensity=2", "range=4")),
            new Preset("Rain Caller", "Calls a rain of bombs around what it hits.",
                B("rain", "count=8", "radius=5", "height=18", "damage=35"), B("shake", "amount=0.15", "duration=0.3")),
            new Preset("Stun Dart", "Stuns the target and marks it for bonus damage.",
                B("stun", "duration=1.5"), B("mark", "extraDamagePercent=40", "duration=5")),
            new Preset("Fireworks", "Bursts into a ring of colour and confetti.",
                B("ring", "after=0.5", "count=10"), B("confetti", "count=40", "fireworks=true")),
        };
    }
}
