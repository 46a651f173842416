/*
 * Routes gameplay analytics to a Google Analytics tracker and to Firebase. Three single-slot
 * timers track the current road level, game mode and minigame, and a list holds extra "deletable"
 * timers. Update advances these timers every frame with Time.deltaTime, and OnApplicationPause
 * freezes all but the minigame slot. Ending a timer logs its elapsed seconds, rounded to an
 * integer, plus how it ended, then clears it. The deletable list is logged and emptied when a road
 * level or mode starts or ends, the screen changes, or the component is destroyed, and the Google
 * Analytics helpers do nothing when the instance or tracker is missing.
 */
using UnityEngine;
using ELLEDEX.IAP;
using System;
using Polyglot;
using ELLEDEX;
using UnityEngine.Purchasing;
using System.Collections.Generic;
using UnityEngine.Events;

namespace CR.Managers
{
    public class GaManagerRoadworks : Singleton<GaManagerRoadworks>, ILocalize
    {
        public CustomGoogleAnalyticsV4 GATracker;

        [SerializeField]
        List<EventWithTimer> deletableTimers = new List<EventWithTimer>();

        [SerializeField]
        string currentScreenName = "splash_screen";

        EventWithTimer currentRoadLevelEvent;

        EventWithTimer currentGameModeEvent;

        EventWithTimer currentMinigameEvent;

        public string currentBuyScreenName = string.Empty;

        void Start()
        {
            ABTest();

            LogSystemLanguage();
            LogUserDataWhenAnswered();

            // OnDestroy removes this handler again, so the static purchase event stops calling
            // into a destroyed component.
            IAPManager.OnProductBoughtCallbackProduct += LogProductBoughtInfo;

            if (GAManager.Instance != null)
            {
                GameObject.Destroy(GAManager.Instance);
            }
        }

        void ABTest() 
        {
            List<DateTime> dates = new List<DateTime>();
            dates.Add(new DateTime(2017,11,7));

            // Day, month and year are compared separately against today's local date, and the loop
            // stops at the first full match.
            for (int i = 0; i < dates.Count; ++i) 
            {
                if (DateTime.Now.Day == dates[i].Day)
                {
                    if (DateTime.Now.Month == dates[i].Month)
                    {
                        if (DateTime.Now.Year == dates[i].Year)
                        {
                            Debug.Log("Today is a day of AB TEST !");

                            // A player who already has a stored panel type keeps it.
                            if (!PlayerPrefs.HasKey("vehicle_panel_locked_type"))
                            {
                                // Random.Range with floats includes both ends, so a roll of 50 or
                                // below stores vehicle and any higher roll stores tool; a roll of
                                // 73.2 gives tool.
                                float value = UnityEngine.Random.Range(0.0f,100.0f);

                                if (value <= 50.0f)
                                {
                                    PlayerPrefs.SetString("vehicle_panel_locked_type","vehicle");
                                }
                                else if (value <= 100.0f)
                                {
                                    PlayerPrefs.SetString("vehicle_panel_locked_type","tool");
                                }
                            }
                            break;
                        }
                    }
                }
                
            }

            if (PlayerPrefs.HasKey("vehicle_panel_locked_type"))
            {
                PlayerPrefs.SetString("vehicle_panel_locked_type","vehicle");
            }

            if (PlayerPrefs.HasKey("free_vehicle"))
            {
                PlayerPrefs.SetString("free_vehicle","grue");
            }
        }

        void OnDestroy()
        {
            // Deletable timers are logged first, then the three current events are logged as ended
            // by Return. Road level and game mode send the ended value as an integer, the minigame
            // as text.
            EndDeletableEvents();

            Debug.Log("DESTROYING GA ROADWORKS");

            EndEventByReference(ref currentGameModeEvent, LogEventCallback.Return, true);
            EndEventByReference(ref currentRoadLevelEvent, LogEventCallback.Return, true);
            EndEventByReference(ref currentMinigameEvent, LogEventCallback.Return, false);

            IAPManager.OnProductBoughtCallbackProduct -= LogProductBoughtInfo;
        }

