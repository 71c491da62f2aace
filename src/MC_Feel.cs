using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Serialization;
using Landfall.TABS;

namespace GarneNo
{
    public static class MC_Feel
    {
        public struct Theme { public Color core, glow, spark; }

        public static bool TryActive;
        internal static float nextFeel;
        internal static float lastSize;
        internal static MC_KitRunner R { get { return MC_KitRunner.Instance; } }

        internal class Caster
        {
            public MC_Element element;
            public float ultUntil;
            public bool ultPaused;
            public string hitSound;
            public MC_FxStyle fx;
            public float intensity = 1f;
            public bool sounds = true;
            public Color colour = Color.white;
        }

        internal static readonly Dictionary<Unit, Caster> casters = MC_BattleReset.Track<Unit, Caster>(new Dictionary<Unit, Caster>());
        internal static float lastUltKill = -10f;

        /// <summary>
        /// Matching is case-sensitive substring matching, and an empty word list never matches.
        /// </summary>
        internal static bool Has(string t, params string[] words)
        { foreach (string x in words) { if (t.Contains(x)) return true; } return false; }

        /// <summary>The accent colours an effect is built of: a core, a glow and a spark, each element
        /// bringing its own.</summary>
        public static Theme ThemeOf(MC_Element e, Color colour)
        {
            // These are the defaults. Wind, None and any element not listed keep them, and Impact
            // keeps the default core.
            Theme t = new Theme { glow = colour, core = MC_FxPlus.Hot(colour, 0.8f), spark = MC_FxPlus.Hot(colour, 0.4f) };
            switch (e)
            {
                case MC_Element.Fire:      t.core = new Color(1f, 0.95f, 0.7f); t.spark = new Color(1f, 0.5f, 0.10f); break;
                case MC_Element.Lightning: t.core = Color.white;                t.spark = new Color(0.75f, 0.88f, 1f); break;
                case MC_Element.Ice:       t.core = new Color(0.92f, 0.98f, 1f); t.spark = new Color(0.7f, 0.9f, 1f); break;
                case MC_Element.Dark:      t.core = new Color(0.05f, 0f, 0.08f, 0.9f); t.spark = new Color(0.65f, 0.2f, 1f); break;
                case MC_Element.Holy:      t.core = Color.white;                t.spark = new Color(1f, 0.95f, 0.6f); break;
                case MC_Element.Water:     t.core = new Color(0.85f, 0.95f, 1f); t.spark = new Color(0.4f, 0.75f, 1f); break;
                case MC_Element.Impact:    t.spark = new Color(0.75f, 0.65f, 0.5f); break;
            }
            return t;
        }

        /// <summary>Where an effect starts: out over the hand they're holding the weapon in, not at the
        /// spine. Effects anchored at the spine read as arriving from the body's centre.</summary>
        internal static Vector3 FocusPoint(DataHandler d)
        {
            Transform rig = d.mainRig.transform;
            Vector3 fwd = MC_UnitOps.Flat(rig.forward);
            // With no right hand, this starts 0.3 above the rig, then moves 0.55 forward along the
            // flattened facing.
            Vector3 p = (d.rightHand != null ? d.rightHand.position : rig.position + Vector3.up * 0.3f) + fwd * 0.55f;
            // The point is never lower than 0.45 above the rig, so a lowered hand doesn't start
            // the effect at the feet.
            p.y = Mathf.Max(p.y, rig.position.y + 0.45f);
            return p;
        }

