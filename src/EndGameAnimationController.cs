/*
 * Runs the end of the road level. When the player's car enters the trigger, its input is turned
 * off, it is auto-driven toward carFinalPos, and the camera anchor is tweened to
 * screenPosTransform. Update slows the car as it nears the target and stops it within 2 units. It
 * then makes the PNJ car hop and has the player car wink, and finally resets shared state and
 * loads the menu. The PNJ car arrives through the generator's onPNJGenerated event, which is
 * subscribed in Awake.
 */
using UnityEngine;
using EvraLio.Functions;

public class EndGameAnimationController : MonoBehaviour
{
    public bool isInEnding;
    //CAR var
    public Transform carFinalPos;
    public float targetMoveDir = 0.2f;
    public GameObject particlesParent;

    [Header("Tom Animation")]
    public GeneratePNJ pnjGenerator;
    [HideInInspector] public GameObject pnjCar;
    public Transform carJumpPos;
    public float carJumpTime = 0.5f;
    [Range(2, 5)] public int carNumOfJumps = 2;
    private WheelJointCarMovement carScript;
    /// <summary>
    /// startCarDir and startDistanceToPos are captured on entry, and Update rescales the remaining
    /// distance against them.
    /// </summary>
    private float startCarDir, startDistanceToPos, startCarMoveDir, distanceToPos;

    private FollowCamera cam;
    [Header("Screen values")]
    public float screenZoom = 100;
    public float camAnimationTime = 1;
    public Transform screenPosTransform;

    private bool isPositioned, pnjJumped;
    private Vector3 camFinalPos;
    float timer;

    [Header("Return To Main Menu")]
    public float waitingTime = 2f;

    private bool sceneLoaded, carlWinked;

    private void Awake()
    {
        if (pnjGenerator == null)
        {
            pnjGenerator = GetComponentInChildren<GeneratePNJ>();
        }
        if (pnjGenerator)
        {
            pnjGenerator.onPNJGenerated += AssignAndInitPNJ;
        }

        particlesParent.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        cam = Camera.main.GetComponent<FollowCamera>();

        camFinalPos = screenPosTransform.position;
        camFinalPos.z = cam.transform.position.z;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isInEnding) return;

