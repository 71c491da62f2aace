using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;


namespace GarneNo
{
    // A crystal that pushes up out of the ground: a snap-scale grow at its foot, then the
    // break - a shower of shards and a pale burst, rock or ice.
    public class MC_Crystal : MonoBehaviour
    {
        public Vector3 size = Vector3.one;
        public float life = 3f;
        public float delay;
        public bool rock;

        float age;
        bool broken;

        void Update()
        {
            age += Time.deltaTime;
            // Nothing changes until delay has passed, so the object keeps the scale it was created
            // with. The whole span is delay + life + 0.2 s.
            float t = age - delay;
            if (t < 0f) return;
            if (t < 0.14f)
            {
                float f = t / 0.14f;
                // Overshoot while it grows: the stone kicks as it wedges home.
                float snap = 1f + Mathf.Sin(f * 3.1415927f) * 0.18f;
                // Only the height grows; width and depth are full from the start. At f = 0.5 snap
                // is 1.18, so the height is 0.59 of size.y, and by f = 1 snap is back to 1.
                transform.localScale = new Vector3(size.x, size.y * f * snap, size.z);
                return;
            }
            if (t < life)
            {
                transform.localScale = size;
                return;
            }
            if (!broken)
            {
                // The flag is set before the bursts, so they fire exactly once and every later
                // frame only sinks.
                broken = true;
                // Break at the top - the shards fly out sideways, not up with the stone.
                Vector3 top = transform.position + transform.up * size.y * 0.5f;
                if (rock)
                {
                    MC_Vfx.Burst(top, new Color(0.35f, 0.3f, 0.26f, 1f), 10, 3f, 0.2f, 0.8f, 1.5f, size.x);
                }
                else
                {
                    MC_FxPlus.Streaks(top, new Color(0.85f, 0.95f, 1f), 12, 5f, 0.5f, 0.1f, 1.2f);
                    MC_Vfx.Burst(top, new Color(0.8f, 0.93f, 1f, 0.9f), 10, 3f, 0.15f, 0.7f, 1.2f, size.x * 0.5f);
                }
            }
            // Then the body sinks back, fast - the ground as if it never rose.
            float sink = 1f - (t - life) / 0.2f;
            // For example, 0.1 s past life the crystal is at half scale, and at 0.2 s it is
            // destroyed.
            if (sink <= 0f) { Destroy(gameObject); return; }
            transform.localScale = new Vector3(size.x * sink, size.y * sink, size.z * sink);
        }
    }
    // Frame control for every effect - a shared budget, per-unit caps and a level of detail by
    // speed, crowd and distance.
    public static class MC_FxBudget
    {
        static readonly List<UnityEngine.Object> live = new List<UnityEngine.Object>();
        static readonly List<DataHandler> owners = new List<DataHandler>();
        static int prunedFrame = -1;
        static int crowdFrame = -1;
        static float crowd = 1f;
        static float windowStart;
        static int count;

        // True whenever the game is slowed or stopped.
        public static bool Slow { get { return Time.timeScale < 0.98f || MC_Hooks.Stopped; } }

        // How many tracked effects are still alive.
        public static int Live { get { Prune(); return live.Count; } }

        static void Prune()
        {
            // This runs at most once per frame, so effects destroyed later in the same frame still
            // count until the next one.
            if (prunedFrame == Time.frameCount) return;
            prunedFrame = Time.frameCount;
            // Walking backwards means RemoveAt never shifts an entry not yet visited. live and
            // owners lose the same index, so they stay parallel. Unity's == null is true for
            // destroyed objects, which is how finished effects drop out.
            for (int j = live.Count - 1; j >= 0; j--)
            {
                if (live[j] == null) { live.RemoveAt(j); owners.RemoveAt(j); }
            }
        }

        public static void Track(UnityEngine.Object o)
        {
            // A null is never added, so every live entry has an owner at the same index. The owner
            // is whatever MC_KitRunner.Owner holds at the moment of tracking, and that may be
            // null.
            if (o == null) return;
            Prune();
            live.Add(o);
            owners.Add(MC_KitRunner.Owner);
        }

        public static int PerUnit
        {
            get
            {
                float cap = MC_CombatHooks.EffectsPerUnit != null ? MC_CombatHooks.EffectsPerUnit.Value : 60f;
                // Quality is floored at 0.5, so the default 60 becomes 30 at Quality 0.3 or 0.5,
                // and 120 at Quality 2.
                return Mathf.RoundToInt(cap * Mathf.Max(0.5f, MC_CombatHooks.Quality));
            }
        }

