/*
 * Creates objects placed on the battlefield by shot impacts, and runs them. Each Spawn component's
 * OnHit grounds the hit point, calls MC_Placed.Place to build a coloured primitive carrying the
 * shooter's team, and then fills in lifetime, interval, radius and amount. From then on
 * MC_Placed.Update acts every interval until its time runs out. The cover wall skips MC_Placed and
 * animates its own primitive through a coroutine. Three of the four spawners keep a done flag so
 * that one projectile places at most one object; the flag resets whenever the component is enabled
 * again.
 */
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// A unit-placed battlefield object: an ability turret that sniffs out
    /// enemies, a mine that blows up when the first one comes near it, or a
    /// shrine that heals the team around it.
    /// </summary>
    public class MC_Placed : MonoBehaviour
    {
        public enum Kind { Turret, Trap, Totem }

        public Kind kind;
        /// <summary>
        /// Time.time after which Update destroys the object. Place leaves it at 0, so callers must
        /// set it in the same frame as Place, or the object removes itself on its first Update.
        /// </summary>
        public float until;
        public float radius;
        public float amount;              // shot damage, trap damage, or heal per second
        /// <summary>
        /// Seconds between actions. Update never waits less than 0.1 s, and totems also multiply
        /// their heal rate by it.
        /// </summary>
        public float interval;
        /// <summary>
        /// False when Place could not read a team from the owner; every query then receives false
        /// alongside team's default value.
        /// </summary>
        public bool hasTeam;
        public Team team;
        public Unit by;
        public GameObject projectile;     // a projectile to shoot, instead of the bolt

        /// <summary>
        /// Starts at 0, so the first Update acts at once.
        /// </summary>
        private float next;

        private void Update()
        {
            // Expiry is checked before the interval gate, so an object ends on time even between
            // actions.
            if (Time.time > until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            next = Time.time + Mathf.Max(0.1f, interval);

            // Turret shots and bolts start 0.8 above the base. Traps and totems search from the
            // base position itself.
            Vector3 at = transform.position + Vector3.up * 0.8f;
            switch (kind)
            {
                case Kind.Turret:
                    DataHandler target = MC_PQ.Nearest(at, radius, hasTeam, team, false);
                    if (target == null) break;
                    if (projectile != null)
                    {
                        // Fired at 40 units per second straight at the target's main rig. With a
                        // known team, the result gets a TeamHolder carrying this object's team and
                        // its placer, added if the projectile lacks one.
                        GameObject p = MC_PQ.Fire(projectile, null, at, (target.mainRig.position - at).normalized * 40f);
                        if (p != null && hasTeam)
                        {
                            TeamHolder th = p.GetComponent<TeamHolder>() ?? p.AddComponent<TeamHolder>();
                            th.team = team;
                            th.spawner = by != null ? by.gameObject : null;
                        }
                    }
                    else
                    {
                        // Without a projectile the turret draws a bolt and applies amount as
                        // damage along the line from turret to target, credited to by.
                        MC_PFx.Bolt(at, target.mainRig.position, new Color(1f, 0.85f, 0.3f), 0.05f, 0.15f);
                        MC_PFx.Damage(target, amount, (target.mainRig.position - at).normalized, by);
                    }
                    break;
                case Kind.Trap:
                    // Fires on the first unit found within radius. The explosion gets twice that
                    // radius, 3 for the default 1.5, and the trap is destroyed right after, so it
                    // fires once.
                    if (MC_PQ.Nearest(transform.position, radius, hasTeam, team, false) != null)
                    {
                        MC_ExplosionHelper.Explode(transform.position, amount, radius * 2f, 700f, null, 1f, null, hasTeam, team, by);
                        Destroy(gameObject);
                    }
                    break;
                case Kind.Totem:   // regrowth shrine
                    foreach (DataHandler ally in MC_PQ.Within(transform.position, radius, hasTeam, team, true))
                    {
                        // amount is per second, so each tick heals amount times interval: 15 per
                        // second at 0.5 s gives each ally in range 7.5 per tick.
                        MC_PFx.Heal(ally, amount * interval);
                    }
                    MC_PFx.Pulse(transform.position, 0.2f, radius, new Color(0.4f, 1f, 0.5f, 0.6f), 0.08f, 0.4f);
                    break;
            }
        }

        /// <summary>
        /// Builds the visual and records kind, team and placer; lifetime, interval, radius, amount
        /// and projectile are left to the caller. Turret and totem are cubes 0.8 tall raised by
        /// 0.4, so their base sits on at. The trap is a cylinder scaled to 0.02 and raised 0.02,
        /// which also grounds its base, since Unity's cylinder is two units tall.
        /// </summary>
        public static MC_Placed Place(Kind kind, Vector3 at, GameObject owner, Unit by)
        {
            Color c = kind == Kind.Turret ? new Color(0.5f, 0.5f, 0.55f) : kind == Kind.Totem ? new Color(0.4f, 0.9f, 0.5f) : new Color(0.3f, 0.25f, 0.2f);
            GameObject go = MC_PQ2.Prim(kind == Kind.Trap ? PrimitiveType.Cylinder : PrimitiveType.Cube, c, false);
            go.name = "MC_" + kind;
            go.transform.position = at + Vector3.up * (kind == Kind.Trap ? 0.02f : 0.4f);
            go.transform.localScale = kind == Kind.Turret ? new Vector3(0.5f, 0.8f, 0.5f) : kind == Kind.Totem ? new Vector3(0.3f, 0.8f, 0.3f) : new Vector3(0.8f, 0.02f, 0.8f);
            MC_Placed p = go.AddComponent<MC_Placed>();
            p.kind = kind;
            // TryTeam writes straight into team; hasTeam records whether it succeeded.
            p.hasTeam = MC_PFx.TryTeam(owner, out p.team);
            p.by = by;
            return p;
        }
    }

    /// <summary>
    /// Drops a shooting turret where the shot lands.
    /// </summary>
    public class MC_SpawnTurret : MC_HitBase
    {
        public GameObject projectile;
        public float lasts = 6f, interval = 0.5f, range = 12f, damage = 20f;
        public string projectileName = ""; // a projectile template to shoot, instead of the bolt
        public bool onlyOnce = true;

        private bool done;
        /// <summary>
        /// Clearing done on enable lets a reused projectile place again.
        /// </summary>
        private void OnEnable() { done = false; }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (onlyOnce && done) return false;
            done = true;
            // Placed on the ground under the hit, with this projectile's object as owner and the
            // shooter as the one credited.
            MC_Placed p = MC_Placed.Place(MC_Placed.Kind.Turret, MC_PFx.Ground(hit.point), gameObject, Shooter);
            p.until = Time.time + lasts;
            p.interval = interval;
            p.radius = range;
            p.amount = damage;
            // MC_PQ.Template picks the projectile from the field or projectileName; a null result
            // leaves the turret using its bolt.
            p.projectile = MC_PQ.Template(projectile, projectileName);
            return false;
        }
    }

    /// <summary>
    /// Lays a mine that blows up as soon as an enemy comes near it.
    /// </summary>
    public class MC_SpawnTrap : MC_HitBase
    {
        public float lasts = 20f, triggerRadius = 1.5f, damage = 120f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            // There is no done flag here, so every hit of the projectile lays another mine.
            MC_Placed p = MC_Placed.Place(MC_Placed.Kind.Trap, MC_PFx.Ground(hit.point), gameObject, Shooter);
            p.until = Time.time + lasts;
            // The trigger check runs every 0.1 s, the shortest wait Update allows.
            p.interval = 0.1f;
            p.radius = triggerRadius;
            p.amount = damage;
            return false;
        }
    }

    /// <summary>
    /// Plants a shrine that keeps healing the attacker's team around it.
    /// </summary>
    public class MC_SpawnHealTotem : MC_HitBase
    {
        public float lasts = 8f, radius = 4f, healPerSecond = 15f;
        public bool onlyOnce = true;

        private bool done;
        private void OnEnable() { done = false; }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (onlyOnce && done) return false;
            done = true;
            MC_Placed p = MC_Placed.Place(MC_Placed.Kind.Totem, MC_PFx.Ground(hit.point), gameObject, Shooter);
            p.until = Time.time + lasts;
            p.interval = 0.5f;
            p.radius = radius;
            p.amount = healPerSecond;
            return false;
        }
    }

    /// <summary>
    /// Raises a wall of cover where the shot lands; it sinks back into the ground
    /// once its time is up.
    /// </summary>
    public class MC_SpawnCoverWall : MC_HitBase
    {
        public float width = 5f, height = 2.5f, lasts = 8f;
        public bool onlyOnce = true;

        private bool done;
        private void OnEnable() { done = false; }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (onlyOnce && done) return false;
            done = true;
            Vector3 at = MC_PFx.Ground(hit.point);

            GameObject wall = MC_PQ2.Prim(PrimitiveType.Cube, new Color(0.55f, 0.55f, 0.6f), true);
            wall.name = "MC_CoverWall";
            // The wall faces along the shot's flattened direction, so its width spans across the
            // shot's path.
            wall.transform.rotation = Quaternion.LookRotation(MC_PQ2.Flat(transform.forward));
            wall.transform.localScale = new Vector3(width, height, 0.5f);
            // It starts with its centre half its height below ground, fully buried; Rise lifts it
            // to half its height above.
            wall.transform.position = at - Vector3.up * height * 0.5f;

            // Run on the shared MC_KitRunner rather than on this component, so the wall still
            // rises and sinks after the projectile is disabled or destroyed, which would stop a
            // coroutine started on it.
            MC_KitRunner.Instance.StartCoroutine(Rise(wall, at + Vector3.up * height * 0.5f, lasts));
            return false;
        }

        /// <summary>
        /// Lerps the wall up over about a third of a second, since t grows by 3 per second. It
        /// holds there for lasts seconds, at least 0.5, then sinks back over about half a second
        /// and is destroyed. Each step stops quietly if the wall was destroyed elsewhere.
        /// </summary>
        private static System.Collections.IEnumerator Rise(GameObject wall, Vector3 top, float lasts)
        {
            Vector3 start = wall.transform.position;
            float t = 0f;
            while (t < 1f)
            {
                if (wall == null) yield break;
                wall.transform.position = Vector3.Lerp(start, top, t);
                yield return null;
                // t advances after the yield, so the first frame puts the wall exactly at start.
                t += Time.deltaTime * 3f;
            }
            if (wall != null) wall.transform.position = top;

            yield return new WaitForSeconds(Mathf.Max(0.5f, lasts));

            t = 0f;
            while (t < 1f)
            {
                if (wall == null) yield break;
                wall.transform.position = Vector3.Lerp(top, start, t);
                yield return null;
                t += Time.deltaTime * 2f;
            }
            if (wall != null) Destroy(wall);
        }
    }
}
