/*
 * Builds the road level for the tests. Load boots the game, registers every prefab under its
 * Resources path, writes the chosen car and map into SaveParams, hooks Build to the road scene's
 * load, then loads that scene through CCScenesManager and waits in Arrive until the fade ends.
 * Build creates the scene roots inactive, sets up the generator, camera, parallax and helpers, and
 * only then activates them, so their components wake with their fields already set. Blocks,
 * OnScreen and Playing read back the built road, screen positions and playing sounds for the
 * assertions.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The road scene ("Test") as the engine would load it, and the prefabs it loads from Resources: blocks of 10 units
// of ground (the end block 30), a minigame block at position 1, an event block at position 2 holding a zone, a prop
// and a random event, the end block with its ending and truck generator, four cars (tagged "Player Car": the
// generator clears such cars before it makes the chosen one) and a truck.
static class RoadScene {
    /// <summary>
    /// The array order gives the carIDs: 0 Carl, 1 Pelleteuse, 2 Grue, 3 Foreuse;
    /// SaveParams.carNames is set to this array.
    /// </summary>
    public static readonly string[] Cars = { "Carl", "Pelleteuse", "Grue", "Foreuse" };
    /// <summary>
    /// These paths double as clip names, because Register creates each clip with its path as its
    /// name, which is what Playing compares.
    /// </summary>
    public const string Brake = "SFX/Brake", ZoneSound = "SFX/Zone", EnterSound = "SFX/Minigame";
    /// <summary>
    /// The generator's carStartPosition is placed here, and the tests expect a freshly spawned car
    /// at this point.
    /// </summary>
    public static readonly Vector3 Start = new Vector3(3f, 1.5f, 0f);

    // boots to the title screen, optionally buys the full version, then loads the road as the garage would
    public static WheelJointCarMovement Load(int carID = 0, int mapID = 0, bool premium = false) {
        Scenes.Boot();
        if (premium) {
            PaidStore.Install();
            // The full version is bought through the purchaser, and the assert makes sure the save
            // really counts as premium before the road loads.
            Object.FindObjectOfType<CompleteProject.Purchaser>().BuyFullProduct();
            Assert.True(SaveParams.IsPremiumUser);
        }
        // Prefabs are registered before the load so that the generator's Resources loads find
        // them.
        Register();
        var save = SaveParams.Instance;
        save.carNames = Cars;
        save.defaultCarName = Cars[0];
        save.carID = carID;
        save.mapID = mapID;
        // Build must be hooked before the load request so that it runs when the road scene
        // arrives.
        Host.OnSceneLoad(CCScenesManager.SceneName_Road, Build);
        CCScenesManager.LoadRoadScene();
        return Arrive();
    }

    // runs until the road is built and the fade is over
    public static WheelJointCarMovement Arrive() {
        Reach(CCScenesManager.SceneName_Road);
        Assert.True(SaveParams.Instance.selectedCar != null);
        return SaveParams.Instance.selectedCar;
    }

    public static void Reach(string scene) {
        // One step first gives a requested load a frame to start; otherwise a reload of the scene
        // already active could satisfy the condition at once.
        Host.Step();
        Scenes.RunUntil(() => SceneManager.GetActiveScene().name == scene && CCScenesManager.Instance.faderCanvasGroup.alpha == 0f
            && !CCScenesManager.Instance.isFading);
    }

    public static string[] Blocks() {
        // Clone suffixes are stripped so the names compare with the prefab root names such as
        // Start or Road_2.
        return Object.FindObjectOfType<MapGenerator2>().transform.Cast<Transform>().Select(t => t.name.Replace("(Clone)", "")).ToArray();
    }

    public static Vector2 OnScreen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    public static bool Playing(string clip) {
        // Looks through every AudioSource on the SoundManager for one that is playing the named
        // clip.
        return SoundManager.Instance.GetComponents<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name == clip);
    }

    static int Layer(string name) { return LayerMask.NameToLayer(name); }

    /// <summary>
    /// The object is deactivated before components are added, so their Awake waits until Build
    /// activates it with its fields set.
    /// </summary>
    static GameObject Inactive(string name, params System.Type[] components) {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    static GameObject Child(GameObject parent, string name, float x, float y, params System.Type[] components) {
        var go = Program.Child(parent, name, components);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    static void Build(Scene scene) {
        // The generator gets one start path, three road paths, one end path, an event at position
        // 2 and three minigame choices, each with weight 1.
        var generator = Inactive("MapGenerator", typeof(MapGenerator2)).GetComponent<MapGenerator2>();
        generator.carStartPosition = Inactive("CarStartPosition").transform;
        generator.carStartPosition.position = Start;
        generator.startBlocksPath = new[] { "LD/Road/Start" };
        generator.roadBlocksPath = new System.Collections.Generic.List<string> { "LD/Road/Road_1", "LD/Road/Road_2", "LD/Road/Road_3" };
        generator.endBlocksPath = new[] { "LD/Road/End" };
        generator.genericEventsPositions = new[] { 2 };
        generator.genericMinigamePossibilities = new[] {
            new MinigamePossibilities(1, "LD/Minigames/Pizza", false),
            new MinigamePossibilities(1, "LD/Minigames/Destroyer", true),
            new MinigamePossibilities(1, "LD/Minigames/Lavomatic", true)
        };
        // Sixteen maps, four per car: index i holds car i / 4 and map i % 4, so index 6 is map
        // 1/2.
        generator.maps = Enumerable.Range(0, 16).Select(i => Map(i / 4, i % 4)).ToArray();
        generator.defaultCarlMap = Map(-1, -1);

        // The MainCamera tag lets Camera.main find it.
        var cameraObject = Scenes.Tag(Inactive("Main Camera", typeof(Camera), typeof(FollowCamera)), "MainCamera");
        cameraObject.transform.position = new Vector3(0f, 5f, -10f);
        cameraObject.GetComponent<Camera>().orthographicSize = 10f;
        var follow = cameraObject.GetComponent<FollowCamera>();
        // The camera raycasts the same layer the ground blocks are put on.
        follow.CameraRaycastGroundLayer = LayerMask.GetMask("GroundForWheels");
        follow.followTime = 0.3f;
        follow.zoomTime = 0.5f;
        follow.zoomAmplitude = 4f;
        follow.fixedScreenOffset = new Vector3(0.5f, 0.35f, 0f);
        follow.carScreenPosAmplitude = 0.15f;

        var arrow = Inactive("HelpCanvas", typeof(RectTransform), typeof(CanvasGroup), typeof(HelpMovementCanvas));
        arrow.GetComponent<HelpMovementCanvas>().idleTime = 1f;
        var activator = Inactive("ActivateObjectsManager", typeof(ActivateObjectsManager));
        activator.GetComponent<ActivateObjectsManager>().distance = 30;
        var paralax = Inactive("Paralax", typeof(ParalaxLayer)).GetComponent<ParalaxLayer>();
        paralax.parallaxObjectsPath = new[] { "Paralax/Hill" };
        // The first test expects this many children under Paralax.
        paralax.numberOfSpawns = 4;
        // The Player Car tagged object is included so that the generator's clearing of such cars
        // is exercised.
        var roots = new[] {
            generator.gameObject, generator.carStartPosition.gameObject, cameraObject, Inactive("TouchManager", typeof(TouchManager)), arrow,
            activator, paralax.gameObject,
            Scenes.Tag(Inactive("Car in the scene"), "Player Car")
        };
        // All roots are switched on together, once every field is set.
        foreach (var go in roots) go.SetActive(true);
    }

    static MapType Map(int car, int map) {
        // With mapSize 5 the first test expects six blocks, the minigame block among them; the
        // position arrays are left empty.
        return new MapType {
            name = "map " + car + "/" + map, carID = car, mapID = map, mapSize = 5,
            eventBlocksPath = new System.Collections.Generic.List<string> { "LD/Events/Event_1", "LD/Events/Event_2" },
            eventBlocksPositions = new int[0], minigamePositions = new int[0]
        };
    }

    // ---- the prefabs ----
    static void Register() {
        for (int i = 0; i < Cars.Length; i++) Prefab("Drivables/" + Cars[i], () => Car(Cars[i]));
        Prefab("PNJ/Truck", () => {
            // Retagging the truck to Untagged keeps it from counting as a player car.
            var truck = Scenes.Tag(Car("Truck"), "Untagged");
            // Adds a Cache child with a sprite under the truck's Body; the ending's generator is
            // set withCache.
            Child(truck.transform.Find("Body").gameObject, "Cache", 0f, 0f, typeof(SpriteRenderer));
            return truck;
        });
        Prefab("LD/Road/Start", () => Ground("Start", 10f));
        for (int i = 1; i <= 3; i++) Prefab("LD/Road/Road_" + i, () => Ground("Road_" + i, 10f));
        Prefab("LD/Road/End", End);
        for (int i = 1; i <= 2; i++) Prefab("LD/Events/Event_" + i, () => Event("Event_" + i));
        Prefab("LD/Events/Rock", () => new GameObject("Rock"));
        Prefab("LD/Events/Tree", () => new GameObject("Tree"));
        foreach (var minigame in new[] { "Pizza", "Destroyer", "Lavomatic" }) Prefab("LD/Minigames/" + minigame, () => Minigame(minigame));
        Prefab("Paralax/Hill", () => {
            var hill = new GameObject("Hill");
            hill.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(500, 100), new Rect(0, 0, 500, 100), new Vector2(0.5f, 0.5f));
            return hill;
        });
        // Each clip is 44100 samples at 44100 Hz, one second of mono sound, named after its path.
        foreach (var clip in new[] { Brake, ZoneSound, EnterSound }) Host.RegisterAsset(clip, AudioClip.Create(clip, 44100, 1, 44100, false));
    }

    /// <summary>
    /// Assets go under Prefabs/, matching loads such as Prefabs/PNJ/Truck in the tests.
    /// </summary>
    static void Prefab(string path, System.Func<GameObject> build) { Host.RegisterAsset("Prefabs/" + path, Host.Asset(build)); }

    // body, two wheels on motors, input and skeleton (the drill car a digging part); it rests on the road (no gravity:
    // the stand-in has no contact response)
    static GameObject Car(string name) {
        var car = Scenes.Tag(new GameObject(name, typeof(Rigidbody2D), typeof(WheelJointCarMovement)), "Player Car");
        car.GetComponent<Rigidbody2D>().gravityScale = 0f;
        // The brake sound is given by path; the ending test checks that it plays.
        car.GetComponent<WheelJointCarMovement>().brakeSounds = new[] { Brake };
        // Triggers on the NoCarTouch layer are listed as not interactable for the car.
        car.AddComponent<SetCarInteractable>().notInteractableTriggerMask = LayerMask.GetMask("NoCarTouch");
        var body = Child(car, "Body", 0f, 0f, typeof(BoxCollider2D), typeof(CarBodyCollision), typeof(BetonCollision));
        body.layer = Layer("CarBody");
        body.GetComponent<BoxCollider2D>().size = new Vector2(3f, 1.5f);
        Wheels(car);
        if (name == "Foreuse") {
            var digger = Child(car, "Digger", 1.5f, -1f, typeof(BoxCollider2D));
            digger.layer = Layer("DiggingCarLayer");
            digger.GetComponent<BoxCollider2D>().isTrigger = true;
        }
        Child(car, "Input", 0f, 0f, typeof(MoveCarInput));
        Child(car, "Spine", 0f, 0f, typeof(SkeletonAnimation));
        return car;
    }

    // two wheels on WheelJoint2D motors, under the body
    public static void Wheels(GameObject car) {
        foreach (float x in new[] { -1f, 1f }) {
            // The back wheel sits at x -1 and the front wheel at x 1, both 1 unit below the body.
            var wheel = Child(car, x < 0 ? "BackWheel" : "FrontWheel", x, -1f, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(WheelCollision));
            wheel.GetComponent<Rigidbody2D>().gravityScale = 0f;
            // One WheelJoint2D on the car body per wheel, each joined to that wheel's rigidbody.
            car.AddComponent<WheelJoint2D>().connectedBody = wheel.GetComponent<Rigidbody2D>();
        }
    }

    // a block whose ground (top at y = 0) sets its length
    static GameObject Ground(string name, float length) {
        var block = new GameObject(name);
        // A 2-unit-high box centred at (length / 2, -1) spans x 0 to length with its top at y 0,
        // so the next block starts at x = length.
        var ground = Child(block, "Ground", length / 2f, -1f, typeof(BoxCollider2D), typeof(ZippyTerrain2D));
        // GroundForWheels is also the layer the camera raycasts against.
        ground.layer = Layer("GroundForWheels");
        ground.GetComponent<BoxCollider2D>().size = new Vector2(length, 2f);
        return block;
    }

    // a zone that changes the camera, the car, gravity and sound, makes props fall and hides the arrow; a prop; a random event
    static GameObject Event(string name) {
        var block = Ground(name, 10f);
        var zone = Child(block, "Zone", 5f, 5f, typeof(CarlTriggerBehaviour)).GetComponent<CarlTriggerBehaviour>();
        // The zone box is 2 wide and 20 high around local (5, 5), covering local x 4 to 6.
        zone.GetComponent<BoxCollider2D>().size = new Vector2(2f, 20f);
        zone.triggerFirebaseEvent = true;
        zone.eventName = "zone";
        zone.changeCamValues = true;
        zone.ortographicSize = 25f;
        // Slows the car, drives it automatically and forbids lifting while it is inside.
        zone.changeCarValues = zone.slowCar = zone.autoMove = true;
        zone.allowLifting = false;
        zone.changeGravity = true;
        zone.newGravity = 0.5f;
        zone.playSound = true;
        zone.soundName = ZoneSound;
        zone.makeScreenPhysicsTouchFallDownOnEnter = zone.hideGoForwardArrow = true;
        // The prop at local (8, 3) is the Physicstouch body that the zone makes fall.
        Child(block, "Prop", 8f, 3f, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(Physicstouch));
        // Scenery halfway along the block, switched on or off by the car's distance.
        Child(block, "Scenery", 5f, 0f, typeof(ActivateOnDistance));
        var random = Child(block, "RandomEvent", 2f, 0f, typeof(RandomEventObject)).GetComponent<RandomEventObject>();
        random.loadFromResources = true;
        // The random event loads one of these two resources.
        random.eventsFromResources = new[] { "LD/Events/Rock", "LD/Events/Tree" };
        return block;
    }

    // the entrance to a minigame: a collider to tap, the scene it loads and where the car comes back
    static GameObject Minigame(string scene) {
        // The entrance has no Ground child, so it adds no length to the road.
        var block = new GameObject(scene, typeof(BoxCollider2D), typeof(LoadSceneOnClick));
        // Entrance() in the tests aims at this offset, the centre of the 2 by 2 tap area.
        block.GetComponent<BoxCollider2D>().offset = new Vector2(5f, 4f);
        block.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        var load = block.GetComponent<LoadSceneOnClick>();
        load.sceneNameToLoad = scene;
        load.loadSceneSound = EnterSound;
        // The Firebase screen name is the scene name in lower case, e.g. pizza.
        load.firebaseScreenToLoadName = scene.ToLowerInvariant();
        // ComebackPos at local (7, 1.5) is where SaveParams.carPos points on return.
        load.CarlComebackPos = Child(block, "ComebackPos", 7f, 1.5f).transform;
        return block;
    }

    // the ending: its trigger at x 3, the car's final place at 12, the truck made at 16 when the car passes 6
    static GameObject End() {
        // A 30-unit ground, so with the block at x 40 the road ends at x 70.
        var block = Ground("End", 30f);
        var end = Child(block, "Ending", 3f, 0f, typeof(BoxCollider2D), typeof(EndGameAnimationController));
        end.GetComponent<BoxCollider2D>().isTrigger = true;
        end.GetComponent<BoxCollider2D>().size = new Vector2(2f, 20f);
        var ending = end.GetComponent<EndGameAnimationController>();
        // Nested under the Ending, so with the End block at 40 the car stops at world x 52 and the
        // camera aims at x 49.
        ending.carFinalPos = Child(end, "CarFinalPos", 9f, 1.5f).transform;
        ending.screenPosTransform = Child(end, "ScreenPos", 6f, 5f).transform;
        ending.particlesParent = Child(end, "Particles", 0f, 0f);
        ending.carJumpPos = Child(end, "CarJumpPos", 13f, 4.5f).transform;
        // The camera's orthographic size during the ending.
        ending.screenZoom = 15f;
        var pnj = Child(end, "PNJGenerator", 13f, 1.5f, typeof(GeneratePNJ));
        // The trigger box is offset -10 from the generator at ending-local 13, which puts it at
        // ending-local 3, block-local 6.
        pnj.GetComponent<BoxCollider2D>().offset = new Vector2(-10f, 0f);
        pnj.GetComponent<BoxCollider2D>().size = new Vector2(2f, 20f);
        pnj.GetComponent<GeneratePNJ>().withCache = true;
        // Scenery at block x 25, world 65, beyond the activator's reach from the start.
        Child(block, "Scenery", 25f, 0f, typeof(ActivateOnDistance));
        return block;
    }
}