        static int OwnedBy(DataHandler d)
        {
            int n = 0;
            for (int j = 0; j < owners.Count; j++) if (owners[j] == d) n++;
            return n;
        }

        // May THIS unit put out one more effect? A map-wide ceiling scaled by the quality setting,
        // a share per unit once the map is busy, and a cap on new effects per tenth of a second.
        // All kit effects pour through this gate.
        public static bool Allow()
        {
            Prune();
            int have = live.Count;
            bool slow = Slow;
            float speed = Mathf.Clamp01(Time.timeScale);
            // At Quality 1 the ceiling is 160 live effects, or 45 while slowed. Quality 0.5 halves
            // both.
            if (have >= (slow ? 45 : 160) * MC_CombatHooks.Quality) return false;
            // While slomo'd, effects are refused at random in proportion to how slow the game runs.
            if (slow && have > 12 && UnityEngine.Random.value > Mathf.Max(0.08f, speed)) return false;
            DataHandler caster = MC_KitRunner.Owner;
            // The per-unit share only applies once more than 20 effects are live. Effects tracked
            // with no owner never count against any unit.
            if (caster != null && have > 20 && OwnedBy(caster) >= PerUnit) return false;
            float now = Time.unscaledTime;
            // This uses unscaled time, so the window stays a real tenth of a second under slow
            // motion. count rises on every call that gets this far, refused ones included, so a
            // run of refusals keeps the gate shut until the window rolls over.
            if (now - windowStart > 0.1f) { windowStart = now; count = 0; }
            count++;
            return count <= (slow ? 12 : 45);  // a hard ceiling on new effects per tenth of a second
        }

        // Scale a particle count down while slomo'd, so the timestep does not open the throttle.
        public static int Particles(int n)
        {
            if (!Slow) return n;
            // For example, 40 particles at timeScale 0.1 become 10, since the factor never drops
            // below 0.25. The result is never less than 1.
            return Mathf.Max(1, Mathf.RoundToInt(n * Mathf.Max(0.25f, Mathf.Clamp01(Time.timeScale))));
        }

        // Scale a particle count by speed and by how much the player will see of the effect
        // where it happens.
        public static int Particles(int n, Vector3 at)
        {
            // Detail never goes below 0.25 and the result is at least 1.
            return Mathf.Max(1, Mathf.RoundToInt(Particles(n) * Detail(at)));
        }

        // The fraction of its effects worth emitting, given where it plays. Public so systems with
        // their own emitters thin with the same rule.
        public static float Detail(Vector3 at)
        {
            if (MC_CombatHooks.FxLod != null && !MC_CombatHooks.FxLod.Value) return 1f;
            // The crowd is re-read in steps of 30 frames, not once per frame.
            if (crowdFrame != Time.frameCount / 30)
            {
                // crowdFrame holds a 30-frame bucket index, not a frame number. Its starting value
                // of -1 forces a read on the first call. If the unit lookup throws, the crowd
                // counts as empty and detail stays full.
                crowdFrame = Time.frameCount / 30;
                int crowdSize = 0;
                try { crowdSize = MC_SceneCache.Units().Length; } catch (Exception) { }
                crowd = crowdSize > 300 ? 0.4f : crowdSize > 150 ? 0.6f : crowdSize > 80 ? 0.8f : 1f;
            }
            Camera cam = MC_CombatHud.Cam();
            float distance = 1f;
            if (cam != null)
            {
                float d = Vector3.Distance(cam.transform.position, at);
                // Full detail up close, ramping down to 0.3 between 35 and 115 units away.
                distance = d < 35f ? 1f : Mathf.Lerp(1f, 0.3f, Mathf.Clamp01((d - 35f) / 80f));
            }
            // For example, 75 units away gives 0.65, and with more than 300 units on the map that
            // becomes 0.26. Past 115 units in that crowd, 0.3 × 0.4 = 0.12, which is lifted to the
            // 0.25 floor. With no camera, only the crowd factor applies.
            return Mathf.Max(0.25f, distance * crowd);
        }
    }
    // Marks which unit an effect belongs to.
    public class MC_FxOwnerTag : MonoBehaviour
    {
        public DataHandler owner;
    }

