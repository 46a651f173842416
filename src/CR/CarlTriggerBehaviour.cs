/*
 * Turns an Inspector-configured 2D trigger zone into a set of temporary overrides for the player's
 * car and follow camera, and undoes them when the car leaves. The overrides cover speed, movement,
 * lifting, gravity, camera framing or a fixed custom camera spot, plus analytics events and
 * sounds. Start records the car and camera baselines, ChangeValues applies the overrides and
 * ReturnToDefaults restores them. Update eases the camera toward a custom position while the car
 * is inside and blends follow time back afterwards. OnTriggerStay2D reapplies gravity and car
 * restrictions every physics step, and ExitTrigger can also be called from other code, where by
 * default it retires the zone for good.
 */
using CR.Managers;
using ELLEDEX;
using UnityEngine;

namespace CR
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class CarlTriggerBehaviour : MonoBehaviour, ISoundLoader
    {

        [Header("Firebase Event")]
        public bool triggerFirebaseEvent = false;
        public bool exitEventOnlyIfCarIsForward = false;
        public string eventName = string.Empty;

        [Header("Camera Triggers")]
        public bool changeCamValues = false;
        public float ortographicSize = 20f;
        public float zoomTime = 1f;
        public float carScreenPosAmplitude = .85f;
        public Vector3 fixedScreenOffset = new Vector3(.5f, 0.13f, 0f);

        [Header("Custom Camera Position")]
        public bool changeCamToCustom = false;
        public Transform customCamPosition;
        public float camSize = 20.7f;
        public float camFollowTime = 1f;
        public float camTimeToPosition = 1f;
        public float camTimeToReturnToDefault = 1f;
        public bool changeYCamPos;

        [Header("Car Triggers")]
        public bool changeCarValues = false;
        public bool slowCar = false;
        public float slowedSpeed = 0.3f;
        public float timeToSlow = 1f;
        public bool allowCarMovement = true;
        public bool allowLifting = true;
        public bool autoMove = false;
        public float accelerationTime = 1f;
        public float brakeTime = 0.7f;

        [Header("Gravity Changer")]
        public bool changeGravity;
        public bool setToStartGravity;
        public float newGravity = 3f;

        [Header("Sound Launcher")]
        public bool playSound;
        public bool playPNJEventSound;
        public string soundName = string.Empty;
        [Tooltip("x = volume, y = pitch, z = loop lerp speed")]
        public Vector3 soundValues = new Vector3(1f, 1f, .5f);
        [Tooltip("x = volume, y = pitch, z = loop lerp speed")]
        public Vector3 bgSoundVolume = new Vector3(1f, 1f, 1f);
        public bool playOnExit;
        public bool isLoopSound;
        public float soundDelay;
        public bool dependsOnCarMoveSpeed = false;

        [Header("Physics Touch Triggers")]
        public bool makeScreenPhysicsTouchFallDownOnEnter;
        public bool makeScreenPhysicsTouchFallDownInsideZone;

        [Header("Dig Zone")]
        public bool zoneWithPNJ;

        [Header("On Exit Values")]
        public bool returnToDefaultOnExit = true;
        public bool disableOnExit = true;
        /// <summary>
        /// Baselines restored on exit. Start and LateStart overwrite them from the car and camera,
        /// so these initial values only stand when either was missing at that point.
        /// </summary>
        private float startAccelerationTime = 1f;
        private float startBrakeTime = 0.7f;
        private float startCarScreenPosAmplitude = .85f;
        private float startFollowTime = .5f;
        private float startZoomAmplitude = 3.5f;
        private float startZoomTime = 1f;
        private Vector3 startFixedScreenOffset = new Vector3(.5f, 0.13f, 0f);

        [Header("Misc")]
        public bool launchTriggerOnStart;
        /// <summary>
        /// Gate for OnTriggerEnter2D. When launchTriggerOnStart is set, Awake clears it, so player
        /// entry is ignored until Start has applied the overrides and sets it back to true.
        /// </summary>
        private bool startLaunched = true;
        public bool hideGoForwardArrow;
        [HideInInspector]
        public bool triggeredManually;
        public bool activateGroundCam;
        public bool activateFirstLiquidCam;
        public bool activateSecondLiquidCam;

        /// <summary>
        /// Set together with disabling the collider. It also keeps OnTriggerEnter2D from calling
        /// ChangeValues again.
        /// </summary>
        private bool disabledBecauseFinished;
        private bool insideZone;
        private bool camRepositioning;
        /// <summary>
        /// Accumulated stay time for clearing Physicstouch objects. It is shared by every collider
        /// staying in the zone and reset in ExitTrigger.
        /// </summary>
        private float tickTimerPhysicsTouchDisappear;
        /// <summary>
        /// SmoothDamp velocity reused for two blends: the orthographic size while inside the zone
        /// and followTime after exit. ReturnToDefaults zeroes it between the two.
        /// </summary>
        private float smoothSizeTime;
        private Vector3 smoothPosTime;
        private FollowCameraCR cam;
        private WheelJointCarMovement car;
        [SerializeField] private HelpMovementCanvas goArrow;
        private SMLoopSound loopSound;

        private void Awake()
        {
            if (launchTriggerOnStart)
                startLaunched = false;
        }

        private void Start()
        {
            // Objects without an IInteractable are moved to layer 27. The box collider is then
            // forced on and into trigger mode whatever the prefab says.
            if (GetComponent<CR.Interfaces.IInteractable>() == null)
                gameObject.layer = 27;
            GetComponent<BoxCollider2D>().enabled = true;
            GetComponent<BoxCollider2D>().isTrigger = true;
            cam = Camera.main.GetComponent<FollowCameraCR>();
            car = Managers.DataRoadworks.GetCar();
            // If no car is registered yet, LateStart retries the lookup and the baseline capture
            // 0.321 s later.
            if (car == null)
            {
                Debug.LogWarning("car could not be retrieved");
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
            // Launch-on-start path. For a custom camera, the follow script is switched off and the
            // main camera jumps straight to customCamPosition instead of easing there. The
            // overrides are then applied without waiting for the player.
            if (launchTriggerOnStart)
            {
                Debug.Log("launching start");
                if (changeCamToCustom)
                {
                    FollowCameraCR tempCamera = cam;
                    Debug.Log("changing custom cam");
                    camRepositioning = false;
                    cam.enabled = false;
                    Camera.main.transform.position = customCamPosition.position;
                    cam = null;
                    cam = tempCamera;
                }
                ChangeValues();
                startLaunched = true;
            }
        }

        public void LoadSounds()
        {
            // Only named sounds are preloaded; PNJ event sounds are fetched from
            // PNJManagerRoadworks when they play.
            if (playSound && !playPNJEventSound)
                SoundManager.LoadSound(soundName);
        }

        public void UnloadSounds()
        {

        }

        public bool KeepSounds()
        {
            return false;
        }

        /// <summary>
        /// Delayed retry scheduled by name from Start, so renaming it breaks the Invoke silently.
        /// Unlike Start, it does not recapture startZoomTime or startZoomAmplitude.
        /// </summary>
        private void LateStart()
        {
            cam = Camera.main.GetComponent<FollowCameraCR>();
            car = Managers.DataRoadworks.GetCar();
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

        private void Update()
        {
            // Nothing runs until a car exists, and that includes the camera easing below.
            if (car == null)
                return;
            
            if(insideZone)
            {
                // While inside, a disabled follow camera means custom-position mode. The camera
                // glides toward customCamPosition over about camTimeToPosition seconds and keeps
                // its own z. It keeps its y too unless changeYCamPos is set, while the
                // orthographic size eases to camSize.
                if(changeCamToCustom && !cam.enabled)
                {
                    Vector3 desPos = customCamPosition.position;
                    desPos.z = Camera.main.transform.position.z;
                    if (!changeYCamPos)
                        desPos.y = Camera.main.transform.position.y;
                    Camera.main.transform.position = Vector3.SmoothDamp(Camera.main.transform.position, desPos, ref smoothPosTime, camTimeToPosition);
                    Camera.main.orthographicSize = Mathf.SmoothDamp(Camera.main.orthographicSize, camSize, ref smoothSizeTime, camTimeToPosition);
                }
            }
            else
            {
                // After exit, followTime starts at camFollowTime (set in ReturnToDefaults) and is
                // eased back to startFollowTime. Within 0.01 of it, the value snaps and the blend
                // stops. Example: with camFollowTime 1 and startFollowTime 0.5, the blend ends
                // once followTime falls below 0.51.
                if(camRepositioning)
                {
                    cam.followTime = Mathf.SmoothDamp(cam.followTime, startFollowTime, ref smoothSizeTime, camTimeToReturnToDefault);
                    if(Mathf.Abs(cam.followTime - startFollowTime) < .01f)
                    {
                        cam.followTime = startFollowTime;
                        camRepositioning = false;
                    }
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            // Physics-touch objects are cleared on contact; only the player goes on past this
            // point.
            if (makeScreenPhysicsTouchFallDownOnEnter && col.GetComponent<Physicstouch>() != null)
                col.GetComponent<Physicstouch>().MakeDisappearFromScreen();
            if (!DataRoadworks.PlayerIsCollider(col))
                return;

            insideZone = true;

            if (car == null)
                car = DataRoadworks.GetCar();

            // The collider's root must be the car object itself. Entry is also ignored while
            // startLaunched is false, which only happens for launch-on-start zones before Start
            // runs.
            if (car == null || !col.transform.root.gameObject.Equals(car.gameObject) || !startLaunched)
                return;

            if (!goArrow)
                goArrow = FindObjectOfType<HelpMovementCanvas>();

            if(zoneWithPNJ)
            {
                car.digZoneWithPNJ = true;
            }

            // A finished zone still sets insideZone and switches ground cams but no longer
            // reapplies overrides.
            if(!disabledBecauseFinished)
                ChangeValues();

            // Passes the first-liquid-camera flag through; ExitTrigger always calls SetGroundCams
            // with false.
            if (activateGroundCam)
                Camera.main.GetComponent<FollowCameraCR>().SetGroundCams(activateFirstLiquidCam);
            if(hideGoForwardArrow && goArrow != null)
                goArrow.BlockArrow(true);
        }

        private void OnTriggerStay2D(Collider2D col)
        {
            // A lingering Physicstouch is cleared whenever the shared timer goes past 2 s, and the
            // timer then restarts from zero.
            if (makeScreenPhysicsTouchFallDownInsideZone && col.GetComponent<Physicstouch>() != null)
            {
                tickTimerPhysicsTouchDisappear +=  Time.deltaTime;
                if(tickTimerPhysicsTouchDisappear > 2f)
                {
                    col.GetComponent<Physicstouch>().MakeDisappearFromScreen();
                    tickTimerPhysicsTouchDisappear = 0f;
                }
            }
            // Unlike entry, this only needs the cached car; it does not check the collider's root
            // or startLaunched.
            if (!DataRoadworks.PlayerIsCollider(col) || car == null)
                return;

            insideZone = true;

            // Reapplied every physics step, so anything that changes these car values while the
            // player is inside is overridden again on the next step.
            if(changeGravity)
            {
                car.carRigidbody2D.gravityScale = setToStartGravity ? car.startingGravity : newGravity;
            }

            if (changeCarValues)
            {
                if (slowCar)
                {
                    car.isSlowed = true;
                }
                // Only a disabled lifting flag is touched; it is set to this zone's allowLifting.
                if(!car.allowLifting)
                {
                    car.allowLifting = allowLifting;
                }
                // Blocking movement also zeroes moveDir, so the car does not keep its last input.
                if(!allowCarMovement)
                {
                    car.carMove.allowCarMovement = false;
                    car.moveDir = 0f;
                }
            }

            
        }

        private void OnTriggerExit2D(Collider2D col)
        {
            if (!returnToDefaultOnExit || !DataRoadworks.PlayerIsCollider(col))
                return;
           
            // The zone retires only when the car leaves more than 20 units past the trigger's x.
            // Example: with the trigger at x = 100, an exit at x = 125 disables the collider,
            // while an exit at x = 95 keeps it active.
            if(disableOnExit)
            {
                if(car.transform.position.x > transform.position.x + 20f)
                {
                    disabledBecauseFinished = true;
                    GetComponent<Collider2D>().enabled = false;
                }
            }
            if (zoneWithPNJ)
            {
                car.digZoneWithPNJ = false;
            }
            // Passing true stops ExitTrigger from disabling the zone, so retirement depends only
            // on the distance check above.
            ExitTrigger(true);


        }

        /// <summary>
        /// Public exit path. With the default false, the zone disables its collider after restoring
        /// defaults, so ExitTrigger() called from other code ends this zone for good. Outside play
        /// mode it does nothing.
        /// </summary>
        public void ExitTrigger(bool stayActiveAfterExit = false)
        {
            if (!Application.isPlaying)
                return;
            insideZone = false;
            // Resetting the timer means a later stay must build up a full 2 s again.
            tickTimerPhysicsTouchDisappear = 0f;

            ReturnToDefaults();
            if (activateGroundCam)
                Camera.main.GetComponent<FollowCameraCR>().SetGroundCams(false);
            if (hideGoForwardArrow && goArrow)
            {
                goArrow.BlockArrow(false);
                goArrow.ShowArrow();
            }
            if(!stayActiveAfterExit)
            {
                disabledBecauseFinished = true;
                GetComponent<Collider2D>().enabled = false;
            }
        }

        public void ChangeValues()
        {

            if (triggerFirebaseEvent)
            {
                GaManagerRoadworks.StartEventInRoad(eventName);
            }
            // Exit-only sounds are skipped here and played by ReturnToDefaults. A loop sound is
            // kept in loopSound so ReturnToDefaults can fade it out with soundValues.z, and a
            // one-shot named sound waits soundDelay seconds via Invoke.
            if (playSound && !playOnExit)
            {
                if (playPNJEventSound)
                {
                    SoundManager.PlaySound(Managers.Singleton<PNJManagerRoadworks>.Instance.pnjInfo.onEventActionSound).SetVolume(soundValues.x).SetPitch(soundValues.y);
                }
                else if (isLoopSound)
                {
                    // Starts at the target volume and pitch; SetTargetValues adds the lerp speed
                    // from soundValues.z.
                    loopSound = SoundManager.PlayLoopSound(soundName, soundValues.x, soundValues.y, .5f);
                    loopSound.SetTargetValues(soundValues.x, soundValues.y, soundValues.z);
                }
                else
                {
                    Invoke("PlaySoundWithDelay", soundDelay);
                }
            }
            // Every car movement setting is replaced at once. slowedSpeed is not set directly: it
            // is tweened from its current value to this zone's slowedSpeed over timeToSlow seconds
            // with a sine ease.
            if (car != null && changeCarValues)
            {
                car.accelerationTime = accelerationTime;
                car.brakeTime = brakeTime;
                car.carMove.allowCarMovement = allowCarMovement;
                car.allowLifting =  allowLifting;
                car.autoMove = autoMove;
                car.isSlowed = slowCar;
                Tween.Launch(LeanTween.value(gameObject, car.slowedSpeed, slowedSpeed, timeToSlow).setEaseInOutSine().setOnUpdate((float value) =>
                {
                    car.slowedSpeed = value;
                }).setDelay(0.01f));
            }
            // Camera framing overrides take precedence: with changeCamValues set, the
            // custom-position branch is skipped even if changeCamToCustom is also on.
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
                // Disabling the follow script hands the camera to Update, which eases it to the
                // custom spot. camRepositioning arms the followTime blend that runs after exit.
                cam.enabled = false;
                camRepositioning = true;
            }
            if(car != null && changeGravity)
            {
                
                car.carRigidbody2D.gravityScale = setToStartGravity ? car.startingGravity : newGravity;
            }
            // Clears every Physicstouch whose renderer bounds are on screen, not just the ones
            // touching the zone.
            if(makeScreenPhysicsTouchFallDownOnEnter)
            {
                Physicstouch[] physicsTouches = FindObjectsOfType<Physicstouch>();
                for(int i = 0; i < physicsTouches.Length; i++)
                {
                    if(ELLEDEX.Functions.ScreenInfo.IsInsideScreen(physicsTouches[i].transform, physicsTouches[i].rend.bounds))
                    {
                        physicsTouches[i].MakeDisappearFromScreen();
                    }
                }
            }
        }

        /// <summary>
        /// Target of the Invoke in ChangeValues, which finds it by name, so renaming it breaks that
        /// call without a compile error.
        /// </summary>
        public void PlaySoundWithDelay()
        {
            SoundManager.PlaySound(soundName).SetVolume(soundValues.x).SetPitch(soundValues.y);
        }

        /// <summary>
        /// Undoes ChangeValues group by group. The car, camera and gravity restores also need
        /// returnToDefaultOnExit, but the analytics end event and the sound handling run regardless
        /// of it.
        /// </summary>
        public void ReturnToDefaults()
        {
            if (triggerFirebaseEvent)
            {
                if (!exitEventOnlyIfCarIsForward)
                    GaManagerRoadworks.EndEventInRoad(eventName);
                else
                {
                    if(car.transform.position.x > transform.position.x || triggeredManually)
                    {
                        GaManagerRoadworks.EndEventInRoad(eventName);
                        // triggeredManually is consumed here once the end event has fired.
                        triggeredManually = false;
                    }
                    else
                    {
                        if(car.transform.position.x < transform.position.x && !triggeredManually)
                            GaManagerRoadworks.EndEventInRoad(eventName);

                    }
                }
            }
            if(playSound)
            {
                if (playOnExit)
                {
                    SoundManager.PlaySound(soundName).SetVolume(soundValues.x).SetPitch(soundValues.y);
                }
                else if (isLoopSound)
                {
                    SoundManager.StopLoopSound(loopSound, true, soundValues.z);
                }
            }
            if (car != null && changeCarValues && returnToDefaultOnExit)
            {
                // Movement, lifting and autoMove go back to fixed values, while acceleration and
                // brake times use the recorded baselines.
                car.carMove.allowCarMovement = true;
                car.allowLifting = true;
                car.autoMove = false;
                car.accelerationTime = startAccelerationTime;
                car.brakeTime = startBrakeTime;
                // slowedSpeed eases back to 1 over timeToSlow. The second callback then waits
                // another 0.2 s before ResetSlowCar clears isSlowed, so the flag drops only after
                // the speed is restored.
                Tween.Launch(LeanTween.value(gameObject, car.slowedSpeed, 1f, timeToSlow).setEaseInOutSine().setOnUpdate((float value) =>
                {
                    car.slowedSpeed = value;
                }).setDelay(0.01f), () =>
                {
                    Invoke("ResetSlowCar", .2f);
                });
                
            }
            if (cam != null && changeCamValues && returnToDefaultOnExit)
            {
                // customCamSize is not reset; only useCustomCamAmplitude is cleared, with framing
                // and zoom values taken from the baselines.
                cam.useCustomCamAmplitude = false;
                cam.carScreenPosAmplitude = startCarScreenPosAmplitude;
                cam.fixedScreenOffset = startFixedScreenOffset;
                cam.zoomAmplitude = startZoomAmplitude;
                cam.zoomTime = startZoomTime;
            }
            else if (cam != null && changeCamToCustom && returnToDefaultOnExit)
            {
                // The follow camera comes back at camFollowTime, with the shared SmoothDamp
                // velocity zeroed, which starts the Update blend toward startFollowTime.
                cam.enabled = true;
                cam.followTime = camFollowTime;
                smoothSizeTime = 0f;
                cam.carScreenPosAmplitude = startCarScreenPosAmplitude;
                cam.fixedScreenOffset = startFixedScreenOffset;
            }
            if (car != null && changeGravity && returnToDefaultOnExit)
            {

                // Always the car's own startingGravity, whichever value the zone applied.
                car.carRigidbody2D.gravityScale = car.startingGravity;
            }
        }

        /// <summary>
        /// Invoked by name from ReturnToDefaults; renaming it breaks that call without a compile
        /// error.
        /// </summary>
        void ResetSlowCar()
        {
            car.isSlowed = false;
        }
    }
}
