// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): named scenes from the
// driver's build list, Single and Additive loads (sync and async), unload, active scene, loaded/unloaded
// events. A loaded scene is empty unless the driver's builder puts objects in it.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        internal SceneData Data { get { return data; } }
        public string name { get { return data?.name; } }
        public int buildIndex { get { return data?.buildIndex ?? -1; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public bool IsValid() { return data != null; }
        public GameObject[] GetRootGameObjects() { return data?.roots.Where(g => !g.destroyed).ToArray() ?? new GameObject[0]; }
        public override bool Equals(object o) { return o is Scene s && s.data == data; }
        public override int GetHashCode() { return data?.GetHashCode() ?? 0; }
    }

    public static class SceneManager {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return Host.scenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(Host.activeScene); }
        public static Scene GetSceneAt(int index) { return new Scene(Host.scenes[index]); }
        public static Scene GetSceneByName(string name) { return new Scene(Host.scenes.FirstOrDefault(s => s.name == name)); }
        public static Scene GetSceneByBuildIndex(int index) { return new Scene(Host.scenes.FirstOrDefault(s => s.buildIndex == index)); }
        public static bool SetActiveScene(Scene scene) {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            Host.activeScene = scene.Data;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Host.Queue(() => Load(Check(sceneName), mode, null)); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }
        /// <summary>
        /// Unlike Unity, where the mode defaults to Single, this string overload has no default and
        /// needs the mode given.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            var op = new AsyncOperation();
            Check(sceneName);
            Action step = null;
            step = () => { if (op.allowSceneActivation) Load(sceneName, mode, op); else Host.Queue(step); };
            Host.Queue(step);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return Unload(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return Unload(GetSceneByBuildIndex(sceneBuildIndex)); }

        static string NameOf(int index) {
            if (index < 0 || index >= Host.buildList.Count) throw new ArgumentException("Scene with build index " + index + " is not in the build list");
            return Host.buildList[index];
        }
        static string Check(string name) {
            // A name missing from the build list throws here, at the LoadSceneAsync call or when
            // the queued LoadScene action runs; Unity instead logs this error, and its
            // LoadSceneAsync returns null.
            if (!Host.buildList.Contains(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            return name;
        }

        internal static void Load(string name, LoadSceneMode mode, AsyncOperation op) {
            if (mode == LoadSceneMode.Single)
                foreach (var s in Host.scenes.ToArray()) UnloadNow(s);
            var data = Host.LoadNow(name);
            if (mode == LoadSceneMode.Single || Host.activeScene == null) Host.activeScene = data;
            sceneLoaded?.Invoke(new Scene(data), mode);
            op?.SetDone();
        }

        static AsyncOperation Unload(Scene scene) {
            if (!scene.isLoaded || Host.scenes.Count < 2) return null;
            var op = new AsyncOperation();
            Host.Queue(() => { UnloadNow(scene.Data); op.SetDone(); });
            return op;
        }

        static void UnloadNow(SceneData s) {
            Host.UnloadNow(s);
            sceneUnloaded?.Invoke(new Scene(s));
        }
    }
}