    // Destroys its object once the lease runs out; Renew extends it.
    public class MC_FxLease : MonoBehaviour
    {
        float until;

        public static void Renew(GameObject go, float seconds)
        {
            if (go == null) return;
            MC_FxLease l = go.GetComponent<MC_FxLease>() ?? go.AddComponent<MC_FxLease>();
            // Renew overwrites the deadline, so a shorter renewal also shortens it. Time.time is
            // scaled, so a lease does not run down while time is stopped.
            l.until = Time.time + seconds;
        }
        void Update() { if (Time.time > until) Destroy(gameObject); }

        // How much of a normal-speed fixed step this frame covers. At normal speed, inside a
        // fixed step, or with no usable clocks, the answer is a whole one.
        static float normalStep = 0.02f;
        /// <summary>
        /// normalStep keeps the last fixed step seen at normal speed. It is 0.02 until one such
        /// frame has run.
        /// </summary>
        public static float FrameShare()
        {
            if (Time.inFixedTimeStep || Time.fixedDeltaTime <= 0f
                || Time.unscaledDeltaTime <= 0f) return 1f;
            // fixedDeltaTime captured at normal speed IS the normal-speed step.
            if (Time.timeScale >= 0.98f) { normalStep = Time.fixedDeltaTime; return 1f; }
            // A frame past the step clamp cannot spend more than one step's worth.
            return Mathf.Clamp01(normalStep * Time.deltaTime
                / (Time.fixedDeltaTime * Time.unscaledDeltaTime));
        }
    }

    // The element a strike or an ability is of; None is the plain look.
    public enum MC_Element
    {
        None, Fire, Lightning, Ice, Wind, Dark, Holy, Impact, Water, Energy, Blast, Cold
    }

    // For which element a strike is; each one has its own spark, its own puff, its own dirt.
    public struct MC_ElementStyle
    {
        public string spark;             // the streak that flies out
        public string puff;              // the cloud that forms
        public bool puffAdditive;        // glows rather than drifts
        public string decal;             // what the ground keeps
        public Color decalColour;        // the colour of that mark
        public bool decalGlows;
        public Color light;              // the flash that lights the ground for a frame
        public float decalChance;        // the odds the ground keeps a mark

        public static MC_ElementStyle Of(MC_Element e, Color colour)
        {
            // These defaults apply to None and to any element without a case: spark, smoke, a
            // scorch at 50%, and light in the strike's colour. Dark keeps the 0.5 chance, and
            // Impact keeps the default spark.
            MC_ElementStyle s = new MC_ElementStyle { spark = "spark", puff = "smoke", decal = "scorch",
                decalColour = new Color(0.1f, 0.08f, 0.07f, 0.8f), light = colour, decalChance = 0.5f };
            switch (e)
            {
                case MC_Element.Fire:
                    s.puff = "flame"; s.puffAdditive = true; s.decal = "scorch";
                    s.decalColour = new Color(0.08f, 0.04f, 0.02f, 0.85f);
                    s.light = new Color(1f, 0.55f, 0.2f); s.decalChance = 0.8f; break;
                case MC_Element.Lightning:
                    s.spark = "spark"; s.puff = "smoke"; s.decal = "crack";
                    s.decalColour = new Color(0.75f, 0.85f, 1f, 0.9f); s.decalGlows = true;
                    s.light = new Color(0.75f, 0.85f, 1f); s.decalChance = 0.6f; break;
                case MC_Element.Ice:
                    s.spark = "star"; s.puff = "smoke"; s.decal = "frost";
                    s.decalColour = new Color(0.8f, 0.93f, 1f, 0.75f);
                    s.light = new Color(0.7f, 0.9f, 1f); s.decalChance = 0.8f; break;
                case MC_Element.Dark:
                    s.spark = "ember"; s.puff = "smoke"; s.decal = "crack";
                    s.decalColour = new Color(0.55f, 0.15f, 1f, 0.9f); s.decalGlows = true;
                    s.light = new Color(0.55f, 0.2f, 1f); break;
                case MC_Element.Holy:
                    s.spark = "star"; s.puff = "glow"; s.puffAdditive = true; s.decal = "circle";
                    s.decalColour = new Color(1f, 0.95f, 0.65f, 0.6f); s.decalGlows = true;
                    s.light = new Color(1f, 0.95f, 0.7f); s.decalChance = 0.35f; break;
                case MC_Element.Water:
                    s.spark = "ember"; s.puff = "smoke"; s.decal = "blood";   // a wet stain
                    s.decalColour = new Color(0.25f, 0.45f, 0.65f, 0.45f);
                    s.light = new Color(0.4f, 0.7f, 1f); s.decalChance = 0.6f; break;
                case MC_Element.Impact:
                    s.puff = "smoke"; s.decal = "crack";
                    s.decalColour = new Color(0.06f, 0.05f, 0.04f, 0.85f);
                    s.light = new Color(1f, 0.85f, 0.6f); s.decalChance = 0.7f; break;
                case MC_Element.Wind:
                    // A null decal means no ground mark; Play tests for it.
                    s.spark = "spark"; s.puff = "smoke"; s.decal = null; break;
            }
            return s;
        }
    }

