/*
 * Turns screen touches into the car's moveDir every physics step: a touch on the right side drives
 * forward, one on the left drives backward, and the middle band stops the car. Touches come from
 * the TouchManager singleton and are used only while their count is unchanged since the previous
 * step. Otherwise the car stops and a brake sound may play.
 */
using UnityEngine;

public class MoveCarInput : MonoBehaviour
{
    private WheelJointCarMovement carScript;
    private bool isMovingCarForward;
    private bool isMovingCarBackward;
    private int lastNumberOfTouches;
    [HideInInspector]
    public TouchInfo movingCarTouch;
    [HideInInspector]
    public bool touchFound;
    [HideInInspector]
    public bool isInEnding;
    [HideInInspector]
    public bool carBrake;

    [Header("Movement")]
    public bool allowCarMovement = true;
    [Range(0f, 1f)]
    public float maxPosToMove = .7f;
    [Range(0f, 1f)]
    public float minPosToMove = .3f;
    /// <summary>
    /// Smallest magnitude of moveDir once a side is touched, 0.5 by default.
    /// </summary>
    public float minMovedir = .5f;
    [Range(0f, 1f)]
    public float maxYPosToMove = .75f;

    private void Start()
    {
        if (carScript == null)
            carScript = GetComponentInParent<WheelJointCarMovement>();

        lastNumberOfTouches = Singleton<TouchManager>.Instance.NumberOfTouches;
    }

    private void Update()
    {
    }

    private void FixedUpdate()
    {
        // A lifted car gets automatic drive turned off and all input is ignored.
        if (carScript.isLifted)
        {
            carScript.SetAutomaticDrive(false, 0);
            return;
        }

        // if car is in auto move or can't move, keep going without beeing able to change it
        if (carScript.autoMove || !allowCarMovement || carScript.isUsingTool)
            return;

        Touch[] touches = Singleton<TouchManager>.Instance.touchStates;

        // Any change in touch count since the last step falls to the else branch, stopping the car
        // for that step.
        if (Singleton<TouchManager>.Instance.currentTouches.Count > 0
            && lastNumberOfTouches == Singleton<TouchManager>.Instance.currentTouches.Count
            && touches.Length == Singleton<TouchManager>.Instance.currentTouches.Count)
        {
            touchFound = false;

            for (int i = 0; i < Singleton<TouchManager>.Instance.currentTouches.Count; ++i)
            {
                // A touch qualifies if it just began and is not used elsewhere, if it moved, if it
                // is held still right of maxPosToMove, or if it lies left of minPosToMove; later
                // qualifying touches overwrite moveDir, so the last one wins.
                if (!((!carScript.isUsingTool && !carScript.autoMove &&
                    !Singleton<TouchManager>.Instance.currentTouches[i].isUsingTouch &&
                    touches[i].phase == TouchPhase.Began)
                    || touches[i].phase == TouchPhase.Moved
                    || (touches[i].phase == TouchPhase.Stationary && touches[i].position.x > Camera.main.pixelWidth * maxPosToMove)
                    || touches[i].position.x < Camera.main.pixelWidth * minPosToMove))
                {
                    continue;
                }

                movingCarTouch = Singleton<TouchManager>.Instance.currentTouches[i];

                // While digging, only the touch count is recorded and moveDir is left as it was.
                if (carScript.isDigging)
                {
                    lastNumberOfTouches = Singleton<TouchManager>.Instance.currentTouches.Count;
                    return;
                }

                if (movingCarTouch.touchPos != Vector3.zero && !movingCarTouch.isUsingTouch)
                {
                    Singleton<TouchManager>.Instance.currentTouches[i].isMovingCar = true;
                    movingCarTouch.isMovingCar = true;

                    // Records whether the car was going fast, |moveDir| above 0.8, so releasing
                    // the touch can play a brake sound.
                    carBrake = Mathf.Abs(carScript.moveDir) > .8f;

                    touchFound = true;

                    if (!carScript.isDigging)
                    {
                        if (touches[i].position.x > Camera.main.pixelWidth * maxPosToMove)
                        {
                            // On a 1000-pixel-wide screen with defaults, x = 700 maps to 0 and is
                            // clamped to 0.5, x = 775 gives 0.5, and x = 850 or more gives 1.
                            carScript.moveDir = Mathf.InverseLerp(Camera.main.pixelWidth * maxPosToMove, Camera.main.pixelWidth * .85f, touches[i].position.x);
                            carScript.moveDir = Mathf.Clamp(carScript.moveDir, minMovedir, 1f);
                        }
                        else
                            if (touches[i].position.x < Camera.main.pixelWidth * minPosToMove)
                        {
                            // Mirror of the forward case: from 300 down to 150 pixels on that
                            // screen, moveDir goes from -0.5 after clamping to -1.
                            carScript.moveDir = -Mathf.InverseLerp(Camera.main.pixelWidth * minPosToMove, Camera.main.pixelWidth * .15f, touches[i].position.x);
                            carScript.moveDir = Mathf.Clamp(carScript.moveDir, -1f, -minMovedir);
                        }
                        else
                        {
                            carScript.moveDir = 0f;
                        }

                        if (touches[i].position.y > Camera.main.pixelHeight * maxYPosToMove)
                        {
                            // The top-left corner never drives the car.
                            if (touches[i].position.x < Camera.main.pixelWidth * .15f)
                            {
                                carScript.moveDir = 0f;
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // No usable touches: stop the car and release the moving touch.
            carScript.moveDir = 0f;
            touchFound = false;
            movingCarTouch.touchPos = Vector3.zero;
            movingCarTouch.isMovingCar = false;

            if (carScript.playBrakeSounds && carBrake)
            {
                SoundManager.PlayRandomSound(carScript.brakeSounds);
                carBrake = false;
            }
        }

        // Kept for the next step's count comparison.
        lastNumberOfTouches = Singleton<TouchManager>.Instance.currentTouches.Count;
    }

    private void OnDestroy()
    {
    }
}
