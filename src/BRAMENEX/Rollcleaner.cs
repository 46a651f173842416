/*
 * Drives a touch-dragged roller that sweeps horizontally across a car: it reveals hidden foam
 * bubbles ahead of it, hides dirt sprites it passes, emits particles, and blends looping roller,
 * on-car and bubble sounds. Start gathers components and starts the loops, LateStart measures the
 * car collider 0.2 seconds later, animates the hint arrow and seeds the bubble grid, and
 * FixedUpdate reveals bubbles and adjusts sound each physics step. The touch callbacks share
 * allowInteraction, lastAllowInteraction and startedNotAllowingInteraction to pause spin and foam
 * while the scene controller blocks the touch point and resume them once it is allowed again.
 */
using System;
using System.Collections.Generic;
using BRAMENEX.Interfaces;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Random = UnityEngine.Random;

namespace BRAMENEX
{
    public class Rollcleaner : MonoBehaviour, IInteractable
    {
        [Header("Roller")]
        public float moveSpeed = 10;

        public SkeletonAnimation rollerAnimation;
        public BoxCollider2D rollCollider;

        [HideInInspector]
        public Transform dirtParent;
        
        [SerializeField]
        private ParticleSystem particles;

        [SerializeField]
        private LayerMask carLayer;
        
        [Header("Bubbles")]
        [SerializeField]
        private Transform bubblesPooler;

        [SerializeField]
        private GameObject bubbleSpawnPrefab;

        public float xDistanceToSpawnBubbles = 0.4f;
        /// <summary>
        /// Random step ranges, in world units, between sample points of the bubble grid built in
        /// LateStart; smaller steps give more bubbles.
        /// </summary>
        public Vector2 stepXToSpawnBubblesRange = new Vector2(0.2f, 0.5f);
        public Vector2 stepYToSpawnBubblesRange = new Vector2(0.5f, 1);
        public SpriteRenderer[] dirtChildrenSprites;
        [Header("Dirt")]
        [SerializeField]
        private float distanceToEraseDirt = 0.4f;

        [Header("Arrow")]
        public Transform startingArrow;

        public float arrowMoveValue = -2;
        public float arrowTime = 1f;

        [Header("Debug Tools")]
        public bool canUseTool = true;

        public bool isUsingTool;

        [HideInInspector]
        public Collider2D carCollider;
        public bool hasBeenTouched;

        public List<SpriteRenderer> invisibleBubbles = new List<SpriteRenderer>();
        public List<SpriteRenderer> visibleBubbles = new List<SpriteRenderer>();

        private bool isInteractable = true;
        ParticleSystem.EmissionModule emissionModule;

        [SerializeField]
        bool isFirstTouch = true;

        /// <summary>
        /// Horizontal offset between touch and roller captured when dragging starts, so the roller
        /// keeps the grab point under the finger instead of snapping its centre to it.
        /// </summary>
        private float touchXDistanceFromCenter;
        LavamaticSceneController sceneController;
        SMLoopSound rollerClip;
        SMLoopSound rollerOnCarClip;
        /// <summary>
        /// Bottom and top of the car collider bounds; these Y values are measured again on each
        /// touch begin.
        /// </summary>
        float carStartYPos;
        float carFinishYPos;
        bool allowInteraction = true;
        bool lastAllowInteraction = true;
        float audioSpeed;
        private bool touchIsFar;
        bool startedNotAllowingInteraction = false;
        
        /// <summary>
        /// Left and right bounds of the car, measured once in LateStart; the on-car sound switches
        /// on only while the roller x lies strictly between them.
        /// </summary>
        float carStartXPos;
        float carFinishXPos;
        /// <summary>
        /// Roller position from the previous physics step, used to detect horizontal movement of
        /// more than 0.1 units.
        /// </summary>
        Vector3 lastFrameRollPos;
        SMLoopSound bubblesClip;
        float timerSound;
        bool onCarSoundPlaying;
        
        public bool IsInteractable
        {
            get => isInteractable;
            set => isInteractable = value;
        }

