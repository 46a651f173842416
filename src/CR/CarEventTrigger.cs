/*
 * Runs one roadside task that the player's car stops at and completes with its tool: a shovel, a
 * claw or a spinning drill. Start gathers scene references, and TempStart waits until the camera
 * has a target before Update runs. Update pulses the task while the car is near, then drives the
 * car onto carPosTransform once eventEnabled is set, and calls ToolStart when it arrives. Touch
 * callbacks, ToolTouch and ToolRelease steer the tool's TargetJoint2D, while Update_Event checks
 * each task's success condition. Success sets isFinished and chains ToolInitiateStop, ToolStop and
 * StopEvent through Invoke, with eventState, isPlaced, toolStartFinished and cleanFirstTouch as
 * the shared state that gates each step.
 */
namespace CR{


using CR.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using SVGImporter;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Collections;
using ELLEDEX;
using ELLEDEX.Functions;
using System;
using CR.Managers;
using LTT = MM.Tween;

/// <summary>
/// Receives touch callbacks through IInteractable and loads or unloads its sounds through
/// ISoundLoader. The tool and car behaviour is chosen by the event-type flags below.
/// </summary>
public class CarEventTrigger : MonoBehaviour, IInteractable, ISoundLoader
{
    // Scene properties
	public Transform screenPosTransform;

    /// <summary>
    /// Update_Event tests these flags in a fixed else-if order: ReparerTuyau, GrueCasserMur,
    /// GruePlacerMeuble, GrueCreuse, then the shovel and drill rock cases and PelleteuseCreuse. If
    /// several flags are set, only the first matching branch runs each frame.
    /// </summary>
    [Header("Event types")]
    public bool isPelleteuseReparerTuyau = false;
    public bool isPelleteuseCasserRocher = false;
    public bool isPelleteuseCreuse = false;
    public bool isGrueCasserMur = false;
    public bool isGruePlacerMeuble = false;
    public bool isGrueCreuse = false;
    public bool isForreuseCasserRocher = false;

    [Header("PNJ")]
    public GeneratePNJ pnjGenerator = null;
    /// <summary>
    /// When set, StopEvent calls MakePNJMove as the event ends. The two Creuse events are excluded
    /// because they call MakePNJMove themselves once eventState passes 6.
    /// </summary>
    public bool triggerMoveOnEventFinish = false;
    /// <summary>
    /// Makes Start search the grandparent and then the scene root for a GeneratePNJ, replacing
    /// whatever the parent search found. transform.parent must exist when this is on, because Start
    /// reads transform.parent.parent.
    /// </summary>
    public bool assignGeneratorOnStart = false;
    [HideInInspector]
    public Transform pnjCar = null;

    [Header("Firebase Params")]
    public string eventName = string.Empty;

    [Header("Screen values")]
    public float screenZoom = 100f;

    [Header("Sound")]
    public string[] mainActionRandomSounds;
    public string eventSecondarySound = "Test";
    public string finalActionSound = "Test";
    public bool playSoundOnEventFinished = false;
    /// <summary>
    /// Only loaded, unloaded and played when playSoundOnEventFinished is true.
    /// </summary>
    public string soundExitName = "SFX/MAIN_GAME/J_CARL_Event_Finished";
    
    // Event variables
    [Header("Event states")]
    public bool isLaunchAutomatic = false;
    /// <summary>
    /// Progress counter whose meaning depends on the event. GruePlacerMeuble uses 0 while waiting
    /// to grab, 1 while carrying, 2 after the drop and 3 once the carPosTransform tween ends. For
    /// the Creuse events an odd value means a load is held, the delivery branches step it to the
    /// next even value, and finishing needs a value above 6. If each load and each delivery adds
    /// one, that is the fourth delivery counted from 0.
    /// </summary>
    public int eventState = 0;
    /// <summary>
    /// Set by StartEvent. It is cleared by StopEvent only when goToNextEventWhenFinish is false,
    /// and while it is true Update runs Update_Event every frame.
    /// </summary>
    public bool eventEnabled = false;
    /// <summary>
    /// Gates ToolTouch and the rock-breaker touch handover. ToolStart sets it at once for most
    /// events, but the rock breaker sets it only after its one-second positioning tween, through
    /// SetToolStartTrue.
    /// </summary>
    public bool toolStartFinished = false;
    /// <summary>
    /// True once the car has been snapped onto carPosTransform. The drill clears it in ToolTouch
    /// and ToolRelease after moving carPosTransform, so Update drives the car to the new spot and
    /// calls ToolStart again.
    /// </summary>
    public bool isPlaced = false;
    public bool isFinished = false;
    /// <summary>
    /// Delay used by ToolStop before it invokes StopEvent. MakePNJMove raises it to 0.8 seconds.
    /// </summary>
    public float delayBeforeStop = 0;
    /// <summary>
    /// When true, StopEvent leaves the event running and enables the collider of the next sibling,
    /// so that sibling's trigger can start the next step.
    /// </summary>
    public bool goToNextEventWhenFinish = false;

    [Header("Pelleteuse variables")]
    public float minClampYPelPos = -2f; 
    public float carYPosFromPel = 3.5f; 
    public float xMinPelPos = 1f; // minimum x value that pel can get from the car 
    public float xMiddlePelPos = 7f; // if the pel's position its above the yposFrompel, its position could be minimum, this value instead of xminPelPos 
    public float xMaxPelPos = 20f; 

    public float pelleTimer = 0f;
    [Range(0.1f, 1f)]
    public float pelleTimeToWaitForNewTouch = 0.25f; // time to wait in sec

    // Rochers
    public bool rockTouched = false;
    public bool pelleTouchStartedInRock = false;

    // Car positining stuff
    [Header("Positioning Car")]
    public float targetSpeedToPlace = 0.1f;
    /// <summary>
    /// Replaced on trigger entry by the car's x minus the target's x. It is the far bound Update
    /// uses to scale the approach speed.
    /// </summary>
    [SerializeField] private float startDistanceToPos = 45f; // ideal distance for it to slow down  
    [HideInInspector]
    public Vector3 pellePos;
    [HideInInspector]
    public Transform objectToPlace;
    /// <summary>
    /// Start replaces this with the child named CarPosTransform. Update only places the car when it
    /// is non-null. For the drill, ToolTouch, ToolRelease and ToolStop move it between the pos1 and
    /// pos2 children.
    /// </summary>
    public Transform carPosTransform;
    /// <summary>
    /// Absolute value of the car's moveDir at trigger entry. It is the upper speed passed to the
    /// approach remap in Update.
    /// </summary>
    [SerializeField] private float startCarDir = 1f;
    private float distanceToPos = 0;   // distance between car and carPosTransform 
    /// <summary>
    /// The car's startBreakTime, read in InitializeCar and restored as brakeTime in StopEvent after
    /// Update zeroes it during placement.
    /// </summary>
    private float startVehicleBrake = 0f;
    /// <summary>
    /// Receives the colours of objectToPlace when GruePlacerMeuble succeeds.
    /// </summary>
    public Transform objectToChange;

    // Shortcuts
    [Header("Tool components")]
    public Transform pelle;
    public Transform pince;
    public Transform spin;
    public Transform pelleRockBreaker;
    public MultistateObject rock;
    public TargetJoint2D toolTargetJoint;
    public DistanceJoint2D toolDistanceTargetJoint;
    public Rigidbody2D toolRB;
    public WheelJointCarMovement carScript;
    /// <summary>
    /// Taken from carScript in InitializeCar. ToolStart, ToolTouch and ToolStop move, rotate and
    /// enable colliders on it, so it must be resolved before the event starts.
    /// </summary>
    Transform toolTransform;
    Transform additionalToolTransform;

