using System;
using System.Collections;
using BepInEx.Configuration;
using UnityEngine;

namespace GarneNo
{
    // Effect look settings (Classic or Anime cel, per effect family) and the
    // spawn helpers that follow them.
    public class MC_FxStyle
    {
        public bool hasColour2;
        public Color colour2;
        public string sparkTex;
        public int impact;
        public float size = 1f;

        // Effect families, each with its own look setting in FamilyCfg.
        public enum Family
        {
            Ki, Jujutsu, Force, Haki, Breathing, Chakra,
            Psychic, Tech, Melee, Other
        }

        public static readonly string[] FamilyNames =
        {
            "Ki (Dragon Ball)", "Jujutsu", "Force", "Haki", "Breathing",
            "Chakra", "Psychic", "Tech", "Melee", "Other"
        };

        // 0 follow EffectsStyle, 1 Classic, 2 Anime cel, per look family.
        public static readonly string[] OverrideNames = { "Follow main style", "Classic", "Anime cel" };
        public static readonly ConfigEntry<int>[] FamilyCfg = new ConfigEntry<int>[10];

        // The family set by the innermost As scope, or -1 outside one.
        private static int ambient = -1;

        public static void Init()
        {
            // Set before the try, so a bind that throws is not retried; the entries it did not
            // reach stay null.
            if (bound) return;
            bound = true;
            try
            {
                var f = MC_Cfg.File;
                using (MC_Cfg.Quiet())
                {
                    StyleCfg = f.Bind("Effects Style", "EffectsStyle", 0,
                        "0 = Classic (the original look), 1 = Anime cel (flat bands, hard edges, outlines).");
                    // Keys are built from the enum member names, so renaming a member makes a new
                    // key and drops the saved choice.
                    for (int i = 0; i < FamilyCfg.Length; i++)
                        FamilyCfg[i] = f.Bind("Effects Style", "Family_" + ((Family)i).ToString(), 0,
                            "Look of " + FamilyNames[i] + " effects: 0 = follow EffectsStyle, 1 = Classic, 2 = Anime cel.");
                    TexturesCfg = f.Bind("Effects Style", "EffectTextures", 1,
                        "1 = Hand-made effect textures (scripted, no AI; the default), 0 = Original (AI-made) flame, smoke, aura, beam and orb swirl textures (opt-in). Shows on the next effect spawned.");
                    HeavyHitStop = f.Bind("Hit Feel", "HeavyHitStop", true, "A 50-100 ms freeze on heavy hits (capped so big battles don't stutter).");
                    ImpactFrames = f.Bind("Hit Feel", "ImpactFrames", false, "Anime impact frame on huge hits: one inverted frame and one dark frame, at most once every 1.5 s. Off by default (flashing); never with Photosensitive mode.");
                    SpeedLines = f.Bind("Hit Feel", "SpeedLines", true, "Speed lines across the screen when a unit near the camera dashes.");
                    ChromaSplit = f.Bind("Hit Feel", "ChromaticSplit", true, "Colours split apart for a moment on heavy hits.");
                    DamageShake = f.Bind("Hit Feel", "DamageShake", true, "Extra camera shake scaled to the damage of each ability hit.");
                    HitSpeedLines = f.Bind("Hit Feel", "HitSpeedLines", false, "Radial anime speed lines round the biggest hits (huge damage, ultimates) and a brief zoom, at most once every 0.6 s. Off by default.");
                    LightningStrikes = f.Bind("Effects Style", "LightningStrikes", false, "Classic lightning drawn like a real strike: the shape holds, strikes again 2-3 times with branching forks, a thin white core in a wide soft halo, then fades; each strike lights the area (at most 3 strike lights at once). Off by default.");
                    ProcTexCfg = f.Bind("Effects Style", "ProceduralTextures", false, "Scripted (no AI) textures for effects that still draw plain dots: noise smoke puffs, streaked sparks, soft shock rings, cloudy heat haze and cracked foil on Mob's aura. A hand-made texture or a CustomFX file for the same effect still wins. Off by default.");
                }
            }
            catch (Exception e) { Debug.LogWarning("UC++ : effects style settings: " + e.Message); }
        }

        // Should this family be drawn in the anime cel look? Also remembers the
        // family for CelHere during this frame.
        public static bool IsCel(Family family)
        {
            bool cel = CelOf(family);
            // Recorded after resolving; CelHere in the same frame then follows this family.
            Asked(family);
            return cel;
        }

        // True when any family is on Anime cel (own settings count).
        public static bool AnyCel
        {
            get
            {
                // Uses CelOf rather than IsCel so checking does not overwrite the family CelHere
                // would use.
                for (int p = 0; p < FamilyCfg.Length; p++)
                    if (CelOf((Family)p)) return true;
                return false;
            }
        }