    // Returned emitter objects wait here and are reused for the next effect with the same key.
    public static class MC_FxPool
    {
        // A root that is never destroyed, where returned emitters wait.
        internal static Transform parking;
        internal static Transform Parking
        {
            get
            {
                // Unity's null check also catches a root that has been destroyed, in which case a
                // new one is built.
                if (parking == null)
                {
                    GameObject g = new GameObject("UC++ FxPool");
                    UnityEngine.Object.DontDestroyOnLoad(g);
                    parking = g.transform;
                }
                return parking;
            }
        }

        internal static readonly Dictionary<string, Stack<GameObject>> free = new Dictionary<string, Stack<GameObject>>();
        public static int Made;
        public static int Reused;

        public static GameObject Get(string key, Func<GameObject> make)
        {
            Stack<GameObject> stack;
            if (free.TryGetValue(key, out stack))
            {
                while (stack.Count > 0)
                {
                    GameObject g = stack.Pop();
                    // Entries destroyed while parked are popped and skipped.
                    if (g != null)
                    {
                        Reused++;
                        g.transform.SetParent(null, false);
                        g.SetActive(true);
                        return g;
                    }
                }
            }
            Made++;
            GameObject made = make();
            // Only newly made objects get the tag, and its key sends the object back to the same
            // stack on Return. make must return a live object.
            made.AddComponent<MC_Pooled>().key = key;
            return made;
        }

        public static void Return(GameObject g)
        {
            if (g == null) return;
            MC_Pooled tag = g.GetComponent<MC_Pooled>();
            // Objects that did not come from this pool are destroyed rather than parked.
            if (tag == null) { UnityEngine.Object.Destroy(g); return; }
            // The object is deactivated first, so while parked it stops rendering and its Update,
            // along with any pending ReturnAfter, stops running.
            g.SetActive(false);
            g.transform.SetParent(Parking, false);
            Stack<GameObject> stack;
            if (!free.TryGetValue(tag.key, out stack)) { stack = new Stack<GameObject>(); free[tag.key] = stack; }
            // At most 40 objects are parked per key; the rest are destroyed.
            if (stack.Count < 40) stack.Push(g);
            else UnityEngine.Object.Destroy(g);
        }
    }

    public class MC_Pooled : MonoBehaviour
    {
        public string key;
        public float returnAt = -1f;
        // Its own Update rather than Invoke, so the object hands itself back to the pool.
        internal void Update()
        {
            // returnAt is cleared before Return so a reused object does not hand itself back
            // again. Time.time is scaled, so under slow motion the wait runs longer in real time.
            if (returnAt > 0f && Time.time >= returnAt) { returnAt = -1f; MC_FxPool.Return(gameObject); }
        }
        /// <summary>
        /// A second call replaces the first deadline.
        /// </summary>
        public void ReturnAfter(float seconds) { returnAt = Time.time + seconds; }
    }

    // The combat read, once: a white-hot flash, the sparks that fly out the way the blow fell,
    // the element's smoke, and for the heavy ones a ring across the ground and the light the
    // burst cast - all one prefab, only re-driven per strike and handed back when it is done.
    public static class MC_ImpactKit
    {
        internal static int thisFrame;
        internal static int frame = -1;

