/*
 * Once at start, sets the local scale by aspect ratio: smallRatioScale below 1.55 and
 * bigRatioScale otherwise, times a multiplier that drops to 1 when SaveParams.carID is not -1. It
 * then removes itself.
 */
using CR.Managers;
using ELLEDEX.Functions;
using UnityEngine;

namespace CR
{
    public class SetScaleAccordingToScreenRatio : MonoBehaviour
    {
        public float defaultCarMultiplier = 1.25f;

        public Vector3 bigRatioScale = Vector3.one;
        public Vector3 smallRatioScale = Vector3.one;

        void Start()
        {
            if (Singleton<SaveParams>.Instance.carID != -1)
                defaultCarMultiplier = 1.0f;

            transform.localScale = ScreenInfo.GetAspectRatio() < 1.55 ? smallRatioScale * defaultCarMultiplier : bigRatioScale * defaultCarMultiplier;

            Destroy(this);
        }
    }
}