        /// <summary>An element's own flourish around a body: flames, crackle, frost, a vortex, dark smoke,
        /// holy light or popping debris.</summary>
        internal static void WindAccent(MonoBehaviour host, MC_Element e, Theme th, Transform body, Vector3 feet, float seconds, float size)
        {
            switch (e)
            {
                case MC_Element.Fire:
                    Embers(feet, 1f + size, seconds + 0.3f);
                    MC_FxPlus.Flames(body, th.glow, seconds, Mathf.Lerp(20f, 60f, size), 1.2f + size, 0.35f, 0.35f);
                    return;
                case MC_Element.Lightning:
                    (host != null ? host : R).StartCoroutine(MC_FxPlus.Crackle(body, th.glow, seconds, 0.07f, 0.7f + size * 0.6f));
                    return;
                case MC_Element.Ice:
                    MC_Vfx.Stream(body, new Color(0.85f, 0.95f, 1f), Mathf.Lerp(15f, 45f, size), seconds, 0.12f, 0.4f, -0.05f, 1.1f);
                    MC_FxRework.Ring(feet + Vector3.up * 0.04f, Vector3.up, new Color(0.75f, 0.92f, 1f, 0.8f), 1.6f + size, 0.4f, seconds);
                    return;
                case MC_Element.Wind:
                    MC_FxRework.Vortex(feet, new Color(0.85f, 0.95f, 0.95f, 0.6f), 1.2f + size, seconds, true);
                    return;
                case MC_Element.Dark:
                    MC_Vfx.Stream(body, new Color(0.15f, 0.05f, 0.25f), Mathf.Lerp(25f, 70f, size), seconds, 0.35f, 1.6f, -0.4f, 0.6f);
                    MC_FxRework.Smoke(feet, new Color(0.12f, 0.05f, 0.18f, 0.7f), seconds, 0.6f + size * 0.6f, 25f);
                    return;
                case MC_Element.Holy:
                    MC_Vfx.Stream(body, new Color(1f, 0.95f, 0.7f), Mathf.Lerp(15f, 40f, size), seconds, 0.15f, -0.8f, 0.1f, 1.4f);
                    MC_FxPlus.Glow(body.position + Vector3.up * 1.6f, new Color(1f, 0.95f, 0.75f), 1f + size, seconds, true);
                    return;
                case MC_Element.Impact:
                    RaiseDebris(feet, 0.6f + size * 0.6f, seconds + 0.2f, Mathf.RoundToInt(6f + size * 10f));
                    return;
                case MC_Element.Water:
                    MC_FxRework.Vortex(feet, new Color(0.4f, 0.7f, 1f, 0.6f), 1f + size, seconds, true);
                    return;
                default:
                    return;
            }
        }

        public static Color ColourOf(Unit u)
        {
            // This only reads the table; unlike Get, it never adds an entry for an unknown unit.
            Caster c; return u != null && casters.TryGetValue(u, out c) ? c.colour : new Color(0.75f, 0.85f, 1f);
        }

        internal static Caster Get(Unit u)
        {
            if (u == null) return null;
            Caster c;
            // Once more than 300 units are tracked, the whole table is dropped, so every caster
            // falls back to default settings on its next lookup.
            if (!casters.TryGetValue(u, out c)) { if (casters.Count > 300) casters.Clear(); c = new Caster(); casters[u] = c; }
            return c;
        }

        internal static float Near(Vector3 at)
        {
            Camera cam = MC_CombatHud.Cam();
            // Full strength up to 15 units from the camera, falling linearly to 0.3 at 60 units
            // and beyond. At 37.5 units it is 0.65. With no camera, the full 1 is used.
            return cam == null ? 1f : Mathf.Lerp(1f, 0.3f, Mathf.Clamp01((Vector3.Distance(cam.transform.position, at) - 15f) / 45f));
        }

