/*
 * Drives a draggable roller that cleans a car by following the touch along x. Start fills in
 * missing components, switches off particle emission, sets up three looped sounds from the root
 * LavamaticSceneController and schedules LateStart. LateStart starts the ping-pong hint tweens,
 * measures the car collider and scatters hidden bubbles inside it. The touch callbacks begin, move
 * and end a drag: they spin the Spine animation, turn emission and roller sound on or off, hide
 * dirt sprites near and right of the roller, and slide it. FixedUpdate reveals hidden bubbles
 * lying right of the roller while it moves and adjusts the bubble and on-car sounds. Dragging is
 * gated by scene fading, IsInteractable, canUseTool and the controller's AllowInteraction check on
 * the touch position.
 */
using System.Collections.Generic;
using EvraLio.Functions;
using EvraLio.Interfaces;
using Spine;
using Spine.Unity;
using UnityEngine;

public class Rollcleaner : MonoBehaviour, IInteractable
{
    public bool IsInteractable
    {
        get { return isInteractable; }
        set { isInteractable = value; }
    }

    /// <summary>
    /// The roller animation.
    /// </summary>
    public SkeletonAnimation rollerAnimation;
    public BoxCollider2D rollCollider;
    [SerializeField] private ParticleSystem particles;
    [SerializeField] private LayerMask carLayer;

    [Header("Roller")]
    public float moveSpeed = 10f;
    public float xDistanceToSpawnBubbles = 0.4f;
    public Vector2 stepXToSpawnBubblesRange = new Vector2(0.2f, 0.5f);
    public Vector2 stepYToSpawnBubblesRange = new Vector2(0.5f, 1f);

    [Header("Bubbles")]
    [SerializeField] private Transform bubblesPooler;
    [SerializeField] private GameObject bubbleSpawnPrefab;

    [Header("Dirt")]
    public SpriteRenderer[] dirtChildrenSprites;
    [SerializeField] private float distanceToEraseDirt = 0.4f;

    [Header("Arrow")]
    public Transform startingArrow;
    public float arrowMoveValue = -2f;
    public float arrowTime = 1f;

    [Header("Debug Tools")]
    public bool canUseTool = true;

    public bool isUsingTool;

    [SerializeField] private bool isFirstTouch = true;

    [HideInInspector] public Transform dirtParent;
    [HideInInspector] public Collider2D carCollider;

    public bool hasBeenTouched;
    /// <summary>
    /// Bubbles spawned in LateStart start in invisibleBubbles and move to visibleBubbles when
    /// revealed; ShowerBubbleSpawned removes itself from visibleBubbles before it is destroyed.
    /// </summary>
    public List<GameObject> invisibleBubbles = new List<GameObject>();
    public List<GameObject> visibleBubbles = new List<GameObject>();
    private bool isInteractable = true;

    private SMLoopSound rollerClip;
    private SMLoopSound rollerOnCarClip;

    /// <summary>
    /// Car span in world space, taken from carCollider's transform position plus or minus its
    /// bounds extents; the y pair is measured again on each OnTouchBegan.
    /// </summary>
    private float carStartYPos;
    private float carFinishYPos;

    private ParticleSystem.EmissionModule emissionModule;

    /// <summary>
    /// Offset from roller x to touch x kept during a close drag so the roller does not jump under
    /// the finger: touch at 2.3 with the roller at 2.0 stores 0.3, and a touch at 3.3 then puts the
    /// roller at 3.0.
    /// </summary>
    private float touchXDistanceFromCenter;
    private LavamaticSceneController sceneController;

    private float audioSpeed;
    /// <summary>
    /// True when a drag starts more than 1 unit from the roller in x; the roller then travels
    /// toward the touch at moveSpeed instead of following it directly.
    /// </summary>
    private bool touchIsFar;
    /// <summary>
    /// allowInteraction holds the latest AllowInteraction result; lastAllowInteraction and
    /// startedNotAllowingInteraction record a switch to disallowed so spin, sound and particles can
    /// be restarted once the touch is allowed again.
    /// </summary>
    private bool allowInteraction = true;
    private bool lastAllowInteraction = true;

