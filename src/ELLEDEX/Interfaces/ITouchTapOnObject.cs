/*
 * Single-method contract for objects that react to a tap at a world position. Returning false lets
 * the same tap continue to other handlers.
 */
using UnityEngine;

namespace ELLEDEX.Interfaces
{
    public interface ITouchTapOnObject
    {
        /// <summary>
        /// This method is called when the user taps on an object, if the object implements this interface
        /// </summary>
        /// <param name="worldPos">World position of the tap</param>
        /// <returns>True if the touch should not be processed anymore, else false to send the touch to other handlers.</returns>
        bool OnTapOnObject(Vector3 worldPos);
    }
}
