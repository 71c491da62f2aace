// Stand-in for the Unity engine (UnityEngine): the host's IMGUI hooks (pressing a GUI button, running the OnGUI passes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class StandIn
    {
        internal static readonly List<string> guiPresses = new List<string>();

        /// <summary>During the next OnGUI pass a GUI/GUILayout button (or toggle, toolbar cell) whose label equals <paramref name="label"/> returns true once.</summary>
        public static void PressGuiButton(string label) { if (label != null) guiPresses.Add(label); }

        internal static bool TakeGuiPress(string label)
        {
            if (label == null || guiPresses.Count == 0) return false;
            int i = guiPresses.IndexOf(label);
            if (i < 0) return false;
            guiPresses.RemoveAt(i);
            GUI.changed = true;
            return true;
        }

        /// <summary>
        /// The frame loop's OnGUI step: <paramref name="callOnGui"/> calls OnGUI on every enabled behaviour; it runs once for each
        /// IMGUI event of this frame (Layout, a KeyDown per key pressed this frame, MouseDown/MouseUp, Repaint), with
        /// Event.current set to that event. Presses not taken by the end of the pass are dropped.
        /// </summary>
        public static void RunGuiPass(Action callOnGui)
        {
            var events = new List<Event> { new Event { type = EventType.Layout } };
            EventModifiers mods = EventModifiers.None;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) mods |= EventModifiers.Shift;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) mods |= EventModifiers.Control;
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) mods |= EventModifiers.Alt;
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                if (k != KeyCode.None && Input.GetKeyDown(k) && !events.Exists(e => e.keyCode == k))
                    events.Add(new Event { type = EventType.KeyDown, keyCode = k });
            for (int b = 0; b < 3; b++)
            {
                if (Input.GetMouseButtonDown(b)) events.Add(new Event { type = EventType.MouseDown, button = b });
                if (Input.GetMouseButtonUp(b)) events.Add(new Event { type = EventType.MouseUp, button = b });
            }
            events.Add(new Event { type = EventType.Repaint });
            Vector3 mp = Input.mousePosition;
            var gp = new Vector2(mp.x, Screen.height - mp.y);
            try
            {
                foreach (Event e in events)
                {
                    e.modifiers = mods;
                    e.mousePosition = gp;
                    Event.current = e;
                    GUI.ResetState();
                    callOnGui();
                }
            }
            finally
            {
                Event.current = null;
                guiPresses.Clear();
            }
        }
    }
}
