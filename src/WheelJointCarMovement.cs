/*
 * The drivable car (player or PNJ). Its wheels hang on WheelJoint2D joints whose motors follow
 * moveDir: dirSpeed ramps toward moveDir * maxFwdSpeed over accelerationTime (or brakeTime when
 * slowing or reversing), and the motors are on only while the car moves: the step they go off,
 * the body stops where it is. Each fixed step the wheels check the ground below them
 * (wheelsGrounded, wheelsTouchingRamp, isGrounded). As an IInteractable, a touch lifts the car
 * and drags it, or, during a road event, steers the tool.
 */
using EvraLio.Interfaces;
using Spine.Unity;
using UnityEngine;

public class WheelJointCarMovement : MonoBehaviour, IInteractable
{
    [Header("Car")]
    public int carID;
    /// <summary>
    /// Filled from this object in Awake when left empty; its gravityScale at that moment is kept in
    /// startingGravity.
    /// </summary>
    public Rigidbody2D carRigidbody2D;
    public Transform spineTransform;

    [Header("Wheels")]
    public WheelJoint2D[] wheelJoints;
    public Transform[] wheels;
    public Transform[] wheelsRails;
    public LayerMask wheelRaycastGroundLayer;
    public float groundCheckDistance = .2f;

    [Header("Movement")]
    public float moveDir;
    public float maxFwdSpeed = 1200f;
    /// <summary>
    /// accelerationTime and brakeTime set rates, not fixed durations: dirSpeed changes by
    /// |maxFwdSpeed| per that many seconds, so half a speed change takes half the time.
    /// </summary>
    public float accelerationTime = 1f;
    public float brakeTime = .7f;
    /// <summary>
    /// slowedSpeed and eventExposureSpeed multiply the target speed while their flags are set, and
    /// they stack: 0.5 × 0.5 leaves a quarter.
    /// </summary>
    public float slowedSpeed = 1f;
    public float eventExposureSpeed = .5f;
    public float diggingSpeed = 10f;
    public float liftSpeed = 10f;
    public float ressortJumpForce = 100f;
    public bool autoMove;

    [Header("Tool")]
    public Transform toolTransform;
    public Transform additionalToolTransform;
    public Transform bumpingToolTransform;
    public Transform restToolPosTransform;
    public string foreuseAnimationName = "foreuse";

    [Header("Sounds")]
    public bool playBrakeSounds = true;
    public string[] brakeSounds = new string[0];
    public string[] onGroundedSounds = new string[0];
    public string[] onRampJumpSounds = new string[0];
    public string motorSound = string.Empty;
    public float minPitch = .8f;
    public float maxPitch = 1.3f;
    public SMLoopSound motorClip = new SMLoopSound();

    [Header("States")]
    public bool isPlayer;
    public bool isPNJ;
    public bool isGrounded;
    public bool isLifted;
    public bool allowLifting = true;
    public bool isUsingTool;
    public bool isDigging;
    public bool groundedAfterDigging = true;
    public bool digZoneWithPNJ;
    public bool isJumping;
    public bool isSlowed;
    public bool isSlowedForEventExposure;
    public bool isTouchingBeton;
    public bool leftScreen;
    public bool autorizeRotate = true;

    [HideInInspector]
    public float dirSpeed;
    [HideInInspector]
    public float startingGravity;
    [HideInInspector]
    public float startBreakTime;
    [HideInInspector]
    public Vector3 bumpingToolOriginalScale;
    [HideInInspector]
    public bool[] wheelsGrounded;
    [HideInInspector]
    public bool[] wheelsTouchingRamp;
    [HideInInspector]
    public MoveCarInput carMove;
    [HideInInspector]
    public CarEventTrigger currentEvent;
    [HideInInspector]
    public TouchInfo toolInfo;

    private bool isInteractable = true;
    /// <summary>
    /// Whether useMotor is on, so the joints are toggled only when moving starts or stops.
    /// </summary>
    private bool motorOn;
    private bool motorSoundPlaying;
    private bool pnjEnterSoundPlayed;
    /// <summary>
    /// Body position minus touch point when the lift starts, so the car keeps the spot where it was
    /// grabbed under the finger.
    /// </summary>
    private Vector2 liftOffset;
    private PNJ pnjInfo;
    private SkeletonAnimation skeleton;

