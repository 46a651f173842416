using UnityEngine;

namespace ELLEDEX.Constants
{
    public static class Vectors
    {
        public static readonly Vector3 Zero = Vector3.zero;
        public static readonly Vector3 One = Vector3.one;
    }

    public static class Store
    {
        public const string EvraLioTV = "https://kids-studio.example/tv";
    }

    public static class IAP
    {
        /// <summary>Part of a store link that marks it as an Android (Google Play) link.</summary>
        public const string kPlatformPrefix = "play.google.com";
    }

    public static class Device
    {
        public static bool IsTablet()
        {
            return Functions.ScreenInfo.IsTablet();
        }
    }
}
