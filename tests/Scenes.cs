using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the player does: the build list, the "ScenesManager" scene, the log kept.
static class Scenes {
    public static readonly List<string> Log = new List<string>();

    static Scenes() {
        Environment.SetEnvironmentVariable("UNITY_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-tests-" + Environment.ProcessId));
        Application.logMessageReceived += (message, trace, type) => Log.Add(message);
        System.Net.WebRequest.DefaultWebProxy = LocalServer.Nowhere;
    }

    public static void Start(string first = CCScenesManager.SceneName_ScenesManager, Action<UnityEngine.SceneManagement.Scene> build = null) {
        Host.Reset();
        Log.Clear();
        PlayerPrefs.DeleteAll();
        PaidStore.Uninstall();
        // a new run of the app: no handler of an earlier one still listens to the scene events
        foreach (var e in new[] { "BeforeSceneUnload", "AfterSceneLoad" })
            typeof(CCScenesManager).GetField(e, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        Host.RegisterScenes(CCScenesManager.SceneName_ScenesManager, CCScenesManager.SceneName_TitleScreen,
            CCScenesManager.SceneName_Garage, CCScenesManager.SceneName_Road, CCScenesManager.SceneName_Fireworks,
            CCScenesManager.SceneName_Carwash, CCScenesManager.SceneName_Pizza);
        Host.OnSceneLoad(CCScenesManager.SceneName_ScenesManager, Program.BuildScenesManager);
        if (build != null) Host.OnSceneLoad(first, build);
        Host.LoadFirstScene(first);
    }

    // boots to the title screen, the fade done
    public static CCScenesManager Boot() {
        Start();
        Host.Run(7f);
        return CCScenesManager.Instance;
    }

    // the title screen built by build: booted to through the splash, or loaded first as the editor does
    public static void StartAtTitle(Action<UnityEngine.SceneManagement.Scene> build, bool boot) {
        if (boot) {
            Start();
            Host.OnSceneLoad(CCScenesManager.SceneName_TitleScreen, build);
            Host.Run(7f);
        } else {
            Start(CCScenesManager.SceneName_TitleScreen, build);
            Host.Step();
        }
    }

    // a scene object with its tag, as the editor sets it
    public static GameObject Tag(GameObject go, string tag) { go.tag = tag; return go; }

    public static void RunUntil(Func<bool> condition, float seconds = 10f) {
        for (float t = 0; t < seconds && !condition(); t += Host.FrameTime) Host.Step();
        Assert.True(condition());
    }
}