        public static void OnAbilityHit(DataHandler victim, float damage, Unit damager)
        {
            if (victim == null || victim.mainRig == null || damage <= 0f) return;
            Caster src = damager != null && casters.TryGetValue(damager, out Caster sc) ? sc : null;
            float power = src != null ? src.intensity : 1f;
            // Damage is scaled so that 220 counts as full, then multiplied by the caster's
            // intensity, so size can exceed 1. For example, 110 damage at intensity 1 gives 0.5,
            // and 440 damage at intensity 2 gives 2. That is why volume clamps it again.
            float size = Mathf.Clamp01(damage / 220f) * power;
            // The ultimate window is measured in scaled game time, while the rate limits here use
            // unscaled time, so slow motion and hit stops don't stretch them.
            bool ult = src != null && Time.time < src.ultUntil;
            Vector3 p = victim.mainRig.position;
            // With no damager rig, the source is placed one unit behind the victim, so the hit
            // direction comes out as world forward.
            Vector3 from = damager != null && damager.data != null && damager.data.mainRig != null ? damager.data.mainRig.position : p - Vector3.forward;
            Vector3 dir = MC_UnitOps.Flat(p - from);

            // Any hit from the mod reads as a hit: flash, shove, spin and spark. This layer
            // doesn't depend on which effect we picked below, so it runs first.
            MC_CelHitFeel.OnHit(p, damage, ult);
            // A caster's own hit sound takes priority and skips both the SoundsOn check and the
            // distance falloff. Volume runs from 0.5 to 1 as size goes from 0 to 1.
            if (src != null && !string.IsNullOrEmpty(src.hitSound)) MC_Sound.Play(src.hitSound, p, 0.5f + 0.5f * Mathf.Clamp01(size), 1f);
            else if (src != null && src.sounds) PlayHit(src.element, p, 0.5f + 0.5f * Mathf.Clamp01(size));
            // Only strong hits spin the body, and never a body that is already dead.
            if (size > 0.45f && !victim.Dead) Spin(victim, dir, size);

            // The impact kit for the caster's element, colour and effect style.
            MC_Element el = src != null ? src.element : MC_Element.None;
            Color col = src != null ? src.colour : new Color(1f, 0.85f, 0.5f);
            MC_ImpactKit.Hit(victim, p, dir, Mathf.Clamp01(damage / 220f) * power, el, col, src != null ? src.fx : null);
            if (ult) MC_Impact.UltLaunch(victim, dir, damage);

            // Finished off with an ultimate: step back and savour it for a beat.
            if (ult && !victim.Dead && damage >= victim.health && Time.unscaledTime - lastUltKill > 2f && MC_CombatHooks.On(MC_CombatHooks.UltKillCam, true))
            {
                lastUltKill = Time.unscaledTime;
                MC_Vfx.SlowMo(0.25f, 0.55f);
                MC_CamShake.FovPunch(12f, 0.6f);
                MC_CamShake.PunchToward(p, 0.8f, 0.5f);
                MC_Waves.Ring(p, 7f, 0.6f, 0.1f);
            }

            // The limit is global, not per caster. Within 0.12 s of the last hit that got through,
            // a new hit passes only if it is strictly bigger than that one. Everything above this
            // line (hit layer, sound, spin, impact kit, kill cam) has already run for every hit;
            // only the hit stop and camera response below are throttled.
            if (Time.unscaledTime < nextFeel && size <= lastSize) return;   // rate-limit, keep the biggest hit
            nextFeel = Time.unscaledTime + 0.12f;
            lastSize = size;

            // The ultimate itself gets another small pause, so the hit it enables is what you notice.
            if (ult && src != null && !src.ultPaused)
            {
                src.ultPaused = true;
                MC_Vfx.HitStop(0.20f);
                MC_CamShake.FovPunch(9f, 0.35f);
                MC_CamShake.PunchToward(p, 0.6f, 0.30f);
            }
            else if (size > 0.15f) MC_Vfx.HitStop(Mathf.Lerp(0.015f, 0.12f, size));

            // Camera response scales with size and falls off with distance.
            float near = Near(p);
            if (size > 0.35f)
            {
                // With size 0.5 right next to the camera, the field of view punches by 5 degrees.
                MC_CamShake.FovPunch((2f + size * 6f) * near, 0.22f);
                MC_CamShake.PunchToward(p, size * 0.35f * near, 0.20f);
            }
            if (size > 0.10f) MC_CamShake.ShakeDir(dir, (0.04f + size * 0.22f) * near, 0.12f + size * 0.15f);
        }

        /// <summary>Torque the body round a horizontal axis perpendicular to the hit and give it a little
        /// push, so a strong hit reads as the body taking it.</summary>
        internal static void Spin(DataHandler d, Vector3 dir, float size)
        {
            if (d.allRigs == null || d.allRigs.AllRigs == null) return;
            // The axis is horizontal and at right angles to the hit, jittered by up to 0.4 and not
            // renormalised, so its length varies. A zero direction gives a purely random axis.
            Vector3 axis = Vector3.Cross(Vector3.up, dir).normalized + UnityEngine.Random.insideUnitSphere * 0.4f;
            foreach (Rigidbody b in d.allRigs.AllRigs)
            {
                if (b == null) continue;
                // VelocityChange ignores mass, so every rig part gets the same spin and push
                // whatever it weighs.
                b.AddTorque(axis * (size * 18f), ForceMode.VelocityChange);
                b.AddForce(Vector3.up * (size * 2.5f) + dir * (size * 2f), ForceMode.VelocityChange);
            }
            MC_LandDust.Watch(d, 2.5f, size);
        }

        public static bool SoundsOn { get { return MC_CombatHooks.On(MC_CombatHooks.AbilitySounds, true); } }

        /// <summary>Every sound in TABS' own sound bank, as "Category/soundRef".</summary>
        internal static List<string> allSounds;

