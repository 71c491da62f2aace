/*
 * Takes a 256-pixel picture of the unit shown in the preview viewer and makes it that unit's icon.
 * Take checks that no test fight is running and that the viewer is showing a unit with visible
 * bounds. Render then moves the preview objects onto an unused layer, frames them from a fixed
 * angle with a temporary camera, and returns PNG bytes while restoring the layers. SaveAsIcon
 * writes the file and either reloads an existing sprite of the same name in place or loads a new
 * one. The sprite is assigned to the unit and the icon list rebuilt. Each failure shows a banner
 * and returns false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Landfall.TABS;
using GarneNo.Database;
using IO = System.IO;

namespace GarneNo
{
    /// <summary>
    /// Snaps the unit where it currently stands in the preview and saves that picture as
    /// its icon.
    /// </summary>
    public static class MC_UnitPhoto
    {
        /// <summary>
        /// Starts both the sprite name and the file name of every photo.
        /// </summary>
        public const string Prefix = "Photo_";
        public const int    Size   = 256;

        /// <summary>
        /// The camera sits along this direction from the bounds centre: to +X, a little above, and
        /// toward -Z.
        /// </summary>
        static readonly Vector3 ViewDirection = new Vector3(0.55f, 0.25f, -1f);
        const float Fov    = 28f;
        /// <summary>
        /// The fitted distance is increased by 8% so the unit does not touch the edges.
        /// </summary>
        const float Margin = 1.08f;

        public static bool Take(UnitBlueprint unit)
        {
            try
            {
                if (unit == null || unit.Entity == null)
                    return Fail("No unit to photograph.");
                if (MC_EditorTools.Instance != null && MC_EditorTools.Instance.IsTesting)
                    return Fail("Stop the test fight first, then take the photo.");

                var viewer = MCModelViewer._instance;
                Bounds bounds;
                // The viewer must be showing a unit, have spawned objects, and report visible
                // bounds.
                if (viewer.displayItemType != MCModelViewer.DisplayItemType.UNIT ||
                    viewer.DisplayModel_SpawnedList == null || viewer.DisplayModel_SpawnedList.Count == 0 ||
                    !viewer.TryGetVisibleBounds(out bounds))
                    return Fail("The unit is not shown in the preview yet.");

                byte[] png = Render(viewer.DisplayModel_SpawnedList, bounds);
                if (png == null) return Fail("The photo could not be taken.");

                Sprite sprite = SaveAsIcon(MC_DatabaseMaster._instance.GetDisplayNameFromItem(unit, AssetType.UNIT), png);
                if (sprite == null) return Fail("The photo could not be saved.");

                unit.Entity.SpriteIcon = sprite;
                // A failed list refresh is only logged; the photo still counts as taken.
                try { MCPicker._instance.RebuildList(AssetType.ICON); }
                catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : photo: could not refresh the icon list: " + e.Message); }
                MC_Banner.Show("Photo set as icon", new Color(0.5f, 1f, 0.6f));
                return true;
            }
            catch (Exception e) { UnityEngine.Debug.LogWarning("UC++ : take photo failed: " + e); return Fail("The photo failed (see the log)."); }
        }

        /// <summary>Messages go through the on-screen banner.</summary>
        static bool Fail(string message)
        {
            MC_Banner.Show(message, new Color(1f, 0.5f, 0.4f));
            return false;
        }

        /// <summary>Photographs the preview props from the viewer's fixed angle, tight on the unit.</summary>
        static byte[] Render(List<GameObject> spawned, Bounds bounds)
        {
            int previewLayer = FreeLayer();
            var previouslyIn = new List<Transform>();
            var previousLayer = new List<int>();
            GameObject rig = null;
            RenderTexture target = null;
            Texture2D pixels = null;
            RenderTexture wasActive = RenderTexture.active;

            try
            {
                // Every child's layer is recorded and put back afterwards.
                foreach (var go in spawned)
                {
                    if (go == null) continue;
                    // Inactive children are included, and each original layer is stored at the
                    // same index for restoring.
                    foreach (var t in go.GetComponentsInChildren<Transform>(true))
                    {
                        previouslyIn.Add(t);
                        previousLayer.Add(t.gameObject.layer);
                        t.gameObject.layer = previewLayer;
                    }
                }
                rig = new GameObject("MC_PhotoCam");
                var cam = rig.AddComponent<Camera>();
                // Kept disabled so it draws only on the explicit Render call below.
                cam.enabled       = false;
                cam.clearFlags    = CameraClearFlags.SolidColor;
                // The clear colour has zero alpha, so the background is transparent in the PNG.
                cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
                // Only the temporary layer is drawn, which leaves out the ground and anything else
                // in the scene.
                cam.cullingMask    = 1 << previewLayer;
                cam.fieldOfView    = Fov;
                cam.aspect         = 1f;
                cam.nearClipPlane  = 0.05f;
                cam.farClipPlane   = 500f;
                cam.allowHDR       = false;
                cam.allowMSAA      = true;
                Frame(cam, bounds);

                // 24-bit depth buffer and 4x multisampling to smooth edges.
                var shot = new RenderTexture(Size, Size, 24, RenderTextureFormat.ARGB32) { antiAliasing = 4 };
                shot.hideFlags = HideFlags.HideAndDontSave;
                target = shot;
                cam.targetTexture = target;
                cam.Render();

                // ReadPixels copies from the active render texture; the previous one is restored
                // in finally.
                RenderTexture.active = target;
                pixels = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
                pixels.ReadPixels(new Rect(0, 0, Size, Size), 0, 0);
                pixels.Apply();
                return pixels.EncodeToPNG();
            }
            finally
            {
                // Runs even after an exception: layers come back, then the camera, render texture
                // and readback texture are destroyed.
                RenderTexture.active = wasActive;
                for (int i = 0; i < previouslyIn.Count; i++)
                    if (previouslyIn[i] != null) previouslyIn[i].gameObject.layer = previousLayer[i];
                if (rig != null)
                {
                    var cam = rig.GetComponent<Camera>();
                    if (cam != null) cam.targetTexture = null;
                    UnityEngine.Object.Destroy(rig);
                }
                if (target != null) { target.Release(); UnityEngine.Object.Destroy(target); }
                if (pixels != null) UnityEngine.Object.Destroy(pixels);
            }
        }

        /// <summary>A layer nothing else uses - searched from the top down.</summary>
        static int FreeLayer()
        {
            // Layers 0 to 7 are Unity's built-in ones, so the search stops at 8; it falls back to
            // 31 if every layer has a name.
            for (int i = 31; i >= 8; i--)
                if (string.IsNullOrEmpty(LayerMask.LayerToName(i))) return i;
            return 31;
        }

        /// <summary>Fits the camera to the bounds as currently viewed, so the photo stays tight on the unit.</summary>
        static void Frame(Camera cam, Bounds b)
        {
            // Each of the eight box corners, taken from the centre, must fit in the view. With a
            // square image, half-width is the larger of its right and up offsets, and the distance
            // needed is halfWidth / tan(14°) minus its depth toward the camera. Example: halfWidth
            // 1 at depth 0 needs about 4.01, or about 4.33 after the margin. Distance never falls
            // below 0.5.
            Vector3 view = ViewDirection.normalized;
            var rotation = Quaternion.LookRotation(-view, Vector3.up);
            Vector3 right = rotation * Vector3.right, up = rotation * Vector3.up, toward = rotation * Vector3.forward;
            float tanHalfFov = Mathf.Tan(Fov * 0.5f * Mathf.Deg2Rad), distance = 0.5f;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -b.extents.x : b.extents.x,
                    (i & 2) == 0 ? -b.extents.y : b.extents.y,
                    (i & 4) == 0 ? -b.extents.z : b.extents.z);
                float halfWidth = Mathf.Max(Mathf.Abs(Vector3.Dot(corner, right)), Mathf.Abs(Vector3.Dot(corner, up)));
                distance = Mathf.Max(distance, halfWidth / tanHalfFov - Vector3.Dot(corner, toward));
            }
            distance *= Margin;
            // Placed back along the view direction, facing the bounds centre.
            cam.transform.SetPositionAndRotation(b.center + view * distance, rotation);
        }

        /// <summary>Saves the picture in the custom-icon folder under the unit's name.</summary>
        static Sprite SaveAsIcon(string unitName, byte[] png)
        {
            string folder = MCInit._instance.Path_CustomIcons;
            IO.Directory.CreateDirectory(folder);
            string spriteName = Prefix + FileSafe(unitName);
            // The file name is the sprite name followed by "_.png".
            string file = IO.Path.Combine(folder, spriteName + "_.png");
            IO.File.WriteAllBytes(file, png);

            Sprite existing = FindSprite(spriteName);
            // A sprite with this name already loaded has its texture overwritten in place, so
            // anything using that sprite shows the new picture.
            if (existing != null && existing.texture != null) { existing.texture.LoadImage(png); return existing; }

            // Otherwise the file is loaded as an icon, and the sprite is searched for again; null
            // if no sprite with that name appears.
            MC_SaveLoad._instance.LoadOne(AssetType.ICON, file);
            return FindSprite(spriteName);
        }

        static Sprite FindSprite(string spriteName)
        {
            // Linear search over every loaded sprite; the first one with a matching name wins.
            foreach (var pair in MC_DatabaseMaster._instance.Sprites)
                if (pair.Value != null && pair.Value.name == spriteName) return pair.Value;
            return null;
        }

        /// <summary>Makes a name safe to use as a file name.</summary>
        static string FileSafe(string name)
        {
            var invalid = IO.Path.GetInvalidFileNameChars();
            var s = new StringBuilder();
            // Dots, control characters and invalid file-name characters all become '_', so
            // "Knight.v2" becomes "Knight_v2".
            foreach (char c in name ?? "") s.Append(c == '.' || c < ' ' || Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            string safe = s.ToString().Trim();
            // Trimmed first and then cut to 60 characters; an empty result falls back to "Unit".
            if (safe.Length > 60) safe = safe.Substring(0, 60);
            return safe.Length == 0 ? "Unit" : safe;
        }
    }
}
