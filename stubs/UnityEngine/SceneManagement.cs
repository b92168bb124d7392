// Stand-in for UnityEngine.SceneManagement: LoadScene destroys the scene's objects (not the
// DontDestroyOnLoad ones), makes the name the active scene and runs what the host's part
// registered for it. A load asked for during a frame happens at the end of that frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> buildOrder = new List<string>();
        static Scene active = new Scene { name = "", buildIndex = -1 };
        static string pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The host's part registers what a scene name builds (the scene file's objects).</summary>
        public static void Register(string name, Action build)
        {
            builders[name] = build;
            if (!buildOrder.Contains(name)) buildOrder.Add(name);
        }

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName)
        {
            pending = sceneName;
            if (!EngineLoop.inFrame) LoadPending();
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            foreach (GameObject go in GameObject.sceneObjects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
                EngineLoop.DestroyNow(go);
            active = new Scene { name = name, buildIndex = buildOrder.IndexOf(name) };
            builders.TryGetValue(name, out Action build);
            EngineLoop.BuildScene(build ?? (() => { }));
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            builders.Clear(); buildOrder.Clear(); pending = null; sceneLoaded = null;
            active = new Scene { name = "", buildIndex = -1 };
        }
    }
}
