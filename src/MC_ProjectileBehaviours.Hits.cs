/*
 * Builds the catalogue of on-hit projectile behaviours that the rest of the partial class
 * MC_ProjectileBehaviours can draw on, since the method is private to that class. Each entry pairs
 * a string key and a display label with the behaviour's component type and an ordered list of
 * editable fields. Fields come from two helpers: F takes a field key, a UI_FieldType and a label,
 * while P takes a field key, a label and an AssetType for asset pickers. All 31 entries set Impact
 * to true, which sets them apart from entries built elsewhere with a different Impact value. The
 * method holds no state, so calling it again simply builds the same data anew.
 */
using System;
using BepInEx;
using HarmonyLib;
using Unity.Entities;
using UnityEngine;
using InControl;
using GarneNo.Fields;

namespace GarneNo
{
    public static partial class MC_ProjectileBehaviours
    {
        /// <summary>
        /// Returns a fresh array on every call, because the array initializer runs each time, so a
        /// caller that edits or reorders the result does not change what a later call gets. The 31
        /// Key values (explode, knock, launch and so on up to sound) are all distinct, so a key can
        /// pick out exactly one entry. Field keys such as duration, chance, damage or radius repeat
        /// across entries but never within one, so a field is only unique together with its
        /// behaviour. A new behaviour needs its own entry here with a key not already used.
        /// </summary>
        private static BehaviourDef[] DefsHits()
        {
            // Entry order is kept as written, so anything that lists these entries by index shows
            // them in this sequence. Field order inside each entry is also kept. For example, Rain
            // From The Sky lists count, radius, height, damage, projectile and onlyOnce, so its
            // projectile picker is the fifth field and its onlyOnce switch the sixth. The units
            // and ranges in labels, such as "(0-1)", "(%)" or "(s, 0 = stays)", are text only.
            // Nothing in this array clamps or checks a value against them.
            return new BehaviourDef[]
            {
                new BehaviourDef {
                    // This first entry shows both helper forms side by side. The damage, radius,
                    // force and fxScale fields are made with F and pass the UI_FieldType second.
                    // The fx field is made with P, which puts the label second and an AssetType
                    // third, so the argument order differs between the two helpers. Copying a line
                    // from one helper to the other without reordering its arguments would put the
                    // wrong values in each position. Only three entries here use P: Explode On Hit
                    // for an FX asset, Spawn Prop On Hit for a PROP asset and Rain From The Sky
                    // for a PROJECTILE asset. The other entries use only F with the FLOAT, INT,
                    // BOOL, VECTOR3 or SOUND field types.
                    Impact = true, Key = "explode", Label = "Explode On Hit", Type = typeof(MC_ExplodeOnHit),
                    Fields = new FieldDef[] {
                        F("damage",   UI_FieldType.FLOAT, "Damage (hp)"),
                        F("radius",   UI_FieldType.FLOAT, "Radius (m)"),
                        F("force",    UI_FieldType.FLOAT, "Force (push strength)"),
                        P("fx",       "Effect (None = default)", AssetType.FX),
                        F("fxScale",  UI_FieldType.FLOAT, "EffectScale (x)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "knock", Label = "Extra Knockback", Type = typeof(MC_ExtraKnockback),
                    Fields = new FieldDef[] {
                        F("force",  UI_FieldType.FLOAT, "Force (push strength)"),
                        F("upward", UI_FieldType.FLOAT, "Upward (0-1)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "launch", Label = "Launch Into The Air", Type = typeof(MC_Launch),
                    Fields = new FieldDef[] {
                        F("force", UI_FieldType.FLOAT, "Force (push strength)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "harpoon", Label = "Harpoon (pull target in)", Type = typeof(MC_Harpoon),
                    Fields = new FieldDef[] {
                        F("strength", UI_FieldType.FLOAT, "Strength (pull force)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "grapple", Label = "Grapple (pull shooter over)", Type = typeof(MC_Grapple),
                    Fields = new FieldDef[] {
                        F("strength", UI_FieldType.FLOAT, "Strength (pull force)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "swap", Label = "Swap Places", Type = typeof(MC_SwapPlaces),
                    Fields = new FieldDef[] {
                        F("maxDistance", UI_FieldType.FLOAT, "MaxDistance (m)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "freeze", Label = "Freeze", Type = typeof(MC_FreezeHit),
                    Fields = new FieldDef[] {
                        F("duration", UI_FieldType.FLOAT, "Duration (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "fear", Label = "Fear", Type = typeof(MC_FearHit),
                    Fields = new FieldDef[] {
                        F("duration", UI_FieldType.FLOAT, "Duration (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "shrink", Label = "Shrink Target", Type = typeof(MC_ShrinkHit),
                    Fields = new FieldDef[] {
                        F("shrinkPercent", UI_FieldType.FLOAT, "Shrink (%)"),
                        F("duration",      UI_FieldType.FLOAT, "Duration (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "charm", Label = "Charm (switch sides)", Type = typeof(MC_CharmHit),
                    Fields = new FieldDef[] {
                        F("duration", UI_FieldType.FLOAT, "Duration (s)"),
                        F("chance",   UI_FieldType.FLOAT, "Chance (%)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "slow", Label = "Slow", Type = typeof(MC_SlowHit),
                    Fields = new FieldDef[] {
                        F("slowPercent", UI_FieldType.FLOAT, "Slow (%)"),
                        F("duration",    UI_FieldType.FLOAT, "Duration (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "weaken", Label = "Weaken Attacks", Type = typeof(MC_WeakenHit),
                    Fields = new FieldDef[] {
                        F("attackPercent", UI_FieldType.FLOAT, "AttackSpeedLoss (%)"),
                        F("duration",      UI_FieldType.FLOAT, "Duration (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "execute", Label = "Execute", Type = typeof(MC_ExecuteHit),
                    Fields = new FieldDef[] {
                        F("belowPercent", UI_FieldType.FLOAT, "KillBelow (% HP)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "percent", Label = "Percent Health Damage", Type = typeof(MC_PercentDamage),
                    Fields = new FieldDef[] {
                        F("percent",        UI_FieldType.FLOAT, "Percent (%)"),
                        F("ofCurrentHealth", UI_FieldType.BOOL, "OfCurrentHealth (off = max)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "crit", Label = "Critical Hits", Type = typeof(MC_CritHit),
                    Fields = new FieldDef[] {
                        F("chance",     UI_FieldType.FLOAT, "Chance (%)"),
                        F("multiplier", UI_FieldType.FLOAT, "DamageMultiplier (x)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "raise", Label = "Raise Killed As Ally", Type = typeof(MC_RaiseKilled),
                    Fields = new FieldDef[] {
                        F("healthPercent", UI_FieldType.FLOAT, "ReviveHealth (%)"),
                        F("chance",        UI_FieldType.FLOAT, "Chance (%)"),
                        F("delay",         UI_FieldType.FLOAT, "Delay (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "killheal", Label = "Heal Shooter On Kill", Type = typeof(MC_KillHeal),
                    Fields = new FieldDef[] {
                        F("heal", UI_FieldType.FLOAT, "Heal (HP)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "frenzy", Label = "Frenzy (shooter attacks faster)", Type = typeof(MC_Frenzy),
                    Fields = new FieldDef[] {
                        F("attackSpeedPerHit", UI_FieldType.FLOAT, "AttackSpeedPerHit (%)"),
                        F("maxStacks",         UI_FieldType.INT,   "MaxStacks"),
                        F("duration",          UI_FieldType.FLOAT, "Lasts (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "shieldally", Label = "Shield Allies It Hits", Type = typeof(MC_ShieldAllies),
                    Fields = new FieldDef[] {
                        F("reduction", UI_FieldType.FLOAT, "DamageReduction (%)"),
                        F("duration",  UI_FieldType.FLOAT, "Duration (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "smite", Label = "Lightning Smite", Type = typeof(MC_Smite),
                    Fields = new FieldDef[] {
                        F("damage",  UI_FieldType.FLOAT,   "Damage (hp)"),
                        F("radius",  UI_FieldType.FLOAT,   "Radius (m)"),
                        F("delay",   UI_FieldType.FLOAT,   "Delay (s)"),
                        F("colour",  UI_FieldType.VECTOR3, "Colour R,G,B (0-1)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "ricochet", Label = "Ricochet To Next Enemy", Type = typeof(MC_Ricochet),
                    Fields = new FieldDef[] {
                        F("bounces",    UI_FieldType.INT,   "Bounces"),
                        F("range",      UI_FieldType.FLOAT, "JumpRange (m)"),
                        F("damageKept", UI_FieldType.FLOAT, "DamageKeptPerBounce (0-1)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "mark", Label = "Mark For Death", Type = typeof(MC_MarkForDeath),
                    Fields = new FieldDef[] {
                        F("extraDamagePercent", UI_FieldType.FLOAT, "ExtraDamageTaken (%)"),
                        F("duration",           UI_FieldType.FLOAT, "Duration (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "bleed", Label = "Bleed", Type = typeof(MC_Bleed),
                    Fields = new FieldDef[] {
                        F("damagePerSecond", UI_FieldType.FLOAT, "DamagePerSecond (hp/s)"),
                        F("duration",        UI_FieldType.FLOAT, "Duration (s)"),
                        F("stacks",          UI_FieldType.BOOL,  "Stacks")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "disarm", Label = "Disarm", Type = typeof(MC_Disarm),
                    Fields = new FieldDef[] {
                        F("chance", UI_FieldType.FLOAT, "Chance (%)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "silence", Label = "Silence Abilities", Type = typeof(MC_SilenceHit),
                    Fields = new FieldDef[] {
                        F("duration", UI_FieldType.FLOAT, "Duration (s)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "prop", Label = "Spawn Prop On Hit", Type = typeof(MC_PropOnHit),
                    Fields = new FieldDef[] {
                        P("prop",     "Prop", AssetType.PROP),
                        F("duration", UI_FieldType.FLOAT, "Lasts (s, 0 = stays)"),
                        F("scale",    UI_FieldType.FLOAT, "Scale (x)"),
                        F("onlyOnce", UI_FieldType.BOOL,  "OnlyOnFirstHit")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "healburst", Label = "Healing Burst", Type = typeof(MC_HealingBurst),
                    Fields = new FieldDef[] {
                        F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                        F("heal",   UI_FieldType.FLOAT, "Heal (HP)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "levitate", Label = "Levitate", Type = typeof(MC_LevitateHit),
                    Fields = new FieldDef[] {
                        F("duration", UI_FieldType.FLOAT, "Duration (s)"),
                        F("lift",     UI_FieldType.FLOAT, "Lift (up-force, 13 = floats up)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "echo", Label = "Echo Hit", Type = typeof(MC_EchoHit),
                    Fields = new FieldDef[] {
                        F("delay",   UI_FieldType.FLOAT, "Delay (s)"),
                        F("repeats", UI_FieldType.INT,   "Repeats"),
                        F("percent", UI_FieldType.FLOAT, "Damage (% of hit)")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "rain", Label = "Rain From The Sky", Type = typeof(MC_RainFromSky),
                    Fields = new FieldDef[] {
                        F("count",  UI_FieldType.INT,   "Count"),
                        F("radius", UI_FieldType.FLOAT, "Radius (m)"),
                        F("height", UI_FieldType.FLOAT, "Height (m)"),
                        F("damage", UI_FieldType.FLOAT, "Damage (hp, no projectile)"),
                        P("projectile", "Projectile (None = bombs)", AssetType.PROJECTILE),
                        F("onlyOnce", UI_FieldType.BOOL, "OnlyOnFirstHit")
                    }
                },
                new BehaviourDef {
                    Impact = true, Key = "sound", Label = "Play Sound On Hit", Type = typeof(MC_SoundOnHit),
                    Fields = new FieldDef[] {
                        F("sound", UI_FieldType.SOUND, "Sound"),
                        F("onlyOnUnits", UI_FieldType.BOOL, "OnlyWhenHittingUnits")
                    }
                }
            };
        }
    }
}