        private void Start()
        {
            if (rollCollider == null)
            {
                rollCollider = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<BoxCollider2D>(transform);
            }

            if (particles == null)
            {
                particles = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<ParticleSystem>(transform);
            }

            if (rollerAnimation == null)
            {
                rollerAnimation = GetComponentInChildren<SkeletonAnimation>();
            }

            // EmissionModule is a struct handle onto the particle system, so storing it and
            // setting enabled later still toggles the live emission.
            emissionModule = particles.emission;

            emissionModule.enabled = false;
            // LateStart runs 0.2 seconds later through Invoke; it needs carCollider, startingArrow
            // and the PlaceObjectInScreenSpaceCR component in place by then.
            Invoke("LateStart", 0.2f);
            isFirstTouch = true;
            sceneController = transform.root.GetComponent<LavamaticSceneController>();

            // All three loops are started here and kept for the object's lifetime; OnDestroy stops
            // each one.
            rollerClip = ELLEDEX.SoundManager.PlayLoopSound(sceneController.rollerActiveSound, 0, 0.9f, 0.5f, true);
            rollerOnCarClip = ELLEDEX.SoundManager.PlayLoopSound(sceneController.rollerOnCarSound, 0, 0.9f, 0.5f, true);
            lastFrameRollPos = transform.position;
            bubblesClip = ELLEDEX.SoundManager.PlayLoopSound(sceneController.bubblesOnScreenSound, 0, 1, 0.5f, true);

        }

        void LateStart()
        {
            // Hint animation: the roll collider wiggles by 30% of arrowMoveValue (−0.6 with the
            // default −2) and the arrow by the full value, both ping-ponging without end until the
            // first touch cancels them.
            ELLEDEX.Tween.Launch(LeanTween.moveX(rollCollider.gameObject, rollCollider.transform.position.x + arrowMoveValue * .3f, arrowTime)
                .setEaseInOutSine()
                .setLoopPingPong(-1), null);

            ELLEDEX.Tween.Launch(
                LeanTween.moveX(startingArrow.gameObject, startingArrow.position.x + arrowMoveValue, arrowTime)
                    .setEaseInOutSine()
                    .setLoopPingPong(-1), null);

            // Disables the screen-space placement component so it no longer runs on this object.
            GetComponent<PlaceObjectInScreenSpaceCR>().enabled = false;
            carStartYPos = carCollider.transform.position.y -
                           carCollider.bounds.extents.y;
            carFinishYPos = carCollider.transform.position.y +
                            carCollider.bounds.extents.y;

            carStartXPos = carCollider.transform.position.x -
                           carCollider.bounds.extents.x;
            carFinishXPos = carCollider.transform.position.x +
                            carCollider.bounds.extents.x;
            Vector2 posToCheck = new Vector2(0, 0);
            // Samples a jittered grid over the car's bounding box and keeps only points that hit
            // carCollider itself on carLayer, so bubbles follow the car's actual shape rather than
            // its rectangle; a car 4 units wide gets about 8 to 20 columns with steps of 0.2 to
            // 0.5.
            for (float i = carStartXPos; i < carFinishXPos; i += Random.Range(stepXToSpawnBubblesRange.x, stepXToSpawnBubblesRange.y))
            {
                posToCheck.x = i;
                for (float j = carStartYPos; j < carFinishYPos; j += Random.Range(stepYToSpawnBubblesRange.x, stepYToSpawnBubblesRange.y))
                {
                    posToCheck.y = j;
                    if (carCollider == Physics2D.OverlapPoint(posToCheck, carLayer))
                    {
                        // Each bubble is created hidden with a random x jitter of up to half a
                        // unit and waits in invisibleBubbles until the roller passes.
                        GameObject bubbleSpawned = Instantiate(bubbleSpawnPrefab, bubblesPooler);
                        bubbleSpawned.transform.position = new Vector3(i + Random.Range(-0.5f, 0.5f), j, 0);
                        bubbleSpawned.GetComponent<SpriteRenderer>().enabled = false;
                        invisibleBubbles.Add(bubbleSpawned.GetComponent<SpriteRenderer>());
                    }
                }
            }
        }

