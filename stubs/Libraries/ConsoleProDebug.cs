// Stand-in for Editor Console Pro's ConsoleProDebug: written from what this game's scripts call, not the
// asset's source. Filtered logs go through Debug.Log with the filter name in front.
using UnityEngine;

public static class ConsoleProDebug {
    public static void LogToFilter(string log, string filterName) {
        Debug.Log("[" + filterName + "] " + log);
    }
}
