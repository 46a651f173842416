/*
 * Turns screen touches into the car's drive direction on each physics step. A touch in the right
 * band (beyond maxPosToMove of the screen width) drives forward, a touch in the left band (below
 * minPosToMove) drives backward, and anything between gives zero. Touch data comes from
 * TouchManagerCR, and the chosen touch is kept in movingCarTouch and flagged as moving the car.
 * Input is ignored while the car is lifted, auto-moving or using a tool, or when allowCarMovement
 * is off. When touches stop or their count changes, moveDir drops to zero and a brake sound may
 * play.
 */
using UnityEngine;

namespace CR
{
    public class MoveCarInput : MonoBehaviour
    {

        [Header("Movement")]
        public bool allowCarMovement = true;
        [Range(0f, 1f)]
        public float maxPosToMove = .7f;
        [Range(0f, 1f)]
        public float minPosToMove = .3f;
        /// <summary>
        /// Smallest magnitude moveDir takes once a touch is in either drive band.
        /// </summary>
        public float minMovedir = .5f;
        [Range(0f, 1f)]
        public float maxYPosToMove = .75f;
        [HideInInspector]
        public TouchInfoCR movingCarTouch;
        [HideInInspector]
        public bool touchFound;
        [HideInInspector]
        public bool isInEnding;
        [HideInInspector]
        public bool carBrake;

        private WheelJointCarMovement carScript;
        private bool isMovingCarForward;
        private bool isMovingCarBackward;
        private int lastNumberOfTouches;

        private void Start()
        {
            if (carScript == null)
                carScript = GetComponentInParent<WheelJointCarMovement>();
            // Seeds the count so the first physics step compares against the state at start.
            lastNumberOfTouches = Managers.Singleton<Managers.TouchManagerCR>.Instance.NumberOfTouches;
        }

        private void Update()
        {

        }

        private void FixedUpdate()
        {
            // Lifting cancels automatic drive and skips touch handling entirely.
            if (carScript.isLifted)
            {
                carScript.SetAutomaticDrive(false);
                return;
            }

            if (carScript.autoMove || !allowCarMovement || carScript.isUsingTool)
                return;

            Touch[] touchStates = Managers.Singleton<Managers.TouchManagerCR>.Instance.touchStates;
            // Touches are read only when the count is nonzero, equals the previous step's count
            // and matches touchStates. Because lastNumberOfTouches is updated only at the end, any
            // change in count zeroes moveDir for one step before input is read again.
            if (Managers.Singleton<Managers.TouchManagerCR>.Instance.currentTouches.Count > 0 && lastNumberOfTouches == Managers.Singleton<Managers.TouchManagerCR>.Instance.currentTouches.Count && touchStates.Length == Managers.Singleton<Managers.TouchManagerCR>.Instance.currentTouches.Count)
            {
                touchFound = false;
                for (int i = 0; i < Managers.Singleton<Managers.TouchManagerCR>.Instance.currentTouches.Count; i++)
                {
                    // A touch qualifies in four cases: it just began and is free (no tool, no
                    // autoMove, not used elsewhere), it is moving, it is stationary in the right
                    // band, or it lies anywhere in the left band. When several qualify, the last
                    // one in the loop decides moveDir.
                    if ((!carScript.isUsingTool && !carScript.autoMove && !Managers.Singleton<Managers.TouchManagerCR>.Instance.currentTouches[i].isUsingTouch && touchStates[i].phase == TouchPhase.Began) || touchStates[i].phase == TouchPhase.Moved || (touchStates[i].phase == TouchPhase.Stationary && touchStates[i].position.x > Camera.main.pixelWidth * maxPosToMove) || touchStates[i].position.x < Camera.main.pixelWidth * minPosToMove)
                    {
                        movingCarTouch = Managers.Singleton<Managers.TouchManagerCR>.Instance.currentTouches[i];
                        if (carScript.isDigging)
                        {
                            // While digging, the touch count is recorded but moveDir keeps its
                            // previous value.
                            lastNumberOfTouches = Managers.Singleton<Managers.TouchManagerCR>.Instance.currentTouches.Count;
                            return;
                        }
                        if (movingCarTouch.touchPos != Vector3.zero && !movingCarTouch.isUsingTouch)
                        {
                            Managers.Singleton<Managers.TouchManagerCR>.Instance.currentTouches[i].isMovingCar = true;
                            movingCarTouch.isMovingCar = true;
                            // Uses moveDir from before this touch is applied. If the car was
                            // driving hard (above 0.8), a brake sound plays once touches stop.
                            carBrake = Mathf.Abs(carScript.moveDir) > .8f;
                            touchFound = true;
                            if (!carScript.isDigging)
                            {
                                if (touchStates[i].position.x > Camera.main.pixelWidth * maxPosToMove)
                                {
                                    // Example with width 1000 and maxPosToMove 0.7: x = 775 gives
                                    // InverseLerp(700, 850, 775) = 0.5, which the clamp keeps. x =
                                    // 720 gives 0.13, raised to minMovedir 0.5, and any x beyond
                                    // 850 gives 1.
                                    carScript.moveDir = Mathf.InverseLerp(Camera.main.pixelWidth * maxPosToMove, Camera.main.pixelWidth * .85f, touchStates[i].position.x);
                                    carScript.moveDir = Mathf.Clamp(carScript.moveDir, minMovedir, 1f);
                                }
                                else if (touchStates[i].position.x < Camera.main.pixelWidth * minPosToMove)
                                {
                                    // Mirror case with minPosToMove 0.3: x = 200 gives -(200 -
                                    // 300) / (150 - 300) = -0.67. x = 280 gives -0.13, which the
                                    // clamp pushes to -0.5.
                                    carScript.moveDir = -Mathf.InverseLerp(Camera.main.pixelWidth * minPosToMove, Camera.main.pixelWidth * .15f, touchStates[i].position.x);
                                    carScript.moveDir = Mathf.Clamp(carScript.moveDir, -1f, -minMovedir);
                                }
                                else
                                {
                                    carScript.moveDir = 0f;
                                }
                                // A touch in the top band (above maxYPosToMove of the height) that
                                // is also within the leftmost 15% of the width gives zero instead
                                // of driving backward.
                                if (touchStates[i].position.y > Camera.main.pixelHeight * maxYPosToMove)
                                {
                                    if (touchStates[i].position.x < Camera.main.pixelWidth * .15f)
                                    {
                                        carScript.moveDir = 0f;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // No usable touches: the car stops, the car touch is released, and the brake sound
                // plays once if carBrake was set.
                carScript.moveDir = 0f;
                touchFound = false;
                movingCarTouch.touchPos = Vector3.zero;
                movingCarTouch.isMovingCar = false;

                if(carScript.playBrakeSounds && carBrake)
                {
                    ELLEDEX.SoundManager.PlayRandomSound(carScript.brakeSounds);
                    carBrake = false;
                }
            }

            lastNumberOfTouches = Managers.Singleton<Managers.TouchManagerCR>.Instance.currentTouches.Count;
        }

        private void OnDestroy()
        {
        }
    }
}
