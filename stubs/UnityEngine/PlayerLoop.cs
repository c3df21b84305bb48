// Stand-in for Unity's player loop: frames, MonoBehaviour messages and end-of-frame destruction (Unity is not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static event Action onFrameStart;
        internal static event Action onReset;
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();  // creation order
        static readonly List<(Object obj, double time)> pendingDestroy = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // One frame: time advances, Start for behaviours not yet started, Update for active enabled behaviours,
        // then due destroys, audio playback and input edges.
        public static void RunFrame()
        {
            Time.Advance();
            onFrameStart?.Invoke();
            int count = behaviours.Count;  // behaviours added during the frame wait for the next; none leave before DestroyDue
            for (int i = 0; i < count; i++) if (behaviours[i].live && !behaviours[i].started) Start(behaviours[i]);
            for (int i = 0; i < count; i++)
            {
                var b = behaviours[i];
                if (!b.live) continue;
                if (!b.started) { Start(b); if (!b.live) continue; }
                Send(b, "Update");
            }
            DestroyDue();
            AudioSource.Tick(Time.unscaledDeltaTime);
            Input.EndFrame();
        }

        static void Start(MonoBehaviour b) { b.started = true; Send(b, "Start"); }

        // Destroys every scene object at once (no messages) and resets the engine's state.
        public static void ResetWorld()
        {
            foreach (var g in GameObject.scene) g.Discard();
            GameObject.scene.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            Camera.cameras.Clear();
            AudioSource.playing.Clear();
            Time.Reset();
            Input.Reset();
            Screen.SetSize(1280, 720);
            Screen.fullScreen = false;
            Application.quitRequested = false;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Debug.unityLogger.logEnabled = true;
            PlayerPrefs.Unload();
            onReset?.Invoke();
        }

        // OnApplicationFocus(focus) then OnApplicationPause(!focus) to active enabled behaviours.
        internal static void SendFocus(bool focus)
        {
            foreach (var b in behaviours.ToArray()) if (b.live) Send(b, "OnApplicationFocus", focus);
            foreach (var b in behaviours.ToArray()) if (b.live) Send(b, "OnApplicationPause", !focus);
        }

        internal static void QueueDestroy(Object obj, float delay) => pendingDestroy.Add((obj, Time.timeAsDouble + delay));

        // Also destroys, in the same frame, what OnDisable/OnDestroy destroyed with no delay; then drops the destroyed
        // from the scene and behaviour lists, one pass each.
        static void DestroyDue()
        {
            List<(Object obj, double time)> due;
            bool killed = false;
            while (pendingDestroy.Count > 0 && (due = pendingDestroy.FindAll(p => p.time <= Time.timeAsDouble)).Count > 0)
            {
                pendingDestroy.RemoveAll(p => p.time <= Time.timeAsDouble);
                foreach (var p in due) Kill(p.obj);
                killed = true;
            }
            if (!killed) return;
            GameObject.scene.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void Kill(Object obj)
        {
            if (obj is GameObject g) g.Kill();
            else if (obj is Component c) c.Kill();
            else obj.destroyed = true;
        }

        // Calls the named message if the behaviour's class declares it; exceptions are reported, as Unity does.
        internal static void Send(MonoBehaviour b, string message, object arg = null)
        {
            var type = b.GetType();
            int count = arg == null ? 0 : 1;
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == count);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try { method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, count == 0 ? null : new[] { arg }, null); }
            catch (Exception e) { Console.Error.WriteLine(e.GetType().FullName + " in " + type.Name + "." + message + ": " + e); }
        }
    }
}