        internal static List<string> All()
        {
            // The list is assigned before reading, so if reading the bank fails, the empty or
            // partial list stays cached and is never read again.
            if (allSounds == null)
            {
                allSounds = new List<string>();
                try
                {
                    foreach (SoundBankCategory c in ServiceLocator.GetService<SoundPlayer>().soundBank.Categories)
                        foreach (SoundEffectInstance i in c.soundEffects)
                            allSounds.Add(c.categoryName + "/" + i.soundRef);
                }
                catch (Exception e) { Debug.LogWarning("UC++ : ability sounds: could not read the sound bank: " + e.Message); }
            }
            return allSounds;
        }

        internal static string[] ElementWords(MC_Element e)
        {
            switch (e)
            {
                case MC_Element.Fire:      return new[] { "fire", "flame", "burn", "blaze", "dragon", "lava", "torch" };
                case MC_Element.Lightning: return new[] { "lightning", "thunder", "zap", "electric", "tesla", "spark", "storm" };
                case MC_Element.Ice:       return new[] { "ice", "freez", "frost", "snow", "crystal" };
                case MC_Element.Wind:      return new[] { "wind", "whoosh", "woosh", "swoosh", "swing", "air" };
                case MC_Element.Dark:      return new[] { "dark", "evil", "ghost", "necro", "shadow", "spook", "reaper", "curse" };
                case MC_Element.Holy:      return new[] { "holy", "heal", "angel", "bless", "chime", "bell", "light" };
                case MC_Element.Impact:    return new[] { "punch", "impact", "slam", "boulder", "stomp", "smash", "rock", "hammer" };
                case MC_Element.Water:     return new[] { "water", "splash", "wave", "bubble" };
                default:                   return new[] { "magic", "energy", "laser", "beam", "spell", "wizard" };
            }
        }

        /// <summary>What the event itself is, which matters more than what the ability's element is:
        /// a Holy staff still fires, explodes and hits.</summary>
        internal static string[] KindWords(string kind)
        {
            switch (kind)
            {
                case "charge":  return new[] { "charge", "cast", "spell", "magic", "build", "start" };
                case "release": return new[] { "cast", "shoot", "fire", "throw", "release", "launch", "whoosh", "swing" };
                case "hit":     return new[] { "hit", "impact", "explo", "punch", "smash", "land", "damage" };
                case "thunder": return new[] { "thunder", "lightning", "explo", "boom" };
                default:        return new[] { "explosion", "explo", "boom", "cannon", "bomb", "big" };
            }
        }

        internal static readonly Dictionary<string, List<string>> picks = new Dictionary<string, List<string>>();

        /// <summary>Pick sounds for an element + event, by scoring every sound in the bank against the
        /// words that mean that element and that event. Non-combat sounds are left out.</summary>
        internal static List<string> Candidates(MC_Element e, string kind)
        {
            string key = e + "/" + kind;
            if (picks.TryGetValue(key, out List<string> got)) return got;
            // Thunder and bass ignore the element and score on event words alone. Element words
            // weigh 3 and event words 2, so a name matching both (for example a fire word and
            // "explo" for a hit) scores 5.
            string[] ew = (kind == "thunder" || kind == "bass") ? new string[0] : ElementWords(e), kw = KindWords(kind);
            int best = 0;
            List<string> found = new List<string>();
            foreach (string raw in All())
            {
                string t = raw.ToLowerInvariant();
                // Names are lower-cased before matching, so every search word must be given in
                // lower case.
                if (t.Contains("music") || t.Contains("ui/") || t.Contains("voice") || t.Contains("song") || t.Contains("menu")) continue;
                int score = 0;
                foreach (string w in ew) if (t.Contains(w)) score += 3;
                foreach (string w in kw) if (t.Contains(w)) score += 2;
                // Clearing comes before adding, so the first sound that reaches a new best score
                // is kept.
                if (score > best) { best = score; found.Clear(); }
                // Only sounds tied at the top score stay. If nothing scores above zero, the list
                // is empty.
                if (score == best && score > 0) found.Add(raw);
            }
            // At most 12 are kept, the first in sound bank order.
            if (found.Count > 12) found.RemoveRange(12, found.Count - 12);
            // Results are cached per key, including an empty list, so the bank is scored only once
            // for each pair.
            picks[key] = found;
            MC_Log.Info("UC++ : ability sounds " + key + " -> " + (found.Count == 0 ? "(none found)" : string.Join(", ", found.ToArray())));
            return found;
        }

