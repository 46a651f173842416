/*
 * Runs the level-finish sequence once the player's car enters this trigger. It takes control away
 * from the player, drives the car automatically toward carFinalPos, slowing as it nears, and
 * tweens the camera anchor to a fixed screen position. Once the car is parked, Update makes the
 * generated character hop with sounds; after waitingTime the driver winks, and 2.4 s later the
 * menu scene loads. Update works as a one-way chain of flags (isPositioned, pnjJumped, carlWinked,
 * sceneLoaded), each set once, so every stage runs a single time.
 */
using System;
using ELLEDEX;
using ELLEDEX.Functions;
using UnityEngine;
using CR.Managers;

namespace CR {
    public class EndGameAnimationController : MonoBehaviour {

        public bool isInEnding;

        [Header("Tom Animation")]
        public GeneratePNJ pnjGenerator;
        [HideInInspector]
        public GameObject pnjCar;

        public Transform pnjPos;
        public Transform carJumpPos;
        public Transform carFinalPos;
        public Transform screenPosTransform;

        public GameObject particlesParent;

        public float targetMoveDir = 0.2f;
        public float carJumpTime = 0.5f;
        [Range(2, 5)]
        public int carNumOfJumps = 2;

        // Car Stuff
        WheelJointCarMovement carScript;
        float startCarDir;
        float startDistanceToPos;
        float startCarMoveDir;
        float distanceToPos;

        [Header("Screen values")]
        public float screenZoom = 100;
        public float camAnimationTime = 1;
        // Camera Stuff
        FollowCameraCR cam;

        bool isPositioned;
        Vector3 camFinalPos;

        // PNJ Stuff
        bool pnjJumped;

        [Header("Return To Main Menu")]
        public float waitingTime = 2f;
        float timer;
        bool sceneLoaded;

        bool carlWinked;

        /// <summary>
        /// Searches the scene for the first controller on every call, and returns false when there
        /// is none.
        /// </summary>
        public static bool IsInEnding() {
            EndGameAnimationController controller = FindObjectOfType<EndGameAnimationController>();
            Debug.Log("Is In Ending: " + (controller != null && controller.isInEnding));
            return controller != null && controller.isInEnding;
        }

        void Awake() {
            if (pnjGenerator == null) {
                pnjGenerator = GetComponentInChildren<GeneratePNJ>();
            }
            if (pnjGenerator) {
                // AssignAndInitPNJ is the only place pnjCar is set; if it never runs, Update skips
                // the hop stage.
                pnjGenerator.AddOnGeneratedActionOrCallIfAlreadyGenerated(AssignAndInitPNJ);
            }

            // The particles stay hidden until the ending trigger fires.
            particlesParent.SetActive(false);
        }

        void Start() {
            cam = Camera.main.GetComponent<FollowCameraCR>();

            // The target is captured here, before the trigger moves screenPosTransform. The
            // camera's own z is kept, so the pan never changes depth.
            camFinalPos = screenPosTransform.position;
            camFinalPos.z = cam.transform.position.z;
        }

