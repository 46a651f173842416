using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX;

namespace CR {
    /// <summary>
    /// A wrapper to better access the Google Firebase Analytics functionalities
    /// </summary>

    public class Parameter {
        private string name;
        private double value;

        private string valueString;

        public Parameter(string name, double value) {
            this.name = name;
            this.value = value;
        }

        public Parameter(string name, string valueString) {
            this.name = name;
            this.valueString = valueString;
        }

        public override string ToString() {
            return name;
        }
    }

    /// <summary>
    /// Every method here has an empty body: no events, screens or properties are sent, and nothing
    /// fails.
    /// </summary>
    public static class FirebaseAnalytics {

        public static string currentFirebaseScreen;

        // Start the initialization of Firebase, before anything else
        public static System.Collections.IEnumerator SceneManagerFirebaseInit() {
            // Yields one frame and ends, so a coroutine waiting on it goes on in the next frame.
            yield return null;
        }

        // Initializes methods for Google Firebase Analytics feature
        private static void InitializeFirebase() {
            // Default enabling of analytics collection
            SetAnalyticsCollectionEnabled(true);
        }

        // Sets the enabling status of analytics collection
        // Action should be performed only once when initializing scene
        public static void SetAnalyticsCollectionEnabled(bool enabled) {
        }

        // Logs an Analytics Event by string
        public static void LogEvent(string name) {
        }

        // Logs an Analytics Event by int (deprecated approach)
        public static void LogEvent(string name, string parameterName, int parameterValue) {
        }

        // Logs an Analytics Event by string (deprecated approach)
        public static void LogEvent(string name, string parameterName, string parameterValue) {
        }

        /// <summary>
        /// The parameters are taken and dropped; nothing reads them.
        /// </summary>
        public static void LogEvent(string eventName, params Parameter[] parameters) {
        }

        // A Firebase advised, facilitated and important method to track scenes, their names and screen characteristics in general!
        public static void SetCurrentScreen(string screenName, string screenType) {
        }

        // A cool callback to perform analytics on user properties (only a few allowed)
        public static void SetUserProperty(string property, string value) {
        }

        public static void LogClickGoodFeedback() {
        }

        public static void LogRedirectGoodFeedback() {
        }

        public static void LogClickBadFeedback() {
        }
    }
}
