/*
 * Tests the garage button on the road. A click ends the road level with Return, sends the screen
 * view, and loads the garage. During the ending it only sends the screen view, and without a
 * scenes manager it does nothing. It also slides off and back when hidden and shown. Build is
 * registered for the road scene, and its objects are reached through static fields.
 */
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GarageButtonTests {
    /// <summary>
    /// Shared between Build and the tests; each road load rebuilds them.
    /// </summary>
    static Button button;
    static EndGameAnimationController ending;

    // the road with its generated end block (the generator itself left off) and the garage button on the canvas
    static void Build(Scene scene) {
        var root = new GameObject("Road");
        root.SetActive(false);
        var generator = Program.Child(root, "Map").AddComponent<MapGenerator2>();
        generator.enabled = false;
        generator.endBlock = Program.Child(root, "EndBlock");
        var end = Program.Child(generator.endBlock, "Ending");
        ending = end.AddComponent<EndGameAnimationController>();
        ending.particlesParent = Program.Child(end, "Particles");
        ending.enabled = false;
        var rect = Program.Child(Program.Child(root, "Canvas", typeof(RectTransform)), "Garage", typeof(RectTransform)).GetComponent<RectTransform>();
        // The button's shown position, checked again after it slides back.
        rect.anchoredPosition = new Vector2(60f, -40f);
        button = rect.gameObject.AddComponent<GarageUIButton>().GetComponent<Button>();
        root.SetActive(true);
    }

    /// <summary>
    /// Starts the ScenesManager scene, hooks Build to road loads, and loads the road with car 3. It
    /// then waits until the road is active, the touch manager is not loading and the fade is done.
    /// It starts a road level, then clears the log so only the click's events are checked.
    /// </summary>
    static void Road() {
        Scenes.Start();
        Host.OnSceneLoad(CCScenesManager.SceneName_Road, Build);
        Host.Run(7f);
        SaveParams.Instance.carID = 3;
        CCScenesManager.LoadRoadScene();
        Scenes.RunUntil(() => SceneManager.GetActiveScene().name == CCScenesManager.SceneName_Road
            && !TouchManager.Instance.IsLoadingScene && !CCScenesManager.Instance.isFading);
        FirebaseManager.StartRoadLevel("grue_", LogEventCallback.Finished);
        FirebaseAnalytics.Logged.Clear();
    }

    static bool Logged(string name, string value) {
        // Looks for an event with the given name that has a string parameter equal to value.
        return FirebaseAnalytics.Logged.Exists(e => e.name == name && System.Array.Exists(e.parameters, p => (p.Value as string) == value));
    }

    [Fact]
    public void A_click_ends_the_level_with_Return_and_goes_back_to_the_garage() {
        Road();
        // The click disables the button, sets carID to -1, sends the screen view and the Return
        // level event, and the garage must load within 5 s.
        button.OnPointerClick(null);
        Assert.False(button.interactable);
        Assert.Equal(-1, SaveParams.Instance.carID);
        Assert.True(Logged("screen_view", "level_screen"));
        Assert.True(Logged(FirebaseManager.kLevelRoadEvent, FirebaseManager.kParamReturn));
        Scenes.RunUntil(() => SceneManager.GetActiveScene().name == CCScenesManager.SceneName_Garage, 5f);
    }

    [Fact]
    public void During_the_ending_a_click_leaves_the_level_to_the_ending() {
        Road();
        // With isInEnding set, the click sends the screen view but no level event.
        ending.isInEnding = true;
        button.OnPointerClick(null);
        Assert.True(Logged("screen_view", "level_screen"));
        Assert.DoesNotContain(FirebaseAnalytics.Logged, e => e.name == FirebaseManager.kLevelRoadEvent);
    }

    [Fact]
    public void Without_a_scenes_manager_a_click_does_nothing_and_the_button_slides_off_and_back() {
        // The road is started on its own, with no scenes manager, so the click leaves the button
        // interactable.
        Scenes.Start(CCScenesManager.SceneName_Road, Build);
        Host.Step();
        button.OnPointerClick(null);
        Assert.True(button.interactable);

        var garage = button.GetComponent<GarageUIButton>();
        var rect = button.GetComponent<RectTransform>();
        garage.HideButton();
        Assert.False(button.interactable);
        Host.Run(1.1f);
        // Hiding disables the button and slides it to x -200 within 1.1 s. Showing brings it back
        // to 60, -40.
        Assert.Equal(-200f, rect.anchoredPosition.x);
        garage.ShowButton();
        Assert.True(button.interactable);
        Host.Run(1.1f);
        Assert.Equal(60f, rect.anchoredPosition.x);
        Assert.Equal(-40f, rect.anchoredPosition.y);
    }
}
