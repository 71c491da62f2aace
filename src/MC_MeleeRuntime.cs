using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using Landfall.TABS;
using UnityEngine;


namespace GarneNo
{
    // One per weapon instance. Sits on the blade object, polls the Weapon's holder, and exposes the kits
    // beside it. Everything a module needs is here: swing/hit/guard callbacks, the holder, the foes around it,
    // and the means to damage, move or hold something.
    public class MC_MeleeRuntime : MonoBehaviour
    {
        public MeleeWeapon mw;
        public CollisionWeapon cw;
        public Weapon weapon;
        public Rigidbody rig;
        MC_MeleeBase[] kits = new MC_MeleeBase[0];

        public int swings, hits, combo;
        public float lastSwing = -99f, lastHit = -99f;
        public bool heavyNow, inDouble;
        public float bloodShield;
        bool hooked, setupDone;

        // The blade's tip and base in its own space, found once from the geometry of its visible parts: the
        // tip is the end farther from the weapon's origin. Used for reach checks.
        Vector3 tipLocal = Vector3.forward, baseLocal = Vector3.zero;

        // A hit waiting for the damage gate in the frame it was dealt.
        static MC_MeleeHit pending;

        // Optional check for a frozen unit; when set, frozen holders and frozen targets deal and take no melee hits.
        public static Func<DataHandler, bool> FrozenCheck;

        // One per weapon; each is registered for Guarded.
        public static MC_MeleeRuntime Ensure(GameObject host)
        {
            // Returns the runtime already on the host if there is one, so calling this twice never
            // stacks a second copy on one weapon.
            var rt = host.GetComponent<MC_MeleeRuntime>();
            return rt != null ? rt : host.AddComponent<MC_MeleeRuntime>();
        }

        void Start()
        {
            Hook();
            // Guarded walks this list, so a runtime defends only after its Start has run.
            all.Add(this);
        }

        public DataHandler Holder
        {
            get {
                var h = weapon != null ? weapon.connectedData : null;
                // A connectedData without a unit counts as no holder, so Ready and everything
                // built on it stay false.
                return h != null && h.unit != null ? h : null;
            }
        }

        public bool Ready
        {
            get { var h = Holder; return h != null && !h.Dead && h.mainRig != null; }
        }

        public Unit Unit
        {
            get { return Holder?.unit; }
        }

        public Team Team
        {
            // A runtime with no unit reads as Team.Red.
            get { return Unit != null ? Unit.Team : Team.Red; }
        }

        public DataHandler Target
        {
            get {
                var h = Holder;
                var t = h != null ? h.targetData : null;
                return MC_PFx.Alive(t) ? t : null;
            }
        }

        public float WeaponDamage
        {
            // Without a CollisionWeapon beside it, kits read a damage of 60.
            get { return cw != null ? cw.damage : 60f; }
        }

        public Vector3 HolderPos
        {
            // Throws when there is no holder; callers check Ready first.
            get { return Holder.mainRig.position; }
        }

        public float TargetDistance
        {
            get {
                var t = Target;
                // 9999 stands for no live target or no holder, so any range test against it fails.
                return t != null && Ready ? MC_PQ2.FlatDist(t.mainRig.position, HolderPos) : 9999f;
            }
        }

        // Blade tip and base in world space along its own axis.
        public Vector3 TipWorld
        {
            get { return transform.TransformPoint(tipLocal); }
        }

        public Vector3 BaseWorld
        {
            get { return transform.TransformPoint(baseLocal); }
        }

        // Guard/parry on the blade is delivered once, on whichever rig was struck, so a holder whose kit
        // defends must hear it wherever it stands. Registered here so it travels with the weapon and only
        // exists while one is held.
        public static void Guarded(DataHandler defender, Unit attacker, Vector3 point, bool parry)
        {
            // Walks backwards so that removing a destroyed runtime does not skip the next one.
            for (int i = all.Count - 1; i >= 0; i--)
            {
                var rt = all[i];
                if (rt == null) { all.RemoveAt(i); continue; }
                if (!rt.Ready || rt.Holder != defender) continue;

                foreach (var k in rt.kits)
                {
                    if (k == null) continue;
                    try { k.OnGuard(rt, attacker, point, parry); }
                    catch (System.Exception ex) { Warn(k, ex); }
                }
            }
        }

