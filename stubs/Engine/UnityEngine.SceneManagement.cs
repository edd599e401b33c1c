// Stand-in for Unity's UnityEngine.SceneManagement: scenes are built by the code that the host
// registered under their names (the player does what a scene file would hold).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public bool loaded = true;
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<SceneData> scenes = new List<SceneData>();
        private static SceneData building;
        private static SceneData mainScene = new SceneData { name = "Main" };
        internal static readonly SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };

        static SceneManager() { scenes.Add(mainScene); }

        internal static SceneData SceneForNewObjects => building ?? mainScene;

        /// <summary>Registers the code that builds a scene's objects when it is loaded.</summary>
        public static void Register(string name, Action build) => builders[name] = build;

        public static int sceneCount => scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene(scenes[index]);
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name));

        /// <summary>
        /// The mode argument is ignored, so every load is added beside the scenes already open,
        /// whereas Unity's Single mode closes them first.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var scene = new SceneData { name = sceneName };
            scenes.Add(scene);
            var previous = building;
            building = scene;
            try { if (builders.TryGetValue(sceneName, out var build)) build(); }
            finally { building = previous; }
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.data == null || !scenes.Remove(scene.data)) return null;
            scene.data.loaded = false;
            foreach (var go in EngineLoop.objects.Where(g => g.transform.parent == null && g.sceneData == scene.data).ToList()) go.DestroyTree();
            return new AsyncOperation { isDone = true };
        }

        internal static void ResetScenes()
        {
            scenes.Clear();
            mainScene = new SceneData { name = "Main" };
            scenes.Add(mainScene);
        }
    }
}
