/*
 * Shared game data: the random helper, the online flag set by WWWUtility's check, and the answers
 * the user gave about age and gender.
 */
using System;
using UnityEngine;

namespace ELLEDEX
{
    public class DataManager : Singleton<DataManager>
    {
        public class UserData
        {
            public enum GenderType { Unknown, Boy, Girl }

            public int Age;
            public GenderType Gender;
            public bool Answered;
            public event Action OnAnswered;
        }

        public static readonly UserData UserInfo = new UserData();
        public static bool IsOnline;

        // Skips the internet check and counts the game as online.
        public bool OfflineMode;

        // Integer range with the maximum excluded, like Random.Range.
        public static int GetRandomRange(int min, int max)
        {
            return UnityEngine.Random.Range(min, max);
        }
    }
}
