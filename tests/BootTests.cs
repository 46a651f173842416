/*
 * Checks startup end to end. The first test turns analytics collection off and starts the scenes.
 * It then expects collection back on, a splash that has grown past scale 1 while ScenesManager is
 * still active after one second, and six seconds later the splash gone, exactly one load reported,
 * MainMenu active as the second scene, the manager's camera off and the fader alpha down from 1 to
 * 0. The second test delivers a Firebase message and a token and looks for each one in the log.
 */
using System.Collections.Generic;
using Firebase.Analytics;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests {
    [Fact]
    public void Boot_shows_the_splash_then_loads_the_title_screen_additively() {
        // Turned off first, so the assertion after Scenes.Start shows that starting the scenes
        // turns collection back on.
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(false);
        Scenes.Start();
        var manager = CCScenesManager.Instance;
        var splash = Object.FindObjectOfType<SplashscreenAnim>();
        int loaded = 0;
        System.Action onLoad = () => loaded++;
        // Subscribed after Scenes.Start, so only loads that fire during the Host.Run calls are
        // counted.
        CCScenesManager.AfterSceneLoad += onLoad;
        Assert.True(FirebaseAnalytics.CollectionEnabled);
        Assert.Equal(1f, manager.faderCanvasGroup.alpha);

        Host.Run(1f);
        Assert.True(splash != null);
        Assert.True(splash.transform.localScale.x > 1f);
        Assert.Equal("ScenesManager", SceneManager.GetActiveScene().name);

        Host.Run(6f);
        // AfterSceneLoad is static, so the handler is removed before other tests could add to this
        // count.
        CCScenesManager.AfterSceneLoad -= onLoad;
        Assert.True(splash == null);
        Assert.Equal(1, loaded);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.False(manager.GetComponentInChildren<Camera>(true).gameObject.activeSelf);
        Assert.Equal(0f, manager.faderCanvasGroup.alpha);
    }

    [Fact]
    public void A_message_or_token_from_Firebase_is_logged() {
        Scenes.Boot();
        FirebaseMessaging.Deliver(new FirebaseMessage {
            Notification = new FirebaseNotification { Title = "New truck", Body = "Come and drive it" },
            From = "garage",
            Data = new Dictionary<string, string> { { "truck", "crane" } }
        });
        FirebaseMessaging.DeliverToken("token-1");

        Assert.Contains("title: New truck", Scenes.Log);
        Assert.Contains("body: Come and drive it", Scenes.Log);
        Assert.Contains("from: garage", Scenes.Log);
        // The two leading spaces mark an entry from the message's Data dictionary.
        Assert.Contains("  truck: crane", Scenes.Log);
        Assert.Contains("Received Registration Token: token-1", Scenes.Log);
    }
}
