/*
 * Checks what GAManager sends through its tracker. Boot builds the ScenesManager scene with a
 * GAManager and its CustomGoogleAnalyticsV4 child, then runs the boot. Events flattens the
 * recorded hits into strings so a whole sequence can be compared at once. The first test drives
 * screens, start and return events, clicks, a calculator event and a purchase. The second changes
 * scene and checks that the time on the screen left is logged before the scene's screen is sent
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using ELLEDEX;
using ELLEDEX.Interfaces;
using UnityEngine;
using Xunit;

public class GoogleAnalyticsTests {
    // boots with a GAManager and its tracker in the ScenesManager scene, as the scene file would hold them
    static void Boot() {
        // Hits are cleared first, so each test sees only its own.
        GoogleAnalyticsV4.Hits.Clear();
        Scenes.Start(CCScenesManager.SceneName_ScenesManager, scene => {
            Program.BuildScenesManager(scene);
            var root = new GameObject("GAManager");
            // The root stays inactive until the tracker child exists, so GAManager starts with its
            // tracker in place.
            root.SetActive(false);
            root.AddComponent<GAManager>();
            Program.Child(root, "Tracker").AddComponent<CustomGoogleAnalyticsV4>();
            root.SetActive(true);
        });
        Host.Run(7f);
    }

    // events as category/action/label/value, screens as "screen name"
    static string[] Events() {
        // Other hit kinds, such as the purchase's item hit, map to null and are dropped here; the
        // item hit is checked separately below.
        return GoogleAnalyticsV4.Hits.Select(h => h is AppViewHitBuilder v ? "screen " + v.GetScreenName() : h is EventHitBuilder e ?
            e.GetEventCategory() + "/" + e.GetEventAction() + "/" + e.GetEventLabel() + "/" + e.GetEventValue() : null)
            .Where(h => h != null).ToArray();
    }

    [Fact]
    public void Screens_start_and_return_events_clicks_and_a_purchase_reach_the_tracker() {
        Boot();
        Assert.True(GAManager.Tracker.sessionStarted);
        GAManager.SetCurrentScreen(ScreenType.main_menu_screen);
        Host.Run(2f);
        GAManager.LogStartEvent("forparents", true, false);
        GAManager.SetCurrentScreen(ScreenType.for_parents_screen);
        GAManager.LogForParentsClick("youtube");
        GAManager.LogCalculatorEvent("goodanswer");
        Host.Run(1f);
        GAManager.LogReturnEvent("forparents", true, false);
        GAManager.SetCurrentScreenSameAsSceneScreen();
        PaidStore.Install();
        Object.FindObjectOfType<CompleteProject.Purchaser>().BuyFullProduct();

        Assert.Equal(new[] {
            "system/language/english/0",
            "screen main_menu_screen",
            "panels/forparents/start/0",
            "game/main_menu_screen/time_screen/9",
            "screen for_parents_screen",
            "panels/forparents/click_youtube/0",
            "panels/calculator/goodanswer_all/0",
            "panels/calculator/goodanswer_for_parents_screen/0",
            "panels/forparents/return/0",
            "panels/for_parents_screen/time_screen_all/1",
            "panels/for_parents_screen/time_screen_main_menu_screen/1",
            "screen main_menu_screen",
        }, Events());
        // Assert.Single fails on zero item hits and on several.
        var item = Assert.Single(GoogleAnalyticsV4.Hits.OfType<ItemHitBuilder>());
        Assert.Equal(new object[] { "full_product", 0.99, 1L, "USD" }, new object[] { item.GetSKU(), item.GetPrice(), item.GetQuantity(), item.GetCurrencyCode() });
        Assert.StartsWith("T", item.GetTransactionID());
    }

    [Fact]
    public void A_scene_change_times_the_screen_left_then_the_scene_screen_comes_back() {
        Boot();
        GAManager.SetCurrentScreen(ScreenType.main_menu_screen);
        Host.Run(1f);
        CCScenesManager.Instance.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        Host.Run(5f);
        GAManager.SetCurrentScreen(ScreenType.map_screen);

        // The scene change logs the time spent on main_menu_screen and sends main_menu_screen
        // again as the scene's screen. Its time is logged once more when map_screen is set.
        Assert.Equal(new[] { "system/language/english/0", "screen main_menu_screen",
            "game/main_menu_screen/time_screen/10", "screen main_menu_screen", "game/main_menu_screen/time_screen/3", "screen map_screen" }, Events());
    }
}