        void OnTriggerEnter2D(Collider2D other) {
            if (isInEnding) {
                return;
            }

            // && binds tighter than ||, so there are two separate tests. With DataRoadworks
            // present, the collider must be on layer 9 and have the selected car as its root.
            // Without it, any collider under a WheelJointCarMovement flagged isPlayer counts.
            if (DataRoadworks.Instance != null && other.gameObject.layer == 9 && other.transform.root.Equals(DataRoadworks.GetCar().transform)
                || DataRoadworks.Instance == null && other.GetComponentInParent<WheelJointCarMovement>() && other.GetComponentInParent<WheelJointCarMovement>().isPlayer) {

                GaManagerRoadworks.EndRoadLevel();
                GaManagerRoadworks.EndRoadMode();

                isInEnding = true;

                carScript = DataRoadworks.Instance != null ? Singleton<DataRoadworks>.Instance.selectedCar : other.GetComponentInParent<WheelJointCarMovement>();
                carScript.allowLifting = false;

                var moveCarInput = carScript.GetComponentInChildren<MoveCarInput>();
                moveCarInput.allowCarMovement = false;
                moveCarInput.isInEnding = true;

                // A speed of 0.25 or less, including reverse, is replaced by 1 so the car keeps
                // rolling forward. startCarDir keeps the absolute original speed for the taper in
                // Update.
                startCarMoveDir = carScript.moveDir <= .25f ? 1 : carScript.moveDir;
                startCarDir = Mathf.Abs(carScript.moveDir);
                // The distance is positive when the car is to the right of the target.
                startDistanceToPos = carScript.transform.position.x - carFinalPos.position.x;
                carScript.SetAutomaticDrive(true, startCarMoveDir);

                cam.isInEnding = true;
                // Snapping the anchor to the camera first makes the pan start from the current
                // view rather than jumping.
                screenPosTransform.position = cam.transform.position;

                Tween.Launch(
                    LeanTween.move(screenPosTransform.gameObject, camFinalPos, camAnimationTime)
                );

                particlesParent.SetActive(true);
            }

        }

        void Update() {
            if (carScript != null && !isPositioned) {
                // brakeTime is cleared every frame while the car approaches.
                carScript.brakeTime = 0;
                Vector3 pos = new Vector3(carFinalPos.position.x, carScript.transform.position.y, carFinalPos.position.z);

                distanceToPos = carScript.transform.position.x - pos.x;
                // The speed comes from the remaining distance through TransformValueInNewRange. It
                // is then made positive and floored at targetMoveDir, so the car never stalls
                // short of the target.
                var moveDir = ELLEDEX.Functions.Math.TransformValueInNewRange(distanceToPos, 8, startDistanceToPos, 0, startCarDir);
                moveDir = Mathf.Abs(moveDir);
                moveDir = Mathf.Max(targetMoveDir, moveDir);

                // The sign points toward the target: a car at x=10 with the target at x=4 has
                // distance 6 and drives at -moveDir.
                var newMoveDir = distanceToPos <= 0 ? moveDir : -moveDir;

                // Inside a 2-unit window the car stops, a random brake sound plays, and the parked
                // stage begins.
                if (Mathf.Abs(distanceToPos) > 2) {
                    carScript.SetAutomaticDrive(true, newMoveDir);
                } else {
                    carScript.GetComponent<WheelJointCarMovement>().brakeTime = 0;
                    carScript.SetAutomaticDrive(false, 0);

                    isPositioned = true;

                    SoundManager.PlayRandomSound(carScript.brakeSounds);
                }
            }

            if (!isPositioned) {
                return;
            }

            // With no character, the hop is skipped and the wink timer starts at once.
            if (!pnjCar) {
                pnjJumped = true;
            }

            if (!pnjJumped) {
                float jumpDelay = 1.8f;
                // The finish sound is timed near the end of the first hop: with the default
                // carJumpTime of 0.5 it plays after 1.8 + 0.5 - 0.2 = 2.1 s.
                SoundManager.PlaySoundWithDelay(Singleton<PNJManagerRoadworks>.Instance.pnjInfo.onEndingFinishSound, jumpDelay + carJumpTime - .2f);

                // The ping-pong loop count is carNumOfJumps - 1, the jump sound plays when the
                // tween starts, and OneLastJump is handed to Tween.Launch as the follow-up.
                Tween.Launch(
                    LeanTween.moveY(pnjCar, carJumpPos.position.y, carJumpTime).setEaseInExpo().setEaseOutExpo().setLoopPingPong(carNumOfJumps - 1).setDelay(jumpDelay).setOnStart(
                    () => SoundManager.PlaySound(Singleton<PNJManagerRoadworks>.Instance.onEndingJumpSound)
                    ), OneLastJump
                );
                // Setting this at once keeps the tween from being launched again on later frames
                // while it is still running.
                pnjJumped = true;
            }
            else if (!sceneLoaded) {
                // The timer starts the frame after the hop is launched, so with the defaults the
                // wink comes at 2 s and the scene load at 4.4 s, even while the character is still
                // hopping.
                timer += Time.deltaTime;
                if (!carlWinked && timer > waitingTime) {
                    carScript.PlayPonctualAnimation("wink");
                    carlWinked = true;
                }

                if (timer > 2.4f + waitingTime) {
                    // Save parameters are reset before the fade so the menu starts clean, and
                    // sceneLoaded stops the load from being requested twice.
                    DataRoadworks.RestartSaveParams();
                    Singleton<ScenesManager>.Instance.FadeAndLoadScene("SecondMenu");
                    sceneLoaded = true;
                }
            }
        }