        // Hit-feel switches read through the same one-time bind as the rest.
        public static bool HitFeelOn(ConfigEntry<bool> e)
        {
            Init();
            // A null entry counts as off.
            return e != null && e.Value;
        }

        // Which colour ramp a spawn should use, judged from the colour itself.
        // Only reads the colour, so it does not ask the family.
        public static Ramp RampFor(Color c)
        {
            // Hue, saturation and value are each 0 to 1. Checks run in order: darkness first, then
            // low saturation, then hue bands. Example: (0.5, 0, 0) has h 0, s 1, v 0.5, giving
            // Blood. (1, 0, 0) gives Fire, and grey (0.5, 0.5, 0.5) has s 0, giving Smoke.
            Color.RGBToHSV(c, out float h, out float s, out float v);
            if (v < 0.22f)
            {
                // Dark: saturated blue-violet is cursed energy; the rest is dark flame.
                if (s > 0.35f && h > 0.50f && h < 0.72f) return Ramp.Cursed;
                return Ramp.DarkFlame;
            }
            // Near-grey colours carry no usable hue, so they are judged by brightness alone.
            if (s < 0.18f)
                return v > 0.8f ? Ramp.Neutral : Ramp.Smoke;
            // Red hues straddle 0/1; dark ones read as blood.
            if (h < 0.025f || h >= 0.955f)
                return v < 0.6f ? Ramp.Blood : Ramp.Fire;
            if (h < 0.11f)  return Ramp.Fire;        // orange-red
            if (h < 0.19f)  return s < 0.5f ? Ramp.Holy : Ramp.KiGold;
            if (h < 0.45f)  return Ramp.Wind;        // green
            if (h < 0.52f)  return Ramp.Water;       // teal
            if (h < 0.60f)  return s >= 0.4f ? Ramp.KiBlue : Ramp.Ice;
            if (h < 0.70f)  return v < 0.45f ? Ramp.Cursed : Ramp.Lightning;
            return Ramp.Psychic;
        }

        // A swung arc.
        public static void Slash(Vector3 centre, Vector3 forward, Vector3 normal,
            float radius, float degrees, Color col, float life = 0.34f, float thickness = -1f, Family family = Family.Melee)
        {
            if (IsCel(family))
            {
                MC_CelKit.Slash(centre, forward, normal, radius, degrees, col, life, thickness,
                    RampFor(col), 0f, -1);
                return;
            }
            using (ClassicOnly())
                MC_LookArc.Blade(centre, forward, normal, radius, degrees, col, life, thickness, 4.5f, true);
        }

        // A flat ring racing outward that fades, riding the ground.
        public static void Shockwave(Vector3 ground, Color col, float radius, float seconds = 0.45f, Family family = Family.Other)
        {
            if (IsCel(family))
            {
                MC_CelKit.Shockwave(ground, col, radius, seconds, RampFor(col));
                return;
            }
            using (ClassicOnly())
                MC_FxPlus.Shockwave(ground, radius * 0.1f, radius, col, seconds);
        }

        // A solid bright core, not a puff.
        public static void Burst(Vector3 at, Color col, float size, Family family = Family.Other)
        {
            if (IsCel(family)) { MC_CelKit.Burst(at, col, size, RampFor(col)); return; }
            using (ClassicOnly())
                MC_Fx3.Fireball(at, size, col);
        }

        // Hit-contact flare. Classic: a glow with streaks.
        public static void Impact(Vector3 at, Color col, float size, Vector3 dir, Family family = Family.Other)
        {
            if (IsCel(family)) { MC_CelKit.Impact(at, col, size, dir, RampFor(col)); return; }
            using (ClassicOnly())
            {
                // The classic glow is drawn at twice the requested size.
                MC_FxPlus.Glow(at, col, size * 2f, 0.25f, true);
                MC_FxPlus.Streaks(at, col, 8, 10f, 0.3f, 0.1f, 0.5f);
            }
        }

        // A held aura restyled to the ramp.
        public static void Aura(Transform body, Color col, float seconds, Family family = Family.Ki)
        {
            // With no body there is nothing to wrap, so neither look spawns.
            if (body == null) return;
            if (IsCel(family)) { MC_CelKit.Aura(body, col, seconds, RampFor(col)); return; }
            using (ClassicOnly())
                MC_Vfx.AuraStyle(body, col, seconds, 0);
        }