        void Update()
        {
            // Current-event timers advance only while they have a non-empty name; deletable timers
            // advance unconditionally.
            if (currentRoadLevelEvent != null && currentRoadLevelEvent.eventName != string.Empty)
                currentRoadLevelEvent.UpdateTimer(Time.deltaTime);

            if (currentGameModeEvent != null && currentGameModeEvent.eventName != string.Empty)
                currentGameModeEvent.UpdateTimer(Time.deltaTime);

            if (currentMinigameEvent != null && currentMinigameEvent.eventName != string.Empty)
                currentMinigameEvent.UpdateTimer(Time.deltaTime);

            for (int i = 0; i < deletableTimers.Count; ++i)
            {
                deletableTimers[i].UpdateTimer(Time.deltaTime);
            }
        }

        /// <summary>
        /// While the app is paused the road level, game mode and deletable timers stop
        /// accumulating; the flag is cleared again on resume.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (currentRoadLevelEvent != null)
                currentRoadLevelEvent.SetPaused(pause);

            if (currentGameModeEvent != null)
                currentGameModeEvent.SetPaused(pause);

            for (int i = 0; i < deletableTimers.Count; ++i)
            {
                if (deletableTimers[i] != null)
                    deletableTimers[i].SetPaused(pause);
            }
        }

        /// <summary>
        /// Re-sends the language event whenever the localisation changes.
        /// </summary>
        public void OnLocalize()
        {
            LogSystemLanguage();
        }

        public static void LogProductBoughtInfo(Product p)
        {
            if (!TrackerInit())
            {
                return;
            }

            // Revenue is the store's localized price converted from decimal to double, in the
            // currency given by isoCurrencyCode; tax and shipping are sent as zero.
            Instance.GATracker.LogTransaction(new TransactionHitBuilder()
                .SetTransactionID(p.transactionID)
                .SetAffiliation("Store")
                .SetRevenue((double) p.metadata.localizedPrice)
                .SetTax(0.0)
                .SetShipping(0.0)
                .SetCurrencyCode(p.metadata.isoCurrencyCode));
        }

        public static void LogAgeFromUserInfo()
        {
            if (!TrackerInit())
            {
                return;
            }

            // In the editor the age is only written to the console filter, not sent to the
            // tracker.
            if (!InEditor())
            {
                Instance.GATracker.LogEvent("user_session", "age", DataManager.UserInfo.Age.ToString(), 0L);
            }
            else
            {
                ConsoleProDebug.LogToFilter(String.Format("Log Age Event: user_session_age_{0}", DataManager.UserInfo.Age.ToString()), "GoogleAnalytics");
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
                Instance.GATracker.LogEvent("user_session", "gender", DataManager.UserInfo.Gender.ToString(), 0L);
            }
            else
            {
                ConsoleProDebug.LogToFilter(String.Format("Log Gender Event: user_session_gender_{0}", DataManager.UserInfo.Gender.ToString()), "GoogleAnalytics");
            }
        }

        public static void LogSystemLanguage()
        {
            if (!TrackerInit())
            {
                return;
            }

            if (InEditor())
            {
                ConsoleProDebug.LogToFilter(String.Format("Log Language Event: system_language_{0}", Localization.Instance.SelectedLanguage.ToString().ToLower()), "GoogleAnalytics");
            }
            else
            {
                // The label is the selected language's enum name in lower case.
                Instance.GATracker.LogEvent("system", "language", Localization.Instance.SelectedLanguage.ToString().ToLower(), 0L);
            }
        }

        public static void LogUserDataWhenAnswered()
        {
            // Answers that already exist are logged now; otherwise OnAnswered is subscribed, so
            // age and gender go out once the player answers.
            if (DataManager.UserInfo.Answered) 
            {
                OnAnswered();
            }
            else
            {
                DataManager.UserInfo.OnAnswered += OnAnswered;
            }
        }

