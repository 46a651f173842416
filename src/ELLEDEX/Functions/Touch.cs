/*
 * Hit-tests at a world point with a 2D circle of radius 1 cast along a zero direction vector, so
 * it acts as a stationary overlap. It returns the first hit or all hits, and one overload filters
 * by a layer mask.
 */
using UnityEngine;

namespace ELLEDEX.Functions
{
    public static class Touch
    {

        public static RaycastHit2D OverlapTouch(Vector3 worldPos)
        {
            return Physics2D.CircleCast(worldPos, 1f, Vector2.zero);
        }

        public static RaycastHit2D OverlapTouch(Vector3 worldPos, LayerMask layer)
        {
            return Physics2D.CircleCast(worldPos, 1f, Vector2.zero, float.PositiveInfinity, layer);
        }

        public static RaycastHit2D[] OverlapTouchAll(Vector3 worldPos)
        {
            return Physics2D.CircleCastAll(worldPos, 1f, Vector2.zero);
        }

    }
}
