/*
 * Gives each unit the movement behaviour set on its blueprint, reading the settings through
 * MC_UnitPowerStore keys once a second. Refresh reads the settings and ApplyStatic writes the ones
 * that only need setting once into the unit's controllers. Update runs the slower decisions every
 * 0.2 s and fills shared fields such as spreadPush, stuckFor, inWater and chosenTarget.
 * FixedUpdate reads those fields and applies forces to the rigidbodies. Nothing runs until Cache
 * has found the unit's rigs. Outside a battle only the standing height is measured and the model
 * preview can walk in place, while the static lastHitBy map, filled by NoteHurt, serves targeting
 * and kill bonuses for every unit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Tags;
using Unity.Entities;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// Targeting type for a unit whose target the mod picks: no system of the game drives it, so
    /// the HasTargetTag written by MC_UnitMovement stays.
    /// </summary>
    public struct MC_ManualTargeting : IComponentData
    {
    }

    /// Per unit runtime for the self movement / positioning tab. The creator's
    /// own values for the unit are re-read once a second and carried out at
    /// runtime: body handling, movement styles, lift, positioning, targeting,
    /// speed buffs and step effects. Nothing is rebalanced for the player.
    ///
    /// Movement is applied as force on every rig every physics step, because
    /// the game's own locomotion keeps driving the body between steps.
    public class MC_UnitMovement : MonoBehaviour
    {
        /// True while the model preview has set walking on, so it can walk in
        /// place.
        public static bool PreviewWalk;

        /// True when the blueprint has any part of the movement tab switched on.
        public static bool Wants(UnitBlueprint u)
        {
            // Any one of the five section switches is enough, so a blueprint with only the effects
            // section on still gets the component.
            return MC_UnitPowerStore.B(u, "mvbody.enabled")
                || MC_UnitPowerStore.B(u, "mvstyle.enabled")
                || MC_UnitPowerStore.B(u, "mvpos.enabled")
                || MC_UnitPowerStore.B(u, "mvspeed.enabled")
                || MC_UnitPowerStore.B(u, "mvfx.enabled");
        }

        /// <summary>
        /// Returns the component already on the unit when there is one, so calling this more than
        /// once never stacks duplicates; a null unit gives null.
        /// </summary>
        public static MC_UnitMovement Attach(Unit u)
        {
            if (u == null) { return null; }
            MC_UnitMovement c = u.GetComponent<MC_UnitMovement>();
            if (c == null) { c = u.gameObject.AddComponent<MC_UnitMovement>(); }

            return c;
        }

        /// <summary>
        /// Filled lazily by Cache, because the unit's data may not exist yet when Awake runs.
        /// </summary>
        private Unit unit;
        private DataHandler data;
        private UnitBlueprint bp;

        /// <summary>
        /// Game controllers whose base values are captured once and then rescaled by ApplyStatic;
        /// any of them may be missing, and each use is null checked.
        /// </summary>
        private MovementHandler move;
        private StepHandler step;
        private Balance balance;
        /// <summary>
        /// The index is the stored style number: 1 march, 2 sneak, 3 hop, 4 crawl and 5 waddle
        /// match the cases in StyleTick and SpeedTick, and 0 adds nothing.
        /// </summary>
        public static readonly string[] Styles =
        {
            "Walk", "March", "Sneak", "Hop", "Crawl", "Waddle"
        };

        /// <summary>
        /// The index is the stored targeting number used by TargetTick and Pick: 0 leaves the
        /// game's own targeting alone, 1 and any unhandled value score by distance only, and 6, 7
        /// and 8 have their own branches.
        /// </summary>
        public static readonly string[] TargetModes =
        {
            "Game default", "Nearest", "Weakest", "Strongest", "Biggest", "Ranged first", "Random",
            "Whoever hit it last", "Most expensive"
        };

        /// <summary>
        /// lastVel runs parallel to rigs by index; it is recorded at the end of every physics step
        /// so KnockbackTick can see how much each rig's velocity jumped since then.
        /// </summary>
        private Rigidbody[] rigs;
        private Vector3[] lastVel;
        private Rigidbody headRig;
        private Rigidbody torsoRig;

        /// <summary>
        /// The defaults below stay in use when the matching controller is absent, because
        /// cachedBase is set before the lookups.
        /// </summary>
        private bool cachedBase;
        private float baseLerp = 1f;
        private float baseStep = 1f;
        private float baseLeg = 140f;
        private float baseTorso = 130f;
        private float baseExtraGrounded;
        private bool baseCanFall = true;
        private bool baseFallDamage = true;
        /// <summary>
        /// The acceleration unit for Push; every positioning strength is multiplied by it.
        /// </summary>
        private float baseAccel = 20f;

        /// <summary>
        /// nextRefresh runs on unscaled time so settings still follow during slow motion; nextSlow
        /// and most other timers use scaled Time.time.
        /// </summary>
        private float nextRefresh;
        private float nextSlow;
        /// <summary>
        /// A per unit random value from 0 to 100 that puts each unit's sines out of phase and picks
        /// a fixed strafe side by being above or below 50.
        /// </summary>
        private float seed;
        /// <summary>
        /// -1 means not yet measured; every reader falls back to a ride height of 1 in that case.
        /// </summary>
        private float standHeight = -1f;

        private bool body, style, pos, speed, fx;

        // body
        private float knockbackResist;
        /// <summary>
        /// Multipliers whose neutral value is 1, which Refresh restores whenever the body section
        /// is off.
        /// </summary>
        private float knockdownResist = 1f;
        private float getUp = 1f;
        private float gravity = 1f;
        private float accel = 1f;
        private float braking = 1f;
        private float grip = 1f;
        private float lean;
        private float stepSpeed = 1f;
        private float stride = 1f;
        /// <summary>
        /// Zero means no speed cap.
        /// </summary>
        private float maxSpeed;

        // style
        private int styleKind;
        /// <summary>
        /// 0 keeps the unit on the ground, 1 holds it at height above the terrain, 2 holds it at
        /// least 2 up and allows the swoop.
        /// </summary>
        private int lift;
        private float height;
        private float bob;
        private float jumpForce;
        private float jumpCooldown;
        private float burrowRange;
        private float burrowSpeed;
        private float burrowCooldown;
        private float burrowDamage;
        private float unstuckAfter;
        private float blinkDistance;
        private float climb = 1f;
        private float waterSpeed = 1f;
        private bool swoop;
        private bool autoJump;
        private bool burrow;
        private bool phaseAllies;
        private bool waterWalk;
        private bool unstuck;

        // position
        private float minDist;
        private float maxDist;
        private int strafe;
        private float strafeSpeed;
        private bool backpedal;
        private int attackMove;
        private bool faceTarget;
        private bool flank;
        private float spread;
        private float leash;
        private float guard;
        private int targeting;

        // speed
        private float sprintRange;
        private float sprintBonus;
        private float packRadius;
        private float packBonus;
        private float packMax;
        private float loneBonus;
        private float momentum;
        private float momentumMax;
        private float killBonus;
        private float killTime;
        private float wounded;
        private bool slowImmune;
        private bool rootImmune;

        // fx
        private string stepSound = "";
        private float stepVolume;
        private float stepPitch;
        private float printLife;
        private float shake;
        private float afterSpeed;
        private float dustSpeed;
        private bool footprints;
        private bool afterimages;
        private bool dust;
        private Color printColour;
        private Color afterColour;

        /// <summary>
        /// Cooldown times compared against Time.time.
        /// </summary>
        private float nextJump;
        private float nextHop;
        private float nextBurrow;
        private bool burrowing;
        /// <summary>
        /// Seconds of trying to move without getting anywhere, counted in steps of 0.2 by StuckTick
        /// and read by JumpTick and the blink.
        /// </summary>
        private float stuckFor;
        private Vector3 stuckCheckPos;
        /// <summary>
        /// Allies whose colliders have already been set to ignore this unit; entries are only ever
        /// added, so each ally is handled once.
        /// </summary>
        private readonly HashSet<DataHandler> phased = new HashSet<DataHandler>();
        /// <summary>
        /// Index 0 is the left foot and 1 the right; a step fires on the change from up to down.
        /// </summary>
        private readonly bool[] footDown = new bool[2];
        private readonly float[] footLast = new float[2];

        private float runTime;
        private float killUntil;
        /// <summary>
        /// Starts at the neutral 1, so no physics material is created until grip first differs from
        /// 1.
        /// </summary>
        private float appliedGrip = 1f;
        private bool targetingSwitched;
        /// <summary>
        /// The enemy this unit was last told to attack; while it lives it is kept until the next
        /// repick time.
        /// </summary>
        private DataHandler chosenTarget;
        private float nextTargetPick;

        /// <summary>
        /// Written by CrowdTick in the slow tick and read by PositionTick every physics step, so
        /// the pushes can be up to 0.2 s old.
        /// </summary>
        private Vector3 spreadPush;
        private Vector3 leashPush;
        private bool leashHold;
        private bool guardHold;
        private Vector3 guardSpot;
        /// <summary>
        /// Set on the first battle frame; it fixes the guard spot and stops standing height from
        /// being re-measured every frame.
        /// </summary>
        private bool battleStarted;

        private float nextPhase;
        /// <summary>
        /// Collected once in Cache; colliders added to the unit later are not included in phasing.
        /// </summary>
        private Collider[] ownColliders;
        private bool inWater;
        private float waterSurface;
        private float nextWaterCheck;

        private float nextGhost;
        private float nextDust;
        /// <summary>
        /// The original constraints of every rig released for the preview, kept so they can be put
        /// back when preview walking stops.
        /// </summary>
        private readonly Dictionary<Rigidbody, RigidbodyConstraints> pinned = new Dictionary<Rigidbody, RigidbodyConstraints>();
        private bool walkAnchored;
        private Vector3 walkAnchor;

        // ------------------------------------------------------------------

        private static readonly Dictionary<DataHandler, Unit> lastHitBy = MC_BattleReset.Track(new Dictionary<DataHandler, Unit>());
        /// <summary>
        /// -1 means the Map layer mask has not been looked up yet; MapMask resolves it on first
        /// use.
        /// </summary>
        private static int mapMask = -1;

        /// <summary>
        /// Looked up by reflection whatever its visibility; if the field does not exist this is
        /// null and the preview code skips it.
        /// </summary>
        private static readonly FieldInfo DontMoveFor = typeof(DataHandler).GetField("dontMoveFor",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        private static int MapMask
        {
            get
            {
                if (mapMask == -1) { mapMask = LayerMask.GetMask("Map"); }
                return mapMask;
            }
        }

        /// <summary>
        /// Null for a null victim or a unit nobody has hurt since the map was last cleared.
        /// </summary>
        public static Unit LastHitter(DataHandler victim)
        {
            return victim != null && lastHitBy.TryGetValue(victim, out Unit u) ? u : null;
        }

        /// Remembers who last hurt each unit; a killing blow starts the
        /// attacker's kill speed bonus.
        public static void NoteHurt(DataHandler victim, Unit damager, float damage)
        {
            // Both sides are needed, because the map links a victim to its attacker.
            if (victim == null || damager == null) { return; }
            lastHitBy[victim] = damager;
            // Clearing the whole map keeps it bounded, at the cost of also forgetting recent
            // attackers that the "Whoever hit it last" mode relies on.
            if (lastHitBy.Count > 600) { lastHitBy.Clear(); }

            // Counts as a killing blow when the damage is at least the victim's health at the
            // moment this is called.
            if (damage >= victim.health)
            {
                MC_UnitMovement m = damager.GetComponent<MC_UnitMovement>();
                // Only attackers with the speed section on and a nonzero kill bonus start the
                // timer; killTime comes from their last Refresh.
                if (m != null && m.speed && m.killBonus != 0f)
                {
                    m.killUntil = Time.time + m.killTime;
                }
            }
        }

        private void Awake()
        {
            unit = GetComponent<Unit>();
            // A value in 0 to 100 that stays fixed for the unit's lifetime.
            seed = UnityEngine.Random.value * 100f;
        }

        private bool Alive
        {
            get
            {
                return data != null && !data.Dead && data.mainRig != null;
            }
        }

        /// Caches the component references, the rigidbodies and the unit's
        /// own base values once, so the tab's settings can always be measured
        /// against the stock unit.
        private bool Cache()
        {
            // Returning false keeps Update and FixedUpdate idle until the unit and its rigs exist.
            if (unit == null) { return false; }

            // The blueprint is taken together with the data on the first call that finds the unit,
            // and both are kept from then on.
            if (data == null)
            {
                data = unit.data;
                bp = unit.unitBlueprint;
            }

            // The rig list must exist before anything is cached, because lastVel is sized from it.
            if (data == null || data.mainRig == null || data.allRigs == null || data.allRigs.AllRigs == null)
            {
                return false;
            }

            if (!cachedBase)
            {
                // Set before the lookups, so a missing controller is not looked for again and its
                // default stays.
                cachedBase = true;
                move = unit.GetComponentInChildren<MovementHandler>();
                step = unit.GetComponentInChildren<StepHandler>();
                balance = unit.GetComponentInChildren<Balance>();

                rigs = data.allRigs.AllRigs;
                lastVel = new Vector3[rigs.Length];

                headRig = data.head != null ? data.head.GetComponent<Rigidbody>() : null;
                torsoRig = data.torso != null ? data.torso.GetComponent<Rigidbody>() : null;

                if (move != null)
                {
                    baseLerp = move.lerpSpeed;
                    // baseAccel is the strongest movement force times the handler multiplier
                    // floored at 0.2; forces 15 and 30 with multiplier 0.5 give 15, no forces at
                    // all give 20 times the multiplier, and a multiplier of 0.1 counts as 0.2.
                    float f = 0f;
                    if (move.movementData != null && move.movementData.moves != null)
                    {
                        foreach (MovementInstance mi in move.movementData.moves)
                        {
                            f = Mathf.Max(f, mi.force);
                        }
                    }
                    baseAccel = (f > 0f ? f : 20f) * Mathf.Max(0.2f, move.multiplier);
                }
                if (step != null) { baseStep = step.multiplier; }
                if (balance != null)
                {
                    baseLeg = balance.allowedLegAngle;
                    baseTorso = balance.allowedTorsoAngle;
                }
                // The stock grounded grace, fall and fall damage values are kept so ApplyStatic
                // can restore them once lift and water walking are off.
                baseExtraGrounded = data.extraGroundedTime;
                baseCanFall = data.canFall;
                baseFallDamage = data.takeFallDamage;

                ownColliders = unit.GetComponentsInChildren<Collider>();
            }

            return true;
        }

        // --- Refresh ---------------------------------------------------------

        private float F(string k)
        {
            return MC_UnitPowerStore.F(bp, k);
        }
        private bool B(string k)
        {
            return MC_UnitPowerStore.B(bp, k);
        }
        private int I(string k)
        {
            return MC_UnitPowerStore.I(bp, k);
        }

        /// <summary>
        /// Re-reads every key on each call, so a creator's change takes effect on the next refresh;
        /// values of disabled sections are set to neutral or only act behind a switch that is off.
        /// </summary>
        private void Refresh()
        {
            body = B("mvbody.enabled");
            style = B("mvstyle.enabled");
            pos = B("mvpos.enabled");
            speed = B("mvspeed.enabled");
            fx = B("mvfx.enabled");

            // knockbackResist is a percentage from 0 to 100; the floors keep later divisions and
            // multipliers away from zero.
            if (body)
            {
                knockbackResist = Mathf.Clamp(F("mvbody.knockbackResist"), 0f, 100f);
                knockdownResist = Mathf.Max(0.1f, F("mvbody.knockdownResist"));
                getUp = Mathf.Max(0.1f, F("mvbody.getUp"));
                gravity = F("mvbody.gravity");
                accel = Mathf.Max(0.05f, F("mvbody.accel"));
                braking = Mathf.Max(0f, F("mvbody.braking"));
                grip = Mathf.Max(0f, F("mvbody.grip"));
                stepSpeed = Mathf.Max(0.1f, F("mvbody.stepSpeed"));
                stride = Mathf.Max(0.1f, F("mvbody.stride"));
                lean = F("mvbody.lean");
                maxSpeed = Mathf.Max(0f, F("mvbody.maxSpeed"));
            }
            else
            {
                // Neutral values: 1 for multipliers and 0 for additive effects and the speed cap,
                // so the body code below does nothing.
                knockbackResist = 0f;
                knockdownResist = getUp = gravity = accel = braking = grip = stepSpeed = stride = 1f;
                lean = maxSpeed = 0f;
            }

            // height, bob, jump force and the burrow and blink numbers are read even with the
            // section off, but only act through lift, autoJump, burrow or unstuck, which are all
            // gated on style.
            styleKind = style ? I("mvstyle.style") : 0;
            lift = style ? I("mvstyle.lift") : 0;
            height = F("mvstyle.height");
            bob = F("mvstyle.bob");
            swoop = B("mvstyle.swoop");
            autoJump = style && B("mvstyle.autoJump");
            jumpForce = F("mvstyle.jumpForce");
            jumpCooldown = Mathf.Max(0.2f, F("mvstyle.jumpCooldown"));
            burrow = style && B("mvstyle.burrow");
            burrowRange = F("mvstyle.burrowRange");
            burrowSpeed = Mathf.Max(1f, F("mvstyle.burrowSpeed"));
            burrowCooldown = Mathf.Max(1f, F("mvstyle.burrowCooldown"));
            burrowDamage = F("mvstyle.burrowDamage");
            phaseAllies = style && B("mvstyle.phaseAllies");
            climb = style ? Mathf.Max(0f, F("mvstyle.climb")) : 1f;
            waterSpeed = style ? Mathf.Max(0.05f, F("mvstyle.waterSpeed")) : 1f;
            waterWalk = style && B("mvstyle.waterWalk");
            unstuck = style && B("mvstyle.unstuck");
            unstuckAfter = Mathf.Max(0.5f, F("mvstyle.unstuckAfter"));
            blinkDistance = F("mvstyle.blinkDistance");

            // Distances of 0 turn the matching behaviour off in CrowdTick and PositionTick.
            minDist = pos ? F("mvpos.minDist") : 0f;
            maxDist = pos ? F("mvpos.maxDist") : 0f;
            strafe = pos ? I("mvpos.strafe") : 0;
            strafeSpeed = F("mvpos.strafeSpeed");
            backpedal = pos && B("mvpos.backpedal");
            attackMove = pos ? I("mvpos.attackMove") : 0;
            faceTarget = pos && B("mvpos.faceTarget");
            flank = pos && B("mvpos.flank");
            spread = pos ? F("mvpos.spread") : 0f;
            leash = pos ? F("mvpos.leash") : 0f;
            guard = pos ? F("mvpos.guard") : 0f;
            targeting = pos ? I("mvpos.targeting") : 0;

            // Read regardless of the switch; SpeedTick only uses them inside its speed check.
            sprintRange = F("mvspeed.sprintRange");
            sprintBonus = F("mvspeed.sprintBonus");
            packRadius = F("mvspeed.packRadius");
            packBonus = F("mvspeed.packBonus");
            packMax = F("mvspeed.packMax");
            loneBonus = F("mvspeed.loneBonus");
            momentum = F("mvspeed.momentum");
            momentumMax = F("mvspeed.momentumMax");
            killBonus = F("mvspeed.killBonus");
            killTime = F("mvspeed.killTime");
            wounded = F("mvspeed.wounded");
            slowImmune = speed && B("mvspeed.slowImmune");
            rootImmune = speed && B("mvspeed.rootImmune");

            // Sound and colours are read regardless of fx; LooksTick returns at once when fx is
            // off.
            stepSound = MC_UnitPowerStore.S(bp, "mvfx.stepSound");
            stepVolume = F("mvfx.stepVolume");
            stepPitch = F("mvfx.stepPitch");
            footprints = fx && B("mvfx.footprints");
            printColour = MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "mvfx.printColour"), 0.8f);
            printLife = Mathf.Max(0.5f, F("mvfx.printLife"));
            shake = fx ? F("mvfx.shake") : 0f;
            afterimages = fx && B("mvfx.afterimages");
            afterSpeed = F("mvfx.afterSpeed");
            afterColour = MC_PFx.ToColor(MC_UnitPowerStore.V(bp, "mvfx.afterColour"), 0.4f);
            dust = fx && B("mvfx.dust");
            dustSpeed = F("mvfx.dustSpeed");

            // Runs after every refresh; because each value is rebuilt from a captured base,
            // repeating it does not compound.
            ApplyStatic();
        }

        /// Everything that is safe to press into the unit once and leave:
        /// controllers that recompute from their own base fields, and values
        /// this class owns outright.
        private void ApplyStatic()
        {
            if (move != null)
            {
                // Example: a base lerp of 4 and accel 1.5 give 6 on every refresh, not 6 then 9.
                move.lerpSpeed = baseLerp * accel;
            }
            if (step != null)
            {
                // Example: base 1, stride 1.5 and step speed 2 give 0.75, and march lowers that to
                // 0.6.
                float m = baseStep * stride / stepSpeed;
                if (styleKind == 1) { m *= 0.8f; } // march steadies the feet
                step.multiplier = m;
            }
            if (balance != null)
            {
                // Example: a base leg angle of 140 with knockdown resist 1.5 would be 210, so it
                // is capped at 179.
                balance.allowedLegAngle = Mathf.Min(179f, baseLeg * knockdownResist);
                balance.allowedTorsoAngle = Mathf.Min(179f, baseTorso * knockdownResist);
            }
            // At knockdown resist 3 or more the unit cannot fall at all; it can also never fall if
            // the stock unit could not.
            data.canFall = knockdownResist < 3f && baseCanFall;

            // Only restored when nothing holds the unit up, because LiftTick overwrites these
            // values every physics step while it is active.
            if (lift == 0 && !waterWalk)
            {
                data.extraGroundedTime = baseExtraGrounded;
                data.takeFallDamage = baseFallDamage;
            }

            // Grip is applied as physics materials on the unit's own colliders.
            if (!Mathf.Approximately(appliedGrip, grip))
            {
                appliedGrip = grip;
                foreach (Collider c in ownColliders)
                {
                    if (c == null || c.isTrigger) { continue; }
                    PhysicMaterial pm = new PhysicMaterial("MC_Grip")
                    {
                        dynamicFriction = 0.6f * grip,
                        staticFriction = 0.6f * grip,
                        frictionCombine = grip < 1f ? PhysicMaterialCombine.Multiply : PhysicMaterialCombine.Maximum
                    };
                    c.material = pm;
                }
            }

            // Immunity stops slows and roots from taking hold on this unit.
            MC_TimedBuff mine = MC_TimedBuff.For(data);
            if (mine != null)
            {
                mine.ignoreSlow = slowImmune;
                mine.ignoreRoot = rootImmune;
            }
        }

        // --- Runtime ---------------------------------------------------------

        private bool IsPreview()
        {
            // True only for objects the model viewer itself spawned.
            MCModelViewer v = MCModelViewer._instance;
            return v != null && v.DisplayModel_SpawnedList != null
                && v.DisplayModel_SpawnedList.Contains(gameObject);
        }

        /// Update drives the decisions that do not need physics timing.
        /// Movement forces live in FixedUpdate.
        private void Update()
        {
            // Nothing runs until Cache succeeds and the unit is alive with a main rig.
            if (!Cache() || !Alive) { return; }

            // Values follow the creator within a second.
            if (Time.unscaledTime >= nextRefresh)
            {
                // The next time is set before Refresh, so a throwing refresh is logged and retried
                // a second later while the old values stay in use.
                nextRefresh = Time.unscaledTime + 1f;
                try { Refresh(); }
                catch (Exception e) { Debug.LogWarning("UC++ : movement settings: " + e.Message); }
            }

            bool inBattle = MC_Battle.InBattleNow();

            if (!inBattle)
            {
                // Standing height is measured while the unit is not in a
                // battle yet.
                if (standHeight < 0f || !battleStarted)
                {
                    float h = data.mainRig.position.y - MC_PFx.Ground(data.mainRig.position).y;
                    if (h > 0.2f && h < 6f) { standHeight = h; }
                }

                // Model preview: every rig is released so its limbs move,
                // and it walks forward in place.
                if (PreviewWalk && IsPreview())
                {
                    // Constraints are stored only on the first preview frame, so the originals are
                    // not overwritten by the released state.
                    if (pinned.Count == 0)
                    {
                        foreach (Rigidbody r in unit.GetComponentsInChildren<Rigidbody>())
                        {
                            pinned[r] = r.constraints;
                            r.constraints = RigidbodyConstraints.None;
                        }
                    }
                    if (DontMoveFor != null) { DontMoveFor.SetValue(data, 0f); }
                    data.input.inputDirection = Vector3.forward;
                    LooksTick();
                    return;
                }

                // Preview walking has stopped: restore the rigs.
                if (walkAnchored || pinned.Count > 0)
                {
                    walkAnchored = false;
                    data.input.inputDirection = Vector3.zero;
                    foreach (KeyValuePair<Rigidbody, RigidbodyConstraints> kv in pinned)
                    {
                        if (kv.Key != null)
                        {
                            kv.Key.constraints = kv.Value;
                            kv.Key.velocity = Vector3.zero;
                        }
                    }
                    pinned.Clear();
                }
                return;
            }

            // The guard spot, the stuck reference and a 2 s delay before the first burrow are all
            // set on the first battle frame.
            if (!battleStarted)
            {
                battleStarted = true;
                guardSpot = data.mainRig.position;
                stuckCheckPos = data.mainRig.position;
                nextBurrow = Time.time + 2f;
            }

            // Any exception here disables the component, which stops both Update and FixedUpdate
            // for this unit.
            try
            {
                GetUpTick();

                if (Time.time >= nextSlow)
                {
                    // StuckTick and the momentum counter add 0.2 per call, so they rely on this
                    // interval.
                    nextSlow = Time.time + 0.2f;
                    SpeedTick();
                    CrowdTick();
                    TargetTick();
                    StuckTick();
                    WaterTick();
                    PhaseTick();
                    BurrowTick();
                }

                // Runs every frame because footstep detection needs each foot contact as it
                // happens.
                LooksTick();
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : movement: " + e.Message);
                enabled = false;
            }
        }

        /// Everything that pushes rigidbodies, in physics time so the forces
        /// are actually applied.
        private void FixedUpdate()
        {
            if (!Cache() || !Alive) { return; }

            bool inBattle = MC_Battle.InBattleNow();
            // Preview walking is only possible outside a battle, so the battle-only ticks below
            // never run on a preview model.
            bool preview = !inBattle && PreviewWalk && IsPreview();

            if (!inBattle && !preview) { return; }

            try
            {
                // Walking in place for the preview goes first.
                if (preview)
                {
                    // The anchor pull goes first so the forces after it act from the corrected
                    // position.
                    WalkInPlace();
                }

                // Must run before lastVel is overwritten at the end of this method.
                KnockbackTick();
                // Example: gravity 1.5 adds half of normal gravity again and 0 cancels it; lifted
                // units skip this because LiftTick handles their weight.
                if (gravity != 1f && lift == 0)
                {
                    Vector3 extra = Physics.gravity * (gravity - 1f);
                    foreach (Rigidbody r in rigs)
                    {
                        if (r != null) { r.AddForce(extra, ForceMode.Acceleration); }
                    }
                }

                BrakeAndCap();
                StyleTick();
                LiftTick();
                ClimbTick();
                // While burrowing the unit is moved by the coroutine, so positioning and jumping
                // are suspended.
                if (inBattle && !burrowing)
                {
                    // Positioning and the automatic jump belong to the fight.
                    PositionTick();
                    JumpTick();
                }

                // Recorded after this step's direct velocity writes; AddForce only changes
                // velocity during the physics step, so the next comparison sees the whole change
                // across that step.
                for (int i = 0; i < rigs.Length; i++)
                {
                    if (rigs[i] != null) { lastVel[i] = rigs[i].velocity; }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("UC++ : movement physics: " + e.Message);
                enabled = false;
            }
        }

        private Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            return v;
        }

        private float FlatSpeed
        {
            get
            {
                // Horizontal speed of the main rig only.
                return Flat(data.mainRig.velocity).magnitude;
            }
        }

        private bool Moving
        {
            get
            {
                // Input counts as moving above a length of about 0.32, so a small leftover input
                // is ignored.
                return data.input != null && data.input.inputDirection.sqrMagnitude > 0.1f;
            }
        }

        /// One flat force push for the whole unit body, applied to every rig.
        private void Push(Vector3 dir, float strength)
        {
            // Skipped for a near-zero direction, no strength, or a body with muscle control under
            // 0.3, such as a ragdolled unit.
            if (dir.sqrMagnitude < 0.0001f || strength <= 0f || data.muscleControl < 0.3f) { return; }

            // The same acceleration goes to every rig so the body moves as one; strength 0.8 with
            // baseAccel 20 gives 16.
            Vector3 v = Flat(dir).normalized * strength * baseAccel;
            foreach (Rigidbody r in rigs)
            {
                if (r != null) { r.AddForce(v, ForceMode.Acceleration); }
            }
            data.lastPos = data.mainRig.position;
        }

        /// Holds the unit in place for a short moment.
        private void Hold(float seconds = 0.15f)
        {
            MC_TimedBuff t = MC_TimedBuff.For(data);
            // Called every physics step while its condition holds, so the hold lapses about 0.15 s
            // after the condition ends.
            t?.Set("mc_mv_hold", 0.02f, 0f, 0f, seconds);
        }

        private void Jump(Vector3 dir, float up)
        {
            // KnockbackTick ignores velocity jumps for 0.2 s so the unit's own jump is not damped.
            selfImpulseUntil = Time.time + 0.2f;
            // Forward is 30 percent of the upward strength; up 3.5 gives 1.05 forward.
            MC_UnitOps.Impulse(data, Vector3.up * up + Flat(dir).normalized * up * 0.3f);
        }

        // --- Body handling ---------------------------------------------------

        private float selfImpulseUntil;

        private void KnockbackTick()
        {
            // Also skipped during the unit's own jumps and hops.
            if (knockbackResist <= 0f || Time.time < selfImpulseUntil) { return; }

            // Falls back to the first rig if the main rig is not in the list.
            int mv = Array.IndexOf(rigs, data.mainRig);
            if (mv < 0) { mv = 0; }

            // Only a horizontal change of 3 m/s or more on the main rig within one step counts as
            // a hit.
            if (Flat(rigs[mv].velocity - lastVel[mv]).magnitude < 3f) { return; }

            // Removes that share of each rig's horizontal gain and leaves vertical motion alone;
            // with 60 resist, a rig that gained 10 m/s keeps 4.
            float back = knockbackResist / 100f;
            for (int i = 0; i < rigs.Length; i++)
            {
                if (rigs[i] == null) { continue; }
                Vector3 v = rigs[i].velocity;
                Vector3 gained = Flat(v - lastVel[i]) * back;
                rigs[i].velocity = v - gained;
            }
        }

        private void GetUpTick()
        {
            // A getUp of exactly 1 leaves the game's own recovery unchanged.
            if (Mathf.Approximately(getUp, 1f)) { return; }

            float dt = Time.deltaTime;
            if (data.fallTime > 0f && data.isGrounded)
            {
                // Runs on frame time on top of the game's own handling: getUp 3 removes an extra 2
                // s of fall time per second, while getUp 0.5 adds half a second per second and
                // slows recovery.
                data.fallTime -= dt * (getUp - 1f);
                return;
            }
            // Only speeds up regaining ragdoll control, and never above 1.
            if (data.fallTime <= 0f && getUp > 1f && data.ragdollControl < 1f)
            {
                data.ragdollControl = Mathf.Min(1f, data.ragdollControl + dt * (getUp - 1f));
            }
        }

        private void BrakeAndCap()
        {
            float dt = Time.fixedDeltaTime;

            // Only when the unit has no input and is on the ground. Braking 2 at a 0.02 s step
            // scales horizontal velocity by 0.92 each step; braking of 1 or less does nothing.
            if (braking > 1f && !Moving && data.isGrounded)
            {
                float f = 1f - Mathf.Min(1f, (braking - 1f) * dt * 4f);
                foreach (Rigidbody r in rigs)
                {
                    if (r == null) { continue; }
                    Vector3 v = r.velocity;
                    r.velocity = new Vector3(v.x * f, v.y, v.z * f);
                }
            }

            // The cap is measured on the main rig but scales every rig by the same factor; a cap
            // of 6 at speed 8 multiplies all by 0.75.
            if (maxSpeed > 0f)
            {
                float s = FlatSpeed;
                if (s > maxSpeed)
                {
                    float f = maxSpeed / s;
                    foreach (Rigidbody r in rigs)
                    {
                        if (r == null) { continue; }
                        Vector3 v = r.velocity;
                        r.velocity = new Vector3(v.x * f, v.y, v.z * f);
                    }
                }
            }

            // Pushes the head along the direction of travel and the hip half as hard the other
            // way; lean 0.5 at 4 m/s gives 4 on the head and 2 on the hip, speeds above 8 count as
            // 8, and a negative lean tips backward.
            if (lean != 0f && headRig != null)
            {
                Vector3 vel = Flat(data.mainRig.velocity);
                if (vel.magnitude > 1f)
                {
                    Vector3 l = vel.normalized * lean * Mathf.Min(vel.magnitude, 8f) * 2f;
                    headRig.AddForce(l, ForceMode.Acceleration);
                    if (data.hip != null) { data.hip.AddForce(-l * 0.5f, ForceMode.Acceleration); }
                }
            }
        }

        // --- Styles ----------------------------------------------------------

        private void StyleTick()
        {
            // Styles only act on a grounded unit with muscle control of at least 0.3.
            if (styleKind == 0 || !data.isGrounded || data.muscleControl < 0.3f) { return; }

            Vector3 fwd = Flat(data.mainRig.transform.forward).normalized;

            switch (styleKind)
            {
                case 1: // march: head high
                    if (headRig != null) { headRig.AddForce(Vector3.up * 6f, ForceMode.Acceleration); }
                    break;

                case 2: // sneak: low and steady
                    if (headRig != null) { headRig.AddForce(Vector3.down * 14f, ForceMode.Acceleration); }
                    if (torsoRig != null) { torsoRig.AddForce(Vector3.down * 10f, ForceMode.Acceleration); }
                    break;

                case 3: // hop
                    // A hop every 0.5 s while there is input, through Jump so knockback resistance
                    // ignores it.
                    if (Moving && Time.time >= nextHop)
                    {
                        nextHop = Time.time + 0.5f;
                        Jump(fwd, 3.5f);
                    }
                    break;

                case 4: // crawl: low and hurried
                    if (headRig != null) { headRig.AddForce(Vector3.down * 35f + fwd * 8f, ForceMode.Acceleration); }
                    if (torsoRig != null) { torsoRig.AddForce(Vector3.down * 20f, ForceMode.Acceleration); }
                    break;

                case 5: // waddle: side to side
                    // A sideways push of amplitude 12 that swings at 8 radians per second, offset
                    // by seed so neighbours do not sway in step.
                    Vector3 side = Vector3.Cross(Vector3.up, fwd) * Mathf.Sin(Time.time * 8f + seed) * 12f;
                    if (torsoRig != null) { torsoRig.AddForce(side, ForceMode.Acceleration); }
                    if (headRig != null) { headRig.AddForce(side, ForceMode.Acceleration); }
                    break;
            }
        }

        /// Height is held by a spring on top of the terrain. Flyers bob around
        /// the chosen height on their own sine. Fall damage is turned off for
        /// any unit that is held off the ground.
        private void LiftTick()
        {
            // Walking on water uses the same spring with the water surface as the floor.
            bool waterRide = waterWalk && inWater;
            if (lift == 0 && !waterRide) { return; }

            Vector3 mRig = data.mainRig.position;
            float groundY = MC_PFx.Ground(mRig).y;
            if (waterRide) { groundY = Mathf.Max(groundY, waterSurface); }
            float want = 0f;

            if (lift == 1)
            {
                want = height;
            }
            else if (lift == 2)
            {
                // Mode 2 never holds lower than 2.
                want = Mathf.Max(height, 2f);

                // The swoop: far from the prey the unit holds height, close in
                // it drops low. Driven by distance instead of timers.
                if (swoop && data.targetData != null && !data.targetData.Dead
                    && data.distanceToTarget < 5f + want)
                {
                    want = 0.2f;
                }
            }

            // The spring keeps the wanted height above the unit's normal standing height, not
            // above its feet.
            float ride = standHeight > 0f ? standHeight : 1f;
            // Error is the target height, with a bob sine only when lifted, minus the current
            // height; being 1.5 too low gives 45 upward before damping.
            float error = groundY + ride + want
                + (lift != 0 ? Mathf.Sin(Time.time * 2.2f + seed) * bob : 0f) - mRig.y;

            foreach (Rigidbody r in rigs)
            {
                // Lifted units have 95 percent of gravity cancelled on every rig; water riding
                // alone cancels none and relies on the spring.
                if (r != null) { r.AddForce(-Physics.gravity * (lift != 0 ? 0.95f : 0f), ForceMode.Acceleration); }
            }
            // Error is clamped to plus or minus 3 and the vertical speed is damped by 7 per m/s,
            // so large gaps close without overshooting much.
            Vector3 f = Vector3.up * (Mathf.Clamp(error, -3f, 3f) * 30f - data.mainRig.velocity.y * 7f);
            data.mainRig.AddForce(f, ForceMode.Acceleration);
            if (torsoRig != null) { torsoRig.AddForce(f, ForceMode.Acceleration); }

            // The body is reported as grounded with a very long grace time and no fall damage;
            // ApplyStatic restores the stock values once lift and water walking are both off.
            data.isGrounded = true;
            data.sinceGrounded = 0f;
            data.extraGroundedTime = 999f;
            data.takeFallDamage = false;
            data.lastPos = data.mainRig.position;
        }

        /// Pushes the body up slopes it walks into. Amount is the creator's
        /// "how well it climbs" number, 1 is the stock climber.
        private void ClimbTick()
        {
            // Only while moving on the ground; climb below 1 gives a negative amount and so pushes
            // downhill.
            if (Mathf.Approximately(climb, 1f) || !data.isGrounded || !Moving) { return; }

            Vector3 n = data.groundNormal;
            float slope = Vector3.Angle(n, Vector3.up);
            // Slopes under 12 degrees are treated as flat.
            if (slope < 12f) { return; }

            // Facing is projected onto the ground plane, and nothing is pushed when the unit faces
            // flat or downhill.
            Vector3 clean = Vector3.ProjectOnPlane(Flat(data.mainRig.transform.forward).normalized, n);
            Vector3 uphill = clean.normalized;
            if (uphill.y <= 0f) { return; }

            // Example: climb 2 on a 30 degree slope gives 10; slopes of 45 degrees or more get the
            // full 15 per unit of climb above 1.
            float amt = (climb - 1f) * Mathf.Clamp01(slope / 45f) * 15f;
            Vector3 f = uphill * amt;
            foreach (Rigidbody r in rigs)
            {
                if (r != null) { r.AddForce(f, ForceMode.Acceleration); }
            }
        }

        /// Occasional hop to get over low ground.
        private void JumpTick()
        {
            // Only grounded, moving units that are not lifted, and not during the cooldown.
            if (!autoJump || !data.isGrounded || !Moving || Time.time < nextJump) { return; }

            // Flight stays at its height. Only ground units hop.
            if (lift != 0) { return; }

            Vector3 fwd = Flat(data.mainRig.transform.forward).normalized;
            float ride = standHeight > 0f ? standHeight : 1f;

            // A low bump straight ahead, or a stuck read from the stuck tick.
            bool bump = Physics.Raycast(data.mainRig.position - Vector3.up * ride * 0.6f,
                fwd, 1.2f * Mathf.Max(0.5f, transform.localScale.x), MapMask);

            // Without a bump ahead, the unit only jumps after it has made no progress for more
            // than about 0.6 s.
            if (!bump && stuckFor <= 0.6f) { return; }

            nextJump = Time.time + jumpCooldown;
            Jump(fwd, jumpForce);
            MC_Vfx.Burst(MC_PFx.Ground(data.mainRig.position), new Color(0.75f, 0.7f, 0.6f, 0.7f),
                6, 2f, 0.25f, 0.5f, -0.05f, 0.3f);
        }

        /// Times how long the unit has been trying to move without going
        /// anywhere, then blinks it forward a short distance.
        private void StuckTick()
        {
            // Compares with the position from the previous call, 0.2 s earlier; under 0.12 of
            // horizontal movement while moving with muscle control above 0.5 counts as stuck.
            Vector3 p = data.mainRig.position;
            if (Moving && data.muscleControl > 0.5f
                && Flat(p - stuckCheckPos).magnitude < 0.12f)
            {
                stuckFor += 0.2f;
            }
            else
            {
                stuckFor = 0f;
            }
            stuckCheckPos = p;

            // A blink needs the switch on, enough stuck time and a positive distance; the counter
            // resets so the next blink needs a full wait again.
            if (!unstuck || stuckFor < unstuckAfter || blinkDistance <= 0f) { return; }

            stuckFor = 0f;
            // Blinks toward a living target, otherwise straight ahead.
            Vector3 toward = data.targetData != null && !data.targetData.Dead
                ? Flat(data.targetData.mainRig.position - p).normalized
                : Flat(data.mainRig.transform.forward).normalized;

            Vector3 dest = p + toward * blinkDistance;
            float ride = standHeight > 0f ? standHeight : 1f;
            // The landing is placed at ride height above the ground found there.
            dest.y = MC_PFx.Ground(dest).y + ride;

            Color music = new Color(0.6f, 0.85f, 1f);
            MC_Vfx.Burst(p, music, 12, 4f, 0.2f, 0.4f, 0f, 0.4f);
            // Teleport takes the offset from the current position, not a destination.
            MC_UnitOps.Teleport(data, dest - p);
            MC_Vfx.Burst(dest, music, 12, 4f, 0.2f, 0.4f, 0f, 0.4f);
        }

        /// Checks for water colliders under the unit's feet.
        private void WaterTick()
        {
            // The check is skipped when water changes nothing for this unit.
            if (Mathf.Approximately(waterSpeed, 1f) && !waterWalk)
            {
                inWater = false;
                return;
            }
            // Runs at most every 0.4 s, although the slow tick calls it every 0.2 s.
            if (Time.time < nextWaterCheck) { return; }
            nextWaterCheck = Time.time + 0.4f;

            inWater = false;
            // A 0.6 radius sphere just under the left foot, or under the main rig, on every layer
            // with triggers included.
            Collider[] hits = Physics.OverlapSphere(
                (data.footLeft != null ? data.footLeft.position : data.mainRig.position) + Vector3.down * 0.3f,
                0.6f, ~0, QueryTriggerInteraction.Collide);

            foreach (Collider c in hits)
            {
                if (c == null) { continue; }
                string n = c.name.ToLowerInvariant();
                string layer = LayerMask.LayerToName(c.gameObject.layer).ToLowerInvariant();
                // The first collider whose name or layer mentions water sets the surface to the
                // top of its bounds.
                if (n.Contains("water") || n.Contains("ocean") || n.Contains("lake") || layer.Contains("water"))
                {
                    inWater = true;
                    waterSurface = c.bounds.max.y;
                    return;
                }
            }
        }

        /// Ghost mode: bodies of allies do not block this unit. The collider
        /// pairs are turned off once per ally and left off.
        private void PhaseTick()
        {
            // Each pass runs at most every 2 s, so allies that join later are still picked up.
            if (!phaseAllies || Time.time < nextPhase || ownColliders == null) { return; }
            nextPhase = Time.time + 2f; // catches units that joined a battle late

            int done = 0;
            foreach (DataHandler ally in MC_PFx.Units())
            {
                // At most 21 new allies are handled per pass; the rest are done in later passes.
                if (done > 20) { return; } // cap per pass on a big battle
                if (ally == null || ally == data || ally.team != data.team || ally.unit == null || phased.Contains(ally))
                {
                    continue;
                }

                phased.Add(ally);
                done++;
                // Only the ally's colliders present now are paired, and the pairing is never
                // undone.
                foreach (Collider ac in ally.unit.GetComponentsInChildren<Collider>())
                {
                    if (ac == null || ac.isTrigger) { continue; }
                    foreach (Collider mineCol in ownColliders)
                    {
                        if (mineCol != null && !mineCol.isTrigger)
                        {
                            Physics.IgnoreCollision(mineCol, ac, true);
                        }
                    }
                }
            }
        }

        /// Burrow: a telegraphed dash under the ground toward the prey.
        private void BurrowTick()
        {
            // Only one burrow at a time, with a living target.
            if (!burrow || burrowing || Time.time < nextBurrow) { return; }
            if (data.targetData == null || data.targetData.Dead || data.targetData.mainRig == null) { return; }

            Vector3 tg = data.targetData.mainRig.position;
            float dist = Flat(tg - data.mainRig.position).magnitude;
            // Only burrows toward a target at least burrowRange away and when the unit stands on
            // the ground.
            if (dist < burrowRange || !data.isGrounded) { return; }

            // The cooldown counts from the start of the dash, not from when it ends.
            nextBurrow = Time.time + burrowCooldown;
            StartCoroutine(BurrowRun(dist));
        }

        private IEnumerator BurrowRun(float dist)
        {
            // While set, BurrowTick, PositionTick and JumpTick stand aside.
            burrowing = true;
            Vector3 start = MC_PFx.Ground(data.mainRig.position);
            Color dirt = new Color(0.45f, 0.35f, 0.25f, 0.9f);

            MC_Vfx.Burst(start, dirt, 18, 5f, 0.3f, 0.7f, 0.6f, 0.5f);
            // The unit is hidden for the dash and shown again in both exits below.
            MC_PQ2.SetVisible(unit.gameObject, false);

            // Example: 20 m at speed 8 takes 2.5 s; anything is held between 0.3 and 3 s.
            float travel = Mathf.Clamp(dist / burrowSpeed, 0.3f, 3f);
            MC_TimedBuff buff = MC_TimedBuff.For(data);
            buff?.Set("mc_burrow", 1f, 0f, 1f, travel + 0.3f);

            float t = 0f;
            float nextPuff = 0f;
            // Runs once per frame and stops early if the unit dies.
            while (t < travel && Alive)
            {
                t += Time.deltaTime;
                if (t >= nextPuff && data.targetData != null && data.targetData.mainRig != null)
                {
                    nextPuff = t + 0.12f;
                    // Dirt puffs every 0.12 s along the line from the start to where the target
                    // stands now.
                    MC_Vfx.Burst(MC_PFx.Ground(Vector3.Lerp(start, MC_PFx.Ground(data.targetData.mainRig.position), t / travel)),
                        dirt, 3, 1.5f, 0.25f, 0.5f, 0.4f, 0.3f);
                }
                yield return null;
            }

            if (Alive)
            {
                Vector3 at = data.targetData != null && data.targetData.mainRig != null
                    ? data.targetData.mainRig.position : data.mainRig.position;
                // The unit surfaces 1.6 away from the target in a random direction, so it does not
                // land on top of it.
                Vector3 hide = UnityEngine.Random.insideUnitCircle.normalized * 1.6f;
                Vector3 dest = MC_PFx.Ground(at + new Vector3(hide.x, 0f, hide.y));
                float ride = standHeight > 0f ? standHeight : 1f;
                dest.y += ride;

                MC_UnitOps.Teleport(data, dest - data.mainRig.position);
                MC_PQ2.SetVisible(unit.gameObject, true);
                MC_Vfx.Burst(MC_PFx.Ground(dest), dirt, 26, 7f, 0.35f, 0.8f, 0.8f, 0.6f);
                MC_PFx.Pulse(MC_PFx.Ground(dest), 0.3f, 2.6f, dirt, 0.12f, 0.4f);

                // Every living enemy within 2.6 horizontally of the landing spot is knocked up,
                // and takes damage when burrowDamage is positive.
                foreach (DataHandler other in MC_PFx.Units())
                {
                    if (other == null || other.Dead || other.team == data.team || other.mainRig == null)
                    {
                        continue;
                    }
                    Vector3 d = Flat(other.mainRig.position - dest);
                    if (d.magnitude < 2.6f)
                    {
                        if (burrowDamage > 0f && other.healthHandler != null)
                        {
                            other.healthHandler.TakeDamage(burrowDamage, d.normalized, unit, default(DamageType));
                        }
                        MC_UnitOps.Impulse(other, Vector3.up * 6f + d.normalized * 3f);
                    }
                }
            }
            else
            {
                MC_PQ2.SetVisible(unit.gameObject, true);
            }

            // Cleared after both the surfacing and the death paths.
            burrowing = false;
        }

        // --- Positioning -----------------------------------------------------

        /// Gathers the spread push away from nearby allies, the leash toward
        /// the nearest ally and the guard hold around the starting spot.
        private void CrowdTick()
        {
            // Cleared at every pass so a push stops as soon as its condition ends.
            spreadPush = Vector3.zero;
            leashPush = Vector3.zero;
            leashHold = false;
            guardHold = false;

            if (!pos) { return; }
            Vector3 me = data.mainRig.position;
            float nearestAlly = float.MaxValue;
            Vector3 nearestAllyAt = me;
            float guardEnemy = float.MaxValue;

            foreach (DataHandler other in MC_PFx.Units())
            {
                if (other == null || other == data || other.Dead || other.mainRig == null) { continue; }

                if (other.team == data.team)
                {
                    Vector3 off = Flat(me - other.mainRig.position);
                    float d = off.magnitude;

                    // Each ally closer than spread pushes away by 1 minus its distance over
                    // spread; with spread 4, an ally at 1 adds 0.75 and one at 3 adds 0.25. Allies
                    // closer than 0.01 are skipped to avoid dividing by zero.
                    if (spread > 0f && d < spread && d > 0.01f)
                    {
                        spreadPush += (off / d) * (1f - d / spread);
                    }
                    if (d < nearestAlly) { nearestAlly = d; nearestAllyAt = other.mainRig.position; }
                }
                else if (guard > 0f)
                {
                    // Distance to the nearest enemy is measured from the guard spot, not from the
                    // unit.
                    guardEnemy = Mathf.Min(guardEnemy, Flat(other.mainRig.position - guardSpot).magnitude);
                }
            }

            // A unit with no living allies is never leashed.
            if (leash > 0f && nearestAlly < float.MaxValue && nearestAlly > leash)
            {
                leashPush = Flat(nearestAllyAt - me).normalized;
                leashHold = true;
            }

            // While no enemy is within guard of the spot the unit holds; more than 1.5 away from
            // it, the direction home replaces any leash direction.
            if (guard > 0f && guardEnemy > guard)
            {
                guardHold = true; // stay put, do not chase
                Vector3 beck = Flat(guardSpot - me);
                if (beck.magnitude > 1.5f) { leashPush = beck.normalized; }
            }
        }

        /// Range, strafe, flank, attack movement, facing and spread, pushed
        /// on top of the game's own locomotion.
        private void PositionTick()
        {
            if (!pos) { return; }

            // The spread push is weakened to 80 percent before other pushes are added to it.
            Vector3 spreadForce = spreadPush * 0.8f;
            bool holdBody = false;

            // Leash or guard suppresses all target-based positioning below.
            if (leashHold || guardHold)
            {
                holdBody = true;
                spreadForce += leashPush; // does not need a target of its own
            }

            DataHandler prey = data.targetData;
            if (prey != null && !prey.Dead && prey.mainRig != null && !holdBody)
            {
                Vector3 to = Flat(prey.mainRig.position - data.mainRig.position);
                float dist = to.magnitude;
                Vector3 toward = dist > 0.01f ? to / dist : Vector3.forward;
                Vector3 side = Vector3.Cross(Vector3.up, toward);

                // Inside maxDist the unit stops closing in.
                if (maxDist > 0f && dist <= maxDist) { holdBody = true; }

                // Inside minDist it also pushes straight away from the prey.
                if (minDist > 0f && dist < minDist)
                {
                    holdBody = true;
                    spreadForce -= toward; // back away from the prey
                }

                // Strafes within 8 or maxDist plus 3, whichever is larger; mode 1 flips side with
                // the sign of a sine, roughly every 2.4 s, and other modes keep one side chosen by
                // seed.
                if (strafe != 0 && dist < Mathf.Max(8f, maxDist + 3f))
                {
                    float dirn = strafe == 1
                        ? Mathf.Sign(Mathf.Sin(Time.time * 1.3f + seed))
                        : (seed > 50f ? 1f : -1f);
                    spreadForce += side * dirn * strafeSpeed;
                }

                // The in range rules: backpedal drifts away at half strength, attack move 1 holds,
                // and 2 circles to the side unless strafing already does.
                if (data.inRange)
                {
                    if (backpedal) { spreadForce -= toward * 0.5f; }

                    if (attackMove == 1) { holdBody = true; }
                    else if (attackMove == 2 && strafe == 0)
                    {
                        spreadForce += side * 0.6f * (seed > 50f ? 1f : -1f);
                    }
                }

                // Between 3 and 25 away, the push adds the difference between the direction to a
                // point 2.5 behind the prey's facing and the direct direction, so the unit curves
                // around it.
                if (flank && dist > 3f && dist < 25f && prey.characterForwardObject != null)
                {
                    // Aim at the point behind the prey instead of at the
                    // prey.
                    Vector3 behind = prey.mainRig.position
                        - Flat(prey.characterForwardObject.forward).normalized * 2.5f;
                    Vector3 want = Flat(behind - data.mainRig.position).normalized;
                    spreadForce += Flat(want - toward) * 0.9f;
                }

                if (faceTarget)
                {
                    // Only the body turns, by its own torque.
                    float a = Vector3.SignedAngle(Flat(data.mainRig.transform.forward), toward, Vector3.up) * Mathf.Deg2Rad;
                    Vector3 spin = Vector3.up * (a * 25f);
                    data.mainRig.AddTorque(spin - Vector3.up * data.mainRig.angularVelocity.y * 4f, ForceMode.Acceleration);
                    if (torsoRig != null) { torsoRig.AddTorque(spin, ForceMode.Acceleration); }
                }
            }

            // Refreshed every physics step while a hold condition lasts.
            if (holdBody) { Hold(); }
            // Pushes shorter than 0.02 are ignored and strength is capped at 1.2.
            if (spreadForce.sqrMagnitude > 0.0004f)
            {
                Push(spreadForce, Mathf.Min(1.2f, spreadForce.magnitude));
            }
        }

        // --- Targeting -------------------------------------------------------

        private void TargetTick()
        {
            // Mode 0 leaves targeting to the game.
            if (targeting <= 0 || unit.api == null) { return; }

            // Repick every half second; a random pick is held.
            if (Time.time < nextTargetPick && chosenTarget != null && !chosenTarget.Dead) { return; }
            // The random mode keeps its pick for 99 s unless that target dies, since the check
            // above repicks early for a dead target.
            nextTargetPick = Time.time + (targeting == 6 ? 99f : 0.5f);

            DataHandler pick = Pick();
            if (pick == null) { return; }

            // The targeting type is switched on the first successful pick only; before any enemy
            // is found the game's own targeting stays.
            if (!targetingSwitched)
            {
                targetingSwitched = true;
                unit.api.SetTargetingType(default(MC_ManualTargeting));
            }
            chosenTarget = pick;

            // Writes the target into the ECS HasTargetTag of this unit's entity and returns
            // silently if either unit lacks a GameObjectEntity.
            GameObjectEntity ge = GetComponent<GameObjectEntity>();
            GameObjectEntity te = pick.unit != null ? pick.unit.GetComponent<GameObjectEntity>() : null;
            if (ge == null || te == null || ge.EntityManager == null) { return; }

            ge.EntityManager.SetComponentData(ge.Entity, new HasTargetTag { Target = te.Entity });
        }

        private DataHandler Pick()
        {
            Vector3 me = data.mainRig.position;
            DataHandler best = null;
            float bestScore = float.MinValue;

            // Every living enemy unit with a Unit component is a candidate.
            List<DataHandler> visible = new List<DataHandler>();
            foreach (DataHandler other in MC_PFx.Units())
            {
                if (other == null || other.Dead || other.mainRig == null) { continue; }
                if (other.team == data.team) { continue; }
                if (other.unit == null) { continue; }
                visible.Add(other);
            }
            if (visible.Count == 0) { return null; }

            if (targeting == 6) // random
            {
                return visible[UnityEngine.Random.Range(0, visible.Count)];
            }

            // When the last attacker is unknown, dead or an ally, mode 7 falls through to nearest
            // scoring.
            if (targeting == 7 && lastHitBy.TryGetValue(data, out Unit attacker) && attacker != null && attacker.data != null && attacker.data.team != data.team && !attacker.data.Dead)
            {
                return attacker.data;
            }

            // Each score is an attribute scaled up minus the distance, so distance mostly settles
            // near ties. For weakest, 100 health at 5 m scores -1005 and beats 120 health at 1 m
            // at -1201.
            foreach (DataHandler other in visible)
            {
                float d = Vector3.Distance(me, other.mainRig.position);
                float score;
                switch (targeting)
                {
                    case 2: score = -other.health * 10f - d; break; // weakest
                    case 3: score = other.maxHealth * 10f - d; break; // strongest
                    case 4: score = other.unit.transform.localScale.y * 1000f - d; break; // biggest
                    case 5: // ranged first: any ranged weapon wins, then nearest
                        WeaponHandler wh = other.unit.GetComponentInChildren<WeaponHandler>();
                        score = (wh != null && (wh.rightWeapon is RangeWeapon || wh.leftWeapon is RangeWeapon)) ? 10000f : 0f;
                        score -= d;
                        break;
                    case 8: // most expensive
                        score = (other.unit.unitBlueprint != null ? other.unit.unitBlueprint.GetUnitCost(true) : 0) * 10f - d;
                        break;
                    default: score = -d; break; // nearest
                }

                // A strict comparison keeps the first candidate on a tie.
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }

            return best;
        }

        // --- Speed -----------------------------------------------------------

        /// The speed settings stack into one timed buff. Sprint reads the
        /// distance to the prey, pack counts nearby allies, momentum builds
        /// the longer the unit has been running, kill speed follows a kill,
        /// wounded slows it down.
        private void SpeedTick()
        {
            // All factors multiply into one value sent as a single buff.
            float mult = 1f;

            // Stride only counts 60 percent toward speed: stride 2 gives 1.6.
            if (body && !Mathf.Approximately(stride, 1f)) { mult *= Mathf.Lerp(1f, stride, 0.6f); }
            // Sneak and crawl slow the unit even with the speed section off.
            if (styleKind == 2) { mult *= 0.6f; }
            else if (styleKind == 4) { mult *= 0.45f; }
            if (inWater) { mult *= waterSpeed; }

            if (speed)
            {
                DataHandler prey = data.targetData;
                // The bonus applies while the prey is farther than sprintRange; sprintBonus is a
                // percentage.
                if (sprintRange > 0f && prey != null && !prey.Dead && prey.mainRig != null
                    && Vector3.Distance(prey.mainRig.position, data.mainRig.position) > sprintRange)
                {
                    mult *= 1f + sprintBonus / 100f;
                }

                // Example: packBonus 5 with three allies within packRadius and packMax 10 gives
                // min(10, 15), so a 10 percent boost; with no allies nearby, loneBonus applies
                // instead.
                if (packBonus != 0f || loneBonus != 0f)
                {
                    int friends = 0;
                    foreach (DataHandler other in MC_PFx.Units())
                    {
                        if (other != null && other != data && !other.Dead && other.team == data.team
                            && other.mainRig != null
                            && Vector3.Distance(other.mainRig.position, data.mainRig.position) <= packRadius)
                        {
                            friends++;
                        }
                    }
                    if (friends > 0) { mult *= 1f + Mathf.Min(packMax, friends * packBonus) / 100f; }
                    else { mult *= 1f + loneBonus / 100f; }
                }

                if (momentum != 0f)
                {
                    // Run time grows 0.2 per tick while moving faster than 1 and resets on
                    // slowing; momentum 10 after 2 s gives 20 percent, capped at momentumMax.
                    runTime = FlatSpeed > 1f ? runTime + 0.2f : 0f;
                    mult *= 1f + Mathf.Min(momentumMax, runTime * momentum) / 100f;
                }

                // killUntil is set by NoteHurt when this unit lands a killing blow.
                if (Time.time < killUntil) { mult *= 1f + killBonus / 100f; }

                if (wounded != 0f)
                {
                    // Example: wounded 50 at half health gives 0.75; max health is floored at 1 to
                    // avoid dividing by zero, and the factor never goes below 0.05.
                    float lost = 1f - Mathf.Clamp01(data.health / Mathf.Max(1f, data.maxHealth));
                    mult *= Mathf.Max(0.05f, 1f - wounded / 100f * lost);
                }
            }

            // Nothing is sent at exactly 1; the 0.5 s buff is renewed every 0.2 s, so it lapses
            // soon after the factors return to neutral.
            if (!Mathf.Approximately(mult, 1f))
            {
                MC_TimedBuff t = MC_TimedBuff.For(data);
                t?.Set("mc_mv_speed", mult, 0f, 0f, 0.5f);
            }
        }

        // --- Looks -----------------------------------------------------------

        private void LooksTick()
        {
            // Runs both in battle and in the model preview.
            if (!fx) { return; }

            float s = FlatSpeed;

            // Footsteps and footprints are tied to each foot touching the
            // ground. The creator's step sound rides the same signal.
            if (!string.IsNullOrEmpty(stepSound) || footprints || shake > 0f)
            {
                Transform[] feet = { data.footLeft, data.footRight };
                // Steps count when the body moves or there is input.
                bool moving = s > 1f || Moving;
                float scale = Mathf.Max(0.5f, transform.localScale.y);

                for (int i = 0; i < 2; i++)
                {
                    Transform foot = feet[i];
                    if (foot == null) { continue; }

                    RaycastHit hit;
                    // A foot is down when a ray from just above it reaches Map ground within 0.35
                    // of the unit's height scale.
                    bool down = Physics.Raycast(foot.position + Vector3.up * 0.1f, Vector3.down,
                        out hit, 0.35f * scale, MapMask);

                    // A step fires on the change from up to down, at most once per 0.15 s per
                    // foot.
                    if (down && !footDown[i] && moving && Time.time - footLast[i] > 0.15f)
                    {
                        footLast[i] = Time.time;
                        Stepped(hit.point, hit.normal, foot.transform.forward, scale);
                    }
                    footDown[i] = down;
                }
            }

            // A set of afterimages every 0.08 s while moving faster than afterSpeed.
            if (afterimages && s > afterSpeed && Time.time >= nextGhost)
            {
                nextGhost = Time.time + 0.08f;
                Ghost();
            }

            // A dust puff at the main rig's ground point every 0.12 s above dustSpeed.
            if (dust && s > dustSpeed && Time.time >= nextDust)
            {
                nextDust = Time.time + 0.12f;
                MC_Vfx.Burst(MC_PFx.Ground(data.mainRig.position),
                    new Color(0.7f, 0.65f, 0.55f, 0.6f), 4, 1.5f, 0.35f, 0.6f, -0.05f, 0.4f);
            }
        }

        private void Stepped(Vector3 at, Vector3 normal, Vector3 forward, float scale)
        {
            if (!string.IsNullOrEmpty(stepSound))
            {
                // Pitch varies by up to 8 percent either way so repeated steps do not sound the
                // same.
                MC_Sound.Play(stepSound, at, stepVolume, stepPitch * UnityEngine.Random.Range(0.92f, 1.08f));
            }
            if (footprints)
            {
                MC_Footprint.Make(at, normal, forward, 0.25f * scale, printColour, printLife);
            }
            if (shake > 0f)
            {
                // Shake fades linearly with camera distance, half at 30 m and none beyond 60 m;
                // with no camera it is full strength.
                Camera cam = MC_CombatHud.Cam();
                float falloff = cam != null
                    ? Mathf.Clamp01(1f - Vector3.Distance(cam.transform.position, at) / 60f) : 1f;
                if (falloff > 0f) { MC_CamShake.Shake(shake * falloff, 0.15f); }
            }
        }

        /// Fading silhouettes of the unit's own meshes, left behind while it
        /// moves. Capped per pass so a big unit cannot flood.
        private void Ghost()
        {
            // At most 40 renderers are copied per pass.
            int made = 0;
            foreach (Renderer r in unit.GetComponentsInChildren<Renderer>())
            {
                if (made >= 40) { break; }
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) { continue; }

                Mesh shot = null;
                bool owned = false;

                // A skinned mesh is baked into a new mesh that this afterimage owns and hands to
                // MC_FadeAway; plain meshes share the renderer's mesh, which the fade does not
                // own.
                if (r is SkinnedMeshRenderer sk)
                {
                    shot = new Mesh();
                    sk.BakeMesh(shot);
                    owned = true;
                }
                else if (r is MeshRenderer)
                {
                    MeshFilter f = r.GetComponent<MeshFilter>();
                    shot = f != null ? f.sharedMesh : null;
                }

                if (shot == null) { continue; }
                made++;

                GameObject ghost = new GameObject("MC_Afterimage");
                ghost.transform.SetPositionAndRotation(r.transform.position, r.transform.rotation);
                // Baked meshes get unit scale and shared meshes copy the renderer's world scale.
                ghost.transform.localScale = owned ? Vector3.one : r.transform.lossyScale;

                MeshFilter mf = ghost.AddComponent<MeshFilter>();
                mf.sharedMesh = shot;
                MeshRenderer mr = ghost.AddComponent<MeshRenderer>();
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.sharedMaterial = MC_Footprint.Mat(afterColour);

                MC_FadeAway fade = ghost.AddComponent<MC_FadeAway>();
                // Each afterimage fades over 0.35 s in the afterimage colour.
                fade.life = 0.35f;
                fade.colour = afterColour;
                fade.ownedMesh = owned ? shot : null;
            }
        }

        // --- Model preview walking in place -----------------------------------

        private void WalkInPlace()
        {
            // The first preview step fixes the anchor at the current spot.
            Vector3 p = data.mainRig.position;
            if (!walkAnchored)
            {
                walkAnchored = true;
                walkAnchor = p;
            }

            // Pull the body straight back to the spot it spawned on, leaving
            // the physics' own up-and-down bob alone.
            Vector3 drift = Flat(p - walkAnchor);
            // Horizontal drift over 0.05 is taken off every rig's position so the limbs keep their
            // pose and height.
            if (drift.magnitude > 0.05f)
            {
                foreach (Rigidbody r in rigs)
                {
                    if (r != null) { r.position -= drift; }
                }
            }

            // Set every physics step so the walk input keeps going.
            data.input.inputDirection = Vector3.forward;
        }
    }
}
