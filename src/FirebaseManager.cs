/*
 * Times gameplay activities in seconds of unpaused frame time and reports each one as an analytics
 * event when it ends. The singleton holds a session timer started on awake, one level timer, one
 * mini-game timer and a list of secondary timers. Update advances the level, mini-game, session and
 * listed timers by frame delta, and app pause freezes all but the mini-game's. Starting or ending a
 * level, or changing screen, first reports and clears every listed timer, so none of them outlives
 * such a transition.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase.Analytics;
using ELLEDEX;

public class FirebaseManager : Singleton<FirebaseManager>
{
    #region Constants

    public const string kGameSessionEvent = "game_session";
    public const string kLevelRoadEvent = "road_level";
    /// <summary>
    /// Used as the parameter key that holds how an activity ended, not as an event name.
    /// </summary>
    public const string kFinishEvent = "ended";
    public const string kParamStarted = "started";
    public const string kParamTime = "time";
    public const string kParamReturn = "return";
    public const string kParamFinished = "finished";
    public const string kParamExitGame = "exit_game";
    public const string kParamEventName = "name";

    #endregion

    #region Firebase Events

    /// <summary>
    /// Single-slot timers: each is set to null once it has been reported, so null means nothing is
    /// running in that slot.
    /// </summary>
    private EventWithTimer gameSessionEvent;
    private EventWithTimer levelEvent;
    private EventWithTimer minigameEvent;

    /// <summary>
    /// Timers from StartRoadEvent; each is reported under its own name with only a time parameter,
    /// either by EndRoadEvent one at a time or by EndDeletableEvents all at once.
    /// </summary>
    private List<EventWithTimer> deletableTimers = new List<EventWithTimer>();

    /// <summary>
    /// Compared in SetCurrentScreen, so repeating the same screen neither re-sends it nor flushes
    /// the listed timers.
    /// </summary>
    [SerializeField]
    private string currentScreenName = "splash_screen";

    #endregion
    #region Singleton Implementation

    protected override void OnAwake()
    {
        StartEventByRefence(ref gameSessionEvent, kGameSessionEvent);
    }

    #endregion

    #region Mono-Behaviour Life Cycle

    void OnDestroy()
    {
        // OnApplicationQuit has already reported and nulled the session timer, so this call
        // returns early and the session is logged once; it only reports when the object is
        // destroyed without a quit first.
        EndEventByReference(ref gameSessionEvent, LogEventCallback.ExitGame, false, true);
    }

    /// <summary>
    /// A paused timer ignores the delta, so time spent paused is never counted.
    /// </summary>
    void Update()
    {
        if(levelEvent != null)
            levelEvent.UpdateTimer(Time.deltaTime);

        if(minigameEvent != null)
            minigameEvent.UpdateTimer(Time.deltaTime);

        if(gameSessionEvent != null)
            gameSessionEvent.UpdateTimer(Time.deltaTime);

        for(int x = 0; x < deletableTimers.Count; x++)
            deletableTimers[x].UpdateTimer(Time.deltaTime);
    }

    // Life Cycle Setup for Mobiles
    void OnApplicationPause(bool pause)
    {
        // Sets each timer's pause flag, so Update adds nothing to it until the app resumes.
        if(levelEvent != null)
            levelEvent.SetPaused(pause);

        if(gameSessionEvent != null)
            gameSessionEvent.SetPaused(pause);

        for(int x = 0; x < deletableTimers.Count; x++)
        {
            if(deletableTimers[x] != null)
                deletableTimers[x].SetPaused(pause);
        }
    }

    void OnApplicationQuit()
    {
        // Listed timers are flushed first, then the level is sent as road_level with exit_game,
        // then the session under its own name.
        EndDeletableEvents();

        EndEventByReference(ref levelEvent, LogEventCallback.ExitGame, true, true);
        EndEventByReference(ref gameSessionEvent, LogEventCallback.ExitGame, false, true);
    }

    #endregion

    #region External Call Methods

    /// <summary>
    /// With addToDeletableList false, the caller holds the only reference, and nothing here
    /// advances or reports that timer.
    /// </summary>
    public static EventWithTimer StartRoadEvent(string name, bool addToDeletableList = true)
    {
        if(Instance == null)
            Init(null);

        EventWithTimer roadEvent = new EventWithTimer(name);

        if(addToDeletableList)
            Instance.deletableTimers.Add(roadEvent);

        DebugManager.LogFirebase(roadEvent.eventName + "_" + roadEvent.eventParamName + "_started");

        return roadEvent;
    }

    public static void EndRoadEvent(string name, bool removeFromList = true)
    {
        if(Instance == null)
            Init(null);

        // Takes the first listed timer with this name, so with duplicates the earliest-added one
        // is reported; on a miss a warning is logged and nothing is sent.
        EventWithTimer roadEvent = Instance.FindTimerInListByEventName(name);

        if(roadEvent == null)
            return;

        // A single time parameter in seconds, e.g. a timer that ran 750 unpaused frames of 1/60 s
        // logs time=12.5.
        FirebaseAnalytics.LogEvent(
            name,
            kParamTime, roadEvent.GetTime()
        );

        // With removeFromList false, the timer stays listed, keeps counting and is reported again
        // by the next flush.
        if(removeFromList)
            Instance.deletableTimers.Remove(Instance.FindTimerInListByEventName(name));

        DebugManager.LogFirebase(roadEvent.eventName + ": time_" + roadEvent.GetTime());
    }

    public static void StartRoadLevel(string nameOfLevel, LogEventCallback callbackLog)
    {
        if(Instance == null)
            Init(null);

        if(Instance != null)
        {
            // Secondary timers are reported as ended before the running level is logged with
            // callbackLog and replaced by a new one.
            EndDeletableEvents();
            EndRoadLevelAndStartNewOne(ref Instance.levelEvent, nameOfLevel, callbackLog);
        }
    }

    /// <summary>
    /// Unlike the start methods, this never calls Init, so without an instance nothing is ended.
    /// </summary>
    public static void EndRoadLevel(LogEventCallback callbackLog, bool logAsInt = true)
    {
        if(Instance != null)
        {
            EndDeletableEvents();
            EndEventByReference(ref Instance.levelEvent, callbackLog, true, true);
        }
    }

    public static void StartMinigameLevel(string minigameName, bool pauseRoadLevel = true)
    {
        if(Instance == null)
            Init(null);

        if(Instance != null)
        {
            // Replaces any mini-game already running without reporting it.
            Instance.minigameEvent = new EventWithTimer(minigameName);
            DebugManager.LogFirebase(minigameName + "_started");
            
            // Keeps mini-game time out of the level's duration until EndMinigameLevel resumes the
            // level timer.
            if(pauseRoadLevel)
            {
                if(Instance.levelEvent != null)
                    Instance.levelEvent.SetPaused(true);
            }
        }
    }

    public static void EndMinigameLevel(LogEventCallback callbackType, bool logAsInt = false)
    {
        if(Instance == null)
            Init(null);

        if(Instance != null)
        {
            if(Instance.minigameEvent != null)
            {
                // The ending reason is sent either as the enum's numeric value or as its name.
                Parameter param = logAsInt ? new Parameter(kFinishEvent, (long)callbackType) : new Parameter(kFinishEvent, callbackType.ToString());

                Parameter[] parameters = new Parameter[]
                {
                    new Parameter(kParamTime, Instance.minigameEvent.GetTime()),
                    param
                };

                FirebaseAnalytics.LogEvent(Instance.minigameEvent.eventName, parameters);
                // Clearing the slot makes a second End call do nothing.
                Instance.minigameEvent = null;

                // Resumes the level timer whether or not StartMinigameLevel paused it.
                if(Instance.levelEvent != null)
                    Instance.levelEvent.SetPaused(false);
            }
        }
    }

    public static void LogSelectedObject(string sceneName, string objectName)
    {
        // The scene name is the parameter key and the object name is its value.
        FirebaseAnalytics.LogEvent("selected_object", sceneName, objectName);
    }

    public static void SetCurrentScreen(string screenName, ScreenType screenType)
    {
        if(Instance != null)
        {
            // Only a real change of screen flushes the listed timers and reports the screen, with
            // its type sent by enum name.
            if(Instance.currentScreenName != screenName)
            {
                EndDeletableEvents();
                FirebaseAnalytics.SetCurrentScreen(screenName, screenType.ToString());
                Instance.currentScreenName = screenName;
            }
        }
    }

    #endregion
    #region Internal Helper Methods

    private static void EndRoadLevelAndStartNewOne(ref EventWithTimer roadLevelEvent, string newLabel, LogEventCallback lastModeCallbackLog)
    {
        if(roadLevelEvent != null)
            EndEventByReference(ref roadLevelEvent, lastModeCallbackLog, true, true);

        StartEventByRefence(ref roadLevelEvent, newLabel);
    }

    private static void StartEventByRefence(ref EventWithTimer eventWithTimer, string eventName)
    {
        eventWithTimer = new EventWithTimer(eventName);
        DebugManager.LogFirebase(eventName + "_started");
    }

    /// <summary>
    /// Reports one timer's time and ending, then nulls the caller's variable through ref; road
    /// events all share the road_level event name, while the others use the timer's own name.
    /// </summary>
    private static void EndEventByReference(ref EventWithTimer eventWithTimer, LogEventCallback callbackLog, bool isRoadEvent, bool logAsInt = true)
    {
        if(Instance == null)
            return;

            if(eventWithTimer == null)
                return;

            // Return maps to return, ExitGame to exit_game, and any other value to finished.
            string stateLog = callbackLog.Equals(LogEventCallback.Return) ? kParamReturn : kParamFinished;

            if(callbackLog.Equals(LogEventCallback.ExitGame))
                stateLog = kParamExitGame;

            Parameter[] parameters = new Parameter[]
            {
                new Parameter(kParamTime, eventWithTimer.GetTime()),
                new Parameter(kFinishEvent, stateLog)
            };

            if(isRoadEvent)
                FirebaseAnalytics.LogEvent(kLevelRoadEvent, parameters);
            else
                FirebaseAnalytics.LogEvent(eventWithTimer.eventName, parameters);

            if(isRoadEvent)
                DebugManager.LogFirebase(eventWithTimer.eventName + "_" + eventWithTimer.eventParamName + "_" + stateLog);
            else
                DebugManager.LogFirebase(eventWithTimer.eventName + "_" + stateLog);

            DebugManager.LogFirebase(eventWithTimer.eventName + "_time_" + eventWithTimer.GetTime());

            // Because the parameter is ref, this clears the field passed in (levelEvent or
            // gameSessionEvent) itself.
            eventWithTimer = null;
    }

    private static void EndDeletableEvents()
    {
        if(Instance == null)
            return;

        // Null entries are skipped; the list is emptied afterwards, so each timer is reported only
        // once here.
        for(int x = 0; x < Instance.deletableTimers.Count; x++)
        {
            if(Instance.deletableTimers[x] != null)
            {
                FirebaseAnalytics.LogEvent(
                    Instance.deletableTimers[x].eventName,
                    kParamTime, Instance.deletableTimers[x].GetTime()
                );

                DebugManager.LogFirebase(Instance.deletableTimers[x].eventName + "_time_" + Instance.deletableTimers[x].GetTime());
            }
        }

        Instance.deletableTimers.Clear();
    }

    /// <summary>
    /// Linear search by eventName that returns the first match.
    /// </summary>
    private EventWithTimer FindTimerInListByEventName(string eventName)
    {
        for(int x = 0; x < deletableTimers.Count; x++)
        {
            if(Instance.deletableTimers[x].eventName.Equals(eventName))
                return Instance.deletableTimers[x];
        }

        Debug.LogWarning("Event name not found, returning null");
        return null;
    }

    /// <summary>
    /// Same search, matching on eventParamName instead.
    /// </summary>
    private EventWithTimer FindTimerRoadEventByParamName(string eventParamName)
    {
        for(int x = 0; x < deletableTimers.Count; x++)
        {
            if(Instance.deletableTimers[x].eventParamName.Equals(eventParamName))
                return Instance.deletableTimers[x];
        }

        Debug.LogWarning("Event name not found, returning null");
        return null;
    }

    #endregion
}

/// <summary>
/// Holds no clock of its own: time grows only when an owner calls UpdateTimer.
/// </summary>
public class EventWithTimer
{
    public string eventName = string.Empty;
    public string eventParamName = string.Empty;
    private float timer;
    private bool paused;

    /// <summary>
    /// Leaves eventParamName as string.Empty.
    /// </summary>
    public EventWithTimer(string eventName)
    {
        this.eventName = eventName;
        this.timer = 0f;
        this.paused = false;
    }

    public EventWithTimer(string eventName, string eventParamName)
    {
        this.eventName = eventName;
        this.eventParamName = eventParamName;
        this.timer = 0f;
        this.paused = false;
    }

    public void SetPaused(bool paused)
    {
        this.paused = paused;
    }

    public void UpdateTimer(float deltaTime)
    {
        if(!paused)
        {
            // E.g. three unpaused frames of 0.016 s give 0.048.
            timer += deltaTime;
        }
    }

    public float GetTime()
    {
        return timer;
    }
}