        // Cel: fire on the fire ramp, or the dark flame ramp for dark colours.
        // Classic: the smoke-puff field and a glow.
        public static void Fire(Vector3 at, Color col, float size, float seconds, Family family = Family.Other)
        {
            // Cel fire uses only two ramps; any other colour is drawn on the Fire ramp.
            if (IsCel(family))
            { MC_CelKit.Fire(at, col, size, seconds, RampFor(col) == Ramp.DarkFlame ? Ramp.DarkFlame : Ramp.Fire); return; }
            using (ClassicOnly())
            {
                MC_FxRework.Smoke(at, col, seconds, size, 40f);
                MC_FxPlus.Glow(at, col, size * 2f, seconds, false);
            }
        }

        // A bolt between two points.
        public static void Lightning(Vector3 from, Vector3 to, Color col, float width = 0.12f, Family family = Family.Other)
        {
            if (IsCel(family)) { MC_CelKit.Lightning(from, to, col, width, RampFor(col)); return; }
            using (ClassicOnly())
                MC_Vfx.Lightning(from, to, col, width, 0.35f, 10, 0.5f);
        }

        // Cracks gouged into the ground.
        public static void Crack(Vector3 ground, float radius, Color col, float seconds = 1.8f, Family family = Family.Other)
        {
            if (IsCel(family)) { MC_CelKit.Crack(ground, radius, col, seconds, RampFor(col)); return; }
            using (ClassicOnly())
                MC_Feel.Scar(ground, radius, MC_Element.Impact);
        }

        // A shield over a patch of ground.
        public static void Dome(Vector3 ground, float radius, Color col, float seconds, Family family = Family.Other)
        {
            if (IsCel(family)) { MC_CelKit.Dome(ground, radius, col, seconds, RampFor(col)); return; }
            using (ClassicOnly())
                MC_KitRunner.Instance.StartCoroutine(MC_Vfx.Dome(ground, radius, seconds, col, null));
        }

        // A portal on the ground.
        public static void Portal(Vector3 ground, Color col, float size = 1.6f, Family family = Family.Other)
        {
            if (IsCel(family)) { MC_CelKit.Portal(ground, col, size, 1.6f, RampFor(col)); return; }
            using (ClassicOnly())
                MC_Feel.Portal(ground, col, size);
        }

        // Billowing smoke.
        public static void Smoke(Vector3 at, Color col, float seconds, float size, Family family = Family.Other)
        {
            // Seconds times ten, rounded and held to 3 to 24. For example, 1.2 s gives 12, 0.1 s
            // gives 3 and 5 s gives 24.
            if (IsCel(family))
                MC_CelKit.Smoke(at, col, size, Mathf.Clamp(Mathf.RoundToInt(seconds * 10f), 3, 24));
            else
                using (ClassicOnly())
                    MC_FxRework.Smoke(at, col, seconds, size, 40f);
        }

        // Turns off every renderer under the object, inactive ones included.
        public static void HideGlow(GameObject go)
        {
            if (go == null) return;
            // Passing true includes inactive children, so renderers enabled later stay hidden.
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
                r.enabled = false;
        }

        // Long straight beam, cel only: a family left on Classic gets null and the
        // caller draws its own.
        public static MC_CelBeam Beam(Color col, float width, Family family = Family.Ki)
        {
            // Callers must handle null, which means the family is on Classic.
            return IsCel(family) ? MC_CelBeam.Get(col, width, RampFor(col)) : null;
        }

        // The scoped family, or null outside any scope.
        public static Family? Current => ambient >= 0 ? (Family)ambient : (Family?)null;

        // True when the anime cel look is on for whatever is spawning right now:
        // the family asked this frame, else the scoped family, else Other.
        public static bool CelHere
        {
            get
            {
                // A ClassicOnly scope overrides every family and setting, so nested spawns made by
                // classic helpers stay Classic.
                if (classicDepth > 0) return false;
                Family family = Family.Other;
                // A family asked through IsCel counts only in the frame it was asked; after that
                // the scoped family, or Other, is used.
                if (askedFamily >= 0 && askedFrame == Time.frameCount) family = (Family)askedFamily;
                else if (ambient >= 0) family = (Family)ambient;
                return CelOf(family);
            }
        }

        private static int askedFamily = -1;
        private static int askedFrame = -1;

