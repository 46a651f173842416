/*
 * Left and right arrow buttons that slide off screen and back, and scroll a UIScrollLooper's
 * content while held. Each arrow has a click-down action and a per-frame while-pressed action.
 * Update runs the while-pressed action only while exactly one arrow is held. A single LeanTween
 * value tween drives deltaSpeed: it climbs to 1 on press and falls to 0 on release, so scrolling
 * speeds up and coasts to a stop. The arrows share that tween, so any new press or release cancels
 * the one already running.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArrowsCanvas : MonoBehaviour
{
    [Header("Parameters")]
    [SerializeField] Button leftArrow;
    [SerializeField] Button rightArrow;
    [SerializeField] float scrollSpeed = 600;
    /// <summary>
    /// Speed multiplier from 0 to 1, written only by deltaTween. Scroll multiplies it with
    /// scrollSpeed and frame time.
    /// </summary>
    [SerializeField] float deltaSpeed;
    [SerializeField] float timeToReachFullSpeed = 0.66f;

    /// <summary>
    /// The pressed flags switch on at once on press, but only switch off when the release tween
    /// ends, so Update keeps scrolling while the speed runs down.
    /// </summary>
    [SerializeField] bool rightArrowPressed;
    [SerializeField] bool leftArrowPressed;

    /// <summary>
    /// These x positions, taken in Start, are where each arrow sits on screen. The ShowArrow
    /// methods need Start to have run first, or these stay 0.
    /// </summary>
    float leftStartPosX;
    float rightStartPosX;
    bool leftArrowOnScreen;
    bool rightArrowOnScreen;

    UnityEngine.Events.UnityAction rightArrowOnClickDown;
    UnityEngine.Events.UnityAction leftArrowOnClickDown;
    UnityEngine.Events.UnityAction rightArrowOnPressing;
    UnityEngine.Events.UnityAction leftArrowOnPressing;

    /// <summary>
    /// Shared by both arrows. It is cancelled with callOnComplete set to true, so cutting short a
    /// release tween still clears that arrow's pressed flag.
    /// </summary>
    LTDescr deltaTween;
    //----------------

    private void Start()
    {
        leftStartPosX = leftArrow.transform.localPosition.x;
        rightStartPosX = rightArrow.transform.localPosition.x;
    }

    void Update()
    {
        // If both arrows are held, neither action runs.
        if(leftArrowPressed && !rightArrowPressed)
        {
            if (leftArrowOnPressing != null)
                leftArrowOnPressing();
        }
        else if(!leftArrowPressed && rightArrowPressed)
        {
            if (rightArrowOnPressing != null)
                rightArrowOnPressing();
        }
    }

    #region Arrows

    public void ShowArrows(bool show, float time)
    {
        ShowArrowLeft(show, time);
        ShowArrowRight(show, time);
    }

    public void ShowArrowLeft(bool show, float time)
    {
        var rt = leftArrow.transform.GetComponent<RectTransform>();
        // The on-screen flag starts false. The first ShowArrowLeft(false) therefore moves nothing,
        // and the first ShowArrowLeft(true) places the arrow at its start position.
        if (show && !leftArrowOnScreen)
        {
            if (time > 0)
            {
                ELLEDEX.Tween.Launch(LeanTween.moveLocalX(rt.gameObject, leftStartPosX, time).setEaseInOutSine());
            }
            else
            {
                rt.transform.localPosition = new Vector3(leftStartPosX, rt.transform.localPosition.y, rt.transform.localPosition.z);
            }
        }
        else if (!show && leftArrowOnScreen)
        {
            if (time > 0)
            {
                // Hiding shifts the arrow left by its own width. A 100-wide arrow at x = -300 ends
                // up at -400.
                ELLEDEX.Tween.Launch(LeanTween.moveLocalX(rt.gameObject, leftStartPosX - rt.sizeDelta.x, time).setEaseInOutSine());
            }
            else
            {
                rt.transform.localPosition = new Vector3(leftStartPosX - rt.sizeDelta.x, rt.transform.localPosition.y, rt.transform.localPosition.z);
            }
        }
        // The flag is set at once, even when the move is tweened, so a repeat call during the
        // tween does nothing.
        leftArrowOnScreen = show;
    }

    public void ShowArrowRight(bool show, float time)
    {
        var rt = rightArrow.transform.GetComponent<RectTransform>();
        if (show && !rightArrowOnScreen)
        {
            if (time > 0)
            {
                ELLEDEX.Tween.Launch(LeanTween.moveLocalX(rt.gameObject, rightStartPosX, time).setEaseInOutSine());
            }
            else
            {
                rt.transform.localPosition = new Vector3(rightStartPosX, rt.transform.localPosition.y, rt.transform.localPosition.z);
            }

        }
        else if (!show && rightArrowOnScreen)
        {
            if (time > 0)
            {
                // The right arrow hides by moving right by its width, mirroring the left arrow.
                ELLEDEX.Tween.Launch(LeanTween.moveLocalX(rt.gameObject, rightStartPosX + rt.sizeDelta.x, time).setEaseInOutSine());
            }
            else
            {
                rt.transform.localPosition = new Vector3(rightStartPosX + rt.sizeDelta.x, rt.transform.localPosition.y, rt.transform.localPosition.z);
            }
        }
        rightArrowOnScreen = show;
    }

    /// <summary>
    /// Wires both arrows to the scroller. Pressing either one restarts deltaTween from the current
    /// deltaSpeed up to 1. A press during a coast therefore picks up from the speed reached, not
    /// from zero.
    /// </summary>
    public void SetArrowsToScrollMenu(UIScrollLooper scroller)
    {
        SetLeftArrowActions(()=> {  //on Click Down
            if (deltaTween != null)
            {
                LeanTween.cancel(deltaTween.uniqueId, true);
            }

            deltaTween = LeanTween.value(deltaSpeed, 1, timeToReachFullSpeed).setOnUpdate((float value) =>
            {
                deltaSpeed = value;
            }).setEaseInSine().setDelay(0.01f);
        },()=> { //On pressing
            Scroll(scroller, false);
        });

        SetRightArrowActions(()=> {  //on Click Down
            // Pressing right also slides the left arrow into view over 0.5 s.
            ShowArrowLeft(true, 0.5f);
            if (deltaTween != null)
            {
                LeanTween.cancel(deltaTween.uniqueId, true);
            }

            deltaTween = LeanTween.value(deltaSpeed, 1, timeToReachFullSpeed).setOnUpdate((float value) =>
            {
                deltaSpeed = value;
            }).setEaseInSine().setDelay(0.01f);
        }, ()=> { //On pressing
            Scroll(scroller, true);
        });
    }

    public void SetLeftArrowActions(UnityEngine.Events.UnityAction onClickDown, UnityEngine.Events.UnityAction onPressed)
    {
        leftArrowOnClickDown = onClickDown;
        leftArrowOnPressing = onPressed;
    }

    public void SetRightArrowActions(UnityEngine.Events.UnityAction onClickDown, UnityEngine.Events.UnityAction onPressed)
    {
        rightArrowOnClickDown = onClickDown;
        rightArrowOnPressing = onPressed;
    }

    public void SetLeftArrowPressed(bool pressedDown)
    {
        // The click-down action runs before the flag is set. Its cancel can trigger a leftover
        // release tween's completion, which writes false, and the line below then sets true again.
        if (pressedDown)
        {
            if(leftArrowOnClickDown != null)
                leftArrowOnClickDown();
        }
        
        if (pressedDown)
        {
            leftArrowPressed = pressedDown;
        }
        else
        {
            if (deltaTween != null)
            {
                LeanTween.cancel(deltaTween.uniqueId, true);
            }

            // On release the speed eases from its current value to 0 over timeToReachFullSpeed.
            // The flag is cleared only when the tween ends, so the arrow keeps scrolling until it
            // stops.
            deltaTween = LeanTween.value(deltaSpeed, 0, timeToReachFullSpeed).setOnUpdate((float value) =>
            {
                deltaSpeed = value;
            }).setEaseOutSine().setOnComplete(()=> {
                leftArrowPressed = pressedDown;
            }).setDelay(0.01f);
        }
    }

    public void SetRightArrowPressed(bool pressedDown)
    {
        if (pressedDown)
        {
            if(rightArrowOnClickDown != null)
                rightArrowOnClickDown();
        }
        
        if (pressedDown)
        {
            rightArrowPressed = pressedDown;
        }
        else
        {
            if (deltaTween != null)
            {
                LeanTween.cancel(deltaTween.uniqueId, true);
            }

            deltaTween = LeanTween.value(deltaSpeed, 0, timeToReachFullSpeed).setOnUpdate((float value) =>
            {
                deltaSpeed = value;
            }).setEaseOutSine().setOnComplete(()=> {
                rightArrowPressed = pressedDown;
            }).setDelay(0.01f);
        }
    }

    public void Scroll(UIScrollLooper scroller, bool right)
    {
        if(scroller == null)
        {
            Debug.Log("current scroller is null, something went wrong");
            return;
        }

        // Moves the content's world position, not its anchored position, so scrollSpeed is in
        // world units per second.
        var pos = scroller.scrollRect.content.position;

        // Horizontal scrolling wins when both axes are enabled. On a vertical scroller "right"
        // means moving the content down.
        if (scroller.scrollRect.horizontal)
        {
            if (right)
            {
                // Moving right shifts the content toward negative x. At scrollSpeed 600,
                // deltaSpeed 1 and 60 fps, that is 10 units per frame.
                pos.x -= scrollSpeed * Time.deltaTime * deltaSpeed;
            }
            else
            {
                pos.x += scrollSpeed * Time.deltaTime * deltaSpeed;
            }
        }
        else if (scroller.scrollRect.vertical)
        {
            if (right)
            {
                pos.y -= scrollSpeed * Time.deltaTime * deltaSpeed;
            }
            else
            {
                pos.y += scrollSpeed * Time.deltaTime * deltaSpeed;
            }
        }
        

        scroller.scrollRect.content.position = pos;
    }

    #endregion
}
