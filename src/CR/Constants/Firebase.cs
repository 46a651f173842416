/*
 * Analytics event, parameter and screen name strings, plus a CR enum for screen kinds and, in the
 * global namespace, the program's LogEventCallback for event callbacks. The strings are exact,
 * case-sensitive keys: screen names are lower case, while event and parameter names start with a
 * capital, as in "Exit_Game".
 */
using System;
using UnityEngine;

namespace CR.Constants
{
    public static class Firebase
    {
        // Events
        public const string kFinishEvent = "Ended";                 // Finish Event name

        // Parameters
        public const string kParamStarted = "Started";
        public const string kParamTime = "Time";
        public const string kParamReturn = "Return";
        public const string kParamFinished = "Finished";
        public const string kParamExitGame = "Exit_Game";           // Exit game parameter

        // Screens
        public const string kScreenMenu = "menu";
        public const string kScreenRoad = "road";
        public const string kScreenCity = "city";
    }
}

namespace CR
{
    [Serializable]
    public enum ScreenTypeRoadworks
    {
        Menu,
        Game,
        Others
    }
}

    [Serializable]
    public enum LogEventCallback
    {
        Return,
        Finished,
        ExitGame,
        COMPLETE = Finished,
        EXIT = Return
    }
