// Stand-in for Unity's host services: Time, Input (fed by EngineHost), Screen, Application, PlayerPrefs (kept in a
// file under persistentDataPath), Debug (standard error), SystemInfo and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float fixedDeltaTime = 0.02f;

        internal static void Reset()
        {
            deltaTime = 0f;
            time = 0f;
        }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
        }
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public class Gyroscope
    {
        public bool enabled;

        public Quaternion attitude
        {
            get { return enabled ? EngineHost.gyroAttitude : Quaternion.identity; }
        }
    }

    public static class Input
    {
        static Vector2[] fed = new Vector2[0];
        static Touch[] current = new Touch[0];
        static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static readonly Gyroscope gyro = new Gyroscope();

        internal static void Reset()
        {
            fed = new Vector2[0];
            current = new Touch[0];
            keysNext.Clear();
            keysDown.Clear();
            gyro.enabled = false;
        }

        internal static void SetTouches(Vector2[] positions)
        {
            fed = positions ?? new Vector2[0];
        }

        internal static void PressKey(KeyCode key)
        {
            keysNext.Add(key);
        }

        internal static void NextFrame()
        {
            current = Array.ConvertAll(fed, p => new Touch { position = p });
            keysDown.Clear();
            keysDown.UnionWith(keysNext);
            keysNext.Clear();
        }

        public static int touchCount { get { return current.Length; } }

        public static Touch[] touches { get { return (Touch[])current.Clone(); } }

        public static Touch GetTouch(int index)
        {
            return current[index];
        }

        public static Vector3 mousePosition
        {
            get { return current.Length > 0 ? (Vector3)current[0].position : Vector3.zero; }
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && current.Length > 0;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKeyDown(string name)
        {
            // An unknown key name gives false here, while Unity throws an ArgumentException for
            // it.
            return Enum.TryParse(name, true, out KeyCode key) && keysDown.Contains(key);
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get { return EngineHost.screenWidth; } }
        public static int height { get { return EngineHost.screenHeight; } }
        /// <summary>
        /// Always 0 here; Unity reports the display's DPI and gives 0 only when it cannot tell it.
        /// </summary>
        public static float dpi { get { return 0f; } }
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
        public static bool fullScreen;
        public static int sleepTimeout = SleepTimeout.SystemSetting;

        internal static void Reset()
        {
            orientation = ScreenOrientation.Portrait;
            fullScreen = false;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed values here; in Unity these come from the project's player settings.
        /// </summary>
        public static string companyName { get { return "DefaultCompany"; } }
        public static string productName { get { return "ToursViewer"; } }
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate = -1;

        public static string persistentDataPath
        {
            get
            {
                string path = EngineHost.persistentDataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    ".config", "unity3d", companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return EngineHost.streamingAssetsPath ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static void Quit()
        {
            EngineHost.quit = true;
        }

        // Nothing is rendered here: the screenshot is a blank 1x1 PNG.
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(filename, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "prefs"); }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        internal static void Drop()
        {
            values = null;
        }

        /// <summary>
        /// Every Set here writes the whole file to disk at once, while Unity keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string v) && v.StartsWith("i:") ? int.Parse(v.Substring(2)) : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "i:" + value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out string v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, "s:" + value);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class SystemInfo
    {
        public static bool supportsGyroscope { get { return EngineHost.supportsGyroscope; } }
        /// <summary>
        /// Fixed value here; Unity reports the graphics device's limit.
        /// </summary>
        public static int maxTextureSize { get { return 4096; } }
    }

    public static class Resources
    {
        /// <summary>
        /// Only game objects and their components are searched here; Unity's version also returns
        /// loaded assets such as textures and meshes.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in EngineHost.AllObjects())
            {
                if (go is T g) list.Add(g);
                foreach (Component c in go.components)
                {
                    if (c is T t) list.Add(t);
                }
            }
            return list.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here: the returned operation only stands for the request, while
            // Unity frees the assets no longer referenced.
            return new AsyncOperation();
        }
    }
}
