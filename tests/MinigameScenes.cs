using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// What the minigame scenes share: the way in from the title screen, their camera and back button, and
// touches given in world positions.
static class MinigameScenes {
    // a 1 x 1 unit sprite
    public static Sprite Square() { return UnityEngine.Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f)); }

    // boots to the title screen, then (after booted) fades into the scene that build fills; returns once the fade is done
    public static void Enter(string scene, Action<Scene> build, Action booted = null) {
        Scenes.Boot();
        booted?.Invoke();
        Firebase.Analytics.FirebaseAnalytics.Logged.Clear();
        Host.OnSceneLoad(scene, build);
        CCScenesManager.Instance.FadeAndLoadScene(scene);
        Scenes.RunUntil(() => SceneManager.GetActiveScene().name == scene && CCScenesManager.Instance.faderCanvasGroup.alpha == 0f && !CCScenesManager.Instance.isFading);
    }

    public static GameObject Root(string name, params Type[] components) {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    public static GameObject Sprite(GameObject parent, string name, Vector3 position, params Type[] components) {
        var go = Program.Child(parent, name, components);
        go.transform.localPosition = position;
        var renderer = go.GetComponent<SpriteRenderer>() ?? go.AddComponent<SpriteRenderer>();
        renderer.sprite = Square();
        return go;
    }

    // the camera, and the back button on its canvas
    public static GameObject CameraAndBackButton() {
        var root = Root("Scene");
        var camera = Program.Tag(Program.Child(root, "Main Camera"), "MainCamera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 0f, -10f);
        var canvas = Program.Child(root, "Canvas", typeof(RectTransform), typeof(Canvas));
        Program.Child(canvas, "Back", typeof(RectTransform)).AddComponent<LoadSceneOnClickCanvas>().firebaseScreenToLoadName = "garage";
        return root;
    }

    public static Vector2 Pixel(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    public static void Touch(Vector3 world, int finger = 0) { Host.Touch(finger, Pixel(world)); }

    public static void Tap(Vector3 world) {
        Touch(world);
        Host.Step(2);
        Host.Release(0);
        Host.Step();
    }

    public static void Drag(Vector3 from, Vector3 to) {
        Touch(from);
        Host.Step(2);
        Touch(to);
        Host.Run(0.1f);
        Host.Release(0);
        Host.Step();
    }

    // nothing the scene ran threw
    public static void NoExceptions() { Xunit.Assert.DoesNotContain(Scenes.Log, l => l.Contains("Exception")); }

    public static bool RoadLoaded() { return SceneManager.GetActiveScene().name == CCScenesManager.SceneName_Road; }

    public static string Logged(string name) {
        var e = Firebase.Analytics.FirebaseAnalytics.Logged.LastOrDefault(l => l.name == name);
        return e.name == null ? null : string.Join(",", e.parameters.Select(p => p.ToString()));
    }
}
