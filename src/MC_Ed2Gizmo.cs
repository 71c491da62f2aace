/*
 * This class turns mouse drags in the model viewer into edits of the position offset, rotation or
 * scale of the left weapon, the right weapon or one prop of a blueprint. On each frame, Tick finds
 * the target's world centre and three world axes, projects them to the screen to build three
 * handles, and then starts, continues or ends a drag from the left mouse button. Drag measures the
 * mouse's movement since the grab and applies it to the value captured at the grab. Write sends
 * the result through the matching UI element, or straight to the asset handler when no element is
 * found. Draw and DrawBar run in the GUI pass and read the static state that Tick left; Draw
 * paints only if the last Tick rebuilt the handles.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Landfall.TABS;
using GarneNo.Fields;
using GarneNo.Assets;
using BepInEx;
namespace GarneNo
{
    /// <summary>
    /// The viewport editor. Three handles are drawn from the centre of the
    /// selected weapon or prop, along X/Y/Z of the torso (for a weapon) or
    /// of the prop's parent (for a prop). Dragging one writes its component
    /// of the matching position, rotation or scale set.
    /// </summary>
    public static class MC_Ed2Gizmo
    {
        /// <summary>
        /// The index matches Mode, so 0 is off, 1 move, 2 turn and 3 size, and the array length
        /// sets where Cycle wraps.
        /// </summary>
        public static readonly string[] ModeNames = { "OFF", "MOVE", "TURN", "SIZE" };

        /// <summary>
        /// At 0, Tick and Draw do nothing, and Tick's exception handler puts the gizmo back to 0.
        /// </summary>
        public static int Mode;

        /// <summary>0 left weapon, 1 right weapon, 2..9 prop index.</summary>
        public static int Target = 1;

        /// <summary>
        /// This is true from BeginDrag until EndDrag; while it holds, Touched ignores clicks and
        /// Draw blocks the whole screen.
        /// </summary>
        public static bool Dragging;

        /// <summary>
        /// The tip is in Unity screen coordinates, with the origin at the bottom left; dir is a
        /// unit screen direction; pixelsPerUnit is never below 6.
        /// </summary>
        private struct Handle
        {
            public Vector2 tip;
            public Vector2 dir;
            public float pixelsPerUnit;
        }

        /// <summary>
        /// There is one handle per axis, X, Y and Z, rebuilt on each Tick that resolves a target.
        /// </summary>
        private static readonly Handle[] handles = new Handle[3];
        /// <summary>
        /// This is set only after the handles were rebuilt in the current Tick, so Draw never
        /// paints stale handles.
        /// </summary>
        private static bool valid;
        /// <summary>
        /// Values 0 to 2 name the grabbed axis handle.
        /// </summary>
        private static int active = -2;    // -2 none, -1 scale cube
        /// <summary>
        /// This is an unscaled time; setting it to 0 forces a resolve on the next Tick.
        /// </summary>
        private static float nextResolve;
        private static bool cachedOk;
        private static Vector3 cachedWorld;
        private static Vector3[] cachedAxes;
        /// <summary>
        /// This is the screen position of the target's centre, which is also where the size cube
        /// sits.
        /// </summary>
        private static Vector2 origin;
        /// <summary>
        /// The mouse position and value at the grab; Drag always measures from these, so repeated
        /// frames do not add up rounding error.
        /// </summary>
        private static Vector2 grabMouse;
        private static Vector3 grabValue;
        private static MC_UIElement grabElement;
        private static string grabParam;
        private static int grabParent;

        // Screen length of a handle, in pixels.
        private const float Reach = 96f;
        /// <summary>
        /// This is the hit radius in pixels around a tip or the centre, and also the half-size of
        /// the input-blocking squares in Draw.
        /// </summary>
        private const float Grab = 15f;

        /// <summary>
        /// Wrapping back to OFF clears Dragging and the active handle directly.
        /// </summary>
        public static void Cycle()
        {
            Mode = (Mode + 1) % ModeNames.Length;
            if (Mode == 0)
            {
                Dragging = false;
                active = -2;
            }
        }

        /// <summary>Point the gizmo at whatever the user clicked.</summary>
        public static void Touched(MC_UIElement e)
        {
            // Clicks are ignored while a drag is running, so the target cannot change mid-drag;
            // for example "Scale:Prop" with ParentListIndex 3 sets Target to 5.
            if (Mode == 0 || Dragging || e == null || e.ParamName == null) return;
            string p = e.ParamName;
            if (p.EndsWith(":LeftWeapon") || p == "LeftWeapon")  { Target = 0; return; }
            if (p.EndsWith(":RightWeapon") || p == "RightWeapon"){ Target = 1; return; }
            if (p.EndsWith(":Prop") && e.ParentListIndex >= 0)   { Target = 2 + e.ParentListIndex; return; }
        }

        /// <summary>
        /// Returns the first Unit found under any spawned display object, or null when the list is
        /// null or holds none.
        /// </summary>
        private static Unit PreviewUnit()
        {
            List<GameObject> spawn = MCModelViewer._instance.DisplayModel_SpawnedList;
            if (spawn == null) return null;
            foreach (GameObject go in spawn)
            {
                Unit u = go != null ? go.GetComponentInChildren<Unit>() : null;
                if (u != null) return u;
            }
            return null;
        }

        private static Camera ViewCamera()
        {
            GameObject cam = MCModelViewer._instance.ModelCam;
            return cam != null ? cam.GetComponent<Camera>() : null;
        }

        /// <summary>
        /// World centre of the visible renderers under a transform.
        /// </summary>
        private static Vector3 CentreOf(Transform t)
        {
            // Particle, trail and line renderers are skipped. The first kept bounds seeds the box,
            // so the transform's own position is not forced into it. With no kept renderer, the
            // transform position is returned.
            Renderer[] all = t.GetComponentsInChildren<Renderer>();
            bool any = false;
            Bounds b = new Bounds(t.position, Vector3.zero);
            foreach (Renderer r in all)
            {
                if (r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer) continue;
                if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
            }
            return any ? b.center : t.position;
        }

        /// <summary>
        /// On any false return, world stays zero, while axes is always a fresh array of three.
        /// </summary>
        private static bool Resolve(UnitBlueprint bp, out Vector3 world, out Vector3[] axes)
        {
            world = Vector3.zero;
            axes = new Vector3[3];
            Unit preview = PreviewUnit();
            if (preview == null) return false;

            if (Target <= 1)
            {
                WeaponHandler wh = preview.GetComponentInChildren<WeaponHandler>();
                Weapon weapon = wh == null ? null : (Target == 0 ? wh.leftWeapon : wh.rightWeapon);
                if (weapon == null || preview.data == null || preview.data.torso == null) return false;

                world = CentreOf(weapon.transform);
                Transform torso = preview.data.torso;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 axis = Vector3.zero;
                    // Because TransformVector applies scale, each axis carries the frame's scale,
                    // so the pixel rate later measured is per local unit, not per world metre.
                    axis[i] = 1f;
                    // Expressed in the torso's frame, then carried into
                    // world space, which is where the projection happens.
                    axes[i] = torso.TransformVector(axis);
                }
                // A weapon mounted on the left is x-mirrored; its own +x
                // points the other way.
                if (Target == 0) axes[0] = -axes[0];
                return true;
            }

            // Here Target is at least 2, so idx starts at 0; a prop slot past the array or a null
            // entry fails.
            int idx = Target - 2;
            if (bp.m_props == null || idx >= bp.m_props.Length || bp.m_props[idx] == null) return false;

            UnitRig rig = preview.GetComponentInChildren<UnitRig>();
            if (rig == null || MC_Ed2Fields.ItemsField == null) return false;
            List<CharacterItem> items = MC_Ed2Fields.ItemsField.GetValue(rig) as List<CharacterItem>;
            if (items == null) return false;

            // The prop is matched to a live item by cleaned name, and the first item whose name
            // matches wins.
            string want = MC_Ed2Fields.Clean(bp.m_props[idx].name);
            foreach (CharacterItem ci in items)
            {
                if (ci == null || MC_Ed2Fields.Clean(ci.gameObject.name) != want) continue;
                GameObject[] go = MC_Ed2Fields.GameObjectsField.GetValue(ci) as GameObject[];
                // The first object in the item's stored array is preferred; the item's own
                // transform is used when the array is missing, empty or starts with null.
                Transform t = (go != null && go.Length > 0 && go[0] != null) ? go[0].transform : ci.transform;
                // The axes come from the parent, or from the object itself when it has no parent.
                Transform parent = t.parent != null ? t.parent : t;
                world = CentreOf(t);
                for (int i = 0; i < 3; i++)
                {
                    Vector3 axis = Vector3.zero;
                    axis[i] = 1f;
                    axes[i] = parent.TransformVector(axis);
                }
                return true;
            }
            return false;
        }

        /// <summary>Which set each handle writes, by what it is attached to.</summary>
        private static string Param(string kind)
        {
            // For example, "Scale" with Target 4 gives "Scale:Prop", and the prop slot is told
            // apart later by list index.
            return kind + (Target == 0 ? ":LeftWeapon" : Target == 1 ? ":RightWeapon" : ":Prop");
        }

        /// <summary>
        /// Any exception gives null, which makes Write fall back to the asset handler; for a prop,
        /// only an element with the matching ParentListIndex can match.
        /// </summary>
        private static MC_UIElement Element(string param)
        {
            try
            {
                MC_FieldHolder h = MC_FieldMaster._instance.GetEditFieldHolder();
                if (h == null || h.RootField == null) return null;
                return Find(h.RootField, param, Target >= 2 ? Target - 2 : -1);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Searches depth-first with the node before its children, and returns the first element
        /// matching both name and, when given, index.
        /// </summary>
        private static MC_UIElement Find(MC_UIElement e, string param, int parentIndex)
        {
            if (e.ParamName == param && (parentIndex < 0 || e.ParentListIndex == parentIndex)) return e;
            if (e.ChildList != null)
                foreach (MC_UIElement c in e.ChildList)
                {
                    MC_UIElement r = Find(c, param, parentIndex);
                    if (r != null) return r;
                }
            return null;
        }

        private static Vector3 Current(string param)
        {
            object o = MC_AssetHandler_Read(param);
            // A null or non-Vector3 result reads as zero.
            return o is Vector3 ? (Vector3)o : Vector3.zero;
        }

        private static object MC_AssetHandler_Read(string param)
        {
            return MC_AssetHandler._instance.DataFromAsset(param, -1, Target >= 2 ? Target - 2 : -1);
        }

        /// <summary>
        /// Each component is rounded with MC_Ed2Rows.Round before storing; the element path is
        /// preferred so its row can redraw.
        /// </summary>
        private static void Write(string param, Vector3 value)
        {
            MC_UIElement el = Element(param);
            value = new Vector3(MC_Ed2Rows.Round(value.x), MC_Ed2Rows.Round(value.y), MC_Ed2Rows.Round(value.z));
            if (el != null)
            {
                el.DataToAsset(value);
                MC_UIData d = el as MC_UIData;
                if (d != null) d.Redraw();
            }
            else
                MC_AssetHandler._instance.DataToAsset(param, value, -1, Target >= 2 ? Target - 2 : -1);
        }

        private static Vector2 Screen2(Camera cam, Vector3 world)
        {
            // The depth component is dropped; only the screen x and y are kept.
            Vector3 p = cam.WorldToScreenPoint(world);
            return new Vector2(p.x, p.y);
        }

        // --------------------------------------------------------------
        // Per frame
        // --------------------------------------------------------------

        public static void Tick(bool editing, UnitBlueprint bp, bool testing)
        {
            // This is cleared first so that every early return leaves Draw with nothing to paint.
            valid = false;
            if (Mode == 0 || !editing || bp == null || testing)
            {
                EndDrag();
                return;
            }

            try
            {
                Camera cam = ViewCamera();
                // Re-resolved every frame while dragging, otherwise ten
                // times a second.
                if (cam != null && (active != -2 || Time.unscaledTime >= nextResolve))
                {
                    // The throttle runs on unscaled time, so it keeps working when game time is
                    // paused or slowed.
                    nextResolve = Time.unscaledTime + 0.1f;
                    cachedOk = Resolve(bp, out cachedWorld, out cachedAxes);
                }
                Vector3 world = cachedWorld;
                Vector3[] axes = cachedAxes;
                // On failure, nextResolve is reset so the next frame tries again at once rather
                // than waiting a tenth of a second.
                if (cam == null || !cachedOk || axes == null)
                {
                    cachedOk = false;
                    nextResolve = 0f;
                    EndDrag();
                    return;
                }

                origin = Screen2(cam, world);
                for (int i = 0; i < 3; i++)
                {
                    // Screen direction and pixels per world unit, each for
                    // its own axis. A near-zero screen axis (looking
                    // straight down it) falls back to a fixed direction.
                    Vector2 d = Screen2(cam, world + axes[i] * 0.25f) - origin;
                    // For example, if a quarter-unit step projects to 20 pixels, ppu is 80; the
                    // floor of 6 bounds the world step per pixel in Drag.
                    float ppu = Mathf.Max(6f, d.magnitude / 0.25f);
                    // A projected length below 1.5 pixels means the view is nearly along the axis,
                    // so a fixed direction stands in.
                    Vector2 dir = d.magnitude >= 1.5f ? d.normalized
                        : i == 0 ? Vector2.right : i == 1 ? Vector2.up : new Vector2(0.7f, 0.7f);
                    handles[i] = new Handle { dir = dir, tip = origin + dir * Reach, pixelsPerUnit = ppu };
                }
                valid = true;

                Vector2 mouse = Input.mousePosition;
                // A press starts a drag only when none is active, and BeginDrag may still find
                // nothing under the mouse.
                if (Input.GetMouseButtonDown(0) && active == -2) BeginDrag(mouse);
                if (active != -2)
                {
                    if (Input.GetMouseButton(0)) Drag(mouse, bp);
                    else EndDrag();
                }
            }
            catch (Exception e)
            {
                // Any exception ends the drag and switches the gizmo off, so a fault does not
                // repeat every frame.
                MC_Debug.Caught("gizmo", e);
                EndDrag();
                Mode = 0;
            }
        }

        private static void BeginDrag(Vector2 mouse)
        {
            int which = -2;
            // The overall-size cube only exists in SIZE mode.
            if (Mode == 3 && (mouse - origin).magnitude < Grab) which = -1;
            // Among tips within reach, the lowest axis index wins.
            for (int i = 0; i < 3 && which == -2; i++)
                if ((mouse - handles[i].tip).magnitude < Grab) which = i;
            if (which == -2) return;

            grabParam = Param(Mode == 1 ? "PositionOffset" : Mode == 2 ? "Rotation" : "Scale");
            Vector3 cur = Current(grabParam);
            // A zero scale read, such as from a failed read, becomes one, so the multiplying drag
            // has an effect.
            if (Mode == 3 && cur == Vector3.zero) cur = Vector3.one;

            active = which;
            grabMouse = mouse;
            grabValue = cur;
            grabElement = Element(grabParam);
            Dragging = true;
            // MC_Ed2Rows.BeginScrub here is paired with the single EndScrub in EndDrag.
            MC_Ed2Rows.BeginScrub();
        }

        private static void Drag(Vector2 mouse, UnitBlueprint bp)
        {
            Vector2 d = mouse - grabMouse;
            // Hold Ctrl for fine, Shift for coarse.
            float m = MC_Ed2Rows.Modifier();
            // Any modifier above 1 is capped at 3, while fine values below 1 pass through.
            if (m > 1f) m = 3f;

            Vector3 v = grabValue;
            if (active == -1)
            {
                // Mouse y grows upward, so moving up enlarges the value; for example, 90 pixels up
                // at m equal to 1 gives a factor of 1.5, and the factor never drops below 0.02.
                float f = Mathf.Max(0.02f, 1f + d.y / 180f * m);
                v = grabValue * f;
            }
            else
            {
                Handle h = handles[active];
                // Project the mouse displacement onto the handle's own
                // screen direction: the component of the drag that is
                // this axis.
                float t = Vector2.Dot(d, h.dir);
                if (Mode == 1)
                {
                    // Ctrl (m < 1) moves a tenth as far.
                    v[active] = grabValue[active] + (t / h.pixelsPerUnit) * (m < 1f ? 0.1f : 1f);
                }
                else if (Mode == 2)
                {
                    // Sideways motion across the handle turns about its axis.
                    Vector2 s = new Vector2(-h.dir.y, h.dir.x);
                    // The rate is 2.5 pixels per degree, so 25 pixels sideways turns 10 degrees;
                    // Repeat keeps the angle in 0 to 360.
                    float deg = Vector2.Dot(d, s) / 2.5f * m;
                    v[active] = Mathf.Repeat(grabValue[active] + deg, 360f);
                }
                else
                {
                    // A drag of 160 pixels along the handle doubles the value at m equal to 1, and
                    // dragging back shrinks it down to the 0.02 floor; EVEN scales all three
                    // components together.
                    float f = Mathf.Max(0.02f, 1f + t / 160f * m);
                    if (MC_Ed2Rows.UniformScale) v = grabValue * f;
                    else v[active] = grabValue[active] * f;
                }
            }
            Write(grabParam, v);
            // MC_Ed2Rows.ScrubTick is called once per written frame, between BeginScrub and
            // EndScrub.
            MC_Ed2Rows.ScrubTick();
        }

        private static void EndDrag()
        {
            // EndScrub runs only when a drag was active, so repeated calls from Tick's early
            // returns do not unbalance it.
            if (active != -2) { active = -2; MC_Ed2Rows.EndScrub(); }
            Dragging = false;
        }

        // --------------------------------------------------------------
        // Drawing, GUI space (top-left origin)
        // --------------------------------------------------------------

        private static void Line(Vector2 a, Vector2 b, Color c, float w)
        {
            // Rotates the GUI matrix about a by the segment's angle, draws a horizontal bar w
            // thick and as long as the segment, then restores the matrix.
            Matrix4x4 saved = GUI.matrix;
            GUIUtility.RotateAroundPivot(Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg, a);
            GUI.DrawTexture(new Rect(a.x, a.y - w * 0.5f, (b - a).magnitude, w), MC_EditorTools.Solid(c));
            GUI.matrix = saved;
        }

        public static void Draw(MC_EditorTools tools, float guiScale)
        {
            if (!valid || Mode == 0) return;
            float sh = Screen.height;
            // Converts screen coordinates, which start at the bottom left, into GUI space by
            // flipping y against the screen height and then dividing by the GUI scale.
            Vector2 o = new Vector2(origin.x, sh - origin.y) / guiScale;
            Color[] cols = { new Color(1f, 0.30f, 0.30f), new Color(0.35f, 1f, 0.40f), new Color(0.40f, 0.6f, 1f) };
            string[] letter = { "X", "Y", "Z" };

            for (int i = 0; i < 3; i++)
            {
                Vector2 tip = new Vector2(handles[i].tip.x, sh - handles[i].tip.y) / guiScale;
                // The grabbed handle turns yellow, while the others keep their red, green or blue
                // axis colour.
                Color c = (active == i) ? new Color(1f, 0.95f, 0.3f) : cols[i];
                // Drawn in the repaint phase only; the grabbable area is
                // blocked in every phase.
                if (Event.current.type == EventType.Repaint)
                {
                    Line(o, tip, c, 3f);
                    const float box = 12f;
                    // A black square two pixels larger is drawn under the coloured one, forming a
                    // one-pixel outline.
                    GUI.DrawTexture(new Rect(tip.x - box * 0.5f - 1f, tip.y - box * 0.5f - 1f, box + 2f, box + 2f), MC_EditorTools.Solid(Color.black));
                    GUI.DrawTexture(new Rect(tip.x - box * 0.5f, tip.y - box * 0.5f, box, box), MC_EditorTools.Solid(c));
                    GUI.Label(new Rect(tip.x + 8f, tip.y - 12f, 24f, 24f), letter[i], tools.StyleSmall);
                }
                MC_EditorTools.Block(new Rect(tip.x - Grab, tip.y - Grab, Grab * 2f, Grab * 2f));
            }

            // The overall-size cube at the centre.
            if (Event.current.type == EventType.Repaint)
                GUI.DrawTexture(new Rect(o.x - 5f, o.y - 5f, 10f, 10f), MC_EditorTools.Solid(active == -1 ? new Color(1f, 0.95f, 0.3f) : Color.white));
            // The centre is blocked in every mode, though BeginDrag grabs it only in SIZE.
            MC_EditorTools.Block(new Rect(o.x - Grab, o.y - Grab, Grab * 2f, Grab * 2f));

            // During a drag, a fixed 4000 by 2000 area is blocked, so no other GUI takes the mouse
            // until the drag ends.
            if (Dragging) MC_EditorTools.Block(new Rect(0, 0, 4000, 2000));
        }

        /// <summary>
        /// The strip along the top of the editor: mode, target, symmetry.
        /// </summary>
        public static void DrawBar(MC_EditorTools tools, UnitBlueprint bp, float x, float y)
        {
            if (Mode == 0 || bp == null) return;
            const float w = 70f, h = 36f, gap = 4f;
            int nProps = bp.m_props != null ? bp.m_props.Length : 0;
            // The two weapons plus at most eight props give up to ten buttons, matching Target
            // values 0 to 9.
            int count = 2 + Mathf.Min(nProps, 8);

            // This sums the widths of the parts: three mode buttons, their gap, the target buttons
            // at 54 each, and 140 for the toggle, so the block covers the whole strip.
            float total = 3f * (w + gap) + 24f + count * (54f) + 140f;
            float x0 = x;
            MC_EditorTools.Block(new Rect(x0 - 4, y - 4, total + 8, h + 8));

            float cx = x;
            GUIStyle on = tools.StyleButtonActive;
            // Only modes 1 to 3 are offered, so the bar cannot turn the gizmo off.
            for (int i = 1; i <= 3; i++)
            {
                if (MC_Pad.Button(new Rect(cx, y, w, h), ModeNames[i], Mode == i ? on : tools.StyleButton))
                    Mode = i;
                cx += w + gap;
            }
            cx += 20f;

            string[] sides = { "L", "R" };
            for (int i = 0; i < count; i++)
            {
                // Target 2 is labelled "P1", so prop labels count from 1 while their list index
                // counts from 0.
                string label = i < 2 ? sides[i] : "P" + (i - 1);
                if (MC_Pad.Button(new Rect(cx, y, 50f, h), label, Target == i ? on : tools.StyleButton))
                    Target = i;
                cx += 54f;
            }
            cx += 8f;

            if (Mode == 3)
            {
                if (MC_Pad.Button(new Rect(cx, y, 130f, h), MC_Ed2Rows.UniformScale ? "EVEN: ON" : "EVEN: OFF", MC_Ed2Rows.UniformScale ? on : tools.StyleButton))
                    MC_Ed2Rows.UniformScale = !MC_Ed2Rows.UniformScale;
            }
        }
    }
}
