/*
 * Each test boots a fresh run to the title screen with Scenes.Boot and then calls CCScenesManager.
 * Host.Run advances simulated seconds, so every check falls at a known point of the fade, the
 * loading screen and the scene swap. Handlers on BeforeSceneUnload and AfterSceneLoad record what
 * the scene set looks like at the moment each event fires. The expected names show how the
 * constants map to scenes: the garage constant loads "SecondMenu", carwash loads "Lavomatic" and
 * road loads "Test".
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTransitionTests {
    [Fact]
    public void FadeAndLoadScene_swaps_the_title_screen_for_the_garage() {
        var manager = Scenes.Boot();
        string seen = "";
        // This records whether the title scene is still loaded when the unload event fires, so
        // "True" proves the event comes before the unload.
        System.Action before = () => seen += "unload:" + SceneManager.GetSceneByName("MainMenu").isLoaded + " ";
        // This reads the active scene when the load event fires, which shows that the new scene is
        // already active by then.
        System.Action after = () => seen += "load:" + SceneManager.GetActiveScene().name;
        CCScenesManager.BeforeSceneUnload += before;
        CCScenesManager.AfterSceneLoad += after;

        var loading = manager.transform.Find("Loading").gameObject;
        // The loading screen starts hidden after boot.
        Assert.False(loading.activeSelf);

        manager.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        // At half a second the fade is still running and partly opaque, with alpha above 0.3.
        Host.Run(0.5f);
        Assert.True(manager.isFading);
        Assert.True(manager.faderCanvasGroup.alpha > 0.3f);
        // At 1.5 seconds in all, the loading screen is up and its first child carries a scale
        // tween.
        Host.Run(1f);
        Assert.True(loading.activeSelf);
        Assert.True(EvraLio.Functions.CCTween.HasTweenOfType(loading.transform.GetChild(0).gameObject, TweenAction.SCALE));
        // A further four seconds is enough for the whole swap, and the loading screen is hidden
        // again.
        Host.Run(4f);
        Assert.False(loading.activeSelf);
        CCScenesManager.BeforeSceneUnload -= before;
        CCScenesManager.AfterSceneLoad -= after;

        // The exact string proves that each event fired once and in this order.
        Assert.Equal("unload:True load:SecondMenu", seen);
        Assert.False(SceneManager.GetSceneByName("MainMenu").isLoaded);
        // Two scenes are left: the persistent ScenesManager scene and the garage.
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.False(manager.isFading);
        Assert.Equal(0f, manager.faderCanvasGroup.alpha);
    }

    [Fact]
    public void A_request_while_fading_is_ignored() {
        var manager = Scenes.Boot();
        manager.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        // At 0.2 seconds the first fade is still running.
        Host.Run(0.2f);
        manager.FadeAndLoadScene(CCScenesManager.SceneName_Pizza);
        manager.LoadSceneAdditive(CCScenesManager.SceneName_Carwash);
        Host.Run(5f);

        Assert.Equal("SecondMenu", SceneManager.GetActiveScene().name);
        Assert.False(SceneManager.GetSceneByName("Pizza").isLoaded);
        Assert.False(SceneManager.GetSceneByName("Lavomatic").isLoaded);
    }

    [Fact]
    public void The_scene_named_current_is_the_one_unloaded() {
        var manager = Scenes.Boot();
        manager.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        Host.Run(5f);
        Assert.Equal("SecondMenu", manager.currentSceneName);
        manager.FadeAndLoadScene(CCScenesManager.SceneName_Pizza);
        Host.Run(5f);

        Assert.True(SceneManager.GetSceneByName("ScenesManager").isLoaded);
        Assert.False(SceneManager.GetSceneByName("SecondMenu").isLoaded);
        Assert.Equal("Pizza", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void The_road_is_loaded_then_reloaded() {
        Scenes.Boot();
        int built = 0;
        // This counts how often the road scene is built, one count per load.
        Host.OnSceneLoad(CCScenesManager.SceneName_Road, scene => built++);
        CCScenesManager.LoadRoadScene();
        Host.Run(5f);
        Assert.Equal("Test", SceneManager.GetActiveScene().name);

        CCScenesManager.Instance.ReloadRoadScene(false);
        Host.Run(1f);
        // A count of 2 shows the reload builds the road anew instead of keeping the old copy, and
        // the scene count of 2 shows the old copy is gone.
        Assert.Equal(2, built);
        Assert.Equal("Test", SceneManager.GetActiveScene().name);
        Assert.Equal(2, SceneManager.sceneCount);
    }

    [Fact]
    public void The_touch_manager_stops_while_a_scene_is_loading() {
        var manager = Scenes.Boot();
        TouchManager.Init();
        Host.Step();
        manager.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        // The touch manager reports loading while the title scene is still present, and it stops
        // reporting loading once the garage is active.
        Scenes.RunUntil(() => TouchManager.Instance.IsLoadingScene);
        Assert.True(SceneManager.GetSceneByName("MainMenu").isLoaded);
        Scenes.RunUntil(() => !TouchManager.Instance.IsLoadingScene);
        Assert.Equal("SecondMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SaveParams_puts_back_the_car_and_camera_just_after_a_load() {
        var manager = Scenes.Boot();
        FollowCamera camera = null;
        Host.OnSceneLoad(CCScenesManager.SceneName_Road, scene => {
            // The road gets a disabled FollowCamera whose target is a fresh "Car" object, and both
            // start at the origin.
            camera = new GameObject("Camera").AddComponent<FollowCamera>();
            camera.enabled = false;
            camera.target = new GameObject("Car").transform;
        });
        SaveParams.Instance.cameraPos = new Vector3(40f, 2f, -10f);
        SaveParams.Instance.carPos = new Vector3(42f, 1f, 0f);
        bool loaded = false;
        System.Action after = () => loaded = true;
        CCScenesManager.AfterSceneLoad += after;
        CCScenesManager.LoadRoadScene();
        Scenes.RunUntil(() => loaded);
        CCScenesManager.AfterSceneLoad -= after;
        // Right at AfterSceneLoad the saved positions are not applied yet.
        Assert.Equal(Vector3.zero, camera.transform.position);

        // A tenth of a second later, the camera and its target have both moved to the saved
        // positions.
        Host.Run(0.1f);
        Assert.Equal(new Vector3(40f, 2f, -10f), camera.transform.position);
        Assert.Equal(new Vector3(42f, 1f, 0f), camera.target.position);
    }
}
