using System.Collections.Generic;
using System.Linq;
using ELLEDEX;
using ELLEDEX.Interfaces;
using UnityEngine;
using Xunit;

public class GoogleAnalyticsTests {
    // a listener as a module of the game would register one with GAManager.AddListener
    class Listener : IGoogleAnalyticsLogger {
        public readonly List<string> Heard = new List<string>();
        public void LogCurrentScreen() { Heard.Add("screen"); }
        public void OnCurrentScreenChanged(ScreenType currentScreen) { Heard.Add("changed " + currentScreen); }
        public void LogStartEvent(string actionName, bool isPanel, bool useScreenName) { Heard.Add("start " + actionName); }
        public void LogReturnEvent(string actionName, bool isPanel, bool useScreenName) { Heard.Add("return " + actionName); }
        public void OnSceneLoadedSetCurrentScenePlusLogs(string sceneName) { Heard.Add("loaded " + sceneName); }
        public void BeforeSceneLoadedLogs(string sceneName) { Heard.Add("unloading " + sceneName); }
    }

    // boots with a GAManager and its tracker in the ScenesManager scene, as the scene file would hold them
    static Listener Boot() {
        GoogleAnalyticsV4.Hits.Clear();
        Scenes.Start(CCScenesManager.SceneName_ScenesManager, scene => {
            Program.BuildScenesManager(scene);
            var root = new GameObject("GAManager");
            root.SetActive(false);
            root.AddComponent<GAManager>();
            Program.Child(root, "Tracker").AddComponent<CustomGoogleAnalyticsV4>();
            root.SetActive(true);
        });
        Host.Run(7f);
        var listener = new Listener();
        GAManager.AddListener(listener);
        return listener;
    }

    static string[] Events() {
        return GoogleAnalyticsV4.Hits.OfType<EventHitBuilder>().Select(h =>
            h.GetEventCategory() + "/" + h.GetEventAction() + "/" + h.GetEventLabel() + "/" + h.GetEventValue()).ToArray();
    }

    [Fact]
    public void Screens_start_and_return_events_clicks_and_a_purchase_reach_the_tracker() {
        var listener = Boot();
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
            "game/main_menu_screen/time_screen/9",
            "panels/forparents/click_youtube/0",
            "panels/calculator/goodanswer_all/0",
            "panels/calculator/goodanswer_for_parents_screen/0",
            "panels/for_parents_screen/time_screen_all/1",
            "panels/for_parents_screen/time_screen_main_menu_screen/1",
        }, Events());
        Assert.Equal(new[] { "screen", "changed main_menu_screen", "start forparents", "screen", "changed for_parents_screen",
            "return forparents", "screen" }, listener.Heard);
        var item = Assert.Single(GoogleAnalyticsV4.Hits.OfType<ItemHitBuilder>());
        Assert.Equal(new object[] { "full_product", 0.99, 1L, "USD" }, new object[] { item.GetSKU(), item.GetPrice(), item.GetQuantity(), item.GetCurrencyCode() });
        Assert.StartsWith("T", item.GetTransactionID());
    }

    [Fact]
    public void During_a_scene_change_nothing_is_timed_then_the_time_goes_under_the_loading_screen() {
        var listener = Boot();
        GAManager.SetCurrentScreen(ScreenType.main_menu_screen);
        Host.Run(1f);
        CCScenesManager.Instance.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        Host.Run(5f);
        GAManager.SetCurrentScreen(ScreenType.map_screen);

        Assert.Equal(new[] { "system/language/english/0", "game/loading_screen/time_screen/13" }, Events());
        // (the screen logs left out: a GAManager of an earlier test still listens to the scene events and calls them)
        Assert.Equal(new[] { "changed main_menu_screen", "unloading ScenesManager", "loaded SecondMenu", "changed map_screen" },
            listener.Heard.Where(h => h != "screen"));
    }
}