        void Hook()
        {
            // Both Start and Update call this; the flag keeps the swing, damage and collision
            // callbacks from being added twice.
            if (hooked) return;
            hooked = true;

            weapon = GetComponent<Weapon>() ?? GetComponentInParent<Weapon>();
            mw = GetComponent<MeleeWeapon>() ?? GetComponentInParent<MeleeWeapon>();
            // Unlike Weapon and MeleeWeapon, the CollisionWeapon and Rigidbody are looked up only
            // on this object.
            cw = GetComponent<CollisionWeapon>();
            rig = GetComponent<Rigidbody>();
            kits = GetComponents<MC_MeleeBase>();

            if (mw != null) mw.swingAction += Swung;
            if (cw != null)
            {
                cw.AddDealDamageAction(Dealt);
                cw.AddCollisionAction(Collided);
            }

            MeasureBlade();
        }

        // Renderer bounds merged: bound the weapon as a whole, not whichever piece happens to be biggest.
        void MeasureBlade()
        {
            var rends = GetComponentsInChildren<Renderer>(true);
            bool any = false;
            Bounds b = new Bounds(Vector3.zero, Vector3.zero);
            foreach (var r in rends)
            {
                // Particle, trail and line renderers are left out because their bounds follow
                // effects rather than the blade's shape.
                if (r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer) continue;
                var w = r.bounds;
                var mn = transform.InverseTransformPoint(w.min);
                var mx = transform.InverseTransformPoint(w.max);

                // The first renderer seeds the bounds at its own corner, so the local origin is
                // not dragged into the box.
                if (!any) { b = new Bounds(mn, Vector3.zero); any = true; }
                b.Encapsulate(mn);
                b.Encapsulate(mx);
            }
            // With no renderer the defaults stay: tip one unit forward, base at the origin.
            if (!any) return;

            var e = b.extents;
            // The longest half-extent picks the blade axis, and ties go to x, then y. Extents
            // (0.05, 0.6, 0.1) give the axis (0, 0.6, 0).
            Vector3 axis = e.x >= e.y && e.x >= e.z ? new Vector3(e.x, 0f, 0f)
                : e.y >= e.z ? new Vector3(0f, e.y, 0f) : new Vector3(0f, 0f, e.z);
            var p1 = b.center + axis;
            var p2 = b.center - axis;

            // With centre (0, 0.5, 0) and that axis, p1 = (0, 1.1, 0) and p2 = (0, -0.1, 0), so p1
            // is the tip.
            bool firstIsTip = p1.sqrMagnitude >= p2.sqrMagnitude;
            tipLocal = firstIsTip ? p1 : p2;
            baseLocal = firstIsTip ? p2 : p1;
        }

        public T Kit<T>() where T : MC_MeleeBase
        {
            // Returns the first kit of type T, subclasses included, or null.
            foreach (var k in kits) if (k is T t) return t;
            return null;
        }

        void Update()
        {
            if (!hooked) Hook();
            if (!Ready) return;

            var h = Holder;
            // Refreshed every ready frame so BeforeDamage can find this runtime from the holder.
            // If one holder has two runtimes, the last one updated wins.
            byHolder[h] = this;

            // Put off to the first ready frame because the team holder and reach need a live
            // holder.
            if (!setupDone)
            {
                setupDone = true;
                OneTimeSetup();
            }

            // dt also scales the rate push below. With dt 0.02, attackSpeedM 1 and kits summing to
            // 0.5, the counter gains 0.01 that frame; a sum of -2 is floored to -0.9, giving
            // -0.018.
            float dt = Time.deltaTime;

            // Attack rate as a whole: the runtime proposes the counter advance, every kit gets its say.
            float rate = 0f;
            foreach (var k in kits)
            {
                if (k == null) continue;
                // A kit whose SpeedBonus throws also misses its Tick for that frame.
                try { rate += k.SpeedBonus(this); k.Tick(this, dt); }
                catch (System.Exception ex) { Warn(k, ex); }
            }

            // The vanilla weapon paces its swings off internalCounter. Feeding that counter times the sum of
            // every kit's bonus lets a module press the attack rate up or down rather than adding a parallel
            // clock of its own: the vanilla gate still decides when a swing fires. The sum is floored at -0.9.
            if (weapon != null && Mathf.Abs(rate) > 0.001f)
                weapon.internalCounter += dt * Mathf.Max(0.1f, weapon.attackSpeedM) * Mathf.Max(-0.9f, rate);
        }

