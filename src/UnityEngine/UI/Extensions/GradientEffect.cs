/*
 * Enums choosing Global or Local gradient mode and one of four gradient directions.
 */
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    public enum GradientMode { Global, Local }
    public enum GradientDir { Vertical, Horizontal, DiagonalLeftToRight, DiagonalRightToLeft }
}
