/*
 * Sends a message to the console under the "NotImplemented" filter.
 */
using UnityEngine;

public static class NotImplementedLogs {
    public static void Log(string message) {
        ConsoleProDebug.LogToFilter(message, "NotImplemented");
    }
}