    public bool IsInteractable
    {
        get { return isInteractable; }
        set { isInteractable = value; }
    }

    public float velocitySqrMagnitude
    {
        get { return carRigidbody2D.velocity.sqrMagnitude; }
    }

    private void Awake()
    {
        if (carRigidbody2D == null)
            carRigidbody2D = GetComponent<Rigidbody2D>();
        startingGravity = carRigidbody2D.gravityScale;
        startBreakTime = brakeTime;

        if (wheelJoints == null || wheelJoints.Length == 0)
        {
            wheelJoints = GetComponents<WheelJoint2D>();
            // Example: wheels at local x 1.2 and −1.3 sort to the −1.3 wheel first, then the 1.2
            // wheel.
            System.Array.Sort(wheelJoints, (a, b) => LocalX(a.connectedBody.transform).CompareTo(LocalX(b.connectedBody.transform)));
        }

        if (wheels == null || wheels.Length != wheelJoints.Length)
        {
            wheels = new Transform[wheelJoints.Length];
            for (int i = 0; i < wheels.Length; i++)
                wheels[i] = wheelJoints[i].connectedBody.transform;
        }

        if (wheelsRails == null || wheelsRails.Length != wheels.Length)
            System.Array.Resize(ref wheelsRails, wheels.Length);
        wheelsGrounded = new bool[wheels.Length];
        wheelsTouchingRamp = new bool[wheels.Length];

        // A mask left at 0 falls back to the layer named GroundForWheels.
        if (wheelRaycastGroundLayer == 0)
            wheelRaycastGroundLayer = LayerMask.GetMask("GroundForWheels");

        carMove = GetComponentInChildren<MoveCarInput>();

        if (spineTransform == null)
        {
            SkeletonAnimation anim = GetComponentInChildren<SkeletonAnimation>();
            if (anim != null)
                spineTransform = anim.transform;
        }
        if (spineTransform != null)
            skeleton = spineTransform.GetComponent<SkeletonAnimation>();

        if (bumpingToolTransform != null)
            bumpingToolOriginalScale = bumpingToolTransform.localScale;
    }

    private void Start()
    {
        SoundManager.LoadSounds(brakeSounds);
        SoundManager.LoadSounds(onGroundedSounds);
        SoundManager.LoadSounds(onRampJumpSounds);
    }

    private void Update()
    {
        // Only a car given PNJ info plays its enter-screen sound, once, on the first frame
        // IsInsideScreen accepts its Spine renderer's bounds.
        if (pnjInfo == null || pnjEnterSoundPlayed || spineTransform == null)
            return;

        Renderer rend = spineTransform.GetComponent<Renderer>();
        if (rend != null && EvraLio.Functions.CCScreenInfo.IsInsideScreen(transform, rend.bounds, true))
        {
            SoundManager.PlaySound(pnjInfo.onEnterScreenSound);
            pnjEnterSoundPlayed = true;
        }
    }

    private void FixedUpdate()
    {
        UpdateGroundedState();
        UpdateMotors();

        // Digging replaces the motor-driven velocity after UpdateMotors, along the car's right
        // axis; moveDir 0 counts as forward.
        if (isDigging)
            carRigidbody2D.velocity = transform.right * diggingSpeed * (moveDir < 0f ? -1f : 1f);

        if (motorSoundPlaying)
        {
            // t runs from 0 at rest to 1 at full speed and sets the pitch between minPitch and
            // maxPitch: dirSpeed 600 of 1200 gives t 0.5 and pitch 1.05 with the defaults.
            float t = Mathf.InverseLerp(0f, Mathf.Abs(maxFwdSpeed), Mathf.Abs(dirSpeed));
            motorClip.SetTargetValues(t, Mathf.Lerp(minPitch, maxPitch, t), .5f);
        }
    }