        public static void Hit(DataHandler victim, Vector3 at, Vector3 dir, float size,
            MC_Element e, Color colour, MC_FxStyle fx = null)
        {
            if (fx != null)
            {
                // impact: 0 keep · 1 none · 2 small · 3 at least medium · 4 full
                if (fx.impact == 1) return;
                // The multiply by fx.size applies only to the parenthesised branch, so impact 2
                // gives min(size, 0.3) with no scaling, while 0, 3 and 4 are scaled by fx.size.
                // For example, with size 0.5 and fx.size 1.5, impact 2 gives 0.3, impact 3 gives
                // 0.9 and impact 4 gives 1.5, which Play's Clamp01 later cuts to 1.
                size = fx.impact == 2 ? Mathf.Min(size, 0.3f)
                    : (fx.impact == 3 ? Mathf.Max(size, 0.6f)
                    : fx.impact == 4 ? 1f : size) * fx.size;
            }
            if (MC_CombatHooks.ImpactFx != null && !MC_CombatHooks.ImpactFx.Value) return;
            // A hard cap on bursts per frame across the whole fight.
            if (frame != Time.frameCount)
            {
                frame = Time.frameCount; thisFrame = 0;
            }
            // The same unit struck again a moment later is no new read - it is the first one,
            // still on its way.
            float seen;
            // Only strikes that pass count toward the cap of 6 per frame. A repeat on the same
            // victim within 0.08 s of scaled time costs no slot.
            if (thisFrame >= 6 || (victim != null && lastOn.TryGetValue(victim, out seen)
                && Time.time - seen < 0.08f)) return;
            // The slot is spent before Play, so a Play that throws still uses it up.
            thisFrame++;
            if (victim != null)
            {
                // The map is cleared wholesale rather than trimmed, so past 400 victims the 0.08 s
                // memory starts over.
                if (lastOn.Count > 400) lastOn.Clear();
                lastOn[victim] = Time.time;
            }
            try { Play(at, dir, Mathf.Clamp01(size), e, colour, fx); }
            catch (Exception x) { MC_Debug.Caught("impact effect", x); }
        }

        internal static readonly Dictionary<DataHandler, float> lastOn = MC_BattleReset.Track(new Dictionary<DataHandler, float>());
        internal static float lastAftermath = -10f;

