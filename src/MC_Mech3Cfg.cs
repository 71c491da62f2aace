/*
 * Binds the mechanics and arena settings into the shared MC_Cfg.File once and offers readers for
 * them that tolerate null entries. Init binds every entry inside the scope that MC_Cfg.Quiet
 * returns. If any Bind throws, a warning is logged, and entries bound before the throw keep their
 * values while the rest stay null. That is why On, Int and Num check for null and fall back to
 * false, 0 or a caller's default. The name arrays line up with the numeric ranges given in the
 * integer settings' descriptions.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace GarneNo
{
    /// <summary>Mechanics/arena-rules settings (M9-M15). Same <see cref="MC_Cfg.File"/>
    /// bucket as every other mod setting; loaded once.</summary>
    public static class MC_Mech3Cfg
    {
        /// <summary>
        /// These entries stay null until Init binds them, and any that come after a failing Bind
        /// also stay null, so callers should read them through On, Int or Num.
        /// </summary>
        public static ConfigEntry<bool> Teamwork, TeamworkAll, Rain, Night, Morale, LevelUp,
            LevelAura, Pickups, Behaviours, DisarmHits, UnarmedPickUp, AimLeads;
        public static ConfigEntry<float> RainFire, Courage, MaxLevel, CoverToughness, Gravity;
        public static ConfigEntry<int> Wind, WindDir, Cover, PickupUse, DropKey;

        /// <summary>
        /// Index i names Wind value i, for example a Wind of 2 reads "Strong wind"; the order must
        /// match the 0-3 meanings in the Wind description.
        /// </summary>
        public static readonly string[] WindNames = { "Off", "Breeze", "Strong wind", "Gale" };
        /// <summary>
        /// Index 4 is the random option, matching WindDir's 0-4 description; 0-3 are compass points
        /// starting at north and going clockwise.
        /// </summary>
        public static readonly string[] WindFrom = { "North", "East", "South", "West", "Random each battle" };
        public static readonly string[] PickupUseNames = { "Throw", "Wield", "Both" };
        public static readonly string[] CoverNames = { "Off", "A few walls", "Some walls", "Many walls" };
        /// <summary>
        /// Index 0 means no key; indices 1-6 follow the WeaponDropKey description, so the default
        /// of 1 names "G".
        /// </summary>
        public static readonly string[] DropKeyNames = { "Off", "G", "H", "J", "K", "Y", "U" };

        /// <summary>
        /// The flag is set before the try, so a load that throws is not retried by later Init
        /// calls.
        /// </summary>
        static bool done;
        public static void Init()
        {
            if (done) return;
            done = true;
            try
            {
                var f = MC_Cfg.File;
                // The using block disposes the Quiet scope even when a Bind inside it throws and
                // control jumps to the catch.
                using (MC_Cfg.Quiet())
                {
                    Teamwork = f.Bind("Mechanics", "TeamworkMoves", true,
                        "Units with Teamwork Moves set team up with an ally next to them for a joint attack.");
                    TeamworkAll = f.Bind("Mechanics", "TeamworkAllUnits", false,
                        "Any two allied melee units next to the same enemy sometimes do a joint attack.");
                    Rain = f.Bind("Arena", "Rain", false,
                        "It rains in every battle: fire hits are weaker, lightning hits a little stronger.");
                    RainFire = f.Bind("Arena", "RainWeakensFire", 40f,
                        "How much weaker fire hits are in the rain, in percent.");
                    Night = f.Bind("Arena", "Night", false,
                        "Battles are fought at night: dark blue light, and long range shots hit less hard.");
                    Gravity = f.Bind("Arena", "Gravity", 100f,
                        "Gravity in battles, in percent (100 = normal, lower = floaty, higher = heavy).");
                    Wind = f.Bind("Arena", "Wind", 0,
                        "Wind in battles: 0 off, 1 breeze, 2 strong wind, 3 gale. Pushes units and bends shots.");
                    // The default of 4 is the last WindFrom entry, so wind direction is random
                    // each battle unless the user changes it.
                    WindDir = f.Bind("Arena", "WindFrom", 4, "Where the wind blows from: 0 north, 1 east, 2 south, 3 west, 4 random each battle.");
                    Morale = f.Bind("Mechanics", "Morale", false,
                        "Units lose heart when allies die around them and flee (rout) when their morale breaks; they rally after a while.");
                    Courage = f.Bind("Mechanics", "Courage", 100f, "How much it takes to break a unit's morale, in percent.");
                    LevelUp = f.Bind("Mechanics", "LevelUpInBattle", false,
                        "Kills give units levels: more damage, health and speed, and a glowing aura.");
                    MaxLevel = f.Bind("Mechanics", "MaxLevel", 5f, "Highest level a unit can reach in one battle.");
                    LevelAura = f.Bind("Mechanics", "LevelAura", true, "Units of level 3 and up keep a glowing aura.");
                    Pickups = f.Bind("Mechanics", "PickUpThrowables", false,
                        "Melee units pick up the weapons of the dead and broken rocks and throw them at enemies.");
                    Cover = f.Bind("Arena", "Cover", 0, "Destructible stone walls between the armies: 0 off, 1 a few, 2 some, 3 many.");
                    CoverToughness = f.Bind("Arena", "CoverToughness", 100f, "How much the walls take before they break, in percent.");
                    Behaviours = f.Bind("Mechanics", "BehaviourProfiles", true,
                        "Units with a behaviour profile or a target priority set use it. Off: they fight with the game's own AI.");
                    // The value is read as 0 throw, 1 wield, 2 both, in the same order as
                    // PickupUseNames.
                    PickupUse = f.Bind("Mechanics", "PickedUpWeapons", 0,
                        "What units with pick-up do with a weapon they pick up: 0 throw it, 1 wield it (a better weapon than the one in hand, or any weapon when the hands are empty; the old one is dropped and comes back at the end of the battle), 2 both (wield it if it is better, else throw it). Rocks are always thrown.");
                    DropKey = f.Bind("Mechanics", "WeaponDropKey", 1,
                        "Key that drops the possessed unit's weapon, or picks up the nearest weapon on the ground when its hands are empty: 0 off, 1 G, 2 H, 3 J, 4 K, 5 Y, 6 U.");
                    DisarmHits = f.Bind("Mechanics", "HitsKnockWeaponsLoose", true,
                        "Heavy melee and ability hits can knock the weapon out of a unit's hand (bigger hits, bigger chance; at most once every 4 s per unit).");
                    UnarmedPickUp = f.Bind("Mechanics", "UnarmedUnitsPickUpWeapons", true,
                        "Units whose weapon was knocked loose pick up a weapon lying within 4 m.");
                    AimLeads = f.Bind("Mechanics", "AimLeadsMovingTargets", false,
                        "Moves that lock where their target is when they are cast (straight shots, flying slashes, waves, beams that charge first, ground-targeted strikes, leaps) aim where a moving target will be: its speed times the flight or wind-up time, clamped; never against a target standing still, never through a wall, and melee leaps don't lead into a crowd of other units. Off: moves aim as before.");
                }
            }
            catch (Exception e) { Debug.LogWarning("UC++ : mechanics (M9-M15) settings could not be loaded: " + e.Message); }
        }

        /// <summary>
        /// An unbound entry counts as off, so a failed load disables every boolean setting instead
        /// of throwing.
        /// </summary>
        public static bool On(ConfigEntry<bool> e) { return e != null && e.Value; }
        /// <summary>
        /// An unbound integer setting reads as 0, which the Wind, Cover and DropKey descriptions
        /// define as off.
        /// </summary>
        public static int Int(ConfigEntry<int> e) { return e == null ? 0 : e.Value; }
        /// <summary>
        /// The fallback is used only when the entry is null; a bound entry always returns its
        /// stored value, even where that differs from the fallback passed in.
        /// </summary>
        public static float Num(ConfigEntry<float> e, float fallback) { return e == null ? fallback : e.Value; }
    }
}
