/*
 * Leaves fading footprint quads on surfaces and provides helpers that push, move, teleport and
 * spawn units. MC_Footprint builds a tinted quad and hands it to MC_FadeAway, which holds the
 * colour, fades it out, then destroys the object along with its material and any mesh it owns.
 * MC_UnitOps applies velocity changes to every rigidbody of a unit, limiting only the main
 * rigidbody's speed. It shortens teleports so they do not end inside the "Map" layer and spawns
 * blueprints around a grounded point. Spawned objects can be collected in the shared world list
 * and destroyed together by ClearWorld.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// A fading mark left where a unit puts its foot down - sized to the limb, on the map.
    /// </summary>
    public static class MC_Footprint
    {
        /// <summary>
        /// Built once on first use; every Mat call clones it, so each footprint tints its own
        /// material and nothing else.
        /// </summary>
        static Material baseMat;

        public static Material Mat(Color c)
        {
            if (baseMat == null) baseMat = new Material(Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color"));
            // The clone belongs to the caller; for footprints, MC_FadeAway destroys it in
            // OnDestroy.
            return new Material(baseMat) { color = c };
        }

        public static void Make(Vector3 at, Vector3 normal, Vector3 forward, float size, Color colour, float life)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "MC_Footprint";
            // Removing the collider keeps the mark from blocking physics; Destroy takes effect at
            // the end of the frame.
            UnityEngine.Object.Destroy(go.GetComponent<Collider>());
            // Forward is flattened onto the surface; if it ran almost along the normal (for
            // example straight down onto flat ground), the projection is near zero and world
            // forward is used instead.
            Vector3 fwd = Vector3.ProjectOnPlane(forward, normal);
            if (fwd.sqrMagnitude < 0.001f) fwd = Vector3.forward;
            // Lifted 0.02 along the normal so the quad sits just above the surface instead of
            // inside it.
            go.transform.position   = at + normal * 0.02f;
            // A quad shows its face toward local -Z, so aiming +Z at -normal turns the face
            // outward along the normal, and local up runs along the walking direction.
            go.transform.rotation   = Quaternion.LookRotation(-normal, fwd);
            // The mark is longer than it is wide: size 0.5 gives a quad 0.3 wide and 0.5 long.
            go.transform.localScale = new Vector3(size * 0.6f, size, 1f);
            var mr = go.GetComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.sharedMaterial    = Mat(colour);
            var fade = go.AddComponent<MC_FadeAway>();
            // Full opacity for the first 70% of life, then a linear fade.
            fade.life = life; fade.colour = colour; fade.holdFraction = 0.7f;
        }
    }

    /// <summary>Lingers for a while then dissolves.</summary>
    public class MC_FadeAway : MonoBehaviour
    {
        /// <summary>
        /// Seconds until destruction; the maths treats anything below 0.01 as 0.01.
        /// </summary>
        public float life = 1f;
        /// <summary>
        /// Fraction of life spent at full alpha before fading starts.
        /// </summary>
        public float holdFraction;
        public Color colour = Color.white;
        /// <summary>
        /// Destroyed along with this object when set.
        /// </summary>
        public Mesh ownedMesh;
        float age;
        Material mat;

        void Start()
        {
            var rend = GetComponent<Renderer>();
            // Tints and later destroys whichever material the renderer holds at Start; without a
            // renderer only the timed destroy runs.
            mat = rend != null ? rend.sharedMaterial : null;
        }

        void Update()
        {
            age += Time.deltaTime;
            float f = age / Mathf.Max(0.01f, life);
            if (mat != null)
            {
                // Example: life 2, hold 0.7, age 1.7 gives f 0.85, so a = 1 - 0.15/0.3 = 0.5, half
                // the starting alpha.
                float a = f < holdFraction ? 1f : 1f - (f - holdFraction) / Mathf.Max(0.01f, 1f - holdFraction);
                mat.color = new Color(colour.r, colour.g, colour.b, colour.a * Mathf.Clamp01(a));
            }
            // Once a full life has passed the object is destroyed, and OnDestroy then frees the
            // material and mesh.
            if (f >= 1f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (mat != null) Destroy(mat);
            if (ownedMesh != null) Destroy(ownedMesh);
        }
    }

    public static class MC_UnitOps
    {
        /// <summary>
        /// Objects listed here are destroyed by ClearWorld; the list passes through
        /// MC_BattleReset.Track when it is created.
        /// </summary>
        public static readonly System.Collections.Generic.List<UnityEngine.GameObject> world =
            MC_BattleReset.Track(new System.Collections.Generic.List<UnityEngine.GameObject>());
        /// <summary>
        /// Returns the horizontal direction as a unit vector, or world forward when the vector is
        /// zero or vertical.
        /// </summary>
        public static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            return v.sqrMagnitude > 0.0001f ? v.normalized : Vector3.forward;
        }

        /// <summary>
        /// Adds the velocity change to every rigidbody of the unit, capped so the main
        /// rigidbody does not go faster than the top speed.
        /// </summary>
        public static void Impulse(DataHandler d, Vector3 velocityChange)
        {
            // A registered hook that returns true swallows the impulse completely.
            if (MC_Hooks.ImpulseHeld != null && MC_Hooks.ImpulseHeld(d, velocityChange)) return;
            if (!MC_PFx.Alive(d) || d.allRigs == null || d.allRigs.AllRigs == null) return;
            // Squared magnitude is compared with 64, so only changes of 8 or more are boosted by
            // 15%.
            if (velocityChange.sqrMagnitude >= 8f * 8f && MC_FrameCfg.UltLaunchOn) velocityChange *= 1.15f;
            float   cap      = MC_FxBudget.Slow ? 18f : 30f;
            Vector3 current  = d.mainRig != null ? d.mainRig.velocity : Vector3.zero;
            Vector3 proposed = current + velocityChange;
            // The clamp applies only when the result would exceed the cap and speed the main rig
            // up. Example: current (0,0,25), change (0,0,10), cap 30 gives proposed 35, so the
            // change shrinks to (0,0,5). A rig already above the cap keeps its speed but can still
            // change direction, and slowing impulses pass unchanged.
            if (proposed.magnitude > cap && proposed.magnitude > current.magnitude)
                velocityChange = Vector3.ClampMagnitude(proposed, Mathf.Max(cap, current.magnitude)) - current;
            // Every rigidbody gets the same change, so the limbs move together, even though the
            // cap was measured on the main rig only.
            foreach (var rb in d.allRigs.AllRigs)
                if (rb != null) rb.AddForce(velocityChange, ForceMode.VelocityChange);
            MC_Impact.OnImpulse(d, velocityChange);
            // Uses the final, possibly capped, vertical change.
            if (velocityChange.y >= 4f && MC_FrameCfg.CombatOn) MC_CombatState.Launched(d, velocityChange.y);
        }

        private static int mapMask = -1;
        /// <summary>
        /// -1 marks "not looked up yet"; a result of 0 means there is no Map layer, and SafeOffset
        /// then leaves offsets untouched.
        /// </summary>
        internal static int MapMask { get { if (mapMask == -1) mapMask = LayerMask.GetMask("Map"); return mapMask; } }
        /// <summary>Shortens an offset so it does not end inside the map, and returns zero if nowhere is clear.</summary>
        public static Vector3 SafeOffset(Vector3 from, Vector3 offset)
        {
            // The offset is returned as is when there is no Map layer, when it is tiny, or when a
            // 0.35 sphere at its end touches no map.
            if (MapMask == 0 || offset.sqrMagnitude < 0.0001f ||
                !Physics.CheckSphere(from + offset, 0.35f, MapMask, QueryTriggerInteraction.Ignore)) return offset;
            // Tries 90%, 80% and so on down to 10% of the offset and keeps the first clear one; an
            // offset of length 5 is first tried at 4.5.
            for (int i = 9; i >= 1; i--)
            {
                Vector3 o = offset * (i / 10f);
                if (!Physics.CheckSphere(from + o, 0.35f, MapMask, QueryTriggerInteraction.Ignore)) return o;
            }
            return Vector3.zero;
        }

        public static void Teleport(DataHandler d, Vector3 offset)
        {
            if (d == null || d.allRigs == null || d.allRigs.AllRigs == null) return;
            if (d.mainRig != null)
            {
                // Only with a main rig is the offset shortened and the blink effect played;
                // otherwise the raw offset is applied.
                offset = SafeOffset(d.mainRig.position, offset);
                MC_FxForms.Blink(d, d.mainRig.position, d.mainRig.position + offset, MC_Feel.ColourOf(d.unit));
            }
            Move(d, offset);
        }

        /// <summary>
        /// Every rigidbody is shifted by the same offset and stopped, so the unit arrives at rest.
        /// </summary>
        public static void Move(DataHandler d, Vector3 offset)
        {
            if (d == null || d.allRigs == null || d.allRigs.AllRigs == null) return;
            foreach (var rb in d.allRigs.AllRigs)
                if (rb != null) { rb.position += offset; rb.velocity = Vector3.zero; }
        }

        /// <summary>
        /// Accepts a GameObject or any Component; anything else gives null.
        /// </summary>
        public static GameObject AsGameObject(object item)
        {
            var go = item as GameObject;
            if (go != null) return go;
            var c = item as Component;
            return c != null ? c.gameObject : null;
        }

        public static List<GameObject> SpawnUnits(UnitBlueprint what, int count, Vector3 pos, Vector3 facing,
                                                 Team team, float healthPercent, bool noRepeat)
        {
            var spawned = new List<GameObject>();
            // The point is grounded once and every unit spawns around it.
            Vector3 at = MC_PFx.Ground(pos);
            facing.y = 0f;
            if (facing.sqrMagnitude < 0.01f) facing = Vector3.forward;
            for (int i = 0; i < count; i++)
            {
                // Several units scatter randomly within 1.5 of the point; a single unit spawns
                // exactly on it. All are raised 0.1.
                Vector2 ring = count > 1 ? UnityEngine.Random.insideUnitCircle * 1.5f : Vector2.zero;
                try
                {
                    var list = what.Spawn(at + new Vector3(ring.x, 0.1f, ring.y), Quaternion.LookRotation(facing), team);
                    // An empty result is skipped without a retry, so the returned list can be
                    // shorter than count.
                    if (list == null || list.Length == 0 || list[0] == null) continue;
                    if (noRepeat) list[0].AddComponent<MC_NoRepeatPowers>();
                    // Health is set later only for percentages strictly between 0 and 100.
                    if (healthPercent > 0f && healthPercent < 100f)
                        MC_KitRunner.Instance.StartCoroutine(SetHealthLater(list[0], healthPercent));
                    spawned.Add(list[0]);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("UC++ : could not spawn unit: " + e.Message);
                    // The first exception stops the whole batch; units already spawned are still
                    // returned.
                    break;
                }
            }
            return spawned;
        }

        public static void ClearWorld()
        {
            foreach (var go in world)
                if (go != null) UnityEngine.Object.Destroy(go);
            world.Clear();
        }

        internal static System.Collections.IEnumerator SetHealthLater(GameObject go, float percent)
        {
            // Waits two frames before reading the Unit. Example: maxHealth 200 at 25% gives 50;
            // the result never drops below 1.
            yield return null;
            yield return null;
            var unit = go != null ? go.GetComponent<Unit>() : null;
            if (unit != null && unit.data != null)
                unit.data.health = Mathf.Max(1f, unit.data.maxHealth * percent / 100f);
        }
    }
}
