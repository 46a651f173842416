/*
 * Turns an object into an obstacle that the car's tool wears down one sprite state per counted hit
 * until it is destroyed. A delayed setup coroutine finds the car through the main camera's follow
 * target, and only after it sets init does Update sample the tool's position. Contact callbacks
 * count a hit after enough tool movement between contacts, or after timed continuous contact, and
 * each hit goes through IncrementeState. Passing the last sprite starts destruction, which
 * FinalDestroy finishes from a tween or from a two-second fallback in Update, then clears
 * particles, linked triggers and the event object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ELLEDEX;

namespace CR
{
    public class MultistateObject : MonoBehaviour, ISoundLoader
    {
        /// <summary>
        /// Name sent with the analytics log in FinalDestroy when triggerFirebaseLogObject is set.
        /// </summary>
        public string objectName = string.Empty;
        private FollowCameraCR cameraScript;
        private WheelJointCarMovement carScript;
        public bool isChangingSprite = true;
        private GameObject breakingTool;
        /// <summary>
        /// Seconds of uninterrupted tool contact per state step in chrono mode; the countdown
        /// restarts from this value after each step.
        /// </summary>
        [SerializeField] private float chronoMax = 0.35f;
        [SerializeField] private bool useVelocityToBreak = true;
        /// <summary>
        /// Compared with the scaled average from GetToolDistanceFromLastFrames, not with a raw
        /// world distance; see that method for the scaling.
        /// </summary>
        [SerializeField] private float minDistanceTravelledToBreak = 100;
        [SerializeField] private int lastPositionsLength = 5;
        /// <summary>
        /// Ring buffer of the tool's x position, written every timeToUpdate seconds by Update;
        /// currIndex marks the oldest sample, which is also the next slot to overwrite.
        /// </summary>
        public float[] lastPositions = new float[5];

        /// <summary>
        /// In local-distance mode the tool must have been farther than this from the sprite's
        /// bounds center since the last contact for a new contact to count.
        /// </summary>
        [SerializeField] private float toolDistToBreak = 8.7f;
        /// <summary>
        /// Largest tool-to-sprite distance seen since the last contact; contacts reset it to 0,
        /// Update raises it, and setup places it just past toolDistToBreak.
        /// </summary>
        [SerializeField] private float toolDist = 100;

        [Header("Firebase Log Object")]
        public bool triggerFirebaseLogObject;

        [Header("State Params")]
        public GameObject spriteToAnimate;
        public GameObject backOfRock;

        public Sprite[] spritesArray;
        /// <summary>
        /// Index into spritesArray; the hit that pushes it past the last index starts destruction,
        /// so with 3 sprites and a start of 0 the third counted hit destroys the object.
        /// </summary>
        public int currentState;

        [SerializeField] public bool destroyEventObject = true;
        public bool isEvent;
        public bool hasBeenTouched;
        [Header("Break Params")]
        public LayerMask breakingMask;
        public bool isIncrementingWithChrono;
        [SerializeField] private float toolDistMoyenne;
        [SerializeField] private bool useLocalDistanceToBreak;
        public bool shakeCarlWhileTouchingRocks;
        public bool shakeRockWhenItBreaks;

        [Header("Shake Params")]
        public bool animateDestroy = true;
        public Vector2 colShakeRandomRange = new Vector2(-6.0f, 6.0f);
        public float shakeMultiplyValue = 1.2f;
        public bool shakeRockWhenItExplodes = true;
        public Vector2 destroyShakeRandomRange = new Vector2(10.0f, 20.0f);
        public float explodeScaleFactor = 0.8f;
        public GameObject touchParticles;
        public GameObject destroyParticles;
        public Transform destroyParticlesPosition;

        public string[] onImpactSounds;
        public string[] onFinalExplosionSounds;
        [Header("Sounds")]
        public float volume = 1.0f;
        public bool playEventFinishSound;
        public string eventFinishSoundName = "SFX/MAIN_GAME/J_CARL_Event_Finished";

        [Header("Other")]
        public Transform triggerToKill;
        public CarlTriggerBehaviour triggerToKill2;
        public PNJMoveTrigger triggerPNJMovementOnEnded;
        public bool stopToolAnim = true;

        private SpriteRenderer spriteRend;
        /// <summary>
        /// Set once destruction starts; it makes both IsAuthorisedTool overloads reject every
        /// further contact.
        /// </summary>
        private bool endDisable;
        private int currIndex;
        private float chronoCurrent;
        private Vector3 startScale;

        /// <summary>
        /// Cleared by Impact and set again in Update once the tool is more than 1 unit from
        /// lastImpactPos, so a further hit needs the tool to move away first.
        /// </summary>
        private bool autorizeImpact = true;
        private Vector3 lastImpactPos;
        private CarEventTrigger trigEvent;
        /// <summary>
        /// Touch and destroy particle instances; FinalDestroy defers to DestroyParticles whenever
        /// this list is not empty.
        /// </summary>
        private List<GameObject> particles = new List<GameObject>();

        /// <summary>
        /// Shared by the sampling interval and by the two-second destruction countdown in Update.
        /// </summary>
        private float timer;
        private float timeToUpdate = 0.05f;

        private Vector3 colPosition;

        private float soundTimer = 1;

        private LTDescr carlTween;

        private bool firstCollisionDone;
        private bool init;
        /// <summary>
        /// True between the last state step and FinalDestroy; it switches Update to its countdown
        /// branch.
        /// </summary>
        private bool destroying = false;

        /// <summary>
        /// Defaults spriteToAnimate to this object and defers the rest of setup to TempStart, while
        /// sounds load at once.
        /// </summary>
        private void Start()
        {
            if (this.spriteToAnimate == null)
            {
                this.spriteToAnimate = this.gameObject;
            }
            StartCoroutine(TempStart());

            LoadSounds();
        }

        private IEnumerator TempStart()
        {
            // Everything below runs after this delay, and until init is set at the end Update
            // returns immediately; the camera lookup expects a main camera to exist.
            yield return new WaitForSeconds(0.27f);
            this.spriteRend = this.spriteToAnimate.GetComponent<SpriteRenderer>();

            this.trigEvent = this.GetComponentInParent<CarEventTrigger>();

            this.cameraScript = Camera.main.GetComponent<FollowCameraCR>();
            // With velocity breaking, the ring buffer is resized to lastPositionsLength.
            if (this.useVelocityToBreak) { this.lastPositions = new float[lastPositionsLength]; }
            // Without a followed car, carScript and breakingTool stay null and Update returns
            // early on every frame.
            if (this.cameraScript != null && this.cameraScript.target != null)
            {
                this.carScript = this.cameraScript.target.GetComponent<WheelJointCarMovement>();

                if (this.carScript != null)
                {
                    this.breakingTool = this.carScript.toolTransform.gameObject;
                    if (this.breakingTool != null) { this.lastImpactPos = this.breakingTool.transform.position; }
                }
            }

            if (this.isChangingSprite)
            {
                // currentState must already be a valid index into spritesArray when sprite
                // changing is on.
                this.spriteRend.sprite = this.spritesArray[this.currentState];
            }

            this.startScale = this.spriteToAnimate.transform.localScale;
            this.chronoCurrent = this.chronoMax;
            this.init = true;

            // Starting just above the threshold lets Touched pass on the first contact in
            // local-distance mode, before Update has sampled anything.
            toolDist = toolDistToBreak + 0.1f;
        }

        private void Update()
        {
            if (!this.init) { return; }
            if (!destroying)
            {
                if (this.isIncrementingWithChrono)
                {
                    this.soundTimer += Time.deltaTime;
                    this.soundTimer = Mathf.Clamp(this.soundTimer, 0, 10);
                }
                // Once the tool has moved beyond the break distance, the event is told the rock is
                // no longer touched; OnCollisionEnter2D sets the flag back.
                if (toolDist > toolDistToBreak && this.trigEvent != null)
                {
                    this.trigEvent.rockTouched = false;
                }
                // Sampling and impact re-arming only run while the car's current event is this
                // object's event; the destruction countdown skips this check.
                if (!carScript || carScript.currentEvent == null || !carScript.currentEvent.Equals(trigEvent)) { return; }
            }

            var dist = this.breakingTool != null ? Vector3.Distance(this.breakingTool.transform.position, this.lastImpactPos) : 0f;
            // Re-arms impacts after Impact disarmed them, once the tool is more than 1 unit from
            // where the last counted hit happened.
            if (this.breakingTool != null && carScript.currentEvent && dist > 1.0f) { this.autorizeImpact = true; }

            // Fallback that finishes destruction two seconds after it starts, if FinalDestroy has
            // not already cleared destroying; timer keeps whatever value sampling left in it.
            if (destroying)
            {
                timer += Time.deltaTime;
                if (timer > 2)
                {
                    timer = 0;
                    if (carScript != null && carScript.currentEvent != null && isEvent) { carScript.currentEvent.ToolInitiateStop(); }
                    FinalDestroy();
                    destroying = false;
                }
                return;
            }


            timer += Time.deltaTime;
            Debug.DrawLine(breakingTool.transform.position, spriteRend.bounds.center, Color.cyan);

            // Every timeToUpdate seconds (0.05 by default, about 20 samples a second) toolDist
            // keeps its maximum and the tool's x joins the ring buffer, wrapping to slot 0 after
            // the last slot.
            if (this.trigEvent != null && this.trigEvent.eventEnabled && timer > timeToUpdate)
            {
                toolDist = Mathf.Max(Vector3.Distance(this.breakingTool.transform.position, spriteRend.bounds.center), toolDist);
                if (this.lastPositions.Length > 0)
                {
                    this.lastPositions[this.currIndex] = this.breakingTool.transform.position.x;
                    this.currIndex++;
                    if (this.currIndex > this.lastPositions.Length - 1)
                    {
                        this.currIndex = 0;
                    }
                }
                timer = 0;
            }
        }

        /// <summary>
        /// Handles a fresh contact: it starts the pin tool animation and, once per contact cycle,
        /// an endless ping-pong tilt of the car's spine by 3 degrees, then asks Touched whether the
        /// contact counts as a hit.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D col)
        {
            if (IsAuthorisedTool(col))
            {
                if (this.carScript.isPlayer && this.carScript.toolTransform.name.Contains("pin"))
                {
                    this.carScript.SetForeuseToolAnimation(true);
                }

                if (this.shakeCarlWhileTouchingRocks && !firstCollisionDone)
                {
                    // The tilt only starts when the contacting collider belongs to the car itself,
                    // but firstCollisionDone is set either way until ResetFirstCollision clears
                    // it.
                    if (carScript && col.transform.root.gameObject.Equals(carScript.gameObject))
                    {
                        "starting carl shaking".Log();
                        carlTween = Tween.Launch(LeanTween.rotateZ(carScript.spineTransform.gameObject,
                                                           carScript.spineTransform.localEulerAngles.z - 3.0f, 0.03f)
                            .setEaseInOutCirc().setRepeat(-1).setLoopPingPong());
                    }
                    firstCollisionDone = true;
                }

                // Keeps the first contact point for particle placement, or the object's own
                // position when no contact is reported.
                this.colPosition = col != null && col.contacts != null && col.contacts.Length > 0
                    ? (Vector3)col.contacts[0].point
                    : this.transform.position;

                // With neither mode set, contacts here never count as hits; only the Stay handlers
                // in chrono mode advance the state.
                if (this.useVelocityToBreak || this.useLocalDistanceToBreak)
                {
                    if (this.useVelocityToBreak)
                    {
                        this.toolDistMoyenne = this.GetToolDistanceFromLastFrames();
                    }
                    if (Touched())
                    {
                        this.Impact(col.gameObject);
                    }

                    // Every contact in these modes resets toolDist, so in local-distance mode the
                    // next hit needs the tool to back off again.
                    toolDist = 0.0f;
                }

                if (this.trigEvent != null)
                {
                    this.trigEvent.rockTouched = true;
                }
            }
        }

        /// <summary>
        /// Trigger counterpart of OnCollisionEnter2D with the same steps, except that the hit
        /// position is the collider's transform position and rockTouched is not set.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D col)
        {
            if (IsAuthorisedTool(col))
            {
                if (this.carScript.isPlayer && this.carScript.toolTransform.name.Contains("pin"))
                {
                    this.carScript.SetForeuseToolAnimation(true);
                }
                if (this.shakeCarlWhileTouchingRocks && !firstCollisionDone)
                {
                    if (carScript && col.transform.root.gameObject.Equals(carScript.gameObject))
                    {
                        "starting carl shaking".Log();
                        carlTween = Tween.Launch(LeanTween.rotateZ(carScript.spineTransform.gameObject,
                                                       carScript.spineTransform.localEulerAngles.z - 3.0f, 0.03f)
                             .setEaseInOutCirc().setRepeat(-1).setLoopPingPong());
                    }
                    firstCollisionDone = true;
                }
                this.colPosition = col.transform.position;

                if (this.useVelocityToBreak || this.useLocalDistanceToBreak)
                {
                    if (this.useVelocityToBreak)
                    {
                        this.toolDistMoyenne = this.GetToolDistanceFromLastFrames();
                    }
                    if (Touched())
                    {
                        this.Impact(col.gameObject);
                    }

                    toolDist = 0.0f;
                }
            }
        }

        /// <summary>
        /// In chrono mode this counts one state step for every chronoMax seconds the tool stays
        /// inside; with chronoMax 0.35, a contact held for 1 second gives two steps, at about 0.35
        /// and 0.70 seconds.
        /// </summary>
        private void OnTriggerStay2D(Collider2D col)
        {
            if (IsAuthorisedTool(col) && this.isIncrementingWithChrono)
            {
                this.chronoCurrent -= Time.deltaTime;
                if (this.chronoCurrent < 0)
                {
                    try
                    {
                        // Places the particles 1 unit right of the car's tool when the collider's
                        // root has WheelJointCarMovement; if that lookup throws, the collider's
                        // own position is used.
                        this.colPosition = col.transform.root.GetComponent<WheelJointCarMovement>().toolTransform.position;
                        colPosition.x += 1;
                    }
                    catch
                    {
                        this.colPosition = col.transform.position;
                    }

                    this.IncrementeState();
                    this.chronoCurrent = this.chronoMax;
                }
            }
        }

        /// <summary>
        /// Same chrono stepping as OnTriggerStay2D, leaving colPosition at the point stored on the
        /// last entry.
        /// </summary>
        private void OnCollisionStay2D(Collision2D col)
        {
            if (IsAuthorisedTool(col) && this.isIncrementingWithChrono)
            {
                this.chronoCurrent -= Time.deltaTime;
                if (this.chronoCurrent < 0)
                {
                    this.IncrementeState();
                    this.chronoCurrent = this.chronoMax;
                }
            }
        }

        /// <summary>
        /// Turns the pin tool animation off right away, and clears hasBeenTouched when Touched
        /// currently passes.
        /// </summary>
        private void OnCollisionExit2D(Collision2D col)
        {
            if (this.IsAuthorisedTool(col))
            {
                if (this.carScript.isPlayer && this.carScript.toolTransform.name.Contains("pin"))
                {
                    this.carScript.SetForeuseToolAnimation(false);
                }
                if (Touched()) { this.hasBeenTouched = false; }
            }
        }

        /// <summary>
        /// Stops the pin tool animation half a second after the tool leaves, when stopToolAnim is
        /// set.
        /// </summary>
        private void OnTriggerExit2D(Collider2D col)
        {
            if (this.IsAuthorisedTool(col))
            {
                Debug.Log("ha entered here1");
                if (stopToolAnim && this.carScript.isPlayer && this.carScript.toolTransform.name.Contains("pin"))
                {
                    Debug.Log("ha entered here2");
                    Invoke("StopToolAnim", 0.5f);
                }
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.gray;
            Gizmos.DrawSphere(colPosition, 0.5f);
        }

        /// <summary>
        /// Advances the object one state: it plays a random impact sound and spawns a touch
        /// particle at colPosition, then either shows the next sprite with an optional shake or,
        /// past the last sprite, starts destruction.
        /// </summary>
        public void IncrementeState()
        {
            if (this.onImpactSounds.Length > 0)
            {
                SoundManager.PlayRandomSound(this.onImpactSounds).SetVolume(this.volume);
            }
            if (this.touchParticles != null)
            {
                var particle = GameObject.Instantiate(this.touchParticles);
                particle.transform.position = this.colPosition;

                particles.Add(particle);
            }
            this.currentState++;
            if (this.currentState <= this.spritesArray.Length - 1)
            {
                if (this.isChangingSprite)
                {
                    this.spriteRend.sprite = this.spritesArray[this.currentState];
                }
                if (this.shakeRockWhenItBreaks)
                {
                    Tween.Launch(LeanTween.scale(this.spriteToAnimate, this.startScale * this.shakeMultiplyValue, 0.1f)
                        .setEaseInOutCirc().setRepeat(2).setLoopPingPong());
                    // A random tilt is drawn in colShakeRandomRange and small ones are tripled:
                    // 1.5 becomes 4.5 and -0.5 becomes -1.5, while 5 stays 5.
                    var t = Random.Range(this.colShakeRandomRange.x, this.colShakeRandomRange.y);
                    if (Mathf.Abs(t) < 2.0f) { t *= 3.0f; }
                    var eulerRotationValue = this.transform.eulerAngles.z;
                    Tween.Launch(LeanTween.rotateZ(this.spriteToAnimate, eulerRotationValue + t, 0.03f)
                                     .setEaseInOutCirc().setRepeat(4).setLoopPingPong());
                }
            }
            else
            {
                // endDisable blocks further contacts and destroying hands control to Update's
                // countdown; the current event is marked finished only for event objects.
                endDisable = true;
                destroying = true;
                if (isEvent && carScript.currentEvent != null) { carScript.currentEvent.isFinished = true; }
                // StartDestroy runs the animated teardown; otherwise DestroyObject is invoked by
                // name after 0.5 seconds.
                if (animateDestroy) { StartDestroy(); }
                else { Invoke("DestroyObject", 0.5f); }
            }
        }

        /// <summary>
        /// Cancels the spine tilt started on first contact, falling back to a direct LeanTween
        /// cancel whenever the Tween helper reports no cancel, then zeroes the spine rotation and
        /// re-allows shaking 0.3 seconds later.
        /// </summary>
        public void StopShaking()
        {
            "called stop shaking".Log();
            if (!Tween.CancelTween(carScript.spineTransform.gameObject, TweenAction.ROTATE_Z)) { LeanTween.cancel(carScript.spineTransform.gameObject); }
            if (carlTween != null && !Tween.CancelTween(carScript.spineTransform.gameObject, carlTween.id)) { LeanTween.cancel(carlTween.id); }
            carScript.spineTransform.localEulerAngles = Constants.Vectors.Zero;
            Invoke("ResetFirstCollision", 0.3f);
        }

        /// <summary>
        /// Preloads the impact and explosion sounds, and the finish sound only when
        /// playEventFinishSound is set; UnloadSounds mirrors the same set.
        /// </summary>
        public void LoadSounds()
        {
            SoundManager.LoadSounds(this.onImpactSounds);
            SoundManager.LoadSounds(this.onFinalExplosionSounds);
            if (this.playEventFinishSound) SoundManager.LoadSound(this.eventFinishSoundName);
        }

        public void UnloadSounds()
        {
            SoundManager.UnloadSounds(this.onImpactSounds);
            SoundManager.UnloadSounds(onFinalExplosionSounds);
            if (this.playEventFinishSound) SoundManager.UnloadSound(this.eventFinishSoundName);
        }

        public bool KeepSounds()
        {
            return false;
        }

        /// <summary>
        /// Records a counted hit: it advances the state, stores the tool position that Update
        /// measures the 1-unit re-arm distance from, and blocks new impacts until then.
        /// </summary>
        private void Impact(GameObject col)
        {
            this.IncrementeState();
            this.lastImpactPos = this.breakingTool.transform.position;
            this.autorizeImpact = false;
            this.hasBeenTouched = true;
        }

        /// <summary>
        /// Walks the ring buffer from the oldest sample at currIndex to the newest, summing the len
        /// - 1 gaps between neighbouring x values, each rounded to a whole number, then multiplies
        /// by 100 and divides by the buffer length in integer arithmetic. With 5 samples 0, 1.2,
        /// 2.6, 4.0, 5.4 from currIndex 0, each gap rounds to 1, giving 4 * 100 / 5 = 80, which
        /// does not exceed the default minimum of 100.
        /// </summary>
        private float GetToolDistanceFromLastFrames()
        {
            var averageDist = 0;
            var len = lastPositions.Length;
            for (var i = 0; i < len - 1; i++)
            {
                var currVal = lastPositions[(currIndex + i) % len];
                var nextVal = lastPositions[(currIndex + i + 1) % len];
                averageDist += Mathf.RoundToInt(Mathf.Abs(currVal - nextVal));
            }

            averageDist *= 100;
            averageDist /= lastPositions.Length;
            return averageDist;
        }

        /// <summary>
        /// A contact is authorised only on a breaking-mask layer, before destruction starts and
        /// while impacts are armed; the Collider2D overload below repeats the same test on the
        /// collider's own layer.
        /// </summary>
        private bool IsAuthorisedTool(Collision2D col)
        {
            // True only when the layer's bit is already in the mask: for layer 8, OR-ing 256
            // leaves the mask unchanged exactly when bit 8 is set.
            var isBreakingLayer = this.breakingMask == (this.breakingMask | (1 << col.collider.gameObject.layer));
            var endDesable = !this.endDisable;
            var isAuthorisedToImpact = this.autorizeImpact;
            return isBreakingLayer && endDesable && isAuthorisedToImpact;
        }

        private bool IsAuthorisedTool(Collider2D col)
        {
            var isBreakingLayer = this.breakingMask == (this.breakingMask | (1 << col.gameObject.layer));
            var endDesable = !this.endDisable;
            var isAuthorisedToImpact = this.autorizeImpact;
            return isBreakingLayer && endDesable && isAuthorisedToImpact;
        }

        /// <summary>
        /// Velocity mode compares the scaled average movement with minDistanceTravelledToBreak, and
        /// local-distance mode compares the largest distance since the last contact with
        /// toolDistToBreak; with neither mode it always passes.
        /// </summary>
        private bool Touched()
        {
            return this.useVelocityToBreak
                ? toolDistMoyenne > this.minDistanceTravelledToBreak
                : this.useLocalDistanceToBreak ? toolDist > toolDistToBreak
                : true;
        }

        /// <summary>
        /// The guard makes a second call a no-op, because destroying is cleared at the end. This
        /// logs analytics, stops the tool animation unless the car is digging, force-exits the
        /// linked triggers, calls TriggerMove on triggerPNJMovementOnEnded and spawns destroy
        /// particles.
        /// </summary>
        private void FinalDestroy()
        {
            if (!destroying) { return; }

            if (triggerFirebaseLogObject) { Managers.GaManagerRoadworks.LogSelectedObject("road", objectName); }
            if (!carScript.isDigging)
            { StopToolAnim(); }

            if (triggerToKill != null)
            {
                triggerToKill.GetComponent<CarlTriggerBehaviour>().triggeredManually = true;
                triggerToKill.GetComponent<CarlTriggerBehaviour>().ExitTrigger(false);
            }

            if (triggerToKill2 != null)
            {
                triggerToKill2.triggeredManually = true;
                triggerToKill2.ExitTrigger(false);
            }

            if (triggerPNJMovementOnEnded != null) { triggerPNJMovementOnEnded.TriggerMove(); }

            if (destroyParticles != null)
            {
                var particle = GameObject.Instantiate(this.destroyParticles);
                if (destroyParticlesPosition == null) { destroyParticlesPosition = this.transform; }
                var pos = destroyParticlesPosition.position;
                // Destroy particles sit at z = -1 and are unparented from the object that is about
                // to go.
                pos.z = -1;
                particle.transform.position = pos;
                particle.transform.parent = null;
                particles.Add(particle);
            }

            // Without any tracked particles the object goes at once; touch particles count too, so
            // with any of them the renderers are hidden and DestroyParticles removes everything 5
            // seconds later.
            if (this.particles == null || particles.Count <= 0)
            {
                if (this.onFinalExplosionSounds.Length > 0)
                {
                    var sound = SoundManager.PlayRandomSound(this.onFinalExplosionSounds);
                    if (sound != null) { sound.SetVolume(this.volume); }
                }
                if (this.trigEvent != null && destroyEventObject)
                {
                    // Both branches expect at least one child; with destroyEventObject the whole
                    // event object goes, otherwise only this object.
                    Destroy(this.transform.GetChild(0).gameObject);
                    Destroy(this.trigEvent.gameObject);
                }
                else
                {
                    Destroy(this.transform.GetChild(0).gameObject);
                    Destroy(this.transform.gameObject);
                }
            }
            else
            {
                if (this.onFinalExplosionSounds.Length > 0)
                {
                    var sound = SoundManager.PlayRandomSound(this.onFinalExplosionSounds);
                    if (sound != null) { sound.SetVolume(this.volume); }
                }
                spriteToAnimate.GetComponent<Renderer>().enabled = false;
                if (backOfRock)
                {
                    backOfRock.GetComponent<Renderer>().enabled = false;
                }
                Invoke("DestroyParticles", 5);
            }

            destroying = false;
        }

        /// <summary>
        /// Stops car shaking and hides any Spine skeleton child. With animateDestroy it removes the
        /// collider, tells an event tool to stop and runs a shrink and tilt tween, handing
        /// FinalDestroy to Tween.Launch with the tilt. When shakeRockWhenItExplodes is off, nothing
        /// here calls FinalDestroy and the two-second countdown in Update completes it.
        /// </summary>
        private void StartDestroy()
        {
            if (this.shakeCarlWhileTouchingRocks) { StopShaking(); }


            var t = GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
            if (t)
            {
                t.GetComponent<MeshRenderer>().enabled = false;
                t.enabled = false;
            }

            if (animateDestroy)
            {
                Destroy(GetComponent<Collider2D>());

                // Explosion tilt angle drawn from destroyShakeRandomRange, 10 to 20 degrees by
                // default.
                var t2 = Random.Range(this.destroyShakeRandomRange.x, this.destroyShakeRandomRange.y);
                if (isEvent) { carScript.currentEvent.ToolInitiateStop(); }

                if (this.shakeRockWhenItExplodes)
                {
                    Tween.Launch(LeanTween.scale(this.spriteToAnimate, this.startScale * explodeScaleFactor, 0.4f)
                        .setEaseInOutCirc());
                    var eulerRotationValue = this.transform.eulerAngles.z;
                    Tween.Launch(LeanTween.rotateZ(this.spriteToAnimate, eulerRotationValue + t2, 0.05f).setEaseInOutCirc().setRepeat(8).setLoopPingPong(), FinalDestroy);
                }
            }
            else
            {
                if (isEvent) { carScript.currentEvent.ToolInitiateStop(); }
                FinalDestroy();
            }
        }

        /// <summary>
        /// Deferred end of FinalDestroy: it destroys each tracked particle, then the event object
        /// or this object, matching the immediate branch there.
        /// </summary>
        private void DestroyParticles()
        {
            if (this.particles == null || particles.Count <= 0) { return; }
            for (var i = 0; i < particles.Count; i++)
            {
                Destroy(particles[i]);
            }

            particles.Clear();
            if (this.trigEvent != null && destroyEventObject)
            {
                Destroy(this.trigEvent.gameObject);
            }
            else
            {
                Destroy(this.transform.gameObject);
            }
        }

        /// <summary>
        /// Lets the next first contact start the spine tilt again; it is invoked 0.3 seconds after
        /// StopShaking.
        /// </summary>
        private void ResetFirstCollision()
        {
            firstCollisionDone = false;
            carScript.spineTransform.localEulerAngles = Constants.Vectors.Zero;
        }

        /// <summary>
        /// Shared by FinalDestroy and the delayed exit in OnTriggerExit2D; only the player's pin
        /// tool has its animation switched.
        /// </summary>
        private void StopToolAnim()
        {
            if (carScript.isPlayer && carScript.toolTransform.name.Contains("pin"))
            {
                carScript.SetForeuseToolAnimation(false);
            }
        }
    }
}