    // Event feedback
    public Transform bumpTransform;
    /// <summary>
    /// Scale captured in Start after bumpTransform defaults to this transform. Every pulse on
    /// bumpTransform returns to it.
    /// </summary>
    public Vector3 bumpStartScale;
    /// <summary>
    /// True while the proximity pulse on bumpTransform runs. It keeps Update from launching a
    /// second pulse each frame.
    /// </summary>
    bool isBumping = false;
    /// <summary>
    /// Scale factor applied to the feedback transforms at the peak of their ping-pong pulse.
    /// </summary>
    public float bumpFeedbackForce = 1.1f;
    public Transform bumpFeedbackTransform;
    public Transform bumpFeedbackTransform2;
    /// <summary>
    /// Pipe part for isPelleteuseReparerTuyau. It counts as repaired when its local z angle comes
    /// near zero.
    /// </summary>
    public Transform goutiere2;
    Vector3 bumpingToolOriginalScale;
    Transform bumpingToolTransform;
    /// <summary>
    /// Handles of looping LeanTween scale tweens. Setting toggle to false on a handle ends that
    /// loop before the scale is tweened back, and the handle is then cleared so it is not stopped
    /// twice.
    /// </summary>
    public LTDescr bumpEventTween;
    public LTDescr bumpToolTween;
    public LTDescr bumpFeedbackTween;
    public LTDescr bumpFeedbackTween2;
    public Vector3 bumpFeedbackStartScale;
    public Vector3 bumpFeedbackStartScale2;
    private Quaternion rotUpdateVar;
    private Transform restToolPosTransform;
    FollowCameraCR cameraScript = null;
    GarageUIButton garageButton = null;
    /// <summary>
    /// Layer saved in Start before the object moves to layer 2 (ignore raycast). It is restored
    /// when the car enters the trigger.
    /// </summary>
    int originalLayer = -1;
    LTDescr rockLeanTween = null;
    /// <summary>
    /// Makes the rock trigger be enabled only once after the car is placed.
    /// </summary>
    bool rockFound = false;
    /// <summary>
    /// Throttle for AllowCollisionSound. It starts at 1 so the first call passes, and it only grows
    /// inside the GrueCasserMur branch of Update_Event.
    /// </summary>
    float colTimer = 1f;
    /// <summary>
    /// Stays false until TempStart has found carScript. Update reads carScript and
    /// cameraScript.target without checks, so it must not run earlier.
    /// </summary>
    bool init = false;
    /// <summary>
    /// Becomes true once the carried object has been more than one unit from the claw. The carry
    /// speed then rises from 5 to 30.
    /// </summary>
    bool objectToPlaceGrabbed = false;
    public bool inPelleExit = false;

    bool isInteractable = true;
    /// <summary>
    /// Set by the first OnTouchBegan after placement. ToolTouch, ToolRelease and OnTouchEnded wait
    /// for it, so a touch that began before the event does not drive the tool.
    /// </summary>
    bool cleanFirstTouch = false;
    [HideInInspector]
    public bool pelleAssigned = false;

    public bool IsInteractable { get => isInteractable; set => isInteractable = value; }

    void Start()
    {
        // Any value above 0.3 lets the first AllowCollisionSound call return true.
        colTimer = 1f;

        LoadSounds();

        // Camera.main must carry FollowCameraCR. Its target is the car that Update measures
        // distance from.
        cameraScript = Camera.main.GetComponent<FollowCameraCR>();

        garageButton = FindObjectOfType<GarageUIButton>();

        // Car references are resolved later in TempStart, because the camera target may not exist
        // yet at Start.
        StartCoroutine(TempStart());

        // This overwrites any inspector value for carPosTransform. It becomes null when the child
        // is missing, and then the car is never placed.
        carPosTransform = transform.Find("CarPosTransform");
        rock = GetComponentInChildren<MultistateObject>();

        // The object to place may sit directly under this transform or under BumpObject, and both
        // paths are tried in turn.
        if (objectToPlace == null)
        {
            objectToPlace = transform.Find("ObjectToPlace");
        }

        if (objectToPlace == null)
        {
            objectToPlace = transform.Find("BumpObject/ObjectToPlace");
        }

        // Default generator search looks among the siblings and their children through the parent.
        if(pnjGenerator == null && transform.parent != null)
        {
            pnjGenerator = transform.parent.GetComponentInChildren<GeneratePNJ>();
        }

        if(assignGeneratorOnStart)
        {
            // Search trough child's parent
            if (transform.parent.parent != null)
            {
                pnjGenerator = transform.parent.transform.parent.GetComponentInChildren<GeneratePNJ>();
            }

            // Search trough transform root
            if(pnjGenerator == null)
            {
                pnjGenerator = transform.root.GetComponentInChildren<GeneratePNJ>();

                if(pnjGenerator == null)
                    Debug.LogWarning("pnj generator not found in object: " + gameObject.transform.name);
            }
        }

        // Check if pnjGenerator is null after all of this trying and if it is not null, then assign OnGenerated
        if (pnjGenerator != null)
        {
            // Either registers SetPNJCar to run when the PNJ is generated, or runs it at once if
            // the PNJ already exists.
            pnjGenerator.AddOnGeneratedActionOrCallIfAlreadyGenerated(SetPNJCar);
        }

        // The drill's rock trigger stays off until the car enters this trigger or the event starts
        // by touch. The lookup runs before bumpTransform is defaulted, so it falls back to this
        // transform when bumpTransform is unset. Rocktobreak/Trigger must exist.
        if (isForreuseCasserRocher)
        {
            Transform rockTrans = (bumpTransform != null ? bumpTransform : transform).Find("Rocktobreak");
            rockTrans.Find("Trigger").GetComponent<Collider2D>().enabled = false;
        }

        // Without a separate bump object, the pulse animations scale this whole object.
        if(bumpTransform == null)
        {
            bumpTransform = transform;
        }

        bumpStartScale = bumpTransform.localScale;

        if (bumpFeedbackTransform)
        {
            bumpFeedbackStartScale = bumpFeedbackTransform.localScale;
        }

        if (bumpFeedbackTransform2)
        {
            bumpFeedbackStartScale2 = bumpFeedbackTransform2.localScale;
        }

        // Same two-path lookup as objectToPlace: a direct child first, then under BumpObject.
        if (goutiere2 == null)
        {
            goutiere2 = transform.Find("Goutiere2");
        }

        if (goutiere2 == null)
        {
            goutiere2 = transform.Find("BumpObject/Goutiere2");
        }

        originalLayer = gameObject.layer;
        // Restored to originalLayer in OnTriggerEnter2D and set back to 2 in StopEvent.
        gameObject.layer = 2; // ignore raycast (optimization)
    }

    /// <summary>
    /// Callback for the generator. It assumes generatedPNJ is set by the time it runs.
    /// </summary>
    void SetPNJCar()
    {
        pnjCar = pnjGenerator.generatedPNJ.transform;
    }



    /// <summary>
    /// Waits a random 2 to 3 seconds, then retries InitializeCar once per frame until carScript is
    /// found, and only then sets init so Update starts working.
    /// </summary>
    IEnumerator TempStart()
    {
        float randomWait = UnityEngine.Random.Range(2f, 3f);

        yield return new WaitForSeconds(randomWait);

        InitializeCar();
        while (carScript == null)
        {
            yield return null;
            InitializeCar();
        }
        init = true;
    }

    /// <summary>
    /// Prefers the car from DataRoadworks.GetCar and falls back to the WheelJointCarMovement on the
    /// camera target. It then copies the tool references held by that car.
    /// </summary>
    private void InitializeCar()
    {
        // If the camera has no target yet, the car stays unassigned and TempStart tries again on
        // a later frame.
        if (cameraScript == null || cameraScript.target == null)
            return;

        carScript = DataRoadworks.GetCar();

        if(carScript == null)
            carScript = cameraScript.target.GetComponent<WheelJointCarMovement>();

        if(carScript != null)
        {
            startVehicleBrake = carScript.startBreakTime;
            toolTransform = carScript.toolTransform;
            if (toolTransform != null)
            {
                // These joints and body may be null when the car's tool lacks them. ToolTouch
                // checks toolRB and toolTargetJoint before enabling them.
                toolTargetJoint = toolTransform.GetComponent<TargetJoint2D>();
                toolRB = toolTransform.GetComponent<Rigidbody2D>();
                toolDistanceTargetJoint = toolTransform.GetComponent<DistanceJoint2D>();
            }
            additionalToolTransform = carScript.additionalToolTransform;
            // The scale read here is overwritten on the next line, so the car's stored
            // bumpingToolOriginalScale is the one ToolTouch restores.
            if(carScript.bumpingToolTransform != null){
                bumpingToolTransform = carScript.bumpingToolTransform;
                bumpingToolOriginalScale = bumpingToolTransform.localScale;
            }
            bumpingToolOriginalScale = carScript.bumpingToolOriginalScale;
            restToolPosTransform = carScript.restToolPosTransform;

            // Tool parts are found by child name on the car. Which of pelle, pince or spin exists
            // decides the tool branch in ToolStart, ToolTouch, ToolRelease and ToolStop.
            if (pelle == null)
            {
                pelle = carScript.transform.Find("Pelle");
            }
            if (pince == null)
            {
                pince = carScript.transform.Find("Pince");
            }
            if (spin == null)
            {
                spin = carScript.transform.Find("spin");
            }
            
            if (pelle != null)
            {
                // Local target the shovel moves to when a rock-breaking event starts.
                pelleRockBreaker = pelle.transform.Find("PelleRockPos");
            }
        }
    }

