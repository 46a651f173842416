/*
 * Turns a 2D trigger box into a zone that, while the player's car is inside, overrides camera
 * framing, car driving values, gravity and sounds, and can start a Firebase road event, then puts
 * the saved defaults back on exit. Start caches the car's and FollowCamera's current values so
 * they can be restored later. OnTriggerEnter2D, or Start itself for launch-on-start zones, calls
 * ChangeValues to apply the overrides, and OnTriggerStay2D keeps some of them applied every
 * physics step. OnTriggerExit2D goes through ExitTrigger to ReturnToDefaults. Update moves the
 * main camera toward a custom spot while inside and eases the follow time back afterwards, sharing
 * the insideZone and camRepositioning flags with those callbacks.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class CarlTriggerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Set from outside; ReturnToDefaults treats it like the car being past the zone when ending a
    /// forward-only event, and clears it there.
    /// </summary>
    [HideInInspector]
    public bool triggeredManually = false;

    [Header("Firebase Event")]
    public bool triggerFirebaseEvent = false;
    /// <summary>
    /// Makes ReturnToDefaults choose whether to end the event from the car's x against this
    /// object's x and from triggeredManually, instead of always ending it.
    /// </summary>
    public bool exitEventOnlyIfCarIsForward = false;
    public string eventName = string.Empty;

    [Header("Camera Triggers")]
    public bool changeCamValues = false;
    /// <summary>
    /// Written to FollowCamera.customCamSize along with useCustomCamAmplitude, and only when
    /// changeCamValues is set.
    /// </summary>
    public float ortographicSize = 20f;
    public float zoomTime = 1f;
    public float carScreenPosAmplitude = 0.85f;
    public Vector3 fixedScreenOffset = new Vector3(.5f, .13f);

    [Header("Custom Camera Position")]
    public bool changeCamToCustom = false;
    public Transform customCamPosition = null;
    public float camSize = 20.7f;
    /// <summary>
    /// followTime given to FollowCamera when it is re-enabled on exit; Update then eases it back to
    /// the cached startFollowTime over camTimeToReturnToDefault.
    /// </summary>
    public float camFollowTime = 1f;
    public float camTimeToPosition = 1f;
    public float camTimeToReturnToDefault = 1f;
    /// <summary>
    /// True from entering a custom-camera zone until Update, after the exit, has brought followTime
    /// to within 0.01 of startFollowTime.
    /// </summary>
    private bool camRepositioning = false;
    public bool changeYCamPos = false;

    [Header("Car Triggers")]
    public bool changeCarValues = false;
    public bool allowCarMovement = true;
    public bool allowLifting = true;
    public bool slowCar = false;
    /// <summary>
    /// Target for car.slowedSpeed, reached by a sine-eased tween lasting timeToSlow; on exit the
    /// same duration is used to tween back to 1.
    /// </summary>
    public float slowedSpeed = 0.3f;
    public float timeToSlow = 1f;
    public bool autoMove = false;
    public float accelerationTime = 1f;
    public float brakeTime = 0.7f;

    [Header("Gravity Changer")]
    public bool changeGravity = false;
    public bool setToStartGravity = false;
    /// <summary>
    /// gravityScale for the car's Rigidbody2D, unless setToStartGravity picks car.startingGravity
    /// instead.
    /// </summary>
    public float newGravity = 3f;

    [Header("Sound Launcher")]
    public bool playSound = false;
    /// <summary>
    /// Plays the one-shot sound on exit instead of on entry; with this set, no loop sound is
    /// started.
    /// </summary>
    public bool playOnExit = false;
    public bool isLoopSound = false;
    public string soundName = string.Empty;
    [Tooltip("x = volume, y = pitch, z = loop lerp speed")]
    public Vector3 soundValues = new Vector3(1f, 1f, .5f);
    public bool dependsOnCarMoveSpeed = false;

    [Header("Physics Touch Triggers")]
    public bool makeScreenPhysicsTouchFallDownOnEnter = false;
    public bool makeScreenPhysicsTouchFallDownInsideZone = false;

    [Header("Dig Zone")]
    public bool zoneWithPNJ = false;

    [Header("Misc")]
    public bool launchTriggerOnStart = false;

    public bool hideGoForwardArrow = false;

    public bool activateGroundCam = false;
    public bool activateFirstLiquidCam = false;
    public bool activateSecondLiquidCam = false;

    /// <summary>
    /// Once set, entering no longer calls ChangeValues; it is always set together with turning the
    /// collider off.
    /// </summary>
    private bool disabledBecauseFinished = false;

    private bool insideZone = false;

    /// <summary>
    /// Fallbacks if no car or camera is found; Start and LateStart overwrite them with live values
    /// so ReturnToDefaults can restore them.
    /// </summary>
    private float startAccelerationTime = 1f;
    private float startBrakeTime = .7f;

    private float startCarScreenPosAmplitude = .85f;
    private float startFollowTime = .5f;
    private float startZoomAmplitude = 3.5f;
    private float startZoomTime = 1f;
    private Vector3 startFixedScreenOffset = new Vector3(.5f, .13f);

    [Header("On Exit Values")]
    public bool returnToDefaultOnExit = true;
    /// <summary>
    /// With this, leaving while the car is more than 20 units right of this object switches the
    /// zone off for good.
    /// </summary>
    public bool disableOnExit = true;

    private FollowCamera cam = null;
    private WheelJointCarMovement car = null;

    [SerializeField]
    private HelpMovementCanvas goArrow = null;

    /// <summary>
    /// Shared by every Physicstouch staying in the zone, so each one's stay call adds to the same
    /// count.
    /// </summary>
    private float tickTimerPhysicsTouchDisappear = 0f;
    SMLoopSound loopSound;

    // Manage Launch Value on Start
    private bool startLaunched = true;

    private void Awake()
    {
        if (launchTriggerOnStart)
            startLaunched = false;
    }

    private void Start()
    {
        // Ignore this if the object is event triggered by an external script
        if (this.GetComponent<EvraLio.Interfaces.IInteractable>() == null)
        {
            gameObject.layer = LayerMask.NameToLayer("CarlTriggerLayer");
        }

        // Forced on and into trigger mode on every Start so the On*2D callbacks fire whatever the
        // collider's scene settings are.
        GetComponent<BoxCollider2D>().enabled = true;
        GetComponent<BoxCollider2D>().isTrigger = true;

        cam = Camera.main.GetComponent<FollowCamera>();
        car = SaveParams.GetCar();

        if (car == null)
        {
            Debug.LogWarning("car could not be retrieved");
            // The car may not exist yet; LateStart retries the lookup 0.321 seconds later.
            Invoke("LateStart", .321f);
        }

        goArrow = FindObjectOfType<HelpMovementCanvas>();

        if (car)
        {
            startAccelerationTime = car.accelerationTime;
            startBrakeTime = car.brakeTime;
        }

        if (cam)
        {
            startZoomTime = cam.zoomTime;
            startCarScreenPosAmplitude = cam.carScreenPosAmplitude;
            startFixedScreenOffset = cam.fixedScreenOffset;
            startFollowTime = cam.followTime;
            startZoomAmplitude = cam.zoomAmplitude;
        }

        if (launchTriggerOnStart)
        {
            Debug.Log("launching start");

            // For a custom camera, the camera is snapped straight to the custom spot and cam is
            // nulled during ChangeValues so both camera branches are skipped, then restored from
            // prevCam; camRepositioning stays false.
            FollowCamera prevCam = cam;

            if (changeCamToCustom)
            {
                Debug.Log("changing custom");
                camRepositioning = false;
                cam.enabled = false;
                cam.transform.position = customCamPosition.position;
                cam = null;
            }

            ChangeValues();
            cam = prevCam;

            // Only from here on may entering the zone apply its values.
            startLaunched = true;
        }

        if (playSound)
        {
            // Loaded up front so it is ready when ChangeValues or ReturnToDefaults plays it.
            SoundManager.LoadSound(soundName);
        }
    }

    /// <summary>
    /// Retry of the lookups; it recaches the car times and three camera values, while startZoomTime
    /// and startZoomAmplitude keep what Start stored.
    /// </summary>
    private void LateStart()
    {
        cam = Camera.main.GetComponent<FollowCamera>();
        car = SaveParams.GetCar();

        if (car)
        {
            startAccelerationTime = car.accelerationTime;
            startBrakeTime = car.brakeTime;
        }

        if (cam)
        {
            startCarScreenPosAmplitude = cam.carScreenPosAmplitude;
            startFixedScreenOffset = cam.fixedScreenOffset;
            startFollowTime = cam.followTime;
        }
    }

    /// <summary>
    /// smoothSizeTime is the SmoothDamp velocity for both the follow-time easing outside the zone
    /// and the orthographic size easing inside; ReturnToDefaults zeroes it before the follow-time
    /// easing starts.
    /// </summary>
    private float smoothSizeTime;
    private Vector3 smoothPosTime;
    void Update()
    {
        if (car == null)
            return;

        if (!insideZone)
        {
            // After a custom-camera exit, followTime eases from camFollowTime back to
            // startFollowTime; with defaults it goes from 1 toward 0.5 and snaps to 0.5 once
            // within 0.01.
            if (camRepositioning)
            {
                cam.followTime = Mathf.SmoothDamp(cam.followTime, startFollowTime, ref smoothSizeTime, camTimeToReturnToDefault);

                if (Mathf.Abs(cam.followTime - startFollowTime) < .01f)
                {
                    cam.followTime = startFollowTime;
                    camRepositioning = false;
                }
            }
            return;
        }

        // cam.enabled is false only while custom mode holds the camera, either from ChangeValues
        // or from the launch-on-start snap.
        if (changeCamToCustom && !cam.enabled)
        {
            Vector3 pos = customCamPosition.position;

            // Depth is kept, and unless changeYCamPos is set so is height, so by default the
            // camera slides only horizontally.
            pos.z = Camera.main.transform.position.z;

            if (!changeYCamPos)
            {
                pos.y = Camera.main.transform.position.y;
            }

            Camera.main.transform.position = Vector3.SmoothDamp(Camera.main.transform.position, pos, ref smoothPosTime, camTimeToPosition);
            Camera.main.orthographicSize = Mathf.SmoothDamp(Camera.main.orthographicSize, camSize, ref smoothSizeTime, camTimeToPosition);
        }
    }

    // use 2D physics checks
    void OnTriggerEnter2D(Collider2D col)
    {
        // Runs for any collider, before the player check.
        if (makeScreenPhysicsTouchFallDownOnEnter && col.GetComponent<Physicstouch>() != null)
        {
            col.GetComponent<Physicstouch>().MakeDisappearFromScreen();
        }

        // Only the player's colliders go on; insideZone is set before checking that the collider
        // belongs to the car.
        if (!SaveParams.PlayerIsCollider(col))
            return;

        insideZone = true;

        if (car == null)
            car = SaveParams.GetCar();

        // Values are applied only for a collider whose root is the car, and only once any
        // launch-on-start has finished.
        if (car != null && col.transform.root.gameObject.Equals(car.gameObject) && startLaunched)
        {
            if (!goArrow)
                goArrow = FindObjectOfType<HelpMovementCanvas>();

            // Inside this zone, digging is done together with the PNJ
            if (zoneWithPNJ)
            {
                car.digZoneWithPNJ = true;
            }

            if (!disabledBecauseFinished)
            {
                ChangeValues();
            }

            // to change ground camera in chouette progress
            if (activateGroundCam)
            {
                Camera.main.GetComponent<FollowCamera>().SetGroundCams(activateFirstLiquidCam, activateSecondLiquidCam);
            }

            if (hideGoForwardArrow && goArrow != null)
            {
                // Keeps the go-forward hint hidden while inside; ExitTrigger unblocks and shows it
                // again.
                goArrow.BlockArrow(true);
            }
        }
    }

    // use 2D physics checks
    void OnTriggerStay2D(Collider2D col)
    {
        if (makeScreenPhysicsTouchFallDownInsideZone && col.GetComponent<Physicstouch>() != null)
        {
            // With one Physicstouch inside, it is removed when the shared count passes 2 seconds,
            // then the count restarts from 0.
            tickTimerPhysicsTouchDisappear += Time.deltaTime;
            if (tickTimerPhysicsTouchDisappear > 2f)
            {
                col.GetComponent<Physicstouch>().MakeDisappearFromScreen();
                tickTimerPhysicsTouchDisappear = 0f;
            }
        }

        if (!SaveParams.PlayerIsCollider(col))
            return;

        insideZone = true;

        // Reapplied on every stay step, so other changes to gravityScale do not last while the car
        // is inside.
        if (changeGravity)
        {
            car.carRigidbody2D.gravityScale = (setToStartGravity) ? car.startingGravity : newGravity;
        }

        if (changeCarValues)
        {
            if (slowCar)
                car.isSlowed = true;

            // Can only turn lifting on: if the car already allows lifting nothing changes, so an
            // allowLifting of false here never switches it off.
            if (!car.allowLifting)
                car.allowLifting = allowLifting;

            // A zone that forbids movement reasserts it every step and zeroes moveDir, overriding
            // input written in between.
            if (!allowCarMovement)
            {
                car.carMove.allowCarMovement = false;
                car.moveDir = 0f;
            }
        }
    }

    // use 2D physics checks
    void OnTriggerExit2D(Collider2D col)
    {
        // With returnToDefaultOnExit off, nothing happens on exit, so insideZone stays true and
        // the values stay applied.
        if (returnToDefaultOnExit)
        {
            if (SaveParams.PlayerIsCollider(col))
            {
                if (disableOnExit)
                {
                    // If the car is 20 units further away from the object
                    // We disable this CarlTriggerBehaviour
                    if (car.transform.position.x > transform.position.x + 20)
                    {
                        disabledBecauseFinished = true;
                        GetComponent<Collider2D>().enabled = false;

                    }
                }

                if (zoneWithPNJ)
                {
                    car.digZoneWithPNJ = false;
                }

                // Passing true keeps the collider on, unless the distance check above has already
                // turned it off.
                ExitTrigger(true);
            }
        }
    }

    /// <summary>
    /// Also called from outside; the default of false marks the zone finished and turns its
    /// collider off, so it never applies again.
    /// </summary>
    public void ExitTrigger(bool stayActiveAfterExit = false)
    {
        if (!Application.isPlaying)
            return;

        insideZone = false;
        tickTimerPhysicsTouchDisappear = 0;

        ReturnToDefaults();

        // Turns both liquid ground cameras off, whichever ones entry turned on.
        if (activateGroundCam)
            Camera.main.GetComponent<FollowCamera>().SetGroundCams(false, false);

        if (hideGoForwardArrow && goArrow)
        {
            goArrow.BlockArrow(false);
            goArrow.ShowArrow();
        }

        if (!stayActiveAfterExit)
        {
            disabledBecauseFinished = true;
            GetComponent<Collider2D>().enabled = false;
        }
    }

    /// <summary>
    /// Applies every enabled override once; called on car entry and from Start for launch-on-start
    /// zones, with ReturnToDefaults undoing it.
    /// </summary>
    public void ChangeValues()
    {
        if (triggerFirebaseEvent)
        {
            FirebaseManager.StartRoadEvent(eventName, true);
        }

        if (playSound && !playOnExit)
        {
            if (isLoopSound)
            {
                // The loop sound is started, then steered to the configured volume and pitch at
                // the z lerp speed; the handle is kept so ReturnToDefaults can stop it.
                loopSound = SoundManager.InitLoopSound(soundName, soundValues.x, soundValues.y, 0.5f, true);
                loopSound.SetTargetValues(soundValues.x, soundValues.y, soundValues.z);
            }
            else
            {
                SoundManager.PlaySound(soundName).SetVolume(soundValues.x).SetPitch(soundValues.y);
            }
        }

        if (car != null && changeCarValues)
        {
            car.accelerationTime = accelerationTime;
            car.brakeTime = brakeTime;
            car.carMove.allowCarMovement = allowCarMovement;
            car.allowLifting = allowLifting;
            car.autoMove = autoMove;
            car.isSlowed = slowCar;

            // slowedSpeed is tweened from its current value rather than set, starting after 0.01
            // seconds and lasting timeToSlow.
            EvraLio.Functions.CCTween.Launch(
                LeanTween.value(this.gameObject, car.slowedSpeed, slowedSpeed, timeToSlow)
                .setEaseInOutSine()
                .setOnUpdate((float value) =>
                {
                    car.slowedSpeed = value;
                })
                .setDelay(.01f), null);
        }

        // changeCamValues wins over changeCamToCustom, and custom mode also needs
        // customCamPosition.
        if (cam != null && changeCamValues)
        {
            cam.useCustomCamAmplitude = true;
            cam.carScreenPosAmplitude = carScreenPosAmplitude;
            cam.fixedScreenOffset = fixedScreenOffset;
            cam.customCamSize = ortographicSize;
            cam.zoomTime = zoomTime;
        }
        else if (cam != null && changeCamToCustom && customCamPosition != null)
        {
            // Turning FollowCamera off hands the camera to Update, which eases it to the custom
            // spot while insideZone is true.
            cam.enabled = false;
            camRepositioning = true;
        }

        if (car != null && changeGravity)
        {
            car.carRigidbody2D.gravityScale = (setToStartGravity) ? car.startingGravity : newGravity;
        }

        if (makeScreenPhysicsTouchFallDownOnEnter)
        {
            // Searches the whole scene and removes only the Physicstouch objects whose renderer
            // bounds are on screen.
            Physicstouch[] touches = FindObjectsOfType<Physicstouch>();
            for (int i = 0; i < touches.Length; ++i)
            {
                if (EvraLio.Functions.CCScreenInfo.IsInsideScreen(touches[i].transform
                    , touches[i].rend.bounds, true))
                {
                    touches[i].MakeDisappearFromScreen();
                }
            }
        }
    }

    /// <summary>
    /// Event and sound handling always run here, while car, camera and gravity are restored only
    /// when returnToDefaultOnExit is set.
    /// </summary>
    public void ReturnToDefaults()
    {
        if (triggerFirebaseEvent)
        {
            if (!exitEventOnlyIfCarIsForward)
            {
                FirebaseManager.EndRoadEvent(eventName, true);
            }
            else if (car.transform.position.x > transform.position.x || triggeredManually)
            {
                FirebaseManager.EndRoadEvent(eventName, true);
                triggeredManually = false;
            }
            // Handle the car being forced to go backward
            else if (car.transform.position.x < transform.position.x && !triggeredManually)
            {
                FirebaseManager.EndRoadEvent(eventName, true);
            }
        }

        if (playSound)
        {
            // An exit sound plays here instead of on entry; otherwise a started loop sound is
            // stopped using soundValues.z.
            if (playOnExit)
            {
                SoundManager.PlaySound(soundName).SetVolume(soundValues.x).SetPitch(soundValues.y);
            }
            else if (isLoopSound)
            {
                SoundManager.StopLoopSoundClip(loopSound, true, soundValues.z);
            }
        }

        if (car != null && changeCarValues && returnToDefaultOnExit)
        {
            // Movement, lifting and autoMove go back to fixed values, not to what the car had
            // before entering; only the two times come from the cache.
            car.carMove.allowCarMovement = true;
            car.allowLifting = true;
            car.autoMove = false;
            car.accelerationTime = startAccelerationTime;
            car.brakeTime = startBrakeTime;

            // slowedSpeed eases back to 1 over timeToSlow, and isSlowed is cleared only 0.2
            // seconds after that tween completes.
            EvraLio.Functions.CCTween.Launch(
                LeanTween.value(this.gameObject, car.slowedSpeed, 1f, timeToSlow)
                .setEaseInOutSine()
                .setOnUpdate((float value) =>
                {
                    car.slowedSpeed = value;
                })
                .setDelay(.01f),
                () =>
                {
                    Invoke("ResetSlowCar", .2f);
                });
        }

        if (cam != null && changeCamValues && returnToDefaultOnExit)
        {
            // customCamSize is left as set; only useCustomCamAmplitude is cleared.
            cam.useCustomCamAmplitude = false;
            cam.carScreenPosAmplitude = startCarScreenPosAmplitude;
            cam.fixedScreenOffset = startFixedScreenOffset;
            cam.zoomAmplitude = startZoomAmplitude;
            cam.zoomTime = startZoomTime;
        }
        else if (cam != null && changeCamToCustom && returnToDefaultOnExit)
        {
            // FollowCamera resumes with camFollowTime and a zeroed shared velocity so Update can
            // ease followTime back to startFollowTime.
            cam.enabled = true;
            cam.followTime = camFollowTime;
            smoothSizeTime = 0f;
            cam.carScreenPosAmplitude = startCarScreenPosAmplitude;
            cam.fixedScreenOffset = startFixedScreenOffset;
        }

        if (car != null && changeGravity && returnToDefaultOnExit)
        {
            car.carRigidbody2D.gravityScale = car.startingGravity;
        }
    }

    /// <summary>
    /// Called by Invoke after the tween back to full speed finishes.
    /// </summary>
    private void ResetSlowCar()
    {
        car.isSlowed = false;
    }
}