        internal static void Play(Vector3 at, Vector3 dir, float size, MC_Element e,
            Color colour, MC_FxStyle fx)
        {
            bool styles = MC_CombatHooks.ElementStyles == null || MC_CombatHooks.ElementStyles.Value;
            // With styles off the None defaults apply, but the light still takes the strike's
            // colour.
            MC_ElementStyle st = MC_ElementStyle.Of(styles ? e : MC_Element.None, colour);
            // st.spark may change here, and the pool key is built from it afterwards, so a custom
            // spark texture gets its own pooled prefab. The key names every field Make bakes in.
            if (fx != null && fx.sparkTex != null) st.spark = fx.sparkTex;
            Color bright = fx != null && fx.hasColour2 ? fx.colour2
                : MC_FxMat.WhiteHot(colour, 0.6f);
            // Counts thin by the budget's detail at this spot and the particle setting.
            float detail = MC_FxBudget.Detail(at) * MC_CombatHooks.Particles;

            // Assemble once - Return() reuses the whole hierarchy.
            GameObject go = MC_FxPool.Get("impact/" + st.spark + "/" + st.puff + "/" + st.puffAdditive,
                () => Make(st.spark, st.puff, st.puffAdditive));
            go.transform.position = at;
            ParticleSystem[] burst = go.GetComponentsInChildren<ParticleSystem>(true);
            Color white = MC_FxMat.WhiteHot(colour, 0.6f);

            // A burst well above the floor leaves no ground ring, dust or mark.
            Vector3 gnd = MC_PFx.Ground(at);
            bool airborne = at.y - gnd.y >= 2.5f;
            foreach (ParticleSystem p in burst)
            {
                // A reused emitter can still hold particles from its last strike, and Clear drops
                // them before this one emits.
                p.Clear();
                ParticleSystem.EmitParams ep = new ParticleSystem.EmitParams { applyShapeToPosition = false };
                // These names must match the children Make creates. A child with any other name
                // emits nothing.
                switch (p.name)
                {
                    case "flash":
                        if (!MC_Photo.Safe) break;
                        ep.position = at; ep.startColor = white; ep.startSize = 1.2f + size * 3.5f;
                        ep.startLifetime = 0.12f + size * 0.08f; ep.rotation = UnityEngine.Random.value * 360f;
                        p.Emit(ep, 1);
                        break;
                    case "sparks":
                    {
                        // For example, size 0.5 at detail 1 gives 21 sparks, and at detail 0.25 it
                        // gives 5. Speeds run from 3 to 9 + 9 × size.
                        int n = Mathf.Max(2, Mathf.RoundToInt((6f + size * 30f) * detail));
                        for (int i = 0; i < n; i++)
                        {
                            // With a zero dir, the spread is random with an upward lean.
                            Vector3 dirv = dir * 0.8f + UnityEngine.Random.insideUnitSphere
                                + Vector3.up * 0.4f;
                            Vector3 v = dirv.normalized * UnityEngine.Random.Range(3f, 9f + size * 9f);
                            ep.position = at; ep.velocity = v;
                            ep.startColor = UnityEngine.Color.Lerp(colour, bright, UnityEngine.Random.value * 0.8f);
                            ep.startSize = UnityEngine.Random.Range(0.08f, 0.2f + size * 0.2f);
                            ep.startLifetime = UnityEngine.Random.Range(0.25f, 0.5f + size * 0.3f);
                            p.Emit(ep, 1);
                        }
                        break;
                    }
                    case "ring":
                        // The ground shock, laid flat just above the floor.
                        if (airborne || !(size > 0.15f)) break;
                        ep.position = gnd + Vector3.up * 0.06f;
                        ep.velocity = Vector3.zero;
                        ep.startColor = new Color(colour.r, colour.g, colour.b, 0.7f);
                        ep.startSize = 2f + size * 6f;
                        ep.startLifetime = 0.3f + size * 0.25f;
                        p.Emit(ep, 1);
                        break;
                    case "puff":
                    {
                        // For example, size 0.6 gives 4 puffs at full detail and 1 at detail 0.25.
                        int n = Mathf.Max(1, Mathf.RoundToInt((1f + size * 5f) * detail));
                        // A glowing puff takes the strike's colour, smoke is grey, a dark strike deep violet.
                        Color throw_ = st.puffAdditive ? colour : new Color(0.55f, 0.5f, 0.45f, 0.6f);
                        if (e == MC_Element.Dark) throw_ = new Color(0.12f, 0.05f, 0.18f, 0.7f);
                        for (int i = 0; i < n; i++)
                        {
                            // Grounded puffs start 60% of the way from the hit down to the floor.
                            ep.position = (airborne ? at : Vector3.Lerp(at, gnd, 0.6f))
                                + UnityEngine.Random.insideUnitSphere * 0.3f;
                            ep.velocity = (UnityEngine.Random.insideUnitSphere + Vector3.up * 0.5f)
                                * (0.8f + size * 1.5f);
                            ep.startColor = throw_;
                            ep.startSize = 0.8f + size * 1.8f;
                            ep.startLifetime = UnityEngine.Random.Range(0.6f, 1.1f + size * 0.6f);
                            ep.rotation = UnityEngine.Random.value * 360f;
                            p.Emit(ep, 1);
                        }
                        break;
                    }
                }
            }
            MC_ImpactLight light = go.GetComponent<MC_ImpactLight>();
            // For example, size 1 gives range 12 and intensity 4 for 0.27 s. There is no light at
            // size 0.2 or less.
            if (light != null && size > 0.2f && MC_Photo.Safe)
                light.Flash(st.light, 4f + size * 8f, 1.5f + size * 2.5f,
                    0.12f + size * 0.15f, e == MC_Element.Lightning);

            // 2.2 s outlasts the longest particle here, a puff living up to 1.1 + 0.6 = 1.7 s.
            go.GetComponent<MC_Pooled>().ReturnAfter(2.2f);

            // The ground keeps the mark - but only where it was on the floor; a swing struck out in
            // the air has no decal to leave, so it leaves none.
            if (!airborne && st.decal != null && size > 0.25f && UnityEngine.Random.value < st.decalChance)
                MC_Decals.Place(gnd, st.decal, st.decalColour, 0.8f + size * 2.4f,
                    8f + size * 8f, st.decalGlows);

            if (size > 0.7f) MC_Waves.Ring(at, 2f + size * 5f, 0.35f + size * 0.2f, 0.05f + size * 0.05f);

            // Heavy blows on the floor leave something hanging over the ground, at most once
            // every 0.3 seconds.
            if (!airborne && size > 0.55f && UnityEngine.Time.time - lastAftermath > 0.3f)
            {
                // This throttle is a single timestamp for the whole fight, not one per unit.
                lastAftermath = UnityEngine.Time.time;
                Aftermath(gnd, size, e, colour);
            }
        }

