/*
 * Drives the road level end to end through RoadScene and the Host frame loop: each test loads the
 * road with a chosen car and map, then checks the generated blocks, the car, the camera and the
 * saved state. Tests move the car by setting its position and holding touches, step frames until a
 * condition holds, and read the outcome from scene objects, the SoundManager's audio sources, the
 * recorded Firebase events and SaveParams. The minigame and ending tests leave the road and come
 * back through CCScenesManager, so the saved car and camera positions must survive the reload.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RoadLevelTests {
    [Fact]
    public void The_road_is_built_from_its_blocks_with_the_chosen_car() {
        // carID 1 picks Cars[1], Pelleteuse, and with mapID 2 selects maps[1 * 4 + 2], the one
        // named map 1/2.
        var car = RoadScene.Load(carID: 1, mapID: 2);

        var blocks = RoadScene.Blocks();
        // The minigame block comes right after Start, and the event block sits between two road
        // blocks that must differ; which road paths are drawn is left open.
        Assert.Equal(new[] { "Start", "Pizza" }, blocks.Take(2));
        Assert.StartsWith("Road_", blocks[2]);
        Assert.StartsWith("Event_", blocks[3]);
        Assert.StartsWith("Road_", blocks[4]);
        Assert.NotEqual(blocks[2], blocks[4]);
        Assert.Equal("End", blocks[5]);
        // Start is 10 units long at x 0 and the minigame block has no ground, so the next road
        // block also starts at 10, then the event at 20, the second road at 30 and End at 40.
        var x = Object.FindObjectOfType<MapGenerator2>().transform.Cast<Transform>().Select(t => t.position.x);
        Assert.Equal(new[] { 0f, 10f, 10f, 20f, 30f, 40f }, x);
        Assert.Equal("map 1/2", Object.FindObjectOfType<MapGenerator2>().SelectedMap.name);
        // The random event holds exactly one of its two resource events, Rock or Tree.
        Assert.Single(GameObject.Find("RandomEvent").transform.Cast<Transform>());

        // Pelleteuse is Cars[1], so the chosen car was instantiated from its prefab rather than
        // the default car.
        Assert.Equal("Pelleteuse(Clone)", car.name);
        Assert.Equal(RoadScene.Start, car.transform.position);
        Assert.Same(car.transform, Camera.main.GetComponent<FollowCamera>().target);
        Assert.True(car.isPlayer);
        // The object built into the scene with the Player Car tag is expected to be gone once the
        // chosen car exists.
        Assert.Null(GameObject.Find("Car in the scene"));
        // Every ground block's terrain is expected to have built its ground exactly once.
        Assert.All(Object.FindObjectsOfType<ZippyTerrain2D>(), z => Assert.Equal(1, z.groundCreations));
        // Matches the parallax layer's numberOfSpawns of 4.
        Assert.Equal(4, GameObject.Find("Paralax").transform.childCount);
        // Among the generic minigames only Pizza has false as its third argument, and a
        // non-premium load is expected to pick it.
        Assert.Equal("LD/Minigames/Pizza", SaveParams.Instance.currentMinigamePath);
        Assert.Equal(1, SaveParams.Instance.lastCarID);

        Host.Run(5f);
        // The event block's scenery sits at x 25 and the end block's at x 65; with the activator
        // distance of 30 and the car left near x 3, only the first is expected active after 5
        // seconds.
        Assert.Equal(new[] { true, false }, Object.FindObjectOfType<MapGenerator2>().GetComponentsInChildren<ActivateOnDistance>(true).OrderBy(a => a.transform.position.x).Select(a => a.gameObject.activeSelf));
    }

    [Fact]
    public void A_road_longer_than_its_list_of_road_blocks_is_built_to_the_end_with_its_car() {
        // Resizes every map to 7 blocks once the road scene has loaded, more than the three listed
        // road block paths.
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> longer = (scene, mode) => {
            if (scene.name == CCScenesManager.SceneName_Road)
                foreach (var map in Object.FindObjectOfType<MapGenerator2>().maps) map.mapSize = 7;
        };
        SceneManager.sceneLoaded += longer;
        // The handler is removed in finally so later tests that load the road get the default map
        // size of 5.
        try {
            var car = RoadScene.Load();
            Assert.Equal("End", RoadScene.Blocks().Last());
            Assert.Equal(RoadScene.Start, car.transform.position);
        } finally {
            SceneManager.sceneLoaded -= longer;
        }
    }

    [Fact]
    public void A_zone_changes_camera_car_gravity_and_sound_for_the_players_car_only_and_restores_them() {
        var car = RoadScene.Load();
        // Cleared after loading so only the events this test causes are checked at the end.
        Firebase.Analytics.FirebaseAnalytics.Logged.Clear();
        var zone = Object.FindObjectOfType<CarlTriggerBehaviour>();
        var camera = Camera.main.GetComponent<FollowCamera>();
        var prop = Object.FindObjectOfType<Physicstouch>();
        // The truck is tagged Untagged, so the zone must ignore it; the next asserts check that
        // nothing changed.
        var truck = Object.Instantiate(Resources.Load<GameObject>("Prefabs/PNJ/Truck"), zone.transform.position, Quaternion.identity);
        Host.Run(0.2f);
        Assert.False(camera.useCustomCamAmplitude);
        Assert.False(car.isSlowed);
        Object.Destroy(truck);

        // The zone is at world x 25 (event block at 20 plus 5) and spans 24 to 26, so the car
        // starts just before it.
        car.transform.position = new Vector3(20f, 1.5f, 0f);
        // The touch is held only until the zone takes over with autoMove, then released.
        Host.Touch(0, new Vector2(1900f, 1100f));
        Scenes.RunUntil(() => car.autoMove, 2f);
        Host.Release(0);
        Host.Run(0.1f);
        Assert.Contains("zone__started", Scenes.Log);
        Assert.True(camera.useCustomCamAmplitude);
        Assert.Equal(25f, camera.customCamSize);
        Assert.True(car.isSlowed);
        Assert.False(car.allowLifting);
        // 0.5 is the zone's newGravity; the car prefab's own gravityScale is 0.
        Assert.Equal(0.5f, car.carRigidbody2D.gravityScale);
        Assert.True(RoadScene.Playing(RoadScene.ZoneSound));
        // makeScreenPhysicsTouchFallDownOnEnter drops the prop: its collider is switched off and
        // its gravity raised.
        Assert.False(prop.GetComponent<Collider2D>().enabled);
        Assert.Equal(2f, prop.GetComponent<Rigidbody2D>().gravityScale);
        Assert.Equal(1f, car.moveDir);

        // Waits for the zone's automatic drive to end, then gives the restore 1.5 more seconds.
        Scenes.RunUntil(() => !car.autoMove, 5f);
        Host.Run(1.5f);
        Assert.False(camera.useCustomCamAmplitude);
        Assert.True(car.allowLifting);
        Assert.False(car.isSlowed);
        // Back to the car prefab's gravityScale of 0.
        Assert.Equal(0f, car.carRigidbody2D.gravityScale);
        // The zone has triggerFirebaseEvent set, so an event named zone carrying a time parameter
        // is expected.
        Assert.Contains(Firebase.Analytics.FirebaseAnalytics.Logged, e => e.name == "zone" && e.parameters[0].Name == "time");
    }

    [Fact]
    public void A_prop_lying_in_a_zone_leaves_the_car_outside_alone() {
        var car = RoadScene.Load();
        var zone = Object.FindObjectOfType<CarlTriggerBehaviour>();
        // Switches the zone from dropping props on the car's entry to reacting to props inside it.
        zone.makeScreenPhysicsTouchFallDownOnEnter = false;
        zone.makeScreenPhysicsTouchFallDownInsideZone = true;
        var prop = Object.FindObjectOfType<Physicstouch>().GetComponent<Rigidbody2D>();
        prop.transform.position = zone.transform.position;
        // With no gravity the prop stays where it was put, inside the zone.
        prop.gravityScale = 0f;
        // x 16 is well before the zone's span of 24 to 26, so only the prop is inside.
        car.transform.position = new Vector3(16f, 1.5f, 0f);
        Host.Run(1f);
        Assert.False(car.isSlowed);
        Assert.Equal(0f, car.carRigidbody2D.gravityScale);
    }

    /// <summary>
    /// The Pizza block's collider has offset (5, 4), so with the block at x 10 this aims at world
    /// (15, 4), converted to a screen point for Host.Touch.
    /// </summary>
    static Vector2 Entrance() { return RoadScene.OnScreen(Object.FindObjectOfType<LoadSceneOnClick>().transform.position + new Vector3(5f, 4f, 0f)); }

    /// <summary>
    /// Each phase gets two frames so the touch start, the optional slide and the release are seen
    /// in separate frames.
    /// </summary>
    static void Tap(Vector2 at, Vector2? slideTo = null) {
        Host.Touch(0, at);
        Host.Step(2);
        if (slideTo.HasValue) {
            Host.Touch(0, slideTo.Value);
            Host.Step(2);
        }
        Host.Release(0);
        Host.Step(2);
    }

    [Fact]
    public void A_tap_on_a_minigame_stores_the_way_back_and_loads_it_and_the_road_puts_the_car_back_there() {
        var car = RoadScene.Load();
        Firebase.Analytics.FirebaseAnalytics.Logged.Clear();
        float cameraY = Camera.main.transform.position.y;
        Tap(Entrance());
        Assert.True(RoadScene.Playing(RoadScene.EnterSound));
        Assert.Contains(Firebase.Analytics.FirebaseAnalytics.Logged, e => e.name == "screen_view" && (string)e.parameters[0].Value == "pizza");
        Assert.True(SaveParams.Instance.firstEnteredMinigame);
        // x 17 is the Pizza block at 10 plus its ComebackPos offset of 7.
        Assert.Equal(new Vector3(17f, 2.5f, 0f), SaveParams.Instance.carPos);
        // The camera keeps its height and its z of -10; only x follows the comeback point.
        Assert.Equal(new Vector3(17f, cameraY, -10f), SaveParams.Instance.cameraPos);
        RoadScene.Reach("Pizza");

        CCScenesManager.LoadRoadScene();
        // Arrive returns the newly spawned car, which must stand at the saved carPos.
        car = RoadScene.Arrive();
        Assert.Equal(new Vector3(17f, 2.5f, 0f), car.transform.position);
    }

    [Fact]
    public void A_tap_enters_only_unblocked_ending_on_the_entrance_and_once() {
        var car = RoadScene.Load();
        var input = car.GetComponentInChildren<MoveCarInput>();
        // CanvasSceneInfo lists the Pizza collider and the CanvasGroup of an active panel as
        // blockers.
        var panel = new GameObject("ParentsPanel", typeof(RectTransform), typeof(CanvasGroup));
        var info = new GameObject("CanvasSceneInfo").AddComponent<CanvasSceneInfo>();
        info.collidersToBlock = new[] { GameObject.Find("Pizza(Clone)").GetComponent<Collider2D>() };
        info.canvasThatBlock = new[] { panel.GetComponent<CanvasGroup>() };
        Tap(Entrance());
        Assert.False(SaveParams.Instance.firstEnteredMinigame);
        // A blocked tap must neither mark the minigame as entered nor start a fade.
        Assert.False(CCScenesManager.Instance.isFading);

        panel.SetActive(false);
        // With the panel off the tap is no longer blocked, but the touch slides away and ends off
        // the entrance, so nothing is entered and driving stays allowed.
        Tap(Entrance(), new Vector2(1000f, 1400f));
        Assert.False(SaveParams.Instance.firstEnteredMinigame);
        Assert.True(input.allowCarMovement);

        // A plain tap now enters the minigame and locks car movement.
        Tap(Entrance());
        Assert.True(SaveParams.Instance.firstEnteredMinigame);
        Assert.False(input.allowCarMovement);
        Tap(Entrance());
        Assert.True(input.allowCarMovement);
        RoadScene.Reach("Pizza");
        // The log line is expected once across both taps, so the second tap starts no second load.
        Assert.Single(Scenes.Log, l => l == "Reloading RoadScene via CCScenesManager");
    }

    [Fact]
    public void The_end_trigger_finishes_the_level_parks_the_car_and_returns_to_the_garage() {
        var car = RoadScene.Load();
        // Starts the road_level event before the logs are cleared, so only its finishing event is
        // seen.
        FirebaseManager.StartRoadLevel("road_carl", LogEventCallback.Finished);
        Firebase.Analytics.FirebaseAnalytics.Logged.Clear();
        var ending = Object.FindObjectOfType<EndGameAnimationController>();
        var input = car.GetComponentInChildren<MoveCarInput>();
        var camera = Camera.main;
        var skeleton = car.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
        // The End block starts at x 40 and its Ending trigger sits at local x 3, so the trigger is
        // at x 43, just ahead of the car.
        car.transform.position = new Vector3(38f, 1.5f, 0f);
        Host.Touch(0, new Vector2(1900f, 1100f));
        Scenes.RunUntil(() => ending.isInEnding, 2f);
        Host.Release(0);
        Assert.Contains(Firebase.Analytics.FirebaseAnalytics.Logged, e => e.name == "road_level" && e.parameters[1].Value.Equals("finished"));
        Assert.False(input.allowCarMovement);
        Assert.True(input.isInEnding);
        Assert.False(car.allowLifting);
        Assert.True(car.autoMove);

        Scenes.RunUntil(() => !car.autoMove, 5f);
        // CarFinalPos is 9 past the Ending at 43, so the car should stop near x 52.
        Assert.InRange(car.transform.position.x, 50f, 54f);
        Assert.True(RoadScene.Playing(RoadScene.Brake));
        var truck = ending.pnjCar.transform;
        float highest = truck.position.y;
        bool winked = false;
        // Over 240 frames this records the truck's greatest height and whether track 1 of the
        // car's skeleton ever played wink.
        for (int i = 0; i < 240; i++) {
            Host.Step();
            highest = Mathf.Max(highest, truck.position.y);
            var wink = skeleton.state.GetCurrent(1);
            winked |= wink != null && wink.Animation.Name == "wink";
        }
        Assert.True(winked);
        Assert.Equal(5.5f, highest, 1);
        // 15 is the ending's screenZoom.
        Assert.Equal(15f, camera.orthographicSize, 0);
        // ScreenPos is 6 past the Ending at 43, giving the camera x of 49.
        Assert.Equal(49f, camera.transform.position.x, 0);

        RoadScene.Reach(CCScenesManager.SceneName_Garage);
        // Returning to the garage resets both the car and the map choice to -1.
        Assert.Equal(-1, SaveParams.Instance.carID);
        Assert.Equal(-1, SaveParams.Instance.mapID);
    }

    [Fact]
    public void Restart_rebuilds_the_same_road_and_change_car_cycles_to_the_next_car() {
        // carID 3 is Foreuse.
        var first = RoadScene.Load(carID: 3, mapID: 1);
        var blocks = RoadScene.Blocks();
        Camera.main.GetComponent<FollowCamera>().RestartLevel();
        var car = RoadScene.Arrive();
        // The comparison uses Unity's == operator, which reports a destroyed object as null;
        // Assert.Null would only check the reference.
        Assert.True(first == null);
        Assert.Equal(blocks, RoadScene.Blocks());
        Assert.Equal("Foreuse(Clone)", car.name);

        // From carID 3 of 4 cars ChangeCar wraps to 0, Carl, and keeps mapID 1, hence map 0/1.
        Camera.main.GetComponent<FollowCamera>().ChangeCar();
        car = RoadScene.Arrive();
        Assert.Equal(0, SaveParams.Instance.carID);
        Assert.Equal("Carl(Clone)", car.name);
        Assert.Equal("map 0/1", Object.FindObjectOfType<MapGenerator2>().SelectedMap.name);
    }

    /// <summary>
    /// Name of the scene the road's minigame entrance loads.
    /// </summary>
    static string Minigame() { return Object.FindObjectOfType<LoadSceneOnClick>().sceneNameToLoad; }

    [Fact]
    public void A_premium_road_draws_another_minigame_than_the_last_and_the_same_when_coming_back_from_it() {
        RoadScene.Load(premium: true);
        string first = Minigame();
        // currentMinigamePath is the resource path of the drawn minigame.
        Assert.Equal("LD/Minigames/" + first, SaveParams.Instance.currentMinigamePath);
        Camera.main.GetComponent<FollowCamera>().RestartLevel();
        RoadScene.Arrive();
        string second = Minigame();
        // Restarting a premium road must draw a minigame other than the one before.
        Assert.NotEqual(first, second);

        Tap(Entrance());
        RoadScene.Reach(second);
        CCScenesManager.LoadRoadScene();
        RoadScene.Arrive();
        // Coming back from the minigame keeps it rather than drawing again.
        Assert.Equal(second, Minigame());
    }

    [Fact]
    public void No_car_takes_the_default_map_and_car_and_an_unknown_map_falls_back_to_the_last_car() {
        // A carID of -1 leads to the default map named map -1/-1 and the default car, Carl.
        var car = RoadScene.Load(carID: -1, mapID: 2);
        Assert.Equal(-1, SaveParams.Instance.mapID);
        Assert.Equal("map -1/-1", Object.FindObjectOfType<MapGenerator2>().SelectedMap.name);
        Assert.Equal("Carl(Clone)", car.name);

        SaveParams.Instance.carID = 1;
        // No map has ID 9 (map IDs run 0 to 3), so the load falls back and logs.
        SaveParams.Instance.mapID = 9;
        Camera.main.GetComponent<FollowCamera>().RestartLevel();
        car = RoadScene.Arrive();
        Assert.Contains("mapID or carID was not valid or empty, setting car automatically", Scenes.Log);
        // 3 is the last index of Cars, Foreuse, and a map of that car is drawn at random.
        Assert.Equal(3, SaveParams.Instance.carID);
        Assert.InRange(SaveParams.Instance.mapID, 0, 3);
        Assert.Equal("map 3/" + SaveParams.Instance.mapID, Object.FindObjectOfType<MapGenerator2>().SelectedMap.name);
        Assert.Equal("Foreuse(Clone)", car.name);
    }
}