        void OneTimeSetup()
        {
            EnsureTeamHolder();

            foreach (var k in kits)
            {
                if (k is MC_MeleeReach reach) reach.Apply(this);
                // This multiplies curveForce, so it may run only once per weapon; setupDone
                // guarantees that. The factor is floored at 0.1.
                if (k is MC_MeleeTiming t && mw != null) mw.curveForce *= Mathf.Max(0.1f, t.swingForce);
                if (k is MC_MeleeTrailPlus tp) tp.Setup(this);
            }
        }

        public void EnsureTeamHolder()
        {
            if (!Ready) return;
            // The TeamHolder gives the shared hit effects this weapon's team and spawner.
            var th = GetComponent<TeamHolder>();
            if (th == null) th = gameObject.AddComponent<TeamHolder>();
            th.team = Team;
            th.spawner = Unit.gameObject;
        }

        void Swung()
        {
            // A swing made while stunned or frozen is not counted and reaches no kit.
            if (!Ready || Still) return;
            swings++;
            // heavyNow is cleared on every swing, so a kit must raise it again in its own OnSwing.
            heavyNow = false;
            lastSwing = Time.time;
            foreach (var k in kits)
            {
                if (k == null) continue;
                try { k.OnSwing(this); } catch (System.Exception ex) { Warn(k, ex); }
            }
        }

        void Dealt(Collision c, float damage, Vector3 dir)
        {
            // Only contacts with a rigidbody get here; ground contacts are handled in Collided.
            if (!Ready || c == null || c.rigidbody == null) return;
            var target = c.rigidbody.GetComponentInParent<DataHandler>();
            // Hits on dead units, unitless bodies and teammates are ignored.
            if (target == null || target.Dead || target.unit == null || target.unit.Team == Team) return;
            // A frozen holder swings nothing, and a frozen target takes no melee hits.
            if (FrozenCheck != null && (FrozenCheck(target) || FrozenCheck(Holder))) return;
            if (damage < 1f) return;
            // Outside a swing, contact still counts for 0.4 s after the last swing began. Without
            // a MeleeWeapon there is no such gate.
            if (mw != null && !mw.isSwinging && Time.time - lastSwing > 0.4f) return;

            // When there is no contact point, the target's main rig stands in, and a zero dir
            // falls back to the line from holder to target.
            var hit = new MC_MeleeHit
            {
                rt = this, target = target, by = Unit,
                point = c.contactCount > 0 ? c.GetContact(0).point : target.mainRig.position,
                normal = c.contactCount > 0 ? c.GetContact(0).normal : Vector3.up,
                dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : (target.mainRig.position - HolderPos).normalized,
                baseDamage = damage, rig = c.rigidbody, col = c.collider, hitTransform = c.transform,
                heavy = heavyNow, combo = combo
            };

            hits++;
            lastHit = Time.time;
            touched[target] = Time.time;     // the blade did reach this one, so later tools may land on it

            foreach (var k in kits) // simultaneity group: mult from each kit's Modify
            {
                if (k == null) continue;
                try { k.Modify(hit); }
                catch (System.Exception ex) { Warn(k, ex); }
            }

            // One slot is shared by all weapons, so a later hit in the same frame takes it over.
            pending = hit;
            pendingFrame = Time.frameCount;
            // Run after Dealt returns rather than inline, so killed is judged once this hit's
            // damage has had its chance to land.
            MC_PQ.Later(0f, delegate { AfterHit(hit); });
        }

        void AfterHit(MC_MeleeHit h)
        {
            // The runtime may be destroyed before the deferred call runs.
            if (this == null) return;
            // A target reference that is gone counts as killed.
            h.killed = h.target == null || h.target.Dead;

            // The blade throws what it hits when a module asked for knockback on this hit.
            if (h.knockMul > 0f && MC_PFx.Alive(h.target))
            {
                var d = MC_PQ2.Flat(h.dir).normalized;
                // A knockMul of 1 pushes 3 along the flat hit direction and 1.5 up; 2 doubles both
                // to 6 and 3.
                MC_UnitOps.Impulse(h.target, d * (3f * h.knockMul) + Vector3.up * (1.5f * h.knockMul));
            }

            // Hurts a kit lands from its own hit callbacks skip the contact check.
            onHitDepth++;
            // finally keeps the depth balanced even if something escapes the per-kit catch.
            try { AfterHitKits(h); }
            finally { onHitDepth--; }

            // The shared on-hit effects on this weapon.
            AfterHitShared(h);
        }