    void Update()
    {
        // carScript and the camera target are needed by everything below.
        if (!init)
            return;

        // A finished event turns its own collider off every frame, so it cannot be triggered or
        // touched again.
        if (isFinished)
        {

            if(GetComponent<Collider2D>() != null)
            {
                GetComponent<Collider2D>().enabled = false;
            }
        }
        else if(!isLaunchAutomatic)
        {
            // Only horizontal distance counts. With the car at x=40 and this event at x=130, the
            // distance is 90, which is under 100, so the pulse starts.
            float carDistance = Vector3.Distance(new Vector3(cameraScript.target.position.x, 0, 0), new Vector3(this.transform.position.x, 0, 0));

            // Touch-launched events pulse to 110% in a ping-pong loop and slow the car while it is
            // within 100 units and the event has not started.
            if (!eventEnabled && !isBumping && carDistance < 100)
            {
                isBumping = true;
                
                DebugManager.Log("starting bumping " + this.name, null);
                bumpEventTween = Tween.Launch(LeanTween.scale(bumpTransform.gameObject, new Vector3(bumpStartScale.x*1.1f, bumpStartScale.y * 1.1f, bumpStartScale.z), 0.5f).setEaseInOutCirc().setLoopPingPong(-1));
                carScript.isSlowedForEventExposure = true;
            }
            if (isBumping)
            {
                // The pulse ends when the car moves 100 or more units away or the event starts,
                // and bumpTransform then bounces back to its start scale.
                if (Vector3.Distance(new Vector3(cameraScript.target.position.x, 0, 0), new Vector3(this.transform.position.x, 0, 0)) >= 100 || eventEnabled)
                {
                    isBumping = false;

                    bumpEventTween.toggle = false;
                    Tween.Launch(LTT.scale(bumpTransform.gameObject, bumpStartScale, 0.3f).setEase(LeanTweenType.easeOutBounce));
                    carScript.isSlowedForEventExposure = false;
                }
            }
        }

        // Set the car to the target
        if (eventEnabled && !isPlaced && carPosTransform && !isFinished)
        {
            cameraScript.target.GetComponent<WheelJointCarMovement>().brakeTime = 0;
            //Mov the car
            Vector3 carPos = carPosTransform.position;
            carPos.y = carScript.transform.position.y;
            // Positive when the car is past the target. With the car at x=50 and the target at 60
            // it is -10, so carDir below is the positive speed and the car drives right.
            distanceToPos = carScript.transform.position.x - carPos.x;
            
            // The speed comes from remapping distanceToPos between 8 and startDistanceToPos onto 0
            // and startCarDir. Its absolute value is then floored at targetSpeedToPlace, so a
            // result of 0.03 becomes 0.1 with the defaults.
            float speedToPlace = ELLEDEX.Functions.Math.TransformValueInNewRange(distanceToPos, 8f ,startDistanceToPos, 0, startCarDir);
            speedToPlace = Mathf.Abs(speedToPlace);
            speedToPlace = Mathf.Max(targetSpeedToPlace, speedToPlace);

            float carDir = distanceToPos <= 0 ? speedToPlace : -speedToPlace;

            // Closer than one unit, the car only stops when grounded. An airborne car keeps the
            // previous drive state until a later frame.
            if (Mathf.Abs(distanceToPos) > 1)
            {
                carScript.SetAutomaticDrive(true, carDir);
            }
            else if(carScript.isGrounded)
            {
                cameraScript.target.GetComponent<WheelJointCarMovement>().brakeTime = 0;
                carScript.SetAutomaticDrive(false, 0f);

                // The final snap is a 0.5 second tween on x, and ToolStart then sets up the tool
                // for this event.
                Tween.Launch(LeanTween.moveX(carScript.gameObject, carPosTransform.position.x, 0.5f).setEase(LeanTweenType.easeInOutSine));
                SoundManager.PlayRandomSound(carScript.brakeSounds);
                
                carScript.motorClip.SetTargetValues(0, carScript.minPitch, 1);
                carScript.playBrakeSounds = false;
                isPlaced = true;
                ToolStart();
            }
        }

        // For a rock-breaking event in progress, when neither the car nor this object holds a
        // touch, a nearby touch is assigned to this object by distance (radius 30) so the shovel
        // can pick it up.
        if (carScript.currentEvent != null && toolStartFinished && carScript.currentEvent.isPelleteuseCasserRocher && carScript.currentEvent.Equals(this) && CCTouchInfo.GetCurrentTouchInfo(carScript.transform) == null  && CCTouchInfo.GetCurrentTouchInfo(this.transform) == null) {

                CCTouchInfo.AssignTouchAccordingToDistance(this.transform, 30f, true);

        }

        if (eventEnabled)
        {
            Update_Event();
        }

    }

    /// <summary>
    /// Only the car stored in carScript counts. Other bodies and parts of other vehicles are
    /// ignored by comparing the WheelJointCarMovement on the collider's root.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D col)
    {
        if (!carScript || col.transform.root.GetComponent<WheelJointCarMovement>() == null || !col.transform.root.GetComponent<WheelJointCarMovement>().Equals(carScript))
            return;

        // Prevent event start for objects already finished
        if (!isFinished && isLaunchAutomatic && !eventEnabled)
        {
            // Scans the scene for every Physicstouch and removes each one that has been activated.
            Physicstouch[] objects = FindObjectsOfType<Physicstouch>();
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].hasBeenActivated)
                {
                    objects[i].MakeDisappearFromScreen();
                }
            }

            carScript.allowLifting = false;

            // Set the original layer after collided with car
            gameObject.layer = originalLayer;

            // The car must have a MoveCarInput child. Player driving is locked until StopEvent
            // releases it.
            MoveCarInput move = carScript.GetComponentInChildren<MoveCarInput>();
            move.allowCarMovement = false;

            // Captures the approach parameters Update uses: the car's absolute speed and its
            // signed distance to the target.
            startCarDir = carScript.moveDir;
            startCarDir = Mathf.Abs(startCarDir);
            startDistanceToPos = carScript.transform.position.x - carPosTransform.position.x;

            carScript.toolInfo = CCTouchInfo.GetCurrentTouchInfo(this.transform);

            // The drill's rock trigger, disabled in Start, becomes active as the event begins.
            if (isForreuseCasserRocher && !isFinished)
            {
                if (rock != null)
                {
                    Transform trigger = rock.transform.Find("Trigger");
                    if (trigger)
                    {
                        trigger.GetComponent<Collider2D>().enabled = true;
                    }
                }
            }