        /// <summary>
        /// Freezes the character's rotation and marks its sound controller as in the ending. The
        /// catch absorbs the null reference when no PNJSoundController exists. PlacePNJ is called
        /// by name a second later, so renaming that method breaks the call.
        /// </summary>
        void AssignAndInitPNJ() {
            pnjCar = pnjGenerator.generatedPNJ.gameObject;

            var carScriptPNJ = pnjCar.GetComponent<WheelJointCarMovement>();
            if (carScriptPNJ) {
                carScriptPNJ.allowLifting = false;
                carScriptPNJ.carRigidbody2D.freezeRotation = true;
            }

            try {
                pnjCar.GetComponentInChildren<PNJSoundController>().isInEnding = true;
            } catch {
                Debug.Log("no pnjsoundcontroller in pnj generated");
            }

            Invoke("PlacePNJ", 1);
        }

        /// <summary>
        /// Plays the landing sound, then one higher hop (1 unit above carJumpPos) after 0.4 s, with
        /// the landing sound again when it ends.
        /// </summary>
        void OneLastJump() {
            SoundManager.PlaySound(Singleton<PNJManagerRoadworks>.Instance.onEndingTouchGroundSound);
            SoundManager.PlaySoundWithDelay(Singleton<PNJManagerRoadworks>.Instance.onEndingJumpSound, .4f);
            Tween.Launch(
                LeanTween.moveY(pnjCar, carJumpPos.position.y + 1, carJumpTime).setEaseInExpo().setEaseOutExpo().setLoopPingPong(1).setDelay(.4f),
                () => SoundManager.PlaySound(Singleton<PNJManagerRoadworks>.Instance.onEndingTouchGroundSound)
            );
        }

        /// <summary>
        /// Turns off the character's driving script, collision script and colliders, zeroes gravity
        /// and freezes all its rigidbodies. It then parents the character to pnjPos at zero local
        /// offset, so only the Y tweens move it.
        /// </summary>
        void PlacePNJ() {
            if (pnjCar.GetComponentInChildren<CarBodyCollision>()) {
                pnjCar.GetComponentInChildren<CarBodyCollision>().enabled = false;
            }
            pnjCar.GetComponent<WheelJointCarMovement>().enabled = false;
            var pnjColliders = pnjCar.GetComponentsInChildren<Collider2D>();
            for (int i = 0; i < pnjColliders.Length; i++) {
                pnjColliders[i].enabled = false;
            }
            var pnjRigidbodies = pnjCar.GetComponentsInChildren<Rigidbody2D>();
            for (int i = 0; i < pnjRigidbodies.Length; i++) {
                pnjRigidbodies[i].gravityScale = 0;
                pnjRigidbodies[i].constraints = RigidbodyConstraints2D.FreezeAll;
            }

            pnjCar.transform.rotation = Quaternion.identity;
            pnjCar.transform.parent = pnjPos;
            pnjCar.transform.localPosition = Vector3.zero;
        }
    }
}
