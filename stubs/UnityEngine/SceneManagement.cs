// Stand-in for Unity's UnityEngine.SceneManagement: the loaded scene's root objects, sceneLoaded, and
// LoadSceneAsync (scenes are art: a loaded scene brings no objects here; the objects not kept by
// DontDestroyOnLoad go at the end of the frame).
using System;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }

        // Every root object of the world, DontDestroyOnLoad ones included, in the order they were made.
        public GameObject[] GetRootGameObjects()
        {
            // Unlike Unity, which keeps DontDestroyOnLoad objects in a scene of their own, this
            // also returns them.
            return EngineHost.roots.ToArray();
        }
    }

    public static class SceneManager
    {
        static string activeName = "Main";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return new Scene { name = activeName };
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            EngineHost.pendingSceneLoads.Add(sceneName);
            return new AsyncOperation();
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            activeName = "Main";
        }

        internal static void RaiseSceneLoaded(string sceneName = null)
        {
            if (sceneName != null) activeName = sceneName;
            try
            {
                sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
