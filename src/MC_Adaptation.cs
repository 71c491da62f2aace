/*
 * Tracks repeated damage per unit and turns it into resistance. Each hit is filed under tracks
 * keyed by damage kind, by attacker, or both, and enough spaced hits advance a track by one turn.
 * Reduction and CounterBonus read those turns back as a damage-reduction fraction and a
 * counter-damage bonus. Update slowly forgets idle tracks and drives a floating gold wheel that
 * spins on each turn. Settings come from the blueprint's "adapt." keys, and tempUntil with
 * tempSpeed allows a timed activation without the blueprint flag.
 */
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    public class MC_Adaptation : MonoBehaviour
    {
        /// <summary>
        /// hits counts exposures since the last turn and turns is the adaptation level. lastHit and
        /// lastTurn are Time.time stamps, and lastTurn starts at -99 so the first turn is not held
        /// back by the turn gap. label is the text shown when the track turns.
        /// </summary>
        internal class Track { public int hits, turns; public float lastHit, lastTurn = -99f; public string label; }

        internal Unit unit;
        internal UnitBlueprint bp;
        /// <summary>
        /// Keys look like "type:&lt;kind&gt;" or "unit:&lt;name&gt;". Entries are created on first
        /// exposure and are not removed here; only their turns decay.
        /// </summary>
        internal readonly Dictionary<string, Track> tracks = new Dictionary<string, Track>();
        /// <summary>
        /// While Time.time is before tempUntil, Active is true and the wheel shows even without
        /// blueprint flags, and tempSpeed divides the gap between turns.
        /// </summary>
        public float tempUntil, tempSpeed = 1f;

        internal GameObject wheel;
        /// <summary>
        /// wheelAngle eases toward wheelTarget in Update, and wheelGlow jumps to 1 on a turn and
        /// fades back to 0.
        /// </summary>
        internal float wheelAngle, wheelTarget, wheelGlow;

        internal static readonly Color Gold = new Color(1f, 0.82f, 0.35f);

        /// <summary>
        /// An existing component is returned only while Active, so an inactive one yields null
        /// rather than being replaced. A new one is added only when the blueprint enables
        /// adaptation.
        /// </summary>
        public static MC_Adaptation For(Unit u)
        {
            if (u == null) return null;
            var c = u.GetComponent<MC_Adaptation>();
            if (c != null) return c.Active ? c : null;
            return u.unitBlueprint != null && MC_UnitPowerStore.B(u.unitBlueprint, "adapt.enabled") ? Add(u) : null;
        }

        public static MC_Adaptation Add(Unit u)
        {
            // Reuses an existing component and rebinds unit and bp, so calling Add twice never
            // stacks components.
            var c = u.GetComponent<MC_Adaptation>() ?? u.gameObject.AddComponent<MC_Adaptation>();
            c.unit = u;
            c.bp = u.unitBlueprint;
            return c;
        }

        public bool Active
        {
            get
            {
                return (bp != null && MC_UnitPowerStore.B(bp, "adapt.enabled")) || Time.time < tempUntil;
            }
        }

        internal float F(string k) { return MC_UnitPowerStore.F(bp, "adapt." + k); }
        /// <summary>
        /// The max setting as a fraction clamped to 0..1, so 60 gives 0.6.
        /// </summary>
        internal float Cap { get { return Mathf.Clamp(F("max"), 0f, 100f) / 100f; } }
        // One turn is the fraction of you made good per turn; an asymptote never quite gets there.
        internal float Per { get { return Mathf.Clamp(F("perTurn"), 1f, 100f) / 100f; } }
        /// <summary>
        /// With Per 0.25 the levels are 0.25, 0.4375 and 0.578 for 1 to 3 turns; a cap of 0.5
        /// limits 3 turns to 0.5. Zero turns gives 0.
        /// </summary>
        internal float Of(int turns) { return Mathf.Min(Cap, 1f - Mathf.Pow(1f - Per, turns)); }

        internal string AttackerKey(Unit damager) { return "unit:" + MC_CombatHooks.UnitName(damager); }

        /// <summary>
        /// Mode 0 yields only the type key and mode 1 only the attacker key; any other mode yields
        /// both. Mode 1 with no damager yields an empty list.
        /// </summary>
        internal List<string> Keys(int kind, Unit damager)
        {
            int mode = MC_UnitPowerStore.I(bp, "adapt.mode");
            var r = new List<string>(2);
            if (mode != 1) r.Add("type:" + kind);
            if (mode != 0 && damager != null) r.Add(AttackerKey(damager));
            return r;
        }

        /// <summary>
        /// Takes the highest fraction among the matching tracks, so type and attacker tracks never
        /// stack. It returns 0 when no track matches.
        /// </summary>
        public float Reduction(int kind, Unit damager)
        {
            float f = 0f;
            foreach (var k in Keys(kind, damager))
            {
                Track t;
                if (tracks.TryGetValue(k, out t)) f = Mathf.Max(f, Of(t.turns));
            }
            return f;
        }

        public float CounterBonus(Unit victim)
        {
            if (!Active || victim == null) return 0f;
            Track t;
            if (!tracks.TryGetValue(AttackerKey(victim), out t) || t.turns == 0) return 0f;
            // The bonus scales with progress toward the cap: counter 40, cap 0.6 and Of 0.3 give
            // 0.4 × 0.5 = 0.2. The 0.01 floor avoids dividing by a zero cap.
            return Mathf.Max(0f, F("counter")) / 100f * (Of(t.turns) / Mathf.Max(0.01f, Cap));
        }

        public void Expose(int kind, Unit damager)
        {
            int need = Mathf.Max(1, MC_UnitPowerStore.I(bp, "adapt.hitsPerTurn"));
            // With turnTime 3 and tempSpeed 2 during the temporary window, the gap is 1.5 s; the
            // floors keep it at least 0.1 s and the divisor at least 0.2.
            float gap = Mathf.Max(0.1f, F("turnTime")) / Mathf.Max(0.2f, Time.time < tempUntil ? tempSpeed : 1f);
            var keys = Keys(kind, damager);
            var key = damager != null ? AttackerKey(damager) : null;
            // The attacker key is always recorded, even in type-only mode, so CounterBonus can
            // find an attacker track that Reduction would not read.
            if (key != null && !keys.Contains(key)) keys.Add(key);

            foreach (string k in keys)
            {
                Track t;
                if (!tracks.TryGetValue(k, out t)) tracks[k] = t = new Track { label = k.StartsWith("type:") ? MC_CombatHooks.KindNames[kind] : MC_CombatHooks.UnitName(damager) };
                t.hits++;
                t.lastHit = Time.time;
                // A turn needs enough hits, the time gap since the last turn, and room below the
                // cap, with a 1e-4 tolerance for float error. Extra hits keep accumulating while
                // the gap blocks a turn and reset only when it happens.
                if (t.hits >= need && Time.time - t.lastTurn >= gap && Of(t.turns) < Cap - 1e-4f)
                {
                    t.hits = 0;
                    t.turns++;
                    t.lastTurn = Time.time;
                    Turn(t);
                }
            }
        }

        // The clock: every track hit within the window moves one turn on.
        public void TurnAll(float within)
        {
            // Skips the hit count and gap checks that Expose uses, advancing every track hit
            // within the window that is not yet at the cap.
            foreach (var t in tracks.Values)
            {
                if (Time.time - t.lastHit > within) continue;
                if (Of(t.turns) >= Cap - 1e-4f) continue;
                t.turns++;
                t.hits = 0;
                t.lastTurn = Time.time;
                Turn(t);
            }
        }

        // The payoff runs once per adaptation: wheel turn, effects, optional heal and a debuff cleanse.
        internal void Turn(Track t)
        {
            // Without unit data or a rig nothing is shown, though the caller has already counted
            // the turn.
            var d = unit != null ? unit.data : null;
            if (d == null || d.mainRig == null) return;

            // Each turn adds 45 degrees, and Update spins at 240 degrees per second, so one turn
            // takes about 0.19 s.
            wheelTarget += 45f;
            wheelGlow = 1f;
            float pct = Of(t.turns) * 100f;
            MC_FloatText.Show(d.mainRig.transform, "ADAPTED: " + t.label.ToUpperInvariant() + "  " + pct.ToString("0") + "%", Gold);

            Vector3 pos = WheelPos(d);
            MC_Vfx.Burst(pos, Gold, 30, 4f, 0.25f, 0.5f, 0f, 0.4f);
            MC_Vfx.Flash(pos, Gold, 6f, 4f, 0.25f);
            MC_Vfx.Ring(MC_PFx.Ground(d.mainRig.position), Gold, 2f, 40);

            float heal = Mathf.Max(0f, F("heal"));
            // heal is a percentage of max health: 10 on a 500-health unit restores 50.
            if (heal > 0f) MC_PFx.Heal(d, d.maxHealth * heal / 100f);

            var tb = MC_TimedBuff.For(d);
            if (tb != null) tb.ClearDebuffs();

            // Only a cap of 99 or more can reach this banner.
            if (pct >= 99f) MC_Banner.Show("FULLY ADAPTED - " + t.label, Gold);
        }

        internal static Vector3 WheelPos(DataHandler d)
        {
            var anchor = d.head != null ? d.head : d.mainRig.transform;
            // The wheel floats 0.9 units above the head, or above the rig without one, scaled by
            // the unit's height scale with a floor of 0.5.
            return anchor.position + Vector3.up * (0.9f * Mathf.Max(0.5f, d.unit.transform.localScale.y));
        }

        internal void Update()
        {
            var d = unit != null ? unit.data : null;
            bool shown = d != null && !d.Dead && d.mainRig != null && Active
                      && (bp == null || MC_UnitPowerStore.B(bp, "adapt.wheel") || Time.time < tempUntil);

            // After forget seconds with neither hit nor turn, a track loses one turn. Resetting
            // lastTurn spaces later losses, so with forget 5 three turns decay over about 15 quiet
            // seconds. Forgetting runs even while the wheel is hidden.
            float forget = F("forget");
            if (forget > 0f)
            {
                foreach (var t in tracks.Values)
                    if (t.turns > 0 && Time.time - t.lastHit > forget && Time.time - t.lastTurn > forget)
                    {
                        t.turns--;
                        t.lastTurn = Time.time;
                    }
            }

            if (!shown)
            {
                // The wheel object is destroyed when hidden and rebuilt later, while wheelAngle
                // and wheelTarget are kept.
                if (wheel != null) Destroy(wheel);
                return;
            }
            if (wheel == null) wheel = BuildWheel();

            wheelAngle = Mathf.MoveTowards(wheelAngle, wheelTarget, Time.deltaTime * 240f);
            wheelGlow = Mathf.MoveTowards(wheelGlow, 0f, Time.deltaTime * 1.5f);
            wheel.transform.position = WheelPos(d);
            var cam = Camera.main;
            Vector3 face = cam != null ? wheel.transform.position - cam.transform.position : Vector3.forward;
            // Zeroing the vertical part keeps the wheel upright while it faces the camera. The
            // fallback covers a camera looking straight down.
            face.y = 0f;
            if (face.sqrMagnitude < 0.001f) face = Vector3.forward;
            // The unit yaws toward the camera and then rolls by wheelAngle, so the wheel spins in
            // its own plane.
            wheel.transform.rotation = Quaternion.LookRotation(face) * Quaternion.Euler(0f, 0f, wheelAngle);
            // Glow enlarges the wheel by up to 25%.
            wheel.transform.localScale = Vector3.one * Mathf.Max(0.5f, d.unit.transform.localScale.y) * (1f + wheelGlow * 0.25f);
            var c = Color.Lerp(Gold * 0.8f, Color.white, wheelGlow);
            foreach (var l in wheel.GetComponentsInChildren<LineRenderer>())
            {
                l.startColor = c;
                l.endColor = c;
            }
        }

        /// <summary>
        /// Builds local-space line renderers in the XY plane. The rim has radius 0.5 and 33 points
        /// that close the loop, and the hub has radius 0.12. Eight spokes reach 0.72 with thicker
        /// handle stubs from 0.66 to 0.78 beyond the rim.
        /// </summary>
        internal static GameObject BuildWheel()
        {
            var g = new GameObject("MC_AdaptationWheel");
            const float r = 0.5f;
            var rim = MC_Vfx.Line("Rim", Gold, 0.05f, 33);
            rim.useWorldSpace = false;
            rim.transform.SetParent(g.transform, false);
            for (int i = 0; i <= 32; i++)
            {
                float a = (i / 32f) * Mathf.PI * 2f;
                rim.SetPosition(i, new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * r);
            }
            var hub = MC_Vfx.Line("Hub", Gold, 0.05f, 17);
            hub.useWorldSpace = false;
            hub.transform.SetParent(g.transform, false);
            for (int i = 0; i <= 16; i++)
            {
                float a = (i / 16f) * Mathf.PI * 2f;
                hub.SetPosition(i, new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * 0.12f);
            }
            for (int s = 0; s < 8; s++)
            {
                float a = (s / 8f) * Mathf.PI * 2f;
                var dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                var spoke = MC_Vfx.Line("Spoke", Gold, 0.04f, 2);
                spoke.useWorldSpace = false;
                spoke.transform.SetParent(g.transform, false);
                spoke.SetPosition(0, dir * 0.12f);
                spoke.SetPosition(1, dir * 0.72f);
                var handle = MC_Vfx.Line("Handle", Gold, 0.09f, 2);
                handle.useWorldSpace = false;
                handle.transform.SetParent(g.transform, false);
                handle.SetPosition(0, dir * 0.66f);
                handle.SetPosition(1, dir * 0.78f);
            }
            return g;
        }

        /// <summary>
        /// The wheel is a separate, unparented object, so it must be destroyed along with the
        /// component.
        /// </summary>
        internal void OnDestroy() { if (wheel != null) Destroy(wheel); }
    }
}
