// Stand-in for UnityEngine.SceneManagement: the loaded scenes, with the startup scene at build
// index 0. A GameObject belongs to the scene that was active when it was made; unloading a scene
// destroys its root objects. A scene loaded by Addressables has no content.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int handle;

        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => SceneManager.loaded.Contains(this);
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        internal static Scene dontDestroyOnLoad;
        private static int lastHandle;

        static SceneManager()
        {
            Reset();
        }

        public static Scene GetActiveScene()
        {
            return loaded.FirstOrDefault();
        }

        public static Scene GetSceneByName(string name)
        {
            return loaded.FirstOrDefault(s => s.name == name);
        }

        /// <summary>
        /// Destroys the roots at once and returns a finished operation; Unity unloads over later
        /// frames and refuses to unload the last loaded scene, which this stub allows.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            Scene scene = loaded.FirstOrDefault(s => s.buildIndex == sceneBuildIndex);
            if (!scene.isLoaded)
            {
                Debug.LogError($"Scene to unload is invalid: build index {sceneBuildIndex}");
                return null;
            }
            loaded.Remove(scene);
            foreach (GameObject root in Host.objects.OfType<GameObject>().Where(g => g.transform.parent == null && g.scene.Equals(scene)).ToList())
            {
                Object.Destroy(root);
            }
            return new AsyncOperation { isDone = true };
        }

        internal static Scene Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                loaded.Select(s => s.buildIndex).ToList().ForEach(index => UnloadSceneAsync(index));
            }
            var scene = new Scene { name = name, buildIndex = -1, handle = ++lastHandle };
            loaded.Add(scene);
            return scene;
        }

        internal static void Reset()
        {
            loaded.Clear();
            loaded.Add(new Scene { name = "Startup", buildIndex = 0, handle = ++lastHandle });
            dontDestroyOnLoad = new Scene { name = "DontDestroyOnLoad", buildIndex = -1, handle = ++lastHandle };
        }
    }
}
