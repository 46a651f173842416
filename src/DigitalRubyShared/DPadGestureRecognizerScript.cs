using UnityEngine;

namespace DigitalRubyShared
{
    /// <summary>
    /// Gesture recognizer states
    /// </summary>
    public enum GestureRecognizerState
    {
        /// <summary>
        /// Waiting for a gesture to start
        /// </summary>
        Possible = 1,

        /// <summary>
        /// Gesture began
        /// </summary>
        Began = 2,

        /// <summary>
        /// Gesture is under way
        /// </summary>
        Executing = 4,

        /// <summary>
        /// Gesture ended successfully
        /// </summary>
        Ended = 8,

        /// <summary>
        /// Gesture should be recognized, but it hasn't been yet because we are disallowing simultaneous gestures from being recognized and one is going on already
        /// </summary>
        EndPending = 16,

        /// <summary>
        /// Gesture detection failed
        /// </summary>
        Failed = 32
    }

    /// <summary>
    /// D-pad items
    /// </summary>
    public enum FingersDPadItem
    {
        /// <summary>
        /// Up
        /// </summary>
        Up,

        /// <summary>
        /// Right
        /// </summary>
        Right,

        /// <summary>
        /// Down
        /// </summary>
        Down,

        /// <summary>
        /// Left
        /// </summary>
        Left,

        /// <summary>
        /// Center
        /// </summary>
        Center
    }
}