        void AfterHitKits(MC_MeleeHit h)
        {
            foreach (var k in kits) // simultaneity group: the rest once the modified hit is known
            {
                if (k == null) continue;
                try
                {
                    k.OnHit(h);
                    // Each kit hears OnKill right after its own OnHit for the same hit.
                    if (h.killed) k.OnKill(h);
                }
                catch (System.Exception ex) { Warn(k, ex); }
            }
        }

        void AfterHitShared(MC_MeleeHit h)
        {
            var beffs = GetComponents<MC_HitBase>();
            if (beffs.Length == 0) return;
            EnsureTeamHolder();
            var ht = h.hitTransform != null ? h.hitTransform
                : (h.target != null && h.target.mainRig != null ? h.target.mainRig.transform : null);
            if (ht == null) return;
            var data = new HitData(ht, h.rig, h.col, h.normal, h.point);
            foreach (var e in beffs)
                try { e.DoEffect(data); } catch (System.Exception ex) { Debug.LogWarning("UC++ : melee " + e.GetType().Name + ": " + ex.Message); }
        }

        float lastGround;

        void Collided(Collision c, float force)
        {
            // Only bodies without a rigidbody count as ground, at most once per 0.2 s and only
            // when a contact point exists.
            if (!Ready || c == null || c.rigidbody != null || Time.time - lastGround < 0.2f || c.contactCount == 0) return;
            // Unlike Dealt, there is no grace after the swing ends.
            if (mw != null && !mw.isSwinging) return;

            lastGround = Time.time;
            var cp = c.GetContact(0);
            foreach (var k in kits)
            {
                if (k == null) continue;
                try { k.OnGround(this, cp.point, cp.normal); } catch (System.Exception ex) { Warn(k, ex); }
            }
        }

        // Called before a unit takes damage: the holder's kits may reduce what reaches it, then a pending hit
        // from this frame on that unit applies its multiplier and pierce.
        public static void BeforeDamage(DataHandler victim, ref float damage, Unit damager, int kind, out bool pierce)
        {
            pierce = false;
            if (victim == null) return;

            if (byHolder.TryGetValue(victim, out var rt))
            {
                // Stale entries are dropped here, lazily, rather than when the holder changes.
                if (rt == null || !rt.Ready || rt.Holder != victim) byHolder.Remove(victim);
                else foreach (var k in rt.kits)
                {
                    if (k == null) continue;
                    try { k.OnHolderHurt(rt, ref damage, damager, kind); }
                    catch (System.Exception ex) { Warn(k, ex); }
                    // Once a kit brings damage to zero, later kits are skipped and the pending hit
                    // is left unapplied; pierce stays false.
                    if (damage <= 0f) return;
                }
            }

            // A pending hit applies only to its own target within its own frame; after that, the
            // frame check leaves it inert.
            if (pending != null && pending.target == victim && pendingFrame == Time.frameCount)
            {
                var h = pending;
                pending = null;
                // A negative mult is floored to zero. Damage 60 with mult 2.5 becomes 150.
                damage = damage * Mathf.Max(0f, h.mult);
                pierce = h.pierce;
                h.finalDamage = damage;
                MC_MeleeRange.Record(h, damage);
            }
        }

        // ---- things kits reach for

        public List<DataHandler> Foes(Vector3 pos, float radius)
        {
            return MC_PQ.Within(pos, radius, true, Team, false);
        }

        // Weapon contact (on unless WeaponHitsNeedContact in the shared .cfg turns it off): a kit's hurt
        // lands only where the blade or the holder's body has reached the target, or where the current move's
        // own point reaches it; otherwise it does nothing (one line per weapon-move name per session).
        public void Hurt(DataHandler d, float amount, Vector3 dir, string what)
        {
            // A dead target or an amount of zero or less does nothing, and logs nothing.
            if (!MC_PFx.Alive(d) || amount <= 0f) return;
            // Inside kit hit callbacks (onHitDepth above 0) the contact check is skipped.
            if (onHitDepth == 0 && NeedContact && !Touching(d))
            {
                Missed(what);
                return;
            }
            // The ability name is set for the duration of the damage call.
            string save = MC_CombatHooks.CurrentAbility;
            MC_CombatHooks.CurrentAbility = what;
            try { MC_PFx.Damage(d, amount, dir, Unit); }
            finally { MC_CombatHooks.CurrentAbility = save; }
        }