        private void FixedUpdate()
        {
            // The reveal pass runs only when the roller moved more than 0.1 units horizontally
            // since the last physics step.
            if (Mathf.Abs(lastFrameRollPos.x - transform.position.x) > .1f)
            {
                // Iterates backwards because matching entries are removed inside the loop; every
                // hidden bubble to the right of the roll collider is shown and moved to
                // visibleBubbles.
                for (int i = invisibleBubbles.Count - 1; i >= 0; i--)
                {
                    if (rollCollider.transform.position.x < invisibleBubbles[i].transform.position.x)
                    {
                        invisibleBubbles[i].enabled = true;
                        visibleBubbles.Add(invisibleBubbles[i]);
                        invisibleBubbles.Remove(invisibleBubbles[i]);
                    }
                }
            }
            
            lastFrameRollPos = transform.position;

            if (bubblesClip != null)
            {
                // Inside FixedUpdate Time.deltaTime is the fixed step, so this re-evaluates the
                // bubble loop about once per second: more than ten live particles give target
                // values led by 1, otherwise led by 0.
                timerSound += Time.deltaTime;
                if (timerSound > 1f)
                {
                    if (particles.particleCount > 10)
                    {
                        bubblesClip.SetTargetValues(1, 1, 1);
                    }
                    else
                    {
                        bubblesClip.SetTargetValues(0, 1, 1);
                    }

                    timerSound = 0;
                }
                
            }

            // The on-car loop uses two thresholds: it starts when the roller loop's volume is
            // above 0.5 and the roller is between the car's x edges, and stops only when that
            // volume drops below 0.2 or the roller leaves those edges, so it does not flicker
            // around a single value.
            if (!onCarSoundPlaying && rollerClip.GetVolume() > .5f)
            {
                if (transform.position.x > carStartXPos)
                {
                    if (transform.position.x < carFinishXPos)
                    {
                        rollerOnCarClip.SetTargetValues(1, 1, .5f);
                        onCarSoundPlaying = true;
                    }
                }
            }
            
            if (onCarSoundPlaying)
            {
                if (rollerClip.GetVolume() < .2f ||
                    transform.position.x < carStartXPos || transform.position.x > carFinishXPos)
                {
                    rollerOnCarClip.SetTargetValues(0, .9f, .5f);
                    onCarSoundPlaying = false;
                }
            }


            // While the touch point is blocked, neither the tool check nor touch assignment runs.
            if (!allowInteraction)
            {
                return;
            }
            // Turning canUseTool off releases the tool and stops foam on the next physics step.
            if (!canUseTool)
            {
                isUsingTool = false;
                emissionModule.enabled = false;
                return;
            }

            // During washing, an idle roller asks CCTouchInfo to assign it a touch by distance.
            if (sceneController.lavomatic == LavamaticState.Washing && !isUsingTool)
            {
                CCTouchInfo.AssignTouchAccordingToDistance(transform, 100, true, false);
            }

            
        }


        

        private void OnDrawGizmos()
        {
            if (Application.isPlaying)
            {
                Gizmos.color = Color.cyan;
                // The gizmo box uses the collider size with width and height swapped.
                Vector2 rollSize = new Vector2(rollCollider.size.y, rollCollider.size.x);
                Gizmos.DrawWireCube(rollCollider.transform.position, rollSize);

                Gizmos.color = Color.blue;
                if (carCollider != null)
                {
                    float bottomPosCar = carCollider.transform.position.y - carCollider.bounds.extents.y;
                    float topPosCar = carCollider.transform.position.y + carCollider.bounds.extents.y;
                    Gizmos.DrawWireSphere(new Vector3(transform.position.x, bottomPosCar, 0), .5f);
                    Gizmos.DrawWireSphere(new Vector3(transform.position.x, topPosCar, 0), .5f);
                    Gizmos.DrawLine(new Vector2(transform.position.x, bottomPosCar),
                        new Vector2(transform.position.x, topPosCar));
                }
            }
        }

        private void OnDestroy()
        {
            ELLEDEX.SoundManager.StopLoopSound(rollerClip, false, 0.8f);
            ELLEDEX.SoundManager.StopLoopSound(rollerOnCarClip, false, 0.8f);
            ELLEDEX.SoundManager.StopLoopSound(bubblesClip, false, 0.8f);
        }

