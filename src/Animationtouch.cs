/*
 * Drives a touchable Spine-animated object: an idle animation replays on track 0 at random short
 * intervals, and a touch, or the object crossing into the middle band of the screen, swaps in the
 * touch animation with a sound and an optional move. While the touch animation runs the object is
 * blocked from starting another. For a non-looping touch animation, a Complete handler clears the
 * block, gives the player car its movement back and can destroy the object; Update detaches that
 * handler once track 0 has moved on.
 */
using UnityEngine;
using Spine.Unity;
using EvraLio.Functions;
using Spine;
using EvraLio.Interfaces;
using ELLEDEX.Functions;



public class Animationtouch : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Child named "moveTransform", looked up in Start only when moveAtTouch is set;
    /// LaunchTouchAnim tweens the whole object toward where this child sits at launch.
    /// </summary>
    private Transform moveTransform;

    private bool isInteractable = true;

    [Header("Animations parameters")]

    public SkeletonAnimation skeleton;
    public string idleAnimationName;
    public string touchAnimationName;
    public bool idleLooping;
    public bool touchLooping;
    public float skipIdleAnimToSecond;
    public float skipTouchAnimToSecond;
    public bool destroyAfterTouch;
    public bool touchRunAtScreen;
    public float touchRunAtScreenCrop = 20;
    bool autoAnimLaunched;
    public bool moveAtTouch;
    public float moveTime = 1f;
    public bool faceDirection;

    [Header("Sounds")]
    public bool playIdleSound;
    public string idleAnimationSound = string.Empty;
    public string touchAnimationSound = string.Empty;
    public string loopTouchAnimationSound = string.Empty;
    public bool useLoopTouchSound;

    float idleAnimTimer;
    public float idleAnimFrequencyMin = 0.1f;
    public float idleAnimFrequencyMax = 0.2f;

    /// <summary>
    /// Set when the touch animation starts and cleared only in OnAnimationFinishedAction; while
    /// set, neither the idle timer nor a touch restarts track 0.
    /// </summary>
    bool isAnimBlocked;

    bool animationChanged;

    /// <summary>
    /// Kept in a field because -= must be given the same delegate instance that was added; a newly
    /// written lambda would not match and nothing would be removed.
    /// </summary>
    Spine.AnimationState.TrackEntryDelegate touchCompleteDelegate;

    public bool IsInteractable
    {
        get
        {
            return isInteractable;
        }

        set
        {
            isInteractable = value;
        }
    }

    // Use this for initialization
    void Start()
    {
        GetComponent<Collider2D>().isTrigger = true;

        if (skeleton == null)
        {
            skeleton = GetComponent<SkeletonAnimation>();
            if (!skeleton)
            {
                skeleton = GetComponentInChildren<SkeletonAnimation>();
            }
        }

        if (skeleton == null)
        {
            Debug.LogError("No Skeleton data found for animationtouch");
            enabled = false;
            Destroy(this);
        }

        if (moveAtTouch)
        {
            moveTransform = transform.Find("moveTransform");
        }
        SoundManager.LoadSound(idleAnimationSound);
        SoundManager.LoadSound(touchAnimationSound);
        SoundManager.LoadSound(loopTouchAnimationSound);
    }

    void Update()
    {
        // The timer starts at zero, so the idle animation plays on the first frame; after that it
        // is rearmed to a random delay between idleAnimFrequencyMin and idleAnimFrequencyMax, 0.1
        // to 0.2 seconds by default.
        idleAnimTimer -= 1f * Time.deltaTime;

        if (idleAnimTimer < 0)
        {
            if (!isAnimBlocked)
            {
                TrackEntry te = skeleton.state.SetAnimation(0, idleAnimationName, idleLooping);
                te.TrackTime = skipIdleAnimToSecond;
            }
            idleAnimTimer = Random.Range(idleAnimFrequencyMin, idleAnimFrequencyMax);
        }


        if (skeleton != null && skeleton.AnimationName != null && !skeleton.AnimationName.Equals(touchAnimationName) && animationChanged)
        {
            skeleton.state.Complete -= touchCompleteDelegate;
            touchCompleteDelegate = null;
            animationChanged = false;
            DebugManager.Log("deleted delegate from state complete");
        }


        if (touchRunAtScreen)
        {
            float screenPositionInPorcentage = CCScreenInfo.GetXScreenPositionInPorcentage(transform.position);

            // With the default crop of 20 the object must lie strictly between 20 and 80 percent
            // of the screen width. autoAnimLaunched allows one launch per entry into that band and
            // is set even when blocked, so a blocked entry is not retried until the object leaves
            // the band and returns.
            if (screenPositionInPorcentage < (100f - touchRunAtScreenCrop) && screenPositionInPorcentage > touchRunAtScreenCrop)
            {
                if (!autoAnimLaunched)
                {
                    if (!isAnimBlocked)
                    {
                        LaunchTouchAnim();
                    }
                    autoAnimLaunched = true;
                }
            }
            else
            {
                autoAnimLaunched = false;
            }
        }
    }

    private void OnDestroy()
    {
        SoundManager.UnloadSound(touchAnimationSound);
        SoundManager.UnloadSound(loopTouchAnimationSound);
        SoundManager.UnloadSound(idleAnimationSound);
    }

    public void LaunchTouchAnim()
    {
        if (!isAnimBlocked)
        {
            animationChanged = true;
            TrackEntry te = skeleton.state.SetAnimation(0, touchAnimationName, touchLooping);
            te.TrackTime = skipTouchAnimToSecond;

            if (!string.IsNullOrEmpty(touchAnimationSound))
            {
                SoundManager.PlaySound(touchAnimationSound);
            }

            if (moveAtTouch)
            {
                CCTween.Launch(LeanTween.move(gameObject, moveTransform.position, moveTime).setEaseLinear());
            }

            isAnimBlocked = true;
            // Only a non-looping touch animation gets a Complete handler; with destroyAfterTouch
            // it destroys the whole GameObject, not just this component.
            if (!touchLooping)
            {
                touchCompleteDelegate = (TrackEntry a) => { OnAnimationFinishedAction(); if (destroyAfterTouch)
                {
                    Destroy(gameObject);
                } };
                skeleton.state.Complete += touchCompleteDelegate;
            }
        }
    }

    public void OnTouchFixedUpdate()
    {

    }

    public void OnTouchBegan()
    {
        if (!isInteractable)
        {
            return;
        }

        //check if is outside scope
        DesactivateInteractableOnScreenLimits outsideCheck = transform.GetComponentInAll<DesactivateInteractableOnScreenLimits>();

        // The touch is ignored if the object has a DesactivateInteractableOnScreenLimits that
        // reports the touch point as outside its scope.
        if (outsideCheck != null && outsideCheck.IsOutsideScope(CCTouchInfo.GetCurrentTouchPosition(transform)))
        {
            return;
        }

        if (Singleton<SaveParams>.Instance)
        {
            // The selected car stays frozen while the touch animation plays; OnTouchEnded and
            // OnAnimationFinishedAction allow movement again only when the car is not in its
            // ending and has no current event.
            Singleton<SaveParams>.Instance.selectedCar.carMove.allowCarMovement = false;
        }
        LaunchTouchAnim();
    }

    public void OnTouchEnded()
    {
        if (Singleton<SaveParams>.Instance)
        {
            WheelJointCarMovement car = SaveParams.GetCar();
            car.carMove.allowCarMovement = !car.carMove.isInEnding && car.currentEvent == null;
        }
        DebugManager.Log("touch finished, reallowing car movement");
    }

    void OnAnimationFinishedAction()
    {
        isAnimBlocked = false;
        // The handler listens on the whole state's Complete event, so this name check restores car
        // movement only when the touch animation is the one playing.
        if (skeleton.AnimationName.Equals(touchAnimationName))
        {
            if (Singleton<SaveParams>.Instance)
            {
                WheelJointCarMovement car = SaveParams.GetCar();
                car.carMove.allowCarMovement = !car.carMove.isInEnding && car.currentEvent == null;
            }
            DebugManager.Log("Touch Animation finished");
        }
    }
}
