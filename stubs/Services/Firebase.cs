// Stand-in for the Firebase Unity SDK (App, Analytics, Messaging): written from what this game's scripts call, not the SDK's source.
// Nothing is sent: analytics calls are recorded in FirebaseAnalytics.Logged; a driver delivers messages and tokens through FirebaseMessaging.Deliver/DeliverToken.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public sealed class FirebaseApp
    {
        /// <summary>
        /// Dependencies always report Available here, and the task in FixDependenciesAsync has
        /// already finished; the SDK checks that the device has the services it needs and can
        /// report other states.
        /// </summary>
        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;

        public static Task<DependencyStatus> FixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public string Name { get; }
        public object Value { get; }

        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }

        public override string ToString() => Name + "=" + Value;
    }

    public static class FirebaseAnalytics
    {
        // Every event sent while collection is enabled, in order; SetCurrentScreen is recorded as a "screen_view" event.
        public static readonly List<(string name, Parameter[] parameters)> Logged = new List<(string, Parameter[])>();
        public static bool CollectionEnabled { get; private set; } = true;

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            CollectionEnabled = enabled;
            UnityEngine.Debug.Log("Firebase Analytics: collection " + (enabled ? "enabled" : "disabled"));
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            if (CollectionEnabled) {
                Logged.Add((name, parameters ?? new Parameter[0]));
            }
        }

        public static void LogEvent(string name, string parameterName, string parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));
        public static void LogEvent(string name, string parameterName, double parameterValue) => LogEvent(name, new Parameter(parameterName, parameterValue));

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            LogEvent("screen_view", new Parameter("screen_name", screenName), new Parameter("screen_class", screenClass));
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class FirebaseMessage
    {
        public FirebaseNotification Notification { get; set; }
        public string From { get; set; } = "";
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
        public MessageReceivedEventArgs(FirebaseMessage msg) { Message = msg; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
        public TokenReceivedEventArgs(string token) { Token = token; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

        public static void Deliver(FirebaseMessage message) => MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message));

        public static void DeliverToken(string token) => TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token));
    }
}
