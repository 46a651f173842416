// The start: loads the first scene, "ScenesManager", as the engine would from its scene file (the
// CCScenesManager with what its serialized fields name, and the managers the other scenes expect
// to find alive), registers the build list, then runs the player loop for the given seconds of
// game time. The log is printed as it comes.
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
    static void Main(string[] args) {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10f;
        // the code's own online check (System.Net.WebClient) goes where the web stand-in goes, not to the host it names
        System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(Environment.GetEnvironmentVariable("UNITY_STUB_WEB_BASE") ?? "http://127.0.0.1:8080");
        Host.RegisterScenes(CCScenesManager.SceneName_ScenesManager, CCScenesManager.SceneName_TitleScreen,
            CCScenesManager.SceneName_Garage, CCScenesManager.SceneName_Road, CCScenesManager.SceneName_Fireworks,
            CCScenesManager.SceneName_Carwash, CCScenesManager.SceneName_Pizza);
        Host.OnSceneLoad(CCScenesManager.SceneName_ScenesManager, BuildScenesManager);
        SceneManager.sceneLoaded += (scene, mode) => Debug.Log("Scene loaded: " + scene.name + " (" + mode + ")");
        SceneManager.sceneUnloaded += scene => Debug.Log("Scene unloaded: " + scene.name);
        SceneManager.activeSceneChanged += (from, to) => Debug.Log("Active scene: " + to.name);
        Host.LoadFirstScene(CCScenesManager.SceneName_ScenesManager);
        Host.Run(seconds);
        Debug.Log("Active scene after " + seconds + " s: " + SceneManager.GetActiveScene().name);
    }

    // The scene's objects are made inactive, given their serialized values, then woken together.
    public static void BuildScenesManager(Scene scene) {
        var root = new GameObject("ScenesManager");
        root.SetActive(false);
        var manager = root.AddComponent<CCScenesManager>();
        manager.faderCanvasGroup = Child(root, "Fader", typeof(RectTransform)).AddComponent<CanvasGroup>();
        Set(manager, "cam", Child(root, "Camera").AddComponent<Camera>());
        var splash = Child(root, "Splashscreen", typeof(RectTransform)).AddComponent<SplashscreenAnim>();
        splash.splashscreenGroup = splash.gameObject.AddComponent<CanvasGroup>();
        Set(manager, "splashScreen", splash);
        var loading = Child(root, "Loading", typeof(RectTransform)).AddComponent<CanvasGroup>();
        Child(loading.gameObject, "Bump", typeof(RectTransform)).AddComponent<UIBump>();
        Set(manager, "loadingAnimation", loading);
        foreach (var type in new[] { typeof(DebugManager), typeof(SaveParams), typeof(SoundManager), typeof(FirebaseManager),
            typeof(XMLSerializationManager), typeof(CompleteProject.Purchaser), typeof(ELLEDEX.IAP.IAPManager), typeof(PNJManager) })
            Child(root, type.Name).AddComponent(type);
        var debug = root.GetComponentInChildren<DebugManager>(true);
        debug.logDebugMessages = debug.logTweenMessages = debug.logFirebaseEvents = true;
        // the trucks PNJManager draws from: one, with a cover
        var truck = (PNJ)RuntimeHelpers.GetUninitializedObject(typeof(PNJ));
        truck.carName = "Truck";
        truck.carSize = 1.3f;
        truck.hasCache = true;
        root.GetComponentInChildren<PNJManager>(true).pnjs = new[] { truck };
        root.SetActive(true);
    }

    public static GameObject Child(GameObject parent, string name, params Type[] components) {
        // parented first, so its components wake with the parent's and not before
        var go = new GameObject(name, Array.FindAll(components, typeof(Transform).IsAssignableFrom));
        go.transform.SetParent(parent.transform, false);
        foreach (var type in components) if (!typeof(Transform).IsAssignableFrom(type)) go.AddComponent(type);
        return go;
    }

    public static void Set(object target, string field, object value) {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
