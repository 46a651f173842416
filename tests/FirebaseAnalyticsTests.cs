/*
 * Tests the events that FirebaseManager sends to analytics for road levels, road events,
 * minigames, screens and the game session. Each test starts the ScenesManager scene, advances run
 * time, calls the manager, and compares the recorded events in the formatted form built by Sent.
 */
using System.Globalization;
using System.Linq;
using ELLEDEX;
using Firebase.Analytics;
using UnityEngine;
using Xunit;

public class FirebaseAnalyticsTests {
    // the ScenesManager scene with its FirebaseManager, the session timer started, nothing sent yet
    static void Start() {
        Scenes.Start();
        // Collection is enabled and the record cleared, so only events from the test itself are
        // compared.
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
        FirebaseAnalytics.Logged.Clear();
    }

    // what was sent, times to the hundredth of a second
    static string[] Sent() {
        // Each event becomes its name followed by name=value pairs. Doubles use two decimals in
        // the invariant culture, so 0.5 always prints as "0.50".
        return FirebaseAnalytics.Logged.Select(e => e.name + " " + string.Join(" ", e.parameters.Select(p =>
            p.Name + "=" + (p.Value is double d ? d.ToString("0.00", CultureInfo.InvariantCulture) : p.Value)))).ToArray();
    }

    [Fact]
    public void Levels_minigames_road_events_and_screens_are_sent_with_their_time() {
        Start();
        FirebaseManager.StartRoadLevel("crane_level", LogEventCallback.Return);
        Host.Run(1f);
        FirebaseManager.StartRoadEvent("dig");
        Host.Run(0.5f);
        FirebaseManager.EndRoadEvent("dig");
        FirebaseManager.StartMinigameLevel("pizza");
        Host.Run(2f);
        FirebaseManager.EndMinigameLevel(LogEventCallback.Finished);
        FirebaseManager.StartRoadEvent("drill");
        Host.Run(0.25f);
        var screen = new GameObject("Garage screen").AddComponent<SetFirebaseScene>();
        screen.screenName = "garage";
        screen.screenType = ScreenType.Menu;
        Host.Step();
        FirebaseManager.StartRoadLevel("digger_level", LogEventCallback.Finished);
        Host.Run(0.5f);
        FirebaseManager.EndRoadLevel(LogEventCallback.Return);
        FirebaseManager.LogSelectedObject("Test", "cone");
        Host.Quit();

        // Traced times: starting digger_level at 1 + 0.5 + 2 + 0.25 plus one step (≈ 0.017) ends
        // crane_level at ≈ 3.77. Leaving out the 2 s spent in the minigame gives 1.77. It carries
        // the new call's "finished" value. The session adds the last 0.5 s, giving 4.27.
        Assert.Equal(new[] {
            "dig time=0.50",
            "pizza time=2.00 ended=Finished",
            "drill time=0.25",
            "screen_view screen_name=garage screen_class=Menu",
            "road_level time=1.77 ended=finished",
            "road_level time=0.50 ended=return",
            "selected_object Test=cone",
            "game_session time=4.27 ended=exit_game",
        }, Sent());
    }

    [Fact]
    public void App_pause_freezes_the_timers_and_quitting_flushes_them_once() {
        Start();
        FirebaseManager.StartRoadLevel("crane_level", LogEventCallback.Return);
        FirebaseManager.StartRoadEvent("dig");
        Host.Run(0.5f);
        Host.Pause(true);
        Host.Run(1f);
        Host.Pause(false);
        Host.Run(0.5f);
        Host.Quit();

        // The paused second is not counted: 0.5 + 0.5 = 1.00 for every timer. Quitting sends the
        // open road event, the level with exit_game, and the session, once each.
        Assert.Equal(new[] {
            "dig time=1.00",
            "road_level time=1.00 ended=exit_game",
            "game_session time=1.00 ended=exit_game",
        }, Sent());
    }

    [Fact]
    public void Repeats_and_misses_send_nothing_and_a_kept_road_event_is_sent_again() {
        Start();
        FirebaseManager.EndRoadLevel(LogEventCallback.Return);
        FirebaseManager.EndRoadEvent("dig");
        FirebaseManager.EndMinigameLevel(LogEventCallback.Finished);
        Assert.Empty(FirebaseAnalytics.Logged);
        // Ending a level, road event or minigame that was never started sends nothing; the unknown
        // road event is logged instead.
        Assert.Contains("Event name not found, returning null", Scenes.Log);

        FirebaseManager.SetCurrentScreen("road", ScreenType.Game);
        FirebaseManager.StartRoadEvent("dig");
        Host.Run(0.5f);
        // Setting the same screen a second time sends no second screen_view.
        FirebaseManager.SetCurrentScreen("road", ScreenType.Game);
        // Ending with false sends dig at 0.50 but keeps its timer running. The next level start
        // sends it again at 1.00.
        FirebaseManager.EndRoadEvent("dig", false);
        Host.Run(0.5f);
        FirebaseManager.StartRoadLevel("crane_level", LogEventCallback.Return);

        Assert.Equal(new[] {
            "screen_view screen_name=road screen_class=Game",
            "dig time=0.50",
            "dig time=1.00",
        }, Sent());
    }
}
