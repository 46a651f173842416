/*
 * Enum choosing Auto or Manual navigation.
 */
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public enum NavigationMode
    {
        Auto,
        Manual
    }
}
