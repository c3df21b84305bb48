// Stand-in for UnityEngine.Input (Unity is not available here): the host presses buttons and keys by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        // Names: buttons (Fire, Pause, Horizontal, Chord0..9), keys (a..z, up, down, left, right), mouse0.
        static readonly HashSet<string> held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> down = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> up = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

        internal static void SetButton(string name, bool pressed)
        {
            if (pressed) { if (held.Add(name)) down.Add(name); }
            else if (held.Remove(name)) up.Add(name);
        }

        internal static void SetAxis(string name, float value) => axes[name] = value;
        internal static void SetMouse(float x, float y) => mousePosition = new Vector3(x, y, 0);
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); EndFrame(); axes.Clear(); mousePosition = Vector3.zero; }

        public static bool GetButton(string buttonName) => held.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => up.Contains(buttonName);
        public static bool GetKeyUp(string name) => up.Contains(name);
        public static bool GetMouseButton(int button) => held.Contains("mouse" + button);
        public static bool GetMouseButtonDown(int button) => down.Contains("mouse" + button);
        public static bool GetMouseButtonUp(int button) => up.Contains("mouse" + button);

        // The value set by the host; without one, Horizontal/Vertical follow the arrow and a/d, w/s keys.
        public static float GetAxis(string axisName)
        {
            if (axes.TryGetValue(axisName, out float v) && v != 0) return v;
            // Keys give an instant -1, 0 or 1 here, while Unity smooths keyboard axes over time.
            if (string.Equals(axisName, "Horizontal", StringComparison.OrdinalIgnoreCase)) return Keys("right", "d") - Keys("left", "a");
            if (string.Equals(axisName, "Vertical", StringComparison.OrdinalIgnoreCase)) return Keys("up", "w") - Keys("down", "s");
            // Any other name returns 0 here, whereas Unity throws for an axis not defined in its
            // input settings.
            return 0;
        }

        static float Keys(string a, string b) => held.Contains(a) || held.Contains(b) ? 1 : 0;

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Always zero, unlike Unity, which reports the wheel movement.
        /// </summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static bool mousePresent => true;
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static string[] GetJoystickNames() => new string[0];
    }
}
