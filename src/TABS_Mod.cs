using Landfall.TABS;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
#pragma warning disable 0618, 0114, 0436, 0618, 0168, 0219

namespace GarneNo
{
    // A no-damage hit that has a chance to deal extra critical damage to a foe.
    public class MC_CritHit : MC_HitBase
    {
        public float chance = 25f;
        public float multiplier = 2.5f;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            // chance is a percent: 25 passes about one roll in four, and 100 or more always
            // passes.
            if (!IsFoe(target) || UnityEngine.Random.value * 100f > chance) return false;
            // Only the part above 1 is added: multiplier 2.5 adds 1.5 × BaseDamage, and a
            // multiplier at or below 1 adds nothing.
            MC_PFx.Damage(target.data, BaseDamage * UnityEngine.Mathf.Max(0f, multiplier - 1f), transform.forward, Shooter);
            MC_FloatText.Show(target.data.mainRig.transform, "CRIT!", new UnityEngine.Color(1f, 0.85f, 0.2f));
            MC_PFx.Note("crit");
            return false;
        }
    }

    // A no-damage hit that re-raises the target it slew as a temporary ally.
    public class MC_RaiseKilled : MC_HitBase
    {
        public float healthPercent = 50f;
        public float chance = 100f;
        public float delay = 1f;
        /// <summary>
        /// Effects run ahead of the damage, so whether this hit killed is only checked inside
        /// AfterDamage.
        /// </summary>
        private void Awake() { EffectsBeforeDamage(); }
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFoe(target) || !MyTeam(out Landfall.TABS.Team team)) return false;
            Unit u = target;
            AfterDamage(() =>
            {
                // The chance is rolled only after the target is confirmed dead.
                if (u == null || u.data == null || !u.data.Dead || UnityEngine.Random.value * 100f > chance) return;
                MC_PQ.Later(delay, () =>
                {
                    // healthPercent is clamped to 1–100 and passed as a fraction, so 50 revives at
                    // 0.5. The team was read at hit time, not when the revive runs.
                    if (MC_BodySnapshot.ReviveInPlace(u, team, UnityEngine.Mathf.Clamp(healthPercent, 1f, 100f) / 100f))
                    { MC_PFx.Pulse(MC_PFx.Ground(u.data.mainRig.position), 1.5f, 0.1f, new UnityEngine.Color(0.5f, 1f, 0.6f, 0.9f), 0.1f, 0.6f); MC_PFx.Note("raised as ally"); }
                });
            });
            return false;
        }
    }

    // A no-damage hit that heals its shooter for a flat amount whenever a kill lands.
    public class MC_KillHeal : MC_HitBase
    {
        public float heal = 50f;
        private void Awake() { EffectsBeforeDamage(); }
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFoe(target)) return false;
            // Both units are captured at hit time. The callback rechecks that the target died and
            // that the shooter still lives.
            Unit u = target; Unit shooter = Shooter;
            AfterDamage(() =>
            {
                if (u != null && u.data != null && u.data.Dead && shooter != null && MC_PFx.Alive(shooter.data))
                { MC_PFx.Heal(shooter.data, heal); MC_PFx.Bolt(u.data.mainRig.position, shooter.data.mainRig.position, new UnityEngine.Color(0.4f, 1f, 0.5f, 0.8f), 0.05f, 0.4f); MC_PFx.Note("kill heal"); }
            });
            return false;
        }
    }

    // Per-shooter frenzy stack count and the time the stacks run out.
    public class MC_FrenzyStacks : MonoBehaviour
    {
        public int stacks;
        public float until;
    }

    // A no-damage hit that gives its shooter a stacking attack-speed buff on every foe hit, up to a cap.
    public class MC_Frenzy : MC_HitBase
    {
        public float attackSpeedPerHit = 10f;
        public int maxStacks = 5;
        public float duration = 4f;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            Unit shooter = Shooter;
            if (!IsFoe(target) || shooter == null || !MC_PFx.Alive(shooter.data)) return false;
            MC_FrenzyStacks f = shooter.GetComponent<MC_FrenzyStacks>() ?? shooter.gameObject.AddComponent<MC_FrenzyStacks>();
            // Stacks that have run out start again from zero before this hit adds one.
            if (UnityEngine.Time.time > f.until) f.stacks = 0;
            // The cap is at least 1, even if maxStacks is zero or negative.
            f.stacks = UnityEngine.Mathf.Min(UnityEngine.Mathf.Max(1, maxStacks), f.stacks + 1);
            // Every foe hit pushes the end time out, so all stacks last until duration after the
            // latest hit.
            f.until = UnityEngine.Time.time + duration;
            // The bonus grows with stacks: 3 stacks at 10 per hit pass 0.3. It is reissued under
            // one key on every hit.
            MC_TimedBuff.For(shooter.data)?.Set("mc_frenzy", 1f, f.stacks * attackSpeedPerHit / 100f, 0f, duration);
            MC_PFx.Note("frenzy x" + f.stacks); return false;
        }
    }

    // A no-damage hit that shields the ally it strikes and then despawns unless it may hit again.
    public class MC_ShieldAllies : MC_HitBase
    {
        // the shield is for the team, so allies must be hittable
        private void Awake() { LetAlliesBeHit(); }

        public float reduction = 50f;
        public float duration = 4f;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFriend(target)) return false;
            // A reduction of 50 becomes 0.5, clamped to 0–1. The buff lasts at least 0.2 s, while
            // the status mark uses duration as given.
            MC_TimedBuff.For(target.data)?.Set("mc_pshield", 1f, 0f, UnityEngine.Mathf.Clamp01(reduction / 100f), UnityEngine.Mathf.Max(0.2f, duration));
            MC_StatusRunner.Mark(target.data, duration, new UnityEngine.Color(0.5f, 0.8f, 1f, 0.9f));
            MC_PFx.Note("ally shielded");
            ProjectileHit ph = GetComponent<ProjectileHit>();
            // Without a ProjectileHit, or when it may not repeat, the projectile is removed after
            // shielding one ally.
            if (ph == null || !ph.allowRepeat) MC_PFx.Kill(gameObject);
            return true;
        }
    }

    // A no-damage hit that calls down a delayed lightning bolt on the impact point, damaging everyone within a radius.
    public class MC_Smite : MC_HitBase
    {
        public float damage = 80f;
        public float radius = 1.5f;
        // Short by default so the bolt follows the hit it came from.
        public float delay = 0.25f;
        public Vector3 colour = new Vector3(0.7f, 0.85f, 1f);
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            // This aims at the target's rig when there is one, otherwise at the raw impact point.
            Vector3 at = target != null && target.data != null && target.data.mainRig != null ? target.data.mainRig.position : hit.point;
            // Team and shooter are read now, so the delayed strike does not depend on this
            // component later.
            bool has = MyTeam(out Landfall.TABS.Team team);
            Landfall.TABS.Unit by = Shooter;
            UnityEngine.Color c = MC_PFx.ToColor(colour, 1f);
            MC_PQ.Later(delay, () =>
            {
                Vector3 p = MC_PFx.Ground(at);
                // The bolt is drawn from 18 units above, with up to one unit of random offset.
                MC_PFx.Bolt(p + UnityEngine.Vector3.up * 18f + UnityEngine.Random.insideUnitSphere, p, c, 0.15f, 0.35f);
                MC_PFx.Pulse(p, 0.2f, radius * 1.5f, c, 0.12f, 0.35f);
                // Victims are gathered when the bolt lands, around the original point rather than
                // the grounded one.
                foreach (DataHandler d in MC_PQ.Within(at, radius, has, team))
                    MC_PFx.Damage(d, damage, UnityEngine.Vector3.down, by);
                MC_PFx.Note("smite");
            });
            return false;
        }
    }

    // A no-damage hit that adds damage proportional to how far the projectile has travelled before landing.
    public class MC_DistanceDamage : MC_HitBase
    {
        public float bonusPerMetre = 3f;
        public float maxBonus = 200f;
        Vector3 start; bool started;
        private void OnEnable() { started = false; }
        /// <summary>
        /// The start is taken on the first Update after enabling, so a hit before that frame gets
        /// no bonus.
        /// </summary>
        private void Update() { if (!started) { started = true; start = transform.position; } }
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFoe(target) || !started) return false;
            float dist = (hit.point - start).magnitude;
            // The bonus is a percent of BaseDamage: 40 m at 3 per metre gives 120%, i.e. 1.2 ×
            // BaseDamage. The 200 cap is reached near 66.7 m.
            float bonus = UnityEngine.Mathf.Min(maxBonus, dist * bonusPerMetre);
            MC_PFx.Damage(target.data, BaseDamage * (bonus / 100f), transform.forward, Shooter);
            return false;
        }
    }

    // A no-damage hit that nukes the struck target for more the closer its shooter is.
    public class MC_PointBlank : MC_HitBase
    {
        public float fullWithin = 4f;
        public float noneBeyond = 15f;
        public float bonus = 150f;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            Landfall.TABS.Unit shooter = Shooter;
            if (!IsFoe(target) || shooter == null || shooter.data == null || shooter.data.mainRig == null) return false;
            float d = (shooter.data.mainRig.position - hit.point).magnitude;
            // The bonus is full within fullWithin, none past noneBeyond, and linear between. With
            // 4 and 15, 9.5 m gives 0.5, so 0.75 × BaseDamage at bonus 150. The far end is kept at
            // least 0.1 past the near one.
            float frac = 1f - UnityEngine.Mathf.InverseLerp(fullWithin, UnityEngine.Mathf.Max(fullWithin + 0.1f, noneBeyond), d);
            MC_PFx.Damage(target.data, BaseDamage * (bonus / 100f) * frac, transform.forward, shooter);
            return false;
        }
    }

    // Per-target brittleness: every further health loss is increased by the extra fraction.
    public class MC_Brittle : MonoBehaviour
    {
        public float extra;
        private float lastHealth = -1f;
        private DataHandler data;
        private bool busy;

        void LateUpdate()
        {
            // The DataHandler is looked up lazily from the Unit on this object and then cached.
            if (data == null) { Unit u = GetComponent<Unit>(); data = u != null ? u.data : null; }
            if (data == null || data.Dead) return;
            // lastHealth starts at −1, so the first frame only records health. E.g. with extra
            // 0.3, a drop from 100 to 80 takes 6 more, leaving 74.
            if (lastHealth >= 0f && data.health < lastHealth && !busy && extra > 0f)
            {
                // Bypass the Damage path so the hook is never re-entered.
                float extraAmt = (lastHealth - data.health) * extra;
                // A lethal extra is dealt through MC_PFx.Damage for health + 1, so the death comes
                // from a real damage call; busy is held only for the length of that call.
                if (data.health - extraAmt <= 0f) { busy = true; MC_PFx.Damage(data, data.health + 1f, UnityEngine.Vector3.up, null); busy = false; }
                else data.health -= extraAmt;
            }
            // Health is recorded after the extra is taken, so the extra itself is not seen as new
            // loss next frame.
            lastHealth = data.health;
        }
    }

    // A no-damage hit that stacks brittle on its target, who then takes more damage from everything.
    public class MC_ArmourBreak : MC_HitBase
    {
        public float perHit = 10f;
        public float max = 100f;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFoe(target)) return false;
            MC_Brittle b = target.GetComponent<MC_Brittle>() ?? target.gameObject.AddComponent<MC_Brittle>();
            // Each hit adds perHit / 100, and the total is capped at max / 100. With the defaults,
            // ten hits reach 1.0, doubling every later loss.
            b.extra = UnityEngine.Mathf.Min(max / 100f, b.extra + perHit / 100f);
            MC_PFx.Pulse(target.data.mainRig.position, 0.6f, 0.1f, new UnityEngine.Color(0.6f, 0.6f, 0.6f), 0.05f, 0.3f);
            MC_PFx.Note("armour broken");
            return false;
        }
    }

    // A no-damage hit that adds a bonus when it lands on a collider whose name reads like a head or neck.
    public class MC_Headshot : MC_HitBase
    {
        public float bonus = 100f;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFoe(target) || hit.transform == null) return false;
            // The rigidbody's name is preferred over the collider's, and matching is a lowercase
            // substring test.
            string n = (hit.rigidbody != null ? hit.rigidbody.name : hit.transform.name).ToLowerInvariant();
            if (n.Contains("head") || n.Contains("neck"))
            {
                MC_PFx.Damage(target.data, BaseDamage * (bonus / 100f), transform.forward, Shooter);
                MC_FloatText.Show(target.data.mainRig.transform, "HEADSHOT", new UnityEngine.Color(1f, 0.3f, 0.3f));
                MC_PFx.Note("headshot");
            }
            return false;
        }
    }

    // A no-damage hit that adds a bonus when it lands behind the target.
    public class MC_Backstab : MC_HitBase
    {
        public float bonus = 100f;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFoe(target)) return false;
            Vector3 facing = MC_PQ2.Flat(target.data.mainRig.transform.forward);
            // A positive dot means the projectile travels the way the target faces, so it came
            // from behind. For unit vectors, 0.4 is about 66° either side.
            if (UnityEngine.Vector3.Dot(facing, MC_PQ2.Flat(transform.forward)) > 0.4f)
            {
                MC_PFx.Damage(target.data, BaseDamage * (bonus / 100f), transform.forward, Shooter);
                MC_FloatText.Show(target.data.mainRig.transform, "BACKSTAB", new UnityEngine.Color(0.8f, 0.3f, 1f));
                MC_PFx.Note("backstab");
            }
            return false;
        }
    }

    // A no-damage hit that splashes the target's leftover damage when the hit kills it.
    public class MC_OverkillSplash : MC_HitBase
    {
        public float radius = 4f;
        private void Awake()
        {
            ProjectileHit ph = GetComponent<ProjectileHit>();
            // Effects must run before damage, so the health below is read before this hit lands.
            if (ph != null) ph.callEffectsBeforeDamage = true;
        }
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFoe(target)) return false;
            float before = target.data.health;
            float dmg = BaseDamage;
            Landfall.TABS.Unit by = Shooter; Unit u = target; bool h = MyTeam(out Landfall.TABS.Team te);
            AfterDamage(() =>
            {
                if (u == null || u.data == null || !u.data.Dead) return;
                // The leftover is BaseDamage minus the health before the hit. E.g. 120 into 50
                // leaves 70, split evenly, so three units in range take about 23.3 each.
                float over = UnityEngine.Mathf.Max(0f, dmg - before);
                if (over <= 0f) return;
                List<DataHandler> list = MC_PQ.Within(u.data.mainRig.position, radius, true, te);
                foreach (DataHandler d in list)
                {
                    MC_PFx.Damage(d, over / UnityEngine.Mathf.Max(1, list.Count), UnityEngine.Vector3.up, by);
                    MC_PFx.Bolt(u.data.mainRig.position, d.mainRig.position, new UnityEngine.Color(1f, 0.4f, 0.2f, 0.8f), 0.05f, 0.3f);
                }
                MC_PFx.Note("overkill");
            });
            return false;
        }
    }

    // A no-damage hit that fires a fan of shards from the impact point and damages foes inside the cone.
    public class MC_Shrapnel : MC_HitBase
    {
        public int shards = 5;
        public float length = 6f;
        public float cone = 25f;
        public float damage = 20f;

        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            MyTeam(out Landfall.TABS.Team te);
            Vector3 fwd = transform.forward;
            // At least one and at most 20 shards are drawn.
            for (int i = 0; i < UnityEngine.Mathf.Clamp(shards, 1, 20); i++)
            {
                // The pitch spread is 0.3 of the yaw spread, giving a flat fan. These shards are
                // visual only.
                Vector3 dir = UnityEngine.Quaternion.Euler(UnityEngine.Random.Range(-cone, cone) * 0.3f, UnityEngine.Random.Range(-cone, cone), 0f) * fwd;
                MC_PFx.Bolt(hit.point, hit.point + dir * length, new UnityEngine.Color(0.8f, 0.8f, 0.7f, 0.8f), 0.03f, 0.2f);
            }
            // Damage uses the cone angle from the travel direction, not the drawn shards, and the
            // struck target itself is skipped.
            foreach (DataHandler d in MC_PQ.Within(hit.point, length, true, te))
            {
                if (target != null && d == target.data) continue;
                Vector3 to = d.mainRig.position - hit.point;
                if (UnityEngine.Vector3.Angle(fwd, to) <= cone) MC_PFx.Damage(d, damage, to.normalized, Shooter);
            }
            return false;
        }
    }

    // The one camera-shake owner: noise shake, FOV punches, directional shakes and punches,
    // applied before culling and undone after rendering.
    public class MC_CamShake : MonoBehaviour
    {
        static MC_CamShake instance;
        float amount, until;
        Vector3 applied;
        float fovAmount, fovStart, fovTime, fovApplied;
        Vector3 shakeDir; float dirAmount, dirStart, dirTime;
        Vector3 punchPoint; float punchAmount, punchStart, punchTime;

        public static void Shake(float amount, float seconds)
        {
            // An amount of zero skips the hook check, so the helpers below can call Shake(0, 0)
            // just to find or attach the instance on the main camera.
            if (amount > 0f && !MC_CombatHooks.On(MC_CombatHooks.CameraShake)) return;
            Camera cam = Camera.main;
            if (cam == null) return;
            // The instance follows Camera.main, so a new main camera gets the component found or
            // added on it.
            if (instance == null || instance.gameObject != cam.gameObject)
                instance = cam.GetComponent<MC_CamShake>() ?? cam.gameObject.AddComponent<MC_CamShake>();
            // A call with no amount and no length only finds the instance and changes nothing.
            if (amount <= 0f && seconds <= 0f) return;
            // A shake keeps its old strength only while the previous one is still running, and
            // then the larger wins; the end time is always reset to this call's length. E.g. with
            // 0.5 running, Shake(0.2, 1) keeps 0.5 for one more second.
            instance.amount = Mathf.Max(instance.amount * (Time.time < instance.until ? 1f : 0f), amount);
            instance.until = Time.time + seconds;
        }

        // Kick the FOV outward and let it spring back. Goes over the live FOV, so it composes with
        // the ADS zoom instead of fighting it.
        public static void FovPunch(float degrees, float seconds)
        {
            if (!MC_CombatHooks.On(MC_CombatHooks.CameraShake)) return;
            Shake(0f, 0f);
            if (instance == null) return;
            instance.fovAmount = degrees; instance.fovStart = Time.unscaledTime; instance.fovTime = Mathf.Max(0.1f, seconds);
        }

        // A directional shake: shove the camera along a world direction as well as the noise.
        public static void ShakeDir(Vector3 worldDir, float amount, float seconds)
        {
            if (!MC_CombatHooks.On(MC_CombatHooks.CameraShake) || amount <= 0f) return;
            Shake(0f, 0f);
            if (instance == null) return;
            instance.shakeDir = worldDir.normalized; instance.dirAmount = amount; instance.dirStart = Time.unscaledTime; instance.dirTime = Mathf.Max(0.05f, seconds);
        }

        // Push the camera toward a point and let it ease back.
        public static void PunchToward(Vector3 point, float amount, float seconds)
        {
            if (!MC_CombatHooks.On(MC_CombatHooks.CameraShake) || amount <= 0f) return;
            Shake(0f, 0f);
            if (instance == null) return;
            instance.punchPoint = point; instance.punchAmount = amount; instance.punchStart = Time.unscaledTime; instance.punchTime = Mathf.Max(0.05f, seconds);
        }

        /// <summary>
        /// Runs every frame before culling. It strips last frame's offsets, then rebuilds the
        /// noise, directional, punch and FOV offsets from scratch.
        /// </summary>
        void OnPreCull()
        {
            // Undo anything still applied, and stop unless a battle is actually live.
            if (applied != Vector3.zero || fovApplied != 0f) OnPostRender();
            if (!Live()) { Stop(); return; }
            float now = Time.unscaledTime;
            bool busy = Time.time < until;
            // Track how long shaking has run without a quiet gap, so a long busy spell calms down.
            if (busy) { if (busySince < 0f) busySince = now; quietSince = -1f; }
            else if (busySince >= 0f)
            {
                // The quiet spell must last longer than CalmAfter before the busy timer clears, so
                // a new shake inside that gap keeps the calming going.
                if (quietSince < 0f) quietSince = now;
                else if (now - quietSince > CalmAfter) busySince = -1f;
            }
            // The scale stays 1 for CalmHeld seconds of unbroken shaking, then falls to 0.35 over
            // CalmRun. E.g. 2.25 s busy gives (2.25 − 1.5) / 1.5 = 0.5, so 0.675; from 3 s on it
            // holds 0.35.
            float calm = busySince < 0f ? 1f : Mathf.Lerp(1f, 0.35f, Mathf.Clamp01(((now - busySince) - CalmHeld) / CalmRun));
            float k = now * 18f;
            // Each PerlinNoise sample minus 0.5 is centred on zero, so after scaling by 2 × amount
            // each axis wobbles by roughly ±amount.
            applied = busy ? new Vector3(Mathf.PerlinNoise(k, 0.3f) - 0.5f, Mathf.PerlinNoise(0.7f, k) - 0.5f, Mathf.PerlinNoise(k, k + 3.1f) - 0.5f) * (2f * amount * calm) : Vector3.zero;
            // Directional, punch and FOV effects run on unscaled time, so slow motion does not
            // stretch them. The noise shake's end uses scaled Time.time, as set in Shake.
            float t = (Time.unscaledTime - dirStart) / Mathf.Max(0.01f, dirTime);
            // This gives seven half-waves over the shake's length, fading linearly to zero; at t =
            // 0.5 the envelope is half of dirAmount.
            if (t >= 0f && t < 1f) applied += shakeDir * Mathf.Sin(t * Mathf.PI * 7f) * dirAmount * (1f - t);
            float tp = (Time.unscaledTime - punchStart) / Mathf.Max(0.01f, punchTime);
            if (tp >= 0f && tp < 1f)
            {
                // Direction is taken from the camera's current position each frame, so the push
                // keeps pointing at the point as the camera moves.
                Vector3 pd = (punchPoint - transform.position).normalized;
                // The push eases in over the first quarter and peaks at tp = 0.25 with 0.75 ×
                // punchAmount. It then decays to zero at the end.
                applied += pd * punchAmount * Mathf.Sin(Mathf.Min(1f, tp * 4f) * Mathf.PI * 0.5f) * (1f - tp);
            }
            // A NaN or runaway offset costs one frame of shake, never the camera.
            if (float.IsNaN(applied.x) || float.IsNaN(applied.y) || float.IsNaN(applied.z) || applied.sqrMagnitude > 100f) applied = Vector3.zero;
            // The offset is added before culling and taken back in OnPostRender, so the camera's
            // own position never keeps it.
            transform.position += applied;
            Camera cam = GetComponent<Camera>();
            float tf = (Time.unscaledTime - fovStart) / Mathf.Max(0.01f, fovTime);
            // The FOV offset peaks a third of the way in and is gone at the end. fovApplied holds
            // what was subtracted so OnPostRender can add it back.
            fovApplied = (cam != null && tf >= 0f && tf < 1f) ? fovAmount * Mathf.Sin(Mathf.Min(1f, tf * 3f) * Mathf.PI * 0.5f) * (1f - tf) : 0f;
            // The field of view is never pushed below 5 degrees; if it would be, the whole offset
            // is dropped for this frame.
            if (float.IsNaN(fovApplied) || (cam != null && cam.fieldOfView - fovApplied < 5f)) fovApplied = 0f;
            if (cam != null) cam.fieldOfView -= fovApplied;
        }
        // True when any vanilla battle phase, this sandbox, or the melee range is running.
        static bool Live()
        {
            // If any of these checks throws, the battle is treated as live, so a running shake is
            // not cut off.
            try
            {
                return MC_Feel.TryActive || MC_ShootingRange.Open || MC_MeleeRange.Active
                    || (MC_Battle.InBattleNow() && !MC_Battle.MatchOver());
            }
            catch (Exception) { return true; }
        }

        // The menu and the death view both end here: nothing may shake outside a battle.
        void Stop()
        {
            // Clearing the strengths and the calm timers means nothing carries over into the next
            // battle.
            amount = 0f; until = 0f;
            dirAmount = 0f; punchAmount = 0f; fovAmount = 0f;
            busySince = -1f; quietSince = -1f;
        }

        // Once shaking has been continuous for a beat it eases to a calmer scale, and a short
        // quiet spell resets it.
        float busySince = -1f, quietSince = -1f;
        /// <summary>
        /// All in seconds: shaking eases after CalmHeld, takes CalmRun to reach full calm, and
        /// resets after a quiet gap longer than CalmAfter.
        /// </summary>
        const float CalmHeld = 1.5f, CalmRun = 1.5f, CalmAfter = 0.5f;
        void OnPostRender()
        {
            // This reverses OnPreCull exactly, so every frame starts from the unshaken transform.
            transform.position -= applied; applied = Vector3.zero;
            Camera cam = GetComponent<Camera>();
            // Only the FOV restore depends on the camera; the reset to zero always runs.
            if (cam != null) cam.fieldOfView += fovApplied; fovApplied = 0f;
        }
    }

    // A no-damage hit that adds a shake to the camera.
    public class MC_ScreenShake : MC_HitBase
    {
        public float amount = 0.25f;
        public float duration = 0.25f;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            MC_CamShake.Shake(amount, duration);
            return false;
        }
    }

    // A no-damage hit that slows the whole battle right down when a kill lands, then releases it.
    public class MC_SlowMoKill : MC_HitBase
    {
        public float timeScale = 0.3f;
        public float duration = 0.6f;
        /// <summary>
        /// This flag is shared by all instances, so only one slow motion runs at a time.
        /// </summary>
        static bool active;
        private void Awake() { EffectsBeforeDamage(); }
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (!IsFoe(target) || active) return false;
            Unit u = target; float scale = UnityEngine.Mathf.Clamp(timeScale, 0.05f, 1f); float dur = duration;
            AfterDamage(() =>
            {
                // Skipped when the game is already at half speed or slower. The coroutine runs on
                // MC_KitRunner, not on this component.
                if (u != null && u.data != null && u.data.Dead && !active && Time.timeScale > 0.5f)
                    MC_KitRunner.Instance.StartCoroutine(SlowMo(scale, dur));
            });
            return false;
        }
        private static IEnumerator SlowMo(float scale, float seconds)
        {
            active = true;
            float before = Time.timeScale;
            Time.timeScale = scale;
            MC_TimeGuard.Note(scale);
            // The wait is in real time, so 0.6 s stays 0.6 s however far time is slowed.
            yield return new WaitForSecondsRealtime(seconds);
            // The old scale comes back only if nothing changed timeScale in the meantime.
            if (UnityEngine.Mathf.Approximately(Time.timeScale, scale)) { Time.timeScale = before; MC_TimeGuard.Restored(Time.timeScale); }
            active = false;
        }
    }

    // Pulses a target's renderers as a brief hit flash.
    public class MC_HitFlash : MC_HitBase
    {
        public UnityEngine.Vector3 colour = new UnityEngine.Vector3(1f, 1f, 1f);
        public float duration = 0.12f;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            if (target == null) return false;
            MC_KitRunner.Instance.StartCoroutine(Flash(target, MC_PFx.ToColor(colour, 1f), duration));
            return false;
        }
        private static IEnumerator Flash(Landfall.TABS.Unit u, Color c, float seconds)
        {
            // Renderers are listed once at the start; any destroyed during the flash are skipped
            // on both passes.
            List<Renderer> rs = new List<Renderer>(u.GetComponentsInChildren<Renderer>());
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();
            // The block is read first, so properties already on it are kept while the two colours
            // are overridden.
            foreach (Renderer r in rs) { if (r == null) continue; r.GetPropertyBlock(mpb); mpb.SetColor("_Color", c); mpb.SetColor("_EmissionColor", c * 0.5f); r.SetPropertyBlock(mpb); }
            yield return new WaitForSeconds(seconds);
            foreach (Renderer r in rs) { if (r != null) r.SetPropertyBlock(null); }
        }
    }

    // A no-damage hit that floats a coloured damage number over the struck target.
    public class MC_DamageNumbers : MC_HitBase
    {
        public UnityEngine.Vector3 colour = new UnityEngine.Vector3(1f, 0.95f, 0.6f);
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            // This shows BaseDamage rounded, not the amount any bonus or reduction turns it into.
            if (target != null && target.data != null && target.data.mainRig != null)
                MC_FloatText.Show(target.data.mainRig.transform, UnityEngine.Mathf.RoundToInt(BaseDamage).ToString(), MC_PFx.ToColor(colour, 1f));
            return false;
        }
    }

    // Plays a sound by name when the hit lands, one for units and one for the ground.
    public class MC_HitSounds : MC_HitBase
    {
        public string onUnits = "";
        public string onGround = "";
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            MC_Sound.Play(target != null ? onUnits : onGround, hit.point);
            return false;
        }
    }

    // A no-damage hit that pops a few-second burst of confetti, or a tight two-colour firework.
    public class MC_Confetti : MC_HitBase
    {
        public int count = 40;
        public bool fireworks;
        private static Material mat;
        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            GameObject go = new GameObject("MC_Confetti");
            go.transform.position = hit.point;
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // The system is stopped before configuring: a new system starts playing, and
            // main.duration cannot be changed while it plays.
            ps.Stop();
            ParticleSystem.MainModule main = ps.main;
            main.duration = 0.2f; main.loop = false;
            main.startLifetime = fireworks ? 1.2f : 2.0f;
            main.startSpeed = fireworks ? 12f : 6f;
            main.startSize = fireworks ? 0.12f : 0.15f;
            main.gravityModifier = fireworks ? 0.4f : 0.8f;
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.2f, 0.3f), new Color(0.2f, 0.6f, 1f)) { mode = ParticleSystemGradientMode.TwoColors };
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            ParticleSystem.EmissionModule em = ps.emission;
            em.rateOverTime = 0f;
            // The burst count is clamped to 1–300, which also fits the short cast.
            em.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)UnityEngine.Mathf.Clamp(count, 1, 300)) });
            ParticleSystem.ShapeModule sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.2f;
            // One material is created lazily and shared by every burst; if the shader is missing,
            // the renderer keeps its default.
            if (mat == null) { Shader sh2 = Shader.Find("Sprites/Default"); mat = sh2 != null ? new Material(sh2) : null; }
            ParticleSystemRenderer r = go.GetComponent<ParticleSystemRenderer>();
            if (mat != null) r.material = mat;
            ps.Play();
            // Four seconds outlasts the 0.2 s emission plus the 2 s lifetime.
            Object.Destroy(go, 4f);
            return false;
        }
    }

    // Look settings for hit effects; Active is true once any of them differs from its default.
    [Serializable]
    public class MC_HitFxLook
    {
        public Vector3 colour = Vector3.one;
        public float brightness = 1f;
        public float alpha = 1f;
        public float lifetime = 1f;
        public float particles = 1f;
        public float sizeMin = 1f;
        public float sizeMax = 1f;
        public int colourMode;
        public bool randomRoll;
        public Vector3 offset = Vector3.zero;
        // Percent of hits that show at all.
        public float chance = 100f;
        // Volume for attached hit FX sounds.
        public float soundVolume = 1f;
        public int maxAlive;

        /// <summary>
        /// Floats are compared with Mathf.Approximately, and a chance below 99.99 counts as a
        /// change.
        /// </summary>
        public bool Active =>
            colourMode != 0 || !UnityEngine.Mathf.Approximately(brightness, 1f) || !UnityEngine.Mathf.Approximately(alpha, 1f)
            || !UnityEngine.Mathf.Approximately(lifetime, 1f) || !UnityEngine.Mathf.Approximately(particles, 1f)
            || !UnityEngine.Mathf.Approximately(sizeMin, 1f) || !UnityEngine.Mathf.Approximately(sizeMax, 1f)
            || randomRoll || offset != Vector3.zero || chance < 99.99f || maxAlive > 0
            || !UnityEngine.Mathf.Approximately(soundVolume, 1f);
    }

    // A no-damage hit that leaves a dark scorch mark on the ground at the impact, gone after a while.
    public class MC_ScorchMark : MC_HitBase
    {
        public float radius = 1.2f;
        public float lasts = 10f;
        public Vector3 colour = new Vector3(0.08f, 0.06f, 0.05f);

        protected override bool OnHit(HitData hit, Landfall.TABS.Unit target)
        {
            // The decal is sized radius × 2.4 (2.88 at the default 1.2) and lasts at least 0.5 s,
            // the same as the fallback disc.
            Vector3 where = MC_PFx.Ground(hit.point);
            // Prefer a decal on the scene geometry under the hit.
            if (MC_Decals.Place(where, "scorch", MC_PFx.ToColor(colour, 0.9f), radius * 2.4f, UnityEngine.Mathf.Max(0.5f, lasts), false, -1f) != null) return false;
            // No geometry to place a decal on, so fall back to a flat disc.
            MeshRenderer m = MC_PFx.NewDisc("MC_Scorch", MC_PFx.ToColor(colour, 0.8f));
            MC_PFx.SetDisc(m, where, radius, MC_PFx.ToColor(colour, 0.8f));
            Object.Destroy(m.gameObject, UnityEngine.Mathf.Max(0.5f, lasts));
            return false;
        }
    }
}