    private void OnDestroy()
    {
        SoundManager.UnloadSounds(brakeSounds, false);
        SoundManager.UnloadSounds(onGroundedSounds, false);
        SoundManager.UnloadSounds(onRampJumpSounds, false);

        if (pnjInfo != null)
            pnjInfo.UnloadSounds();

        // The motor loop is started only in SetIsPlayer, so it is stopped and unloaded only when
        // that happened.
        if (motorSoundPlaying)
        {
            SoundManager.StopLoopSoundClip(motorClip, false);
            SoundManager.UnloadSound(motorSound, false);
        }
    }

    private void UpdateGroundedState()
    {
        int rampLayer = LayerMask.NameToLayer("Ramp");
        int mask = wheelRaycastGroundLayer | 1 << rampLayer;
        isGrounded = false;

        for (int i = 0; i < wheels.Length; i++)
        {
            wheelsGrounded[i] = false;
            wheelsTouchingRamp[i] = false;

            Collider2D wheelCol = wheels[i].GetComponent<Collider2D>();
            // Example: a wheel collider with extents.y 0.4 and the default groundCheckDistance 0.2
            // gives radius 0.6; a wheel without a collider uses 0.5 + 0.2.
            float radius = (wheelCol != null ? wheelCol.bounds.extents.y : .5f) + groundCheckDistance;
            Collider2D[] hits = Physics2D.OverlapCircleAll(wheels[i].position, radius, mask);

            for (int j = 0; j < hits.Length; j++)
            {
                bool isRamp = hits[j].gameObject.layer == rampLayer;
                // The car's own colliders never count; triggers count only when they are on the
                // Ramp layer.
                if (hits[j].transform.IsChildOf(transform) || (hits[j].isTrigger && !isRamp))
                    continue;

                wheelsGrounded[i] = true;
                wheelsTouchingRamp[i] |= isRamp;
            }

            isGrounded |= wheelsGrounded[i];
        }

        // groundedAfterDigging, cleared by OnDiggingEnter, turns true on the first grounded step
        // after digging stops.
        if (isGrounded && !isDigging)
            groundedAfterDigging = true;
    }

    private void UpdateMotors()
    {
        float targetSpeed = moveDir * maxFwdSpeed;
        if (isSlowed)
            targetSpeed *= slowedSpeed;
        if (isSlowedForEventExposure)
            targetSpeed *= eventExposureSpeed;

        // Accelerating means starting from 0 or heading further the same way; easing off, stopping
        // and reversing use brakeTime. Mathf.Sign(0) is 1, so a target of 0 counts as braking
        // whatever the sign of dirSpeed.
        bool accelerating = dirSpeed == 0f || (Mathf.Sign(targetSpeed) == Mathf.Sign(dirSpeed) && Mathf.Abs(targetSpeed) > Mathf.Abs(dirSpeed));
        float time = accelerating ? accelerationTime : brakeTime;
        // Example: maxFwdSpeed 1200, accelerationTime 1 and a 0.02 s step move dirSpeed by 24 per
        // step, which reaches full speed in 50 steps; brakeTime 0.7 moves it by about 34.3 per
        // step. A time of 0 or less jumps straight to the target.
        dirSpeed = time > 0f ? Mathf.MoveTowards(dirSpeed, targetSpeed, Mathf.Abs(maxFwdSpeed) / time * Time.fixedDeltaTime) : targetSpeed;

        // The .01 threshold lets the ramp down finish before the motors go off.
        bool moving = moveDir != 0f || Mathf.Abs(dirSpeed) > .01f;
        // On the step the motors switch off, horizontal velocity is zeroed so the car stops
        // instead of rolling on; vertical velocity is kept for gravity.
        if (motorOn && !moving)
            carRigidbody2D.velocity = new Vector2(0f, carRigidbody2D.velocity.y);
        for (int i = 0; i < wheelJoints.Length; i++)
        {
            JointMotor2D motor = wheelJoints[i].motor;
            motor.motorSpeed = -dirSpeed;
            wheelJoints[i].motor = motor;

            // useMotor is written only when moving differs from last step's motorOn.
            if (moving != motorOn)
                wheelJoints[i].useMotor = moving;
        }
        motorOn = moving;
    }

    public void SetAutomaticDrive(bool automatic, float dir)
    {
        autoMove = automatic;
        moveDir = dir;
    }