        public static BepInEx.Configuration.ConfigEntry<bool> NeedContactCfg
        {
            get
            {
                // Bound only once. If binding throws, it is never retried, and NeedContact then
                // reads as on.
                if (!contactBound)
                {
                    contactBound = true;
                    try
                    {
                        using (MC_Cfg.Quiet())
                            needContact = MC_Cfg.File.Bind("Mechanics", "WeaponHitsNeedContact", true,
                            "Damage from UC++ weapons (their moves and signature moves) lands only where the blade, the holder's body or the move's own thrown weapon, wave or beam reaches the enemy.");
                    }
                    catch (System.Exception ex) { Debug.LogWarning("UC++ : weapon contact setting: " + ex.Message); }
                }
                return needContact;
            }
        }

        public static bool NeedContact
        {
            get { var c = NeedContactCfg; return c == null || c.Value; }
        }

        public Vector3 ToTarget
        {
            get {
                var t = Target;
                Vector3 d = t != null ? MC_PQ2.Flat(t.mainRig.position - HolderPos)
                    : MC_PQ2.Flat(Holder.characterForwardObject != null ? Holder.characterForwardObject.forward : transform.forward);
                // A zero flat direction falls back to world forward.
                return d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward;
            }
        }

        // One translation of a whole unit (holder or victim): shields, rings, markers on it keep position.
        public static void Shift(DataHandler d, Vector3 offset)
        {
            if (!MC_PFx.Alive(d) || d.allRigs == null || d.allRigs.AllRigs == null) return;
            // The body and its transform are both moved, so the offset shows at once instead of
            // waiting on the physics step.
            foreach (var r in d.allRigs.AllRigs)
                if (r != null) { r.position += offset; r.transform.position += offset; }
        }

        public void Run(IEnumerator routine)
        {
            // A routine started inside a hit callback keeps skipping the contact check on each of
            // its steps.
            StartCoroutine(Guard(routine, onHitDepth > 0));
        }

        // Where and how wide the current move lands: unset outside one.
        static bool fromSet;
        static Vector3 fromA, fromB;
        static float fromR;

        public static IDisposable HitFrom(Vector3 at, float radius)
        {
            // The point form is a segment of zero length.
            return HitFrom(at, at, radius);
        }

        // The whole path the move sweeps (start to end): a target near that segment counts as reached
        // until the returned scope is disposed.
        public static IDisposable HitFrom(Vector3 a, Vector3 b, float radius)
        {
            // The scope holds the previous state, so nested scopes must be disposed innermost
            // first to restore the outer move. The state is static and shared by every weapon.
            var scope = new FromScope(fromSet, fromA, fromB, fromR);
            fromSet = true;
            fromA = a; fromB = b; fromR = radius;
            return scope;
        }

        // true when the blade, the holder's body or the current move's point reached the target, or the
        // blade hit it recently.
        bool Touching(DataHandler d)
        {
            var rt = Holder;
            // Without rigs to measure, the target counts as reached.
            if (rt == null || rt.mainRig == null || d.mainRig == null) return true;

            // A recent weapon hit on this target counts.
            float now = Time.time;
            // A blade hit on this target within the last 6 s counts.
            if (touched.TryGetValue(d, out var at) && now - at <= 6f) return true;

            // Reach grows with the holder's scale, floored at 0.5. At scale 2 the blade reaches
            // 1.4 and the body 3; at 0.3 they are 0.35 and 0.75.
            float scale = Mathf.Max(0.5f, rt.mainRig.transform.lossyScale.y);
            var tip = TipWorld;
            var bas = BaseWorld;
            var hip = rt.mainRig.position;

            float blade = 0.7f * scale;  // slice through someone meaning to hit is the blade's work
            float body = 1.5f * scale;  // weapon in one hand, shield in the other: the holder's side counts

            bool reached = false;
            var ds = d.allRigs != null ? d.allRigs.AllRigs : null;
            // Without a rig list, only the main rig is tested.
            if (ds == null || ds.Length == 0) { reached = Near(d.mainRig.position, tip, bas, hip, blade, body); }
            else foreach (var p in ds) if (p != null && Near(p.position, tip, bas, hip, blade, body)) { reached = true; break; }

            // A reach refreshes the record, so further hurts on this target pass for 6 s.
            if (reached) touched[d] = now;
            return reached;
        }

