using ELLEDEX;
using ELLEDEX.Interfaces;

/// <summary>
/// The game's Google Analytics tracker, found by GAManager among its children. It is also the game's listener of
/// GAManager: it sends the screen shown and the start and return events, and puts the screen back to the scene's
/// once a scene is loaded. GAManager itself times the screens.
/// </summary>
public class CustomGoogleAnalyticsV4 : GoogleAnalyticsV4, IGoogleAnalyticsLogger {
    void Awake() {
        GAManager.AddListener(this);
    }

    public void LogCurrentScreen() {
        LogScreen(GAManager.Instance.CurrentScreenForLogs.ToString());
    }

    public void OnCurrentScreenChanged(ScreenType currentScreen) {
    }

    public void LogStartEvent(string actionName, bool isPanel, bool useScreenName) {
        LogActionEvent(actionName, "start", isPanel, useScreenName);
    }

    public void LogReturnEvent(string actionName, bool isPanel, bool useScreenName) {
        LogActionEvent(actionName, "return", isPanel, useScreenName);
    }

    public void OnSceneLoadedSetCurrentScenePlusLogs(string sceneName) {
        GAManager.SetCurrentScreenSameAsSceneScreen();
    }

    public void BeforeSceneLoadedLogs(string sceneName) {
    }

    void LogActionEvent(string actionName, string label, bool isPanel, bool useScreenName) {
        LogEvent(isPanel ? GAManager.kPanels : GAManager.kGame, actionName,
            useScreenName ? label + "_" + GAManager.Instance.CurrentScreenForLogs : label, 0);
    }
}
