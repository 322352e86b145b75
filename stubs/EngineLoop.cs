// Stand-in for the Unity player loop, which the example and the tests drive one frame at a time:
// it advances unscaled time, applies the keys of that frame, calls Update on every enabled
// MonoBehaviour, then OnGUI once per event (Layout, each queued mouse event, Repaint), and keeps
// what GUI drew during Repaint.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>One texture (by name, Texture set) or "text" drawn, its rect on screen and the GUI colour.</summary>
    public readonly struct Drawn
    {
        public readonly string What;
        public readonly Texture Texture;
        public readonly Rect Rect;
        public readonly Color Color;
        public Drawn(string what, Texture texture, Rect rect, Color color) { What = what; Texture = texture; Rect = rect; Color = color; }
    }

    public static class EngineLoop
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>(), Up = new HashSet<KeyCode>();
        private static readonly List<(KeyCode Key, bool Pressed)> PendingKeys = new List<(KeyCode, bool)>();
        private static readonly List<Event> PendingMouse = new List<Event>();

        /// <summary>What GUI drew during the last frame's Repaint.</summary>
        public static readonly List<Drawn> Drawn = new List<Drawn>();

        /// <summary>The mouse on screen, in GUI pixels from the top-left corner.</summary>
        public static Vector2 MousePosition { get; set; }

        public static void Press(KeyCode key) => PendingKeys.Add((key, true));
        public static void Release(KeyCode key) => PendingKeys.Add((key, false));

        /// <summary>Left button down and up at a screen point, both in the next frame.</summary>
        public static void Click(Vector2 at)
        {
            MousePosition = at;
            PendingMouse.Add(new Event { type = EventType.MouseDown, button = 0 });
            PendingMouse.Add(new Event { type = EventType.MouseUp, button = 0 });
        }

        public static void Frame(float deltaTime = 0.1f)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Down.Clear();
            Up.Clear();
            foreach (var (key, pressed) in PendingKeys)
            {
                if (pressed && Held.Add(key)) Down.Add(key);
                else if (!pressed && Held.Remove(key)) Up.Add(key);
            }
            PendingKeys.Clear();

            foreach (var behaviour in Behaviours()) Call(behaviour, "Update");

            Drawn.Clear();
            var events = new List<Event> { new Event { type = EventType.Layout } };
            events.AddRange(PendingMouse);
            events.Add(new Event { type = EventType.Repaint });
            PendingMouse.Clear();
            foreach (var e in events)
            {
                e.screenMouse = MousePosition;
                Event.current = e;
                foreach (var behaviour in Behaviours())
                {
                    GUIUtility.LastControlID = 0;
                    GUI.matrix = Matrix4x4.identity;
                    GUI.color = Color.white;
                    Call(behaviour, "OnGUI");
                }
            }
            Event.current = null;
        }

        /// <summary>Runs frames until the given seconds of unscaled time have passed.</summary>
        public static void Run(float seconds, float deltaTime = 0.1f)
        {
            for (float t = 0f; t < seconds - 0.0001f; t += deltaTime) Frame(deltaTime);
        }

        /// <summary>An empty scene at time 0, with the screen, cursor and input back to their defaults.</summary>
        public static void Reset()
        {
            GameObject.Live.Clear();
            Time.unscaledTime = Time.unscaledDeltaTime = 0f;
            Held.Clear(); Down.Clear(); Up.Clear();
            PendingKeys.Clear(); PendingMouse.Clear(); Drawn.Clear();
            MousePosition = Vector2.zero;
            GUIUtility.hotControl = 0;
            Cursor.visible = true;
            Screen.width = 1920;
            Screen.height = 1080;
            SceneManager.LoadScene("Main");
        }

        private static List<MonoBehaviour> Behaviours() => GameObject.Live.Where(go => go.activeSelf)
            .SelectMany(go => go.Components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();

        // Unity finds its messages by name, private ones included.
        internal static void Call(Component component, string message)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                ((Action)Delegate.CreateDelegate(typeof(Action), component, method))();
                return;
            }
        }
    }
}
