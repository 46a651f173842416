/*
 * Plays a Spine animation once when a car, meaning any object with WheelJointCarMovement, enters
 * this trigger. Start either freezes animationName on its first frame (timeScale 0) or runs the
 * idle loop. The first car entry unfreezes the animation and plays it, and firstEntry then stays
 * false until ResetAnimation restores the waiting pose. With returnToIdleWhenFinished, that reset
 * runs when the animated object leaves the screen or this object is enabled again, and a Complete
 * handler switches to the looping idle animation when the SkeletonAnimation's loop setting is off.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

using EvraLio.Functions;


[RequireComponent(typeof(BoxCollider2D))]
public class TriggerSpineAnimation : MonoBehaviour
{
    public SkeletonAnimation spineAnimation;

    public string animationName;
    public string idleAnimationName;

    public bool returnToIdleWhenFinished = true;
    public bool pauseAnimationBeforeTriggering = true;

    bool startDone;

    [SerializeField]
    bool firstEntry = true;

    private BoxCollider2D buildingBoxCol;

    // Start is called before the first frame update
    void Start()
    {
        // Forced to be a trigger so cars pass through and fire OnTriggerEnter2D instead of
        // bouncing off.
        GetComponent<BoxCollider2D>().isTrigger = true;

        if (!spineAnimation)
        {
            spineAnimation = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<SkeletonAnimation>(gameObject);
        }

        // The screen check in Update uses the animated object's own BoxCollider2D, which may
        // differ from this trigger.
        buildingBoxCol = spineAnimation.GetComponent<BoxCollider2D>();

        if (returnToIdleWhenFinished)
        {
            spineAnimation.state.Complete += delegate
            {
                if (!spineAnimation.loop)
                {
                    spineAnimation.state.SetAnimation(0, idleAnimationName, true);
                }
            };
        }
        if (pauseAnimationBeforeTriggering)
        {
            TrackEntry firstEntry = this.spineAnimation.state.SetAnimation(0, animationName, false);

            firstEntry.trackTime = 0;
            // timeScale 0 holds the skeleton on frame 0 of animationName until a car arrives.
            this.spineAnimation.timeScale = 0;
        }
        else
        {
            spineAnimation.state.SetAnimation(0, idleAnimationName, true).trackTime = 0;
        }

        // Lets OnEnable skip its reset on the first enable, which comes before Start.
        startDone = true;
    }

    void Update()
    {
        if (!firstEntry)
        {
            if (returnToIdleWhenFinished && buildingBoxCol != null)
            {
                if (!CCScreenInfo.IsInsideScreen(transform, buildingBoxCol.bounds, true))
                {
                    ResetAnimation();
                }
            }
        }
    }

    void OnEnable()
    {
        if (!spineAnimation || !startDone || !returnToIdleWhenFinished) { return; }

        ResetAnimation();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (firstEntry)
        {
            // Only objects where ComponentUtility finds a WheelJointCarMovement count as cars.
            if(ELLEDEX.Functions.ComponentUtility.GetComponentInAll<WheelJointCarMovement>(other.gameObject) == null) { return;  }

            spineAnimation.timeScale = 1;
            spineAnimation.state.SetAnimation(0, animationName, false);

            firstEntry = false;
        }
    }

    private void ResetAnimation()
    {
        firstEntry = true;
        if (!pauseAnimationBeforeTriggering)
        {
            spineAnimation.state.SetAnimation(0, idleAnimationName, true).trackTime = 0;
        }
        else
        {
            if(spineAnimation != null && spineAnimation.AnimationState != null)
            {
                // Clearing the tracks drops any queued idle, so the pose restarts from frame 0.
                spineAnimation.AnimationState.ClearTracks();
                TrackEntry firstEntry = spineAnimation.state.SetAnimation(0, animationName, false);

                firstEntry.trackTime = 0;
                StopTimeScale();
            }

        }
    }

    void StopTimeScale()
    {
        spineAnimation.timeScale = 0;
    }
}