        internal static readonly Dictionary<string, float> lastPlayed = new Dictionary<string, float>();

        internal static void Play(string sound, Vector3 at, float volume, float pitch)
        {
            Camera cam = MC_CombatHud.Cam();
            // The falloff spans 15 to 75 units. At 45 units the volume is multiplied by 0.675 and
            // the pitch by 0.925. With no camera the distance counts as 10, which means no
            // falloff.
            float near = Mathf.Clamp01(((cam != null ? Vector3.Distance(cam.transform.position, at) : 10f) - 15f) / 60f);
            float v = volume * Mathf.Lerp(1f, 0.35f, near) * (MC_CombatHooks.AbilitySoundVolume != null ? MC_CombatHooks.AbilitySoundVolume.Value / 100f : 1f);
            // Pitch is also varied by up to 6% either way, so repeats don't sound identical.
            MC_Sound.Play(sound, at, v, pitch * Mathf.Lerp(1f, 0.85f, near) * UnityEngine.Random.Range(0.94f, 1.06f));
        }

        /// <summary>Play the sound for this element + event — the editor's pick if you set one, otherwise
        /// a sound from its own sound folder, otherwise one picked out of TABS' sound bank.</summary>
        internal static void PlayKind(MC_Element e, string kind, Vector3 at, float volume, float pitch)
        {
            string key = e + "/" + kind;
            // Each element and event pair is debounced to one play per 0.06 s of real time. The
            // time is stored even when no sound ends up playing.
            if (lastPlayed.TryGetValue(key, out float was) && Time.unscaledTime - was < 0.06f) return;
            lastPlayed[key] = Time.unscaledTime;
            if (MC_SoundFiles.Has(e, kind))                       // sound folder, or Custom
            {
                Camera cam = MC_CombatHud.Cam();
                float near = Mathf.Clamp01(((cam != null ? Vector3.Distance(cam.transform.position, at) : 10f) - 15f) / 60f);
                float v = volume * Mathf.Lerp(1f, 0.35f, near) * (MC_CombatHooks.AbilitySoundVolume != null ? MC_CombatHooks.AbilitySoundVolume.Value / 100f : 1f);
                // The sound-folder path drops volume with distance but, unlike Play, not pitch.
                MC_SoundFiles.Play(e, kind, at, v, pitch * UnityEngine.Random.Range(0.94f, 1.06f));
                return;
            }
            List<string> from = Candidates(e, kind);              // the game's own sounds
            if (from.Count > 0) Play(from[UnityEngine.Random.Range(0, from.Count)], at, volume, pitch);
        }

        /// <summary>Find the sounds whose names contain one of the given words, keep up to twelve of them,
        /// and play one at random.</summary>
        public static void PlayWords(string key, string[] words, Vector3 at, float volume, float pitch)
        {
            if (!SoundsOn) return;
            // The "w/" prefix keeps these entries apart from the Element/kind keys. The key alone
            // decides the cache, so a later call with the same key and different words reuses the
            // first pool.
            if (!picks.TryGetValue("w/" + key, out List<string> pool))
            {
                pool = new List<string>();
                foreach (string raw in All())
                    foreach (string w in words)
                    {
                        string t = raw.ToLowerInvariant();
                        if (t.Contains(w)) { pool.Add(raw); break; }
                    }
                if (pool.Count > 12) pool.RemoveRange(12, pool.Count - 12);
                picks["w/" + key] = pool;
                MC_Log.Info("UC++ : ability sounds " + key + " -> " + (pool.Count == 0 ? "(none found)" : string.Join(", ", pool.ToArray())));
            }
            if (pool.Count > 0) Play(pool[UnityEngine.Random.Range(0, pool.Count)], at, volume, pitch);
        }

