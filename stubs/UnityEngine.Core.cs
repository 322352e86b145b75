// Stand-in for UnityEngine's object model and globals (Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour, ScriptableObject, Camera, Resources, Application, Screen, Cursor, Time,
// Input, SceneManagement): only the members ChestFinder uses. AddComponent calls Awake at once,
// FindObjectsByType returns the live components of a type, and Camera projects in perspective.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, Escape, F6 }
    public enum FindObjectsSortMode { None }
    public enum HideFlags { None, HideAndDontSave = 61 }
    public enum SystemLanguage { English, Portuguese }

    public class Object
    {
        // Every object made, scene or asset, for Resources.FindObjectsOfTypeAll.
        internal static readonly List<Object> All = new List<Object>();
        private string _name = "";

        public Object() { All.Add(this); }

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.Live.SelectMany(go => go.Components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        // The scene: GameObjects made since the last EngineLoop.Reset.
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            Live.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = Attach(new T());
            if (activeSelf) EngineLoop.Call(component, "Awake");
            return component;
        }

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeSelf;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object { }

    /// <summary>Looks along +Z from its position, with a vertical field of view.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The first enabled camera of the scene.</summary>
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.isActiveAndEnabled);

        /// <summary>Pixels from the bottom-left corner; z is the depth, negative behind the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var d = world - transform.position;
            float focal = Screen.height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector3(Screen.width / 2f + d.x / d.z * focal, Screen.height / 2f + d.y / d.z * focal, d.z);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityPersistentData");
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => EngineLoop.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => EngineLoop.Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => EngineLoop.Up.Contains(key);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene _active = new Scene { name = "Main" };
        public static Scene GetActiveScene() => _active;
        /// <summary>Makes the named scene the active one at once; the objects already made stay.</summary>
        public static void LoadScene(string sceneName) => _active = new Scene { name = sceneName };
    }
}
