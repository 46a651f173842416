/*
 * Finds the 2D collider under a screen-space point by converting it with Camera.main, and returns
 * null when nothing is hit.
 */
using UnityEngine;

namespace EvraLio.Functions
{
    public static class CCPhysics
    {
        public static Collider2D OverlapScreenPointToWorldPoint(Vector3 screenPosition)
        {
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPosition);
            return Physics2D.OverlapPoint(worldPos);
        }
    }
}
