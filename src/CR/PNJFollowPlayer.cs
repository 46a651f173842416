/*
 * Makes a generated PNJ car trail the player's car while the player is inside this trigger, then
 * lets it finish the event. SetPNJ is handed to the generator in Awake and sets init once a
 * WheelJointCarMovement is found; until then FixedUpdate and both trigger handlers return early.
 * Entering starts following, FixedUpdate steers toward a point followDist behind the player, and
 * leaving either stops the car (backward exit) or sets exitedForward, after which FixedUpdate
 * drives the car off screen, passes it to PNJManagerRoadworks, hides it and removes this
 * component.
 */
using System;
using CR.Managers;
using ELLEDEX;
using UnityEngine;

namespace CR
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class PNJFollowPlayer : MonoBehaviour, ISoundLoader
    {
        [Header("Following")]
        public GeneratePNJ generator;

        /// <summary>
        /// Top speed sent to the car; also the first value of trueMoveDir, so the SetAutomaticDrive
        /// call on trigger entry uses full speed.
        /// </summary>
        public float followSpeed = 0.32f;
        public float followDist = 15;

        /// <summary>
        /// Distance to the target under which the speed is scaled down toward zero.
        /// </summary>
        public float startDistBrakeValue = 5;

        /// <summary>
        /// When false, a forward exit just stops the PNJ car instead of driving it off screen.
        /// </summary>
        public bool carAcceleratesAtEnding = true;
        /// <summary>
        /// Disabling the collider after a forward exit stops the player from re-entering and
        /// restarting the follow.
        /// </summary>
        public bool disableTriggerWhenExitForward = false;

        /// <summary>
        /// These triggers are marked as manually triggered and forced to exit once the PNJ car
        /// leaves the screen after a forward exit.
        /// </summary>
        [Header("Kill trigger at exit")]
        public CarlTriggerBehaviour[] triggersToKill;

        [Header("Sounds")] 
        public bool playSoundOnExit = true;
        public string soundExitName = "SFX/MAIN_GAME/J_CARL_Event_Finished";

        public bool playSoundOnStartMoving = true;

        [Header("Read Only Values")]
        
        public Vector3 targetPos;

        public float trueMoveDir = 1;
        public float distance;

        [SerializeField]
        private bool following = false;
        public bool exitedForward = false;

        private bool init = false;

        /// <summary>
        /// Starts at 3 and grows by 10% each grounded physics step after a forward exit: 3, 3.3,
        /// 3.63, about 7.8 after ten steps.
        /// </summary>
        private float carSpeedAfterExitingTrigger = 3f;
        private WheelJointCarMovement carPnj;
        private WheelJointCarMovement carScript;

        private bool exitSoundPlayed = false;
        private bool followingSoundPlayed = false;

        /// <summary>
        /// +1 when the target lies at or right of the PNJ car, -1 when left, 0 before a player car
        /// is known. Example: player at x 100 with followDist 15 gives target 85, so a PNJ at 80
        /// gets +1 and one at 90 gets -1.
        /// </summary>
        private int Direction
        {
            get
            {
                if (carScript)
                {
                    return (targetPos.x >= carPnj.transform.position.x) ? 1 : -1;
                }

                return 0;
            }
        }

        private void Awake()
        {
            GetComponent<BoxCollider2D>().isTrigger = true;
            following = false;
            targetPos.x = 99999;

            trueMoveDir = followSpeed;
            
            // Without a generator there is no car to drive; Destroy is deferred to the end of the
            // frame, so the null check below is still needed.
            if (generator == null)
            {
                Debug.LogError("PNJ Generator not assigned to follower script. Please, manually assign", this.gameObject);
                Destroy(this);
            }

            // contient un système de subscriber couplé à StartEvent qui permet d'attendre la génération Ok du PNJ 
            if (generator != null)
            {
                generator.AddOnGeneratedActionOrCallIfAlreadyGenerated(SetPNJ);
            }
        }
        
        /// <summary>
        /// Only the exit sound is loaded here; the sounds read from pnjInfo are loaded by
        /// PNJManagerRoadworks.LoadSounds.
        /// </summary>
        public void LoadSounds()
        {
            if (playSoundOnExit)
            {
                SoundManager.LoadSound(soundExitName);
            }
        }

        public void UnloadSounds()
        {
            if (playSoundOnExit)
            {
                SoundManager.UnloadSound(soundExitName);
            }
        }

        public bool KeepSounds()
        {
            return false;
        }

        private void FixedUpdate()
        {
            if (!init)
                return;

            // While digging, neither following nor the exit sequence touches the car; carPnj is
            // non-null here because init is only set once it is found.
            if (carPnj.isDigging)
            {
                return;
            }

            if (following && carScript != null && carPnj != null)
            {
                targetPos = carScript.transform.position;
                targetPos.x -= followDist;

                distance = Mathf.Abs(carPnj.transform.position.x - targetPos.x);
                // Speed comes from distance with the ranges 0..startDistBrakeValue and
                // 0..followSpeed; the cap keeps far targets at followSpeed, and results under 0.1
                // become 0 so the car halts near the target instead of creeping.
                trueMoveDir = Functions.Math.TransformValueInNewRange(distance, 0,
                    startDistBrakeValue, 0, followSpeed);
                trueMoveDir = Mathf.Min(trueMoveDir, followSpeed);
                if (trueMoveDir < 0.1)
                {
                    trueMoveDir = 0;
                }

                carPnj.moveDir = trueMoveDir * Direction;
            }
            else if (!following && exitedForward == true && carScript != null && carPnj != null)
            {
                if (carAcceleratesAtEnding)
                {
                    if (carPnj.isGrounded)
                    {
                        carSpeedAfterExitingTrigger *= 1.1f;
                    }

                    // exitSoundPlayed limits the exit sound and the PNJ's finish sound, 0.5 s
                    // later, to one play.
                    if (playSoundOnExit && !exitSoundPlayed)
                    {
                        SoundManager.PlaySound(soundExitName, true);
                        SoundManager.PlaySoundWithDelay(PNJManagerRoadworks.Instance.pnjInfo.onFinishEventSound,0.5f, true);
                        exitSoundPlayed = true;
                    }
                    
                    // Re-applied every step so the growing speed reaches the car.
                    carPnj.SetAutomaticDrive(true, carSpeedAfterExitingTrigger);

                    // Tested against the spineTransform renderer's bounds; until the car is off
                    // screen this branch repeats each physics step.
                    if (!Functions.ScreenInfo.IsInsideScreen(carPnj.transform, carPnj.spineTransform.GetComponent<Renderer>().bounds, true))
                    {
                        if (triggersToKill.Length > 0)
                        {
                            for (int i = 0; i < triggersToKill.Length; i++)
                            {
                                triggersToKill[i].triggeredManually = true;
                                triggersToKill[i].ExitTrigger(false);
                            }
                        }

                        // The car is registered only if the manager holds none;
                        // SetPNJCarActive(false) then reparents it, zeroes its motion and hides
                        // it.
                        if (!PNJManagerRoadworks.PNJExists())
                        {
                            PNJManagerRoadworks.SetPNJCar(carPnj.gameObject);
                        }
                        PNJManagerRoadworks.SetPNJCarActive(false);
                        Destroy(this);
                    }
                }
                else
                {
                    // Clearing exitedForward makes this stop run once instead of every step.
                    carPnj.SetAutomaticDrive(false, 0);
                    exitedForward = false;
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            if (!init)
                return;

            // A collider counts as the player when its root transform is the player car's, so any
            // child collider of that car qualifies.
            carScript = DataRoadworks.GetCar();

            if (carScript != null && 
                col.transform.root.transform.Equals(DataRoadworks.GetCar().transform))
            {
                if (carPnj == null)
                {
                    Debug.LogError("PNJ is not initialized when car entered the trigger, check why");
                    return;
                }
                if (playSoundOnStartMoving && !followingSoundPlayed)
                {
                    followingSoundPlayed = true;
                    SoundManager.PlaySoundWithDelay(PNJManagerRoadworks.Instance.pnjInfo.onEventActionSound, 1f, true);
                }

                // Direction here still uses the targetPos left by Awake or the last step;
                // FixedUpdate takes over the speed afterwards.
                carPnj.SetAutomaticDrive(true, trueMoveDir * Direction);
                following = true;
            }
        }

        private void OnTriggerExit2D(Collider2D col)
        {
            if (!init || carScript == null)
                return;

            if (carScript != null && col.transform.root.Equals(carScript.transform))
            {
                following = false;
                exitedForward = false;

                // Forward means the player is right of this trigger's position when leaving; with
                // following now false, FixedUpdate runs the exit branch.
                if (carScript.transform.position.x > transform.position.x)
                {
                    exitedForward = true;
                    
                    if (disableTriggerWhenExitForward)
                    {
                        GetComponent<BoxCollider2D>().enabled = false;
                    }
                }

                // Leaving backward stops the PNJ car; a new entry resumes following.
                if (exitedForward == false)
                {
                    carPnj.SetAutomaticDrive(false, 0);
                }
            }
            
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(targetPos, 1.0f);
        }

        private void SetPNJ()
        {
            Debug.Log("assigning PNJ Car");
            // init is set only when the generated object has a WheelJointCarMovement; otherwise
            // this component stays idle.
            carPnj = generator.generatedPNJ.GetComponent<WheelJointCarMovement>();
            if (carPnj)
                init = true;
            else
                Debug.LogError("Car PNJ could not be found, check why");
        }
    }
}