        /// <summary>The ability-sound picks, callable from any mod: a hit for this element, the deep
        /// impact bass, or the long thunder crack.</summary>
        public static void PlayHit(MC_Element e, Vector3 at, float volume)      { if (SoundsOn) PlayKind(e, "hit", at, volume, 1f); }
        /// <summary>A deep low thud for a heavy impact.</summary>
        public static void PlayBass(Vector3 at) { if (SoundsOn) PlayKind(MC_Element.Impact, "bass", at, 1.3f, 0.55f); }
        /// <summary>A long thunder crack, delayed by how far away it is (light then sound).</summary>
        public static void Thunder(Vector3 at)
        {
            if (!SoundsOn) return;
            Camera cam = MC_CombatHud.Cam();
            float d = cam != null ? Vector3.Distance(cam.transform.position, at) : 10f;
            // The delay is distance divided by 120, capped at 1.2 s: 60 units gives 0.5 s. It runs
            // on the shared runner rather than on a caller.
            R.StartCoroutine(Later(Mathf.Min(1.2f, d / 120f), () => PlayKind(MC_Element.Lightning, "thunder", at, 1.1f, 0.7f)));
        }
        /// <summary>
        /// When the delay is zero, act runs at once inside StartCoroutine, without waiting a frame.
        /// </summary>
        internal static IEnumerator Later(float seconds, Action act)
        { if (seconds > 0f) yield return new WaitForSeconds(seconds); act(); }

        /// <summary>Scorch the ground where a fire ability lands, and a frost patch for ice.</summary>
        public static void Scar(Vector3 ground, float radius, MC_Element e)
        {
            if (!MC_CombatHooks.On(MC_CombatHooks.GroundCracks, false)) return;   // Settings -> Effects
            // Radius is kept between 0.4 and 8. The decal below further clamps it to 0.6 to 6 and
            // scales that by 2.2, giving 1.32 to 13.2.
            radius = Mathf.Clamp(radius, 0.4f, 8f);
            Color dark, glow;
            switch (e)
            {
                case MC_Element.Fire:      dark = new Color(0.08f, 0.04f, 0.02f, 0.8f); glow = new Color(1f, 0.45f, 0.08f); break;
                case MC_Element.Lightning: dark = new Color(0.06f, 0.06f, 0.07f, 0.75f); glow = new Color(1f, 0.95f, 0.5f); break;
                case MC_Element.Ice:       dark = new Color(0.75f, 0.9f, 1f, 0.6f); glow = new Color(0.6f, 0.9f, 1f); break;
                case MC_Element.Dark:      dark = new Color(0.08f, 0.02f, 0.12f, 0.8f); glow = new Color(0.6f, 0.15f, 1f); break;
                case MC_Element.Water:     dark = new Color(0.1f, 0.15f, 0.22f, 0.55f); glow = new Color(0.4f, 0.75f, 1f); break;
                case MC_Element.Holy:      dark = new Color(1f, 0.95f, 0.7f, 0.35f); glow = new Color(1f, 0.95f, 0.6f); break;
                default:                   dark = new Color(0.06f, 0.05f, 0.04f, 0.75f); glow = new Color(0.9f, 0.6f, 0.3f); break;
            }
            // A cracked-ground shape first, when that route takes it.
            if (MC_CelRoute.Crack(ground, radius, glow, e == MC_Element.Fire ? 3.5f : 2.5f))
            {
                if (e == MC_Element.Fire) Embers(ground, radius, 3f);
                return;
            }
            if (MC_Decals.On)
            {
                // A decal in the element's shape; fire gets a glowing crack decal on top.
                MC_ElementStyle st = MC_ElementStyle.Of(e, glow);
                string shape = e == MC_Element.Holy ? "circle" : (e == MC_Element.Ice ? "frost" : (e == MC_Element.Fire ? "scorch" : "crack"));
                // Fire lays a dark, unlit scorch here, and its glow comes from the crack decal
                // placed over it.
                MC_Decals.Place(ground, shape, e == MC_Element.Fire ? dark : st.decalColour, Mathf.Clamp(radius, 0.6f, 6f) * 2.2f, 10f, e != MC_Element.Fire && st.decalGlows, -1f);
                if (e == MC_Element.Fire) { MC_Decals.Place(ground, "crack", new Color(1f, 0.45f, 0.08f, 0.9f), Mathf.Clamp(radius, 0.6f, 6f) * 1.8f, 6f, true, -1f); Embers(ground, radius, 3f); }
                return;
            }
            // The line-drawn fallback caps the radius at 4, giving 5 + 2r cracks: 13 at radius 4
            // and 5 at radius 0.4.
            radius = Mathf.Min(radius, 4f);
            int n = 5 + (int)(radius * 2f);
            for (int i = 0; i < n; i++)
            {
                Vector3 dir = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up) * Vector3.forward;
                // Each crack starts at 0.3 r, bends at 0.7 to 1 r with up to 0.3 r of sideways
                // jitter, and ends at 1.2 to 1.9 r.
                Vector3 a = ground + dir * radius * 0.3f, bMid = ground + dir * radius * UnityEngine.Random.Range(0.7f, 1f)
                          + Quaternion.AngleAxis(90f, Vector3.up) * dir * UnityEngine.Random.Range(-0.3f, 0.3f) * radius, c = ground + dir * radius * UnityEngine.Random.Range(1.2f, 1.9f);
                // Each point is snapped to the terrain and lifted 0.04 so the line sits on the
                // ground surface rather than under it.
                Vector3[] line = { MC_PFx.Ground(a) + Vector3.up * 0.04f, MC_PFx.Ground(bMid) + Vector3.up * 0.04f, MC_PFx.Ground(c) + Vector3.up * 0.04f };
                // A wide dark line first, then a thinner glowing one along the same points on top
                // of it.
                MC_FxPlus.Beam(line, new Color(0.03f, 0.02f, 0.02f, 0.85f), 0.14f, 6f, 0.4f);
                MC_FxPlus.Beam(line, glow, 0.08f, e == MC_Element.Fire ? 3.5f : 1.5f, 0.9f);
            }
            if (e == MC_Element.Ice)
                for (int i = 0; i < 6; i++)
                {
                    Vector2 o2 = UnityEngine.Random.insideUnitCircle * radius;
                    MC_FxPlus.Streaks(MC_PFx.Ground(ground + new Vector3(o2.x, 0, o2.y)), glow, 6, 3f, 0.4f, 0.12f, -0.2f);
                }
            if (e == MC_Element.Fire) Embers(ground, radius, 3f);
        }

