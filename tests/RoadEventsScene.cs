using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Spine.Unity;
using UnityEngine;

// The road scene ("Test") as the engine would load it, with only what the road-works events, trucks and
// scenery need: the managers the first scene keeps alive (woken here first; the debug manager brings the
// first scene, as in the editor, and its copies give way), the camera (its follow script off, so the view
// stays on x -10..30, y -13..17 of the 2048 x 1536 screen), the touch manager, the ground and the player's
// car at the origin, as the map generator leaves it in SaveParams. The physics stand-in has no collision
// response: bodies that would rest on something are given no gravity.
static class RoadEventsScene {
    public const float PixelsPerUnit = 51.2f;
    public static WheelJointCarMovement Car;
    static readonly List<GameObject> roots = new List<GameObject>();

    // the scene's objects, the test's own added by build, woken together; truck prefabs registered
    public static void Start(Action build = null) {
        Scenes.Start(CCScenesManager.SceneName_Road, scene => {
            roots.Clear();
            Host.RegisterAsset("Prefabs/PNJ/Truck", Host.Asset(() => Vehicle(new GameObject("Truck")).gameObject));
            Host.RegisterAsset("Prefabs/PNJ/Van", Host.Asset(() => Vehicle(new GameObject("Van")).gameObject));
            var managers = Root("Managers", Vector3.zero);
            Program.Child(managers, "DebugManager").AddComponent<DebugManager>().logFirebaseEvents = true;
            managers.GetComponentInChildren<DebugManager>(true).logDebugMessages = true;
            var save = Program.Child(managers, "SaveParams").AddComponent<SaveParams>();
            Program.Child(managers, "PNJManager").AddComponent<PNJManager>().pnjs = new[] { Pnj("Van", false), Pnj("Truck", true) };
            Program.Child(managers, "FirebaseManager").AddComponent<FirebaseManager>();
            var camera = Root("Main Camera", new Vector3(10f, 2f, -10f), typeof(Camera), typeof(FollowCamera));
            camera.tag = "MainCamera";
            camera.GetComponent<Camera>().orthographicSize = 15f;
            Root("TouchManager", Vector3.zero, typeof(TouchManager));
            var ground = Root("Ground", new Vector3(0f, -2.6f), typeof(BoxCollider2D));
            ground.layer = LayerMask.NameToLayer("GroundForWheels");
            ground.GetComponent<BoxCollider2D>().size = new Vector2(400f, 2f);
            Car = Vehicle(Root("Car", Vector3.zero));
            Child(Car.gameObject, "MoveCarInput", Vector3.zero, typeof(MoveCarInput));
            save.selectedCar = Car;
            var follow = camera.GetComponent<FollowCamera>();
            follow.enabled = false;
            follow.target = Car.transform;
            follow.carScript = Car;
            if (build != null) build();
            foreach (var root in roots) root.SetActive(true);
        });
        Host.Step();
    }

    // a car on one wheel that stands on the ground: body on CarBody, wheel, spine
    public static WheelJointCarMovement Vehicle(GameObject go) {
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        Child(go, "Body", Vector3.zero, typeof(BoxCollider2D)).layer = LayerMask.NameToLayer("CarBody");
        go.transform.Find("Body").GetComponent<BoxCollider2D>().size = new Vector2(4f, 2f);
        var wheel = Child(go, "Wheel", new Vector3(0f, -1f), typeof(Rigidbody2D), typeof(CircleCollider2D)).GetComponent<Rigidbody2D>();
        wheel.gravityScale = 0f;
        go.AddComponent<WheelJoint2D>().connectedBody = wheel;
        Child(go, "Spine", Vector3.zero, typeof(SkeletonAnimation));
        Child(go.transform.Find("Body").gameObject, "Cache", Vector3.zero, typeof(SpriteRenderer));
        return go.AddComponent<WheelJointCarMovement>();
    }

    static PNJ Pnj(string name, bool cover) {
        var pnj = (PNJ)RuntimeHelpers.GetUninitializedObject(typeof(PNJ));
        pnj.carName = name;
        pnj.carSize = 1f;
        pnj.hasCache = cover;
        return pnj;
    }

    // a scene root, inactive until the scene wakes
    public static GameObject Root(string name, Vector3 position, params Type[] components) {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        foreach (var type in components) go.AddComponent(type);
        roots.Add(go);
        return go;
    }

    // a child of a sleeping object sleeps with it
    public static GameObject Child(GameObject parent, string name, Vector3 localPosition, params Type[] components) {
        var go = Program.Child(parent, name);
        go.transform.localPosition = localPosition;
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    public static Vector2 Screen(float x, float y) { return new Vector2((x + 10f) * PixelsPerUnit, (y + 13f) * PixelsPerUnit); }

    // a finger put on the world point and moved, or lifted
    public static void Touch(float x, float y, int finger = 0) { Host.Touch(finger, Screen(x, y)); }

    // the finger slid from one world point to another over the given time
    public static void Drag(float x0, float y0, float x1, float y1, float seconds, int finger = 0) {
        int frames = Mathf.RoundToInt(seconds / Host.FrameTime);
        for (int i = 1; i <= frames; i++) {
            Touch(Mathf.Lerp(x0, x1, (float)i / frames), Mathf.Lerp(y0, y1, (float)i / frames), finger);
            Host.Step();
        }
    }

    // the truck that a car entering the returned trigger (triggerOffset from it) makes the PNJ manager bring
    public static GeneratePNJ Generator(GameObject parent, Vector3 localPosition, bool withCache = false, float triggerOffset = 0f) {
        var generator = Child(parent, "GeneratePNJ", localPosition, typeof(GeneratePNJ)).GetComponent<GeneratePNJ>();
        generator.GetComponent<BoxCollider2D>().size = new Vector2(2f, 10f);
        generator.GetComponent<BoxCollider2D>().offset = new Vector2(triggerOffset, 0f);
        generator.withCache = withCache;
        return generator;
    }
}