        /// <summary>
        /// Starts a drag, returning early while scenes fade or no scene manager exists. A touch
        /// that begins in a blocked area still marks the tool in use but spins the roller down and
        /// leaves foam and sound off; OnTouchFixedUpdate resumes them once the touch reaches an
        /// allowed area.
        /// </summary>
        public void OnTouchBegan()
        {
            if (Singleton<ELLEDEX.ScenesManager>.Instance == null || (Singleton<ELLEDEX.ScenesManager>.Instance != null && Singleton<ELLEDEX.ScenesManager>.Instance.IsFading))
            {
                return;
            }
            
            allowInteraction = sceneController.AllowInteraction(CCTouchInfo.GetCurrentTouchPosition(transform));

            if (!allowInteraction)
            {
                emissionModule.enabled = false;
                
            }

            if (!IsInteractable)
            {
                return;
            }


            // A touch more than one unit from the roller makes it travel toward the finger first
            // instead of jumping there.
            touchIsFar = Mathf.Abs(transform.position.x - CCTouchInfo.GetCurrentTouchPosition(transform).x) > 1;
            // Only the first touch removes the hint: the collider wiggle is cancelled and the
            // arrow fades out over one second before its tweens are cancelled.
            if (isFirstTouch)
            {
                ELLEDEX.Tween.CancelTween(rollCollider.gameObject);
                ELLEDEX.Tween.Launch(LeanTween.alpha(startingArrow.gameObject, 0, 1), () =>
                {
                    ELLEDEX.Tween.CancelTween(startingArrow.gameObject);
                });
                isFirstTouch = false;
            }

            // Car Y edges are measured again in case the car moved since LateStart.
            carStartYPos = carCollider.transform.position.y - carCollider.bounds.extents.y;
            carFinishYPos = carCollider.transform.position.y + carCollider.bounds.extents.y;

            touchXDistanceFromCenter = CCTouchInfo.GetCurrentTouchPosition(transform).x - transform.position.x;
            rollerAnimation.AnimationName = "roller_spin";
            isUsingTool = true;

            if (!allowInteraction)
            {
                startedNotAllowingInteraction = true;
                ELLEDEX.Tween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 0, 0.5f)
                    .setOnUpdate((float val) => { rollerAnimation.timeScale = val; })
                    .setEaseInOutSine(), null);
                return;
            }


            if (rollerClip != null)
            {
                rollerClip.SetTargetVolume(1);
            }

