/*
 * Routes analytics events either to a CustomGoogleAnalyticsV4 tracker on a device or to a console
 * filter in the editor, and tracks which screen the player is on. Assigning CurrentScreen records
 * the previous screen and runs OnScreenChanged, which sorts screens into scene-level screens and
 * screens used for logging. When the logging screen changes, the time spent on the one being left
 * is sent and each registered logger is asked to log the new one. Update accumulates that time,
 * and it is reset after every logged interval. Start hooks scene unload/load and purchase
 * callbacks, and most static log methods return early through TrackerInit when there is no
 * instance or tracker.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.IAP;
using ELLEDEX.Interfaces;
using UnityEngine;
using UnityEngine.Events;

namespace ELLEDEX
{
    public class GAManager : Singleton<GAManager>, Polyglot.ILocalize
    {
        /// <summary>
        /// Filled from the children in OnAwake if not assigned in the inspector; TrackerInit checks
        /// this field itself, not the Tracker property.
        /// </summary>
        [SerializeField] private CustomGoogleAnalyticsV4 tracker;

        /// <summary>
        /// Backing field of CurrentScreen; read by OnScreenChanged after the setter has stored the
        /// new value.
        /// </summary>
        [SerializeField]
        private ScreenType m_currentScreen;

        /// <summary>
        /// Changes only when the screen becomes minigame, paintshop, map or main menu, so it keeps
        /// the last scene screen while a panel is open.
        /// </summary>
        public ScreenType CurrentSceneScreen;
        /// <summary>
        /// Also follows for_parents, other_games and loading screens; a change in this value is
        /// what triggers time and screen logging.
        /// </summary>
        public ScreenType CurrentScreenForLogs;
        /// <summary>
        /// Set by the CurrentScreen setter to the value it replaces, before the new one is stored.
        /// </summary>
        public ScreenType LastScreen;

        /// <summary>
        /// Value of CurrentScreenForLogs after the previous change, so OnScreenChanged can tell
        /// which screen the accumulated time belongs to.
        /// </summary>
        [SerializeField]
        private ScreenType m_lastScreenForLogs;

        /// <summary>
        /// Category names, also returned by GetIsGameOrPanelFromScreenType to choose between game
        /// and panel time events.
        /// </summary>
        public const string kGame = "game";
        public const string kPanels = "panels";

        /// <summary>
        /// Seconds added by Update since the last reset; cleared in Start, on loading_screen, by
        /// ResetPanelTime and after each logged time.
        /// </summary>
        private float m_currentScreenTime;

        /// <summary>
        /// Receives forwarded scene, screen, start and return events; AddListener skips duplicates
        /// when the instance already exists.
        /// </summary>
        public List<IGoogleAnalyticsLogger> loggers = new List<IGoogleAnalyticsLogger>();

        /// <summary>
        /// Editor toggle: the next Update prints every logger once and turns it back off.
        /// </summary>
        [Header("Editor")]
        public bool logListeners;

        /// <summary>
        /// Invoked once in Start, after the session has been started on a device.
        /// </summary>
        public static UnityAction OnTrackerInitialized;

        public bool screenChanged = true;

        /// <summary>
        /// False from OnAwake until the end of Start.
        /// </summary>
        public bool trackerInitialized;

        /// <summary>
        /// Static, and copied into the tracker in OnAwake, so it must be set before the singleton
        /// awakes.
        /// </summary>
        [Header("States")]
        public static string bundleVersion = string.Empty;

        /// <summary>
        /// Calls Init when no instance exists and returns null if there is still none; otherwise it
        /// finds a missing tracker in the instance's children.
        /// </summary>
        public static CustomGoogleAnalyticsV4 Tracker
        {
            get
            {
                if (Instance == null)
                {
                    Init();
                }

                if (Instance == null)
                {
                    return null;
                }

                if (Instance.tracker == null)
                {
                    Instance.tracker = Instance.GetComponentInChildren<CustomGoogleAnalyticsV4>();
                }

                return Instance.tracker;
            }
        }

        public ScreenType CurrentScreen
        {
            get { return m_currentScreen; }
            // Assigning the same screen still runs OnScreenChanged, but nothing is logged unless
            // the logging screen differs from the previous one.
            private set
            {
                LastScreen = m_currentScreen;
                m_currentScreen = value;
                OnScreenChanged();
            }
        }

        /// <summary>
        /// Resolves the tracker before passing bundleVersion to it through the Tracker property.
        /// </summary>
        protected override void OnAwake()
        {
            trackerInitialized = false;
            if (tracker == null)
            {
                tracker = GetComponentInChildren<CustomGoogleAnalyticsV4>();
            }

            Tracker.bundleVersion = bundleVersion;
        }

        private void Start()
        {
            // Sessions are started only outside the editor, matching the editor/device split of
            // every log method.
            if (!InEditor())
            {
                Tracker.StartSession();
            }

            if (OnTrackerInitialized != null)
            {
                OnTrackerInitialized();
            }

            if (Instance != null)
            {
                // Only the live singleton hooks the scene events, so a second copy of the object
                // does not add handlers.
                if (Instance.Equals(this))
                {
                    // Reads the getter only, so no screen change or time logging happens here.
                    CurrentSceneScreen = CurrentScreen;
                    // The lambdas read currentSceneName when the event fires, not when the
                    // handlers are attached.
                    CCScenesManager.BeforeSceneUnload += () => BeforeSceneLoadedLogs(CCScenesManager.Instance.currentSceneName);
                    CCScenesManager.AfterSceneLoad += () => OnSceneLoadedSetCurrentScenePlusLogs(CCScenesManager.Instance.currentSceneName);
                }
            }

            m_currentScreenTime = 0.0f;
            // Makes the first LogScreenTime call after startup a skip, because the accumulated
            // time does not belong to a real screen yet.
            m_isFirstSceneLoadInGame = true;
            screenChanged = true;
            trackerInitialized = true;
            LogSystemLanguage();
            LogUserData();
            // Removed again in OnDestroy so a destroyed manager is not called on purchases.
            IAPManager.OnProductBoughtCallbackProduct += LogProductBoughtInfo;
        }

        private void OnDestroy()
        {
            IAPManager.OnProductBoughtCallbackProduct -= LogProductBoughtInfo;
        }

        private void Update()
        {
            // Uses scaled frame time, so screen time does not grow while the game's time scale is
            // zero.
            m_currentScreenTime += Time.deltaTime;

            if (logListeners)
            {
                for (int i = 0; i < loggers.Count; i++)
                {
                    Debug.Log(loggers[i].ToString());
                }

                logListeners = false;
            }
        }

        private void OnSceneLoadedSetCurrentScenePlusLogs(string sceneName)
        {
            for (int i = 0; i < loggers.Count; i++)
            {
                loggers[i].OnSceneLoadedSetCurrentScenePlusLogs(sceneName);
            }
        }

        /// <summary>
        /// Loggers see the scene being left before CurrentScreen becomes loading_screen; that
        /// change makes the logging screen differ, which sends the outgoing screen's time.
        /// </summary>
        private void BeforeSceneLoadedLogs(string sceneName)
        {
            for (int i = 0; i < loggers.Count; i++)
            {
                loggers[i].BeforeSceneLoadedLogs(sceneName);
            }

            CurrentScreen = ScreenType.loading_screen;
        }

        public float GetCurrentScreenTime()
        {
            return m_currentScreenTime;
        }

        /// <summary>
        /// Sends category user_session, action age, the age as label and value 0; in the editor
        /// nothing is printed.
        /// </summary>
        public static void LogAgeFromUserInfo()
        {
            if (!TrackerInit())
            {
                return;
            }

            if (!InEditor())
            {
                Tracker.LogEvent("user_session", "age", DataManager.UserInfo.Age.ToString(), 0);
            }
        }

        public static void LogGenderFromUserInfo()
        {
            if (!TrackerInit())
            {
                return;
            }

            if (!InEditor())
            {
                Tracker.LogEvent("user_session", "gender", DataManager.UserInfo.Gender.ToString(), 0);
            }
        }

        /// <summary>
        /// Skips TrackerInit; it runs from Start and again from OnLocalize whenever the language
        /// changes.
        /// </summary>
        public static void LogSystemLanguage()
        {
            if (InEditor())
            {
                ConsoleProDebug.LogToFilter(
                    string.Format("Log Language Event: system_language_{0}",
                        Polyglot.Localization.Instance.SelectedLanguage.ToString().ToLower()), "GoogleAnalytics");
            }
            else
            {
                Tracker.LogEvent("system", "language", Polyglot.Localization.Instance.SelectedLanguage.ToString().ToLower(), 0);
            }
        }

        /// <summary>
        /// If the user has not answered yet, logging waits until UserInfo raises OnAnswered.
        /// </summary>
        public static void LogUserData()
        {
            if (DataManager.UserInfo.Answered)
            {
                OnAnswered();
            }
            else
            {
                DataManager.UserInfo.OnAnswered += OnAnswered;
            }
        }

        private static void OnAnswered()
        {
            LogAgeFromUserInfo();
            LogGenderFromUserInfo();
            ConsoleProDebug.LogToFilter("Logged User Info. Age: " + DataManager.UserInfo.Age, "GoogleAnalytics");
        }

        /// <summary>
        /// On a device this goes straight to the tracker; in the editor the four fields are printed
        /// instead.
        /// </summary>
        public static void LogCustomEvent(string category, string action, string label, int value = 0)
        {
            if (!TrackerInit())
            {
                return;
            }

            if (!InEditor())
            {
                Tracker.LogEvent(category, action, label, value);
            }
            else
            {
                ConsoleProDebug.LogToFilter(
                    string.Format("Log Custom Event. Category: {0} - Action: {1} - Label: {2}  - value: {3}", category,
                        action, label, value), "GoogleAnalytics");
            }
        }

        /// <summary>
        /// Before the singleton exists, the add is deferred to OnInitializedSingleton, and that
        /// deferred add has no duplicate check.
        /// </summary>
        public static void AddListener(IGoogleAnalyticsLogger logger)
        {
            if (Instance == null)
            {
                OnInitializedSingleton += () => { Instance.loggers.Add(logger); };
            }
            else
            {
                if (!Instance.loggers.Contains(logger))
                {
                    Instance.loggers.Add(logger);
                }
            }
        }

        /// <summary>
        /// Does nothing when no instance exists.
        /// </summary>
        public static void RemoveListener(IGoogleAnalyticsLogger logger)
        {
            if (Instance == null)
            {
                return;
            }

            if (Instance.loggers.Contains(logger))
            {
                Instance.loggers.Remove(logger);
            }
        }

        /// <summary>
        /// Null or empty action names are dropped before reaching any logger; LogReturnEvent below
        /// follows the same rule.
        /// </summary>
        public static void LogStartEvent(string actionName, bool isPanel, bool useScreenName)
        {
            if (!TrackerInit() || string.IsNullOrEmpty(actionName))
            {
                return;
            }

            for (int i = 0; i < Instance.loggers.Count; i++)
            {
                Instance.loggers[i].LogStartEvent(actionName, isPanel, useScreenName);
            }
        }

        public static void LogReturnEvent(string actionName, bool isPanel, bool useScreenName)
        {
            if (!TrackerInit() || string.IsNullOrEmpty(actionName))
            {
                return;
            }

            for (int i = 0; i < Instance.loggers.Count; i++)
            {
                Instance.loggers[i].LogReturnEvent(actionName, isPanel, useScreenName);
            }
        }

        private bool m_isFirstSceneLoadInGame = true;

        /// <summary>
        /// Sends the time spent on a screen as a whole number of seconds; Convert.ToInt32 rounds to
        /// nearest and ties to even, so 12.6 seconds sends 13 and 12.5 sends 12.
        /// </summary>
        public static void LogScreenTime(string screenToLog, bool isGame)
        {
            if (!TrackerInit())
            {
                return;
            }

            // Leaving the loading screen only clears the counter, so load time is never reported.
            if (screenToLog == ScreenType.loading_screen.ToString())
            {
                Instance.m_currentScreenTime = 0.0f;
                return;
            }

            // Intervals next to the splash screen and the first interval after startup are not
            // reported.
            if (!TrackerInit() || Instance.LastScreen.Equals(ScreenType.splash_screen) ||
                Instance.CurrentScreenForLogs.Equals(ScreenType.splash_screen) || Instance.m_isFirstSceneLoadInGame)
            {
                // The first-load flag clears only once the logging screen is not the splash
                // screen, so every splash interval is skipped.
                if (!Instance.CurrentScreenForLogs.Equals(ScreenType.splash_screen))
                {
                    Instance.m_isFirstSceneLoadInGame = false;
                }

                return;
            }

            // A game screen sends one time_screen event; a panel sends time_screen_all plus a
            // second event labelled with CurrentSceneScreen when CurrentScreenForLogs is not NULL.
            if (isGame)
            {
                if (!InEditor())
                {
                    Tracker.LogEvent(kGame, screenToLog, "time_screen",
                        Convert.ToInt32(Instance.m_currentScreenTime));
                }
                else
                {
                    ConsoleProDebug.LogToFilter(
                        "Log Time Event: " +
                        string.Format("{0}_{1}_{2}_value_{3}", kGame, screenToLog, "time_screen",
                            Instance.m_currentScreenTime), "GoogleAnalytics");
                }
            }
            else
            {
                if (!InEditor())
                {
                    int value = Convert.ToInt32(Instance.m_currentScreenTime);
                    Tracker.LogEvent(kPanels, screenToLog, "time_screen_all", value);
                    if (Instance.CurrentScreenForLogs != ScreenType.NULL)
                    {
                        Tracker.LogEvent(kPanels, screenToLog,
                            "time_screen_" + Instance.CurrentSceneScreen, value);
                    }
                }
                else
                {
                    // The editor prints only the _all form of the panel event.
                    ConsoleProDebug.LogToFilter(
                        "Log Time Event: " +
                        string.Format("{0}_{1}_{2}_value_{3}", kPanels, screenToLog, "time_screen_all",
                            Instance.m_currentScreenTime), "GoogleAnalytics");
                }
            }

            // Cleared after reporting so the next screen's time starts from zero.
            Instance.m_currentScreenTime = 0.0f;
        }

        /// <summary>
        /// The setter may log the outgoing screen's time before the loggers are told about the new
        /// screen.
        /// </summary>
        public static void SetCurrentScreen(ScreenType currentScreen)
        {
            if (!TrackerInit())
            {
                return;
            }

            Instance.CurrentScreen = currentScreen;
            for (int i = 0; i < Instance.loggers.Count; i++)
            {
                Instance.loggers[i].OnCurrentScreenChanged(Instance.CurrentScreen);
            }
        }

        public static void LogCurrentScreen()
        {
            if (!TrackerInit())
            {
                return;
            }

            // Nothing is logged for the loading screen itself.
            if (Instance.CurrentScreen.Equals(ScreenType.loading_screen))
            {
                return;
            }

            for (int i = 0; i < Instance.loggers.Count; i++)
            {
                Instance.loggers[i].LogCurrentScreen();
            }
        }

        /// <summary>
        /// Sends an _all event and, when a logging screen is set, a per-screen one; action "x" on
        /// map_screen gives labels x_all and x_map_screen.
        /// </summary>
        public static void LogLikeEvent(string actionName)
        {
            if (!TrackerInit())
            {
                return;
            }

            if (!InEditor())
            {
                Tracker.LogEvent(kPanels, "like", actionName + "_all", 0);
                if (Instance.CurrentScreenForLogs != ScreenType.NULL)
                {
                    Tracker.LogEvent(kPanels, "like", actionName + "_" + Instance.CurrentScreenForLogs, 0);
                }
            }
            else
            {
                // The editor prints a single line with the screen suffix when one exists.
                string extraString = Instance.CurrentScreenForLogs != ScreenType.NULL
                    ? "_" + Instance.CurrentScreenForLogs
                    : string.Empty;
                ConsoleProDebug.LogToFilter(
                    "Log Like Event: " +
                    string.Format("{0}_{1}_{2}", kPanels, "like", actionName + extraString), "GoogleAnalytics");
            }
        }

        /// <summary>
        /// Label is click_ followed by the product id; LogOtherGamesRedirection uses redirect_ the
        /// same way.
        /// </summary>
        public static void LogOtherGamesClick(string productId)
        {
            if (!TrackerInit())
            {
                return;
            }

            if (!InEditor())
            {
                Tracker.LogEvent(kPanels, "othergames", "click_" + productId, 0);
            }
            else
            {
                ConsoleProDebug.LogToFilter(
                    "Log Other Games Click: " +
                    string.Format("{0}_{1}_{2}", kPanels, "othergames", "click_" + productId), "GoogleAnalytics");
            }
        }

        public static void LogOtherGamesRedirection(string productId)
        {
            if (!TrackerInit())
            {
                return;
            }

            if (!InEditor())
            {
                Tracker.LogEvent(kPanels, "othergames", "redirect_" + productId, 0);
            }
            else
            {
                ConsoleProDebug.LogToFilter(
                    "Log Other Games Redirection: " +
                    string.Format("{0}_{1}_{2}", kPanels, "othergames", "redirect_" + productId), "GoogleAnalytics");
            }
        }

        /// <summary>
        /// Same two-event pattern as LogLikeEvent, under action calculator.
        /// </summary>
        public static void LogCalculatorEvent(string eventName)
        {
            if (!TrackerInit())
            {
                return;
            }

            if (!InEditor())
            {
                Tracker.LogEvent(kPanels, "calculator", eventName + "_all", 0);
                if (Instance.CurrentScreenForLogs != ScreenType.NULL)
                {
                    Tracker.LogEvent(kPanels, "calculator", eventName + "_" + Instance.CurrentScreenForLogs, 0);
                }
            }
            else
            {
                string extraString = Instance.CurrentScreenForLogs != ScreenType.NULL
                    ? "_" + Instance.CurrentScreenForLogs
                    : string.Empty;
                ConsoleProDebug.LogToFilter(
                    "Log Calculator Event: " +
                    string.Format("{0}_{1}_{2}", kPanels, "calculator", eventName + extraString), "GoogleAnalytics");
            }
        }

        /// <summary>
        /// Same two-event pattern as LogLikeEvent, under action iappanel.
        /// </summary>
        public static void LogIAPEvent(string eventName)
        {
            if (!TrackerInit())
            {
                return;
            }

            if (!InEditor())
            {
                Tracker.LogEvent(kPanels, "iappanel", eventName + "_all", 0);
                if (Instance.CurrentScreenForLogs != ScreenType.NULL)
                {
                    Tracker.LogEvent(kPanels, "iappanel", eventName + "_" + Instance.CurrentScreenForLogs, 0);
                }
            }
            else
            {
                string extraString = Instance.CurrentScreenForLogs != ScreenType.NULL
                    ? "_" + Instance.CurrentScreenForLogs
                    : string.Empty;
                ConsoleProDebug.LogToFilter(
                    "Log IAP Event: " + string.Format("{0}_{1}_{2}", kPanels, "iappanel", eventName + extraString),
                    "GoogleAnalytics");
            }
        }

        public static void LogForParentsClick(string clickType)
        {
            if (!TrackerInit())
            {
                return;
            }

            if (!InEditor())
            {
                Tracker.LogEvent(kPanels, "forparents", "click_" + clickType, 0);
            }
            else
            {
                ConsoleProDebug.LogToFilter(
                    "Log For Parents Click: " +
                    string.Format("{0}_{1}_{2}", kPanels, "forparents", "click_" + clickType), "GoogleAnalytics");
            }
        }

        /// <summary>
        /// Builds one item hit per purchase from the store product: transaction id, store-specific
        /// id as name, product id as SKU, localized price as double and quantity fixed at 1.
        /// </summary>
        public static void LogProductBoughtInfo(UnityEngine.Purchasing.Product p)
        {
            if (!TrackerInit())
            {
                return;
            }

            Tracker.LogItem(new ItemHitBuilder()
                .SetTransactionID(p.transactionID)
                .SetName(p.definition.storeSpecificId)
                .SetSKU(p.definition.id)
                .SetPrice(Convert.ToDouble(p.metadata.localizedPrice))
                .SetQuantity(1)
                .SetCurrencyCode(p.metadata.isoCurrencyCode)
            );
        }

        /// <summary>
        /// Unlike the other loggers this does not check TrackerInit; on a device the exception is
        /// skipped when no tracker is found.
        /// </summary>
        public static void LogException(string exception, bool isFatal)
        {
            if (!InEditor())
            {
                CustomGoogleAnalyticsV4 currentTracker = Tracker;
                if (currentTracker != null)
                {
                    currentTracker.LogException(exception, isFatal);
                }
            }
            else
            {
                ConsoleProDebug.LogToFilter("Log Exception: " + exception + ". Is fatal: " + isFatal,
                    "GoogleAnalytics");
            }
        }

        /// <summary>
        /// Called by the localization system, so a language change is reported again.
        /// </summary>
        public void OnLocalize()
        {
            LogSystemLanguage();
        }

        /// <summary>
        /// Lets callers restart the interval, for example when a panel opens, without logging the
        /// time spent so far.
        /// </summary>
        public static void ResetPanelTime()
        {
            if (!TrackerInit())
            {
                return;
            }

            Instance.m_currentScreenTime = 0.0f;
        }

        public void SetCurrentScreenSameAsScene()
        {
            if (!TrackerInit())
            {
                return;
            }
        }

        /// <summary>
        /// Screen types not listed here, such as splash, other or NULL, leave both screen fields
        /// unchanged. Going from map_screen to for_parents_screen sets the logging screen to
        /// for_parents while the scene screen stays map_screen, so map time is logged as a game
        /// event.
        /// </summary>
        private void OnScreenChanged()
        {
            switch (m_currentScreen)
            {
                case ScreenType.minigame_screen:
                case ScreenType.paintshop_screen:
                case ScreenType.map_screen:
                case ScreenType.main_menu_screen:
                    CurrentSceneScreen = m_currentScreen;
                    CurrentScreenForLogs = m_currentScreen;
                    break;
                case ScreenType.for_parents_screen:
                case ScreenType.other_games_screen:
                case ScreenType.loading_screen:
                    CurrentScreenForLogs = m_currentScreen;
                    break;
            }

            // Screen time is logged only when the logging screen actually changes, so repeated
            // sets of the same screen keep accumulating.
            if (m_lastScreenForLogs != CurrentScreenForLogs)
            {
                LogScreenTime(Instance.m_lastScreenForLogs.ToString(),
                    GetIsGameOrPanelFromScreenType(m_lastScreenForLogs) == kGame);
                LogCurrentScreen();
            }

            // Updated after logging so the time just sent is charged to the screen being left.
            m_lastScreenForLogs = CurrentScreenForLogs;
        }

        /// <summary>
        /// Restores the scene screen, for example after a panel closes, running the setter and so
        /// possibly logging the panel's time.
        /// </summary>
        public static void SetCurrentScreenSameAsSceneScreen()
        {
            if (Instance)
            {
                Instance.CurrentScreen = Instance.CurrentSceneScreen;
            }
        }

        /// <summary>
        /// NULL, loading, other and splash also count as game; every other screen type, such as
        /// for_parents or other_games, is a panel.
        /// </summary>
        public static string GetIsGameOrPanelFromScreenType(ScreenType screenType)
        {
            switch (screenType)
            {
                case ScreenType.minigame_screen:
                case ScreenType.paintshop_screen:
                case ScreenType.map_screen:
                case ScreenType.main_menu_screen:
                case ScreenType.NULL:
                case ScreenType.loading_screen:
                case ScreenType.other_screen:
                case ScreenType.splash_screen:
                    return kGame;
                default:
                    return kPanels;
            }
        }

        /// <summary>
        /// Checks the field directly, so it never triggers Init or the child lookup done by the
        /// Tracker property.
        /// </summary>
        private static bool TrackerInit()
        {
            if (Instance == null || Instance.tracker == null)
            {
                ConsoleProDebug.LogToFilter("Tracker or Instance not initialized, not logging info",
                    "GoogleAnalytics");
                return false;
            }

            return true;
        }

        private static bool InEditor()
        {
            return Application.isEditor;
        }
    }
}