        static void OnAnswered()
        {
            LogAgeFromUserInfo();
            LogGenderFromUserInfo();
        }

        public static void LogGoogleAnalytics(string action, string label, int value)
        {
            if (!TrackerInit())
            {
                return;
            }

            ConsoleProDebug.LogToFilter("Event: game_" + action + "_" + label + "_" + value.ToString(), "GoogleAnalytics");
            // Every event sent through here uses the category game, with the given action and
            // label and value as the event value.
            Instance.GATracker.LogEvent("game", action, label, value);
        }

        #region Deletable Timers

        /// <summary>
        /// Only timers added to the list are advanced by Update and can be found by EndEventInRoad;
        /// one created with addToDeletableList false is just returned to the caller.
        /// </summary>
        public static EventWithTimer StartEventInRoad(string name, bool addToDeletableList = true)
        {
            if (Instance == null)
                Init();

            EventWithTimer eventWithTimer = new EventWithTimer(name);

            if (addToDeletableList)
                Instance.deletableTimers.Add(eventWithTimer);

            ConsoleProDebug.LogToFilter("Event: " + eventWithTimer.eventName + "_Started", "GoogleAnalytics");

            return eventWithTimer;
        }

        /// <summary>
        /// Logs the first list timer with this name to Firebase and Google Analytics, with its
        /// seconds rounded to the nearest integer and ties to even: 12.5 logs 12 and 12.6 logs 13.
        /// An unknown name logs a warning and returns. With duplicate names only the first match is
        /// logged and removed.
        /// </summary>
        public static void EndEventInRoad(string name, bool removeFromList = true)
        {
            if (Instance == null)
                Init();

            EventWithTimer timer = Instance.FindTimerInListByEventName(name);

            if (timer == null)
                return;

            if (!string.IsNullOrEmpty(name))
            {
                int timerResult = Convert.ToInt32(timer.GetTime());

                ConsoleProDebug.LogToFilter("Event: timer for event is " + timerResult, "GoogleAnalytics");

                FirebaseAnalytics.LogEvent(name, "Time", timerResult);
                LogGoogleAnalytics(name, "Time", timerResult);

                if (removeFromList)
                    Instance.deletableTimers.Remove(Instance.FindTimerInListByEventName(name));
            }
        }

        #endregion

        #region Timer Events

        /// <summary>
        /// Flushes the deletable timers, logs any running road level as ended with callbackLog, and
        /// starts a fresh timer under the new name.
        /// </summary>
        public static void StartRoadLevel(string nameOfNewLevel, LogEventCallback callbackLog)
        {
            if (Instance == null)
                Init();

            if (Instance != null)
            {
				EndDeletableEvents();
                EndEventAndStartNewOne(ref Instance.currentRoadLevelEvent, nameOfNewLevel, callbackLog, true);
            }
        }

        public static void EndRoadLevel(LogEventCallback callbackLog, bool logAsInt = true)
        {
            if (Instance != null)
            {
				EndDeletableEvents();
                EndEventByReference(ref Instance.currentRoadLevelEvent, callbackLog, logAsInt);
            }
        }

        public static void StartRoadMode(bool isCity, LogEventCallback callbackLog)
        {
            if (Instance == null)
                Init();

            if (Instance != null)
            {
				EndDeletableEvents();
                // The mode event name is one of two fixed strings chosen by isCity.
                string eventName = isCity ? "game_mode_city" : "game_mode_road";
                EndEventAndStartNewOne(ref Instance.currentGameModeEvent, eventName, callbackLog, true);
                ConsoleProDebug.LogToFilter("Event: " + Instance.currentGameModeEvent.eventName + "_Started", "GoogleAnalytics");
            }
        }