        // There are two cases. With a SaveParams instance, the collider must be on the CarBody
        // layer and belong to the saved car's root. Without one, any collider under a
        // WheelJointCarMovement flagged isPlayer counts. && binds tighter than ||, so each line
        // goes with its own null check.
        if (Singleton<SaveParams>.Instance != null && 
            other.gameObject.layer == LayerMask.NameToLayer("CarBody") && other.transform.root.Equals(SaveParams.GetCar().transform) ||
            Singleton<SaveParams>.Instance == null && other.GetComponentInParent<WheelJointCarMovement>() && other.GetComponentInParent<WheelJointCarMovement>().isPlayer)
        {
            FirebaseManager.EndRoadLevel(LogEventCallback.Finished, true);
            isInEnding = true;
            carScript = Singleton<SaveParams>.Instance != null ? Singleton<SaveParams>.Instance.selectedCar : other.GetComponentInParent<WheelJointCarMovement>();
            carScript.allowLifting = false;

            var input = carScript.GetComponentInChildren<MoveCarInput>();
            input.allowCarMovement = false;
            input.isInEnding = true;

            // A moveDir at or below 0.25, negatives included, is replaced by 1 as the starting
            // drive value.
            startCarMoveDir = carScript.moveDir <= 0.25 ? 1 : carScript.moveDir;
            startCarDir = Mathf.Abs(carScript.moveDir);
            startDistanceToPos = carScript.transform.position.x - carFinalPos.position.x;
            carScript.SetAutomaticDrive(true, startCarMoveDir);

            //cam
            cam.isInEnding = true;
            // Putting the anchor at the camera first makes the tween start from where the camera
            // already is.
            screenPosTransform.position = cam.transform.position;
            CCTween.Launch(LeanTween.move(screenPosTransform.gameObject, camFinalPos, camAnimationTime), null);

            particlesParent.SetActive(true);
        }
    }

    void Update()
    {
        if (carScript != null && !isPositioned)
        {
            carScript.brakeTime = 0f;

            Vector3 targetCarPos = carFinalPos.position;
            targetCarPos.y = carScript.transform.position.y;
            distanceToPos = carScript.transform.position.x - targetCarPos.x;
            float carDir = ELLEDEX.Functions.Math.TransformValueInNewRange(distanceToPos, 8, startDistanceToPos, 0, startCarDir);

            // The rescaled value is made positive and never drops below targetMoveDir, so the car
            // keeps moving until it is within 2 units.
            carDir = Mathf.Abs(carDir);
            carDir = Mathf.Max(targetMoveDir, carDir);

            // distanceToPos is car x minus target x, so a car at or left of the target drives with
            // a positive value and one past it drives back.
            float carNewDir = distanceToPos <= 0 ? carDir : -carDir;

            // e.g. a distance of -1.5 stops the car, while -2.5 keeps it driving.
            if(Mathf.Abs(distanceToPos) > 2)
            {
                carScript.SetAutomaticDrive(true, carNewDir);
            }
            else
            {
                carScript.GetComponent<WheelJointCarMovement>().brakeTime = 0f;
                carScript.SetAutomaticDrive(false, 0f);
                isPositioned = true;

                SoundManager.PlayRandomSound(carScript.brakeSounds);
            }
        }

        if(isPositioned)
        {
            // Without a PNJ car the hop is skipped and the countdown to the menu starts at once.
            if(!pnjCar)
            {
                pnjJumped = true;
            }

            if (!pnjJumped)
            {
                // After a 1.8 s delay the car hops to carJumpPos height and back, with
                // carNumOfJumps - 1 ping-pong loops. OneLastJump is passed to CCTween.Launch as
                // the callback.
                CCTween.Launch(LeanTween.moveY(pnjCar, carJumpPos.position.y, carJumpTime)
                    .setEaseInExpo().setEaseOutExpo()
                    .setLoopPingPong(carNumOfJumps - 1)
                    .setDelay(1.8f), OneLastJump);
                pnjJumped = true;
            }
            else if(!sceneLoaded)
            {
                timer += Time.deltaTime;

                if (!carlWinked && timer > waitingTime)
                {
                    carScript.PlayPonctualAnimation("wink");
                    carlWinked = true;
                }

                // The scene loads 2.4 s after the wink; e.g. a waitingTime of 2 winks at 2 s and
                // loads at 4.4 s. sceneLoaded keeps this from repeating on later frames.
                if (timer > 2.4f + waitingTime)
                {
                    //Reset params and load scene
                    SaveParams.RestartSaveParams();
                    Singleton<PNJManager>.Instance.RestartManager();
                    Singleton<CCScenesManager>.Instance.FadeAndLoadScene("SecondMenu");

                    sceneLoaded = true;
                }
            }
        }
    }

    /// <summary>
    /// Handler for onPNJGenerated: it keeps the generated car, stops it lifting and rotating, and
    /// schedules FreezeRBDs one second later.
    /// </summary>
    private void AssignAndInitPNJ()
    {
        pnjCar = pnjGenerator.generatedPNJ.gameObject;
        var carCtrl = pnjCar.GetComponent<WheelJointCarMovement>();

        if (carCtrl)
        {
            carCtrl.allowLifting = false;
            carCtrl.carRigidbody2D.freezeRotation = true;
        }

        Invoke("FreezeRBDs", 1);
    }

    void OneLastJump()
    {
        // A final hop 1 unit higher than the others.
        CCTween.Launch(LeanTween.moveY(pnjCar, carJumpPos.position.y + 1, carJumpTime)
             .setEaseInExpo().setEaseOutExpo()
             .setLoopPingPong(1)
             .setDelay(0.4f), null);
    }

    /// <summary>
    /// Turns off body collision handling and freezes every child Rigidbody2D, then resets the
    /// rotation to upright, so the hop tweens move a car that physics no longer pushes.
    /// </summary>
    void FreezeRBDs()
    {
        if (pnjCar.GetComponentInChildren<CarBodyCollision>())
        {
            pnjCar.GetComponentInChildren<CarBodyCollision>().enabled = false;
        }

        var rbds = pnjCar.GetComponentsInChildren<Rigidbody2D>();
        for (int i = 0; i < rbds.Length; i++)
        {
            rbds[i].constraints = RigidbodyConstraints2D.FreezeAll;
        }

        pnjCar.transform.rotation = Quaternion.identity;
    }
}