        // Whether a family resolves to the anime cel look: its override when
        // set, else the main EffectsStyle.
        private static bool CelOf(Family family)
        {
            Init();
            // Null only when binding failed in Init; every family then draws Classic.
            if (StyleCfg == null) return false;
            // Indexed by the enum value, so FamilyCfg, FamilyNames and Family must keep the same
            // order and count.
            int p = FamilyCfg[(int)family] != null ? FamilyCfg[(int)family].Value : 0;
            // Override values shift down by one: 0 follows EffectsStyle, 1 gives style 0
            // (Classic), 2 gives style 1 (Anime cel). Anything above 2 gives a style other than 1,
            // so it draws Classic.
            int style = p <= 0 ? StyleCfg.Value : p - 1;
            // Cel also needs MC_CelKit.Ready; until it is ready, every family resolves to Classic
            // whatever the settings say.
            return style == 1 && MC_CelKit.Ready;
        }

        private static void Asked(Family family)
        {
            askedFamily = (int)family;
            askedFrame = Time.frameCount;
        }

        // --- Per-family style -------------------------------------------------

        // Make every spawn inside this scope resolve its look from this family.
        public static Scope As(Family family)
        {
            // Saves the previous state so nested scopes restore the outer family on Dispose.
            var s = new Scope { prevAmbient = ambient, prevAsked = askedFamily, prevFrame = askedFrame, set = true };
            ambient = (int)family;
            // Clears the asked family so a family asked earlier this frame cannot outrank the new
            // scope in CelHere.
            askedFamily = -1;
            return s;
        }

        // Force the classic look inside a scoped spawn.
        public static Scope ClassicOnly()
        {
            // Counted rather than flagged, so nested ClassicOnly scopes stay Classic until the
            // outermost one is disposed.
            classicDepth++;
            return new Scope { classic = true, set = true };
        }

        /// <summary>
        /// Windup codes 1 to 9 map to the enum in order; 0 and any other value give Other.
        /// </summary>
        public static Family FromWindup(int windupFamily)
        {
            switch (windupFamily)
            {
                case 1: return Family.Ki;
                case 2: return Family.Jujutsu;
                case 3: return Family.Force;
                case 4: return Family.Haki;
                case 5: return Family.Breathing;
                case 6: return Family.Chakra;
                case 7: return Family.Psychic;
                case 8: return Family.Tech;
                case 9: return Family.Melee;
                default: return Family.Other;
            }
        }

        public struct Scope : IDisposable
        {
            internal int prevAmbient, prevAsked, prevFrame;
            internal bool classic, set;
            public void Dispose()
            {
                // A default Scope, or one already disposed, does nothing, so a second Dispose on
                // the same copy cannot undo an outer scope.
                if (!set) return;
                set = false;
                if (classic)
                {
                    // Clamped so an unmatched Dispose cannot push the depth below zero.
                    classicDepth = Mathf.Max(0, classicDepth - 1);
                    return;
                }
                ambient = prevAmbient;
                askedFamily = prevAsked;
                askedFrame = prevFrame;
            }
        }

        // Reinstall the family scope around an effect routine that runs across
        // frames, so anything it builds in a later frame resolves the same
        // family. A no-op outside a scope or with AnyCel off.
        public static IEnumerator Carry(IEnumerator routine)
        {
            // The family is taken once, when Carry is called; later scope changes do not reach the
            // routine.
            if (routine == null || ambient < 0 || !AnyCel) return routine;
            return Within(routine, ambient);
        }

        private static IEnumerator Within(IEnumerator inner, int family)
        {
            while (true)
            {
                // The family is installed only while the inner routine runs a step and is restored
                // in finally, even if MoveNext throws, so other code between frames keeps its own
                // scope.
                int prev = ambient;
                ambient = family;
                bool more;
                try { more = inner.MoveNext(); }
                finally { ambient = prev; }
                if (!more) yield break;
                // Yielded after restoring, so whatever runs on that yielded value does not see
                // this family.
                yield return inner.Current;
            }
        }

        public enum Ramp
        {
            Fire, Ice, Lightning, KiBlue, KiGold, Cursed, Water, DarkFlame,
            /// <summary>
            /// Auto is -1, outside the range of the real ramps.
            /// </summary>
            Psychic, Holy, Neutral, Smoke, Blood, Wind, Auto = -1
        }

        public static ConfigEntry<int> StyleCfg, TexturesCfg;
        public static ConfigEntry<bool> HeavyHitStop, ImpactFrames, SpeedLines, ChromaSplit, DamageShake, HitSpeedLines, LightningStrikes, ProcTexCfg;
        public static readonly string[] StyleNames = { "Classic", "Anime cel" };
        public static readonly string[] ParticleNames =
        {
            "Auto (by element)", "Sparks", "Stars", "Embers", "Glow", "Flames", "Custom texture"
        };
        public static readonly string[] ImpactNames = { "Auto (by damage)", "None", "Small", "Big", "Huge" };
        private static bool bound;
        private static int classicDepth;   // non-zero while a spawn is forced to Classic
    }
}
