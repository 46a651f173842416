/*
 * Checks a box over this sprite at fixed intervals for anything on the chosen layers. When that
 * state changes, it switches the InteractableObjectSpawner on the same object off or on and tweens
 * its alpha or scale to show it. Start takes the box from the sprite bounds and keeps the starting
 * scale and the initial touching state. FixedUpdate then polls the overlap and acts only when the
 * result differs from the last state.
 */
using UnityEngine;

using EvraLio.Functions;


public class MakeNotInteractableIfTouchingSomething : MonoBehaviour
{
    #region Public Members
    public LayerMask layers;
    public bool touchingSomething;

    public enum TweenType
    {
        scale, alpha
    }

    /// <summary>
    /// Seconds between overlap checks. The timer accumulates each physics step and restarts from
    /// zero once it reaches this value.
    /// </summary>
    public float tickTime = 0.2f;

    public bool tween = true;
    public TweenType tweenType = TweenType.alpha;

    /// <summary>
    /// While blocked, this is the alpha to fade to, or the factor to shrink the scale by. Restoring
    /// goes to alpha 1 or to the scale saved in Start.
    /// </summary>
    public float tweenTargetValue = 0.25f;
    public float tweenTime = 0.5f;
    #endregion

    #region Private Members
    private float timer;

    private Vector3 startingScale;

    private bool lastTouchingSomething;
    #endregion

    #region Editor Hack
    [SerializeField]
    private Vector3 position;

    [SerializeField]
    private Vector3 size;
    #endregion

    #region Methods
    // Use this for initialization
    void Start()
    {
        SpriteRenderer spr = GetComponent<SpriteRenderer>();
        // The box is taken once, at 80% of the sprite bounds, so it doesn't follow the object if
        // it moves later.
        position = new Vector2(spr.bounds.center.x, spr.bounds.center.y);
        size = spr.bounds.size * 0.8f;

        startingScale = this.transform.localScale;

        // Seeding the last state from the inspector value means the first check only acts if the
        // real overlap differs from it.
        lastTouchingSomething = touchingSomething;
    }

    void FixedUpdate()
    {
        timer += Time.deltaTime;

        if (timer >= tickTime)
        {
            timer = 0;

            Collider2D[] overlaps = Physics2D.OverlapBoxAll(position, size, 0, layers);

            touchingSomething = overlaps.Length > 0;

            // Only a change of state triggers the switch and the tween, so no tween is relaunched
            // every tick while the state holds.
            if (lastTouchingSomething != touchingSomething)
            {
                //InteractableObjectSpawner
                InteractableObjectSpawner iteractable = GetComponent<InteractableObjectSpawner>();
                if (touchingSomething)
                {
                    //Make Not Interacable
                    if (iteractable != null)
                    {
                        iteractable.IsInteractable = false;
                    }

                    if (tween)
                    {
                        switch (tweenType)
                        {
                            case TweenType.alpha:
                                EvraLio.Functions.CCTween.Launch(
                                    LeanTween.alpha(this.gameObject,
                                    tweenTargetValue,
                                    tweenTime).setEaseInOutSine(), null);
                                break;
                            case TweenType.scale:
                                // This shrinks from the current scale, not the saved one; the
                                // restore branch returns to startingScale.
                                EvraLio.Functions.CCTween.Launch(
                                    LeanTween.scale(this.gameObject,
                                    this.transform.localScale * tweenTargetValue,
                                    tweenTime).setEaseInOutSine(), null);
                                break;
                        }
                    }
                }
                else
                {
                    //Make Interactable
                    if (iteractable != null)
                    {
                        iteractable.IsInteractable = true;
                    }

                    if (tween)
                    {
                        switch (tweenType)
                        {
                            case TweenType.alpha:
                                EvraLio.Functions.CCTween.Launch(
                                    LeanTween.alpha(this.gameObject,
                                    1,
                                    tweenTime).setEaseInOutSine(), null);
                                break;
                            case TweenType.scale:
                                EvraLio.Functions.CCTween.Launch(
                                    LeanTween.scale(this.gameObject,
                                    startingScale,
                                    tweenTime).setEaseInOutSine(), null);
                                break;
                        }
                    }
                }

                lastTouchingSomething = touchingSomething;
            }
        }
    }

    void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(position, size);
    }
    #endregion
}
