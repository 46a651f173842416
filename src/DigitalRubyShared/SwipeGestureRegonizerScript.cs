using UnityEngine;

namespace DigitalRubyShared
{
    /// <summary>
    /// Swipe gesture direction constraint
    /// </summary>
    public enum SwipeGestureRecognizerDirection
    {
        /// <summary>
        /// Swipe must go left
        /// </summary>
        Left = 0,

        /// <summary>
        /// Swipe must go right
        /// </summary>
        Right,

        /// <summary>
        /// Swipe must go down
        /// </summary>
        Down,

        /// <summary>
        /// Swipe must go up
        /// </summary>
        Up,

        /// <summary>
        /// Swipe can go any direction
        /// </summary>
        Any
    }

    /// <summary>
    /// Swipe end mode
    /// </summary>
    public enum SwipeGestureRecognizerEndMode
    {
        /// <summary>
        /// Immmediately sets the state to ended as soon as swipe is recognized.
        /// </summary>
        EndImmediately,

        /// <summary>
        /// Keeps state in executing and sets Completed when touches move end
        /// </summary>
        EndContinusously,

        /// <summary>
        /// Sets state to executing but does not update Completed until the first touch ends.
        /// </summary>
        EndWhenTouchEnds
    }
}
