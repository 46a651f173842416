/*
 * Slides this UI panel up from anchored y -285 to its authored anchored position after a delay.
 * When constantRotation is set, the panel then rocks around its Z angle forever.
 */
using UnityEngine;

namespace CR
{
    public class MoveTomPanelToPosition : MonoBehaviour
    {
        public bool constantRotation = true;
        public float tweenTime = 1.5f;
        public float delay = 2;

        private void Awake()
        {
        }

        void Start()
        {
            RectTransform currentRect = GetComponent<RectTransform>();
            // The authored position is read before it is overwritten, so it serves as the slide's
            // destination.
            Vector3 finalPos = currentRect.anchoredPosition;
            Vector3 startPos = new Vector3(currentRect.anchoredPosition.x, -285f, 0);
            currentRect.anchoredPosition = startPos;

            ELLEDEX.Tween.Launch(LeanTween.move(currentRect, finalPos, tweenTime).setDelay(delay).setEaseInOutSine(), () =>
            {
                if(constantRotation)
                {
                    // The angle is read when the slide ends, so the panel swings between that
                    // angle and 4 degrees more, taking 0.8 s per leg.
                    ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObject, this.transform.eulerAngles.z + 4.0f, 0.8f).setLoopPingPong(-1).setEaseInOutSine());
                }
            });
        }

    }
}
