/*
 * Builds a flying copy of a unit's visible meshes after a hit. Fly measures the part to copy,
 * either whole renderer bounds or, when a keep filter is given, the positions of kept bones plus
 * the cut point, and centres a new object on it. Static meshes are copied as child objects, and
 * skinned meshes go through Skin, which shares one map of copied bones across all renderers. The
 * new object gets a clamped box collider and a rigidbody with the given velocity and a random
 * spin, ignores the owner's colliders, and is destroyed after life seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// What a hit leaves behind: a copy of a unit's renderers, or of just the part whose bones are kept,
    /// on a body of its own that flies off and is destroyed after a while.
    /// </summary>
    static class MC_FrozenPiece
    {
        internal static GameObject Fly(string name, IList<Renderer> renderers, Func<Transform, bool> keep,
            Vector3 cutAt, Vector3 vel, float mass, float life, Unit owner, MaterialPropertyBlock block)
        {
            if (renderers == null || renderers.Count == 0) return null;
            // The owner's x-scale, floored at 0.3, sizes the padding and the collider cap; without
            // an owner it is 1.
            float scale = Mathf.Max(0.3f, owner != null ? owner.transform.localScale.x : 1f);

            Bounds area = new Bounds(); bool any = false;
            foreach (Renderer r in renderers)
            {
                if (!Usable(r)) continue;
                // Without a filter, and for non-skinned renderers, the full renderer bounds count;
                // with a filter, skinned renderers add only the positions of their kept bones, as
                // zero-size points.
                if (keep == null || !(r is SkinnedMeshRenderer)) { Grow(ref area, ref any, r.bounds); continue; }
                foreach (Transform t in ((SkinnedMeshRenderer)r).bones)
                    if (t != null && keep(t)) Grow(ref area, ref any, new Bounds(t.position, Vector3.zero));
            }
            // No usable renderer, or no kept bone, means no piece.
            if (!any) return null;
            if (keep != null) { area.Encapsulate(cutAt); area.Expand(0.25f * scale); }   // cover the stump, and where the gap will open

            var holder = new GameObject(name);
            holder.transform.position = area.center;                                     // the body sits at the middle of the piece

            // Shared by every skinned renderer of this piece, so a bone used by several meshes is
            // copied once and they deform alike.
            var copies = new Dictionary<Transform, Transform>();
            int pieces = 0;
            foreach (Renderer src in renderers)
            {
                if (!Usable(src)) continue;
                var mesh = src as SkinnedMeshRenderer;
                if (mesh != null) { if (Skin(holder.transform, mesh, keep, cutAt, copies, block)) pieces++; continue; }
                var filter = src.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) continue;
                var part = new GameObject("part");
                part.transform.SetParent(holder.transform, false);
                part.transform.SetPositionAndRotation(src.transform.position, src.transform.rotation);
                // lossyScale used as local scale reproduces the world size, since the new holder
                // has unit scale.
                part.transform.localScale = src.transform.lossyScale;
                part.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                var panels = part.AddComponent<MeshRenderer>();
                panels.sharedMaterials = src.sharedMaterials;
                CopyBlock(src, panels, block);
                pieces++;
            }
            // With no copied meshes, the empty holder is removed.
            if (pieces == 0) { UnityEngine.Object.Destroy(holder); return null; }

            var box = holder.AddComponent<BoxCollider>();
            // Each axis is clamped between 0.08 and 2 x scale: an area of (3, 0.05, 1) with scale
            // 1 gives a box of (2, 0.08, 1).
            box.size = Vector3.Min(Vector3.Max(area.size, Vector3.one * 0.08f), Vector3.one * 2f * scale);
            var body = holder.AddComponent<Rigidbody>();
            body.mass = mass; body.drag = 1.2f; body.velocity = vel;
            body.angularVelocity = UnityEngine.Random.insideUnitSphere * 8f;
            IgnoreOwner(box, owner);
            // Destroys the piece life seconds later.
            UnityEngine.Object.Destroy(holder, life);
            return holder;
        }

        /// <summary>A skinned copy gets bones of its own, frozen where the originals stood; bones that are not kept shrink to the cut.</summary>
        static bool Skin(Transform root, SkinnedMeshRenderer src, Func<Transform, bool> keep, Vector3 cutAt, Dictionary<Transform, Transform> copies, MaterialPropertyBlock block)
        {
            var bones = src.bones;
            if (src.sharedMesh == null || bones == null || bones.Length == 0) return false;
            var own = new Transform[bones.Length];
            Transform trunk = null;
            // own keeps the source bone order, since the mesh's bone weights index into it.
            for (int i = 0; i < bones.Length; i++)
            {
                var bone = bones[i];
                if (bone == null)
                {
                    // A hole, so that the weights that point at it still point at the right bone.
                    var hole = new GameObject("b").transform;
                    hole.SetParent(root, false); hole.position = cutAt; hole.localScale = Vector3.one * 0.001f;
                    own[i] = hole;
                    continue;
                }
                Transform made;
                if (!copies.TryGetValue(bone, out made))
                {
                    made = new GameObject("b").transform;
                    made.SetParent(root, false);
                    // Kept bones, or all bones with no filter, copy the world pose; the others
                    // collapse to the cut at 0.001 scale, so vertices weighted to them pull in to
                    // the cut.
                    if (keep == null || keep(bone)) { made.SetPositionAndRotation(bone.position, bone.rotation); made.localScale = bone.lossyScale; }
                    else { made.SetPositionAndRotation(cutAt, bone.rotation); made.localScale = Vector3.one * 0.001f; }
                    copies[bone] = made;
                }
                own[i] = made;
                if (bone == src.rootBone) trunk = made;
            }

            var holder = new GameObject("skin");
            holder.transform.SetParent(root, false);
            holder.transform.SetPositionAndRotation(src.transform.position, src.transform.rotation);
            var mine = holder.AddComponent<SkinnedMeshRenderer>();
            mine.sharedMesh = src.sharedMesh;
            mine.bones = own;
            // Falls back to the first bone when the source root bone is not among its bones.
            mine.rootBone = trunk ?? own[0];
            mine.updateWhenOffscreen = true;
            mine.sharedMaterials = src.sharedMaterials;
            CopyBlock(src, mine, block);
            return true;
        }

        static bool Usable(Renderer r)
        {
            if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) return false;
            if (!(r is SkinnedMeshRenderer || r is MeshRenderer)) return false;
            return !r.name.StartsWith("MC_");
        }
        static void CopyBlock(Renderer from, Renderer to, MaterialPropertyBlock block)
        {
            // block is reused as a buffer: the source's overrides are read into it and set on the
            // copy; a null block skips this.
            if (block != null && from.HasPropertyBlock()) { from.GetPropertyBlock(block); to.SetPropertyBlock(block); }
        }
        /// <summary>
        /// The first bounds replace the default empty box, so the origin is not pulled into the
        /// area.
        /// </summary>
        static void Grow(ref Bounds area, ref bool started, Bounds b) { if (!started) { area = b; started = true; } else area.Encapsulate(b); }

        internal static void IgnoreOwner(Collider c, Unit owner)
        {
            if (c == null || owner == null) return;
            // Stops the piece colliding with the unit it came from; any exception is dropped.
            try { foreach (var onUnit in owner.GetComponentsInChildren<Collider>()) if (onUnit != null && onUnit != c) Physics.IgnoreCollision(c, onUnit); } catch (Exception) { }
        }
    }

}
