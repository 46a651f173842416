using System;
using UnityEngine;

namespace DigitalRubyShared
{
    /// <summary>
    /// Image map
    /// </summary>
    [System.Serializable]
    public struct ImageGestureRecognizerComponentScriptImageEntry
    {
        /// <summary>
        /// Key
        /// </summary>
        [Tooltip("Key")]
        public string Key;

        /// <summary>
        /// Comma separated list of hex format ulong for each row, separated by newlines.
        /// </summary>
        [TextArea(1, 8)]
        [Tooltip("Comma separated list of hex format ulong for each row, separated by newlines.")]
        public string Images;

        /// <summary>
        /// Score padding, makes it easier to match
        /// </summary>
        [Tooltip("Score padding, makes it easier to match")]
        [Range(0.0f, 0.5f)]
        public float ScorePadding;
    }
}
