using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
    /// <summary>
    /// Handles a gesture
    /// </summary>
    /// <param name="gesture">Gesture handling</param>
    public delegate void GestureRecognizerUpdated(GestureRecognizer gesture, ICollection<GestureTouch> touches);

    /// <summary>
    /// Handles a gesture's state updating
    /// </summary>
    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);
}