            StartEvent();
        }
    }

    /// <summary>
    /// The wall-breaking claw makes noise on contacts with layer 12 colliders. Random.Range(0,5)
    /// returns 0 to 4, so the PNJ reaction sound plays on 3 or 4, two times in five.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        if(isGrueCasserMur && collision.collider.gameObject.layer.Equals(12))
        {
            SoundManager.PlayRandomSound(mainActionRandomSounds);

            int random = UnityEngine.Random.Range(0, 5);
            if (random >= 3)
            {
                SoundManager.PlaySoundWithDelay(Singleton<PNJManagerRoadworks>.Instance.pnjInfo.onEventActionSound, 0.8f, true);
            }

        }
    }

    /// <summary>
    /// Shows the shovel target in yellow and, in play mode, the joint target in blue, when
    /// DebugManager allows gizmos.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!DebugManager.DrawGizmos())
            return;

        Gizmos.color = Color.yellow;
        float gizmosSize = 0.5f;
        Gizmos.DrawWireSphere(pellePos, gizmosSize);

        Gizmos.color = Color.blue;
        if (Application.isPlaying) {
            if (toolTargetJoint != null){
                Gizmos.DrawWireSphere(toolTargetJoint.target, gizmosSize);
            }
        }
    }



    //TouchManager
    public void OnTouchBegan()
    {
        if (!eventEnabled || !isPlaced) {
            return;
        }

        if (!cleanFirstTouch) {
            cleanFirstTouch = true;

        }

        // The rock breaker waits for its positioning tween to finish. OnTouchFixedUpdate hands the
        // touch over later.
        if (isPelleteuseCasserRocher && !toolStartFinished) {
            return;
        }

        carScript.toolInfo = CCTouchInfo.GetCurrentTouchInfo(this.transform);
        CCTouchInfo.AssignTouchToNewInteractable(this.transform, carScript.GetComponent<IInteractable>());
    }

    /// <summary>
    /// Hands a held touch to the car once the rock breaker is ready, so a touch that began during
    /// the tween still takes control.
    /// </summary>
    public void OnTouchFixedUpdate()
    {
        if (isPelleteuseCasserRocher) {

            if (!toolStartFinished || pelleAssigned) {
                return;
            }

            carScript.toolInfo = CCTouchInfo.GetCurrentTouchInfo(this.transform);
            CCTouchInfo.AssignTouchToNewInteractable(this.transform, carScript.GetComponent<IInteractable>());

            pelleAssigned = true; 
        }
    }

    /// <summary>
    /// Starts touch-launched events. The release must land on the same collider the touch began on,
    /// and, before the event starts, inside the scope of any DesactivateInteractableOnScreenLimits
    /// on this object.
    /// </summary>
    public void OnTouchEnded()
    {
        DebugManager.Log("Touch end interactable object", null);

        // Ends are ignored while the car is airborne or, once the event has started, before a
        // touch has begun on it.
        if (!carScript.isGrounded || (eventEnabled && !cleanFirstTouch)) {
            return;
        }

        if (!eventEnabled)
        {
            DesactivateInteractableOnScreenLimits boundsObject = this.transform.GetComponentInAll<DesactivateInteractableOnScreenLimits>();
            if (boundsObject != null && boundsObject.IsOutsideScope(CCTouchInfo.GetCurrentTouchPosition(this.transform))) {
                return;
            }
        }

        if(transform != null && CCTouchInfo.GetCurrentTouchInfo(this.transform) == null)
        {
            Debug.LogError("entered in weird situation, check why this happens");
            return;
        }

        // Every collider under the release point is checked against the collider that received the
        // touch, so dragging off the object and releasing cancels the start.
        Collider2D[] colliders = Physics2D.OverlapPointAll(CCTouchInfo.GetCurrentTouchPosition(this.transform));
        bool touchingCollider = false;
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] == CCTouchInfo.GetCurrentTouchInfo(this.transform).touchCol)
            {
                touchingCollider = true;
                break;
            }
        }
        if(touchingCollider)
        {
            DebugManager.Log("Touching Interactable Object:" + touchingCollider + ". Object: " + CCTouchInfo.GetCurrentTouchInfo(this.transform).touchCol.name, this);
        } else
        {
            DebugManager.Log("Touching Interactable Object:" + touchingCollider, this);
        }

        // Finished and automatic events never start from a touch.
        if (!isFinished && touchingCollider && !isLaunchAutomatic)
        {
            carScript.allowLifting = false;
            CCTouchInfo.GetCurrentTouchInfo(this.transform).isMovingCar = false;
            CCTouchInfo.GetCurrentTouchInfo(this.transform).isUsingTouch = true;
            

            MoveCarInput move = carScript.GetComponentInChildren<MoveCarInput>();
            move.allowCarMovement = false;

            if (isForreuseCasserRocher && !isFinished)
            {
                if (rock != null) {
                    Transform trigger = rock.transform.Find("Trigger");
                    if (trigger)
                    {
                        trigger.GetComponent<Collider2D>().enabled = true;
                    }
                }
            }

            // The tap pop grows bumpTransform by 1.7 on x and y over 0.35 seconds (0.5 × 0.7),
            // then ReturnTweenToPosition shrinks it back over 0.15 seconds (0.5 × 0.3).
            float animTime = 0.5f;

            Action action = () => ReturnTweenToPosition(bumpTransform, animTime);
            
            Tween.Launch(LeanTween.scale(bumpTransform.gameObject, new Vector3(bumpStartScale.x+1.7f, bumpStartScale.y+1.7f, bumpStartScale.z), animTime * 0.7f).setEase(LeanTweenType.easeInOutCubic), action);

            // isPlaced is still false here, so Update now drives the car to carPosTransform and
            // calls ToolStart on arrival.
            StartEvent();

            carScript.toolInfo = CCTouchInfo.GetCurrentTouchInfo(this.transform);
        }
    }

    /// <summary>
    /// Called once the car is placed. It locks driving, marks the car as using its tool and moves
    /// the tool into the start pose for the event type. toolTransform must already be resolved.
    /// </summary>
    public void ToolStart()
    {
        // Tool parts are looked up again unconditionally, so the car's current children decide the
        // branch.
        pelle = carScript.transform.Find("Pelle");
        pince = carScript.transform.Find("Pince");
        spin = carScript.transform.Find("spin");

        carScript.carMove.allowCarMovement = false;
        carScript.isUsingTool = true;
        
        toolTargetJoint = toolTransform.GetComponent<TargetJoint2D>();
        toolRB = toolTransform.GetComponent<Rigidbody2D>();

        // start feedback
        if (bumpFeedbackTransform)
        {
            // Pulses the feedback object until ToolTouch or an Update_Event branch stops it.
            bumpFeedbackTween = Tween.Launch(LeanTween.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale * bumpFeedbackForce, 0.5f).setEaseInOutCirc().setRepeat(-1).setLoopPingPong());
        }

        if (pelle != null)
        {

            // The rock breaker tilts level, enables its polygon collider and slides to
            // PelleRockPos over one second. The joint target is set there at once, and
            // toolStartFinished follows when the slide ends.
            if (isPelleteuseCasserRocher)
            {
                // Reset tool transform value to the initial
                Tween.Launch(LTT.rotateZ(toolTransform.gameObject, 0, .5f).setEaseInOutCirc());
                toolTransform.GetComponent<PolygonCollider2D>().enabled = true;

                float duration = 1f;
                Tween.Launch(LeanTween.moveLocal(toolTransform.gameObject, pelleRockBreaker.localPosition, duration).setEase(LeanTweenType.easeInOutQuad));

                pellePos = pelleRockBreaker.position;
                toolTargetJoint.target = pellePos;

                Invoke("SetToolStartTrue", duration);
            }
            else if (isPelleteuseCreuse)
            {
                // The digging shovel tilts to -29 degrees and moves to the rest position. The PNJ
                // car becomes the second feedback target, so pnjCar must be set.
                Tween.Launch(LTT.rotateZ(toolTransform.gameObject, -29, .5f).setEaseInOutCirc());
                toolTransform.GetComponent<BoxCollider2D>().enabled = true;
                Tween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(restToolPosTransform.localPosition.x, restToolPosTransform.localPosition.y, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc());
                toolTargetJoint.enabled = true;

                bumpFeedbackTransform2 = pnjCar;
                bumpFeedbackStartScale2 = pnjCar.localScale;

            }
            else if (isPelleteuseReparerTuyau)
            {
                Tween.Launch(LTT.rotateZ(toolTransform.gameObject, 0, .5f).setEaseInOutCirc());
                toolTransform.GetComponent<PolygonCollider2D>().enabled = true;
                Tween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(restToolPosTransform.localPosition.x, restToolPosTransform.localPosition.y, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc());
                toolTargetJoint.enabled = true;
            }


        }

        // Every claw event enables the target joint and levels the claw. The flags then pick the
        // collider, the local x (2 or 6, at the support's y minus 3) and the finger angles.
        if (pince != null) {
            toolTargetJoint.enabled = true;
            Tween.Launch(LTT.rotateZ(toolTransform.gameObject, 0, .5f).setEaseInOutCirc());

            if (isGruePlacerMeuble)
            {
                toolTransform.GetComponent<BoxCollider2D>().enabled = true;
                Tween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(2, additionalToolTransform.localPosition.y - 3, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc());
                Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_right").gameObject, 20, .3f).setEaseInOutCirc());
                Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_left").gameObject, -20, .3f).setEaseInOutCirc());
            }
            else if (isGrueCasserMur)
            {
                toolTransform.GetComponent<CircleCollider2D>().enabled = true;
                Tween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(2, additionalToolTransform.localPosition.y - 3, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc());
                Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_right").gameObject, -42, 0.5f).setEaseInOutCirc());
                Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_left").gameObject, 42, 0.5f).setEaseInOutCirc());
            } 
            else if (isGrueCreuse)
            {
                toolTransform.GetComponent<BoxCollider2D>().enabled = true;
                Tween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(6, additionalToolTransform.localPosition.y - 3, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc());
                Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_right").gameObject, 0, 0.3f).setEaseInOutCirc());
                Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_left").gameObject, 0, 0.3f).setEaseInOutCirc());

                bumpFeedbackTransform2 = pnjCar;
                bumpFeedbackStartScale2 = pnjCar.localScale;
            }
        }

        // Only the rock breaker delays readiness, and it does so through SetToolStartTrue.
        if (!isPelleteuseCasserRocher)
        {
            toolStartFinished = true;
        }
    }

    /// <summary>
    /// Invoked by name from ToolStart after the rock breaker's slide. It freezes the tool's
    /// rotation and unlocks ToolTouch.
    /// </summary>
    public void SetToolStartTrue(){
        carScript.toolTransform.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
        toolStartFinished = true;
    }

    /// <summary>
    /// Turns a world-space touch position into a joint target for the current tool, clamped to a
    /// reach zone around the car. It also ends any tool or feedback pulse still running.
    /// </summary>
    public void ToolTouch(Vector3 touchPos)
    {

        if (!toolStartFinished || !cleanFirstTouch)
        {
            return;
        }

        if(toolRB != null && toolTargetJoint != null)
        {
            toolRB.simulated = true;
            toolTargetJoint.enabled = true;
        }
        else if(pelle != null || pince != null)
        {
            Debug.LogError("toolRigidBody or toolJoint could not be found");
        }

        if (pelle != null)
        {
            float touchingY = touchPos.y;

            // Except for digging, the shovel cannot go below car.y + minClampYPelPos. The upper
            // bound of 100000 leaves height unlimited in practice.
            if (!isPelleteuseCreuse) {
                touchingY = Mathf.Clamp(touchPos.y, carScript.transform.position.y + minClampYPelPos, carScript.transform.position.y + 100000f); 
                // 100000f changed from 10000 f to accep touches over the wheel so its not bugged
            }

            float touchingX = Mathf.Clamp(touchPos.x, carScript.transform.position.x + xMinPelPos, carScript.transform.position.x + xMaxPelPos);

            // The re-clamp starts again from touchPos.x, not from the first clamped value, so
            // below that height the shovel keeps at least xMiddlePelPos ahead of the car.
            if (touchingY < (carYPosFromPel + carScript.transform.position.y)) {
                touchingX = Mathf.Clamp(touchPos.x, carScript.transform.position.x + xMiddlePelPos, carScript.transform.position.x + xMaxPelPos);
            }

            // While digging with the car at (0,0), a touch at (15,2) keeps x at 15 after the
            // middle clamp. Since 15 > 12.5 and 2 < 4, x is cut to 12.5 so the shovel stays before
            // the hole.
            if (isPelleteuseCreuse) {
                if (touchingX > carScript.transform.position.x + 12.5f) {
                    if (touchingY < carScript.transform.position.y + 4f) {
                        touchingX = Mathf.Clamp(touchingX, carScript.transform.position.x, carScript.transform.position.x + 12.5f);
                    }
                }
            }

            Vector3 pelEndPos = new Vector3(touchingX, touchingY, toolTransform.position.z);
            Vector3 toTargetPos = pelEndPos - pelle.position;
            // pelEndPos now holds an offset from the pelle pivot, capped at 17.29 long. An offset
            // of (20,0) becomes (17.29,0), and the target is pelle.position plus this offset.
            pelEndPos = Vector3.ClampMagnitude(toTargetPos,17.29f);

            if (!isPelleteuseCasserRocher)
            {
                // Other shovel events only move the target when a stored touch exists and its
                // screen-percentage position has x above 30 and y below 100. Otherwise the
                // previous target stays.
                if (carScript.toolInfo != null && carScript.toolInfo.touchPos != Constants.Vectors.Zero && this.IsInMovablePosition(carScript.toolInfo.touchPos.GetScreenPositionInPorcentage(true, false), 30, 100, false))
                {

                    pellePos = pelle.position + pelEndPos;
                    toolTargetJoint.target = pellePos;

                }
            }
            else
            {

                pellePos = pelle.position + pelEndPos;
                toolTargetJoint.target = pellePos;
            }

        }
        if (pince != null)
        {
            // The claw target is boxed to 15 units above or below the car and from 5 behind to 23
            // ahead of it.
            float touchingY = Mathf.Clamp(touchPos.y, carScript.transform.position.y - 15f, carScript.transform.position.y + 15f);
            float touchingX = Mathf.Clamp(touchPos.x, carScript.transform.position.x - 5f, carScript.transform.position.x + 23f);

                // Limiting minimun height
                if (isGrueCasserMur || isGruePlacerMeuble ) {
                    if (touchingY < carScript.transform.position.y - 1.7f) {
                        touchingY = carScript.transform.position.y - 1.7f;
                    }
                }
               
                // While digging, the claw cannot pass 2 units before the ground mesh's x when it
                // is lower than 2.5 above the mesh, so it has to lift before crossing.
                if (isGrueCreuse ) {

                    DynamicGroundMesh dynamicGround = pnjCar.GetComponentInChildren<DynamicGroundMesh>();

                    if (touchingX > dynamicGround.transform.position.x - 2) {
                        if (touchingY < dynamicGround.transform.position.y + 2.5f) {
                            touchingX = Mathf.Clamp(touchingX, carScript.transform.position.x, dynamicGround.transform.position.x - 2);
                        }
                    }
                }


            Vector3 pinceTouchPos = new Vector3(touchingX, touchingY, toolTransform.position.z);


            toolTargetJoint.target = pinceTouchPos;

        }
        // Touching with the drill sends the car to pos2 and clears isPlaced, so Update drives it
        // there and runs ToolStart again.
        if (spin != null)
        {
            if (isForreuseCasserRocher)
            {
                carPosTransform.position = transform.Find("pos2").position;
                isPlaced = false;
            }

        }

        if (bumpingToolTransform && bumpToolTween != null)
        {
            bumpToolTween.toggle = false;
            Tween.Launch(LTT.scale(bumpingToolTransform.gameObject, bumpingToolOriginalScale, 0.3f).setEase(LeanTweenType.easeOutBounce));
            bumpToolTween = null;
        }

        // Stops the feedback pulse on first use, except for events whose Update_Event branch stops
        // it at a later step.
        if (bumpFeedbackTransform && bumpFeedbackTween != null && !isGrueCreuse && !isGruePlacerMeuble && !isPelleteuseCreuse)
        {
            bumpFeedbackTween.toggle = false;
            if (bumpFeedbackTransform)
            {
                Tween.Launch(LTT.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale, 0.3f).setEase(LeanTweenType.easeOutBounce));

            }
            bumpFeedbackTween = null;
        }

    }

    /// <summary>
    /// Ends tool steering. The claw falls back to its distance joint unless the event keeps the
    /// target joint active, and the drill sends the car back to pos1.
    /// </summary>
    public void ToolRelease()
    {
        if (!cleanFirstTouch)
        {
            return;
        }

        if (pince != null)
        {
            // Changes the behaviour of the event, if we set it to an automatic event there is no need to stop the tool
            bool keepsToolActive = ((isGruePlacerMeuble || isGrueCreuse) && toolTargetJoint.enabled) || isGrueCasserMur;

            if (!isFinished && !keepsToolActive)
            {
                toolTargetJoint.enabled = false;
                toolDistanceTargetJoint.enabled = true;
            }

        }
        else if (spin != null)
        {
            if (isForreuseCasserRocher)
            {
                carPosTransform.position = transform.Find("pos1").position;
                isPlaced = false;
            }
        }
    }

    /// <summary>
    /// Invoked by name once a success branch sets isFinished. It tweens the tool to the rest
    /// position and runs ToolStop 0.3 seconds later if the car is still using its tool.
    /// </summary>
    public void ToolInitiateStop()
    {
        Tween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(restToolPosTransform.localPosition.x, restToolPosTransform.localPosition.y, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc());

        if (carScript.isUsingTool){
            Invoke("ToolStop", 0.3f);
        }
    }

    /// <summary>
    /// Ends tool use: lifting is allowed again after one second, a pending touch is forced to end,
    /// and the tool is reset per type. Any load still held is dropped, and StopEvent runs after
    /// delayBeforeStop.
    /// </summary>
    public void ToolStop()
    {
        carScript.isUsingTool = false;
        Invoke("AllowLiftingTrue", 1f);

        if (CCTouchInfo.GetCurrentTouchInfo(carScript.transform) != null && carScript.toolInfo.touchPos != Constants.Vectors.Zero)
        {
            carScript.toolInfo.ForceTouchEnd();
        }

        // Returns at once when no touch has begun since the event started.
        ToolRelease();

        //reset tool pos and rot
        if (pelle != null)
        {
            toolRB.simulated = false;
            toolTargetJoint.enabled = false;
            toolTransform.GetComponent<PolygonCollider2D>().enabled = false;
            toolTransform.GetComponent<BoxCollider2D>().enabled = false;
            Tween.Launch(LTT.rotateZ(toolTransform.gameObject, 0, .5f).setEaseInOutCirc());

            if (isPelleteuseCreuse) {
                // An odd state means the shovel still holds mud. The count drops back to even, and
                // the mud pieces get physics and are detached so they fall where they are.
                if (eventState % 2 != 0) {
                    eventState -= 1;

                    var mudMesh = pnjCar.GetComponentInChildren<DynamicGroundMesh>().currentMudPrefab.transform;
                    int childCount = mudMesh.childCount;

                    for (int i = 0; i < childCount; i++) {
                       if(mudMesh.GetChild(i).GetComponent<Rigidbody2D>())
                        mudMesh.GetChild(i).GetComponent<Rigidbody2D>().simulated = true;

                    }

                    mudMesh.parent = null;
                }
                // Calling MakePNJMove here also sets delayBeforeStop to 0.8 before the Invoke at
                // the end of this method.
                if (eventState > 6) {
                    MakePNJMove();
                }
            }
        }
        else if (pince != null) {
            toolTargetJoint.enabled = false;
            toolDistanceTargetJoint.enabled = true;
            toolTransform.GetComponent<CircleCollider2D>().enabled = false;
            toolTransform.GetComponent<BoxCollider2D>().enabled = false;

            // The claw hangs back on its distance joint at 5.5, with the support slid to local x
            // 10.98 and the fingers opened to 25 degrees.
            toolDistanceTargetJoint.distance = 5.5f;
            Tween.Launch(LeanTween.moveLocalX(additionalToolTransform.gameObject, 10.98f, 0.4f).setEaseInSine());
            Tween.Launch(LTT.rotateZ(toolTransform.gameObject, 0, .4f).setEaseInOutSine());
            Tween.Launch(LTT.rotateZ(toolTransform.transform.Find("Pince_right").gameObject, -25, .4f).setEaseInOutSine());
            Tween.Launch(LTT.rotateZ(toolTransform.transform.Find("Pince_left").gameObject, 25, .4f).setEaseInOutSine());

            // A furniture piece still carried (state 1) is dropped 8 units right of
            // carPosTransform, sent behind with sorting order -2, and the event returns to waiting
            // for a grab.
            if (isGruePlacerMeuble && eventState == 1) {
                eventState = 0;
                Tween.Launch(LeanTween.move(objectToPlace.gameObject, new Vector3(carPosTransform.position.x + 8, carPosTransform.position.y, objectToPlace.position.z), 0.5f).setEaseInOutCirc());
                objectToPlace.GetComponent<SpriteRenderer>().sortingOrder = -2;
                objectToPlaceGrabbed = false;
            }

            if (isGrueCreuse) {
                // A claw load still held is spawned as thrown mud at the current joint target.
                if (eventState % 2 != 0) {
                    eventState -= 1;

                    Instantiate(bumpFeedbackTransform.GetComponentInChildren<DynamicGroundMesh>().throwMudPrefab, toolTargetJoint.target, Quaternion.identity);
                }
                if (eventState > 6) {
                    MakePNJMove();
                }
            }

        }
        else if (spin != null) {
            // The drill disables the rock's polygon collider if it exists and returns the car spot
            // to pos1.
            if (bumpTransform.Find("Rocktobreak") && bumpTransform.Find("Rocktobreak").GetComponent<PolygonCollider2D>() != null)
            {
                bumpTransform.Find("Rocktobreak").GetComponent<PolygonCollider2D>().enabled = false;

            }
            carPosTransform.position = transform.Find("pos1").position;
        }


        carScript.autoMove = false;
        Invoke("StopEvent", delayBeforeStop);
    }

    /// <summary>
    /// Returns true at most once each time colTimer climbs past 0.3, then resets it. Since colTimer
    /// only advances in the wall-breaking branch, other events get true once at most.
    /// </summary>
    public bool AllowCollisionSound()
    {
        if(colTimer > 0.3f)
        {
            colTimer = 0;
            return true;
        }

        return false;
    }

    void DestroyPNJCar()
    {
        if (pnjCar != null)
        {
            Destroy(pnjCar.gameObject);
        }


    }



    /// <summary>
    /// Sends the PNJ car away. A PNJMoveTrigger found under the PNJ's grandparent handles the move;
    /// otherwise the PNJ is driven with moveDir 3 and destroyed after three seconds.
    /// pnjCar.parent.parent must exist.
    /// </summary>
    void MakePNJMove()
    {
        if (pnjCar == null)
        {
            Debug.LogWarning("PnjCar is null, cannot move it");
            return;
        }

        if (playSoundOnEventFinished)
            SoundManager.PlaySound(soundExitName, true);
            
        delayBeforeStop = 0.8f;
        
        if (pnjCar.parent.parent.GetComponentInChildren<PNJMoveTrigger>() != null)
        {
            pnjCar.parent.parent.GetComponentInChildren<PNJMoveTrigger>().TriggerMove();
        } else {

            pnjCar.GetComponent<WheelJointCarMovement>().moveDir = 3f;

            Invoke("DestroyPNJCar", 3f);
        }
    }

    void AllowLiftingTrue()
    {
        carScript.allowLifting = true;
    }

    /// <summary>
    /// Scales bumpTransform back to bumpStartScale over 30% of animTime with a bounce.
    /// </summary>
    void ReturnTweenToPosition(Transform trans,float animTime)
    {
        Tween.Launch(LTT.scale(bumpTransform.gameObject, bumpStartScale, animTime * 0.3f).setEase(LeanTweenType.easeOutBounce));
    }

    /// <summary>
    /// Both bounds are strict, so a touch at exactly 30 on x is rejected.
    /// </summary>
    private bool IsInMovablePosition(Vector3 touchPosScreenSpace, float minXPosInScreenSpace, float maxYPosInScreenSpace, bool logMessages = false)
    {
        if (touchPosScreenSpace.x > minXPosInScreenSpace && touchPosScreenSpace.y < maxYPosInScreenSpace)
             return true;
         else
             return false;
     }

    #region Sounds Methods
    /// <summary>
    /// Runs only once per start, while eventEnabled is false. It reports the start, stops the touch
    /// manager from letting objects be taken, registers this as the car's current event and hides
    /// the garage button.
    /// </summary>
    public void StartEvent()
    {
        if (!eventEnabled)
        {
            GaManagerRoadworks.StartEventInRoad(eventName, true);
            
            Singleton<TouchManagerCR>.Instance.allowToTakeObjects = false;

            carScript.currentEvent = this;

            eventEnabled = true;

            if (garageButton)
            {
                garageButton.HideButton();
            }
        }

    }

    public bool KeepSounds()
    {
        return false;
    }

    /// <summary>
    /// Sound names are paired with UnloadSounds, including the exit sound under the same condition.
    /// </summary>
    public void LoadSounds()
    {
        SoundManager.LoadSounds(mainActionRandomSounds);
        SoundManager.LoadSound(eventSecondarySound);
        SoundManager.LoadSound(finalActionSound);

        if (playSoundOnEventFinished)
            SoundManager.LoadSound(soundExitName);
    }

    public void UnloadSounds()
    {
        SoundManager.UnloadSounds(mainActionRandomSounds);
        SoundManager.UnloadSound(eventSecondarySound, false);
        SoundManager.UnloadSound(finalActionSound, false);

        if (playSoundOnEventFinished)
            SoundManager.UnloadSound(soundExitName, false);
    }
    #endregion

    /// <summary>
    /// Does nothing when the event is not running. The brake and brakeTime are restored in both
    /// cases, and brake sounds come back after two seconds.
    /// </summary>
    public void StopEvent()
    {
        if (eventEnabled)
        {
            GaManagerRoadworks.EndEventInRoad(eventName, true);
            
            carScript.carMove.carBrake = false;
            isPlaced = false;
            cameraScript.target.GetComponent<WheelJointCarMovement>().brakeTime = startVehicleBrake;
            MoveCarInput move = carScript.GetComponentInChildren<MoveCarInput>();

            if (goToNextEventWhenFinish)
            {
                // Requires a next sibling with a Collider2D. Driving stays locked and eventEnabled
                // stays true, so the car is still held for that next step.
                int nextIndex = transform.GetSiblingIndex() + 1;
                move.allowCarMovement = false;
                transform.parent.GetChild(nextIndex).GetComponent<Collider2D>().enabled = true;
            }
            else
            {
                eventEnabled = false;
                carScript.currentEvent = null;

                Singleton<TouchManagerCR>.Instance.allowToTakeObjects = true;

                move.allowCarMovement = true;
                carScript.isSlowedForEventExposure = false;

                if (garageButton)
                {
                    garageButton.ShowButton();
                }

                // Back to layer 2, ignore raycast, as after Start.
                gameObject.layer = 2; // ignore raycast
                

                // pnjCar may never have been set when the generator produced nothing earlier, so
                // it is looked up again here.
                if(pnjCar == null)
                {
                    if (pnjGenerator == null && transform.parent != null) {
                        pnjGenerator = transform.parent.GetComponentInChildren<GeneratePNJ>();
                    }

                    if (pnjGenerator != null)
                        pnjCar = pnjGenerator.generatedPNJ.transform;
                }


                if (pnjCar != null && triggerMoveOnEventFinish && !isPelleteuseCreuse && !isGrueCreuse)
                {
                    Debug.Log("called moving event");
                    MakePNJMove();
                }
            }
            Invoke("AllowBrakeSound", 2f);
        }
    }

    #region EVENTS CODE
    /// <summary>
    /// Runs each frame while the event is enabled and checks the success condition of the active
    /// event type. Each success marks isFinished and schedules ToolInitiateStop.
    /// </summary>
    public void Update_Event()
    {
        #region Pelleteuse_Events
        if (isPelleteuseReparerTuyau && !isFinished)
        {
            if (goutiere2 != null)
            {
                // localEulerAngles.z runs from 0 to 360, so the test accepts angles up to 20
                // degrees one way or 60 degrees the other from zero. For example 350 passes
                // because it is above 300. The pipe is then locked out of physics and tweened
                // level.
                if (goutiere2.localEulerAngles.z < 20 || goutiere2.localEulerAngles.z > 300)
                {
                    goutiere2.GetComponent<Rigidbody2D>().simulated = false;
                    goutiere2.GetComponent<Collider2D>().enabled = false;
                    goutiere2.GetComponent<HingeJoint2D>().enabled = false;
                    Tween.Launch(LeanTween.rotateLocal(goutiere2.gameObject, new Vector3(0, 0, 0), 0.5f).setEase(LeanTweenType.easeOutBounce));
                    SoundManager.PlayRandomSound(mainActionRandomSounds);

                    isFinished = true;
                    Invoke("ToolInitiateStop", .5f);
                }
            }
        }
        #endregion

        #region Grue_Event
        else if (isGrueCasserMur  && !isFinished)
        {
            colTimer += Time.deltaTime;

            if (toolTargetJoint.enabled)
            {
                // The claw's support follows the claw's local x, clamped to [0, 11.95], easing in
                // at 5 × deltaTime each frame.
                Vector3 newAdditionalPos = new Vector3(Mathf.Clamp(toolTransform.localPosition.x, 0, 11.95f), additionalToolTransform.localPosition.y, additionalToolTransform.localPosition.z);
                additionalToolTransform.localPosition = Vector3.Lerp(additionalToolTransform.localPosition, newAdditionalPos, 5 * Time.deltaTime);
            }

        

            // The wall counts as broken once fewer than 8 children remain under Briques. Each
            // remaining brick with DeleteBricks is removed with a jump.
            if (eventState == 0 && bumpTransform.Find("Briques").childCount < 8)
            {                

                int bricksLeft = (bumpTransform.Find("Briques").childCount);
                for (int i = 0; i < bricksLeft; i++)
                {
                    if (bumpTransform.Find("Briques").GetChild(i).GetComponent<DeleteBricks>()){
                        bumpTransform.Find("Briques").GetChild(i).GetComponent<DeleteBricks>().KillWithJump();
                    }
                }

                isFinished = true;
                Invoke("ToolInitiateStop", .5f);
                eventState += 1;
            }
        }
        #endregion

        #region Grue_Event_2
        else if(isGruePlacerMeuble && !isFinished)
        {
            if (toolTargetJoint.enabled)
            {
                Vector3 newAdditionalPos = new Vector3(Mathf.Clamp(toolTransform.localPosition.x, 0, 11.95f), additionalToolTransform.localPosition.y, additionalToolTransform.localPosition.z);
                additionalToolTransform.localPosition = Vector3.Lerp(additionalToolTransform.localPosition, newAdditionalPos, 5 * Time.deltaTime);
            }

            // State 0 grabs the object when the claw comes within 5 units of it and the car is
            // placed. The fingers close, and the pulse moves from the first feedback object to the
            // second.
            if (eventState == 0)
            {
                float distance = Vector2.Distance(toolTransform.position, objectToPlace.position);

                if(distance < 5 && isPlaced)
                {
                    eventState = 1;
                    Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_right").gameObject, -5, .3f).setEaseInOutCirc());
                    Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_left").gameObject, 5, .3f).setEaseInOutCirc());
                    SoundManager.PlayRandomSound(mainActionRandomSounds);

                    // feedback
                    if (bumpFeedbackTransform2){
                        bumpFeedbackTween2 = Tween.Launch(LeanTween.scale(bumpFeedbackTransform2.gameObject, bumpFeedbackStartScale2 * bumpFeedbackForce, 0.5f).setEaseInOutCirc().setRepeat(-1).setLoopPingPong());
                    }

                    if (bumpFeedbackTween != null)
                        bumpFeedbackTween.toggle = false;
                    if (bumpFeedbackTransform)
                    {
                        Tween.Launch(LTT.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale, 0.3f).setEase(LeanTweenType.easeOutBounce));

                    }
                    bumpFeedbackTween = null;
                }
            } else if(eventState == 1)
            {
                // State 1 carries the object 5 units under the claw and slightly behind it on z.
                // It follows at speed 5 until it has lagged more than one unit once, then at 30.
                float speedToPlace = 30f;

                if (!objectToPlaceGrabbed)
                    speedToPlace = 5;
                if(Vector2.Distance(objectToPlace.position, toolTransform.position) > 1)
                {
                    objectToPlaceGrabbed = true;
                }

                objectToPlace.position = Vector3.Lerp(objectToPlace.position, new Vector3(toolTransform.position.x, toolTransform.position.y - 5, toolTransform.position.z+0.01f), speedToPlace * Time.deltaTime);
                Renderer objectRenderer = objectToPlace.GetComponent<Renderer>();
                if(objectRenderer){
                    objectToPlace.GetComponent<Renderer>().sortingOrder = 0;
                } else {
                    objectToPlace.GetComponent<SVGRenderer>().sortingOrder = 0;
                }
                // The drop target may sit directly under this transform or under BumpObject.
                Transform targetTransform = transform.Find("targetPointille");
                if(targetTransform == null){
                    targetTransform = transform.Find("BumpObject/targetPointille");
                }
                float distance = Vector2.Distance(objectToPlace.position, targetTransform.position);
               
                float offsetX = 4.5f;
               
                // A drop within 4.5 units snaps the object onto the target, sends it behind at
                // sorting order -9 and opens the fingers. After a one-second delay carPosTransform
                // slides 10 units right, and IncrementEventState moves the state from 2 to 3 when
                // that slide ends.
                if (distance < offsetX)
                {
                    eventState += 1;
                    Renderer objectToPlaceRenderer = objectToPlace.GetComponent<Renderer>();
                    if(objectToPlaceRenderer){
                     objectToPlace.GetComponent<Renderer>().sortingOrder = -9;
                    } else {
                     objectToPlace.GetComponent<SVGRenderer>().sortingOrder = -9;

                    }
                    Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_right").gameObject, 25, .3f).setEaseInOutSine());
                    Tween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_left").gameObject, -25, .3f).setEaseInOutSine());
                    Tween.Launch(LeanTween.move(objectToPlace.gameObject, targetTransform.position, 0.5f).setEaseInOutCirc(), () => { SoundManager.PlayRandomSound(mainActionRandomSounds);  });
                    Tween.Launch(LeanTween.move(carPosTransform.gameObject, carPosTransform.position + Vector3.right * 10f, 0.5f).setEaseInOutCirc().setDelay(1f), IncrementEventState);

                    if (bumpFeedbackTween2 != null){
                        bumpFeedbackTween2.toggle = false;
                        if(bumpFeedbackTransform2){
                            Tween.Launch(LTT.scale(bumpFeedbackTransform2.gameObject, bumpFeedbackStartScale2, 0.3f).setEase(LeanTweenType.easeOutBounce));

                    }
                    bumpFeedbackTween2 = null;
                    }

                    // change materials
                    var objectMaterials = objectToPlace.GetComponent<SVGSwapColor>();
                    int objectColorIndex = (objectMaterials != null) ? objectMaterials.currentIndex : -1;
                    objectMaterials = null;
                    objectMaterials = objectToChange.GetComponent<SVGSwapColor>();
                    if (objectMaterials) {
                        if (objectColorIndex < 0) {
                            objectMaterials.UpdateColors(true, true);
                        } else {
                            objectMaterials.UpdateColors(objectColorIndex, true);
                        }
                    }
                    else {
                        // Change svg color in screen
                        var screenColor = objectToChange.GetComponent<SwapColour>();
                        if (screenColor) {
                            objectToChange.GetComponent<SwapColour>().SwapColor(objectToPlace.GetComponent<SwapColour>().baseColors, true);

                            objectColorIndex = screenColor.paletteIndex;
                        }
                    }

                    isFinished = true;
                    Invoke("ToolInitiateStop", .5f);
                }
            }
        }
        #endregion

        #region Grue_Event_3
        else if (isGrueCreuse  && !isFinished)
        {
            if (toolTargetJoint.enabled)
            {
                Vector3 newAdditionalPos = new Vector3(Mathf.Clamp(toolTransform.localPosition.x, 0, 11.95f), additionalToolTransform.localPosition.y, additionalToolTransform.localPosition.z);
                additionalToolTransform.localPosition = Vector3.Lerp(additionalToolTransform.localPosition, newAdditionalPos, 5 * Time.deltaTime);
            }

            // pnjCar must hold a DynamicGroundMesh and a MudKill for the claw digging event.
            DynamicGroundMesh dynamicGround = pnjCar.GetComponentInChildren<DynamicGroundMesh>();

            if (eventState % 2 != 0) {

                // A held load is delivered when the joint target is past the ground mesh's x and
                // the claw is more than 4 units above it. The mud is spawned at the target and
                // slides to the MudKill x over one second.
                if (toolTargetJoint.target.x > dynamicGround.transform.position.x) {

                    if (toolTransform.position.y > dynamicGround.transform.position.y + 4) {


                        eventState += 1;
                        Tween.Launch(LTT.rotateZ(toolTransform.Find("Pince_right").gameObject, 0, .3f).setEaseInOutCirc());
                        Tween.Launch(LTT.rotateZ(toolTransform.Find("Pince_left").gameObject, 0, .3f).setEaseInOutCirc());


                        GameObject mudPref = Instantiate(bumpFeedbackTransform.GetComponentInChildren<DynamicGroundMesh>().throwMudPrefab, toolTargetJoint.target, Quaternion.identity);
                        Tween.Launch(LeanTween.moveX(mudPref.gameObject, pnjCar.GetComponentInChildren<MudKill>().transform.position.x, 1f).setEaseLinear());

                        SoundManager.PlayRandomSound(mainActionRandomSounds);

                        // feedback stop
                        if (bumpFeedbackTween2 != null){
                            bumpFeedbackTween2.toggle = false;
                            if(bumpFeedbackTransform2){
                                Tween.Launch(LTT.scale(bumpFeedbackTransform2.gameObject, bumpFeedbackStartScale2, 0.3f).setEase(LeanTweenType.easeOutBounce));

                            }
                            bumpFeedbackTween2 = null;
                        }

                        // The finish check runs right after the increment, so the delivery that
                        // takes the count from 7 to 8 ends the event.
                        if (eventState > 6) {
                            isFinished = true;
                            Invoke("ToolInitiateStop", 1f);
                        }
                    }
                }
            }
            // The first feedback pulse stops as soon as any progress has been counted.
            if (eventState > 0 && bumpFeedbackTween != null) {
                bumpFeedbackTween.toggle = false;
                if (bumpFeedbackTransform)
                {
                    Tween.Launch(LTT.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale, 0.3f).setEase(LeanTweenType.easeOutBounce));

                }
                bumpFeedbackTween = null;
            }
        }
        #endregion

        #region Pelleteuse_Event
        else
        {
            // Once the car is placed, the rock trigger under bumpTransform is enabled a single
            // time. rockFound records that.
            if ((isPelleteuseCasserRocher || isForreuseCasserRocher) && isPlaced)
            {
                if (!rockFound && bumpTransform.Find("Rocktobreak"))
                {
                    Transform rockTrigger = bumpTransform.Find("Rocktobreak");
                    if (rockTrigger && rockTrigger.GetComponent<Collider2D>() != null)
                    {
                        rockTrigger.GetComponent<Collider2D>().enabled = true;
                        rockFound = true;
                    }
                }
            }
            else if (isPelleteuseCreuse)
            {
                // Shovel digging mirrors the claw branch. The mud prefab comes from this object's
                // own DynamicGroundMesh, and it is delivered once it lies more than one unit past
                // the PNJ's ground mesh while the shovel is over two units above it.
                if (pnjCar != null && eventState % 2 != 0)
                {
                    DynamicGroundMesh dynamicGround = pnjCar.GetComponentInChildren<DynamicGroundMesh>();

                    MudKill mudKill = pnjCar.GetComponentInChildren<MudKill>();

                    Transform mud = GetComponentInChildren<DynamicGroundMesh>().currentMudPrefab.transform;
                    if (mud.position.x > dynamicGround.transform.position.x + 1) {

                        if (toolTransform.position.y > dynamicGround.transform.position.y + 2) {


                            eventState += 1;
                            Tween.Launch(LeanTween.rotateZ(toolTransform.gameObject, -29, .3f).setEaseInOutCirc());

                            if (bumpFeedbackTween2 != null){
                                bumpFeedbackTween2.toggle = false;
                                if(bumpFeedbackTransform2){
                                    Tween.Launch(LTT.scale(bumpFeedbackTransform2.gameObject, bumpFeedbackStartScale2, 0.3f).setEase(LeanTweenType.easeOutBounce));

                                }
                                bumpFeedbackTween2 = null;
                            }

                            Debug.Log("Playing pelle sound");
                            SoundManager.PlayRandomSound(mainActionRandomSounds);
                            Tween.Launch(LeanTween.moveX(mud.gameObject, mudKill.transform.position.x, 1f).setEaseLinear());

                            int childCount = mud.childCount;


                            for (int i = 0; i < childCount; i++) {
                                if(mud.GetChild(i).GetComponent<Rigidbody2D>())
                                mud.GetChild(i).GetComponent<Rigidbody2D>().simulated = true;

                            }

                            // Detaching the mud keeps the shovel's later moves from dragging the
                            // delivered pieces.
                            mud.parent = null;

                            if (eventState > 6) {
                                isFinished = true;
                                Invoke("ToolInitiateStop", 1f);
                            }
                        }

                    }
                }
                if (eventState > 0 && bumpFeedbackTween != null)
                {
                    bumpFeedbackTween.toggle = false;
                    if (bumpFeedbackTransform)
                    {
                        Tween.Launch(LTT.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale, 0.3f).setEase(LeanTweenType.easeOutBounce));

                    }
                    bumpFeedbackTween = null;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Used as the completion callback of the carPosTransform tween in the furniture event.
    /// </summary>
    public void IncrementEventState()
    {
        eventState += 1;
    }
    #endregion

    /// <summary>
    /// Invoked two seconds after StopEvent so the car's brake sounds return once the event has
    /// ended.
    /// </summary>
    void AllowBrakeSound()
    {
        carScript.playBrakeSounds = true;
    }
}
}
