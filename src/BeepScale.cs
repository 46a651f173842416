/*
 * Pulses an object's scale between a recorded starting scale and that scale times minScale, using
 * an endless ping-pong LeanTween handed to CCTween. Start records the scale and, when
 * animateOnStart is set, starts the pulse 0.34 s later.
 */
using UnityEngine;
using EvraLio.Functions;

public class BeepScale : MonoBehaviour {

    public Vector3 startingScale;
    [Range(0,1)]
    public float minScale = 0.75f;
    public bool animateOnStart = true;
    public float leanTime = 1f;
    System.Action onComplete;

    void Start() {
        startingScale = transform.localScale;

        if (!animateOnStart) {
            return;
        }
        Invoke("LateStart", 0.34f);

    }
    void LateStart() {
        Tween();
    }

    public void Tween() {
        // Snapping back to startingScale first makes a restarted pulse swing from full size, not
        // from wherever a cancelled tween stopped.
        transform.localScale = startingScale;
        
        CCTween.Launch(LeanTween.scale(gameObject, startingScale * minScale, leanTime).setEaseInOutSine().setLoopPingPong(-1).setDelay(0.05f), null);
    }   

    public void SetStartingScale() {
        startingScale = transform.localScale;
    }

    void TweenAfterPlacing() {
        CCTween.Launch(LeanTween.scale(gameObject, Vector3.one * minScale, leanTime).setEaseInOutSine().setLoopPingPong(-1), null);

    }

    public void CancelTween() {
        CCTween.CancelTween(gameObject, TweenAction.SCALE, null);
    }
}