        public static void EndRoadMode(LogEventCallback callbackLog, bool logAsInt = true)
        {
            if (Instance != null)
            {
				EndDeletableEvents();

                if (Instance.currentGameModeEvent != null)
                {
                    ConsoleProDebug.LogToFilter("Event: " + Instance.currentGameModeEvent + ": Time_" + Instance.currentGameModeEvent.GetTime().ToString(), "GoogleAnalytics");
                }

                EndEventByReference(ref Instance.currentGameModeEvent, callbackLog, logAsInt);
            }
        }

        /// <summary>
        /// Replaces any running minigame timer without logging it. By default it also pauses the
        /// road level timer, so that timer does not grow while the minigame runs.
        /// </summary>
        public static void StartMinigameLevel(string minigameName, bool pauseRoadLevel = true)
        {
            if (Instance == null)
                Init();

            if (Instance != null)
            {
                Instance.currentMinigameEvent = new EventWithTimer(minigameName);

                ConsoleProDebug.LogToFilter("Event: " + minigameName + "_Started", "GoogleAnalytics");

                if (pauseRoadLevel && Instance.currentRoadLevelEvent != null)
                {
                    Instance.currentRoadLevelEvent.SetPaused(true);
                }
            }
        }

        /// <summary>
        /// With logAsInt the Ended parameter is the enum's numeric value, otherwise its name.
        /// </summary>
        public static void EndMinigameLevel(LogEventCallback callbackType , bool logAsInt = false)
        {
            if (Instance == null)
                Init();

            if (Instance != null && Instance.currentMinigameEvent != null)
            {
                int eventTimer = Convert.ToInt32(Instance.currentMinigameEvent.GetTime());

                Parameter switchBetweenInts = logAsInt ? new Parameter("Ended", (int) callbackType) : new Parameter("Ended", callbackType.ToString());
                Parameter[] analEvents = { new Parameter("Time", eventTimer), switchBetweenInts } ;

                if (!string.IsNullOrEmpty(Instance.currentMinigameEvent.eventName))
                {
                    FirebaseAnalytics.LogEvent(Instance.currentMinigameEvent.eventName, analEvents);
                    LogGoogleAnalytics(Instance.currentMinigameEvent.eventName, "Time", eventTimer);
                    LogGoogleAnalytics(Instance.currentMinigameEvent.eventName,"Ended_" + callbackType.ToString(), 0);
                }
                
                // Cleared before the road level is resumed; the road level timer is unpaused
                // whether or not StartMinigameLevel paused it.
                Instance.currentMinigameEvent = null;

                if (Instance.currentRoadLevelEvent != null)
                {
                    Instance.currentRoadLevelEvent.SetPaused(false);
                }
            }
        }

		#endregion

        #region Firebase

        public static void LogSelectedObject(string sceneName, string objectName)
        {
            FirebaseAnalytics.LogEvent("selected_object",
                "object", objectName);
            LogGoogleAnalytics("selected_object", objectName, 0);
        }

        public static void SetCurrentScreen(string screenName, ScreenTypeRoadworks screenType)
        {
            // Only a change of screen name is reported, and each change first flushes the
            // deletable timers, so they never outlive the screen they started on.
            if (Instance != null && Instance.currentScreenName != screenName)
            {
                EndDeletableEvents();
                FirebaseAnalytics.SetCurrentScreen(screenName, screenType.ToString());
                Instance.GATracker.LogScreen(screenName);
                Instance.currentScreenName = screenName;
            }
        }

        #endregion

        #region Utils
        static bool InEditor()
        {
            return Application.isEditor;
        }