        /// <summary>Debris that jumps and tumbles off the ground, and settles flush against the terrain.</summary>
        public static void RaiseDebris(Vector3 ground, float scale, float seconds, int count = 14)
        {
            // The nested initializer places the new object at the ground point before the debris
            // starts.
            new GameObject("MC_Debris") { transform = { position = ground } }.AddComponent<MC_Debris>().Init(ground, scale, seconds, count);
        }

        /// <summary>Mist that sits over a spot and swirls: a haze wave and a few large soft pulsing blobs
        /// following the given transform for a while.</summary>
        public static void Haze(Transform follow, Color colour, float seconds, float size)
        {
            MC_Waves.Haze(follow.position + Vector3.up * 0.6f, size * 1.4f, seconds);
            for (int i = 0; i < 3; i++)
            {
                // Alpha is forced to 0.18 whatever alpha the given colour has.
                Color c = colour; c.a = 0.18f;
                MC_FxAnim h = MC_FxPlus.GlowPiece(follow.position, c, size * UnityEngine.Random.Range(0.8f, 1.3f), seconds, false);
                if (MC_ProcTex.On) h.GetComponent<MeshRenderer>().sharedMaterial = MC_FxPlus.Mat(MC_ProcTex.Cloud, MC_FxPlus.Bright(c));
                // Setting from equal to to stops the blobs from growing, leaving only the pulse to
                // animate their size.
                h.from = h.to; h.follow = follow;
                h.offset = UnityEngine.Random.insideUnitSphere * 0.4f + Vector3.up * 0.4f;
                h.pulse = 0.6f; h.pulseSpeed = UnityEngine.Random.Range(9f, 15f);
                h.inFrac = 0.15f; h.outFrac = 0.3f; h.spin = UnityEngine.Random.Range(-90f, 90f);
            }
        }

        /// <summary>Smouldering embers drifting up off the floor, with drifting grey smoke over them:
        /// for a fire the spell has left behind.</summary>
        public static void Embers(Vector3 at, float radius, float seconds)
        {
            GameObject holder = new GameObject("MC_Aftermath") { transform = { position = at + Vector3.up * 0.3f } };
            // The holder lives 3 s past the emission time, and anything attached to it goes with
            // it.
            UnityEngine.Object.Destroy(holder, seconds + 3f);
            MC_Vfx.Stream(holder.transform, new Color(1f, 0.5f, 0.12f), 25f * Mathf.Clamp(radius, 0.5f, 4f), seconds, 0.09f, 1.2f, -0.15f, Mathf.Max(0.5f, radius * 0.6f));
            MC_FxPlus.Puffs(holder.transform, new Color(0.25f, 0.23f, 0.22f, 0.55f), seconds, 8f * Mathf.Clamp(radius, 0.5f, 3f), 1.4f + radius * 0.2f, 1f);
        }

