/*
 * Analytics contract: screen changes arrive as ScreenType values, scene loads arrive as names
 * through before and after hooks, and start and return events take an action name and two flags.
 */
namespace ELLEDEX.Interfaces
{
    public interface IGoogleAnalyticsLogger
    {
        void LogCurrentScreen();
        void OnCurrentScreenChanged(ScreenType currentScreen);
        void LogStartEvent(string actionName, bool isPanel, bool useScreenName);
        void LogReturnEvent(string actionName, bool isPanel, bool useScreenName);
        void OnSceneLoadedSetCurrentScenePlusLogs(string sceneName);
        void BeforeSceneLoadedLogs(string sceneName);
    }
}
