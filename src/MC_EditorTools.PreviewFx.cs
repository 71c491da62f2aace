/*
 * Replays effects on the editor's preview model. UpdatePreviewFx runs every 2.5 unscaled seconds
 * for projectiles and weapons. It fires a real copy of a moving projectile, or replays a
 * projectile's hit spawns, or plays a weapon's spawn object, melee hit and ranged projectile hit
 * around the model's bounds centre. For the swing preview, BuildSwingPlan turns the weapon's
 * cooldown and melee components into a list of SwingSeg: kind 0 eases the angle, kind 1 is a
 * strike, kind 2 holds. UpdateSwingPreview loops that plan, rotating the model about a grip point
 * and firing each strike's hit once. EndSwingPreview puts the model back in its recorded pose.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo {
public partial class MC_EditorTools : MonoBehaviour
{
    // Every 2.5 seconds, replay the selected projectile's or weapon's effects at the
    // preview model.
    internal float nextFx;
    internal void UpdatePreviewFx() {
        var at = CurrentAssetType;
        if ((at != AssetType.PROJECTILE && at != AssetType.WEAPON) || Time.unscaledTime < nextFx) return;
        nextFx = Time.unscaledTime + 2.5f;  // every 2.5 seconds
        var spawned = MCModelViewer._instance.DisplayModel_SpawnedList;
        var asset = MCCreatorController._instance.ActiveAsset as GameObject;
        // Needs a displayed model and an active asset that is a GameObject; otherwise it waits for
        // the next 2.5 s tick.
        if (spawned == null || spawned.Count == 0 || spawned[0] == null || asset == null) return;
        var centre = BoundsCenter(spawned[0]);
        if (at == AssetType.PROJECTILE) EnsurePreviewDummy(centre);
        // A projectile that moves is fired as a real copy, and a successful shot skips the static
        // replay. A failed shot returns false and falls through to it.
        if (at == AssetType.PROJECTILE && asset.GetComponent<MoveTransform>() != null && FirePreviewShot(asset, centre)) return;

        if (at == AssetType.PROJECTILE) {
            PlayProjectileHit(asset, centre);
            var spawn = asset.GetComponentInChildren<SpawnObject>(true);
            // The projectile's own SpawnObject child plays at the centre with no delay.
            if (spawn != null) SpawnFx(spawn.objectToSpawn, centre, Quaternion.identity, 0);
        } else {
            // Weapon: its own spawn object at the tip or the centre, styled by the
            // weapon's hit settings, with a flash.
            var melee = asset.GetComponentInChildren<MeleeWeaponSpawn>(true);
            if (melee != null && melee.objectToSpawn != null) {
                var hit = WeaponTip(spawned[0], centre);
                // Aims from the centre to the tip, falling back to forward when the two are within
                // 0.01 of each other.
                var rot = Quaternion.LookRotation((hit - centre).sqrMagnitude > 0.0001f ? hit - centre : Vector3.forward);
                if (melee.rot == MeleeWeaponSpawn.Rot.HITNORMAL_UP) rot = Quaternion.LookRotation(Vector3.up);
                if (melee.rot == MeleeWeaponSpawn.Rot.HITNORMAL_DOWN) rot = Quaternion.LookRotation(Vector3.down);
                var style0 = MC_HitFxStyle.ForPreview(asset);
                // Placed at the tip or the centre, as the spawn's pos setting chooses, shifted by
                // the style's offset when there is a style.
                SpawnFx(melee.objectToSpawn, (melee.pos == MeleeWeaponSpawn.Pos.HIT ? hit : centre) + (style0 != null ? style0.look.offset : Vector3.zero), rot, 0, style0);
                MC_Vfx.Flash(melee.pos == MeleeWeaponSpawn.Pos.HIT ? hit : centre, new Color(1f, 0.85f, 0.5f), 4f, 4f, 0.15f);
            }
            // While the swing preview runs, its own strikes play the hit.
            if (!swingPreview) MC_MeleeKit.PreviewHit(asset, WeaponTip(spawned[0], centre), WeaponTip(spawned[0], centre) - centre, 1f);
            var ranged = asset.GetComponentInChildren<RangeWeapon>(true);
            if (ranged != null && ranged.ObjectToSpawn != null)
                PlayProjectileHit(ranged.ObjectToSpawn, centre + Vector3.forward * 1.5f);
        }
    }

    internal void BuildSwingPlan(GameObject asset) {
        swingPlan.Clear();
        var host = MC_MeleeKit.Host(asset);
        var weapon = asset.GetComponentInChildren<Weapon>(true);
        // With no Weapon component the cooldown is taken as 1 second.
        float cooldown = weapon != null ? weapon.internalCooldown : 1.0f;
        // Timing: wind-up 0.34s and strike 0.11s, sped up or slowed by the cooldown
        // and the attack rate, then the recovery.
        float speed = Mathf.Clamp(1.3f / Mathf.Max(0.3f, cooldown), 0.7f, 1.8f);
        var timing = host.GetComponent<MC_MeleeTiming>();
        if (timing != null) speed *= Mathf.Clamp(timing.attackRate, 0.5f, 2.5f);
        var combo = host.GetComponent<MC_MeleeCombo>();
        var heavy = host.GetComponent<MC_MeleeHeavy>();
        var lunge = host.GetComponent<MC_MeleeLunge>();
        bool dub = host.GetComponent<MC_MeleeDoubleStrike>() != null;
        bool spin = host.GetComponent<MC_MeleeSpin>() != null;
        // Lunge distance is 0.6 with a lunge component, otherwise 0.2.
        float step = lunge != null ? 0.6f : 0.2f;
        int steps = combo != null ? Mathf.Clamp(combo.steps, 1, 4) : 1;
        float angle = 0f;
        for (int s = 0; s < steps; s++) {
            // Even steps wind up to -110 and strike to +125; odd steps mirror this, so combos
            // alternate sides.
            float side = (s % 2 == 0) ? 1f : -1f;
            AddSwing(ref angle, -side * 110f, side * 125f, (s == 0 ? 0.34f : 0.16f) / speed, 0.11f / speed, step, false);
            // A double strike adds one quick reverse swing with half the lunge, after the first
            // step only.
            if (dub && s == 0) AddSwing(ref angle, side * 60f, -side * 115f, 0.09f / speed, 0.10f / speed, step * 0.5f, false);
        }
        Recover(ref angle, 0.35f / speed);
        if (heavy != null) {
            Pause(0.25f);
            AddSwing(ref angle, -160f, 150f, 0.70f / speed, 0.16f / speed, step + 0.3f, true);
            // A heavy strike holds 0.12 s longer at its end before recovering.
            swingPlan.Add(new SwingSeg { dur = 0.12f, a0 = angle, a1 = angle, kind = 2 });
            Recover(ref angle, 0.50f / speed);
        }
        if (spin) {
            Pause(0.25f);
            swingPlan.Add(new SwingSeg { dur = 0.25f / speed, a0 = angle, a1 = -40f, kind = 0 });
            // The spin strike sweeps 360 degrees, from -40 to 320, and is flagged so its hit lands
            // at the halfway point.
            swingPlan.Add(new SwingSeg { dur = 0.45f / speed, a0 = -40f, a1 = 320f, kind = 1, spin = true });
            angle = 320f; Recover(ref angle, 0.35f / speed); angle = 0f;
        }
        // Pauses are fixed seconds and do not scale with speed. For example, one plain step at
        // speed 1.3 totals about 0.26 + 0.08 + 0.05 + 0.27 + 0.55 = 1.22 s.
        Pause(0.55f);
        swingPlanLength = 0;
        // The summed length is the loop period in UpdateSwingPreview.
        foreach (var seg in swingPlan) swingPlanLength += seg.dur;
    }

    /// <summary>
    /// Adds three segments: ease from the current angle to the wind-up angle, strike to the end
    /// angle, then a 0.05 s hold. The angle is updated so the next segment starts where this one
    /// ends.
    /// </summary>
    internal void AddSwing(ref float angle, float from, float to, float windup, float strike, float lunge, bool heavy) {
        swingPlan.Add(new SwingSeg { dur = windup, a0 = angle, a1 = from, kind = 0 });
        swingPlan.Add(new SwingSeg { dur = strike, a0 = from, a1 = to, kind = 1, lunge = lunge, heavy = heavy });
        swingPlan.Add(new SwingSeg { dur = 0.05f, a0 = to, a1 = to, kind = 2 });
        angle = to;
    }
    internal void Recover(ref float angle, float seconds) {
        swingPlan.Add(new SwingSeg { dur = seconds, a0 = angle, a1 = 0f, kind = 0 });
        angle = 0f;
    }
    /// <summary>
    /// The hold is at angle 0, which matches because every call comes after a Recover.
    /// </summary>
    internal void Pause(float seconds) { swingPlan.Add(new SwingSeg { dur = seconds, a0 = 0f, a1 = 0f, kind = 2 }); }

    // Swing the preview model about its grip, looping the swing plan, and play each
    // strike's hit at the tip.
    internal void UpdateSwingPreview() {
        var spawned = MCModelViewer._instance.DisplayModel_SpawnedList;
        var model = spawned != null && spawned.Count > 0 ? spawned[0] : null;
        var asset = MCCreatorController._instance.ActiveAsset as GameObject;
        if (model == null || asset == null) return;
        if (model != swingModel) {
            // Restores the previous model's pose before recording the new one's base pose.
            EndSwingPreview();
            swingModel = model;
            swingBaseRot = model.transform.rotation;
            swingBasePos = model.transform.position;
            // The grip sits opposite the tip, 0.8 of the centre-to-tip distance past
            // the centre.
            var c0 = BoundsCenter(model);
            var tip = WeaponTip(model, c0);
            swingGrip = c0 - (tip - c0) * 0.8f;
            swingClock = 0f;
            swingSeg = -1;
            // A segment of -1 makes the first segment count as new, and -99 forces the plan to be
            // built on this call.
            swingPlanAt = -99f;
        }
        // The plan refreshes every second so edits to the chosen move show live.
        if (Time.unscaledTime - swingPlanAt > 1.0f) {
            swingPlanAt = Time.unscaledTime;
            // A rebuilt plan keeps the loop's clock.
            float kept = swingClock;
            BuildSwingPlan(asset);
            swingClock = kept;
        }
        // With an empty plan the model is left in whatever pose it has.
        if (swingPlan.Count == 0 || swingPlanLength <= 0f) return;
        swingClock += Time.unscaledDeltaTime;
        float t = swingClock % swingPlanLength;
        int seg = 0;
        // Walks the segments, subtracting durations; the last one takes any remainder. For
        // example, t = 0.3 against 0.26 and 0.08 lands in the strike with t = 0.04, so p is about
        // 0.45.
        while (seg < swingPlan.Count - 1 && t > swingPlan[seg].dur) { t -= swingPlan[seg].dur; seg++; }
        var cur = swingPlan[seg];
        // Entering a segment re-arms the hit, so each strike plays once per loop.
        if (seg != swingSeg) { swingSeg = seg; swingHitDone = false; }
        float p = Mathf.Clamp01(t / Mathf.Max(0.0001f, cur.dur));
        // Strikes ease out cubically and moves use smoothstep; at p = 0.5 these give 0.875 and
        // 0.5. Holds sit at their end angle.
        float e = cur.kind == 1 ? 1f - Mathf.Pow(1f - p, 3f) : (cur.kind == 2 ? 1f : p * p * (3f - 2f * p));
        float angle = Mathf.LerpUnclamped(cur.a0, cur.a1, e);
        var cam = MC_CombatHud.Cam();
        var fwd = cam != null ? cam.transform.forward : Vector3.forward;
        var rt = cam != null ? cam.transform.right : Vector3.right;
        // The swing axis is the camera's forward tilted 22 degrees about its right, so the arc
        // faces the viewer.
        var axis = Quaternion.AngleAxis(22f, rt) * fwd;
        var q = Quaternion.AngleAxis(angle, axis);
        var lunge = Vector3.zero;
        // The sideways lunge follows the swing's direction and rises and falls with sin, so it is
        // zero at both ends of the strike.
        if (cur.kind == 1) lunge = rt * (Mathf.Sign(cur.a1 - cur.a0) * cur.lunge * Mathf.Sin(p * Mathf.PI));
        model.transform.rotation = q * swingBaseRot;
        // Rotating the base offset around the grip, rather than the current pose, keeps frames
        // from adding up drift.
        model.transform.position = swingGrip + q * (swingBasePos - swingGrip) + lunge;
        // The hit fires once, at 55% of a strike or 50% of a spin.
        if (cur.kind == 1 && !swingHitDone && p >= (cur.spin ? 0.50f : 0.55f)) {
            swingHitDone = true;
            // The hit at the tip: the weapon's hit preview, its own spawn object styled
            // by its hit settings, and for a heavy strike a flash and a ground pulse.
            var centre = BoundsCenter(model);
            var tip = WeaponTip(model, centre);
            // The hit direction is the tangent of the arc at the tip, signed by the swing
            // direction. A degenerate result falls back to the camera's right.
            var dir = Vector3.Cross(axis, tip - swingGrip).normalized * Mathf.Sign(cur.a1 - cur.a0);
            if (dir.sqrMagnitude < 0.001f) dir = rt;
            MC_MeleeKit.PreviewHit(asset, tip, dir, cur.heavy ? 1.6f : 1f);
            var spawn = asset.GetComponentInChildren<MeleeWeaponSpawn>(true);
            if (spawn != null && spawn.objectToSpawn != null) {
                var style = MC_HitFxStyle.ForPreview(asset);
                SpawnFx(spawn.objectToSpawn, tip + (style != null ? style.look.offset : Vector3.zero), Quaternion.LookRotation(dir), 0, style);
            }
            if (cur.heavy) { MC_Vfx.Flash(tip, new Color(1f, 0.7f, 0.3f), 6f, 6f, 0.2f); MC_PFx.Pulse(MC_PFx.Ground(tip), 0.2f, 2.2f, new Color(1f, 0.75f, 0.4f), 0.1f, 0.4f); }
        }
    }

    internal void EndSwingPreview() {
        if (swingModel != null) {
            swingModel.transform.rotation = swingBaseRot;
            swingModel.transform.position = swingBasePos;
        }
        swingModel = null;
    }

    internal static Vector3 WeaponTip(GameObject weapon, Vector3 centre) {
        // Only active renderers count; with none, the centre is returned as the tip.
        var renderers = weapon.GetComponentsInChildren<Renderer>(false);
        if (renderers.Length == 0) return centre;
        var all = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++) all.Encapsulate(renderers[i].bounds);
        var e = all.extents;
        // The blade runs along the bounds' LONGEST axis, and the end farther from the
        // weapon's pivot is the tip.
        var axisPos = e.x >= e.y && e.x >= e.z ? Vector3.right * e.x : (e.y >= e.z ? Vector3.up * e.y : Vector3.forward * e.z);
        var endA = all.center + axisPos;
        var endB = all.center - axisPos;
        var origin = weapon.transform.position;
        // When both ends are equally far from the pivot, endA wins.
        return (endA - origin).sqrMagnitude >= (endB - origin).sqrMagnitude ? endA : endB;
    }

    // Fire a copy of the projectile at the preview: at the ground beside it, or aimed at
    // the dummy when one is out. The copy is tracked with the other preview effects and
    // destroyed after six seconds.
    internal bool FirePreviewShot(GameObject projectile, Vector3 pos)
    {
        try {
            Vector3 ground = MC_PFx.Ground(pos + Vector3.right * 1.5f);
            // With no dummy, the shot starts 10 units back, 3.5 up and 1.5 across, and heads for
            // the ground 1.5 right of the model.
            Vector3 start = ground + new Vector3(-10f, 3.5f, 1.5f);
            Quaternion rot = Quaternion.LookRotation(ground - start);
            DataHandler target = PreviewDummyData();
            if (dummyMode > 0 && target != null) {
                Vector3 aimAt = target.mainRig.position;    // the dummy's centre mass
                start = aimAt + new Vector3(-14f, 2.5f, 0f);
                // With a dummy out, the shot starts 14 back and 2.5 up from the dummy's rig, and
                // the rig's velocity is passed to AimAt.
                rot = AimAt(projectile, start, aimAt, target.mainRig.velocity);
            }
            var shot = GameObject.Instantiate(projectile, start, rot) as GameObject;
            shot.transform.localScale = projectile.transform.localScale;
            // Reuses the copy's TeamHolder or adds one, and puts it on the red team only when a
            // dummy is out.
            if (dummyMode > 0) (shot.GetComponent<TeamHolder>() ?? shot.AddComponent<TeamHolder>()).team = Landfall.TABS.Team.Red;
            shot.SetActive(true);                // the template was left inactive
            // Includes behaviours on inactive children, so every component of the copy runs.
            foreach (var behaviour in shot.GetComponentsInChildren<Behaviour>(true)) behaviour.enabled = true;
            fxSpawned.Add(shot);
            Destroy(shot, 6f);
            return true;
        }
        catch (System.Exception e) { Debug.LogWarning("UC++ : preview shot failed: " + e.Message); return false; }
    }

    // Play the projectile's hit effects at pos: each of its ProjectileHit spawn objects and
    // particles, with their delays.
    internal void PlayProjectileHit(GameObject projectile, Vector3 pos)
    {
        var hit = projectile.GetComponentInChildren<ProjectileHit>(true);
        if (hit == null || hit.objectsToSpawn == null) return;
        foreach (var o in hit.objectsToSpawn) if (o != null) {
            // Each spawn is either randomly rotated or points straight up.
            var rot = o.spawnRotation == ObjectToSpawn.SpawnRotation.RANDOM ? UnityEngine.Random.rotation : Quaternion.LookRotation(Vector3.up);
            SpawnFx(o.objectToSpawn, pos, rot, o.delay);
            // A particleID of -1 means the entry has no particle.
            if (o.particleID != -1) StartCoroutine(PlayParticle(o.particleID, pos, o.delay));
        }
    }

    internal void SpawnFx(GameObject template, Vector3 pos, Quaternion rot, float delay, MC_HitFxStyle style = null)
    {
        if (template == null) return;
        // The spawn happens in a coroutine, which applies the delay and the optional style.
        StartCoroutine(SpawnFxRoutine(template, pos, rot, delay, style));
    }
}
}
