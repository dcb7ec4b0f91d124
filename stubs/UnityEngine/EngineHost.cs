// Stand-in for the Unity player loop: the host API (for the player and the tests only) that has no counterpart
// in Unity: a fresh world, loading a scene built in code, running frames in real time, feeding touches, keys
// and the gyroscope, and the device's settings. Also the life cycle of behaviours (Awake, OnEnable, Start,
// Update, OnDisable, OnDestroy) in hierarchy order, Invoke, coroutines and Destroy.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal sealed class PendingInvoke
        {
            public MonoBehaviour owner;
            public string methodName;
            public float due;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        internal static readonly List<string> pendingSceneLoads = new List<string>();
        internal static int suspended;
        internal static int frameCount;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrameTime = -1;

        // Settings of the device (host API).
        public static bool quit;
        public static bool supportsGyroscope;
        public static int screenWidth = 750, screenHeight = 1334;
        public static Quaternion gyroAttitude = Quaternion.identity;
        public static string persistentDataPath;
        public static string streamingAssetsPath;

        static partial void ResetParts();

        // A new, empty world: every object gone at once, settings back to their defaults.
        public static void Reset()
        {
            foreach (GameObject go in AllObjects())
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            roots.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            pendingStart.Clear();
            pendingSceneLoads.Clear();
            suspended = 0;
            frameCount = 0;
            lastFrameTime = -1;
            quit = false;
            supportsGyroscope = false;
            screenWidth = 750;
            screenHeight = 1334;
            gyroAttitude = Quaternion.identity;
            persistentDataPath = null;
            streamingAssetsPath = null;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Application.targetFrameRate = -1;
            PlayerPrefs.Drop();
            SceneManager.Reset();
            ResetParts();
        }

        // Objects made between BeginScene and LoadScene form the scene: none of their scripts runs before LoadScene.
        public static void BeginScene()
        {
            suspended++;
        }

        public static void LoadScene()
        {
            suspended = 0;
            foreach (GameObject go in roots.ToArray()) Refresh(go);
            SceneManager.RaiseSceneLoaded();
        }

        // Fingers on the screen from the next frame on, until set again (none: no touch).
        public static void SetTouches(params Vector2[] positions)
        {
            Input.SetTouches(positions);
        }

        // The key is down during the next frame.
        public static void PressKey(KeyCode key)
        {
            Input.PressKey(key);
        }

        public static void Run(float seconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds && !quit) Frame();
        }

        public static void Frame()
        {
            // With targetFrameRate unset (-1), this stub paces frames at 60 a second; Unity
            // instead uses the platform's default rate.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double now = clock.Elapsed.TotalSeconds;
            if (lastFrameTime >= 0)
            {
                double wait = lastFrameTime + 1.0 / fps - now;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                now = clock.Elapsed.TotalSeconds;
            }
            float delta = lastFrameTime < 0 ? 1f / fps : (float)Math.Min(now - lastFrameTime, 1.0 / 3.0);
            lastFrameTime = now;
            frameCount++;
            Time.Advance(delta);
            Input.NextFrame();

            foreach (Behaviour b in pendingStart.ToArray())
            {
                if (!b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    pendingStart.Remove(b);
                    Call(b, "Start");
                }
            }
            // Of the per-frame messages, Frame itself sends only Start and Update here; Unity also
            // sends FixedUpdate and LateUpdate each frame.
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "Update");
            }
            foreach (PendingInvoke i in invokes.ToArray())
            {
                if (i.due <= Time.time && invokes.Remove(i) && !i.owner.destroyed)
                {
                    MethodInfo m = FindMethod(i.owner.GetType(), i.methodName);
                    if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.methodName + " couldn't be called.");
                    else Call(i.owner, m);
                }
            }
            RunCoroutines(false);
            RunCoroutines(true);
            foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
            foreach (string scene in pendingSceneLoads.ToArray())
            {
                pendingSceneLoads.Remove(scene);
                foreach (GameObject go in roots.ToArray())
                {
                    if (!go.keepOnLoad) DestroyNow(go);
                }
                SceneManager.RaiseSceneLoaded(scene);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.Stop();
                else if (c.Ready(endOfFrame)) c.Step();
            }
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject root in roots.ToArray()) Collect(root.transform, list);
            return list;
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform c in t.children) Collect(c, list);
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in AllObjects())
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour mb) list.Add(mb);
                }
            }
            return list;
        }

        // Brings the life cycle of an object and its children in line with their active state.
        internal static void Refresh(GameObject go)
        {
            if (suspended > 0 || go.destroyed) return;
            foreach (Component c in go.components.ToArray()) RefreshComponent(c);
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void RefreshComponent(Component c)
        {
            if (suspended > 0 || c.destroyed || !(c is Behaviour b)) return;
            bool active = c.gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            bool wanted = active && b.enabledFlag && !b.destroyed;
            if (wanted && !b.onEnableCalled)
            {
                b.onEnableCalled = true;
                if (!b.started && !pendingStart.Contains(b)) pendingStart.Add(b);
                Call(b, "OnEnable");
            }
            else if (!wanted && b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Call(b, "OnDisable");
            }
            if (!active)
            {
                foreach (Coroutine co in coroutines.ToArray())
                {
                    if (co.owner == (object)b) co.Stop();
                }
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyNow(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
                go.destroyed = true;
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is Behaviour b)
                {
                    if (b.onEnableCalled)
                    {
                        b.onEnableCalled = false;
                        Call(b, "OnDisable");
                    }
                    if (b.awoken) Call(b, "OnDestroy");
                    invokes.RemoveAll(i => i.owner == (object)b);
                    foreach (Coroutine co in coroutines.ToArray())
                    {
                        if (co.owner == (object)b) co.Stop();
                    }
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        // A method of that name with no parameters (or only optional ones), of any visibility, on the type or a base.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && Array.TrueForAll(m.GetParameters(), p => p.IsOptional))
                    {
                        found = m;
                        break;
                    }
                }
            }
            methodCache[key] = found;
            return found;
        }

        static void Call(Behaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m != null) Call(b, m);
        }

        static void Call(Behaviour b, MethodInfo m)
        {
            try
            {
                object[] args = Array.ConvertAll(m.GetParameters(), p => p.DefaultValue);
                m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