        static bool Near(Vector3 p, Vector3 tip, Vector3 bas, Vector3 hip, float blade, float body)
        {
            if (fromSet && SegDist(p, fromA, fromB) <= fromR) return true;
            return SegDist(p, bas, tip) <= blade || (p - hip).magnitude <= body;
        }

        static float SegDist(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            float ll = ab.sqrMagnitude;
            // A segment of near-zero length measures from a. For a = (0,0,0), b = (2,0,0) and p =
            // (3,1,0), f clamps to 1 and the distance is about 1.41.
            float f = ll > 1e-6f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ll) : 0f;
            return (p - (a + ab * f)).magnitude;
        }

        // Charged once per weapon move that had nothing to hit this session: a move that could never land
        // otherwise shows up only as unexplained absence.
        static readonly HashSet<string> missedNoted = new HashSet<string>();

        static void Missed(string what)
        {
            string name = what ?? "?";
            // After 200 names, nothing more is logged; a name already logged stays silent.
            if (missedNoted.Count >= 200 || !missedNoted.Add(name)) return;
            Debug.Log("UC++ : weapon move '" + name + "' did no damage: nothing reached the enemy (setting: Custom weapon hits need contact)");
        }

        sealed class FromScope : IDisposable
        {
            readonly bool set;
            readonly Vector3 a, b;
            readonly float r;
            public FromScope(bool set, Vector3 a, Vector3 b, float r) { this.set = set; this.a = a; this.b = b; this.r = r; }
            public void Dispose() { fromSet = set; fromA = a; fromB = b; fromR = r; }
        }

        // A deferred piece of a swing pauses while its holder is stunned or frozen, driven by the unit's own
        // state. The pause ends the moment the reason does.
        IEnumerator Guard(IEnumerator routine, bool fromHit = false)
        {
            while (true)
            {
                while (Still) yield return null;

                bool more;
                object current = null;
                // The depth is raised only around MoveNext, so only the routine's own code runs as
                // if it were inside the hit callback.
                if (fromHit) onHitDepth++;
                try
                {
                    more = routine.MoveNext();
                    if (more) current = routine.Current;
                }
                catch (System.Exception ex)
                {
                    // A routine that throws is ended, not resumed.
                    Debug.LogWarning("UC++ : melee routine: " + ex.Message);
                    more = false;
                }
                finally
                {
                    if (fromHit) onHitDepth--;
                }
                if (!more) yield break;
                // Yield instructions such as WaitForSeconds pass straight through, and Still is
                // checked again before every step.
                yield return current;
            }
        }

        // Stunned or frozen right now. All melee deferral honours it, driven by the unit's own state with
        // no external module needing to listen: the hold ends the moment the reason does.
        public bool Still
        {
            // No holder means not still.
            get { var h = Holder; return h != null && MC_ShotClock.RateOf(h.unit) <= 0f; }
        }

        static void Warn(MC_MeleeBase k, System.Exception ex)
        {
            var now = Time.unscaledTime;
            // The throttle is shared by all kits, so only one warning gets out per 2 s.
            if (now - lastWarn <= 2f) return;      // named, but not once per damage tick
            lastWarn = now;
            Debug.LogWarning("UC++ : melee " + (k != null ? k.GetType().Name : "?") + ": " + ex.Message);
        }

        void OnDestroy()
        {
            all.Remove(this);
            var h = Holder;
            // Removed only if the map still points at this runtime, since another may have taken
            // the holder over.
            if (h != null && byHolder.TryGetValue(h, out var rt) && rt == this) byHolder.Remove(h);
        }

        static readonly Dictionary<DataHandler, MC_MeleeRuntime> byHolder = MC_BattleReset.Track(new Dictionary<DataHandler, MC_MeleeRuntime>());
        static readonly List<MC_MeleeRuntime> all = new List<MC_MeleeRuntime>();
        /// <summary>
        /// -1 so that no frame matches before the first hit.
        /// </summary>
        static int pendingFrame = -1;
        static float lastWarn = -99f;

        readonly Dictionary<DataHandler, float> touched = new Dictionary<DataHandler, float>();    // target -> last time the blade reached it
        static BepInEx.Configuration.ConfigEntry<bool> needContact;
        static bool contactBound;
        /// <summary>
        /// Static, so one weapon's callbacks lift the contact check for every weapon while they
        /// run.
        /// </summary>
        static int onHitDepth;    // inside kit callbacks, where hurts skip the contact check
    }
}
