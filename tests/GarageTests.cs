/*
 * Drives the garage scene from start to finish. Garage boots the game, registers Build to fill the
 * garage scene when it loads, and then fades there from the title screen. After that each test
 * taps world positions, which Tap turns into screen pixels. Build keeps the selector, buttons, buy
 * panel and lightning in static fields. The tests read these after each tap to check the chosen
 * car and map, the saved IDs, the panels' sprites and positions, and the next scene. Most tests
 * first pick the crane panel through ChooseGrue, since the television and lift steps follow a
 * vehicle choice.
 */
using CompleteProject;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GarageTests {
    /// <summary>
    /// Build sets these each time the garage loads and the tests read them, so each test must call
    /// Garage before it touches them.
    /// </summary>
    static SecondMenuCarSelector selector;
    static Button goBack, defaultCar;
    static CanvasGroup buyFullVersion;
    static FollowBezierCurve lightning;

    /// <summary>
    /// A blank 1 x 1 sprite. The tests compare sprites by reference with Assert.Same, and each call
    /// creates a new sprite, so each call gives a distinct one.
    /// </summary>
    static Sprite NewSprite() { return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero); }

    /// <summary>
    /// A sprite object under parent at a world position, with a box collider of the given size;
    /// this collider is what taps on panels and televisions hit.
    /// </summary>
    static GameObject Shape(GameObject parent, string name, Vector3 position, Vector2 size) {
        var go = Program.Child(parent, name, typeof(SpriteRenderer));
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = size;
        return go;
    }

    // the garage as the scene holds it: the selector over a background, its four panels and three televisions,
    // Carl on his platform, the lightning on its curve, the UI buttons and the buy-full-version panel
    static void Build(Scene scene) {
        var root = new GameObject("Garage");
        // The root stays inactive until every field is set, so no component's Awake or OnEnable
        // runs on a half-built scene; the activation at the end starts them all together.
        root.SetActive(false);
        var camera = Scenes.Tag(Program.Child(root, "Main Camera"), "MainCamera").AddComponent<Camera>();
        // With orthographic size 5 the camera shows 10 units of height. On the 2048 x 1536 screen
        // that is 1536 / 10 = 153.6 pixels per unit, the scale Tap uses.
        camera.orthographicSize = 5f;
        camera.transform.position = new Vector3(0f, 0f, -10f);

        var carSelector = Program.Child(root, "CarSelector");
        // The selector's own 14 x 10 collider covers the whole view, so taps that miss every panel
        // and television, such as Background, still land on it.
        carSelector.AddComponent<BoxCollider2D>().size = new Vector2(14f, 10f);
        selector = carSelector.AddComponent<SecondMenuCarSelector>();
        var carl = Program.Child(root, "Carl");
        carl.transform.position = new Vector3(0f, -3f, 0f);
        selector.carl = carl;
        selector.carlColorMasker = Program.Child(carl, "ColorMasker").transform;
        selector.defaultVehicle = Program.Child(carl, "DefaultVehicle");
        string[] names = { "Foreuse", "Bulldozer", "Pelleteuse", "Grue" };
        var panels = new[] { selector.p_foreuse, selector.p_bulldozer, selector.p_pelleteuse, selector.p_grue };
        // Panels sit at x = -4.5 + 3i and y = 1: foreuse at -4.5, bulldozer at -1.5, pelleteuse at
        // 1.5 and grue at 4.5. carID is the index, which is why a grue choice saves carID 3 and a
        // bulldozer one saves 1.
        for (int i = 0; i < 4; i++) {
            var panel = Shape(carSelector, "Panel" + names[i], new Vector3(-4.5f + 3f * i, 1f, 0f), new Vector2(2f, 2f));
            panel.AddComponent<BeepScale>().startingScale = Vector3.one;
            Program.Child(panel, "Post");
            panels[i].panel = panel;
            panels[i].spriteUnlocked = NewSprite();
            panels[i].spriteLocked = NewSprite();
            panels[i].carID = i;
            panels[i].carAssigned = Program.Child(carl, names[i]);
            // Each vehicle under Carl starts hidden; the first test waits for the chosen one to
            // become active.
            panels[i].carAssigned.SetActive(false);
        }
        string[] sides = { "Left", "Middle", "Right" };
        var televisions = new[] { selector.televisionLeft, selector.televisionMiddle, selector.televisionRight };
        // The three televisions all start at the origin and are spread by PlaceObjectInScreenSpace
        // at x ratios 25, 50 and 75. mapID is the index, so the middle one, tapped at the world
        // origin, picks map 1.
        for (int i = 0; i < 3; i++) {
            var tv = Shape(carSelector, "Television" + sides[i], Vector3.zero, new Vector2(2f, 2f));
            tv.AddComponent<PlaceObjectInScreenSpace>().xPositionSmallRatio = 25f + 25f * i;
            var post = Program.Child(carSelector, "TelevisionPost" + sides[i]);
            var placer = post.AddComponent<PlaceObjectInScreenSpace>();
            placer.xPositionSmallRatio = 25f + 25f * i;
            placer.yPositionSmallRatio = 30f;
            televisions[i].television = tv;
            televisions[i].post = post;
            televisions[i].col = tv.GetComponent<Collider2D>();
            televisions[i].mapID = i;
            televisions[i].screenSpriteRenderer = Program.Child(tv, "Screen").AddComponent<SpriteRenderer>();
            // One screen sprite per carID, four in all, matching the four panels.
            televisions[i].screenSpritePerCarID = new[] { NewSprite(), NewSprite(), NewSprite(), NewSprite() };
        }
        selector.platformParent = Program.Child(root, "Platform");
        selector.platformNotInteractable = Program.Child(root, "PlatformFront").transform;
        selector.centerPosition = Program.Child(root, "Center").transform;
        selector.centerPosition.position = new Vector3(0f, 1f, 0f);

        // A straight two-point curve from (-2, 1) to (2, 1) for the lightning to follow. The lift
        // test checks that the lightning stands on the curve point for its current position.
        var curve = Program.Child(root, "Curve").AddComponent<BezierCurves.BezierCurve3D>();
        for (int i = 0; i < 2; i++) {
            var point = Program.Child(curve.gameObject, "Point" + i).AddComponent<BezierCurves.BezierPoint3D>();
            point.transform.position = new Vector3(-2f + 4f * i, 1f, 0f);
            curve.KeyPoints.Add(point);
        }
        lightning = Program.Child(root, "Lightning").AddComponent<FollowBezierCurve>();
        lightning.bezier = curve;
        // The trail starts disabled, so the lift test can see LiftCarl turn it on.
        lightning.gameObject.AddComponent<TrailRenderer>().enabled = false;
        Program.Child(lightning.gameObject, "Particles").AddComponent<ParticleSystem>().gameObject.SetActive(false);
        selector.lightningFollowCurve = lightning;

        var canvas = Program.Child(root, "Canvas", typeof(RectTransform));
        goBack = Program.Child(canvas, "GoBack", typeof(RectTransform)).AddComponent<Button>();
        // Listeners are attached here, so OnPointerClick in the tests runs the selector's own
        // methods.
        goBack.onClick.AddListener(selector.GoBackToPanelChoice);
        selector.goBackButton = goBack.GetComponent<RectTransform>();
        selector.mainMenuButton = Program.Child(canvas, "MainMenu", typeof(RectTransform)).AddComponent<Button>().GetComponent<RectTransform>();
        defaultCar = Program.Child(canvas, "DefaultCar", typeof(RectTransform)).AddComponent<Button>();
        defaultCar.onClick.AddListener(() => selector.LoadDefaultCarl(defaultCar));
        buyFullVersion = Program.Child(canvas, "BuyFullVersion", typeof(RectTransform)).AddComponent<CanvasGroup>();
        // The buy panel starts hidden; a tap on a locked panel makes it active through the
        // ShowHidePanel that points at it.
        buyFullVersion.gameObject.SetActive(false);
        selector.buyFullGamePanel = Program.Child(canvas, "Buy").AddComponent<ShowHidePanel>();
        selector.buyFullGamePanel.panelToShow = buyFullVersion;
        root.SetActive(true);
    }

    // boots, then goes from the title screen to the garage as its button does
    static void Garage() {
        Scenes.Start();
        // Registered before the load, so Build fills the garage scene as it is loaded.
        Host.OnSceneLoad(CCScenesManager.SceneName_Garage, Build);
        Host.Run(7f);
        CCScenesManager.Instance.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        // Waits for both the active scene and the end of TouchManager's loading, so the first tap
        // comes only after the load is over.
        Scenes.RunUntil(() => SceneManager.GetActiveScene().name == CCScenesManager.SceneName_Garage && !TouchManager.Instance.IsLoadingScene);
    }

    static void Tap(Vector2 world, int finger = 0) {
        // World point to pixel, e.g. Grue (4.5, 1) becomes (1024 + 691.2, 768 + 153.6) = (1715.2,
        // 921.6). One frame runs with the finger down and one after release.
        Host.Touch(finger, new Vector2(1024f, 768f) + world * 153.6f);
        Host.Step();
        Host.Release(finger);
        Host.Step();
    }

    /// <summary>
    /// Background, at y = 3, is above the panels (which span y 0 to 2) yet inside the selector's
    /// collider, so it hits no panel.
    /// </summary>
    static readonly Vector2 Bulldozer = new Vector2(-1.5f, 1f), Grue = new Vector2(4.5f, 1f), MiddleTelevision = Vector2.zero, Background = new Vector2(0f, 3f);

    static void ChooseGrue() {
        Tap(Grue);
        // Three seconds lets the panels and televisions finish moving, so the middle television is
        // found at its start position.
        Host.Run(3f);
    }

    [Fact]
    public void A_vehicle_then_a_map_lifts_Carl_into_the_vehicle_and_loads_the_road() {
        Garage();
        // Clears what the boot logged, so only events from the choice are looked for.
        FirebaseAnalytics.Logged.Clear();
        ChooseGrue();
        Assert.Equal(3, SaveParams.Instance.carID);
        Assert.Equal(selector.televisionMiddle.startPos, selector.televisionMiddle.television.transform.position);

        // A map choice saves mapID at once and logs the vehicle's start line and the road's screen
        // view before any scene change.
        Tap(MiddleTelevision);
        Assert.Equal(1, SaveParams.Instance.mapID);
        Assert.Contains("grue__started", Scenes.Log);
        Assert.Contains(FirebaseAnalytics.Logged, e => e.name == "screen_view" && (string)e.parameters[0].Value == "road");

        var grue = selector.p_grue.carAssigned;
        // Waits for Carl to get the crane, then checks that the default vehicle was hidden in its
        // place.
        Scenes.RunUntil(() => grue.activeSelf);
        Assert.False(selector.defaultVehicle.activeSelf);
        Scenes.RunUntil(() => SceneManager.GetActiveScene().name == CCScenesManager.SceneName_Road);
    }

    [Fact]
    public void LiftCarl_carries_Carl_to_the_centre_into_the_lightning() {
        Garage();
        ChooseGrue();
        // Called directly rather than through a tap. The back button is disabled at once, and 1.8
        // s later Carl stands within 0.05 units of the centre with the lightning's trail on.
        selector.LiftCarl();
        Assert.False(goBack.interactable);
        Host.Run(1.8f);
        Assert.True(Vector3.Distance(selector.centerPosition.position, selector.carl.transform.position) < 0.05f);
        Assert.True(lightning.GetComponent<TrailRenderer>().enabled);
        Assert.Equal(lightning.bezier.GetPoint(lightning.position), lightning.transform.position);
    }

    [Fact]
    public void A_locked_panel_opens_the_buy_panel_until_the_full_version_is_bought() {
        Garage();
        // Before any purchase the crane panel shows its unlocked sprite and the bulldozer panel
        // its locked one.
        Assert.Same(selector.p_grue.spriteUnlocked, selector.p_grue.rend.sprite);
        Assert.Same(selector.p_bulldozer.spriteLocked, selector.p_bulldozer.rend.sprite);
        Tap(Bulldozer);
        Assert.True(buyFullVersion.gameObject.activeSelf);
        // The locked panel is not selected: the name stays the string "null".
        Assert.Equal("null", selector.panelSelectedName);

        // With PaidStore installed, BuyFullProduct swaps the bulldozer's sprite straight away,
        // without stepping a frame, and the next tap selects it and saves carID 1.
        PaidStore.Install();
        CCScenesManager.Instance.GetComponentInChildren<Purchaser>().BuyFullProduct();
        Assert.Same(selector.p_bulldozer.spriteUnlocked, selector.p_bulldozer.rend.sprite);
        Tap(Bulldozer);
        Assert.Equal(1, SaveParams.Instance.carID);
    }

    [Fact]
    public void Going_back_hides_the_televisions_and_brings_the_panels_back() {
        Garage();
        ChooseGrue();
        // Clicking runs GoBackToPanelChoice through its listener. After 3 s the middle television
        // is at its outside position and the crane panel is back at (4.5, 1, 0).
        goBack.OnPointerClick(null);
        Host.Run(3f);
        Assert.Equal(selector.televisionMiddle.outsidePos, selector.televisionMiddle.television.transform.position);
        Assert.Equal((Vector3)Grue, selector.p_grue.panel.transform.position);
        Assert.False(goBack.interactable);

        // Choosing again sends the crane panel to local y -6. With the camera's half height of 5
        // and a 2-unit panel, it spans y -7 to -5, just below the view.
        Tap(Grue);
        Host.Run(2.5f);
        Assert.Equal(-6f, selector.p_grue.panel.transform.localPosition.y);
    }

    [Fact]
    public void The_default_car_clears_the_choice_and_loads_the_road_once_the_fade_is_over() {
        Garage();
        // The first click comes while the load's fade is still running and changes nothing. The
        // second, after the fade, disables the button and saves -1 for both IDs.
        defaultCar.OnPointerClick(null);
        Assert.True(defaultCar.interactable);
        Scenes.RunUntil(() => !CCScenesManager.Instance.isFading);
        defaultCar.OnPointerClick(null);
        Assert.False(defaultCar.interactable);
        Assert.Equal(-1, SaveParams.Instance.carID);
        Assert.Equal(-1, SaveParams.Instance.mapID);
        Scenes.RunUntil(() => SceneManager.GetActiveScene().name == CCScenesManager.SceneName_Road, 6f);
    }

    [Fact]
    public void Four_quick_taps_of_the_first_finger_skip_to_the_road() {
        Garage();
        ChooseGrue();
        Tap(MiddleTelevision);
        Host.Run(1.5f);
        // Four taps of finger 1 on the background start no fade; the same four taps of finger 0
        // do, and the road follows within 3 s.
        for (int i = 0; i < 4; i++) Tap(Background, 1);
        Host.Step();
        Assert.False(CCScenesManager.Instance.isFading);
        for (int i = 0; i < 4; i++) Tap(Background);
        Host.Step();
        Assert.True(CCScenesManager.Instance.isFading);
        Scenes.RunUntil(() => SceneManager.GetActiveScene().name == CCScenesManager.SceneName_Road, 3f);
    }
}