    public void SetIsPlayer(bool player)
    {
        isPlayer = player;
        if (!player)
            return;

        isPNJ = false;
        // The motor loop starts once, only for a player car with a motorSound; FixedUpdate then
        // drives its values from speed.
        if (!motorSoundPlaying && !string.IsNullOrEmpty(motorSound))
        {
            SoundManager.LoadSound(motorSound);
            motorClip = SoundManager.InitLoopSound(motorSound, 0f, minPitch, .5f);
            motorSoundPlaying = true;
        }
    }

    public void AssignPNJInfo(PNJ info)
    {
        pnjInfo = info;
        isPNJ = true;
        isPlayer = false;
        // info must not be null; LoadSounds here pairs with UnloadSounds in OnDestroy.
        pnjInfo.LoadSounds();
    }

    public void PlayPonctualAnimation(string animationName)
    {
        if (skeleton == null)
            return;

        // Track 1 plays over track 0. The Complete handler clears the track only if this entry is
        // still current, so a later one-shot on track 1 is not cut off when an earlier one
        // finishes.
        Spine.TrackEntry entry = skeleton.state.SetAnimation(1, animationName, false);
        entry.Complete += (e) =>
        {
            if (skeleton.state.GetCurrent(1) == e)
                skeleton.state.ClearTrack(1);
        };
    }

    public void SetForeuseToolAnimation(bool play)
    {
        SkeletonAnimation toolSkeleton = toolTransform != null ? toolTransform.GetComponentInChildren<SkeletonAnimation>() : null;
        if (toolSkeleton == null)
            return;

        if (play)
            toolSkeleton.state.SetAnimation(0, foreuseAnimationName, true);
        else
            toolSkeleton.state.ClearTrack(0);
    }

    public void OnDiggingEnter()
    {
        isDigging = true;
        groundedAfterDigging = false;
        // With gravity off, the velocity that FixedUpdate sets while digging is all that moves the
        // car; OnDiggingExit restores startingGravity.
        carRigidbody2D.gravityScale = 0f;
    }

    public void OnDiggingExit()
    {
        isDigging = false;
        carRigidbody2D.gravityScale = startingGravity;
    }

    public void OnTouchBegan()
    {
        // During a road event a touch selects the tool instead of lifting; a null info keeps the
        // previous toolInfo.
        if (currentEvent != null)
        {
            TouchInfo info = this.GetCurrentInfo();
            if (info != null)
                toolInfo = info;
            return;
        }

        if (!allowLifting || isLifted || isUsingTool || isDigging || isJumping)
            return;

        Vector3 touchPos = this.GetCurrentTouchPosition();
        // A zero touch position starts no lift.
        if (touchPos == Vector3.zero)
            return;

        isLifted = true;
        // Example: body at (3, 1) and touch at (2, 0) give liftOffset (1, 1), which keeps the body
        // one unit up and right of the finger.
        liftOffset = carRigidbody2D.position - (Vector2)touchPos;
        carRigidbody2D.gravityScale = 0f;
    }

    public void OnTouchFixedUpdate()
    {
        Vector3 touchPos = this.GetCurrentTouchPosition();

        if (currentEvent != null)
        {
            if (isUsingTool && touchPos != Vector3.zero)
                currentEvent.ToolTouch(touchPos);
            return;
        }

        if (!isLifted)
            return;

        if (!allowLifting)
        {
            // If lifting is switched off mid-drag, the drag ends as a release.
            OnTouchEnded();
            return;
        }

        if (touchPos != Vector3.zero)
            carRigidbody2D.velocity = ((Vector2)touchPos + liftOffset - carRigidbody2D.position) * liftSpeed;
    }

    public void OnTouchEnded()
    {
        if (currentEvent != null)
        {
            if (isUsingTool)
                currentEvent.ToolRelease();
            return;
        }

        if (!isLifted)
            return;

        isLifted = false;
        leftScreen = true;
        // Speed on release keeps its direction but is capped at magnitude 40.
        carRigidbody2D.velocity = Vector3.ClampMagnitude(carRigidbody2D.velocity, 40f);
    }

    private float LocalX(Transform t)
    {
        return transform.InverseTransformPoint(t.position).x;
    }
}
