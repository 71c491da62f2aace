/*
 * Turns a hit on a unit into visible body effects, each scaled by the fraction of max health lost.
 * It places a fading decal bruise on the nearest body part and darkens, and possibly tears off,
 * the nearest attached clothing piece. If the hit left the unit dead and came from a blade, it
 * also severs one limb. Scuff counts, tear cooldowns and already-cut units live in collections
 * passed through MC_BattleReset.Track. MC_Bruise keeps a static count of live decals, so Bruise
 * can stop at 80, and each decal fades and destroys itself after ten seconds.
 */
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace GarneNo
{
    // A finished blow leaves a bruise, and a blade takes the limb off.
    public static class MC_BodyFx
    {
        /// <summary>
        /// How many times each renderer has been darkened, capped at 5 in Clothes.
        /// </summary>
        static readonly Dictionary<Renderer, int> scuffs = MC_BattleReset.Track(new Dictionary<Renderer, int>());
        /// <summary>
        /// The earliest Time.time at which each unit may lose another clothing piece.
        /// </summary>
        static readonly Dictionary<Unit, float> nextTear = MC_BattleReset.Track(new Dictionary<Unit, float>());
        /// <summary>
        /// Units that have already lost a limb, so a dead unit that keeps taking hits is cut at
        /// most once.
        /// </summary>
        static readonly HashSet<Unit> cut = MC_BattleReset.Track(new HashSet<Unit>());

        /// <summary>
        /// One block shared by every renderer. Each renderer's current block is read into it before
        /// the colour is written back.
        /// </summary>
        static MaterialPropertyBlock mpb;

        public static void OnHit(DataHandler d, Unit damager, float lost, int kind, string ability)
        {
            if (d == null || d.unit == null || d.mainRig == null || lost <= 0f) return;
            try
            {
                // The Max guards against zero or tiny max health. Example: 10 lost of 100 gives
                // 0.1, which bruises (≥0.04) and scuffs clothes (≥0.06). It does not crack the
                // bruise (≥0.15) or tear clothing (≥0.18).
                float share = lost / Mathf.Max(1f, d.maxHealth);
                Vector3 from = From(damager, d);

                if (MC_FrameCfg.BodyBruisesOn && share >= 0.04f) Bruise(d, from, share);
                if (MC_FrameCfg.BodyClothesOn && share >= 0.06f) Clothes(d, from, share);
                // The unit goes into cut before CutLimb runs, so an early return or an exception
                // inside CutLimb is never retried.
                if (d.Dead && MC_FrameCfg.BodyLimbsOn && !cut.Contains(d.unit) && Cutting(damager, kind, ability))
                {
                    cut.Add(d.unit);
                    CutLimb(d, from);
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to MC_PatchGuard.Fail instead of reaching the caller.
                MC_PatchGuard.Fail("MC_BodyFx.OnHit", ex);
            }
        }

        /// <summary>
        /// Picks where the blow came from. That is the attacker's right weapon if it is within 3
        /// units of the victim's rig (squared distance under 9), otherwise the attacker's rig. With
        /// no usable attacker it is a random point 2 units away.
        /// </summary>
        static Vector3 From(Unit damager, DataHandler d)
        {
            if (damager != null && damager.data != null && damager.data.mainRig != null)
            {
                var hand = damager.GetComponentInChildren<WeaponHandler>();
                if (hand != null && hand.rightWeapon != null
                    && (hand.rightWeapon.transform.position - d.mainRig.position).sqrMagnitude < 9f)
                {
                    return hand.rightWeapon.transform.position;
                }
                return damager.data.mainRig.position;
            }
            return d.mainRig.position + UnityEngine.Random.onUnitSphere * 2f;
        }

        /// <summary>
        /// Kind 2 counts as a cut when the ability name matches a blade word. Kind 0 counts when
        /// either held weapon's name matches. Every other kind returns false.
        /// </summary>
        internal static bool Cutting(Unit damager, int kind, string ability)
        {
            if (kind == 2 && !string.IsNullOrEmpty(ability) && Named(ability)) return true;
            if (kind != 0 || damager == null) return false;
            var hand = damager.GetComponentInChildren<WeaponHandler>();
            return hand != null && ((hand.rightWeapon != null && Named(hand.rightWeapon.name))
                                 || (hand.leftWeapon != null && Named(hand.leftWeapon.name)));
        }

        static bool Named(string s)
        {
            // Lowercasing makes the match case-insensitive. Any substring hit counts, so
            // "Katana_Big(Clone)" matches "katana".
            s = s.ToLowerInvariant();
            foreach (var b in Blades)
            {
                if (s.Contains(b)) return true;
            }
            return false;
        }

        // The limb closest to the blow and its point on the skin facing the attacker.
        static Transform Nearest(DataHandler d, Vector3 from, out Vector3 point)
        {
            // Null parts are skipped, and the main rig is both a candidate and the fallback.
            var probes = new[]
            {
                d.head, d.torso, d.leftArm, d.rightArm, d.leftHand, d.rightHand, d.legLeft, d.legRight, d.mainRig.transform,
            };
            Transform best = d.mainRig.transform;
            float bestDist = float.MaxValue;
            foreach (var p in probes)
            {
                if (p == null) continue;
                float d2 = (p.position - from).sqrMagnitude;
                if (d2 < bestDist)
                {
                    bestDist = d2;
                    best = p;
                }
            }

            Vector3 normal = from - best.position;
            // If the blow origin sits on the limb itself, the direction falls back to forward.
            normal = normal.sqrMagnitude > 0.0001f ? normal.normalized : Vector3.forward;
            var col = best.GetComponent<Collider>();
            // The collider point nearest to a spot 2 units out along the direction is the surface
            // facing the attacker. Without a collider the point is placed 0.15 out instead.
            point = col != null ? col.ClosestPoint(best.position + normal * 2f) : best.position + normal * 0.15f;
            return best;
        }

        static void Bruise(DataHandler d, Vector3 from, float share)
        {
            // While 80 bruise decals are alive, new bruises are skipped.
            if (MC_Bruise.live >= 80) return;
            Transform limb = Nearest(d, from, out var point);
            Vector3 normal = point - limb.position;
            normal = normal.sqrMagnitude > 0.0001f ? normal.normalized : (from - limb.position).normalized;

            // A wallop leaves a cracked bruise; the rest a warmer stain.
            bool cracked = share >= 0.15f;

            var go = new GameObject("MC_Bruise");
            go.transform.SetParent(limb, false);
            // The 0.02 lift keeps the quad just outside the surface it sits on.
            go.transform.position = point + normal * 0.02f;
            // The decal's face is -Z, so it turns to look back along the normal.
            go.transform.rotation = Quaternion.LookRotation(-normal) * Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f);
            // Example: share 0.1 gives 0.18+0.12=0.30, and share 0.3 gives 0.54, clamped to 0.5.
            // Unit scales below 0.5 count as 0.5.
            float size = Mathf.Clamp(0.18f + share * 1.2f, 0.18f, 0.5f) * Mathf.Max(0.5f, d.unit.transform.localScale.x);
            // Dividing by the limb's lossy scale cancels the parent's scale, so the decal keeps
            // the intended world size.
            go.transform.localScale = Vector3.one * size / Mathf.Max(0.01f, limb.lossyScale.x);

            go.AddComponent<MeshFilter>().sharedMesh = MC_FxPlus.Quad;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = MC_FxMat.Get(MC_FxMat.Kind.Smoke, cracked ? "crack" : "scorch");
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;

            var bruise = go.AddComponent<MC_Bruise>();
            bruise.colour = cracked
                ? new Color(0.12f, 0.1f, 0.12f, 0.8f)
                : new Color(0.30f, 0.12f, 0.25f, 0.45f);
        }

        // The clothing the hit reached tears, piece by piece.
        static void Clothes(DataHandler d, Vector3 from, float share)
        {
            var attached = MC_ScaleSync.Attached(d.unit);
            // Hair, hidden pieces and anything belonging to a weapon are never scuffed or torn.
            attached.RemoveAll(g => g == null || !g.activeInHierarchy
                || g.name.ToLowerInvariant().Contains("hair")
                || g.GetComponentInParent<Weapon>() != null);
            if (attached.Count == 0) return;

            // The piece nearest the blow takes the scuff.
            GameObject near = attached[0];
            float best = float.MaxValue;
            foreach (var g in attached)
            {
                var r = g.GetComponentInChildren<Renderer>();
                // The renderer's bounds centre is used when there is one, since the object's pivot
                // can sit far from the visible mesh.
                float dist = ((r != null ? r.bounds.center : g.transform.position) - from).sqrMagnitude;
                if (dist < best)
                {
                    best = dist;
                    near = g;
                }
            }
            if (mpb == null) mpb = new MaterialPropertyBlock();
            foreach (var r in near.GetComponentsInChildren<Renderer>())
            {
                if (r == null || r.sharedMaterial == null || !r.sharedMaterial.HasProperty("_Color")) continue;
                int hits;
                scuffs.TryGetValue(r, out hits);
                // After five scuffs a renderer is left alone.
                if (hits >= 5) continue;
                scuffs[r] = hits + 1;
                r.GetPropertyBlock(mpb);
                var c = r.sharedMaterial.GetColor("_Color");
                // The factor applies to the shared material's colour, not the last tinted one, so
                // it steps down linearly: hit 1 gives 0.91, hit 5 gives 0.55.
                float f = 1f - 0.09f * (hits + 1);
                mpb.SetColor("_Color", new Color(c.r * f, c.g * f, c.b * f, c.a));
                r.SetPropertyBlock(mpb);
            }

            // A strong blow takes the piece off. Keep at least one on.
            if (share >= 0.18f && attached.Count > 1)
            {
                float last;
                // A tear is allowed when the unit has no entry yet or its cooldown has passed, and
                // each tear then blocks the next for 0.6 s.
                if (!nextTear.TryGetValue(d.unit, out last) || Time.time >= last)
                {
                    nextTear[d.unit] = Time.time + 0.6f;
                    Tear(near, MC_UnitOps.Flat(near.transform.position - from), d.unit);
                }
            }
        }

        static void Tear(GameObject piece, Vector3 away, Unit owner)
        {
            if (mpb == null) mpb = new MaterialPropertyBlock();
            // The piece's renderers go to MC_FrozenPiece.Fly with a launch velocity of away*3 plus
            // 3.5 up. The original piece is then deactivated, so it counts as gone for later
            // Clothes calls.
            MC_FrozenPiece.Fly("MC_TornCloth", piece.GetComponentsInChildren<Renderer>(), null,
                piece.transform.position, away * 3f + Vector3.up * 3.5f, 0.2f, 10f,
                owner, mpb);
            piece.SetActive(false);
            MC_Impact.Puff(piece.transform.position, away, 0.35f, 3);
        }

        // The limb under the blade comes off at the blow.
        static void CutLimb(DataHandler d, Vector3 from)
        {
            Transform limb = null;
            float best = float.MaxValue;
            // Only arms and legs can be severed, and the one nearest the blow is chosen.
            foreach (var t in new[] { d.leftArm, d.rightArm, d.legLeft, d.legRight })
            {
                if (t == null) continue;
                float dist = (t.position - from).sqrMagnitude;
                if (dist < best)
                {
                    best = dist;
                    limb = t;
                }
            }
            if (limb == null) return;

            Vector3 away = MC_UnitOps.Flat(limb.position - from);
            Vector3 cut = limb.position;

            // The skin, the clothes over it, and the props on the limb. nothing of the
            // weapon. Every bone under the severed one is meant to go with it.
            var rends = new List<Renderer>();
            var under = new List<Transform>();
            foreach (var r in d.unit.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (r == null || r.sharedMesh == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                if (r.GetComponentInParent<Weapon>() != null) continue;
                bool any = false;
                foreach (var b in r.bones)
                {
                    // A skinned renderer is kept if any of its bones falls in the limb. Only bones
                    // that are the limb or share its name are collected for collapsing.
                    if (b == null || !InLimb(b, limb)) continue;
                    any = true;
                    if (b == limb || b.name == limb.name)
                    {
                        if (!under.Contains(b)) under.Add(b);
                    }
                }
                if (any) rends.Add(r);
            }
            // Returning here still leaves the unit in cut, so no other limb is tried later.
            if (rends.Count == 0) return;

            // Props parented to the limb tag along.
            foreach (var r in limb.GetComponentsInChildren<MeshRenderer>())
            {
                if (r == null || r.GetComponentInParent<Weapon>() != null) continue;
                rends.Add(r);
            }
            if (mpb == null) mpb = new MaterialPropertyBlock();
            // The limb is copied into a local that the filter lambda captures.
            Transform cutLimb = limb;
            var body = MC_FrozenPiece.Fly("MC_CutLimb", rends, b => InLimb(b, cutLimb),
                cut, away * 4f + Vector3.up * 4f, 1.5f, 10f,
                d.unit, mpb);

            // Collapse the severed bones at the stump.
            if (body == null) return;
            if (!under.Contains(limb)) under.Add(limb);
            // Shrinking the severed bones to near zero hides the limb and everything parented
            // under it on the body, while the flying copy shows it.
            foreach (var t in under) t.localScale = Vector3.one * 0.001f;

            // The cut itself: a flat flash across the joint and a few streaks where it
            // was.
            Vector3 across = Vector3.Cross(away, Vector3.up).normalized;
            MC_FxPlus.BeamPiece(new[] { cut - across * 0.4f, cut + across * 0.4f },
                Color.white, 0.04f, 0.25f, 0.2f);
            MC_FxPlus.Glow(cut, new Color(1f, 1f, 1f, 0.8f), 0.8f, 0.15f, false);
            MC_FxPlus.Streaks(cut, new Color(0.9f, 0.95f, 1f), 10, 5f, 0.25f, 0.05f, 0.3f);
        }

        static bool InLimb(Transform b, Transform limb)
        {
            // IsChildOf also returns true for the limb itself.
            if (b == limb || b.IsChildOf(limb)) return true;
            // Bones may sit outside the limb's hierarchy, so match by name as well.
            for (var t = b; t != null; t = t.parent)
            {
                if (t.name == limb.name) return true;
            }
            return false;
        }

        static readonly string[] Blades =
        {
            "sword", "blade", "katana", "axe", "scythe", "saber", "sabre", "cleaver",
            "knife", "dagger", "zangetsu", "halberd", "glaive", "machete", "claw",
            "odachi", "nodachi", "scimitar", "rapier", "spear", "naginata", "slash",
            "cut", "cleave", "dismantle", "getsuga", "iai", "sever", "zan",
        };
    }

    // A bruise that fades in and out over its life.
    public class MC_Bruise : MonoBehaviour
    {
        /// <summary>
        /// Raised in OnEnable and lowered in OnDisable, so it counts enabled bruises that Bruise
        /// reads against its cap.
        /// </summary>
        internal static int live;

        public Color colour;

        float born;
        MeshRenderer mr;
        static MaterialPropertyBlock block;

        void OnEnable()
        {
            live++;
            // The fade clock restarts each time the component is enabled.
            born = Time.time;
            mr = GetComponent<MeshRenderer>();
        }

        void OnDisable()
        {
            live--;
        }

        void Update()
        {
            float t = Time.time - born;
            // Bruises last 10 s, and one that lost its renderer is removed at once.
            if (t > 10f || mr == null)
            {
                Destroy(gameObject);
                return;
            }
            // Fades in over 0.15 s, holds, then fades out over the last 3 s. At t=8.5,
            // k=1×(1.5/3)=0.5.
            float k = Mathf.Clamp01(t / 0.15f) * Mathf.Clamp01((10f - t) / 3f);
            if (block == null) block = new MaterialPropertyBlock();
            mr.GetPropertyBlock(block);
            // Colour and alpha are halved before being written to _TintColor.
            block.SetColor("_TintColor", new Color(colour.r * 0.5f, colour.g * 0.5f, colour.b * 0.5f, colour.a * k * 0.5f));
            mr.SetPropertyBlock(block);
        }
    }
}
