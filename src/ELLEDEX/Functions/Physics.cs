/*
 * Converts a screen position to world space through the main camera. It then returns every 3D
 * collider within a sphere of the given radius, or the first 2D collider at that exact point.
 */
using UnityEngine;

namespace ELLEDEX.Functions
{
    public static class Physics
    {
        public static Collider[] OverlapScreenPointToWorldPoint(Vector3 screenPosition, float radius)
        {
            Vector3 wordPos = Camera.main.ScreenToWorldPoint(screenPosition);
            return UnityEngine.Physics.OverlapSphere(wordPos, radius);
        }

        public static Collider2D OverlapScreenPointToWorldPoint2D(Vector3 screenPosition)
        {
            Vector3 wordPos = Camera.main.ScreenToWorldPoint(screenPosition);
            return Physics2D.OverlapPoint(wordPos);
        }
    }
}
