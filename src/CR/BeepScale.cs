/*
 * Pulses an object's scale in an endless ping-pong loop around the scale it had in Start. Unless
 * animateOnStart is off, the pulse begins 0.34 s after Start. A caller can re-capture the rest
 * scale with SetStartingScale, then call Tween again.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace CR
{
    public class BeepScale : MonoBehaviour
    {
        public bool animateOnStart = true;
        public float leanTime = 1f;
        public Vector3 startingScale;

        [Range(0, 1)]
        public float minScale = 0.75f;

        System.Action onComplete;

        public LTDescr theTween;

        // Start is called before the first frame update
        private void Start()
        {
            startingScale = transform.localScale;
            if (!this.animateOnStart)
            {
                return;
            }
            // Invoke finds LateStart by its string name, so renaming that method silently stops
            // the automatic pulse.
            Invoke("LateStart", 0.34f);
        }

        private void LateStart()
        {
            Tween();
        }

        public void Tween()
        {
            // The scale is reset before the tween starts, so a tween that stopped mid-pulse
            // doesn't shift the pulse range.
            transform.localScale = startingScale;
            // Pulses forever between the rest size and the rest size scaled by minScale.
            this.theTween = ELLEDEX.Tween.Launch(LeanTween.scale(gameObject, startingScale * minScale, leanTime).setEaseInOutSine().setLoopPingPong(-1).setDelay(0.05f));
        }

        public void SetStartingScale()
        {
            this.startingScale = transform.localScale;
        }

        private void TweenAfterPlacing()
        {
            // The target is the unit vector times minScale, so startingScale is ignored; with
            // minScale 0.75 the object shrinks toward (0.75, 0.75, 0.75) whatever its rest size.
            this.theTween = ELLEDEX.Tween.Launch(LeanTween.scale(gameObject, ELLEDEX.Constants.Vectors.One * minScale, leanTime).setEaseInOutSine().setLoopPingPong(-1));
        }

        public void CancelTween()
        {
            ELLEDEX.Tween.CancelTween(gameObject);
            // Clears the stored tween so theTween no longer refers to the cancelled one.
            this.theTween = null;
        }

    }
}