    private bool startedNotAllowingInteraction;
    private float carStartXPos;
    private float carFinishXPos;

    /// <summary>
    /// Roller position from the previous FixedUpdate, used to detect horizontal movement of more
    /// than 0.1 units per step.
    /// </summary>
    private Vector3 lastFrameRollPos;
    private SMLoopSound bubblesClip;
    private float timerSound;
    private bool onCarSoundPlaying;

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

        // The emission module is kept so later calls can switch emission on and off directly.
        emissionModule = particles.emission;
        emissionModule.enabled = false;

        // LateStart runs 0.2 s later and reads carCollider and startingArrow, so both must be
        // assigned by then.
        Invoke("LateStart", 0.2f);

        isFirstTouch = true;

        // The scene controller must sit on the root object; its sound fields, state and limits are
        // read throughout.
        sceneController = transform.root.GetComponent<LavamaticSceneController>();

        rollerClip = SoundManager.InitLoopSound(sceneController.rollerActiveSound, 0f, 0.9f, 0.5f, true);
        rollerOnCarClip = SoundManager.InitLoopSound(sceneController.rollerOnCarSound, 0f, 0.9f, 0.5f, true);
        lastFrameRollPos = transform.position;

        bubblesClip = SoundManager.InitLoopSound(sceneController.bubblesOnScreenSound, 0f, 1f, 0.5f, true);
    }

    private void LateStart()
    {
        // The collider hint moves 30% of arrowMoveValue (-0.6 units with the defaults) and the
        // arrow the full value, both looping back and forth until the first accepted touch cancels
        // them.
        CCTween.Launch(LeanTween.moveX(rollCollider.gameObject, rollCollider.transform.position.x + (arrowMoveValue * 0.3f), arrowTime).setEaseInOutSine()
            .setLoopPingPong(-1), null);

        CCTween.Launch(LeanTween.moveX(startingArrow.gameObject, startingArrow.position.x + arrowMoveValue, arrowTime).setEaseInOutSine()
            .setLoopPingPong(-1), null);

        GetComponent<PlaceObjectInScreenSpace>().enabled = false;

        carStartYPos = carCollider.transform.position.y - carCollider.bounds.extents.y;
        carFinishYPos = carCollider.transform.position.y + carCollider.bounds.extents.y;

        carStartXPos = carCollider.transform.position.x - carCollider.bounds.extents.x;
        carFinishXPos = carCollider.transform.position.x + carCollider.bounds.extents.x;

        // Samples a jittered grid over the car's bounding box: x steps by 0.2 to 0.5 and y by 0.5
        // to 1 unit, so a 6 by 2 box gives about 17 columns of 2 to 4 points each.
        Vector2 checkPoint = new Vector2(0f, 0f);

        for (float xPos = carStartXPos; xPos < carFinishXPos; xPos += Random.Range(stepXToSpawnBubblesRange.x, stepXToSpawnBubblesRange.y))
        {
            checkPoint.x = xPos;
            for (float yPos = carStartYPos; yPos < carFinishYPos; yPos += Random.Range(stepYToSpawnBubblesRange.x, stepYToSpawnBubblesRange.y))
            {
                checkPoint.y = yPos;
                // Only points whose hit on carLayer is carCollider itself get a bubble, so box
                // corners outside the car's shape stay empty.
                if (carCollider == Physics2D.OverlapPoint(checkPoint, carLayer))
                {
                    GameObject sp = Instantiate(bubbleSpawnPrefab, bubblesPooler);
                    // x is jittered by up to 0.5 either way, so a bubble can land slightly off its
                    // sampled point.
                    sp.transform.position = new Vector3(xPos + Random.Range(-0.5f, 0.5f), yPos, 0f);

                    sp.GetComponent<SpriteRenderer>().enabled = false;

                    invisibleBubbles.Add(sp);
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (Mathf.Abs(lastFrameRollPos.x - transform.position.x) > 0.1f) //if it's moving left or right
        {
            // Walks backwards so removing an entry does not skip the next one; a bubble is
            // revealed when its x is greater than the roll collider's x.
            for (int i = invisibleBubbles.Count - 1; i >= 0; i--)
            {
                if (rollCollider.transform.position.x < invisibleBubbles[i].transform.position.x)
                {
                    invisibleBubbles[i].GetComponent<SpriteRenderer>().enabled = true;
                    visibleBubbles.Add(invisibleBubbles[i]);
                    invisibleBubbles.Remove(invisibleBubbles[i]);
                }
            }
        }

        lastFrameRollPos = transform.position;

        if (bubblesClip != null)
        {
            // Inside FixedUpdate Time.deltaTime is the fixed step, so this runs about once per
            // second; more than 10 live particles picks first target value 1, otherwise 0.
            timerSound += Time.deltaTime;
            if (timerSound > 1f)
            {
                if (particles.particleCount > 10)
                {
                    bubblesClip.SetTargetValues(1f, 1f, 1f);
                }
                else
                {
                    bubblesClip.SetTargetValues(0f, 1f, 1f);
                }

                timerSound = 0f;
            }
        }


        if (!onCarSoundPlaying) //play roller sound on car
        {
            // The on-car loop starts only when the roller loop's volume is above 0.5 and x is
            // inside the car span, and stops when volume falls below 0.2 or x leaves the span, so
            // the two thresholds keep it from toggling on small changes.
            if (rollerClip.GetVolume() > 0.5f)
            {
                if(transform.position.x > carStartXPos && transform.position.x < carFinishXPos)
                {
                    rollerOnCarClip.SetTargetValues(1f, 1f, 0.5f);
                    onCarSoundPlaying = true;
                }
            }
        }
        else
        {
            if (rollerClip.GetVolume() < 0.2f || transform.position.x < carStartXPos || transform.position.x > carFinishXPos)
            {
                rollerOnCarClip.SetTargetValues(0f, 0.9f, 0.5f);
                onCarSoundPlaying = false;
            }
        }

        // Everything below is skipped while the last touch check disallowed interaction.
        if (!allowInteraction)
        {
            return;
        }

        if (!canUseTool)
        {
            isUsingTool = false;
            emissionModule.enabled = false;
            return;
        }

        // Touch assignment is requested only in the dirtyCar state and while no drag is under way.
        if (sceneController.lavomatic == LavamaticSceneController.LavomaticState.dirtyCar && !isUsingTool)
        {
            CCTouchInfo.AssignTouchAccordingToDistance(transform, 100f, true, false);
        }
    }

    private void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            Gizmos.color = Color.cyan;

            // The collider's x and y sizes are swapped when drawing.
            Vector2 size = new Vector2(rollCollider.size.y, rollCollider.size.x);
            Gizmos.DrawWireCube(rollCollider.transform.position, size);

            Gizmos.color = Color.blue;
            if (carCollider != null)
            {
                // Blue markers show the car's vertical span at the roller's x.
                float minPos = carCollider.transform.position.y - carCollider.bounds.extents.y;
                float maxPos = carCollider.transform.position.y + carCollider.bounds.extents.y;

                Gizmos.DrawWireSphere(new Vector3(transform.position.x, minPos), 0.5f);
                Gizmos.DrawWireSphere(new Vector3(transform.position.x, maxPos), 0.5f);

                Gizmos.DrawLine(new Vector2(transform.position.x, minPos), new Vector2(transform.position.x, maxPos));
            }
        }
    }

    private void OnDestroy()
    {
        SoundManager.StopLoopSoundClip(rollerClip, false, 0.8f);
        SoundManager.StopLoopSoundClip(rollerOnCarClip, false, 0.8f);
        SoundManager.StopLoopSoundClip(bubblesClip, false, 0.8f);
    }

    public void OnTouchBegan()
    {
        // Touches are ignored while no CCScenesManager exists or while it is fading.
        if (Singleton<CCScenesManager>.Instance == null ||
            (Singleton<CCScenesManager>.Instance != null && Singleton<CCScenesManager>.Instance.isFading))
        {
            return;
        }

        // Checked before IsInteractable so emission is switched off even for a touch that is then
        // ignored.
        allowInteraction = sceneController.AllowInteraction(CCTouchInfo.GetCurrentTouchPosition(transform, false));
        if (!allowInteraction)
        {
            emissionModule.enabled = false;
        }
        
        if (!IsInteractable)
        {
            return;
        }

        touchIsFar = Mathf.Abs(transform.position.x - CCTouchInfo.GetCurrentTouchPosition(transform, false).x) > 1f; //if the touch is too far, than first move the roller

        // The first accepted touch stops the collider hint, fades the arrow to transparent over 1
        // s and then cancels the arrow's looping move.
        if (isFirstTouch)
        {
            CCTween.CancelTweensInGameObject(rollCollider.gameObject);
            CCTween.Launch(LeanTween.alpha(startingArrow.gameObject, 0f, 1f), () =>
            {
                CCTween.CancelTweensInGameObject(startingArrow.gameObject);
            });

            isFirstTouch = false;
        }

        // Measured again here so the span follows the car's current position.
        carStartYPos = carCollider.transform.position.y - carCollider.bounds.extents.y;
        carFinishYPos = carCollider.transform.position.y + carCollider.bounds.extents.y;

        touchXDistanceFromCenter = CCTouchInfo.GetCurrentTouchPosition(transform, false).x - transform.position.x;

        rollerAnimation.AnimationName = "roller_spin";
        isUsingTool = true;

        // A disallowed start still marks the tool as in use but winds the spin down over 0.5 s and
        // leaves sound and particles off; startedNotAllowingInteraction lets OnTouchFixedUpdate
        // restart them later.
        if (!allowInteraction)
        {
            startedNotAllowingInteraction = true;
            CCTween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 0f, 0.5f).setOnUpdate((float val) =>
            {
                rollerAnimation.timeScale = val;
            }).setEaseInOutSine(), null);
            return;
        }
        else
        {
            if (rollerClip != null)
            {
                rollerClip.SetTargetVolume(1f);
            }
        }

        // An allowed start ramps the spin up to normal speed over 1 s and turns bubble emission
        // on.
        CCTween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 1f, 1f).setOnUpdate((float val) =>
        {
            rollerAnimation.timeScale = val;
        }).setEaseInOutSine(), null);

        emissionModule.enabled = true;
    }

    public void OnTouchFixedUpdate()
    {
        if (Singleton<CCScenesManager>.Instance == null ||
            (Singleton<CCScenesManager>.Instance != null && Singleton<CCScenesManager>.Instance.isFading))
        {
            return;
        }

        allowInteraction = sceneController.AllowInteraction(CCTouchInfo.GetCurrentTouchPosition(transform, false));
        // Reacts only to the allowed-to-disallowed transition, so the slow-down tween is launched
        // once rather than every step.
        if (!allowInteraction && lastAllowInteraction)
        {
            emissionModule.enabled = false;
            CCTween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 0f, 0.5f).setOnUpdate((float val) =>
            {
                rollerAnimation.timeScale = val;
            }).setEaseInOutSine(), null);

            lastAllowInteraction = false;
            startedNotAllowingInteraction = true;
        }

        if (!IsInteractable)
        {
            return;
        }

        // Until OnTouchBegan has accepted a touch, each step calls it, so a touch held since
        // before the roller became interactable still gets the begin logic.
        if (isFirstTouch)
        {
            Debug.Log("is first touch in update");
            OnTouchBegan();
        }

        // Restart after a disallowed stretch; touchIsFar is recomputed so a touch that has moved
        // away makes the roller travel to it again.
        if (startedNotAllowingInteraction && !lastAllowInteraction && allowInteraction)
        {
            touchIsFar = Mathf.Abs(transform.position.x - CCTouchInfo.GetCurrentTouchPosition(transform, false).x) > 1f;

            if (rollerClip != null)
            {
                rollerClip.SetTargetVolume(1f);
            }
            
            CCTween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 1f, 1f).setOnUpdate((float val) =>
            {
                rollerAnimation.timeScale = val;
            }).setEaseInOutSine(), null);

            emissionModule.enabled = true;

            startedNotAllowingInteraction = false;
        }

        // With the tool disabled the current touch is ended forcibly.
        if (!canUseTool)
        {
            CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd();

            return;
        }

        // Dirt is hidden before the allowInteraction check, so it is cleared even while moving is
        // disallowed: with distanceToEraseDirt 0.4 and the roller at x = 2, every active dirt
        // sprite with x above 1.6 is hidden.
        foreach (SpriteRenderer dirt in dirtChildrenSprites)
        {
            if (dirt.gameObject.activeInHierarchy)
            {
                if (transform.position.x - distanceToEraseDirt < dirt.transform.position.x)
                {
                    dirt.gameObject.SetActive(false);
                }
            }
        }

        if (!allowInteraction)
        {
            return;
        }

        // Far touch: the roller moves toward the touch at moveSpeed units per second with y held
        // at its own height; the target z of -0.2 is part of the direction too.
        if (touchIsFar)
        {
            Vector3 tPos = CCTouchInfo.GetCurrentTouchPosition(transform, false);
            tPos.z = -0.2f;
            tPos.y = transform.position.y;

            Vector3 dir = tPos - transform.position;

            // If the touch has come within 0.75 units in x the roller does not move this step, and
            // the check below then switches to direct following.
            dir = Mathf.Abs(dir.x) < 0.75f ? Vector3.zero : (tPos - transform.position).normalized;

            // Moving purely in x with moveSpeed 10 and a 0.02 s step, the roller covers 0.2 units
            // per step; from x = 0 toward a touch at 3 it switches at x = 2.2 and stores an offset
            // of 0.8.
            Vector3 moveValue = dir * moveSpeed * Time.deltaTime;

            transform.position += moveValue;

            if (Mathf.Abs(transform.position.x - CCTouchInfo.GetCurrentTouchPosition(transform, false).x) < 1f)
            {
                touchXDistanceFromCenter = CCTouchInfo.GetCurrentTouchPosition(transform, false).x - transform.position.x;
                touchIsFar = false;
            }
        }
        else
        {
            // Near touch: the roller keeps the stored offset, so only x follows the finger.
            Vector3 finalPos = new Vector3(CCTouchInfo.GetCurrentTouchPosition(transform, false).x - touchXDistanceFromCenter, transform.position.y,
                transform.position.z);
            transform.position = finalPos;
        }

        // Reached only when interaction is allowed, so this records the allowed state for the next
        // transition check.
        lastAllowInteraction = allowInteraction;
    }

    public void OnTouchEnded()
    {
        if (Singleton<CCScenesManager>.Instance == null ||
            (Singleton<CCScenesManager>.Instance != null && Singleton<CCScenesManager>.Instance.isFading))
        {
            return;
        }

        // Unity's overloaded == reports a destroyed component as null, so this stops work on a
        // roller that is already destroyed.
        if (this == null || transform == null)
        {
            return;
        }

        if (rollerClip != null)
        {
            rollerClip.SetTargetVolume(0f);
        }

        // When GetXScreenPositionInPorcentage gives less than 33 and the tool is enabled, the
        // roller glides over 0.5 s to one unit left of rollCleanerLimit and only then stops
        // animating; otherwise it stops at once.
        if (CCScreenInfo.GetXScreenPositionInPorcentage(transform.position, false) < 33f && canUseTool)
        {
            var xPos = sceneController.rollCleanerLimit.position.x;
            xPos -= 1f;
            CCTween.Launch(LeanTween.moveX(gameObject, xPos, 0.5f).setEaseInOutSine(), SetRollerNotAnimated);
        }
        else
        {
            SetRollerNotAnimated();
        }
    }

    private void SetRollerNotAnimated()
    {
        // Clearing isUsingTool lets FixedUpdate request touch assignment again in the dirtyCar
        // state; the spin winds down over 0.5 s.
        isUsingTool = false;
        emissionModule.enabled = false;
        CCTween.Launch(LeanTween.value(rollerAnimation.gameObject, rollerAnimation.timeScale, 0f, 0.5f).setOnUpdate((float val) =>
        {
            rollerAnimation.timeScale = val;
        }).setEaseInOutSine(), null);
    }
}