        // What a heavy blow keeps hanging over the ground for a beat after it landed.
        public static void Aftermath(Vector3 ground, float size, MC_Element e, Color colour)
        {
            switch (e)
            {
                case MC_Element.Fire: MC_Feel.Embers(ground, 0.6f + size, 2.5f); break;
                case MC_Element.Ice: MC_FxRework.Smoke(ground, new Color(0.85f, 0.95f, 1f, 0.35f), 1.6f, 0.8f + size, 10f); break;
                case MC_Element.Dark: MC_FxRework.Smoke(ground, new Color(0.12f, 0.04f, 0.18f, 0.55f), 1.8f, 0.8f + size, 12f); break;
                case MC_Element.Holy: MC_FxPlus.Pillar(ground, colour, 0.4f + size * 0.4f, 3f, 0.8f); break;
                case MC_Element.Lightning: MC_Waves.Haze(ground + Vector3.up * 0.5f, 1.5f + size, 1.2f); break;
                default: MC_FxRework.Smoke(ground, new Color(0.55f, 0.5f, 0.45f, 0.4f), 1.4f, 0.8f + size, 10f); break;
            }
        }

        // One stopped, world-space particle system under the prefab, emitted by hand only.
        internal static ParticleSystem Part(Transform parent, string name, MC_FxMat.Kind kind, string tex, bool flat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            ParticleSystem p = go.AddComponent<ParticleSystem>();
            p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ParticleSystem.MainModule main = p.main;
            main.playOnAwake = false;
            main.loop = false;
            main.duration = 1f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 200;
            ParticleSystem.EmissionModule emission = p.emission;
            // With emission and shape off and playOnAwake false, particles come only from Emit
            // calls in Play. Each child holds at most 200 live particles.
            emission.enabled = false;
            ParticleSystem.ShapeModule shape = p.shape;
            shape.enabled = false;
            ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = MC_FxMat.Get(kind, tex);
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.maxParticleSize = 0.35f;
            // A horizontal billboard lies flat on the ground, which the ring needs.
            if (flat) renderer.renderMode = ParticleSystemRenderMode.HorizontalBillboard;
            return p;
        }

        internal static GameObject Make(string sparkTex, string puffTex, bool puffAdditive)
        {
            GameObject go = new GameObject("MC_Impact");

            // the flash - a white-hot burst that gets out of the way almost immediately
            ParticleSystem flash = MC_ImpactKit.Part(go.transform, "flash", MC_FxMat.Kind.Glow, "star", false);
            ParticleSystem.SizeOverLifetimeModule so = flash.sizeOverLifetime;
            so.enabled = true;
            so.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(new Keyframe(0f, 0.4f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0.2f)));

            // the sparks - long streaks that carry the direction of the blow
            ParticleSystem sparks = MC_ImpactKit.Part(go.transform, "sparks", MC_FxMat.Kind.Glow, sparkTex, false);
            ParticleSystemRenderer sparkRenderer = sparks.GetComponent<ParticleSystemRenderer>();
            if (sparkTex == "spark")
            {
                // real trails - the spark stretches along its own velocity
                sparkRenderer.renderMode = ParticleSystemRenderMode.Stretch;
                sparkRenderer.velocityScale = 0.06f;
                sparkRenderer.lengthScale = 1.5f;
            }
            ParticleSystem.MainModule sm = sparks.main;
            sm.gravityModifier = 0.8f;
            ParticleSystem.ColorOverLifetimeModule sc = sparks.colorOverLifetime;
            sc.enabled = true;
            sc.color = new ParticleSystem.MinMaxGradient(Fade());
            // drag slows the sparks as they fly
            ParticleSystem.LimitVelocityOverLifetimeModule sd = sparks.limitVelocityOverLifetime;
            sd.enabled = true;
            sd.drag = 2f;

