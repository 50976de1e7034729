// Stand-in for the game engine's player loop (UnityEngine): the frame loop with Awake, Start,
// Update and OnGUI, the fixed frame time, input set by the host, the screen and camera, scene
// loading and quitting. EngineHost is the stand-in's own entry point for the host program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static int deferAwake;
        static string sceneToLoad;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Builds the named scene; set by the host.</summary>
        public static Action<string> SceneBuilder;
        public static bool QuitRequested { get; private set; }
        public static string CurrentScene { get; private set; }

        /// <summary>A tween or a delayed call is still running.</summary>
        public static bool Pending => LeanTween.Count > 0 || MovementEffects.Timing.Count > 0;

        /// <summary>Destroys everything, resets time and input, and builds the scene.</summary>
        public static void Start(string scene)
        {
            foreach (var go in objects.ToList()) DestroyNow(go);
            LeanTween.Clear();
            MovementEffects.Timing.Clear();
            Input.Clear();
            Time.time = 0f;
            QuitRequested = false;
            Load(scene);
        }

        internal static void RequestLoad(string scene) => sceneToLoad = scene;
        internal static void Quit() => QuitRequested = true;

        static void Load(string scene)
        {
            CurrentScene = scene;
            deferAwake++;
            SceneBuilder(scene);
            deferAwake--;
            foreach (var go in objects.ToList()) AwakeAll(go);
        }

        /// <summary>Marks an object and its children as a prefab: it never runs, its copies do.</summary>
        public static void Prefab(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.prefab = true;
                objects.Remove(t.gameObject);
            }
        }

        public static IEnumerable<T> FindAll<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

        internal static void AwakeAll(GameObject go)
        {
            if (deferAwake > 0 || go.prefab || !go.activeInHierarchy) return;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>())
            {
                if (mb.awoken || mb.destroyed) continue;
                mb.awoken = true;
                Call(mb, "Awake");
            }
        }

        static void Call(MonoBehaviour mb, string name)
        {
            var key = (mb.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (Type t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                // As in the engine, an exception in one script is logged and the frame goes on.
                Console.Error.WriteLine(e.InnerException);
            }
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        /// <summary>One frame: Start, Update, tweens and delayed calls, OnGUI, destruction, scene load.</summary>
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            Input.BeginFrame();
            var behaviours = objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in behaviours)
            {
                if (mb.awoken && !mb.started && Live(mb))
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            foreach (var mb in behaviours)
                if (mb.started && Live(mb)) Call(mb, "Update");
            LeanTween.Update();
            MovementEffects.Timing.Update();
            GUI.BeginFrame();
            // OnGUI runs once per behaviour per frame here; Unity can call it several times a
            // frame, once for each GUI event such as layout and repaint.
            foreach (var mb in behaviours)
            {
                if (mb.started && Live(mb))
                {
                    GUI.BeginCall();
                    Call(mb, "OnGUI");
                }
            }
            EndFrame();
            Input.EndFrame();
        }

        static void EndFrame()
        {
            foreach (var obj in toDestroy.ToList())
            {
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c && !(c is Transform))
                {
                    c.destroyed = true;
                    c.gameObject?.components.Remove(c);
                }
                else obj.destroyed = true;
            }
            toDestroy.Clear();
            if (sceneToLoad == null) return;
            foreach (var go in objects.Where(o => o.transform.parent == null && !o.keep).ToList()) DestroyNow(go);
            string scene = sceneToLoad;
            sceneToLoad = null;
            Load(scene);
        }

        static void DestroyNow(GameObject go)
        {
            go.transform.SetParent(null);
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.destroyed = true;
                foreach (var c in t.gameObject.components) c.destroyed = true;
                objects.Remove(t.gameObject);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Fixed at one thirtieth of a second, and Time.time advances by exactly that each frame;
        /// in Unity both follow the real frame time.
        /// </summary>
        public static float deltaTime => 1f / 30f;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1200 by 800 here; Unity reports the actual window or display size.
        /// </summary>
        public static int width => 1200;
        public static int height => 800;
    }

    public enum KeyCode { Tab, Escape, Space, I }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly bool[] held = new bool[3], wasHeld = new bool[3], requested = new bool[3];

        /// <summary>
        /// Settable so the host can place the mouse; in Unity it is read-only and follows the
        /// pointer.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>The host presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key) => keys.Add(key);

        /// <summary>The host sets an axis for the next frame.</summary>
        public static void SetAxis(string axis, float value) => axes[axis] = value;

        /// <summary>The host holds or releases a mouse button from the next frame on.</summary>
        public static void SetMouseButton(int button, bool down) => requested[button] = down;

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// True only in the frame the host pressed the key, the same as GetKeyDown; Unity's GetKey
        /// stays true for every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// Gives the host's value for that frame only and 0 otherwise, with no smoothing; Unity's
        /// axes from the input manager can ease toward their target.
        /// </summary>
        public static float GetAxis(string axis) => axes.TryGetValue(axis, out var v) ? v : 0f;
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => held[button] && !wasHeld[button];
        public static bool GetMouseButtonUp(int button) => !held[button] && wasHeld[button];

        internal static void BeginFrame()
        {
            for (int i = 0; i < 3; i++)
            {
                wasHeld[i] = held[i];
                held[i] = requested[i];
            }
        }

        internal static void EndFrame()
        {
            keys.Clear();
            axes.Clear();
        }

        internal static void Clear()
        {
            EndFrame();
            Array.Clear(held);
            Array.Clear(wasHeld);
            Array.Clear(requested);
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// Only raises a flag for the host to read; Unity closes the built player.
        /// </summary>
        public static void Quit() => EngineHost.Quit();
    }

    /// <summary>A perspective camera on the whole screen.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        float TanHalf => Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
        static float Aspect => Screen.width / (float)Screen.height;

        public Ray ScreenPointToRay(Vector3 p)
        {
            float nx = p.x / Screen.width * 2f - 1f, ny = p.y / Screen.height * 2f - 1f;
            var local = new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float nx = local.x / (local.z * TanHalf * Aspect), ny = local.y / (local.z * TanHalf);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene is loaded at the end of the frame.</summary>
        public static void LoadScene(string name) => EngineHost.RequestLoad(name);
    }
}
