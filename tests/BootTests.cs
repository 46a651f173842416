using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests {
    [Fact]
    public void Boot_shows_the_splash_then_loads_the_title_screen_additively() {
        Host.Reset();
        Host.RegisterScenes("ScenesManager", "MainMenu", "SecondMenu", "Test", "Destroyer", "Lavomatic", "Pizza");
        Host.OnSceneLoad("ScenesManager", Program.BuildScenesManager);
        Host.LoadFirstScene("ScenesManager");
        var manager = CCScenesManager.Instance;
        var splash = Object.FindObjectOfType<SplashscreenAnim>();
        Assert.Equal(1f, manager.faderCanvasGroup.alpha);

        Host.Run(1f);
        Assert.True(splash != null);
        Assert.Equal("ScenesManager", SceneManager.GetActiveScene().name);

        Host.Run(6f);
        Assert.True(splash == null);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.False(manager.GetComponentInChildren<Camera>(true).gameObject.activeSelf);
        Assert.Equal(0f, manager.faderCanvasGroup.alpha);
    }
}
