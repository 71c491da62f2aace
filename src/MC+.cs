/*
 * Shared helpers for projectile behaviours: searching units by team and distance, spawning copies
 * of projectile prefabs, scheduling delayed actions, and dropping bombs, plus a cached scan of
 * live projectiles. The flight behaviours here derive from MC_FlyBase and override Fly. One makes
 * nearby enemy shots cancel each other through MC_ClashRules. One scales damage and size by the
 * time since the shooter's previous shot. One aims ahead of a moving target, and one fans out
 * copies after Released is called. Static state is shared by every caller: the projectile cache,
 * the clash tick timer and the per-shooter last-shot times.
 */
using System;
using System.Collections;
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.Workshop;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    public static class MC_PQ
    {
        /// <summary>
        /// Component types destroyed on every copy made by Fire. MC_SplitOnRelease is among them,
        /// so a split copy cannot split again.
        /// </summary>
        private static readonly Type[] Spawners = new Type[]
        {
            typeof(MC_RingBurst), typeof(MC_DropBombs), typeof(MC_ShootWhileFlying), typeof(MC_RainFromSky),
            typeof(MC_SplitMidAir), typeof(MC_HitSpawnProjectile), typeof(MC_EchoHit), typeof(MC_SplitOnRelease),
        };

        /// <summary>
        /// Resolves the hit to the Unit on the root of its transform, so a hit on any child object
        /// under a unit's root reports that unit. Returns null when the hit or its transform is
        /// missing.
        /// </summary>
        public static Unit UnitOf(HitData hit)
        {
            if (hit == null || hit.transform == null) return null;
            return hit.transform.root.GetComponent<Unit>();
        }

        /// <summary>
        /// When hasTeam is false, every unit that passes MC_PFx.Alive counts as a foe.
        /// </summary>
        public static bool IsFoe(DataHandler d, bool hasTeam, Team team)
        {
            return MC_PFx.Alive(d) && (!hasTeam || d.team != team);
        }

        /// <summary>
        /// Linear scan comparing squared distances, so only units strictly inside range qualify;
        /// skip lets callers exclude units already picked. For example, range 10 starts bestD at
        /// 100, and a unit 9 away (81) beats one 9.5 away (90.25). Returns null when nothing is in
        /// range.
        /// </summary>
        public static DataHandler Nearest(Vector3 pos, float range, bool hasTeam, Team team, bool allies = false, System.Collections.Generic.ICollection<DataHandler> skip = null)
        {
            DataHandler best = null;
            float bestD = range * range;
            foreach (DataHandler d in MC_PFx.Units())
            {
                if (!MC_PFx.Alive(d)) continue;
                if (skip != null && skip.Contains(d)) continue;
                // In allies mode only teammates are kept, so nothing matches without a team.
                // Otherwise teammates are dropped, and with no team nobody is.
                if (allies ? (!hasTeam || d.team != team) : (hasTeam && d.team == team)) continue;
                float dist = (d.mainRig.position - pos).sqrMagnitude;
                if (dist < bestD) { bestD = dist; best = d; }
            }
            return best;
        }

        /// <summary>
        /// Unlike Nearest, this uses an inclusive 3D distance test and returns every match in scan
        /// order. It builds a fresh list on each call.
        /// </summary>
        public static System.Collections.Generic.List<DataHandler> Within(Vector3 pos, float radius, bool hasTeam, Team team, bool allies = false)
        {
            var list = new System.Collections.Generic.List<DataHandler>();
            foreach (DataHandler d in MC_PFx.Units())
            {
                if (!MC_PFx.Alive(d)) continue;
                if ((d.mainRig.position - pos).magnitude > radius) continue;
                if (allies ? (!hasTeam || d.team != team) : (hasTeam && d.team == team)) continue;
                list.Add(d);
            }
            return list;
        }

        // Instantiates a projectile prefab and launches it in a fixed world direction, carrying the owner's team.
        public static GameObject Fire(GameObject template, GameObject owner, Vector3 pos, Vector3 velocity)
        {
            // A near-zero velocity has no look direction, so nothing is spawned and null is
            // returned.
            if (template == null || velocity.sqrMagnitude < 0.0001f) return null;
            var go = UnityEngine.Object.Instantiate(template, pos, Quaternion.LookRotation(velocity));
            go.transform.localScale = template.transform.localScale;
            // DestroyImmediate removes these components, including those on inactive children,
            // before they can run Start or Update on the copy.
            foreach (Type t in Spawners)
                foreach (var c in go.GetComponentsInChildren(t, true))
                    UnityEngine.Object.DestroyImmediate(c);
            MC_PFx.ClearUnitsHit(go.GetComponent<ProjectileHit>());
            // Team and spawner come from the owner's TeamHolder; without one, the copy keeps
            // whatever TeamHolder the prefab had.
            var ownerTeam = owner != null ? owner.GetComponent<TeamHolder>() : null;
            if (ownerTeam != null)
            {
                var th = go.GetComponent<TeamHolder>();
                if (th == null) th = go.AddComponent<TeamHolder>();
                th.team = ownerTeam.team;
                th.spawner = ownerTeam.spawner;
            }
            go.AddComponent<MC_SetVelocityOnce>().velocity = velocity;
            // Every copy is destroyed after 12 seconds, even if it never hits.
            UnityEngine.Object.Destroy(go, 12f);
            return go;
        }

        /// <summary>
        /// An assigned prefab wins. The saved name is looked up only when the prefab is null and
        /// the name is non-empty, and the lookup's result is returned as is.
        /// </summary>
        public static GameObject Template(GameObject chosen, string savedName)
        {
            if (chosen == null && !string.IsNullOrEmpty(savedName)) chosen = MC_ProjectileBehaviours.FindProjectileByName(savedName);
            return chosen;
        }

        /// <summary>
        /// The coroutine runs on MC_KitRunner.Instance rather than the caller, so the action still
        /// fires if the scheduling object is destroyed first.
        /// </summary>
        public static void Later(float seconds, Action action)
        {
            MC_KitRunner.Instance.StartCoroutine(LaterRoutine(seconds, action));
        }

        private static IEnumerator LaterRoutine(float seconds, Action action)
        {
            // A zero or negative delay still waits one frame, so the action never runs inside the
            // caller's own call.
            if (seconds <= 0f) yield return null;
            else yield return new WaitForSeconds(seconds);
            // Exceptions from the action are logged as warnings instead of escaping into the
            // coroutine.
            try { action(); }
            catch (Exception e) { Debug.LogWarning("UC++ : projectile behaviour: " + e.Message); }
        }

        public static void DropBomb(Vector3 from, float damage, float radius, bool hasTeam, Team team, Unit by, Color colour)
        {
            Vector3 ground = MC_PFx.Ground(from);
            // Fall time is free fall under gravity 15, t = sqrt(2h/15), clamped to 0.05 to 2
            // seconds. From 7.5 above ground that is 1 s. Height floors at 0.1, giving about 0.115
            // s. The explosion is scheduled at the ground point for when the bolt's duration ends.
            float drop = Mathf.Max(0.1f, from.y - ground.y);
            float fall = Mathf.Clamp(Mathf.Sqrt(2f * drop / 15f), 0.05f, 2f);
            MC_PFx.Bolt(from, ground, colour, 0.04f, fall);
            Later(fall, () => MC_ExplosionHelper.Explode(ground, damage, radius, 400f, null, Mathf.Max(0.4f, radius / 4f), null, hasTeam, team, by));
        }
    }

    public static class MC_PQ2
    {
        private static float nextRefresh;

        private static readonly System.Collections.Generic.List<ProjectileHit> projectiles = new System.Collections.Generic.List<ProjectileHit>();

        /// <summary>
        /// Returns one shared list, rebuilt at most every 0.15 s. Between rebuilds, entries may be
        /// destroyed or finished, so callers must check each one and must not keep or change the
        /// list.
        /// </summary>
        public static System.Collections.Generic.List<ProjectileHit> Projectiles()
        {
            // The second test rebuilds when Time.time is more than 1 s behind the stored deadline;
            // otherwise the cache would stay stale until that old deadline.
            if (Time.time >= nextRefresh || Time.time < nextRefresh - 1f)
            {
                nextRefresh = Time.time + 0.15f;
                projectiles.Clear();
                projectiles.AddRange(UnityEngine.Object.FindObjectsOfType<ProjectileHit>());
            }
            return projectiles;
        }

        /// <summary>
        /// Keeps cached projectiles within radius of pos, except self and finished or inactive
        /// ones. Teammates' shots are dropped only when both teams can be read, so a shot with no
        /// readable team counts as an enemy.
        /// </summary>
        public static System.Collections.Generic.List<ProjectileHit> EnemyShots(Vector3 pos, float radius, GameObject self)
        {
            bool hasTeam = MC_PFx.TryTeam(self, out Team team);
            var list = new System.Collections.Generic.List<ProjectileHit>();
            foreach (ProjectileHit p in Projectiles())
            {
                if (p == null || p.gameObject == self || p.done || !p.gameObject.activeInHierarchy) continue;
                if (hasTeam && MC_PFx.TryTeam(p.gameObject, out Team other) && other == team) continue;
                if ((p.transform.position - pos).magnitude <= radius) list.Add(p);
            }
            return list;
        }

        public static void SetVisible(GameObject go, bool visible)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
                r.enabled = visible;
        }

        public static float Health(DataHandler d)
        {
            // Health fraction. The floor of 1 on maxHealth prevents division by zero, so health
            // 0.5 of maxHealth 0.5 reports 0.5, not 1.
            return d.health / Mathf.Max(1f, d.maxHealth);
        }

        public static float FlatDist(Vector3 a, Vector3 b)
        {
            return new Vector2(a.x - b.x, a.z - b.z).magnitude;
        }

        /// <summary>
        /// Horizontal unit direction. Vertical, zero or NaN input fails the negated test and falls
        /// back to world forward.
        /// </summary>
        public static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            if (!(v.sqrMagnitude > 0.0001f)) return Vector3.forward;
            return v.normalized;
        }

        /// <summary>
        /// Builds a Unity primitive whose collider is removed unless keepCollider is set. If the
        /// Standard shader cannot be found, the primitive keeps its default material.
        /// </summary>
        public static GameObject Prim(PrimitiveType type, Color colour, bool keepCollider = false)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            if (!keepCollider) UnityEngine.Object.Destroy(go.GetComponent<Collider>());
            Shader shader = Shader.Find("Standard");
            if (shader != null)
                go.GetComponent<MeshRenderer>().material = MC_OwnedMaterial.On(go, new Material(shader) { color = colour });
            return go;
        }
    }

    // Clashing projectiles: the bigger hit survives with the difference.
    public class MC_ProjectileClash : MC_FlyBase
    {
        public float radius = 0.8f;

        protected override void Fly(float dt)
        {
            ProjectileHit other = null;
            float bestD = radius * radius;
            // Candidates are gathered within radius + 1, but only those strictly inside radius
            // survive the squared test. With radius 0.8, a shot 1.2 away is gathered and then
            // rejected, since 1.44 > 0.64.
            foreach (ProjectileHit p in MC_PQ2.EnemyShots(transform.position, radius + 1f, gameObject))
            {
                float d = (p.transform.position - transform.position).sqrMagnitude;
                if (d < bestD) { bestD = d; other = p; }
            }
            if (other != null) MC_ClashRules.Collide(projectileHit, other);
        }
    }

    public static class MC_ClashRules
    {
        private static float next;

        /// <summary>
        /// Damages below 1 count as 1. A side with more than 1.25 times the other's damage survives
        /// with the difference; otherwise both are killed. For example, 100 against 60: 100 &gt;
        /// 75, so a keeps 40. 100 against 90: neither exceeds 1.25 times the other, so both die.
        /// </summary>
        public static void Collide(ProjectileHit a, ProjectileHit b)
        {
            if (a == null || b == null || a.done || b.done) return;
            Vector3 at = (a.transform.position + b.transform.position) * 0.5f;
            float da = Mathf.Max(1f, a.damage), db = Mathf.Max(1f, b.damage);
            Color clash = new Color(1f, 0.85f, 0.4f);
            MC_Vfx.Burst(at, clash, 18, 6f, 0.15f, 0.3f, 0.5f, 0.1f);
            MC_Vfx.Flash(at, clash, 3f, 3f, 0.12f);
            if (da > db * 1.25f) { a.damage = da - db; MC_PFx.Kill(b.gameObject); }
            else if (db > da * 1.25f) { b.damage = db - da; MC_PFx.Kill(a.gameObject); }
            else { MC_PFx.Kill(a.gameObject); MC_PFx.Kill(b.gameObject); }
            MC_PFx.Note("projectile clash");
        }

        /// <summary>
        /// Runs at most every 0.04 s over the first 200 cached projectiles, at most 19,900 pair
        /// tests. Each pair is tested once, because j starts after i. Only pairs whose teams are
        /// both readable and differ are tested.
        /// </summary>
        public static void GlobalTick()
        {
            if (Time.time < next) return;
            next = Time.time + 0.04f;
            var shots = MC_PQ2.Projectiles();
            int n = Mathf.Min(shots.Count, 200);
            for (int i = 0; i < n; i++)
            {
                ProjectileHit a = shots[i];
                if (a == null || a.done || !a.gameObject.activeInHierarchy || !MC_PFx.TryTeam(a.gameObject, out Team ta)) continue;
                Vector3 pa = a.transform.position;
                for (int j = i + 1; j < n; j++)
                {
                    ProjectileHit b = shots[j];
                    if (b == null || b.done || !b.gameObject.activeInHierarchy || !MC_PFx.TryTeam(b.gameObject, out Team tb) || ta == tb) continue;
                    // A squared distance under 0.5 means centres closer than about 0.71. The break
                    // lets each outer projectile trigger at most one clash per tick.
                    if ((b.transform.position - pa).sqrMagnitude < 0.5f) { Collide(a, b); break; }
                }
            }
        }
    }

    public class MC_ChargeShot : MC_FlyBase
    {
        public float chargeTime = 3f;
        public float maxDamage = 200f;
        public float maxSize = 2f;

        private bool applied;
        private float baseDamage = -1f;
        private Vector3 baseScale;

        /// <summary>
        /// Base damage and scale are captured on the first enable only, then restored on every
        /// enable. This way a re-enabled object does not compound earlier charges.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            applied = false;
            var h = GetComponent<ProjectileHit>();
            if (h != null)
            {
                if (baseDamage < 0f) { baseDamage = h.damage; baseScale = transform.localScale; }
                h.damage = baseDamage;
                transform.localScale = baseScale;
            }
        }

        protected override void Fly(float dt)
        {
            // applied limits the charge to once per enable, applied on the first flight step.
            if (applied || projectileHit == null || baseDamage < 0f) return;
            applied = true;
            Unit by = MC_PFx.Shooter(gameObject);
            // Shots with no resolvable shooter share key 0, so they charge against each other.
            int key = by != null ? by.GetInstanceID() : 0;
            // A shooter with no recorded shot counts as fully charged.
            float charge = lastShot.TryGetValue(key, out float prev) ? Time.time - prev : chargeTime;
            lastShot[key] = Time.time;
            // Past 400 tracked shooters the whole table is cleared, so every shooter's next shot
            // counts as fully charged.
            if (lastShot.Count > 400) lastShot.Clear();

            // maxDamage is a percent bonus at full charge. With chargeTime 3 and 1.5 s since the
            // last shot, f is 0.5: base damage 20 with maxDamage 200 becomes 40, and scale becomes
            // 1.5 times with maxSize 2.
            float f = Mathf.Clamp01(charge / Mathf.Max(0.1f, chargeTime));
            projectileHit.damage = baseDamage * (1f + f * Mathf.Max(0f, maxDamage) / 100f);
            transform.localScale = baseScale * Mathf.Lerp(1f, Mathf.Max(0.1f, maxSize), f);
            if (f >= 0.99f)
            {
                Color c = new Color(1f, 0.9f, 0.5f);
                MC_Vfx.Burst(transform.position, c, 20, 4f, 0.2f, 0.3f, 0f, 0.2f);
                MC_Vfx.Trail(transform, c, 0.25f * Mathf.Max(1f, maxSize), 0.25f, 3f);
            }
        }

        /// <summary>
        /// Static, so it is shared by all charge shots and keyed by the shooter's instance id.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, float> lastShot = new System.Collections.Generic.Dictionary<int, float>();
    }

    public class MC_LeadHoming : MC_FlyBase
    {
        public float turnSpeed = 240f;
        public float range = 60f;

        protected override void Fly(float dt)
        {
            if (IsHeld) return;
            MyTeam(out Team team);
            DataHandler target = MC_PQ.Nearest(transform.position, range, true, team);
            float speed = Speed;
            if (target == null || speed < 1f) return;
            Vector3 at = target.mainRig.position;
            Vector3 vel = target.mainRig.velocity;
            // Two fixed-point steps: take the flight time to the current aim point, then move the
            // aim to where the target will be after that time at constant velocity.
            for (int i = 0; i < 2; i++)
            {
                float t = (at - transform.position).magnitude / speed;
                at = target.mainRig.position + vel * t;
            }
            float dt2 = (at - transform.position).magnitude / speed;
            // Raises the aim by half g t squared to offset the drop in flight. Gravity 10 over a 1
            // s flight aims 5 higher.
            at.y += 0.5f * Mathf.Max(0f, move.gravity) * dt2 * dt2;
            Vector3 want = (at - transform.position).normalized * speed;
            // The turn is capped at turnSpeed degrees per second. A magnitude delta of 0 keeps the
            // current speed.
            move.velocity = Vector3.RotateTowards(move.velocity, want, turnSpeed * Mathf.Deg2Rad * dt, 0f);
        }
    }

    public class MC_SplitOnRelease : MonoBehaviour
    {
        public int count = 5;
        public float spread = 25f;
        public bool keepOriginal = true;

        private bool pending;
        private MoveTransform move;

        private void OnEnable() { pending = false; }

        /// <summary>
        /// Only sets a flag; the split happens in the next LateUpdate.
        /// </summary>
        public void Released() { pending = true; }

        private void LateUpdate()
        {
            if (!pending) return;
            pending = false;
            if (move == null) move = GetComponent<MoveTransform>();
            // Without a MoveTransform or noticeable velocity, the pending split is dropped.
            if (move == null || move.velocity.sqrMagnitude < 0.01f) return;
            Vector3 v = move.velocity;
            Vector3 n = v.normalized;
            Vector3 side = Vector3.Cross(Vector3.up, n);
            if (side.sqrMagnitude < 0.01f) side = Vector3.right;
            int wide = Mathf.Clamp(count, 1, 30);
            for (int i = 0; i < wide; i++)
            {
                // Angles are spaced evenly between -spread and +spread around the up axis. Count 5
                // with spread 25 gives -25, -12.5, 0, 12.5 and 25. Only odd counts produce a 0
                // angle.
                float a = wide == 1 ? 0f : Mathf.Lerp(-spread, spread, i / (float)(wide - 1));
                // The 0 angle is skipped while the original keeps flying along it, so count 1 with
                // keepOriginal makes no copies.
                if (keepOriginal && Mathf.Abs(a) < 0.01f) continue;
                // Copies use this object as template and owner, so they take its current state and
                // team. Fire then strips the spawner types, and Strip removes the hold types.
                var copy = MC_PQ.Fire(gameObject, gameObject, transform.position, Quaternion.AngleAxis(a, Vector3.up) * v);
                if (copy != null) MC_HoldTypes.Strip(copy);
            }
            MC_Vfx.Burst(transform.position, new Color(1f, 0.9f, 0.5f), 20, 5f, 0.15f, 0.3f, 0f, 0.1f);
            MC_PFx.Note("split on release");
            if (!keepOriginal) MC_PFx.Kill(gameObject);
        }
    }

    public static class MC_HoldTypes
    {
        /// <summary>
        /// Uses DestroyImmediate on the eight listed hold-related component types anywhere in the
        /// copy, including inactive children.
        /// </summary>
        public static void Strip(GameObject copy)
        {
            foreach (Component c in copy.GetComponentsInChildren<Component>(true))
                if (c is MC_DelayedLaunch || c is MC_HoverStrike || c is MC_StallDrop || c is MC_Stutter
                    || c is MC_ProximityMine || c is MC_MidAirWell || c is MC_SplitOnRelease || c is MC_HoldGlow)
                    UnityEngine.Object.DestroyImmediate(c);
        }
    }
}
