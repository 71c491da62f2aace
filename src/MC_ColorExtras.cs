/*
 * Runs a colour and material editing panel as a single persistent component, drawn with Unity's
 * immediate-mode GUI. The static entry points create the instance on demand, record the starting
 * colour, disable the scene's UI EventSystem and open the panel. While it is open, OnGUI and the
 * gamepad handler write edits into the h/s/v, alpha, glow and material-spec fields and raise a
 * dirty flag, and OnGUI queues button requests in pending fields. Update carries out those queued
 * requests and calls Commit once the left mouse button is up, which sends a preview either to a
 * caller's colour callback or to MCPickerColor._instance. Close re-enables the EventSystem and
 * either confirms or reverts. Recent colours and their glow are kept in static lists and stored in
 * PlayerPrefs as one text value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GarneNo
{
    /// <summary>
    /// Everything the vanilla colour picker does not have: a point-and-click square, live
    /// sliders, a hex field, saved recent colours, and a choice of okay or cancel.
    ///
    /// MCPickerColor decides which unit and which slot is being edited. This only works on
    /// the colour, and every change previews on the real materials.
    /// </summary>
    public class MC_ColorExtras : MonoBehaviour
    {
        /// <summary>
        /// The single panel, created by Ensure. It is static so that every static entry point
        /// reaches the same component and the same open state.
        /// </summary>
        private static MC_ColorExtras instance;
        /// <summary>
        /// Alpha is kept apart from h/s/v because the HSV conversion drops it; SetColour records it
        /// and Current puts it back.
        /// </summary>
        private float alpha = 1f;
        /// <summary>
        /// The material settings being edited. BuildSpec copies it and lays the current colour and
        /// glow over the copy, so ms itself does not hold the live colour.
        /// </summary>
        private MC_MatSpec ms = new MC_MatSpec();
        /// <summary>
        /// One scroll position per tab, indexed by tab; the five entries line up with the five
        /// TabNames.
        /// </summary>
        private readonly Vector2[] scroll = new Vector2[5];
        /// <summary>
        /// -1 means no request. Tab buttons set this during OnGUI and ApplyPending switches tabs in
        /// Update, so the GUILayout controls stay the same between the Layout and Repaint events of
        /// one frame.
        /// </summary>
        private int pendingTab = -1;
        /// <summary>
        /// Index into MC_MatSwatches.All of a swatch to delete on the next Update, or -1.
        /// </summary>
        private int pendingRemove = -1;
        /// <summary>
        /// Text of the hex field. While the field does not have focus it is rewritten from Current
        /// on every GUI pass.
        /// </summary>
        private string hexText = "";
        private string swatchName = "";
        /// <summary>
        /// Result message from the last apply-to-all, shown on the SLOT tab until the next Begin
        /// clears it.
        /// </summary>
        private string applyNote = "";
        /// <summary>
        /// Hue the square texture was last filled for. -1 lies outside the 0..1 hue range, so it
        /// forces a refill.
        /// </summary>
        private float svHue = -1f;
        /// <summary>
        /// Panel bounds in real screen pixels with a top-left origin, read by MouseOver. It is zero
        /// while closed and covers the whole screen while the eyedropper waits for a click.
        /// </summary>
        private static Rect panelScreen;
        /// <summary>
        /// Ensures the recent colours are read from PlayerPrefs once per process; it is set before
        /// reading, so a failed read is not retried.
        /// </summary>
        private static bool loaded;
        /// <summary>
        /// Clipboard for Copy and Paste. Being static, it survives between openings; Paste stays
        /// disabled while it is null.
        /// </summary>
        private static MC_MatSpec copiedSpec;

        private bool open;
        /// <summary>
        /// Hue, saturation and value in 0..1. They are the working colour, and Current turns them
        /// back into RGB.
        /// </summary>
        private float h;
        private float s;
        private float v;
        /// <summary>
        /// Glow amount, kept within 0..10 by every writer.
        /// </summary>
        private float glow;
        /// <summary>
        /// Colour the panel opened with, drawn as the "before" swatch and handed back to the
        /// callback on cancel in RGB mode.
        /// </summary>
        private Color startColor;
        private float startGlow;
        /// <summary>
        /// Selected tab index into TabNames; only changed through pendingTab.
        /// </summary>
        private int tab;
        private bool pendingEyedrop;
        private bool pendingSave;
        /// <summary>
        /// Queued apply-to-all request: 0 none, 1 this item, 2 whole unit.
        /// </summary>
        private int pendingApply;
        /// <summary>
        /// Set while the panel waits for a screen click to sample; sampling is set once the click
        /// has started the Sample coroutine.
        /// </summary>
        private bool eyedrop;
        private bool sampling;

        /// <summary>
        /// RGB mode is chosen by having a callback. In that mode the panel hides the tabs, glow and
        /// opacity, and previews go to the callback instead of the unit.
        /// </summary>
        private bool MaterialMode { get { return rgbTarget == null; } }

        /// <summary>
        /// Creates a hidden host object that is kept across scene loads. Further calls do nothing
        /// once the instance exists.
        /// </summary>
        public static void Ensure()
        {
            if (instance != null) return;
            GameObject go = new GameObject("MC_ColorPicker");
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<MC_ColorExtras>();
        }

        /// <summary>
        /// False before the first Ensure, so callers can ask without creating anything.
        /// </summary>
        public static bool IsOpen { get { return instance != null && instance.open; } }

        /// <summary>
        /// Opens the picker against any colour, rather than against a unit. Used by the team
        /// colour editor, which keeps its own list of colours and has no MCPickerColor target.
        /// </summary>
        public static void OpenRgb(Color colour, Action<Color> apply)
        {
            // Open clears rgbTarget, so the callback has to be set after it. Alpha is forced to 1
            // after Begin has copied colour.a, and glow is opened at 0 because this mode has none.
            Open(colour, 0f);
            instance.rgbTarget = apply;
            instance.alpha = 1f;
        }

        /// <summary>Opens over the slot MCPickerColor is currently editing.</summary>
        public static void Open(Color colour, float glowAmount)
        {
            Ensure();
            instance.rgbTarget = null;
            // A fresh spec, so material settings from an earlier material opening do not carry
            // into a plain colour edit.
            instance.ms = new MC_MatSpec();
            instance.Begin(colour, glowAmount);
        }

        /// <summary>Opens over the slot MCPickerColor is editing with a full material spec.</summary>
        public static void OpenMaterial(MC_MatSpec spec)
        {
            Ensure();
            instance.rgbTarget = null;
            // The caller's spec object is kept as is, not copied. Edits made to ms fields on the
            // tabs therefore change that object until UseSpec replaces ms with a clone.
            instance.ms = spec;
            instance.Begin(spec.color, spec.glow);
        }

        /// <summary>
        /// Resets all per-opening state, so flags left by the previous opening (focus, drag, queued
        /// buttons, eyedropper) cannot act on the new one.
        /// </summary>
        private void Begin(Color colour, float glowAmount)
        {
            startColor = colour;
            startGlow = glowAmount;
            SetColour(colour);
            glow = Mathf.Clamp(glowAmount, 0f, 10f);
            // Cleared after SetColour so that merely opening the panel sends no preview.
            dirty = false;
            dragging = 0;
            tab = 0;
            pendingTab = -1;
            pendingEyedrop = false;
            pendingSave = false;
            pendingRemove = -1;
            pendingApply = 0;
            eyedrop = false;
            sampling = false;
            hexFocus = false;
            nameFocus = false;
            releaseFocus = false;
            swatchRemove = false;
            applyNote = "";
            MC_MatSwatches.Load();
            open = true;
            // Done last, after open is set, so the UI underneath stops taking clicks while the
            // panel is up.
            BlockUi(true);
        }

        /// <summary>
        /// Builds a fresh object for every preview, swatch save or copy, so none of them shares an
        /// object with ms or with each other.
        /// </summary>
        private MC_MatSpec BuildSpec()
        {
            MC_MatSpec s = ms.Clone();
            s.color = Current;
            s.glow = glow;
            return s;
        }

        /// <summary>
        /// Clones the incoming spec so later edits leave the swatch or clipboard entry it came from
        /// unchanged, then resynchronises h/s/v, alpha and glow and marks the result for preview.
        /// </summary>
        private void UseSpec(MC_MatSpec spec)
        {
            ms = spec.Clone();
            SetColour(spec.color);
            glow = Mathf.Clamp(spec.glow, 0f, 10f);
            dirty = true;
        }

        /// <summary>
        /// Turns off the current EventSystem so uGUI beneath the immediate-mode panel ignores
        /// clicks, and remembers which one it was so that exactly that one is re-enabled on close.
        /// </summary>
        private void BlockUi(bool block)
        {
            if (block)
            {
                blocked = EventSystem.current;
                if (blocked != null) blocked.enabled = false;
            }
            else if (blocked != null)
            {
                blocked.enabled = true;
                blocked = null;
            }
        }

        /// <summary>
        /// Input.mousePosition has its origin at the bottom left, while panelScreen uses the GUI
        /// top-left origin, so y is flipped. On a 1080-pixel-high screen, a mouse at y 100 becomes
        /// 980.
        /// </summary>
        public static bool MouseOver()
        {
            if (!IsOpen) return false;
            Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            return panelScreen.Contains(mouse);
        }

        /// <summary>
        /// Converts RGB to HSV and keeps the alpha. For a grey the conversion gives hue 0, so the
        /// hue marker moves to the bottom.
        /// </summary>
        private void SetColour(Color c)
        {
            Color.RGBToHSV(c, out h, out s, out v);
            alpha = c.a;
        }

        /// <summary>
        /// Rebuilt from h/s/v on every read; there is no cached RGB copy to keep in step.
        /// </summary>
        private Color Current
        {
            get
            {
                Color c = Color.HSVToRGB(h, s, v);
                c.a = alpha;
                return c;
            }
        }

        private bool dirty;
        private int dragging; // 0 none, 1 square, 2 hue

        /// <summary>
        /// Does nothing while a drag is in progress, so the unit updates when the mouse is released
        /// rather than on every move. The flag is cleared before the call, so a preview that throws
        /// is logged once and not retried every frame.
        /// </summary>
        private void Commit()
        {
            if (!dirty || dragging != 0) return;
            dirty = false;
            try
            {
                if (rgbTarget != null) rgbTarget(Current);
                else MCPickerColor._instance.Preview(BuildSpec());
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("UC++ : colour preview failed: " + e.Message);
            }
        }

        /// <summary>
        /// The panel is marked closed and the EventSystem restored before any outside code runs, so
        /// an exception in the callback or in MCPickerColor still leaves the panel closed and the
        /// UI usable.
        /// </summary>
        private void Close(bool ok)
        {
            open = false;
            dragging = 0;
            eyedrop = false;
            GUI.FocusControl("");
            BlockUi(false);

            try
            {
                if (rgbTarget != null)
                {
                    // The field is cleared before the callback runs, so the instance no longer
                    // holds the callback even if it throws.
                    Action<Color> target = rgbTarget;
                    rgbTarget = null;
                    // On cancel the callback receives the starting colour, which undoes every
                    // preview it has been sent.
                    target(ok ? Current : startColor);
                    // RGB edits have no glow, so they are remembered with 0.
                    if (ok) Remember(Current, 0f);
                    return;
                }

                if (ok)
                {
                    // Previewed once more before Confirm so the last edit is included even if
                    // Commit has not run yet, as when OK is clicked while the mouse button is
                    // still down.
                    MCPickerColor._instance.Preview(BuildSpec());
                    Remember(Current, glow);
                    MCPickerColor._instance.Confirm();
                }
                else
                {
                    MCPickerColor._instance.Cancel();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("UC++ : colour picker close failed: " + e.Message);
            }
        }

        // ----------------------------------------------------------------- recent

        /// <summary>The recent colours are kept with their glow, so picking one restores both.</summary>
        public static void Remember(Color c, float glowAmount)
        {
            // Loads first so that saving the new entry does not replace a stored list that has not
            // been read yet.
            Load();
            // Runs backwards so RemoveAt does not shift entries still to be checked. It drops any
            // entry close to the same colour with the same glow, so a colour reused moves to the
            // front instead of appearing twice.
            for (int i = recent.Count - 1; i >= 0; i--)
            {
                if (Same(recent[i], c) && Mathf.Approximately(recentGlow[i], glowAmount))
                {
                    recent.RemoveAt(i);
                    recentGlow.RemoveAt(i);
                }
            }
            recent.Insert(0, c);
            recentGlow.Insert(0, glowAmount);
            // Keeps the eight newest entries. With eight already stored, inserting a new one gives
            // nine, and the entry at index 8, the oldest, is dropped.
            while (recent.Count > 8) { recent.RemoveAt(8); recentGlow.RemoveAt(8); }
            Save();
        }

        /// <summary>
        /// Compares each of the four channels within 0.004, about one step of a 0..255 channel
        /// (1/255 is about 0.0039), so colours that differ only by float rounding count as equal.
        /// </summary>
        private static bool Same(Color a, Color b)
        {
            return Mathf.Abs(a.r - b.r) < 0.004f && Mathf.Abs(a.g - b.g) < 0.004f
                && Mathf.Abs(a.b - b.b) < 0.004f && Mathf.Abs(a.a - b.a) < 0.004f;
        }

        /// <summary>
        /// Reads "r,g,b,a,glow" entries separated by semicolons. A part with other than five fields
        /// is skipped, and a number that fails to parse ends loading at that point, keeping the
        /// entries already read.
        /// </summary>
        private static void Load()
        {
            if (loaded) return;
            loaded = true;
            try
            {
                string s = PlayerPrefs.GetString("MCUC_RecentColours", "");
                if (string.IsNullOrEmpty(s)) return;
                foreach (string part in s.Split(';'))
                {
                    string[] f = part.Split(',');
                    if (f.Length != 5) continue;
                    recent.Add(new Color(F(f[0]), F(f[1]), F(f[2]), F(f[3])));
                    recentGlow.Add(F(f[4]));
                }
            }
            catch (Exception) { /* bad saved value: start empty */ }
        }

        /// <summary>
        /// Invariant culture so a decimal point is read the same way as Save wrote it, whatever the
        /// player's locale.
        /// </summary>
        private static float F(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the same format Load reads, for example "1,0,0,1,0.5" for opaque red with glow
        /// 0.5; any error leaves the stored value unchanged.
        /// </summary>
        private static void Save()
        {
            try
            {
                List<string> parts = new List<string>();
                for (int i = 0; i < recent.Count; i++)
                {
                    Color c = recent[i];
                    parts.Add(string.Join(",", new string[]
                    {
                        c.r.ToString(CultureInfo.InvariantCulture), c.g.ToString(CultureInfo.InvariantCulture),
                        c.b.ToString(CultureInfo.InvariantCulture), c.a.ToString(CultureInfo.InvariantCulture),
                        recentGlow[i].ToString(CultureInfo.InvariantCulture)
                    }));
                }
                PlayerPrefs.SetString("MCUC_RecentColours", string.Join(";", parts.ToArray()));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// GuardInput runs even while the panel is closed, because it protects text entry in the
        /// game's own UI too. Gamepad input is applied before UpdateCore so a pad change is seen by
        /// the same frame's Commit.
        /// </summary>
        private void Update()
        {
            GuardInput();
            if (open) PadControl();
            UpdateCore();
        }

        /// <summary>
        /// The left stick moves around the square, the right stick moves the hue, the D-pad
        /// left and right steps through the preset swatches and up and down changes the glow.
        ///
        /// This only writes the same h/s/v fields the pointer writes, and the same dirty flag
        /// is what drives the preview.
        /// </summary>
        private int padSwatch = -1;
        /// <summary>
        /// True while the stick was held past its dead zone on an earlier frame; used to send one
        /// preview when the stick is released.
        /// </summary>
        private bool padMoved;

        /// <summary>
        /// Returns at once when controller support is off or no device is attached, leaving mouse
        /// and keyboard as the only inputs.
        /// </summary>
        private void PadControl()
        {
            if (!MC_Controller.Enabled) return;
            InControl.InputDevice device = InControl.InputManager.IsSetup ? InControl.InputManager.ActiveDevice : null;
            if (device == null || !device.IsAttached) return;

            // Unscaled time, so stick movement keeps working when the game's time scale is 0.
            float dt = Time.unscaledDeltaTime;

            Vector2 move = device.LeftStick.Vector;
            // Dead zones: 0.04 on the squared left-stick length is a length of 0.2, and the right
            // stick needs more than 0.2 sideways.
            if (move.sqrMagnitude > 0.04f || Mathf.Abs(device.RightStick.Vector.x) > 0.2f)
            {
                // At full deflection saturation and value change by 0.6 per second, so crossing
                // the square takes about 1.7 seconds. Hue changes by 0.3 per second and wraps
                // around through Repeat instead of stopping at an end.
                s = Mathf.Clamp01(s + move.x * dt * 0.6f);
                v = Mathf.Clamp01(v + move.y * dt * 0.6f);
                h = Mathf.Repeat(h + device.RightStick.Vector.x * dt * 0.3f, 1f);
                padMoved = true;
            }
            else if (padMoved)
            {
                // Only previews when the stick comes to rest.
                padMoved = false;
                dirty = true;
            }

            if (device.DPadRight.WasPressed || device.DPadLeft.WasPressed)
            {
                // Adding Length - 1 steps back one place modulo the length. From the starting -1
                // with 16 palette entries, right gives (-1 + 1 + 16) % 16 = 0 and left gives (-1 +
                // 15 + 16) % 16 = 14.
                padSwatch = (padSwatch + (device.DPadRight.WasPressed ? 1 : Palette.Length - 1) + Palette.Length) % Palette.Length;
                Color c = Palette[padSwatch];
                // Palette colours are opaque, so the current alpha is put back before applying.
                c.a = alpha;
                SetColour(c);
                dirty = true;
            }

            // Glow is changed only in material mode, in steps of 0.5 within 0..10.
            if (rgbTarget == null && (device.DPadUp.WasPressed || device.DPadDown.WasPressed))
            {
                glow = Mathf.Clamp(glow + (device.DPadUp.WasPressed ? 0.5f : -0.5f), 0f, 10f);
                dirty = true;
            }

            // Returns after closing so no further pad input is read on a closed panel.
            if (device.Action1.WasPressed) { Close(true); return; }
            if (device.Action2.WasPressed) { Close(false); return; }
        }

        /// <summary>
        /// Puts the IME guard on the current UI input module. The module can change at any
        /// time, so this is checked every frame, not once.
        /// </summary>
        public static void GuardInput()
        {
            // Does nothing when there is no EventSystem or input module, or when the guard is
            // already installed. It fits the guard only when no other inputOverride is present,
            // reusing a guard component already on the module's object.
            EventSystem es = EventSystem.current;
            BaseInputModule standalone = es != null ? es.currentInputModule : null;
            if (standalone == null || standalone.inputOverride is MC_NoImeInput) return;

            if (standalone.inputOverride == null)
            {
                MC_NoImeInput guard = standalone.GetComponent<MC_NoImeInput>()
                    ?? standalone.gameObject.AddComponent<MC_NoImeInput>();
                standalone.inputOverride = guard;
            }
            else if (!warnedOverride)
            {
                // Warned once per process so the log is not filled every frame while the other
                // override stays in place.
                warnedOverride = true;
                UnityEngine.Debug.LogWarning("UC++ : the UI already has a custom input (" + standalone.inputOverride.GetType().Name + "); IME guard not applied");
            }
        }

        private static bool warnedOverride;

        /// <summary>
        /// Queued button actions run first so this frame's keys see their results.
        /// </summary>
        private void UpdateCore()
        {
            if (!open) return;
            ApplyPending();

            if (eyedrop)
            {
                // In eyedropper mode only Escape is handled; it cancels the pick but leaves the
                // panel open.
                if (Input.GetKeyDown(KeyCode.Escape)) eyedrop = false;
                return;
            }

            // A released left button ends any drag, which is what lets Commit send the held-back
            // preview.
            if (!Input.GetMouseButton(0))
            {
                dragging = 0;
                Commit();
            }

            // Both focus flags are refreshed during Repaint in OnGUI, so here they reflect the
            // previous frame's GUI.
            bool editingText = hexFocus || nameFocus;

            // The first Enter or Escape belongs to the field, which records the value.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // With a field focused, Escape only drops the focus, so a second press is needed
                // to cancel the panel.
                if (editingText) { releaseFocus = true; }
                else Close(false);
                return;
            }

            // Enter confirms the panel only when no text field has focus; in the hex field Enter
            // is handled by DrawLeft.
            if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && !editingText)
            {
                Close(true);
            }
        }

        /// <summary>Actions the buttons ask for, carried out once in Update.</summary>
        private void ApplyPending()
        {
            if (pendingTab >= 0) { tab = pendingTab; pendingTab = -1; }

            if (pendingEyedrop)
            {
                pendingEyedrop = false;
                eyedrop = true;
                sampling = false;
                // Dropping text focus means keys pressed while choosing a point are not typed into
                // the hex or name field.
                releaseFocus = true;
            }

            if (pendingSave)
            {
                pendingSave = false;
                // The name is passed as typed, empty included, and the field is cleared for the
                // next save.
                MC_MatSwatches.Add(swatchName, BuildSpec());
                swatchName = "";
                releaseFocus = true;
            }

            if (pendingRemove >= 0)
            {
                MC_MatSwatches.Remove(pendingRemove);
                pendingRemove = -1;
            }

            if (pendingApply != 0)
            {
                // Copied and cleared before the work runs, so a failure is reported once and not
                // repeated every frame.
                int mode = pendingApply;
                pendingApply = 0;
                try
                {
                    // Preview the spec first: the copy takes its colour from the live material.
                    dirty = false;
                    MCPickerColor._instance.Preview(BuildSpec());
                    // Mode 2 asks for the whole unit and mode 1 for the current item. The returned
                    // count fills the note; for example 3 gives "Copied to 3 other slots".
                    int n = MCPickerColor._instance.ApplyToAll(mode == 2, BuildSpec());
                    applyNote = n > 0
                        ? "Copied to " + n + " other slot" + (n == 1 ? "" : "s") + ". Cancel undoes it."
                        : "There were no other slots to copy to.";
                }
                catch (Exception e) { applyNote = "Could not copy: " + e.Message; }
            }
        }

        /// <summary>
        /// Waits for the end of the frame so the screen has been fully drawn before ReadPixels
        /// reads it. The point comes from Input.mousePosition, whose bottom-left origin matches the
        /// one ReadPixels uses, and clamping keeps the 1×1 rectangle on screen. The sampled alpha
        /// is replaced by the current one.
        /// </summary>
        private System.Collections.IEnumerator Sample(Vector2 at)
        {
            yield return new WaitForEndOfFrame();
            try
            {
                if (sampleTex == null)
                {
                    // One shared 1×1 texture without alpha, created on first use and reused for
                    // later samples.
                    sampleTex = new Texture2D(1, 1, TextureFormat.RGB24, false);
                    sampleTex.hideFlags = HideFlags.HideAndDontSave;
                }
                int x = Mathf.Clamp((int)at.x, 0, Screen.width - 1);
                int y = Mathf.Clamp((int)at.y, 0, Screen.height - 1);
                sampleTex.ReadPixels(new Rect(x, y, 1, 1), 0, 0);
                Color c = sampleTex.GetPixel(0, 0);
                c.a = alpha;
                SetColour(c);
                dirty = true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("UC++ : eyedropper failed: " + e.Message);
            }
            // Reset whether or not sampling succeeded, so a failure returns the panel to normal
            // instead of leaving it waiting.
            eyedrop = false;
            sampling = false;
        }

        private static Texture2D sampleTex;

        /// <summary>
        /// Builds a 1×1 texture used as a flat style background; it is hidden and not saved with
        /// the scene.
        /// </summary>
        private static Texture2D Solid(Color c)
        {
            Texture2D t = new Texture2D(1, 1);
            t.SetPixel(0, 0, c);
            t.Apply();
            t.hideFlags = HideFlags.HideAndDontSave;
            return t;
        }

        // ----------------------------------------------------------------- drawing

        private bool hexFocus;
        private bool nameFocus;
        private bool releaseFocus;
        private bool swatchRemove;
        private bool toonChecked;
        private bool toonOk;

        /// <summary>
        /// Checks the backgrounds and textures as well as the styles, because a destroyed texture
        /// compares equal to null while the GUIStyle holding it still exists.
        /// </summary>
        private bool StylesLost()
        {
            return box == null || box.normal.background == null || svTexture == null
                || hueTexture == null || button.normal.background == null
                || buttonOn == null || buttonOn.normal.background == null
                || input == null || input.normal.background == null
                || track.normal.background == null || thumb.normal.background == null;
        }

        private void Styles()
        {
            // Rebuilds everything whenever any one piece is missing, instead of patching single
            // styles.
            if (!StylesLost()) return;

            // Textures die with a scene change, so everything is rebuilt together.
            svHue = -1f;

            box = new GUIStyle(GUI.skin.box);
            box.normal.background = Solid(new Color(0.13f, 0.13f, 0.13f, 0.96f));

            label = new GUIStyle(GUI.skin.label) { fontSize = 18, fontStyle = FontStyle.Bold, richText = true };
            label.normal.textColor = new Color(1f, 0.92f, 0.35f);

            small = new GUIStyle(GUI.skin.label) { fontSize = 15, richText = true };
            small.normal.textColor = new Color(0.85f, 0.85f, 0.85f);

            button = new GUIStyle(GUI.skin.button) { fontSize = 15, alignment = TextAnchor.MiddleCenter };
            button.normal.background = Solid(new Color(0.26f, 0.26f, 0.26f, 1f));
            button.hover.background = Solid(new Color(0.36f, 0.36f, 0.36f, 1f));
            button.active.background = Solid(new Color(0.18f, 0.18f, 0.18f, 1f));
            button.normal.textColor = Color.white;
            button.hover.textColor = Color.white;
            button.active.textColor = Color.white;

            buttonOn = new GUIStyle(button);
            buttonOn.normal.background = Solid(new Color(0.4f, 0.34f, 0.12f, 1f));
            buttonOn.hover.background = Solid(new Color(0.5f, 0.43f, 0.16f, 1f));
            buttonOn.active.background = Solid(new Color(0.3f, 0.25f, 0.08f, 1f));
            buttonOn.normal.textColor = new Color(1f, 0.92f, 0.35f);
            buttonOn.hover.textColor = new Color(1f, 0.92f, 0.35f);
            buttonOn.active.textColor = new Color(1f, 0.92f, 0.35f);

            input = new GUIStyle(GUI.skin.textField) { fontSize = 16, alignment = TextAnchor.MiddleLeft };
            input.normal.background = Solid(new Color(0.07f, 0.07f, 0.07f, 1f));
            input.focused.background = Solid(new Color(0.1f, 0.1f, 0.14f, 1f));
            input.hover.background = input.normal.background;
            input.normal.textColor = Color.white;
            input.focused.textColor = Color.white;
            input.hover.textColor = Color.white;

            bigButton = new GUIStyle(button) { fontSize = 24, fontStyle = FontStyle.Bold };

            track = new GUIStyle { fixedHeight = 8f, margin = new RectOffset(4, 4, 10, 10) };
            track.normal.background = Solid(new Color(0.32f, 0.32f, 0.32f, 1f));

            thumb = new GUIStyle { fixedWidth = 14f, fixedHeight = 22f, margin = new RectOffset(0, 0, -7, 0) };
            thumb.normal.background = Solid(new Color(0.95f, 0.95f, 0.95f, 1f));
            thumb.hover.background = thumb.normal.background;
            thumb.active.background = Solid(new Color(1f, 0.92f, 0.35f, 1f));

            bigButton.normal.textColor = new Color(1f, 0.92f, 0.35f);
            bigButton.hover.textColor = Color.white;

            // A 1×128 strip with hue 0 at the bottom row and 1 at the top, matching the bar, where
            // the marker sits at yMax − h × height.
            hueTexture = new Texture2D(1, 128, TextureFormat.RGBA32, false);
            hueTexture.hideFlags = HideFlags.HideAndDontSave;
            hueTexture.wrapMode = TextureWrapMode.Clamp;
            for (int i = 0; i < 128; i++)
                hueTexture.SetPixel(0, i, Color.HSVToRGB(i / 127f, 1f, 1f));
            hueTexture.Apply();

            // Filled by UpdateSquare; it has to exist before the first UpdateSquare call, which is
            // why Styles runs ahead of Draw.
            svTexture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            svTexture.hideFlags = HideFlags.HideAndDontSave;
            svTexture.wrapMode = TextureWrapMode.Clamp;
        }

        /// <summary>
        /// Refills only when the hue has moved by 0.002 or more. Column x gives saturation x/63 and
        /// row y gives value y/63, with row 0 drawn at the bottom, so value 1 is at the top, as
        /// DrawRing and the drag code assume.
        /// </summary>
        private void UpdateSquare()
        {
            if (Mathf.Abs(svHue - h) < 0.002f) return;
            svHue = h;
            Color[] pixels = new Color[64 * 64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                    pixels[y * 64 + x] = Color.HSVToRGB(h, x / 63f, y / 63f);
            svTexture.SetPixels(pixels);
            svTexture.Apply();
        }

        // -------------------------------------------------------------- widgets

        private Texture2D hueTexture;
        private Texture2D svTexture;
        private GUIStyle box;
        private GUIStyle label;
        private GUIStyle small;
        private GUIStyle button;
        private GUIStyle bigButton;
        private GUIStyle buttonOn;
        private GUIStyle input;
        private GUIStyle track;
        private GUIStyle thumb;
        private Action<Color> rgbTarget;
        private EventSystem blocked;

        /// <summary>
        /// Closed panels report an empty area so MouseOver is false. GUI colours and enabled state
        /// are reset so anything left by earlier GUI code does not tint or disable the panel.
        /// </summary>
        private void OnGUI()
        {
            if (!open) { panelScreen = Rect.zero; return; }

            GUI.color = Color.white;
            GUI.backgroundColor = Color.white;
            GUI.contentColor = Color.white;
            GUI.enabled = true;
            GUI.depth = -1000;

            Styles();
            Load();

            // Layout uses a virtual screen 1080 units high and scales it by the real height. On a
            // 1440-pixel screen sf is about 1.33, so 1000 units of panel width take about 1333
            // pixels.
            float sf = Screen.height / 1080f;
            Matrix4x4 saved = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(sf, sf, 1f));
            try
            {
                float width = Screen.width / sf;

                if (eyedrop)
                {
                    panelScreen = new Rect(0, 0, Screen.width, Screen.height);
                    DrawEyedrop(width);
                    return;
                }

                // Centres a 1000×700 panel with at least 8 units of margin. With a virtual width
                // of 1920, x is 960 − 500 = 460. Below 1016 the Max keeps the upper bound at 8, so
                // the panel pins to the left edge.
                Rect r = new Rect(Mathf.Clamp(width * 0.5f - 500f, 8f, Mathf.Max(8f, width - 1000f - 8f)), 100f, 1000f, 700f);
                // Converted back to real pixels because MouseOver compares against the raw mouse
                // position.
                panelScreen = new Rect(r.x * sf, r.y * sf, r.width * sf, r.height * sf);
                Draw(r);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("UC++ : colour picker: " + e.Message);
            }
            finally { GUI.matrix = saved; }
        }

        private void Draw(Rect r)
        {
            Event e = Event.current;
            GUI.Box(r, GUIContent.none, box);

            UpdateSquare();

            // Focus is cleared only during Repaint so the Layout and Repaint passes of one frame
            // see the same focused control.
            if (releaseFocus && e.type == EventType.Repaint)
            {
                GUI.FocusControl("");
                releaseFocus = false;
            }

            float left = r.x + 20f;
            float top = r.y + 20f;
            float gap = 16f;

            Rect sq = new Rect(left, top, 380f, 380f);
            Rect bar = new Rect(sq.xMax + gap, top, 36f, 380f);

            GUI.DrawTexture(sq, svTexture, ScaleMode.StretchToFill);
            GUI.DrawTexture(bar, hueTexture, ScaleMode.StretchToFill);

            // The crosshair switches to black over bright colours (value above 0.6) to stay
            // visible.
            DrawRing(new Vector2(sq.x + s * sq.width, sq.yMax - v * sq.height), v > 0.6f ? Color.black : Color.white);
            float cy = bar.yMax - h * bar.height;
            GUI.DrawTexture(new Rect(bar.x - 4, cy - 2, bar.width + 8, 4), Texture2D.whiteTexture);

            // A press inside the square or bar picks which one is dragged; from then on moves keep
            // updating it even outside the area, because the results are clamped to 0..1.
            if (e.type == EventType.MouseDown && e.button == 0)
            {
                if (sq.Contains(e.mousePosition)) dragging = 1;
                else if (bar.Contains(e.mousePosition)) dragging = 2;
            }

            // Each drag step only marks the edit dirty. The preview waits for release, since
            // Commit refuses while dragging is non-zero.
            if (dragging != 0 && (e.type == EventType.MouseDown || e.type == EventType.MouseDrag))
            {
                if (dragging == 1)
                {
                    s = Mathf.Clamp01((e.mousePosition.x - sq.x) / sq.width);
                    v = Mathf.Clamp01((sq.yMax - e.mousePosition.y) / sq.height);
                }
                else
                {
                    h = Mathf.Clamp01((bar.yMax - e.mousePosition.y) / bar.height);
                }
                dirty = true;
                e.Use();
            }

            // rawType sees the release even after another control has used the event, so the drag
            // does not get stuck.
            if (dragging != 0 && e.rawType == EventType.MouseUp) dragging = 0;

            DrawLeft(r, sq, e);

            float rightX = bar.xMax + 24f;
            float rightW = r.xMax - rightX - 20f;
            GUILayout.BeginArea(new Rect(rightX, r.y + 16f, rightW, r.height - 32f));
            Color current = Current;
            Rect swatch = GUILayoutUtility.GetRect(rightW, 46f);
            // Left half shows the opening colour, right half the current one.
            DrawColour(new Rect(swatch.x, swatch.y, rightW * 0.5f - 4f, swatch.height), startColor);
            DrawColour(new Rect(swatch.x + rightW * 0.5f + 4f, swatch.y, rightW * 0.5f - 4f, swatch.height), current);
            GUILayout.Label("<color=#aaaaaa>before</color>                                    <color=#ffffff>" + Hex(current) + "</color>", small);

            if (MaterialMode)
            {
                GUILayout.BeginHorizontal();
                for (int t = 0; t < TabNames.Length; t++)
                {
                    if (GUILayout.Button(TabNames[t], t == tab ? buttonOn : button)) pendingTab = t;
                }
                GUILayout.EndHorizontal();
            }

            // In RGB mode the tab buttons are hidden and Begin has set tab to 0, so this stays on
            // the COLOUR scroll slot.
            scroll[tab] = GUILayout.BeginScrollView(scroll[tab], false, false);
            // RGB mode always shows the COLOUR tab, whatever tab holds.
            switch (MaterialMode ? tab : 0)
            {
                case 1: TabMaterial(); break;
                case 2: TabEffects(); break;
                case 3: TabPattern(); break;
                case 4: TabSlot(); break;
                default: TabColour(); break;
            }
            GUILayout.EndScrollView();

            GUILayout.EndArea();

            Rect okRect = new Rect(r.x + 20f, r.yMax - 130f, 205f, 56f);
            Rect noRect = new Rect(okRect.xMax + 12f, okRect.y, 205f, 56f);
            GUI.Label(new Rect(r.x + 20f, okRect.yMax + 6f, 430f, 50f), "<color=#999999>Enter = OK, Esc = Cancel. The unit updates when you let go of the mouse.</color>", small);

            // Returns after OK so the panel is not drawn any further after it has closed.
            if (GUI.Button(okRect, "OK", bigButton)) { Close(true); return; }
            if (GUI.Button(noRect, "CANCEL", bigButton)) Close(false);
        }

        private void DrawLeft(Rect r, Rect sq, Event e)
        {
            float rowY = sq.yMax + 14f;
            GUI.Label(new Rect(sq.x, rowY + 3f, 50f, 30f), "HEX", small);

            // Read before the text field is drawn, while the event still holds the key, and only
            // when the hex field has focus.
            bool enter = e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter) && GUI.GetNameOfFocusedControl() == "hex";

            // While not being typed in, the field follows Current so changes from the square,
            // sliders or swatches appear in it.
            if (!hexFocus) hexText = Hex(Current);
            GUI.SetNextControlName("hex");
            // Nine characters fit "#" plus eight hex digits.
            hexText = GUI.TextField(new Rect(sq.x + 54f, rowY, 140f, 34f), hexText, 9, input);
            if (e.type == EventType.Repaint)
            {
                bool focused = GUI.GetNameOfFocusedControl() == "hex";
                // Leaving the field applies what was typed, just as Enter does.
                if (hexFocus && !focused) ApplyHex();
                hexFocus = focused;
            }
            if (enter)
            {
                ApplyHex();
                releaseFocus = true;
                e.Use();
            }

            if (GUI.Button(new Rect(sq.x + 206f, rowY, 226f, 34f), "Pick from screen", button))
                pendingEyedrop = true;

            if (MaterialMode)
            {
                MCPickerColor unit = MCPickerColor._instance;
                string real = unit.SlotReal;
                // The real slot name is added on a second, dimmer line only when it is not empty.
                GUI.Label(new Rect(sq.x, rowY + 44f, 432f, 60f), "<color=#ffffff>" + unit.SlotFriendly + "</color>" + (real.Length > 0 ? "\n<color=#888888>" + real + "</color>" : ""), small);
            }
        }

        private void ApplyHex()
        {
            // Empty text is ignored, and a missing '#' is added, so "ff0000" becomes "#ff0000" and
            // parses as red. Text that does not parse changes nothing, and the field shows Current
            // again once it loses focus.
            string t = (hexText ?? "").Trim();
            if (t.Length == 0) return;
            if (t[0] != '#') t = "#" + t;
            Color c;
            if (ColorUtility.TryParseHtmlString(t, out c))
            {
                // Any alpha in the typed value is replaced by the current alpha, which is edited
                // only with the opacity slider.
                c.a = alpha;
                SetColour(c);
                dirty = true;
            }
        }

        private void Note(string text)
        {
            GUILayout.Label("<color=#999999>" + text + "</color>", small);
        }

        /// <summary>
        /// The toon case relies on toonOk, which stays false until the MATERIAL tab has been drawn
        /// once.
        /// </summary>
        private string ShaderNote()
        {
            switch (ms.shader)
            {
                case 1: return "The standard lit shader.";
                case 2: return toonOk ? "Cel shading with a rim light (EFFECTS). Opaque; no pattern or texture." : "The toon shader is missing.";
                case 3: return "Shows its colour at full brightness, ignoring lights.";
                case 4: return "Lit and see-through. Use Opacity on COLOUR.";
                default: return "The creator's own shader.";
            }
        }

        /// <summary>
        /// Each RGB slider rebuilds the colour from Current, changes one channel and converts back
        /// through SetColour, so h/s/v remain the stored form.
        /// </summary>
        private void TabColour()
        {
            Color c = Current;
            Slider("RED", c.r, 255f, v2 => { Color x = Current; x.r = v2; SetColour(x); });
            Slider("GREEN", c.g, 255f, v2 => { Color x = Current; x.g = v2; SetColour(x); });
            Slider("BLUE", c.b, 255f, v2 => { Color x = Current; x.b = v2; SetColour(x); });

            if (MaterialMode)
            {
                GUI.enabled = ms.shader != 2;
                // Values within 0.02 of either end snap to exactly 0 or 1. The slider is disabled
                // for shader 2, whose note calls it opaque.
                Slider("OPACITY", alpha, 100f, v2 => { alpha = v2 > 0.98f ? 1f : (v2 < 0.02f ? 0f : v2); });
                GUI.enabled = true;
                Note(ms.shader == 2 ? "The toon shader is opaque. Pick another shader on MATERIAL for opacity." : "Below 100 the material is drawn as transparent.");

                GUILayout.Label("GLOW  <color=#ffffff>" + glow.ToString("0.0", CultureInfo.InvariantCulture) + "</color>", label);
                float g = GUILayout.HorizontalSlider(glow, 0f, 10f, track, thumb);
                if (!Mathf.Approximately(g, glow))
                {
                    // Rounded to one decimal, so dragging to 3.47 stores 3.5.
                    glow = Mathf.Round(g * 10f) / 10f;
                    dirty = true;
                }
                GUILayout.BeginHorizontal();
                GlowButton("Off", 0f);
                GlowButton("Soft", 0.5f);
                GlowButton("Bright", 2f);
                GlowButton("Neon", 5f);
                GlowButton("Max", 10f);
                GUILayout.EndHorizontal();
            }
            else
            {
                GUILayout.Label("<color=#999999>Effect colour (no glow or opacity for this one).</color>", small);
            }

            GUILayout.Space(6f);
            Swatches(Palette, null);

            GUILayout.Label("RECENT", small);
            if (recent.Count > 0) Swatches(recent.ToArray(), recentGlow);

            GUILayout.Space(4f);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Lighter", button)) { v = Mathf.Clamp01(v + 0.1f); dirty = true; }
            if (GUILayout.Button("Darker", button)) { v = Mathf.Clamp01(v - 0.1f); dirty = true; }
            if (GUILayout.Button("Grey", button)) { s = 0f; dirty = true; }
            // Random keeps saturation in 0.5..1 and value in 0.6..1, so it avoids greys and very
            // dark results.
            if (GUILayout.Button("Random", button)) { h = UnityEngine.Random.value; s = UnityEngine.Random.Range(0.5f, 1f); v = UnityEngine.Random.Range(0.6f, 1f); dirty = true; }
            if (GUILayout.Button("Copy", button)) { copiedSpec = BuildSpec(); }
            GUI.enabled = copiedSpec != null;
            if (GUILayout.Button("Paste", button))
            {
                // In RGB mode only the copied colour is used, its alpha included; the material
                // settings are ignored.
                if (MaterialMode) UseSpec(copiedSpec);
                else { SetColour(copiedSpec.color); dirty = true; }
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            GUILayout.Space(8f);
            NamedSwatches();
        }

        /// <summary>
        /// Lists saved swatches three to a row. A click either applies the swatch or, in remove
        /// mode, queues its deletion for ApplyPending.
        /// </summary>
        private void NamedSwatches()
        {
            List<MC_MatSwatches.Swatch> all = MC_MatSwatches.All;
            GUILayout.Label("NAMED SWATCHES", small);

            GUILayout.BeginHorizontal();
            GUI.SetNextControlName("swname");
            swatchName = GUILayout.TextField(swatchName ?? "", 24, input, GUILayout.Height(30f));
            if (GUILayout.Button("Save current", button, GUILayout.Width(120f))) pendingSave = true;
            if (GUILayout.Button(swatchRemove ? "Removing..." : "Remove", swatchRemove ? buttonOn : button, GUILayout.Width(110f)))
                swatchRemove = !swatchRemove;
            GUILayout.EndHorizontal();
            // Tracked on Repaint so UpdateCore can tell that Enter and Escape belong to the name
            // field.
            if (Event.current.type == EventType.Repaint) nameFocus = GUI.GetNameOfFocusedControl() == "swname";

            for (int i = 0; i < all.Count; i += 3)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < Mathf.Min(all.Count, i + 3); j++)
                {
                    Rect row = GUILayoutUtility.GetRect(100f, 30f, GUILayout.ExpandWidth(true));
                    DrawColour(new Rect(row.x + 2, row.y + 3, 24, 24), all[j].spec.color);
                    if (GUI.Button(new Rect(row.x + 30, row.y, row.width - 32, 30), all[j].name, button))
                    {
                        // Remove mode stays on until the button is toggled again. In RGB mode the
                        // swatch colour is used with full opacity.
                        if (swatchRemove) pendingRemove = j;
                        else if (MaterialMode) UseSpec(all[j].spec);
                        else { Color c = all[j].spec.color; c.a = 1f; SetColour(c); dirty = true; }
                    }
                }
                GUILayout.EndHorizontal();
            }

            Note(all.Count == 0 ? "Type a name and press Save current. Swatches are shared by every unit." : "Click a swatch to use it. Remove deletes the next one you click.");
        }

        /// <summary>
        /// The order must match the switch in Draw (0 COLOUR to 4 SLOT) and the five scroll slots.
        /// </summary>
        private static readonly string[] TabNames = { "COLOUR", "MATERIAL", "EFFECTS", "PATTERN", "SLOT" };

        private void TabMaterial()
        {
            MCPickerColor unit = MCPickerColor._instance;
            Material mat = unit.Live;

            // Looks for the toon shader once per instance and keeps the answer.
            if (!toonChecked)
            {
                toonChecked = true;
                toonOk = MC_MatSpec.ToonShader() != null;
            }

            GUILayout.Label("PRESETS", label);
            int np = Buttons(MC_MatSpec.PresetNames, 4);
            if (np >= 0)
            {
                // The live colour and glow are stored in ms first so a preset that leaves them
                // alone keeps them. UseSpec then reloads h/s/v and glow, because presets can
                // change both.
                ms.color = Current; ms.glow = glow;
                ms.ApplyPreset(np);
                UseSpec(ms);
            }
            Note("A preset sets the shader, metal, smoothness, glow and opacity. Chrome and Gold also set the colour.");

            GUILayout.Label("SHADER", label);
            // Index 2 is passed as disabled when the toon shader is missing; -1 disables nothing.
            int sh = Choice(MC_MatSpec.ShaderNames, ms.shader, 3, toonOk ? -1 : 2);
            if (sh != ms.shader)
            {
                ms.shader = sh;
                if (sh == 4 && alpha >= 1f) alpha = 0.5f;   // a glass that isn't see-through looks like a bug
                dirty = true;
            }
            Note(ShaderNote());

            // Shaders 2 and 3 get no metal or smoothness controls.
            bool standard = ms.shader != 2 && ms.shader != 3;
            GUI.enabled = standard && MC_MatSpec.HasMetallic(mat);
            // A negative metallic means not set. The slider then shows the live material's
            // _Metallic or 0, and ms.metallic is written only when the slider is moved.
            float m = ms.metallic >= 0f ? ms.metallic : (mat != null && mat.HasProperty("_Metallic") ? mat.GetFloat("_Metallic") : 0f);
            if (Slide("METALLIC", ref m, 0f, 1f, "0.00")) ms.metallic = m;

            GUI.enabled = standard && MC_MatSpec.HasSmoothness(mat);
            // _Glossiness is used unless the material has _Smoothness but no _Glossiness.
            string smoothName = mat != null && mat.HasProperty("_Smoothness") && !mat.HasProperty("_Glossiness") ? "_Smoothness" : "_Glossiness";
            float sm = ms.smooth >= 0f ? ms.smooth : (mat != null && mat.HasProperty(smoothName) ? mat.GetFloat(smoothName) : 0.5f);
            if (Slide("SMOOTHNESS", ref sm, 0f, 1f, "0.00")) ms.smooth = sm;
            GUI.enabled = true;
            Note(standard ? (MC_MatSpec.HasMetallic(mat) ? "Metal and smoothness work with this shader." : "This shader has no metal or smoothness setting.") : "Metal and smoothness are not used by this shader.");

            GUILayout.Label("TEXTURE", label);
            // Tinting needs a slot texture, no pattern and a shader other than toon.
            GUI.enabled = unit.SlotHasTexture && ms.pattern == 0 && ms.shader != 2;
            bool tint = Check("Keep the original texture and tint it", ms.tintTexture);
            if (tint != ms.tintTexture) { ms.tintTexture = tint; dirty = true; }
            GUI.enabled = true;
            Note(unit.SlotHasTexture ? "Off: a flat colour replaces the texture. On: the texture stays and the colour tints it." : "This slot has no texture.");

            GUILayout.Space(6f);
            if (GUILayout.Button("Reset material settings", button))
            {
                // Negative metallic and smoothness return both to not set, so the sliders show the
                // material's own values again.
                ms.shader = 0; ms.metallic = -1f; ms.smooth = -1f; ms.tintTexture = false;
                dirty = true;
            }
        }

        /// <summary>
        /// Rim and outline controls are disabled unless the toon shader is picked; animation stays
        /// available.
        /// </summary>
        private void TabEffects()
        {
            bool toon = ms.shader == 2;

            GUILayout.Label("RIM LIGHT", label);
            GUI.enabled = toon;
            Color rim = ms.rim;
            // MiniColour leaves the alpha unchanged, and the rim alpha is driven by the AMOUNT
            // slider instead. When that slider is not moved, the stored alpha is put back.
            bool rimChanged = MiniColour("Rim colour", ref rim);
            float ra = ms.rim.a;
            if (Slide("AMOUNT", ref ra, 0f, 1f, "0.00")) { rim.a = ra; rimChanged = true; }
            else rim.a = ms.rim.a;
            if (rimChanged) { ms.rim = rim; dirty = true; }
            float width = ms.rimWidth;
            if (Slide("WIDTH", ref width, 0f, 1f, "0.00")) ms.rimWidth = width;

            GUILayout.Label("OUTLINE (experimental)", label);
            Color oc = ms.outline;
            if (MiniColour("Outline colour", ref oc)) { ms.outline = oc; dirty = true; }
            float ow = ms.outlineWidth;
            if (Slide("WIDTH", ref ow, 0f, 2f, "0.00")) ms.outlineWidth = ow;
            GUI.enabled = true;
            Note(toon ? "The outline is made for the mod's own models; on a unit's mesh it can look rough. 0 is off." : "Rim and outline need the UCPP Toon shader (MATERIAL).");

            GUILayout.Space(6f);
            GUILayout.Label("ANIMATION", label);
            // No animation choice is disabled; speed is disabled while the animation is 0.
            int an = Choice(MC_MatSpec.AnimNames, ms.anim, 4, -1);
            if (an != ms.anim) { ms.anim = an; dirty = true; }
            GUI.enabled = ms.anim != 0;
            float speed = ms.animSpeed;
            if (Slide("SPEED", ref speed, 0.1f, 5f, "0.0")) ms.animSpeed = speed;
            GUI.enabled = true;
            Note("Pulse glow brightens and dims the glow, Rainbow cycles the colour, Flicker jitters the brightness. Plays on the unit in battle too.");
        }

        private void TabPattern()
        {
            // Disabled for the toon shader, whose reason is given in the trailing note.
            bool usable = ms.shader != 2;   // the toon shader keeps its own texture
            GUI.enabled = usable;

            GUILayout.Label("PATTERN", label);
            int pn = Choice(MC_MatSpec.PatternNames, ms.pattern, 5, -1);
            if (pn != ms.pattern) { ms.pattern = pn; dirty = true; }

            GUI.enabled = usable && ms.pattern != 0;
            float sc = ms.patternScale;
            if (Slide("SCALE", ref sc, 1f, 16f, "0.0")) ms.patternScale = sc;
            Color c2 = ms.color2;
            if (MiniColour("Second colour", ref c2)) { ms.color2 = c2; dirty = true; }
            GUI.enabled = true;
            Note(usable ? "The pattern replaces the texture. The main colour is its first colour; scale is how many times it repeats over the part." : "The toon shader can't show a pattern. Pick another shader on MATERIAL.");
        }

        private void TabSlot()
        {
            // ---------------------------------------------------- team colour
            GUILayout.Label("TEAM COLOUR", label);
            // Shown as a percentage and stored rounded to whole percent, so a slider at 37.6
            // stores 0.38.
            float team = ms.teamStrength * 100f;
            GUI.enabled = ms.pattern == 0;   // a pattern is drawn from its own colours
            if (Slide("STRENGTH", ref team, 0f, 100f, "0")) ms.teamStrength = Mathf.Round(team) / 100f;
            GUI.enabled = true;
            Note("How much of the unit's team colour (red or blue) is mixed into this slot. 0 keeps the colour you picked.");

            GUILayout.Space(6f);
            GUILayout.Label("VISIBILITY", label);
            bool hidden = Check("Hide this slot", ms.hidden);
            if (hidden != ms.hidden) { ms.hidden = hidden; dirty = true; }
            Note("A hidden slot is not drawn in the editor or in battle. Its real material is kept.");

            GUILayout.Space(6f);
            GUILayout.Label("APPLY TO ALL", label);
            MCPickerColor unit = MCPickerColor._instance;
            GUILayout.BeginHorizontal();
            // Each button is enabled only when MCPickerColor reports the copy is possible; the
            // click is carried out later by ApplyPending.
            GUI.enabled = unit.CanApplyItem;
            if (GUILayout.Button("This item", button)) pendingApply = 1;
            GUI.enabled = unit.CanApplyUnit;
            if (GUILayout.Button("Whole unit", button)) pendingApply = 2;
            GUI.enabled = true;
            GUILayout.EndHorizontal();
            Note(applyNote.Length > 0 ? applyNote : "Copies this slot's colour and material settings to the other slots of the item, or of the body, clothes and weapons. Cancel undoes it.");

            GUILayout.Space(6f);
            GUILayout.Label("NAMES", label);
            Note("Slot: " + unit.SlotFriendly + (unit.SlotReal.Length > 0 ? "  (" + unit.SlotReal + ")" : "") + ". Only the display is friendly; the real name is what is saved.");
        }

        /// <summary>
        /// Returns true and marks the edit dirty only when the slider moved by more than 0.05% of
        /// its range (0.0075 for a 1..16 range), so float jitter from an untouched slider is
        /// ignored. The number beside it still shows the previous value on this pass.
        /// </summary>
        private bool Slide(string name, ref float value, float min, float max, string format)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(name, small, GUILayout.Width(110f));
            float f = GUILayout.HorizontalSlider(value, min, max, track, thumb, GUILayout.ExpandWidth(true));
            GUILayout.Label("<color=#ffffff>" + value.ToString(format, CultureInfo.InvariantCulture) + "</color>", small, GUILayout.Width(52f));
            GUILayout.EndHorizontal();
            if (Mathf.Abs(f - value) > (max - min) * 0.0005f)
            {
                value = f;
                dirty = true;
                return true;
            }
            return false;
        }

        private bool Check(string text, bool value)
        {
            // A button drawn as a checkbox; clicking returns the opposite of the current value.
            return GUILayout.Button((value ? "[x]  " : "[  ]  ") + text, value ? buttonOn : button) ? !value : value;
        }

        /// <summary>
        /// Returns the clicked index, or the current selection when nothing was clicked. The
        /// disabled index is greyed out, and the outer GUI.enabled is restored after it.
        /// </summary>
        private int Choice(string[] names, int selected, int perRow, int disabled)
        {
            int picked = selected;
            for (int i = 0; i < names.Length; i += perRow)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < Mathf.Min(names.Length, i + perRow); j++)
                {
                    bool was = GUI.enabled;
                    if (j == disabled) GUI.enabled = false;
                    if (GUILayout.Button(names[j], j == selected ? buttonOn : button)) picked = j;
                    GUI.enabled = was;
                }
                GUILayout.EndHorizontal();
            }
            return picked;
        }

        private int Buttons(string[] names, int perRow)
        {
            // -1 means no button was clicked on this pass.
            int picked = -1;
            for (int i = 0; i < names.Length; i += perRow)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < Mathf.Min(names.Length, i + perRow); j++)
                    if (GUILayout.Button(names[j], button)) picked = j;
                GUILayout.EndHorizontal();
            }
            return picked;
        }

        /// <summary>A colour with its swatches, for a second or third colour.</summary>
        private bool MiniColour(string name, ref Color c)
        {
            bool changed = false;
            GUILayout.BeginHorizontal();
            GUILayout.Label(name, small, GUILayout.Width(130f));
            // Main, White, Black and the palette squares all keep the colour's existing alpha.
            DrawColour(GUILayoutUtility.GetRect(60f, 26f, GUILayout.Width(60f), GUILayout.Height(26f)), c);
            if (GUILayout.Button("Main", button, GUILayout.Width(64f)))
            {
                Color m = Current;
                c = new Color(m.r, m.g, m.b, c.a);
                changed = true;
            }
            if (GUILayout.Button("White", button, GUILayout.Width(64f))) { c = new Color(1, 1, 1, c.a); changed = true; }
            if (GUILayout.Button("Black", button, GUILayout.Width(64f))) { c = new Color(0, 0, 0, c.a); changed = true; }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            for (int i = 0; i < Palette.Length; i++)
            {
                Rect row = GUILayoutUtility.GetRect(24f, 24f, GUILayout.Width(24f), GUILayout.Height(24f));
                DrawColour(new Rect(row.x + 1, row.y + 1, row.width - 2, row.height - 2), Palette[i]);
                if (GUI.Button(row, GUIContent.none, GUIStyle.none))
                {
                    c = new Color(Palette[i].r, Palette[i].g, Palette[i].b, c.a);
                    changed = true;
                }
            }
            GUILayout.EndHorizontal();
            return changed;
        }

        /// <summary>
        /// Draws nothing while a sample is in progress, so a second click cannot start another
        /// coroutine.
        /// </summary>
        private void DrawEyedrop(float width)
        {
            Event e = Event.current;
            if (sampling) return;

            GUI.Box(new Rect(width * 0.5f - 320f, 16f, 640f, 48f), "Click the unit to copy the colour you see. Esc cancels.", box);

            if (e.type == EventType.MouseDown && e.button == 0)
            {
                sampling = true;
                e.Use();
                // Uses Input.mousePosition, not the event position, because the event position is
                // in scaled GUI coordinates with a top-left origin, while the sampler needs screen
                // pixels with a bottom-left origin.
                StartCoroutine(Sample((Vector2)Input.mousePosition));
            }
        }

        /// <summary>
        /// The slider works in 0..1 and the label shows value × display rounded, so 0.2 on a 255
        /// scale shows 51. The setter runs only when the slider moved by more than 0.0005.
        /// </summary>
        private void Slider(string name, float value, float display, Action<float> set)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(name, small, GUILayout.Width(90f));
            float f = GUILayout.HorizontalSlider(value, 0f, 1f, track, thumb, GUILayout.ExpandWidth(true));
            GUILayout.Label("<color=#ffffff>" + Mathf.RoundToInt(value * display) + "</color>", small, GUILayout.Width(44f));
            GUILayout.EndHorizontal();
            if (Mathf.Abs(f - value) > 0.0005f) { set(f); dirty = true; }
        }

        private void GlowButton(string text, float value)
        {
            if (GUILayout.Button(text, button)) { glow = value; dirty = true; }
        }

        /// <summary>
        /// Draws eight swatches per row. Palette swatches (no glow list) take the current alpha,
        /// while recent swatches restore their saved alpha and glow, guarded against a glow list
        /// shorter than the colours.
        /// </summary>
        private void Swatches(Color[] colours, List<float> glows)
        {
            for (int i = 0; i < colours.Length; i += 8)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < Mathf.Min(colours.Length, i + 8); j++)
                {
                    Rect row = GUILayoutUtility.GetRect(34f, 34f, GUILayout.Width(34f), GUILayout.Height(34f));
                    DrawColour(new Rect(row.x + 2, row.y + 2, row.width - 4, row.height - 4), colours[j]);
                    if (GUI.Button(row, GUIContent.none, GUIStyle.none))
                    {
                        Color c = colours[j];
                        if (glows == null) c.a = alpha;
                        SetColour(c);
                        if (glows != null && j < glows.Count) glow = glows[j];
                        dirty = true;
                    }
                }
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Drawn fully opaque so translucent colours remain easy to see in swatches.
        /// </summary>
        private static void DrawColour(Rect rect, Color c)
        {
            Color was = GUI.color;
            GUI.color = new Color(c.r, c.g, c.b, 1f);
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            GUI.color = was;
        }

        /// <summary>
        /// Draws a 16-unit cross of two 3-unit bars centred on the point.
        /// </summary>
        private static void DrawRing(Vector2 centre, Color c)
        {
            Color was = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(new Rect(centre.x - 8, centre.y - 1.5f, 16, 3), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(centre.x - 1.5f, centre.y - 8, 3, 16), Texture2D.whiteTexture);
            GUI.color = was;
        }

        /// <summary>
        /// Converts through Color32, rounding each channel to 0..255, and leaves out alpha, so
        /// opaque red gives "#FF0000".
        /// </summary>
        private static string Hex(Color c)
        {
            Color32 c32 = c;
            return "#" + c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
        }

        /// <summary>
        /// Sixteen preset colours: two rows in the swatch grid, one row of small squares in
        /// MiniColour, and the D-pad cycle.
        /// </summary>
        private static readonly Color[] Palette = new Color[]
        {
            new Color(0.85f, 0.12f, 0.12f), new Color(0.15f, 0.35f, 0.90f), new Color(1.00f, 0.82f, 0.20f),
            new Color(0.20f, 0.75f, 0.25f), new Color(0.60f, 0.25f, 0.85f), new Color(1.00f, 0.50f, 0.10f),
            new Color(0.20f, 0.85f, 0.90f), new Color(1.00f, 0.45f, 0.75f), new Color(1.00f, 1.00f, 1.00f),
            new Color(0.60f, 0.60f, 0.60f), new Color(0.25f, 0.25f, 0.25f), new Color(0.05f, 0.05f, 0.05f),
            new Color(0.45f, 0.28f, 0.15f), new Color(0.95f, 0.85f, 0.65f), new Color(0.75f, 0.75f, 0.80f),
            new Color(0.83f, 0.69f, 0.22f), // gold
        };

        // Recent colours and their glow, shared between sessions.
        private static readonly List<Color> recent = new List<Color>();
        /// <summary>
        /// Glow for the entry at the same index in recent; Remember and Load add and remove both
        /// lists together.
        /// </summary>
        private static readonly List<float> recentGlow = new List<float>();
    }
}
