/*
 * Collects independent on-hit effects: planted props, area heals, lift, repeated damage,
 * bombardments, sounds and moving the shooter. Each OnHit reads the hit point, shot direction,
 * shooter and team at once. Effects that happen later go through MC_PQ.Later with delegates that
 * capture those values in locals, and the delayed ones acting on a unit first check that it is
 * still alive. Every OnHit here returns false.
 */
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Plants a copy of a prop at the hit, facing the way the shot flew; its
    /// rigidbodies are held still and it goes away after a while.
    /// </summary>
    public class MC_PropOnHit : MC_HitBase
    {
        public GameObject prop;
        public float duration = 6f, scale = 1f;
        public bool onlyOnce = true;

        private bool done;
        private void OnEnable() { done = false; }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (prop == null || (onlyOnce && done)) return false;
            done = true;
            Vector3 at = MC_PFx.Ground(hit.point);
            // The shot's direction is flattened onto the ground. A nearly vertical shot leaves
            // almost nothing of it, so the prop keeps the default rotation.
            Vector3 fwd = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
            GameObject go = Instantiate(prop, at, fwd.sqrMagnitude > 0.01f ? Quaternion.LookRotation(fwd) : Quaternion.identity);
            // Activated explicitly in case the template is stored inactive.
            go.SetActive(true);
            // Scale is relative to the template's own scale and never below 0.05.
            go.transform.localScale = prop.transform.localScale * Mathf.Max(0.05f, scale);
            // Kinematic rigidbodies stay where they are planted instead of falling or being
            // pushed.
            foreach (Rigidbody r in go.GetComponentsInChildren<Rigidbody>()) r.isKinematic = true;
            // A duration of zero or less leaves the prop in place for good.
            if (duration > 0f) Destroy(go, duration);
            MC_PFx.Note("prop spawned");
            return false;
        }
    }

    public class MC_HealingBurst : MC_HitBase
    {
        public float radius = 4f, heal = 40f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            Team team;
            // Without a known team nobody is healed. Otherwise every matching unit within radius
            // of the hit is healed, whether or not the shot struck a unit.
            if (!MyTeam(out team)) return false;
            foreach (DataHandler ally in MC_PQ.Within(hit.point, radius, true, team, true))
            {
                MC_PFx.Heal(ally, heal);
            }
            MC_PFx.Pulse(MC_PFx.Ground(hit.point), 0.2f, radius, new Color(0.4f, 1f, 0.5f, 0.9f), 0.12f, 0.5f);
            MC_PFx.Note("healing burst");
            return false;
        }
    }

    /// <summary>A foe is held up off the ground while this lasts.</summary>
    public class MC_Levitating : MonoBehaviour
    {
        public float until, lift = 13f;
        private DataHandler data;

        private void FixedUpdate()
        {
            if (data == null) { Unit u = GetComponent<Unit>(); data = u != null ? u.data : null; }
            if (!MC_PFx.Alive(data) || Time.time > until) { Destroy(this); return; }
            // If the unit's rig list is not ready yet, the component waits instead of removing
            // itself.
            if (data.allRigs == null || data.allRigs.AllRigs == null) return;
            foreach (Rigidbody r in data.allRigs.AllRigs)
            {
                // Acceleration ignores mass, so every rig gets the same push. The default 13 beats
                // Unity's default gravity of 9.81, leaving about 3.2 upward.
                if (r != null) r.AddForce(Vector3.up * lift, ForceMode.Acceleration);
            }
        }
    }

    public class MC_LevitateHit : MC_HitBase
    {
        public float duration = 2.5f, lift = 13f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            MC_Levitating l = target.GetComponent<MC_Levitating>() ?? target.gameObject.AddComponent<MC_Levitating>();
            // A repeat hit resets the expiry from now and updates lift on the same component.
            l.until = Time.time + duration;
            l.lift = lift;
            MC_StatusRunner.Mark(target.data, duration, new Color(0.8f, 0.8f, 1f, 0.8f));
            MC_PFx.Note("levitated");
            return false;
        }
    }

    /// <summary>
    /// The foe takes the damage again a little later, as if the shot rang
    /// through it.
    /// </summary>
    public class MC_EchoHit : MC_HitBase
    {
        public float delay = 0.5f, percent = 50f;
        public int repeats = 1;

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (!IsFoe(target)) return false;
            DataHandler struck = target.data;
            // Worked out once from the shot's BaseDamage: 40 at 50 percent gives 20 per echo.
            float again = BaseDamage * percent / 100f;
            Unit by = Shooter;
            Vector3 dir = transform.forward;

            // repeats is clamped to 1..10, and echo i lands i × delay after the hit: 0.5 s, 1 s
            // and so on.
            for (int i = 1; i <= Mathf.Clamp(repeats, 1, 10); i++)
            {
                MC_PQ.Later(delay * i, delegate
                {
                    if (!MC_PFx.Alive(struck)) return;
                    MC_PFx.Damage(struck, again, dir, by);
                    MC_PFx.Pulse(struck.mainRig.position, 0.1f, 0.9f, new Color(1f, 1f, 1f, 0.8f), 0.05f, 0.25f);
                    MC_PFx.Note("echo");
                });
            }
            return false;
        }
    }

    /// <summary>Bombs, missiles or projectiles fall around the shot from above.</summary>
    public class MC_RainFromSky : MC_HitBase
    {
        public GameObject projectile;
        public int count = 6;
        public float radius = 4f, height = 18f, damage = 30f;
        public string projectileName = "";
        public bool onlyOnce = true;

        private bool done;
        private void OnEnable() { done = false; }

        protected override bool OnHit(HitData hit, Unit target)
        {
            if (onlyOnce && done) return false;
            done = true;
            GameObject template = MC_PQ.Template(projectile, projectileName);
            Team team;
            bool has = MyTeam(out team);
            Unit by = Shooter;
            GameObject owner = gameObject;

            Vector3 center = hit.point;
            // Between 1 and 40 drops, each at a random point in a disc of the given radius around
            // the hit, grounded, and started height above it.
            int n = Mathf.Clamp(count, 1, 40);
            for (int i = 0; i < n; i++)
            {
                Vector2 ring = Random.insideUnitCircle * radius;
                Vector3 at = MC_PFx.Ground(center + new Vector3(ring.x, 0f, ring.y));
                Vector3 sky = at + Vector3.up * height;
                // Drops are staggered 0.12 s apart, so the default six start over 0 to 0.6 s.
                float wait = i * 0.12f;

                // A template is fired straight down at 40. Without one, a bomb is dropped carrying
                // damage, team and shooter.
                if (template != null)
                {
                    MC_PQ.Later(wait, delegate { MC_PQ.Fire(template, owner, sky, Vector3.down * 40f); });
                }
                else
                {
                    MC_PQ.Later(wait, delegate { MC_PQ.DropBomb(sky, damage, 2f, has, team, by, new Color(1f, 0.7f, 0.3f, 0.8f)); });
                }
            }
            MC_PFx.Note("rain x" + n);
            return false;
        }
    }

    public class MC_SoundOnHit : MC_HitBase
    {
        public string sound = "";
        public bool onlyOnUnits;

        protected override bool OnHit(HitData hit, Unit target)
        {
            // Plays on every hit, or only when a unit was struck if onlyOnUnits is set.
            if (!onlyOnUnits || target != null) MC_Sound.Play(sound, hit.point);
            return false;
        }
    }

    public class MC_TeleportShooter : MC_HitBase
    {
        public bool onlyOnUnits;

        protected override bool OnHit(HitData hit, Unit target)
        {
            Unit u = Shooter;
            if (u == null || !MC_PFx.Alive(u.data) || (onlyOnUnits && target == null)) return false;
            // The landing spot is 1 above the ground at the hit and 1 back along the shot, so the
            // shooter arrives short of the impact. Teleport takes the offset from the shooter's
            // current position.
            Vector3 dest = MC_PFx.Ground(hit.point) + Vector3.up * 1f - transform.forward * 1f;
            Vector3 from = u.data.mainRig.position;
            MC_UnitOps.Teleport(u.data, dest - from);
            MC_PFx.Bolt(from, dest, new Color(0.7f, 0.5f, 1f, 0.8f), 0.05f, 0.4f);
            MC_PFx.Note("shooter teleported");
            return false;
        }
    }

    /// <summary>The unit marks the spot, then walks back to it after a moment.</summary>
    public class MC_MarkRecall : MC_HitBase
    {
        public float recallAfter = 4f;

        protected override bool OnHit(HitData hit, Unit target)
        {
            Unit u = Shooter;
            if (u == null) return false;
            // The mark is fixed now. After recallAfter seconds the shooter, if still alive, is
            // teleported to 1 above it from wherever it has moved.
            Vector3 mark = MC_PFx.Ground(hit.point);
            MC_PFx.Pulse(mark, 0.1f, 1f, new Color(0.5f, 0.8f, 1f), 0.08f, recallAfter);
            MC_PQ.Later(recallAfter, delegate
            {
                if (u == null || !MC_PFx.Alive(u.data)) return;
                Vector3 from = u.data.mainRig.position;
                MC_UnitOps.Teleport(u.data, mark + Vector3.up - from);
                MC_PFx.Bolt(from, mark + Vector3.up, new Color(0.5f, 0.8f, 1f), 0.05f, 0.4f);
                MC_PFx.Note("recalled");
            });
            return false;
        }
    }
}