            // the ring - the bright leading edge of the shock running out across the ground
            ParticleSystem ring = MC_ImpactKit.Part(go.transform, "ring", MC_FxMat.Kind.Glow, "shock", true);
            ParticleSystem.SizeOverLifetimeModule ro = ring.sizeOverLifetime;
            ro.enabled = true;
            ro.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(new Keyframe(0f, 0.15f, 0f, 3f), new Keyframe(1f, 1f, 0f, 0f)));
            ParticleSystem.ColorOverLifetimeModule rc = ring.colorOverLifetime;
            rc.enabled = true;
            rc.color = new ParticleSystem.MinMaxGradient(Fade());
            ring.GetComponent<ParticleSystemRenderer>().maxParticleSize = 3f;   // the ring may grow well past the default cap

            // the puff - the element's own smoke, drifting up and away
            ParticleSystem puff = MC_ImpactKit.Part(go.transform, "puff",
                puffAdditive ? MC_FxMat.Kind.Glow : MC_FxMat.Kind.Sprite, puffTex, false);
            // smoke and flame play their flipbook over each particle's life
            if (puffTex == "smoke" || puffTex == "flame")
                MC_FxMat.Flipbook(puff, puffAdditive ? MC_FxMat.Kind.Glow : MC_FxMat.Kind.Sprite, puffTex);
            ParticleSystem.MainModule pm = puff.main;
            pm.gravityModifier = puffAdditive ? -0.15f : -0.05f;   // fire rises, smoke drifts
            ParticleSystem.ColorOverLifetimeModule pc = puff.colorOverLifetime;
            pc.enabled = true;
            pc.color = new ParticleSystem.MinMaxGradient(Fade());
            ParticleSystem.SizeOverLifetimeModule ps = puff.sizeOverLifetime;
            ps.enabled = true;
            ps.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.4f));
            ParticleSystem.RotationOverLifetimeModule pr = puff.rotationOverLifetime;
            pr.enabled = true;
            pr.z = new ParticleSystem.MinMaxCurve(-0.8f, 0.8f);
            puff.GetComponent<ParticleSystemRenderer>().maxParticleSize = 0.6f;   // a little larger than the default cap

            // the cast light - off until a strike lights the ground
            Light light = new GameObject("light").AddComponent<Light>();
            light.transform.SetParent(go.transform, false);
            light.type = LightType.Point;
            light.shadows = LightShadows.None; // the flash casts no shadows
            light.enabled = false;

            // MC_ImpactLight finds the light child on its first Flash.
            go.AddComponent<MC_ImpactLight>();
            return go;
        }

        internal static Gradient Fade()   // strong at birth, gone by the end - nothing lingers for long
        {
            Gradient g = new Gradient();
            // The colour keys are white, so only alpha fades and each particle's start colour
            // carries the tint. Alpha runs 1 at birth, 0.7 at half life and 0 at the end.
            g.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.7f, 0.5f), new GradientAlphaKey(0f, 1f) });
            return g;
        }
    }

    // The brief point light a strike throws onto the ground around it, fading fast as it goes;
    // lightning flickers.
    public class MC_ImpactLight : MonoBehaviour
    {
        internal Light l;
        internal float start, life, peak;
        internal bool flicker;

        public void Flash(Color colour, float range, float intensity, float seconds, bool lightning)
        {
            // This searches inactive children too. With no light found, Flash does nothing.
            if (l == null) l = GetComponentInChildren<Light>(true);
            if (l == null) return;
            l.color = colour; l.range = range; l.intensity = intensity; l.enabled = true;
            peak = intensity; start = Time.time; life = seconds; flicker = lightning;
        }

        internal void Update()
        {
            if (l == null || !l.enabled) return;
            // life is floored at 0.01 s so a zero duration cannot divide by zero. Halfway through,
            // the intensity is half the peak.
            float t = (Time.time - start) / Mathf.Max(0.01f, life);
            if (t >= 1f) { l.enabled = false; return; }
            float falloff = 1f - t;
            if (flicker)   // lightning flickers
                falloff *= UnityEngine.Random.value > 0.4f ? 1f : 0.15f;
            l.intensity = peak * falloff;
        }

        /// <summary>
        /// When the pooled object is parked, the light goes out and Update stops fading it. The
        /// next Flash starts again from the peak.
        /// </summary>
        internal void OnDisable() { if (l != null) l.enabled = false; }
    }


    // Whether bright flashes may be shown, per the photosensitivity setting.
    public static class MC_Photo
    {
        /// <summary>
        /// With the setting unbound, flashes are allowed.
        /// </summary>
        public static bool Safe { get { return MC_CombatHooks.Photosensitive == null || !MC_CombatHooks.Photosensitive.Value; } }
    }
}
