/*
 * Fades a pulsing go-forward arrow in after the player has not touched the screen for idleTime
 * seconds, and fades it out after touchTimeToDisappear seconds of touching. Update runs through a
 * chain of early exits: the initial idle wait, an external block, an event zone, the ending
 * animation, and finally the idle and touch timers. The selected car's currentEvent is watched so
 * that leaving an event brings the arrow back at once. ShowArrow and BlockArrow let other scripts
 * override this, and every visibility change goes through Fade, which tweens the CanvasGroup
 * alpha.
 */
using UnityEngine;
using EvraLio.Functions;

[RequireComponent(typeof(CanvasGroup))]
public class HelpMovementCanvas : MonoBehaviour
{

    public GameObject goForwardImage;

    //try to blocks the arrow if the car is in an event area
    public bool isInZoneWithEvent;

    [SerializeField]
    private EndGameAnimationController endingController;

    [SerializeField]
    private float timer;
    [SerializeField]
    private float disTimer;
    bool disappearMade;
    CanvasGroup group;

    //When the car is in event, but nos always the case (car breaking), 
    bool isInEvent;
    bool lastInEvent;
    bool exitedEvent;
    bool blockShowingArrowEntered;

    [SerializeField]
    private bool blockArrow;
    bool blockArrowFadeDone;

    public float idleTime = 3.0f;
    public float alphaTarget = 0.6f;
    public float alphaSpeed = 0.5f;
    public float scaleSpeed = 0.5f;
    public float scaleMultiplier = 0.8f;
    public float touchTimeToDisappear = 1.0f;

    bool isFirstArrow = true;

    // Use this for initialization
    void Start()
    {
        if (!goForwardImage)
            goForwardImage = gameObject;

        blockArrow = false;
        isFirstArrow = true;

        group = GetComponent<CanvasGroup>();
        group.alpha = 0.0f;

        // The first arrow fades in to alphaTarget after a 0.8 second delay.
        Fade(alphaTarget, 0.8f);
        endingController = FindObjectOfType<MapGenerator2>().endBlock.GetComponentInChildren<EndGameAnimationController>();

        // The pulse scales forever between the current scale and scaleMultiplier times it.
        CCTween.Launch(LeanTween.scale(goForwardImage, goForwardImage.transform.localScale * scaleMultiplier, scaleSpeed)
            .setEaseInOutSine()
            .setLoopPingPong(-1));
    }

    // Update is called once per frame
    void Update()
    {
        if (!Singleton<TouchManager>.Instance || !Singleton<SaveParams>.Instance)
            return;

        // For the first idleTime seconds, the starting arrow stays up whatever the touches.
        if (isFirstArrow)
        {
            timer += Time.deltaTime;
            if (timer > idleTime)
            {
                isFirstArrow = false;
                timer = 0.0f;
            }
            return;
        }

        if(blockArrow)
        {
            // The flag makes the fade-out start once per block; BlockArrow clears it.
            if (!blockArrowFadeDone)
            {
                Fade(0.0f);
                blockArrowFadeDone = true;
            }
            return;
        }

        // Holding the timer at zero means the arrow cannot return until idleTime after leaving the
        // zone.
        if (isInZoneWithEvent)
        {
            timer = 0.0f;
            return;
        }

        //Exit the event
        if (Singleton<SaveParams>.Instance.selectedCar != null)
        {
            isInEvent = Singleton<SaveParams>.Instance.selectedCar.currentEvent != null;
            // Only changes of state act here: setting timer to idleTime makes the increment below
            // exceed idleTime, so the arrow fades back in during this same frame.
            if (lastInEvent != isInEvent)
            {
                if (!isInEvent)
                {
                    //Return the arrow back by reseting the timer to equals idleTime, sicne the first code at row 51 is like invoquant an Start(),
                    //we want the arrow back immediatly when player exits the zone.. clapping hands
                    timer = idleTime;

                    exitedEvent = true;
                }

                lastInEvent = isInEvent;
            }
        }

        // Once the ending starts, the arrow fades out and every later frame returns below;
        // ResetBlocking cannot clear this while the ending is running.
        if (!isFirstArrow && !blockShowingArrowEntered && endingController != null && endingController.isInEnding)
        {
            Fade(0f);
            blockShowingArrowEntered = true;
        }
        if (blockShowingArrowEntered)
            return;

        //Always count timer
        timer += Time.deltaTime;

        // exitedEvent lets the arrow reappear even while the screen is touched, until
        // SetExitEventFalse runs 2.5 seconds after the idle check schedules it.
        if (Singleton<TouchManager>.Instance.NumberOfTouches <= 0 || exitedEvent)
        {
            if (Singleton<SaveParams>.Instance.selectedCar != null && Singleton<SaveParams>.Instance.selectedCar.currentEvent == null)
            {
                if (timer > idleTime)
                {
                    timer = 0.0f;

                    Invoke("SetExitEventFalse", 2.5f);

                    // Example with idleTime 3: after 3 seconds without a touch, the timer resets
                    // and the arrow fades in if it is below target. disTimer is zeroed so the
                    // touch countdown starts fresh.
                    if (group.alpha < alphaTarget)
                    {
                        disappearMade = false;
                        Fade(alphaTarget, 0.0f);
                    }
                }

                disTimer = 0.0f;
                return;
            }
        }
        // Reached while touching or while the car is in an event. With touchTimeToDisappear 1, the
        // arrow fades out after one continuous second here.
        if (!disappearMade)
        {
            //Delay before an arrow disappears after the player start touching the screen
            disTimer += Time.deltaTime;

            if (disTimer > touchTimeToDisappear)
            {
                disTimer = 0;
                Fade(0);
                disappearMade = true;
            }
        }

        // Resetting every such frame restarts the idle wait from zero once the player lets go.
        timer = 0;
    }

    /// <summary>
    /// Brings the arrow back on the next idle check by setting the timer to idleTime; ignored while
    /// blocked.
    /// </summary>
    public void ShowArrow()
    {
        if (blockArrow)
            return;

        blockArrowFadeDone = false;
        isInZoneWithEvent = false;
        timer = idleTime;
    }

    public void BlockArrow(bool block)
    {
        blockArrowFadeDone = false;
        blockArrow = block;
    }

    private void Fade(float alpha, float delay = 0.0f, System.Action onComplete = null)
    {
        CCTween.Launch(LeanTween.alphaCanvas(group, alpha, alphaSpeed).setEaseInOutSine().setDelay(delay), onComplete);

    }

    /// <summary>
    /// Only changes the ending block when no ending animation is in progress.
    /// </summary>
    void ResetBlocking(bool value)
    {
        if (endingController == null || (endingController != null && !endingController.isInEnding))
        {
            blockShowingArrowEntered = value;
        }
    }

    void SetExitEventFalse()
    {
        exitedEvent = false;
    }



}
