using InControl;
using UnityEngine;

namespace GarneNo
{
    /// <summary>
    /// The gamepad driver behind Editor/ControllerSupport. It reads the pad through InControl and
    /// drives MC_Pad over the editor's IMGUI panels: the d-pad or left stick moves the focus, A
    /// presses, B goes back or closes, X / Y undo and save (edit) or new and edit (lists), LB / RB
    /// page, the right stick scrolls or else turns the preview, the triggers zoom. The mouse or
    /// keyboard takes over again as soon as either is used; during a test fight or arena run the
    /// game keeps the pad and B stops the fight.
    /// </summary>
    public class MC_Controller : MonoBehaviour
    {
        static MC_Controller instance;
        static bool padActive;

        int heldDir = -1;
        float nextRepeat;
        Vector3 lastMouse;

        /// <summary>The setting is on.</summary>
        public static bool Enabled
        {
            get { return MC_CombatHooks.ControllerSupport != null && MC_CombatHooks.ControllerSupport.Value; }
        }

        /// <summary>True while the pad drives the editor's panels; the game's own UI then ignores the pad.</summary>
        public static bool PadDriving { get { return Enabled && padActive && MC_Pad.Overlay; } }

        public static void Ensure()
        {
            if (instance != null) return;
            GameObject host = new GameObject("MC_Controller");
            DontDestroyOnLoad(host);
            instance = host.AddComponent<MC_Controller>();
        }

        void Update()
        {
            if (!Enabled)
            {
                if (padActive) { padActive = false; MC_Pad.Clear(); }
                return;
            }
            InputDevice dev = InputManager.IsSetup ? InputManager.ActiveDevice : null;
            bool attached = dev != null && dev.IsAttached;
            int dir = attached ? Direction(dev) : -1;
            bool a = attached && dev.Action1.WasPressed, b = attached && dev.Action2.WasPressed;
            bool x = attached && dev.Action3.WasPressed, y = attached && dev.Action4.WasPressed;
            bool lb = attached && dev.LeftBumper.WasPressed, rb = attached && dev.RightBumper.WasPressed;
            Vector2 stick = attached ? dev.RightStick.Vector : Vector2.zero;
            float zoom = attached ? dev.RightTrigger.Value - dev.LeftTrigger.Value : 0f;
            bool pad = dir >= 0 || a || b || x || y || lb || rb || stick.sqrMagnitude > 0.04f || Mathf.Abs(zoom) > 0.1f;

            // The mouse or the keyboard takes over.
            bool mouse = (Input.mousePosition - lastMouse).sqrMagnitude > 4f || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1);
            lastMouse = Input.mousePosition;
            if (pad) padActive = true;
            else if (mouse || Input.anyKeyDown) padActive = false;

            MC_EditorTools tools = MC_EditorTools.Instance;
            if (tools != null && (tools.testRunning || tools.arenaRunning))
            {
                // The fight keeps the pad; B stops it.
                MC_Pad.Refresh(false);
                if (b) { tools.CancelBalance(); tools.CancelArena(true); tools.StopTest(true); }
                return;
            }

            MC_Pad.Refresh(padActive);
            if (!padActive || !attached) return;

            if (dir >= 0 || a)
            {
                if (!MC_Pad.Overlay)
                {
                    // The first step lands on the control nearest the last focus, or the middle of the screen.
                    Vector2 from = MC_Pad.FocusCentre != Vector2.zero ? MC_Pad.FocusCentre : new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                    MC_Pad.Enter(from);
                }
                else if (a) MC_Pad.Press();
                // Left off a page hands the pad back to the game's own UI.
                else if (MC_Pad.Move(dir) < 0) MC_Pad.Idle();
            }
            if (b) MC_Pad.Back(0);
            if (lb) MC_Pad.Page(-1);
            if (rb) MC_Pad.Page(1);
            if ((x || y) && MC_EditorTools.EditorVisible)
            {
                ModeType mode = MCCreatorController._instance.CurrentMode;
                if (GarneNo.Helpers.MC_HelperFunctions.IsEditMode(mode)) { if (x) MC_Undo.Undo(); else MCCreator._instance.ButtonClickDoneEditing(null); }
                else if (mode.ToString().StartsWith("HOME_")) { if (x) MCCreator._instance.ButtonClickNew(null); else MCCreator._instance.ButtonClickEdit(null); }
            }
            // Stick up scrolls up, up to 900 px a second; where nothing scrolls, the stick turns the
            // preview, up to 120 degrees a second.
            float dt = Time.unscaledDeltaTime;
            bool scrolled = Mathf.Abs(stick.y) > 0.2f && MC_Pad.Scroll(-stick.y * 900f * dt);
            MCModelViewer viewer = MCModelViewer._instance;
            if (viewer != null && !scrolled && stick.sqrMagnitude > 0.04f) viewer.OrbitView(stick.x * 120f * dt, stick.y * 60f * dt);
            // The right trigger zooms in, the left out.
            if (viewer != null && Mathf.Abs(zoom) > 0.1f) viewer.ZoomView(zoom * 0.2f * dt);
        }

        /// <summary>0 up, 1 down, 2 left, 3 right, or -1: a d-pad press, or the left stick held, which repeats.</summary>
        int Direction(InputDevice dev)
        {
            if (dev.DPadUp.WasPressed) return Held(0, 0.4f);
            if (dev.DPadDown.WasPressed) return Held(1, 0.4f);
            if (dev.DPadLeft.WasPressed) return Held(2, 0.4f);
            if (dev.DPadRight.WasPressed) return Held(3, 0.4f);
            Vector2 v = dev.LeftStick.Vector;
            if (dev.DPad.Vector.sqrMagnitude > 0.25f) v = dev.DPad.Vector;
            if (v.sqrMagnitude < 0.25f) { heldDir = -1; return -1; }
            int d = Mathf.Abs(v.y) >= Mathf.Abs(v.x) ? (v.y > 0f ? 0 : 1) : (v.x < 0f ? 2 : 3);
            if (d != heldDir) return Held(d, 0.4f);
            // Held: steps again after 0.4 s, then every 0.12 s.
            if (Time.unscaledTime < nextRepeat) return -1;
            return Held(d, 0.12f);
        }

        int Held(int d, float wait)
        {
            heldDir = d;
            nextRepeat = Time.unscaledTime + wait;
            return d;
        }
    }
}
