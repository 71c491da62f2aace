/*
 * Declares the mechanics toggles and a limb toughness value as BepInEx config entries and binds
 * them once to MC_Cfg.File under the "Mechanics" section, inside an MC_Cfg.Quiet() scope. Until
 * Init has run, every entry is null, and On reports false for a null entry. If a Bind throws, the
 * entries bound before it keep their values, the rest stay null, and the done flag blocks any
 * retry.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Battle-mechanics settings (section "Mechanics"). Bound once, quietly, through MC_Cfg.
    /// </summary>
    public static class MC_Mech2Cfg
    {
        public static ConfigEntry<bool> Parry;
        public static ConfigEntry<bool> Stamina;
        public static ConfigEntry<bool> StaminaBars;
        public static ConfigEntry<bool> Combos;
        public static ConfigEntry<bool> DamageTypes;
        public static ConfigEntry<bool> Statuses;
        public static ConfigEntry<bool> TypeStatuses;
        public static ConfigEntry<bool> Limbs;
        /// <summary>
        /// The only non-bool entry, so On cannot read it.
        /// </summary>
        public static ConfigEntry<float> LimbToughness;
        public static ConfigEntry<bool> Mounts;
        public static ConfigEntry<bool> MountPose;
        public static ConfigEntry<bool> MountSteer;
        public static ConfigEntry<bool> MountClimb;
        public static ConfigEntry<bool> AllBeamClashes;
        public static ConfigEntry<bool> ChainsStopOnStun;
        public static ConfigEntry<bool> AutoFollowUps;
        public static ConfigEntry<bool> DamageTypesAuto;

        /// <summary>
        /// Set before binding, so Init's body runs at most once, even when binding fails.
        /// </summary>
        private static bool done;

        public static void Init()
        {
            if (done) return;
            done = true;
            try
            {
                // When MC_Cfg.File is null, the first Bind throws inside the try, only the warning
                // is logged, and every entry stays null.
                ConfigFile cfg = MC_Cfg.File;
                // The using block disposes the Quiet scope even when a Bind throws.
                using (MC_Cfg.Quiet())
                {
                    // Bind returns the stored value when the file already holds the key, so these
                    // defaults apply only to new files or missing keys.
                    Parry = cfg.Bind("Mechanics", "ParryAllUnits", false, "Every melee unit can parry: a hit that lands while it is swinging at its attacker is turned away, part of it reflected, and the attacker is stunned. Units can also turn this on or off for themselves.");
                    Stamina = cfg.Bind("Mechanics", "StaminaAllUnits", false, "Every unit has guard stamina: blocks and parries drain it, and when it runs out the guard breaks (stagger, more damage taken). Units can also turn this on or off for themselves.");
                    StaminaBars = cfg.Bind("Mechanics", "StaminaBars", true, "A small stamina bar over units whose guard stamina is not full.");
                    Combos = cfg.Bind("Mechanics", "ComboChains", true, "Units with a Combo Chain fire their slots in the order set there. Off: combo chains are ignored.");
                    DamageTypes = cfg.Bind("Mechanics", "DamageTypes", true, "Hits carry a damage type (slash, blunt, pierce, fire, ice, lightning, ki) and units with resistances take more or less from them. Everything is neutral until a unit, weapon or ability sets a type.");
                    Statuses = cfg.Bind("Mechanics", "StatusEffects", true, "Units with Status Effects On Hit can bleed, burn, freeze, shock, poison, scare or charm what they hit.");
                    TypeStatuses = cfg.Bind("Mechanics", "DamageTypesCauseStatuses", false, "Typed hits sometimes cause their status: slash bleeds, fire burns, ice freezes, lightning shocks.");
                    Limbs = cfg.Bind("Mechanics", "LimbDamage", false, "Heavy hits can take off limbs: losing an arm drops what that hand held, losing a leg makes the unit crawl.");
                    LimbToughness = cfg.Bind("Mechanics", "LimbToughness", 100f, "How much damage a limb takes before it comes off, in percent (100 = 45% of the unit's health on one limb).");
                    Mounts = cfg.Bind("Mechanics", "MountsForAnyUnit", true, "Units with Ride Another Unit set start the battle riding it.");
                    AllBeamClashes = cfg.Bind("Mechanics", "BeamClashesAllBeams", false, "Beam struggles also happen with the beams that don't use the main beam (eye beams, Special Beam Cannon, Cero, Hollow Purple...).");
                    MountPose = cfg.Bind("Mechanics", "MountSittingPose", true, "A rider on a mount sits on it: its legs are pulled to the mount's flanks and its hips and chest stay upright, instead of standing stiff on the mount's back.");
                    MountSteer = cfg.Bind("Mechanics", "MountsSteeredByRider", false, "The mount a unit rides goes for the rider's target instead of choosing its own enemy. Riders can also choose for themselves (Unit Powers > Ride Another Unit).");
                    MountClimb = cfg.Bind("Mechanics", "RidersClimbOnFreeMounts", false, "A rider whose mount unit is already on the field, on its team and carrying nobody, leaps onto it instead of spawning a new mount, and a rider thrown off by its mount's death looks for another one. Riders can also choose for themselves.");
                    ChainsStopOnStun = cfg.Bind("Mechanics", "ChainsStopWhenStunned", false, "Slot chains (an ability slot's \"Then fires\") and combo chains stop when the unit is stunned, frozen, staggered or interrupted before the next step fires. Off: chains go on as before (they only stop when the unit dies).");
                    AutoFollowUps = cfg.Bind("Mechanics", "AutoFollowUps", false, "Units that pick their own moves (natural move use) follow a move that landed with a second ready move after a beat, so premades string attacks together (a launch or stun gets finished) without a chain set up. Slots with their own \"Then fires\" are left alone. On: premades string moves together.");
                    DamageTypesAuto = cfg.Bind("Mechanics", "DamageTypesFromWeaponsAndMoves", false, "Hits that no unit, weapon or ability slot gave a type get one from what is already there: weapon hits from the held weapon (sword = slash, hammer or fists = blunt, spear, bow or gun = pierce, flame weapons = fire...), ability hits from the move's name and element. Needs \"Damage types and resistances\". Off: untyped hits stay neutral as before.");
                }
            }
            catch (Exception e)
            {
                // Only the message is logged. Play goes on with whichever entries were bound.
                UnityEngine.Debug.LogWarning("UC++ : mechanics settings could not be loaded: " + e.Message);
            }
        }

        public static bool On(ConfigEntry<bool> e)
        {
            // A null entry counts as off whatever its default, so callers can test a toggle before
            // Init has run or after it failed.
            return e != null && e.Value;
        }
    }
}
