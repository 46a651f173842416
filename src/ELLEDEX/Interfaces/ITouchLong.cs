/*
 * Held-touch contract that receives world positions at start, on updates and at release, along
 * with screen-space release velocity.
 */
using UnityEngine;

namespace ELLEDEX.Interfaces
{
    public interface ITouchLong
    {
        void OnTouchBegan(Vector3 worldPos);

        void OnTouchUpdated(Vector3 worldPos);

        void OnTouchEnded(Vector3 worldPos, float velocityXScreen, float velocityYScreen);
    }
}
