/*
 * Drives cosmetic options stored on a unit's blueprint: body tint and glowing eyes, weapon trails,
 * footprint effects, a particle weather cloud that follows the unit, ragdoll stiffness, and a
 * death animation. Ensure attaches the component once per unit when either the looks or the body
 * flag is set. Update then runs the body, trail, footprint and weather ticks each frame while the
 * unit lives, and LateUpdate rescales muscle control. Settings are read through MC_UnitPowerStore
 * on each use; the renderer list, the trails and the weather object are cached once built. Died is
 * static and starts the death coroutine on a shared runner, so it works whether or not this
 * component is present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace GarneNo
{
    /// <summary>
    /// Per-unit options picked in the Creator's Looks section: footprints, walk weather,
    /// trails that live ON the weapon, your own body colour, body stiffness, and what the
    /// character does when it dies.
    /// </summary>
    public class MC_UnitLooks : MonoBehaviour
    {
        /// <summary>
        /// The index of each name is the integer stored in the matching blueprint setting
        /// (looks.footsteps, looks.weather, looks.deathLook); index 0 turns the effect off, and
        /// Print, BuildWeather and DeathLook switch on these same indices.
        /// </summary>
        public static readonly string[] Footsteps = { "None", "Dust", "Fire", "Lightning", "Ice", "Shadow", "Petals", "Water splash" };
        public static readonly string[] Weathers = { "None", "Rain", "Snow", "Storm", "Ash", "Embers", "Petals", "Blizzard", "Sakura storm" };
        public static readonly string[] DeathLooks = { "Normal", "Turn to ash", "Freeze and shatter", "Melt", "Disintegrate (sparks)", "Vaporise", "Turn to gold", "Fade out", "Dissolve into motes", "Explode into pieces" };

        /// <summary>
        /// -1 marks the layer mask as not yet looked up; MapMask fills it on first use, and every
        /// instance shares it.
        /// </summary>
        private static int mapMask = -1;

        /// <summary>
        /// These are filled by Ensure; a component added any other way keeps them null, and Update
        /// then only clears weather.
        /// </summary>
        private Unit unit;
        private DataHandler data;
        private UnitBlueprint bp;

        /// <summary>
        /// The weapons the current trails were built for; TrailTick compares them with the
        /// WeaponHandler's weapons to decide whether to rebuild.
        /// </summary>
        private Weapon trailRight, trailLeft;
        private readonly List<TrailRenderer> trails = new List<TrailRenderer>();
        /// <summary>
        /// Each trail's position in the previous frame, used to turn movement into speed; a missing
        /// entry means a first frame, which counts as zero speed.
        /// </summary>
        private readonly Dictionary<TrailRenderer, Vector3> trailLast = new Dictionary<TrailRenderer, Vector3>();
        private float nextTrailScan;

        /// <summary>
        /// Index 0 is the left foot and 1 the right, matching the feet array in FootTick; footDown
        /// holds last frame's grounded state and footLast the time of that foot's last print.
        /// </summary>
        private readonly bool[] footDown = new bool[2];
        private readonly float[] footLast = new float[2];
        /// <summary>
        /// The cloud is created without a parent, so it does not move or die with the unit; it is
        /// destroyed explicitly on death, when looks switch off, and in OnDestroy.
        /// </summary>
        private GameObject weather;
        private float nextBolt;

        /// <summary>
        /// Filtered renderer list, built on the first tint and never refreshed, so renderers added
        /// later are not tinted.
        /// </summary>
        private List<Renderer> bodyParts;
        private MaterialPropertyBlock bodyBlock;
        private float nextBody;
        /// <summary>
        /// Keeps the glowing eyes from being started more than once.
        /// </summary>
        private bool eyesOn;

        // ----- attach -----

        /// <summary>Adds the component to a unit whose blueprint turns looks or body on.</summary>
        public static void Ensure(Unit u)
        {
            // Returns without effect on a null unit, a missing blueprint or a component already
            // present, so calling it repeatedly is harmless.
            if (u == null || u.unitBlueprint == null || u.GetComponent<MC_UnitLooks>() != null) return;
            // With only body.enabled set, the component is still added; Update then stops early,
            // but LateUpdate still applies stiffness.
            if (!MC_UnitPowerStore.B(u.unitBlueprint, "looks.enabled") &&
                !MC_UnitPowerStore.B(u.unitBlueprint, "body.enabled")) return;
            var l = u.gameObject.AddComponent<MC_UnitLooks>();
            l.unit = u;
            l.data = u.data;
            l.bp = u.unitBlueprint;
        }

        /// <summary>
        /// Read every frame, so turning looks off in the blueprint stops the ticks and removes the
        /// weather on the next Update.
        /// </summary>
        private bool Looks { get { return MC_UnitPowerStore.B(bp, "looks.enabled"); } }

        private static int MapMask
        {
            get { if (mapMask == -1) mapMask = LayerMask.GetMask("Map"); return mapMask; }
        }

        // ----- one tick: body, trails, footprints, weather -----
        void Update()
        {
            // A dead or rig-less unit stops every tick and drops its weather cloud; the component
            // itself stays attached.
            if (data == null || data.mainRig == null || data.Dead)
            {
                if (weather != null) Destroy(weather);
                return;
            }
            // Also stops, and drops the cloud, when MC_CombatHooks reports the UnitLooks hook as
            // off.
            if (!Looks || !MC_CombatHooks.On(MC_CombatHooks.UnitLooks, true))
            {
                if (weather != null) Destroy(weather);
                return;
            }
            try
            {
                // Each tick checks its own blueprint setting and returns early when it is off, so
                // one unit can use any mix of the four.
                BodyTick();
                TrailTick();
                FootTick();
                WeatherTick();
            }
            catch (Exception e)
            {
                // Any exception turns the whole component off: disabling it stops both Update and
                // LateUpdate, so body stiffness also ends for this unit, and only the message is
                // logged.
                UnityEngine.Debug.LogWarning("UC++ : looks: " + e.Message);
                enabled = false;
            }
        }

        /// <summary>
        /// Body stiffness (body.stiffness): muscleControl is set from ragdollControl scaled
        /// by this unit's stiffness, written after the game sets it. 1.0 = untouched.
        /// </summary>
        void LateUpdate()
        {
            if (data == null || data.Dead) return;
            if (!MC_UnitPowerStore.B(bp, "body.enabled")) return;
            // Example: stiffness 0.5 with ragdollControl 1 gives muscleControl 0.5; a value of 10
            // is clamped to 3, and 0 to 0.05.
            float k = MC_UnitPowerStore.F(bp, "body.stiffness");
            // At 1 the game's own muscleControl is left as it is instead of being rewritten every
            // frame.
            if (Mathf.Approximately(k, 1f)) return;
            data.muscleControl = data.ragdollControl * Mathf.Clamp(k, 0.05f, 3f);
        }

        // ----- body colour + glowing eyes -----
        void BodyTick()
        {
            // Glowing eyes — set once.
            if (MC_UnitPowerStore.B(bp, "looks.eyes") && !eyesOn && unit != null)
            {
                eyesOn = true;
                // eyeColour is stored as a Vector3 of r, g, b; the Color built from it has alpha
                // 1.
                Vector3 c = MC_UnitPowerStore.V(bp, "looks.eyeColour");
                MC_Vfx.GlowEyes(unit, new Color(c.x, c.y, c.z), 100000f);
            }

            // While another effect tints the unit, leave it alone and re-apply right after.
            float tinted;
            // MC_FxPlus.Tinting maps a unit to the time its other tint ends; while that time is
            // ahead, resetting nextBody to 0 makes the body colour return on the first frame after
            // it expires rather than up to a second later.
            if (unit != null && MC_FxPlus.Tinting.TryGetValue(unit, out tinted) && Time.time < tinted)
            {
                nextBody = 0f;
                return;
            }
            if (!MC_UnitPowerStore.B(bp, "looks.bodyTint") || Time.time < nextBody) return;
            // On this timer, any other write to _Color on these renderers is undone within about a
            // second.
            nextBody = Time.time + 1f; // re-applied every second
            if (bodyParts == null)
            {
                bodyParts = new List<Renderer>();
                // Prop meshes are gathered once here and compared by reference with each
                // renderer's shared mesh.
                HashSet<Mesh> props = PropMeshes(bp);
                foreach (var r in unit.GetComponentsInChildren<Renderer>())
                {
                    if (r == null) continue;
                    // Particle, line and trail renderers draw effects rather than body surfaces,
                    // so they are skipped.
                    if (r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                    // Never tint googly eyes.
                    if (r.GetComponentInParent<GooglyEye>() != null) continue;
                    // Hats/body pieces live under CharacterItems and held weapons under a
                    // Weapon — tinting them bleeds your body colour onto them.
                    if (r.GetComponentInParent<CharacterItem>() != null) continue;
                    if (r.GetComponentInParent<Weapon>() != null) continue;
                    // The creator's blueprint PROPS (Cylinders, Spheres, Pyramids...) are
                    // usually extra limbs/designs — leave them be.
                    if (props.Contains(MeshOf(r))) continue;
                    bodyParts.Add(r);
                }
                bodyBlock = new MaterialPropertyBlock();
            }
            Vector3 v = MC_UnitPowerStore.V(bp, "looks.bodyColour");
            float s = Mathf.Clamp01(MC_UnitPowerStore.F(bp, "looks.bodyStrength"));
            // Strength blends from white toward the chosen colour: colour (1,0,0) at strength 0.5
            // gives (1,0.5,0.5); strength 0 gives plain white.
            Color c2 = Color.Lerp(Color.white, new Color(v.x, v.y, v.z), s);
            c2.a = 1f; // your saved alpha was often 0 = invisible
            foreach (var r in bodyParts)
            {
                if (r == null) continue;
                // Reading the block first keeps any other per-renderer properties already set;
                // only _Color is replaced.
                r.GetPropertyBlock(bodyBlock);
                bodyBlock.SetColor("_Color", c2);
                r.SetPropertyBlock(bodyBlock);
            }
        }

        /// <summary>The mesh a renderer draws, skinned or plain; null when there is none.</summary>
        static Mesh MeshOf(Renderer r)
        {
            var smr = r as SkinnedMeshRenderer;
            if (smr != null) return smr.sharedMesh;
            var mf = r.GetComponent<MeshFilter>();
            return mf == null ? null : mf.sharedMesh;
        }

        /// <summary>Every mesh used by the blueprint's props, inactive children included.</summary>
        static HashSet<Mesh> PropMeshes(UnitBlueprint bp)
        {
            var set = new HashSet<Mesh>();
            // A blueprint without props yields an empty set, so no renderer is excluded on that
            // account.
            if (bp == null || bp.m_props == null) return set;
            foreach (var p in bp.m_props)
                if (p != null)
                    foreach (var r in p.GetComponentsInChildren<Renderer>(true))
                    {
                        var m = MeshOf(r);
                        if (m != null) set.Add(m);
                    }
            return set;
        }

        // ----- trails: emitters ON the weapon, emitting only while it swings fast -----
        void TrailTick()
        {
            if (!MC_UnitPowerStore.B(bp, "looks.trail")) return;
            if (Time.time >= nextTrailScan)
            {
                // Weapon changes are checked at most every two seconds, so a new weapon can go up
                // to that long without a trail.
                nextTrailScan = Time.time + 2f;
                var wh = unit.GetComponentInChildren<WeaponHandler>();
                // Trails are rebuilt only when either hand's weapon differs from the one recorded;
                // a missing WeaponHandler keeps the current trails.
                if (wh != null && (wh.rightWeapon != trailRight || wh.leftWeapon != trailLeft))
                {
                    // The old emitters are children of the old weapons, so their GameObjects are
                    // destroyed outright, and the speed history is cleared with them.
                    foreach (var t in trails) if (t != null) Destroy(t.gameObject);
                    trails.Clear();
                    trailLast.Clear();
                    trailRight = wh.rightWeapon;
                    trailLeft = wh.leftWeapon;
                    AddTrail(trailRight, data.rightHand);
                    AddTrail(trailLeft, data.leftHand);
                }
            }
            foreach (var t in trails)
            {
                if (t == null) continue;
                Vector3 p = t.transform.position;
                float speed;
                Vector3 last;
                // Speed is the emitter's world movement this frame divided by deltaTime, floored
                // at 0.0001 s so a zero-length frame cannot divide by zero.
                speed = trailLast.TryGetValue(t, out last)
                    ? (p - last).magnitude / Mathf.Max(0.0001f, Time.deltaTime) : 0f;
                trailLast[t] = p;
                // Example: moving 0.1 in a 0.02 s frame gives 5 units/s, above 3, so the trail
                // draws; slower swings and idle arms leave none.
                t.emitting = speed > 3f;
            }
        }

        /// <summary>
        /// One emitter per weapon. It sits at the corner of the weapon's bounds farthest from
        /// the hand, pulled a quarter of the way back toward the middle of the model.
        /// </summary>
        void AddTrail(Weapon w, Transform hand)
        {
            if (w == null) return;
            var rs = w.GetComponentsInChildren<Renderer>();
            if (rs.Length == 0) return;
            // Bounds start from the first renderer and grow to cover all of them, giving one
            // world-space box for the whole weapon.
            Bounds b = rs[0].bounds;
            foreach (var r in rs) b.Encapsulate(r.bounds);
            // Distance is measured from the hand when known, otherwise from the weapon's pivot.
            Vector3 swingRef = hand != null ? hand.position : w.transform.position;
            Vector3 swing = b.center;
            float best = -1f;
            // The three low bits of type pick the sign on each axis, covering all eight corners:
            // type 5 (binary 101) is the centre plus the extents with signs (+x, -y, +z).
            for (int type = 0; type < 8; type++)
            {
                Vector3 c = b.center + Vector3.Scale(b.extents, new Vector3(
                    (type & 1) == 0 ? -1 : 1, (type & 2) == 0 ? -1 : 1, (type & 4) == 0 ? -1 : 1));
                float d = (c - swingRef).sqrMagnitude;
                if (d > best) { best = d; swing = c; }
            }
            // Example: a corner 1 unit from the centre ends 0.75 units from it, on the same line.
            swing = Vector3.Lerp(swing, b.center, 0.25f);
            Color col = MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "looks.trailColour"), 1f);
            var go = new GameObject("MC_WeaponTrail");
            // Parented with worldPositionStays false and then placed by world position, so the
            // emitter keeps the computed point on the weapon as it moves.
            go.transform.SetParent(w.transform, false);
            go.transform.position = swing;
            var tr = go.AddComponent<TrailRenderer>();
            tr.material = MC_Vfx.SoftTrail;
            tr.time = 0.2f;
            tr.minVertexDistance = 0.05f;
            // Width is clamped to 0.02..3, and the curve narrows it linearly from full at the head
            // to zero at the tail, while colour fades to transparent over the 0.2 s life.
            tr.widthMultiplier = Mathf.Clamp(MC_UnitPowerStore.F(bp, "looks.trailWidth"), 0.02f, 3f);
            tr.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            tr.startColor = col;
            tr.endColor = new Color(col.r, col.g, col.b, 0f);
            tr.shadowCastingMode = ShadowCastingMode.Off;
            // Starts off; TrailTick turns emitting on only above the speed threshold.
            tr.emitting = false;
            trails.Add(tr);
        }

        // ----- footprints -----
        void FootTick()
        {
            int kind = MC_UnitPowerStore.I(bp, "looks.footsteps");
            // 0 or a negative value means no footprints; values above 7 pass here, but Print draws
            // nothing for them.
            if (kind <= 0) return;
            Transform[] feet = { data.footLeft, data.footRight };
            // Below 1.2 units/s of main-rig speed no prints are made, so standing units leave
            // none.
            bool moving = data.mainRig.velocity.magnitude > 1.2f;

            for (int i = 0; i < 2; i++)
            {
                Transform ft = feet[i];
                if (ft == null) continue;
                // The ray starts 0.1 above the foot and reaches 0.35 times the unit's y scale,
                // floored at 0.5: a unit scaled 2 checks 0.7, one scaled 0.2 checks 0.175. Only
                // the Map layer counts as ground.
                bool grounded = Physics.Raycast(ft.position + Vector3.up * 0.1f, Vector3.down,
                                                out RaycastHit hit, 0.35f * Mathf.Max(0.5f, unit.transform.localScale.y), MapMask);
                // A print fires on the frame a foot goes from airborne to grounded, while the unit
                // moves, and no sooner than 0.15 s after that foot's previous print.
                if (grounded && !footDown[i] && moving && Time.time - footLast[i] > 0.15f)
                {
                    footLast[i] = Time.time;
                    Print(kind, hit.point, hit.normal);
                }
                // Updated every frame, even when still, so a foot already planted does not print
                // when walking starts; it must lift and land again.
                footDown[i] = grounded;
            }
        }

        void Print(int kind, Vector3 at, Vector3 normal)
        {
            // The custom footprint colour is used only by the lightning print; the other kinds use
            // fixed colours.
            Color c = MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "looks.footColour"), 1f);
            // Effect size follows the unit's x scale, floored at 0.5, so tiny units still show a
            // visible print.
            float big = Mathf.Max(0.5f, unit.transform.localScale.x);
            switch (kind)
            {
                case 1: // dust
                    MC_Vfx.Burst(at, new Color(0.55f, 0.48f, 0.38f), 8, 1.5f * big, 0.35f * big, 0.6f, -0.05f, 0.15f);
                    break;
                case 2: // fire
                    MC_Vfx.Burst(at, new Color(1f, 0.5f, 0.1f), 10, 2f, 0.3f * big, 0.5f, -0.6f, 0.1f);
                    Mark(at, new Color(0.1f, 0.05f, 0.02f, 0.7f), 0.25f * big, 3f);
                    break;
                case 3: // lightning
                    // A short bolt from just above the landing point toward a random direction,
                    // 0.6 times the size long, lightened 40% toward white.
                    MC_Vfx.Lightning(at + Vector3.up * 0.05f, at + Vector3.up * 0.05f + UnityEngine.Random.onUnitSphere * 0.6f * big,
                                     Color.Lerp(c, Color.white, 0.4f), 0.03f, 0.12f, 4, 0.2f);
                    MC_Vfx.Burst(at, c, 6, 3f, 0.15f, 0.3f, 0f, 0.1f);
                    break;
                case 4: // ice
                    Mark(at, new Color(0.75f, 0.9f, 1f, 0.8f), 0.3f * big, 4f);
                    MC_Vfx.Burst(at, new Color(0.8f, 0.95f, 1f), 6, 1.5f, 0.15f, 0.4f, 0.2f, 0.1f);
                    break;
                case 5: // shadow
                    Mark(at, new Color(0.05f, 0.02f, 0.08f, 0.8f), 0.3f * big, 2.5f);
                    MC_Vfx.Burst(at, new Color(0.4f, 0.15f, 0.7f), 6, 1f, 0.25f, 0.6f, -0.3f, 0.15f);
                    break;
                case 6: // petals
                    MC_Vfx.Burst(at, new Color(1f, 0.65f, 0.8f), 8, 1.5f, 0.15f, 1.2f, 0.05f, 0.2f);
                    break;
                case 7: // water splash
                    MC_Vfx.Burst(at, new Color(0.5f, 0.75f, 1f), 12, 3f, 0.12f, 0.4f, 1.5f, 0.1f);
                    Mark(at, new Color(0.3f, 0.5f, 0.8f, 0.4f), 0.35f * big, 1.5f);
                    break;
            }
        }

        static void Mark(Vector3 at, Color c, float radius, float seconds)
        {
            // The disc is lifted 0.02 above the given point, has no parent so it stays where
            // placed, and is removed after the given number of seconds.
            var d = MC_PFx.NewDisc("MC_Footprint", c);
            MC_PFx.SetDisc(d, at + Vector3.up * 0.02f, radius, c);
            Destroy(d.gameObject, seconds);
        }

        // ----- weather: a cloud following the unit around -----
        void WeatherTick()
        {
            int kind = MC_UnitPowerStore.I(bp, "looks.weather");
            // 0 or below removes any cloud; positive kinds index the Weathers names.
            if (kind <= 0)
            {
                if (weather != null) Destroy(weather);
                return;
            }
            // The cloud takes its custom tint from the footprint colour setting; there is no
            // separate weather colour.
            if (weather == null) weather = BuildWeather(kind, MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "looks.footColour"), 1f));
            // Centred 9 above the main rig so precipitation falls onto the unit; embers (kind 5)
            // start 1 below it and rise.
            weather.transform.position = data.mainRig.position + Vector3.up * (kind == 5 ? -1f : 9f);

            // Storm lightning bolts striking the ground near the unit.
            if ((kind == 3 || kind == 7) && Time.time >= nextBolt)
            {
                // Storm and blizzard both run the bolt timer, one step every 1.5 to 4 s, but only
                // storm draws a bolt.
                nextBolt = Time.time + UnityEngine.Random.Range(1.5f, 4f);
                if (kind == 3)
                {
                    // Bolts land at a random point within 9 of the unit, snapped down by
                    // MC_PFx.Ground, and are drawn from 25 above that spot.
                    Vector2 o = UnityEngine.Random.insideUnitCircle * 9f;
                    Vector3 spot = MC_PFx.Ground(data.mainRig.position + new Vector3(o.x, 0f, o.y));
                    var col = new Color(0.8f, 0.85f, 1f);
                    MC_Vfx.Lightning(spot + Vector3.up * 25f, spot, col, 0.25f, 0.3f, 14, 1.4f);
                    MC_Vfx.Flash(spot + Vector3.up, col, 20f, 6f, 0.2f);
                }
                // Blizzard (7) is snow, not bolts.
            }
        }

        GameObject BuildWeather(int kind, Color custom)
        {
            var go = new GameObject("MC_Weather");
            var ps = go.AddComponent<ParticleSystem>();
            // The system is stopped and cleared before it is configured, and with playOnAwake off
            // it only starts at the Play call at the end.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true;
            main.playOnAwake = false;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // Capacity example: blizzard emits 500 per second that live 2.5 s, about 1250 alive,
            // under the 1500 cap; storm's 450 living 0.7 s need about 315.
            main.maxParticles = 1500;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            // Particles spawn across a flat 22 by 22 box around the cloud's position; embers
            // narrow it to 14 by 14 further down.
            shape.scale = new Vector3(22f, 0.5f, 22f);
            var emit = ps.emission;
            var pr = go.GetComponent<ParticleSystemRenderer>();
            pr.material = MC_Vfx.Additive;
            pr.shadowCastingMode = ShadowCastingMode.Off;
            // 0 none, 1 rain, 2 snow, 3 storm, 4 ash, 5 embers, 6 petals, 7 blizzard, 8 thick sakura storm.
            Color c; float rate, speed, size, life;
            float gravity = 0f;
            bool stretch = false;
            switch (kind)
            {
                case 1: // rain
                case 3: // storm
                    c = new Color(0.55f, 0.65f, 0.85f, 0.5f);
                    rate = kind == 3 ? 450f : 300f;
                    speed = 18f; size = 0.06f; life = 0.7f; stretch = true;
                    break;
                case 2: // snow
                    c = new Color(0.95f, 0.97f, 1f, 0.8f);
                    rate = 120f; speed = 1.5f; size = 0.12f; life = 6f;
                    break;
                case 4: // ash
                    c = new Color(0.45f, 0.42f, 0.4f, 0.7f);
                    rate = 90f; speed = 1f; size = 0.12f; life = 7f;
                    break;
                case 5: // embers: rise
                    c = new Color(1f, 0.45f, 0.1f, 0.9f);
                    rate = 60f; speed = 2f; size = 0.08f; life = 3f; gravity = -0.15f;
                    break;
                case 6: // petals
                case 8: // sakura storm (thick petals)
                    c = new Color(1f, 0.65f, 0.8f, 0.85f);
                    rate = kind == 8 ? 260f : 80f;
                    speed = kind == 8 ? 4f : 1.2f; size = 0.14f; life = 6f;
                    break;
                default: // 7 blizzard: dense, wild snow
                    c = new Color(0.95f, 0.97f, 1f, 0.85f);
                    rate = 500f; speed = 7f; size = 0.12f; life = 2.5f;
                    break;
            }
            // Custom colour is mixed in half-and-half only for ash, embers, petals and sakura
            // storm, and only when it is not near white (r+g+b under 2.95). Example: red (1,0,0)
            // over ash (0.45,0.42,0.4) gives (0.725,0.21,0.2) and keeps ash's alpha.
            if (custom.r + custom.g + custom.b < 2.95f && kind >= 4 && kind != 7)
                c = Color.Lerp(c, new Color(custom.r, custom.g, custom.b, c.a), 0.5f);
            main.startColor = c;
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size); // sizes vary a little
            main.startLifetime = life;
            // Start speed is zero, so all movement comes from the velocity module below; only
            // embers get gravity, and its negative value lifts them.
            main.startSpeed = 0f;
            main.gravityModifier = gravity;
            emit.rateOverTime = rate;
            // Movement comes from velocity-over-lifetime in world space: falling (rising for
            // embers) with a small sideways drift, wider for blizzard and sakura storm.
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            // Downward for every kind but embers. Rain at speed 18 gives a y velocity between
            // -21.6 and -14.4.
            float fall = kind == 5 ? speed : -speed;
            // Blizzard drift is 5.6 and sakura storm 3.2; every other kind drifts by up to 0.3
            // either way.
            float drift = kind == 7 || kind == 8 ? speed * 0.8f : 0.3f;
            vel.x = new ParticleSystem.MinMaxCurve(-drift, drift);
            vel.y = new ParticleSystem.MinMaxCurve(fall * 1.2f, fall * 0.8f); // a touch of spread
            vel.z = new ParticleSystem.MinMaxCurve(-drift, drift);
            // Blizzard's x range is then replaced with 2.8..8.4, so its snow always blows toward
            // +x instead of both ways.
            if (kind == 7) vel.x = new ParticleSystem.MinMaxCurve(drift * 0.5f, drift * 1.5f);
            if (stretch)
            {
                // Rain and storm drops are stretched along their velocity so they draw as streaks.
                pr.renderMode = ParticleSystemRenderMode.Stretch;
                pr.velocityScale = 0.04f;
                pr.lengthScale = 1f;
            }
            if (kind == 5) shape.scale = new Vector3(14f, 0.5f, 14f);
            ps.Play();
            return go;
        }

        void OnDestroy()
        {
            // Removing the component, or the unit along with it, also removes the cloud.
            if (weather != null) Destroy(weather);
        }

        // ===============================================================
        //  What the character does when it dies (any cause).
        // ===============================================================

        public static void Died(DataHandler d)
        {
            // Static entry point; it needs only the looks flag and a death look above 0, not an
            // MC_UnitLooks component on the unit.
            if (d == null || d.unit == null || d.unit.unitBlueprint == null) return;
            UnitBlueprint bp = d.unit.unitBlueprint;
            if (!MC_UnitPowerStore.B(bp, "looks.enabled")) return;
            int look = MC_UnitPowerStore.I(bp, "looks.deathLook");
            if (look <= 0) return;
            Color col = MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "looks.footColour"), 1f);
            // The coroutine runs on the MC_KitRunner instance, not on the dying unit's own
            // objects.
            MC_KitRunner.Instance.StartCoroutine(DeathLook(d, look, col));
        }

        /// <summary>The unit's renderers plus those of its attached extras.</summary>
        static List<Renderer> BodyRenderers(Unit u)
        {
            // Unlike the body tint list, this keeps weapons, items and props, and adds renderers
            // of the extras MC_ScaleSync reports as attached, so the death look covers everything
            // drawn for the unit.
            var rs = new List<Renderer>(u.GetComponentsInChildren<Renderer>());
            foreach (var e in MC_ScaleSync.Attached(u))
                if (e != null) rs.AddRange(e.GetComponentsInChildren<Renderer>());
            rs.RemoveAll(r => r == null || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer);
            return rs;
        }

        internal static void Tint(List<Renderer> rs, Color c)
        {
            // The same read-then-set of _Color as BodyTick, with one temporary block per call; the
            // fades call this every frame.
            var block = new MaterialPropertyBlock();
            foreach (var r in rs)
            {
                if (r == null) continue;
                r.GetPropertyBlock(block);
                block.SetColor("_Color", c);
                r.SetPropertyBlock(block);
            }
        }

        internal static void Hide(List<Renderer> rs)
        {
            // Renderers are disabled, not destroyed, so the ragdoll's objects and colliders
            // remain.
            foreach (var r in rs) if (r != null) r.enabled = false;
        }

        /// <summary>Where the body is — every rig, or the main rig when there are none.</summary>
        internal static List<Vector3> RigPoints(DataHandler d)
        {
            // Positions are taken at call time, so callers that need the pose before the body
            // moves or unfreezes read them first.
            var list = new List<Vector3>();
            if (d.allRigs != null && d.allRigs.AllRigs != null)
                foreach (var r in d.allRigs.AllRigs) if (r != null) list.Add(r.position);
            if (list.Count == 0 && d.mainRig != null) list.Add(d.mainRig.position);
            return list;
        }

        internal static void Freeze(DataHandler d, bool frozen)
        {
            // Kinematic rigidbodies stop simulating and hold the body in its pose; passing false
            // hands them back to physics.
            if (d.allRigs == null || d.allRigs.AllRigs == null) return;
            foreach (var r in d.allRigs.AllRigs)
                if (r != null) r.isKinematic = frozen;
        }

        private static IEnumerator DeathLook(DataHandler d, int look, Color custom)
        {
            Unit u = d.unit;
            if (u == null) yield break;
            List<Renderer> rs = BodyRenderers(u);
            // Effects centre on the main rig when present, otherwise on the unit's transform, and
            // ground is that point snapped down.
            Vector3 centre = d.mainRig != null ? d.mainRig.position : u.transform.position;
            Vector3 ground = MC_PFx.Ground(centre);
            switch (look)
            {
                case 1: // ash
                {
                    var ash = new Color(0.18f, 0.17f, 0.16f);
                    // Fades from white to ash over 0.7 s, one step per frame: at 0.35 s the colour
                    // is midway between white and ash.
                    for (float t = 0f; t < 0.7f; t += Time.deltaTime)
                    {
                        Tint(rs, Color.Lerp(Color.white, ash, t / 0.7f));
                        yield return null;
                    }
                    foreach (var p in RigPoints(d))
                        MC_Vfx.Burst(p, new Color(0.35f, 0.33f, 0.3f), 10, 1.2f, 0.25f, 1.6f, -0.1f, 0.15f);
                    // The body is hidden after dust bursts at every rig point; the dark disc left
                    // on the ground is removed after 8 s.
                    Hide(rs);
                    Mark(ground, new Color(0.12f, 0.11f, 0.1f, 0.85f), 0.8f, 8f); // the pile stays
                    break;
                }
                case 2: // freeze and shatter
                {
                    var ice = new Color(0.6f, 0.85f, 1f);
                    Tint(rs, ice);
                    // The body is held still while iced for 0.9 s; rig points are read before it
                    // is released, so shards spawn where the pose was.
                    Freeze(d, true);
                    MC_Vfx.Burst(centre, Color.white, 30, 2f, 0.2f, 0.4f, 0f, 0.4f);
                    yield return new WaitForSeconds(0.9f);
                    var points = RigPoints(d);
                    Hide(rs);
                    Freeze(d, false);
                    // Two cubes per rig point, each flung away from the centre at 4, plus up to 3
                    // of random velocity and 2 upward, and removed after 5 s.
                    foreach (var p in points)
                        for (int n = 0; n < 2; n++)
                        {
                            var sh = MC_PQ2.Prim(PrimitiveType.Cube, ice, true);
                            sh.transform.position = p + UnityEngine.Random.insideUnitSphere * 0.15f;
                            sh.transform.rotation = UnityEngine.Random.rotation;
                            sh.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.08f, 0.2f);
                            var rb = sh.AddComponent<Rigidbody>();
                            rb.mass = 0.2f;
                            rb.velocity = (p - centre).normalized * 4f + UnityEngine.Random.insideUnitSphere * 3f + Vector3.up * 2f;
                            Destroy(sh, 5f);
                        }
                    MC_Vfx.Burst(centre, ice, 60, 7f, 0.15f, 0.6f, 1f, 0.5f);
                    MC_Vfx.Flash(centre, ice, 6f, 3f, 0.2f);
                    break;
                }
                case 3: // melt
                {
                    // A custom colour near white (r+g+b at least 2.95) falls back to green goo;
                    // the same test picks the spark colour below.
                    Color goo = custom.r + custom.g + custom.b < 2.95f ? custom : new Color(0.4f, 1f, 0.2f);
                    Freeze(d, true);
                    var puddle = MC_PFx.NewDisc("MC_Puddle", new Color(goo.r, goo.g, goo.b, 0.7f));
                    Transform root = u.transform;
                    Vector3 start = root.position;
                    for (float t = 0f; t < 2f; t += Time.deltaTime)
                    {
                        float k = t / 2f;
                        // Sinks the root by up to 2.2 times its y scale, floored at 0.5, over 2 s:
                        // at 1 s a unit of scale 1 is 1.1 down and the puddle radius has grown
                        // from 0.2 to 0.75, reaching 1.3 at the end.
                        if (root != null) root.position = start + Vector3.down * k * 2.2f * Mathf.Max(0.5f, root.localScale.y);
                        Tint(rs, Color.Lerp(Color.white, goo, k));
                        MC_PFx.SetDisc(puddle, ground + Vector3.up * 0.02f, 0.2f + k * 1.1f, new Color(goo.r, goo.g, goo.b, 0.7f));
                        // About one frame in five adds a small drip burst near the ground point.
                        if (UnityEngine.Random.value < 0.2f)
                            MC_Vfx.Burst(ground + UnityEngine.Random.insideUnitSphere * 0.6f, goo, 3, 1f, 0.15f, 0.5f, -0.3f, 0.1f);
                        yield return null;
                    }
                    Hide(rs);
                    Destroy(puddle.gameObject, 6f);
                    break;
                }
                case 4: // electrocution
                {
                    Color zap = custom.r + custom.g + custom.b < 2.95f ? custom : new Color(0.4f, 0.9f, 1f);
                    // Six 0.06 s steps alternate hidden and shown, starting hidden and ending
                    // shown, about 0.36 s of flicker before the sparks.
                    for (int n = 0; n < 6; n++)
                    {
                        foreach (var r in rs) if (r != null) r.enabled = n % 2 == 1;
                        yield return new WaitForSeconds(0.06f);
                    }
                    foreach (var p in RigPoints(d))
                        MC_Vfx.Burst(p, zap, 14, 3f, 0.12f, 0.9f, -0.4f, 0.1f);
                    Hide(rs);
                    break;
                }
                case 5: // vaporise
                {
                    // No fade here: the flash and bursts fire on the same frame the body is
                    // hidden.
                    MC_Vfx.Flash(centre, Color.white, 12f, 8f, 0.25f);
                    MC_Vfx.Burst(centre, Color.white, 50, 5f, 0.3f, 0.4f, 0f, 0.5f);
                    MC_Vfx.Burst(centre, new Color(0.5f, 0.5f, 0.5f), 40, 1.5f, 0.6f, 1.6f, -0.3f, 0.6f);
                    Hide(rs);
                    break;
                }
                case 7: case 8: case 9:
                {
                    // Looks 7 to 9 come from MC_Ed2Death.Play; its enumerator is stepped here and
                    // each yielded value passed on, so waits inside it run as part of this
                    // coroutine.
                    IEnumerator extra = MC_Ed2Death.Play(d, look, custom, rs, centre, ground);
                    while (extra.MoveNext())
                        yield return extra.Current;
                    break;
                }
                case 6: // gold statue
                {
                    var gold = new Color(1f, 0.8f, 0.25f);
                    // The gold look freezes and tints the body but never hides it, so a gold
                    // statue stays in place.
                    Freeze(d, true);
                    for (float t = 0f; t < 0.6f; t += Time.deltaTime)
                    {
                        Tint(rs, Color.Lerp(Color.white, gold, t / 0.6f));
                        yield return null;
                    }
                    MC_Vfx.Burst(centre, gold, 40, 3f, 0.15f, 0.6f, 0f, 0.5f);
                    MC_Vfx.Flash(centre, gold, 6f, 3f, 0.3f);
                    break;
                }
            }
        }
    }
}