            ELLEDEX.Tween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 1, 1)
                .setOnUpdate((float val) => { rollerAnimation.timeScale = val; })
                .setEaseInOutSine(), null);
            emissionModule.enabled = true;
        }

        /// <summary>
        /// Per-step drag handler. lastAllowInteraction is set false on the switch to blocked and
        /// set again only at the end after movement; since the blocked path returns before that, it
        /// stays false until the touch is allowed again, which triggers the resume block.
        /// </summary>
        public void OnTouchFixedUpdate()
        {
            if (Singleton<ELLEDEX.ScenesManager>.Instance == null || (Singleton<ELLEDEX.ScenesManager>.Instance != null && Singleton<ELLEDEX.ScenesManager>.Instance.IsFading))
            {
                return;
            }
            
            allowInteraction = sceneController.AllowInteraction(CCTouchInfo.GetCurrentTouchPosition(transform));

            if (!allowInteraction && lastAllowInteraction)
            {
                emissionModule.enabled = false;
                ELLEDEX.Tween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 0, 0.5f)
                    .setOnUpdate((float val) => { rollerAnimation.timeScale = val; })
                    .setEaseInOutSine(), null);
                lastAllowInteraction = false;
                startedNotAllowingInteraction = true;
            }

            if (!IsInteractable)
            {
                return;
            }

            // If the drag reaches here without OnTouchBegan having run, it runs it now so the hint
            // is removed and the spin starts.
            if (isFirstTouch)
            {
                Debug.Log("is first touch in update");
                OnTouchBegan();
            }
            
            // Resumes spin and foam when a touch that began in, or moved into, a blocked area
            // moves into an allowed one.
            if (startedNotAllowingInteraction && !lastAllowInteraction && allowInteraction)
            {
                touchIsFar = Mathf.Abs(transform.position.x - CCTouchInfo.GetCurrentTouchPosition(transform).x) > 1;

                if (rollerClip != null)
                {
                    rollerClip.SetTargetVolume(1);
                }

                ELLEDEX.Tween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 1, 1)
                    .setOnUpdate((float val) => { rollerAnimation.timeScale = val; })
                    .setEaseInOutSine(), null);
                emissionModule.enabled = true;
                startedNotAllowingInteraction = false;
            }

            if (!canUseTool)
            {
                CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd();
                return;
            }

            // Dirt erasing runs even while the touch is blocked: any active dirt sprite whose x is
            // greater than the roller x minus distanceToEraseDirt is switched off, so with 0.4 a
            // sprite 0.3 units behind the roller is already cleared.
            foreach (var sprite in dirtChildrenSprites)
            {
                if (sprite.gameObject.activeInHierarchy)
                {
                    if (transform.position.x - distanceToEraseDirt < sprite.transform.position.x)
                    {
                        sprite.gameObject.SetActive(false);
                    }
                }
            }

            if (!allowInteraction)
            {
                return;
            }

            // Far touch: moves along x toward the finger at moveSpeed units per second with y held
            // at the roller's own; once within one unit the current offset is captured and direct
            // dragging takes over.
            if (touchIsFar)
            {
                Vector3 toPos = CCTouchInfo.GetCurrentTouchPosition(transform);
                toPos.z = -0.2f;
                toPos.y = transform.position.y;
                Vector3 toDir = toPos - transform.position;
                // Gaps under 0.75 units give no motion.
                toDir = Mathf.Abs(toDir.x) < 0.75f ? Constants.Vectors.Zero : (toPos - transform.position).normalized;
                // With moveSpeed 10 and a 0.02 second step the roller covers 0.2 units per call.
                Vector3 moveVector = toDir * moveSpeed * Time.deltaTime;
                transform.position += moveVector;
                if (Mathf.Abs(transform.position.x - CCTouchInfo.GetCurrentTouchPosition(transform).x) < 1)
                {
                    touchXDistanceFromCenter = CCTouchInfo.GetCurrentTouchPosition(transform).x - transform.position.x;
                    touchIsFar = false;
                }
            }
            else
            {
                // Near touch: roller x follows the finger minus the stored offset, keeping y and
                // z.
                Vector3 posToMove = new Vector3(
                    CCTouchInfo.GetCurrentTouchPosition(transform).x - touchXDistanceFromCenter, transform.position.y,
                    transform.position.z);
                transform.position = posToMove;
            }

            lastAllowInteraction = allowInteraction;
        }


        /// <summary>
        /// Ends a drag: sets the roller loop's target volume to zero and, when the roller is left
        /// in the leftmost third of the screen while the tool is usable, slides it to one unit left
        /// of the scene's limit before stopping the animation; otherwise stops at once.
        /// </summary>
        public void OnTouchEnded()
        {
            if (Singleton<ELLEDEX.ScenesManager>.Instance == null || (Singleton<ELLEDEX.ScenesManager>.Instance != null && Singleton<ELLEDEX.ScenesManager>.Instance.IsFading))
            {
                return;
            }
            
            // Unity's overloaded null check catches a destroyed component that still receives the
            // callback.
            if (this == null || transform == null)
            {
                return;
            }

            if (rollerClip != null)
            {
                rollerClip.SetTargetVolume(0);
            }
            if (ELLEDEX.Functions.ScreenInfo.GetXScreenPositionInPorcentage(transform.position, false) < 33 && canUseTool)
            {
                float toPosX = sceneController.rollCleanerLimit.position.x;
                toPosX -= 1;
                ELLEDEX.Tween.Launch(LeanTween.moveX(gameObject, toPosX, 0.5f).setEaseInOutSine(), SetRollerNotAnimated);
            }
            else
            {
                SetRollerNotAnimated();
            }
        }

        /// <summary>
        /// Releases the tool, stops emission and eases the spin timeScale to zero over half a
        /// second.
        /// </summary>
        void SetRollerNotAnimated()
        {
            isUsingTool = false;
            emissionModule.enabled = false;
            ELLEDEX.Tween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 0, 0.5f)
                .setOnUpdate((float val) => { rollerAnimation.timeScale = val; })
                .setEaseInOutSine(), null);
        }
    }
}