        /// <summary>The full fire aftermath: embers and smoke, scorched ground, and a guttering glow.</summary>
        public static void Aftermath(Vector3 at, float radius, Color colour)
        {
            Embers(at, radius, 2.5f);
            Scar(MC_PFx.Ground(at), radius * 0.6f, MC_Element.Fire);
            Flicker(at + Vector3.up, colour, false, 1.2f, radius * 3f);
        }

        /// <summary>Point light that flickers like guttering fire, or like a storm for lightning, and dies.</summary>
        public static void Flicker(Vector3 at, Color colour, bool lightning, float seconds, float range)
        {
            GameObject go = new GameObject("MC_Flicker") { transform = { position = at } };
            Light l = go.AddComponent<Light>();
            l.color = colour;
            // Range is kept between 3 and 30. Aftermath passes three times the radius.
            l.range = Mathf.Clamp(range, 3f, 30f);
            // Shadows are off for this light.
            l.shadows = LightShadows.None;           // dynamic lights on a heavy effect are a real cost
            MC_Flicker f = go.AddComponent<MC_Flicker>();
            f.life = seconds;
            f.lightning = lightning;
        }

        public static readonly string[] SoundSetNames = { "Automatic", "Off", "Fire", "Lightning", "Ice", "Wind", "Dark", "Holy", "Impact", "Water", "Energy" };
        public static readonly string[] IntensityNames = { "Normal", "Subtle", "Over the top" };

        public enum WindStyle { Focus, Strike, Ground, Aura, Dash }

        /// <summary>A curved slash of light where a melee swing actually lands, pointing the way it was
        /// going and spanning how wide the weapon really swings, in the given colour.</summary>
        public static void SlashArc(Vector3 centre, Vector3 forward, Vector3 normal, float radius, float degrees,
            Color colour, float life = 0.35f, float thickness = 0.35f)
        {
            // A failure is logged and swallowed, so a broken effect never interrupts the swing
            // that asked for it.
            try
            {
                // With no forward direction there is no way to orient the arc, so nothing is
                // drawn.
                if (forward.sqrMagnitude < 0.0001f) return;
                // A swinging blade made of the game's own blade mesh, when that is available.
                if (MC_TabsFx.Slash(centre, forward, normal, radius, degrees, colour, life, thickness)) return;
                float r = Mathf.Clamp(radius, 0.15f, 4f);
                float lifeClamped = Mathf.Max(0.2f, life);
                // The thickness is the largest of 1.3 times the requested value, 0.3 r and 0.15.
                // For r 2 and thickness 0.35 that gives 0.6.
                float thick = Mathf.Max(new[] { thickness * 1.3f, r * 0.3f, 0.15f });
                MC_LookArc.Blade(centre, forward, normal, r, degrees, colour, lifeClamped, thick, 4f, MC_CombatHooks.Quality >= 0.5f);
            }
            catch (Exception ex) { MC_Debug.Caught("slash arc", ex); }
        }

        /// <summary>A glowing portal on the ground: a flat disc, an expanding ring, a spinning rune ring,
        /// a column of light rising through it, and a fast inward spiral of light. For the summon spells.</summary>
        public static void Portal(Vector3 ground, Color colour, float size = 1.6f)
        {
            // When the route draws the portal itself, none of the layers below are added.
            if (MC_CelRoute.Portal(ground, colour, size)) return;
            MC_FxForms.Circle(ground, colour, size * 2.6f, 2.2f);                         // the glowing pool
            MC_FxAnim ring = MC_FxPlus.ShockwavePiece(ground, size * 0.2f, size, colour, 1.2f);
            ring.easePow = 6f; ring.spin = 160f; ring.outFrac = 0.4f;
            MC_FxAnim runes = MC_FxPlus.Piece("MC_PortalRune", MC_FxPlus.Quad, MC_FxPlus.StarTex, colour, ground + Vector3.up * 0.07f, Quaternion.Euler(90, 0, 0), 1.3f);
            runes.from = Vector3.one * size * 0.3f; runes.to = Vector3.one * size * 1.6f; runes.spin = -90f; runes.outFrac = 0.5f;
            MC_FxPlus.Pillar(ground, colour, size * 0.5f, 4f, 0.7f);                     // the column of light
            MC_FxPlus.Streaks(ground + Vector3.up * 0.2f, colour, 20, 6f, 0.5f, 0.1f, -0.6f);  // spiralling down in
            MC_Vfx.Flash(ground + Vector3.up, colour, 6f, 4f, 0.4f);
        }
    }
}
