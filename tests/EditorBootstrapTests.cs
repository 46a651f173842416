/*
 * Tests how the game starts when a scene is opened on its own. A DebugManager in a gameplay scene
 * brings in the ScenesManager scene and the touch manager, and keeps the opened scene current. The
 * debug log flags decide what gets printed, and maskUIRenderers hides UI images and blocks the
 * help arrow.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class EditorBootstrapTests {
    [Fact]
    public void A_gameplay_scene_started_alone_brings_the_scenes_manager_and_stays_current() {
        // Only a DebugManager is placed in the scene. The touch manager and the ScenesManager
        // scene are expected to be there half a second later.
        Scenes.Start(CCScenesManager.SceneName_Pizza, scene => new GameObject("Debug").AddComponent<DebugManager>());
        Host.Run(0.5f);

        Assert.True(TouchManager.Instance != null);
        Assert.True(SceneManager.GetSceneByName("ScenesManager").isLoaded);
        Assert.Equal("Pizza", CCScenesManager.Instance.currentSceneName);

        CCScenesManager.Instance.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
        // Loading the garage is expected to open the scene named SecondMenu and unload Pizza.
        Scenes.RunUntil(() => SceneManager.GetSceneByName("SecondMenu").isLoaded);
        Assert.False(SceneManager.GetSceneByName("Pizza").isLoaded);
    }

    [Fact]
    public void The_debug_logs_print_only_when_their_flag_is_on() {
        Scenes.Start();
        var debug = DebugManager.Instance;
        debug.logDebugMessages = debug.logFirebaseEvents = false;
        DebugManager.Log("hidden log");
        DebugManager.LogFirebase("hidden firebase");
        // LogCustom is gated by its own first argument, not by the manager's flags.
        DebugManager.LogCustom(false, "hidden custom");
        debug.logDebugMessages = debug.logFirebaseEvents = true;
        DebugManager.Log("shown log");
        DebugManager.LogFirebase("shown firebase");
        DebugManager.LogCustom(true, "shown custom");

        Assert.DoesNotContain(Scenes.Log, line => line.StartsWith("hidden"));
        // The shown lines are expected in the order they were logged.
        Assert.Equal(new[] { "shown log", "shown firebase", "shown custom" }, Scenes.Log.FindAll(line => line.StartsWith("shown")));
    }

    [Fact]
    public void Masking_reaches_the_scene_renderers_and_the_help_arrow_after_a_load() {
        Image image = null;
        HelpMovementCanvas arrow = null;
        Scenes.Start(CCScenesManager.SceneName_Road, scene => {
            new GameObject("Debug").AddComponent<DebugManager>();
            image = new GameObject("Panel").AddComponent<Image>();
            image.gameObject.AddComponent<DebugRendererMasker>();
            arrow = new GameObject("Arrow").AddComponent<HelpMovementCanvas>();
            arrow.enabled = false;
        });
        // blockArrow is a private field, so the test reads it through reflection.
        var blocked = typeof(HelpMovementCanvas).GetField("blockArrow", BindingFlags.Instance | BindingFlags.NonPublic);
        Host.Step();

        DebugManager.Instance.maskUIRenderers = true;
        Host.Step();
        // Masking sets the image's alpha to 0, and unmasking restores opaque white.
        Assert.Equal(0f, image.color.a);
        Assert.True((bool)blocked.GetValue(arrow));
        DebugManager.Instance.maskUIRenderers = false;
        Host.Step();
        Assert.Equal(Color.white, image.color);
        Assert.False((bool)blocked.GetValue(arrow));
    }
}
