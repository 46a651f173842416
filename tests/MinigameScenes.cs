using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

// What the minigame scenes share: the way in from the road, their camera and back button, and touches
// given in world positions.
static class MinigameScenes {
    // a 1 x 1 unit sprite
    public static Sprite Square() { return UnityEngine.Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f)); }

    // loads the road as the garage would, then (after onRoad) enters the scene that build fills as the road's camera
    // does; returns once the fade is done
    public static void Enter(string scene, Action<Scene> build, Action onRoad = null) {
        RoadScene.Load();
        onRoad?.Invoke();
        Firebase.Analytics.FirebaseAnalytics.Logged.Clear();
        Host.OnSceneLoad(scene, build);
        UnityEngine.Object.FindObjectOfType<FollowCamera>().LoadLevel(scene);
        RoadScene.Reach(scene);
    }

    // the cars the game instantiates from Resources: a body wearing the disguises, stripes and a cabin
    // painted by them, wheels on motors, the drive input, a tool and an arm
    public static void RegisterCars() {
        SaveParams.Instance.carNames = new[] { "Digger", "Crane", "Drill", "Bulldozer" };
        for (int id = 0; id < 4; id++) {
            int carID = id;
            Host.RegisterAsset("Prefabs/Drivables/" + SaveParams.Instance.carNames[id], Host.Asset(() => {
                var car = new GameObject(SaveParams.Instance.carNames[carID], typeof(Rigidbody2D));
                car.GetComponent<Rigidbody2D>().gravityScale = 0f;
                var movement = car.AddComponent<WheelJointCarMovement>();
                movement.carID = carID;
                var body = Program.Child(car, "Body", typeof(SpriteRenderer), typeof(PolygonCollider2D));
                body.transform.localScale = new Vector3(3f, 1.5f, 1f);
                body.AddComponent<CarDisguise>().disguises = Enumerable.Range(0, 6).Select(i => Square()).ToArray();
                var stripes = Program.Child(car, "Stripes", typeof(SpriteRenderer)).AddComponent<CarDisguise>();
                stripes.changeDisguise = false;
                stripes.changeColors11 = true;
                stripes.colors = Enumerable.Range(0, 6).Select(i => new Color11 { color1 = new Color32((byte)i, 0, 0, 255) }).ToArray();
                var cabin = Program.Child(car, "Cabin", typeof(SpriteRenderer)).AddComponent<CarDisguise>();
                cabin.changeDisguise = false;
                cabin.changeColors5 = true;
                cabin.colors5 = Enumerable.Range(0, 6).Select(i => new Color5 { color5 = new Color32(0, (byte)i, 0, 255) }).ToArray();
                RoadScene.Wheels(car);
                Program.Child(car, "Input", typeof(MoveCarInput));
                movement.toolTransform = Program.Child(car, "Tool").transform;
                movement.additionalToolTransform = Program.Child(car, "Arm").transform;
                return car;
            }));
        }
    }

    // a scene root, made inactive until its objects hold their values
    public static GameObject Root(string name) {
        var go = new GameObject(name);
        go.SetActive(false);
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
        var camera = Scenes.Tag(Program.Child(root, "Main Camera"), "MainCamera").AddComponent<Camera>();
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

    // the minigame's end: the road is loaded once, with its car, its fade over, and nothing threw
    public static void BackOnTheRoad() {
        RoadScene.Reach(CCScenesManager.SceneName_Road);
        Host.Run(2f);
        Xunit.Assert.Equal(new[] { CCScenesManager.SceneName_ScenesManager, CCScenesManager.SceneName_Road },
            Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
        Xunit.Assert.Equal(CCScenesManager.SceneName_Road, SaveParams.Instance.selectedCar.gameObject.scene.name);
        NoExceptions();
    }

    public static string Logged(string name) {
        var e = Firebase.Analytics.FirebaseAnalytics.Logged.LastOrDefault(l => l.name == name);
        return e.name == null ? null : string.Join(",", e.parameters.Select(p => p.ToString()));
    }
}
