/*
 * A breakable object that steps through a sprite array each time an allowed tool hits it, then
 * shakes, spawns particles and removes itself or its parent event once the last sprite is passed.
 * Start loads the sounds and starts TempStart, which after a short wait finds the car through the
 * main camera's FollowCamera target and sets init. Update samples the tool position into a ring
 * buffer. The enter handlers use those samples to decide whether a hit counts, and the stay
 * handlers count down a timer between hits. When the state runs past the array, IncrementeState
 * sets destroying and starts StartDestroy, which leads to FinalDestroy. Update also calls
 * FinalDestroy once destroying has been set for about two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvraLio.Functions;


public class MultistateObject : MonoBehaviour
{
    /// <summary>
    /// Main camera's FollowCamera. It is read only in TempStart, to reach the car it follows.
    /// </summary>
    FollowCamera cameraScript;
    /// <summary>
    /// The car the camera follows. Update does no sampling unless this car's currentEvent equals
    /// trigEvent.
    /// </summary>
    WheelJointCarMovement carScript;

    /// <summary>
    /// When true, FinalDestroy logs objectName with FirebaseManager under "road".
    /// </summary>
    [Header("Firebase Log Object")]
    public bool triggerFirebaseLogObject;

    public string objectName = string.Empty;

    /// <summary>
    /// Sprite qu'on anime
    /// </summary>
    [Header("State Params")]
    public GameObject spriteToAnimate;

    /// <summary>
    /// Parametre optionnel pour l'ombre de l'événement
    /// </summary>
    public GameObject backOfRock;
    /// <summary>
    /// Toutes les images
    /// </summary>
    public Sprite[] spritesArray;
    /// <summary>
    /// Index de l'image courante
    /// </summary>
    public int currentState = 0;

    /// <summary>
    /// C comme dans étape actuelle
    /// </summary>
    private int currIndex = 0;

    /// <summary>
    /// When false, states still advance and the end still triggers, but the displayed sprite is
    /// never swapped.
    /// </summary>
    public bool isChangingSprite = true;

    /// <summary>
    /// Est-ce un événement
    /// </summary>
    public bool isEvent = false;

    /// <summary>
    /// Set by Impact. OnCollisionExit2D clears it only if Touched() still holds at exit.
    /// </summary>
    public bool hasBeenTouched = false;

    /// <summary>
    /// Référence au sprite rénderer
    /// </summary>
    SpriteRenderer spriteRend;

    /// <summary>
    /// IsAuthorisedTool accepts a collider only if its layer bit is set in this mask.
    /// </summary>
    [Header("Break Params")]
    /// <summary>
    /// Le masque des outils faisant partie des éléments qui brisent le caillou
    /// </summary>
    public LayerMask breakingMask;

    /// <summary>
    /// Si à true, l'état de l'image s'incrémente avec cette variable
    /// </summary>
    public bool isIncrementingWithChrono = false;

    /// <summary>
    /// Countdown for the stay handlers. It starts at chronoMax, loses Time.deltaTime per stay call,
    /// and advances one state when it drops below zero. With 0.35 this is about one state per 0.35
    /// s of continuous contact.
    /// </summary>
    float chronoCurrent = 0f;
    [SerializeField]
    float chronoMax = 0.35f;

    /// <summary>
    /// Scale captured in TempStart. Both shake tweens scale relative to it, so repeated shakes
    /// don't compound.
    /// </summary>
    Vector3 startScale;

    /// <summary>
    /// Toutes les particules actuellement dans la scène 
    /// </summary>
    List<GameObject> particles = new List<GameObject>();

    #region To clean
    /// <summary>
    /// La position du dernier impact avec la caillasse
    /// </summary>
    Vector3 lastImpactPos = new Vector3();

    /// <summary>
    /// L'objet contenant le trigger de l'événement
    /// </summary>
    CarEventTrigger trigEvent;

    /// <summary>
    /// Si la déclaration OnCollisionEnter vérifie que le layer est approprié ou pas
    /// </summary>
    bool authorizeImpact = true;

    /// <summary>
    /// La position du du dernier impact avec la caillasse
    /// </summary>
    Vector3 colPosition = new Vector3();

    #endregion
    /// <summary>
    /// Average travel returned by GetToolDistanceFromLastFrames. Touched compares it with
    /// minDistanceTravelledToBreak.
    /// </summary>
    [SerializeField]
    float toolDistMoyenne = 0f;

    /// <summary>
    /// L'objet de rendu de l'outil de bris de caillou
    /// </summary>
    GameObject breakingTool;

    /// <summary>
    /// Si a true, la voiture tremble lorsqu'elle est en collision avec la caillasse
    /// </summary>
    public bool shakeCarlWhileTouchingRocks = false;
    /// <summary>
    /// Handle of the looping car spine rotation started on first contact. StopShaking cancels it.
    /// </summary>
    LTDescr carlTween = null;
    /// <summary>
    /// A true effectue le shake 1 fois for   est-il en collision avec le collider
    /// </summary>
    bool firstCollisionDone = false;


    /// <summary>
    /// False until TempStart finishes. Update returns immediately before that.
    /// </summary>
    bool init = false;

    /// <summary>
    /// Touched looks at this only when useVelocityToBreak is false.
    /// </summary>
    [SerializeField]
    bool useLocalDistanceToBreak = false;
    [SerializeField]
    float toolDistToBreak = 8.7f;
    /// <summary>
    /// Largest tool-to-sprite-centre distance sampled since the last enter, reset to 0 on each
    /// enter. TempStart sets it to toolDistToBreak + 0.1 (8.8 with the default 8.7), so the first
    /// contact passes the local-distance check.
    /// </summary>
    [SerializeField]
    float toolDist = 100;
    /// <summary>
    /// sound stuff jsp lol
    /// </summary>
    float soundTimer = 1f;
    /// <summary>
    /// Timer pour permettre de gérer la distance prise par l'outil le long du caillou durant les dernière frames
    /// </summary>
    float timer = 0;
    /// <summary>
    /// Le timer bouge à quel vitesse
    /// </summary>
    float timeToUpdate = 0.05f;

    /// <summary>
    /// When true, TempStart resizes lastPositions to lastPositionsLength, and each enter recomputes
    /// toolDistMoyenne.
    /// </summary>
    [SerializeField]
    private bool useVelocityToBreak = true;
    [SerializeField]
    private float minDistanceTravelledToBreak = 100;
    [SerializeField]
    private int lastPositionsLength = 5;
    /// <summary>
    /// Ring buffer of tool x positions written by Update. currIndex is the next slot to write,
    /// which is also the oldest sample.
    /// </summary>
    public float[] lastPositions = new float[5];

    /// <summary>
    /// Spawned at colPosition on every state change and tracked in the particles list.
    /// </summary>
    public GameObject touchParticles;
    public GameObject destroyParticles;
    /// <summary>
    /// If left empty, FinalDestroy falls back to this object's own transform.
    /// </summary>
    public Transform destroyParticlesPosition;

    /// <summary>
    /// FinalDestroy marks this CarlTriggerBehaviour as manually triggered and calls
    /// ExitTrigger(false).
    /// </summary>
    [Header("Other")]
    public Transform triggerToKill;
    public CarlTriggerBehaviour triggerToKill2;

    /// <summary>
    /// FinalDestroy calls TriggerMove on it, so the linked NPC car starts driving when this object
    /// breaks.
    /// </summary>
    public PNJMoveTrigger triggerPNJMovementOnEnded;

    /// <summary>
    /// When true and a parent CarEventTrigger exists, destruction removes the trigger's GameObject
    /// instead of this one.
    /// </summary>
    [SerializeField]
    public bool destroyEventObject = true;

    #region shake params



    /// <summary>
    /// True: StartDestroy runs immediately, removes the collider and plays the explode tween.
    /// False: StartDestroy runs after 0.5 s and calls FinalDestroy directly.
    /// </summary>
    [Header("Shake Params")]
    public bool animateDestroy = true;

    /// <summary>
    /// Range for the random rotation on each state change. Magnitudes below 2 are tripled in
    /// IncrementeState.
    /// </summary>
    public Vector2 colShakeRandomRange = new Vector2(-6, 6);
    public float shakeMultiplyValue = 1.2f;
    public bool shakeRockWhenItBreaks = false;

    /// <summary>
    /// If false while animateDestroy is true, no tween calls FinalDestroy, so Update's two-second
    /// destroying countdown does.
    /// </summary>
    public bool shakeRockWhenItExplodes = true;
    public Vector2 destroyShakeRandomRange = new Vector2(10, 20);
    public float explodeScaleFactor = 0.8f;
    #endregion

    [Header("Sounds")]
    public float volume = 1f;

    /// <summary>
    /// One entry is picked at random and played on each state change.
    /// </summary>
    public string[] onImpactSounds;
    public string[] onFinalExplosionSounds;
    public string eventFinishSoundName = "SFX/MAIN_GAME/J_CARL_Event_Finished";
    public bool playEventFinishSound = false;

    public bool stopToolAnim = true;

    /// <summary>
    /// Set when the last state is passed. From then on IsAuthorisedTool rejects every contact.
    /// </summary>
    bool endDisable = false;

    private void Start()
    {
        // With no sprite object assigned, this GameObject's own renderer is animated.
        if (spriteToAnimate == null)
        {
            spriteToAnimate = this.gameObject;
        }

        // The lookups run after a 0.27 s wait. Update stays inert until init is set at the end of
        // TempStart.
        StartCoroutine(TempStart());


        LoadSounds();
    }


    IEnumerator TempStart()
    {
        yield return new WaitForSeconds(0.27f);

        spriteRend = spriteToAnimate.GetComponent<SpriteRenderer>();
        trigEvent = GetComponentInParent<CarEventTrigger>();

        cameraScript = Camera.main.GetComponent<FollowCamera>();

        if (useVelocityToBreak)
        {
            // Replaces the five-slot default so the ring buffer length matches
            // lastPositionsLength.
            lastPositions = new float[lastPositionsLength];
        }


        // Each link in camera, target, car and tool is checked. A missing link leaves carScript or
        // breakingTool unset.
        if (cameraScript != null)
        {
            if (cameraScript.target != null)
            {
                carScript = cameraScript.target.GetComponent<WheelJointCarMovement>();

                if (carScript != null)
                {
                    breakingTool = carScript.toolTransform.gameObject;


                    if (breakingTool != null)
                    {
                        // Starts the impact anchor at the tool, so Update re-enables impacts only
                        // after the tool moves more than one unit away.
                        lastImpactPos = breakingTool.transform.position;
                    }

                }
            }
        }


        if (isChangingSprite)
        {
            // Shows the sprite for the initial currentState.
            spriteRend.sprite = spritesArray[currentState];

        }

        startScale = spriteToAnimate.transform.localScale;

        chronoCurrent = chronoMax;

        init = true;
        // Uses the final toolDistToBreak value, after serialized overrides.
        toolDist = toolDistToBreak + 0.1f;
    }

    private void Update()
    {
        if (!init)
            return;

        // Until destroying is set, the rest of Update runs only while the car's current event is
        // this object's trigger. Once destroying is set, that gate is skipped so the end countdown
        // can proceed.
        if (!destroying)
        {
            if (isIncrementingWithChrono)
            {
                soundTimer += Time.deltaTime;
                soundTimer = Mathf.Clamp(soundTimer, 0, 10);
            }

            /// met la variable isTouched à false pour pas que les événements enclenches en revenant en arrière
            if (toolDist > toolDistToBreak)
            {
                // Clears the event's touched flag once the tool has been sampled farther than the
                // break distance.
                if (trigEvent != null)
                {
                    trigEvent.rockTouched = false;
                }
            }


            /// Au lieu de waitforsec()
            if (!carScript || carScript.currentEvent == null || !carScript.currentEvent.Equals(trigEvent))
            {
                return;
            }

        }


        // Distance from the tool to where the last counted impact happened. Impact clears
        // authorizeImpact, and it is restored only when this exceeds 1.
        float dist = breakingTool != null ? Vector3.Distance(breakingTool.transform.position, lastImpactPos) : 0f;
        if (breakingTool != null && carScript.currentEvent && dist > 1)
        {
            authorizeImpact = true;
        }


        if (destroying)
        {
            // timer is shared with the sampling interval, so the two-second wait starts from
            // whatever value it last had.
            timer += Time.deltaTime;
            if (timer > 2)
            {
                timer = 0;
                if (carScript != null && carScript.currentEvent != null && isEvent)
                {
                    // Only event objects tell the car's current event to stop its tool.
                    carScript.currentEvent.ToolInitiateStop();
                }


                FinalDestroy();
                // FinalDestroy already clears the flag. Clearing it again here keeps this branch
                // from repeating.
                destroying = false;
            }

            return;
        }
        else
        {
            // Accumulates toward timeToUpdate, the sampling period of 0.05 s.
            timer += Time.deltaTime;
        }

        Debug.DrawLine(breakingTool.transform.position, spriteRend.bounds.center, Color.cyan);
        if (trigEvent != null && trigEvent.eventEnabled)
        {
            /// calcul de la distance pour déterminer si la caillasse est touchée ou pas
            if (timer > timeToUpdate)
            {
                // Keeps the maximum since the last enter handler reset it to 0, so one far sample
                // is enough to pass the local check.
                toolDist = Mathf.Max(Vector3.Distance(breakingTool.transform.position, spriteRend.bounds.center), toolDist);
              
                // Writes the tool x into the current slot and wraps. With length 5, the writes go
                // to slots 0,1,2,3,4,0,...
                if (lastPositions.Length > 0)
                {
                    lastPositions[currIndex] = breakingTool.transform.position.x;
                    currIndex++;

                    if (currIndex > (lastPositions.Length - 1))
                    {
                        currIndex = 0;
                    }
                }
                timer = 0;

            }
        }
    }

    /// <summary>
    /// A contact from an allowed tool can start the car shake. In velocity or local-distance mode
    /// it counts as an impact only if Touched() passes, and it then resets toolDist and marks the
    /// event as touched.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D col)
    {
        if (IsAuthorisedTool(col))
        {
            #region Carl Shaking

            // Only the player's car with a tool whose name contains "pin" gets the tool animation.
            if (carScript.isPlayer && carScript.toolTransform.name.Contains("pin"))
            {
                carScript.SetForeuseToolAnimation(true);
            }

            if (shakeCarlWhileTouchingRocks && !firstCollisionDone)
            {
                // Rotates the car's spine 3 degrees down and back every 0.03 s, repeating without
                // end until StopShaking cancels it.
                if(carScript && (col.transform.root.gameObject).Equals(carScript.gameObject))
                {
                    DebugManager.Log("starting carl shaking");
                    carlTween = CCTween.Launch(LeanTween.rotateZ(carScript.spineTransform.gameObject, carScript.spineTransform.localEulerAngles.z - 3, 0.03f).setEaseInOutCirc().setRepeat(-1).setLoopPingPong());
                }
                
                // Set even when the root is not the car, so only one shake attempt is made until
                // ResetFirstCollision clears it.
                firstCollisionDone = true;
            }
            #endregion

            // The first contact point becomes the spawn position for touch particles.
            colPosition = col.contacts[0].point;

            // With both modes off, an enter never counts as an impact. Only the chrono stay
            // handlers can advance the state.
            if (useVelocityToBreak || useLocalDistanceToBreak)
            {
                if (useVelocityToBreak)
                {
                    toolDistMoyenne = GetToolDistanceFromLastFrames();
                }

                if (Touched())
                {
                    Impact(col.gameObject);
                }

                // Resets after every allowed enter. In local mode the tool must be sampled beyond
                // toolDistToBreak again before the next enter counts.
                toolDist = 0;
            }


            if (trigEvent != null)
            {
                // Update clears this again once toolDist exceeds toolDistToBreak.
                trigEvent.rockTouched = true;
            }



        }
    }

    /// <summary>
    /// Same as OnCollisionEnter2D, except the particle position is the collider's transform and the
    /// event's touched flag is not set.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D col)
    {
        if (IsAuthorisedTool(col))
        {
            #region Car shaking
            if (carScript.isPlayer && carScript.toolTransform.name.Contains("pin"))
            {
                carScript.SetForeuseToolAnimation(true);
            }

            if (shakeCarlWhileTouchingRocks && !firstCollisionDone)
            {
                if(carScript && (col.transform.root.gameObject).Equals(carScript.gameObject))
                {
                    DebugManager.Log("starting carl shaking");
                    carlTween = CCTween.Launch(LeanTween.rotateZ(carScript.spineTransform.gameObject, carScript.spineTransform.localEulerAngles.z - 3, 0.03f).setEaseInOutCirc().setRepeat(-1).setLoopPingPong());
                }
                
                firstCollisionDone = true;
            }
            #endregion

            // A trigger has no contact points, so the colliding object's position is used.
            colPosition = col.transform.position;
            if (useVelocityToBreak || useLocalDistanceToBreak)
            {
                if (useVelocityToBreak)
                {
                    toolDistMoyenne = GetToolDistanceFromLastFrames();
                }

                if (Touched())
                {
                    Impact(col.gameObject);
                }

                toolDist = 0;
            }

        }
    }

    /// <summary>
    /// Chrono mode for trigger contact: advances one state each time chronoCurrent drops below zero
    /// while an allowed collider stays inside.
    /// </summary>
    private void OnTriggerStay2D(Collider2D col)
    {
        if (IsAuthorisedTool(col) && isIncrementingWithChrono)
        {
            chronoCurrent -= Time.deltaTime;
            if (chronoCurrent < 0)
            {

                try
                {
                    // Places particles at the touching car's tool. If the root has no
                    // WheelJointCarMovement, the exception is caught and the collider position is
                    // used instead.
                    colPosition = col.transform.root.GetComponent<WheelJointCarMovement>().toolTransform.position;
                    colPosition.x += 1; /// On fucking ajoute à cause des particules during impact ;(
                }
                catch
                {
                    colPosition = col.transform.position;
                }

                IncrementeState();
                chronoCurrent = chronoMax;

            }
        }

    }

    /// <summary>
    /// Chrono countdown for solid contact. colPosition keeps the value set on enter.
    /// </summary>
    private void OnCollisionStay2D(Collision2D col)
    {
        if (IsAuthorisedTool(col) && isIncrementingWithChrono)
        {
            chronoCurrent -= Time.deltaTime;
            if (chronoCurrent < 0)
            {
                IncrementeState();
                chronoCurrent = chronoMax;
            }
        }
    }

    /// <summary>
    /// Stops the pin tool animation as soon as an allowed collider leaves.
    /// </summary>
    private void OnCollisionExit2D(Collision2D col)
    {
        if (IsAuthorisedTool(col))
        {


            if (carScript.isPlayer && carScript.toolTransform.name.Contains("pin"))
            {
                carScript.SetForeuseToolAnimation(false);
            }


            // hasBeenTouched is cleared only when Touched() still evaluates true at exit.
            if (Touched())
            {
                hasBeenTouched = false;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {

        if (IsAuthorisedTool(col))
        {
            Debug.Log("ha entered here1");
            if (stopToolAnim)
            {
                if (carScript.isPlayer && carScript.toolTransform.name.Contains("pin"))
                {
                    Debug.Log("ha entered here2");
                    // Stops the tool animation 0.5 s after the trigger is left, through
                    // StopToolAnim.
                    Invoke("StopToolAnim", .5f);
                }
            }

        }

    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.gray;
        // Marks the last contact position in the editor.
        Gizmos.DrawSphere(colPosition, 0.5f);
    }




    /// <summary>
    /// Plays a sound and spawns particles, then advances currentState. If the state is still within
    /// spritesArray, it swaps the sprite and optionally shakes the object. Otherwise it starts the
    /// end sequence.
    /// </summary>
    public void IncrementeState()
    {

        /// côté son
        if (onImpactSounds.Length > 0)
        {
            SoundManager.PlayRandomSound(onImpactSounds).SetVolume(volume);
        }



        if (touchParticles != null)
        {
            GameObject particles = Instantiate(touchParticles);
            particles.transform.position = colPosition;
            // The list is kept so DestroyParticles can remove these later. A non-empty list also
            // makes FinalDestroy hide the object instead of destroying it at once.
            this.particles.Add(particles);
        }

        currentState++;


        // With 4 sprites, states 0 to 3 are shown. The increment from 3 to 4 falls into the end
        // branch.
        if (currentState <= (spritesArray.Length - 1))
        {
            /// Animation des sprites 
            if (isChangingSprite)
            {

                spriteRend.sprite = spritesArray[currentState];



            }

            if (shakeRockWhenItBreaks)
            {
                /// La caillasse qui branle
                CCTween.Launch(LeanTween.scale(spriteToAnimate, startScale * shakeMultiplyValue, 0.1f).setEaseInOutCirc().setRepeat(2).setLoopPingPong());

                // Small rotations are enlarged. For example, 1.5 becomes 4.5 and -1 becomes -3,
                // while 5 stays 5.
                float currRandom = Random.Range(colShakeRandomRange.x, colShakeRandomRange.y);
                if (Mathf.Abs(currRandom) < 2)
                {
                    currRandom *= 3;
                }

                float baseRotation = transform.eulerAngles.z;
                CCTween.Launch(LeanTween.rotateZ(spriteToAnimate, baseRotation + currRandom, 0.03f).setEaseInOutCirc().setRepeat(4).setLoopPingPong());
            }
        }
        else
        {

            // endDisable blocks all further contacts. destroying arms both Update's countdown and
            // the FinalDestroy guard.
            endDisable = true;
            /// Fin de l'événement

            destroying = true;

            if (isEvent)
            {
                if (carScript.currentEvent != null)
                {
                    // Marks the car's current event as finished only for objects flagged as
                    // events.
                    carScript.currentEvent.isFinished = true;
                }
            }

            /// S'il y a un animateur
            if (animateDestroy)
            {
                StartDestroy();
            }
            else
            {
                Invoke("StartDestroy", 0.5f);
            }
            return;


        }

    }
    /// <summary>
    /// Cancels the spine rotation, first through CCTween and otherwise directly through LeanTween,
    /// cancels carlTween by id the same way, zeroes the spine angles, then re-arms the
    /// first-contact shake after 0.3 s.
    /// </summary>
    public void StopShaking()
    {
        DebugManager.Log("called stop shaking");

        if (!CCTween.CancelTween(carScript.spineTransform.gameObject, TweenAction.ROTATE_Z))
        {
            LeanTween.cancel(carScript.spineTransform.gameObject);
        }

        if (carlTween != null && !CCTween.CancelTween(carScript.spineTransform.gameObject, carlTween.id, false))
        {
            LeanTween.cancel(carlTween.id);
        }

        carScript.spineTransform.localEulerAngles = Vector3.zero;

        Invoke("ResetFirstCollision", .3f);
    }



    #region Sound stuff
    /// <summary>
    /// Preloads every sound this object may play. The finish sound is loaded only when it is
    /// enabled.
    /// </summary>
    void LoadSounds()
    {
        SoundManager.LoadSounds(onImpactSounds);
        SoundManager.LoadSounds(onFinalExplosionSounds);

        if (playEventFinishSound)
        {
            SoundManager.LoadSound(eventFinishSoundName);
        }
    }

    /// <summary>
    /// Counterpart of LoadSounds, releasing the same sets.
    /// </summary>
    void UnloadSounds()
    {
        SoundManager.UnloadSounds(onImpactSounds);
        SoundManager.UnloadSounds(onFinalExplosionSounds);

        if (playEventFinishSound)
        {
            SoundManager.UnloadSound(eventFinishSoundName);
        }
    }
    #endregion




    /// <summary>
    /// Advances one state, then records the tool position and clears authorizeImpact. Further
    /// contacts are refused until Update sees the tool more than one unit from here.
    /// </summary>
    void Impact(GameObject col)
    {
        IncrementeState();
        lastImpactPos = breakingTool.transform.position;
        authorizeImpact = false;
        hasBeenTouched = true;

    }

    /// <summary>
    /// ORs the collider's layer bit into the mask. The result equals the mask only if that bit was
    /// already set. For example, a mask holding layer 3 (value 8) and a collider on layer 3 give 8
    /// | 8 = 8, which matches.
    /// </summary>
    bool IsAuthorisedTool(Collision2D col)
    {
        bool auth1 = breakingMask == (breakingMask | (1 << col.collider.gameObject.layer)) && !endDisable && authorizeImpact;
        return auth1;
    }

    bool IsAuthorisedTool(Collider2D col)
    {
        bool auth1 = breakingMask == (breakingMask | (1 << col.gameObject.layer)) && !endDisable && authorizeImpact;
        return auth1;
    }

    /// <summary>
    /// Velocity mode wins if set. Otherwise local-distance mode is used, and with neither mode
    /// every hit counts.
    /// </summary>
    bool Touched()
    {
        return useVelocityToBreak ? toolDistMoyenne > minDistanceTravelledToBreak : (useLocalDistanceToBreak ? toolDist > toolDistToBreak : true);
    }



    /// <summary>
    /// Sums the rounded absolute x differences between consecutive samples, oldest first,
    /// multiplies by 100 and integer-divides by the buffer length. For five samples 0,1,2,3,4 the
    /// four steps sum to 4, giving 400 / 5 = 80, which is below the default threshold of 100. Steps
    /// under 0.5 each round to 0.
    /// </summary>
    float GetToolDistanceFromLastFrames()
    {
        int result = 0;
        for (int i = 0; i < (lastPositions.Length - 1); i++)
            result += Mathf.RoundToInt(Mathf.Abs(lastPositions[(currIndex + i) % lastPositions.Length] - lastPositions[(currIndex + i + 1) % lastPositions.Length]));

        result *= 100;
        result /= lastPositions.Length;

        return result;
    }

    /// <summary>
    /// Set by IncrementeState at the end, cleared by FinalDestroy.
    /// </summary>
    bool destroying = false;

    /// <summary>
    /// Runs only while destroying is set. It logs, stops the tool animation, exits linked triggers,
    /// starts the NPC move, and spawns final particles. It then either destroys at once (no tracked
    /// particles) or hides the renderers and removes everything five seconds later.
    /// </summary>
    void FinalDestroy()
    {
        if (!destroying)
        {
            return;
        }

        if (triggerFirebaseLogObject)
        {
            FirebaseManager.LogSelectedObject("road", objectName);
        }


        // While the car is digging, the tool animation is left running.
        if (!carScript.isDigging)
        {
            StopToolAnim();
        }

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

        if (triggerPNJMovementOnEnded != null)
        {
            triggerPNJMovementOnEnded.TriggerMove();
        }


        if (destroyParticles != null)
        {
            GameObject particles = Instantiate(destroyParticles);
            if (destroyParticlesPosition == null)
            {
                destroyParticlesPosition = this.transform; //bc particlesPosition is null for some fricking reason
            }
            Vector3 pos = destroyParticlesPosition.position;
            // z = -1 keeps the explosion particles at a fixed depth. The particles are unparented
            // so they survive this object.
            pos.z = -1;
            particles.transform.position = pos;
            particles.transform.parent = null;

            this.particles.Add(particles);
        }



        // Reached only when no touch or destroy particles were tracked. The first child is
        // destroyed together with either the event trigger object or this object.
        if (particles == null || (particles.Count <= 0))
        {
            if (onFinalExplosionSounds.Length > 0)
            {
                SMSound curr = SoundManager.PlayRandomSound(onFinalExplosionSounds);
                if (curr != null)
                {
                    curr.SetVolume(volume);
                }
            }

            if (trigEvent != null && destroyEventObject)
            {
                Destroy(this.transform.GetChild(0).gameObject);
                Destroy(trigEvent.gameObject);
            }
            else
            {
                Destroy(this.transform.GetChild(0).gameObject);
                Destroy(this.gameObject);
            }
        }
        else
        {
            if (onFinalExplosionSounds.Length > 0)
            {
                SMSound curr = SoundManager.PlayRandomSound(onFinalExplosionSounds);
                if (curr != null)
                {
                    curr.SetVolume(volume);
                }
            }

            /// J'enleve les renders
            spriteToAnimate.GetComponent<Renderer>().enabled = false;

            if (backOfRock)
            {
                backOfRock.GetComponent<Renderer>().enabled = false;
            }
            // Renderers are hidden now. DestroyParticles removes the particles and the object
            // after 5 s.
            Invoke("DestroyParticles", 5);
        }
        destroying = false;
    }


    void StartDestroy()
    {

        // Ends the car shake started on first contact before the object goes away.
        if (shakeCarlWhileTouchingRocks)
        {
            StopShaking();
        }


        /// Disable
        Spine.Unity.SkeletonAnimation skel = GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
        // Any child Spine skeleton is hidden and disabled right away.
        if (skel)
        {
            skel.GetComponent<MeshRenderer>().enabled = false;
            skel.enabled = false;
        }

        if (animateDestroy)
        {
            /// Destroy de son collider
            Destroy(this.GetComponent<Collider2D>());
            // Random explode rotation in the destroyShakeRandomRange, 10 to 20 degrees by default.
            float destroyValue = UnityEngine.Random.Range(destroyShakeRandomRange.x, destroyShakeRandomRange.y);

            if (isEvent)
            {
                carScript.currentEvent.ToolInitiateStop();
            }
            if (shakeRockWhenItExplodes)
            {
                CCTween.Launch(LeanTween.scale(spriteToAnimate, startScale * explodeScaleFactor, 0.4f).setEaseInOutCirc());

                float baseRotation = transform.eulerAngles.z;
                // FinalDestroy is passed as the completion callback of the rotation tween.
                CCTween.Launch(LeanTween.rotateZ(spriteToAnimate, baseRotation + destroyValue, 0.05f).setEaseInOutCirc().setRepeat(8).setLoopPingPong(), FinalDestroy);
            }
        }
        else
        {
            // The non-animated path stops the event's tool and finishes at once.
            if (isEvent)
            {
                carScript.currentEvent.ToolInitiateStop();
            }
            FinalDestroy();
        }
    }

    /// <summary>
    /// Destroys every tracked particle, empties the list, then removes the event trigger object or
    /// this object, following the same choice as FinalDestroy.
    /// </summary>
    void DestroyParticles()
    {
        if (particles == null || (particles.Count <= 0))
        {
            return;
        }

        for (int i = 0; i < particles.Count; i++)
        {
            Destroy(particles[i]);
        }
        particles.Clear();

        if (trigEvent != null && destroyEventObject)
        {
            Destroy(this.trigEvent.gameObject);
        }
        else
        {
            Destroy(this.transform.gameObject);
        }
    }

    /// <summary>
    /// Pour le shake de la foring, si ça prends un peu plus de temps a stopper, BOOM
    /// </summary>
    void ResetFirstCollision()
    {
        // Allows the next first contact to start the car shake again, and zeroes the spine angles
        // a second time.
        firstCollisionDone = false;
        carScript.spineTransform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Turns off the tool animation only for the player's car with a "pin" tool. StopShaking,
    /// OnTriggerExit2D and FinalDestroy all reach it.
    /// </summary>
    void StopToolAnim()
    {
        if (carScript.isPlayer)
        {
            if (carScript.toolTransform.name.Contains("pin"))
            {
                carScript.SetForeuseToolAnimation(false);
            }
        }

    }
}