        static bool TrackerInit()
        {
            if (Instance == null || Instance.GATracker == null)
            {
                ConsoleProDebug.LogToFilter("Tracker or Instance not initialized, not logging info", "GoogleAnalytics");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ends the referenced event if one is running, then replaces it; the ref parameter lets
        /// callers pass their own field so it is updated in place.
        /// </summary>
        static void EndEventAndStartNewOne(ref EventWithTimer roadLevelEvent, string nameOfNewLevel, LogEventCallback lastModeCallbackLog, bool logAsInt)
        {
            if (roadLevelEvent != null)
            {
                EndEventByReference(ref roadLevelEvent, lastModeCallbackLog, logAsInt);
            }

            StartEventByRefence(ref roadLevelEvent, nameOfNewLevel);
        }

        static void StartEventByRefence(ref EventWithTimer eventWithTimer, string eventName)
        {
            eventWithTimer = new EventWithTimer(eventName);
            ELLEDEX.DebugManager.Log(eventName + "_Started");
        }

        /// <summary>
        /// The Ended text is Exit_Game when callbackLog is Return and Finished otherwise. Firebase
        /// gets Time plus Ended as either the enum's int value (logAsInt) or that text. Google
        /// Analytics gets two events, Time and Ended_ followed by the text. For Return after 37.4 s
        /// with logAsInt false, the sent values are Time 37 and Ended Exit_Game.
        /// </summary>
        static void EndEventByReference(ref EventWithTimer eventWithTimer, LogEventCallback callbackLog , bool logAsInt)
        {
            if (Instance == null || eventWithTimer == null)
            {
                return;
            }

            Parameter logFinished = new Parameter("Ended", "null");
            string eventEnded = callbackLog.ToString().Equals(LogEventCallback.Return.ToString()) ? "Return" : "Finished";

            if (callbackLog.ToString().Equals(LogEventCallback.Return.ToString()))
            {
                eventEnded = "Exit_Game";
            }

            int eventTimer = Convert.ToInt32(eventWithTimer.GetTime());

            if(logAsInt)
            {
                int numVal = (int) callbackLog;
                logFinished = new Parameter("Ended", numVal);
            }
            else
            {
                logFinished = new Parameter("Ended", eventEnded);
            }
            
            Parameter[] analEvents = { new Parameter("Time", eventTimer), logFinished } ;

            if (!string.IsNullOrEmpty(eventWithTimer.eventName))
            {
                FirebaseAnalytics.LogEvent(eventWithTimer.eventName, analEvents);
                LogGoogleAnalytics(eventWithTimer.eventName, "Time", eventTimer);
                LogGoogleAnalytics(eventWithTimer.eventName, "Ended_" + eventEnded, 0);

                ConsoleProDebug.LogToFilter("Event: " + eventWithTimer.eventName + "_Time_" + eventTimer.ToString(), "GoogleAnalytics");
            }
            // The caller's field is cleared even when an empty name meant nothing was logged.
            eventWithTimer = null;
        }

        static void EndDeletableEvents()
        {
            if (Instance == null)
                return;

            // Each timer with a name is logged with its rounded seconds. The list is then cleared,
            // including entries skipped for a null or empty name.
            foreach (EventWithTimer timer in Instance.deletableTimers)
            {
                if (timer != null && !string.IsNullOrEmpty(timer.eventName))
                {
                    int eventTimer = Convert.ToInt32(timer.GetTime());
                    FirebaseAnalytics.LogEvent(timer.eventName, "Time", eventTimer);
                    LogGoogleAnalytics(timer.eventName, "Time", eventTimer);
                    ConsoleProDebug.LogToFilter("Event: " + timer.eventName + "_Time_" + eventTimer.ToString(), "GoogleAnalytics");
                }
            }
            Instance.deletableTimers.Clear();
        }

        /// <summary>
        /// Linear search that returns the first timer whose name equals eventName, or null after a
        /// warning.
        /// </summary>
        EventWithTimer FindTimerInListByEventName(string eventName)
        {
            for (int i = 0; i < deletableTimers.Count; ++i)
            {
                if (Instance.deletableTimers[i].eventName.Equals(eventName))
                {
                    return Instance.deletableTimers[i];
                }
            }

            Debug.LogWarning("Event name not found, returning null");
            return null;
        }

        #endregion
    }
}
