/*
 * Drag contract: the dragging code reads UseRigidbody2D and Transform, which must keep returning
 * the same values, and calls a begin method, repeated updates and an end method. The end call
 * carries the release velocity per axis.
 */
using UnityEngine;

namespace ELLEDEX.Interfaces
{
    public interface ITouchDraggable
    {
        /// <summary>
        /// WARNING: This must always return the same value, else you may get crashes!
        /// On some platforms (iOS), the overhead for accessing rigidbody2D from native Unity
        /// code is high enough to warrant the caching of this variable (and thus the need to assume it doesn't change).
        /// Instead of using "rigidbody2D != null" put the value in a variable once and use return that.
        /// </summary>
        /// <returns>True if the object has a rigidbody2D</returns>
        bool UseRigidbody2D();

        /// <summary>
        /// WARNING: This must always return the same value, else you may get crashes!
        /// On some platforms (iOS), the overhead for accessing transform from native Unity
        /// code is high enough to warrant the caching of this variable (and thus the need to assume it doesn't change).
        /// Instead of using this.transform to get the Transform each time, call it once and return the value you stored.
        /// </summary>
        Transform Transform();


        void OnDragBegan();

        void OnDragUpdated();

        /// <summary>
        /// As the parameter names mark, the velocities are in screen space, so moving a world-space
        /// body with them requires converting through the camera.
        /// </summary>
        void OnDragEnded(float velocityXScreen, float velocityYScreen);
    }
}
