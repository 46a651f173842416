/*
 * Drives a touch-controlled shower hose. While a touch is held and the scene controller allows
 * interaction at that point, the anchor startPoint slides sideways and the head showerMover
 * follows the finger within maxDistance of the anchor. The head turns to face the finger, with
 * rain and a looping sound on. FixedUpdate keeps the line drawn between the last chain link and
 * the head, and stops the rain when the tool can't be used. On release the rain stops, and once
 * few bubbles remain on the scene's rollCleaner, all of them are marked to clean themselves.
 */
using UnityEngine;

using EvraLio.Functions;
using EvraLio.Interfaces;

public class ShowerController : MonoBehaviour, IInteractable
{
    #region Editor Variables
    public Transform startPoint;
    public Transform showerMover;
    public Transform minXBasePos, maxXBasePos;

    public bool autoMaxDistance = true;

    public SpriteRenderer headSprite;
    public LineRenderer lineRenderer;

    public Transform lastChain;
    public RainMaker rainMaker;
    
    public bool canUseTool = true;
    public bool isUsingTool;
    public float maxDistance;
    #endregion

    #region Public Variables
    public int autoCleanMaxParticles = 5;

    public float tweenMultiply = 1.1f;
    public float tweenTime = 1f;

    public float showerMoveSpeed = 1f;

    public LavamaticSceneController sceneController;

    bool isFirstTouch = true;

    public bool allowInteraction = true;

    private bool isInteractable = true;

    public bool IsInteractable
    {
        get
        {
            return isInteractable;
        }
        set
        {
            isInteractable = value;
        }
    }

    #endregion

    #region Private Variables
    private SMLoopSound showerClip;

    private float audioSpeed;

    private Vector3 headStartingScale;
    #endregion

    #region Methods

    void Awake()
    {
        if (autoMaxDistance)
        {
            // With autoMaxDistance, the reach is the distance between the anchor and the head as
            // placed in the scene.
            maxDistance = Vector3.Distance(startPoint.position, showerMover.position);
        }
    }
    // Use this for initialization
    void Start()
    {
        sceneController = this.transform.root.GetComponent<LavamaticSceneController>();
        // The loop starts with the same targets it is set back to on release; a touch raises them
        // to (1, 1.1, 0.5).
        showerClip = SoundManager.InitLoopSound(sceneController.showerSound, 0, 1, 0.5f);
        if (showerClip != null)
        {
            showerClip.SetTargetValues(0, 1, 0.5f);
        }

        // Kept so the first touch can return the head from the Tween pulse to its real size.
        headStartingScale = headSprite.transform.localScale;
    }

    void FixedUpdate()
    {
        if (lineRenderer)
        {
            Vector3 linePoint0 = lastChain.position;
            lineRenderer.SetPosition(0, linePoint0);

            Vector3 linePoint1 = showerMover.position;
            linePoint1.z = linePoint1.z + 0.1f;
            lineRenderer.SetPosition(1, linePoint1);
        }

        if (!allowInteraction)
        {
            return;
        }

        if (!canUseTool)
        {
            isUsingTool = false;
            rainMaker.animate = false;
            return;
        }
    }

    private void OnDestroy()
    {
        SoundManager.StopLoopSoundClip(showerClip, false);
    }

    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        Vector3 fingerTouch = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        fingerTouch.z = 0;

        Gizmos.DrawLine(startPoint.position, fingerTouch);

        Gizmos.DrawWireSphere(startPoint.position, maxDistance);
    }
    #endregion

    #region IInteractable
    public void OnTouchBegan()
    {
        // Touches are ignored without a scene manager or while it fades.
        if (Singleton<CCScenesManager>.Instance == null || (Singleton<CCScenesManager>.Instance != null && Singleton<CCScenesManager>.Instance.isFading))
        {
            return;
        }

        allowInteraction = sceneController.AllowInteraction(EvraLio.Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform));

        if (!allowInteraction)
        {
            return;
        }

        if (isFirstTouch)
        {
            // isFirstTouch clears only when a scale tween was found and cancelled, so until Tween
            // has run, every touch checks again.
            if (EvraLio.Functions.CCTween.HasTweenOfType(headSprite.gameObject, TweenAction.SCALE))
            {
                EvraLio.Functions.CCTween.CancelTween(headSprite.gameObject, TweenAction.SCALE, null);
                EvraLio.Functions.CCTween.Launch(LeanTween.scale(headSprite.gameObject, headStartingScale, 0.5f).setEaseInOutSine(), null);
                isFirstTouch = false;
            }
        }

        isUsingTool = allowInteraction;
        rainMaker.animate = allowInteraction;

        if (showerClip != null)
        {
            showerClip.SetTargetValues(1, 1.1f, 0.5f);
        }
    }

    public void OnTouchFixedUpdate()
    {
        if (Singleton<CCScenesManager>.Instance == null || (Singleton<CCScenesManager>.Instance != null && Singleton<CCScenesManager>.Instance.isFading))
        {
            return;
        }

        allowInteraction = sceneController.AllowInteraction(CCTouchInfo.GetCurrentTouchPosition(transform));

        if (!allowInteraction)
        {
            rainMaker.animate = false;
            isUsingTool = false;
            return;
        }

        if (!canUseTool)
        {
            isUsingTool = false;
            rainMaker.animate = false;
            return;
        }

        isUsingTool = allowInteraction;
        rainMaker.animate = allowInteraction;

        if (!allowInteraction)
        {
            return;
        }

        //Follow Touch Position
        Vector3 fingerTouch = CCTouchInfo.GetCurrentTouchPosition(transform);
        fingerTouch.z = -0.2f;

        Vector3 clampedPos = fingerTouch;
        clampedPos.y = startPoint.position.y;
        clampedPos.x = Mathf.Clamp(clampedPos.x, minXBasePos.position.x, maxXBasePos.position.x);
        // x is clamped to the base limits, then halved. For limits -4..4 and a touch at x 3, the
        // anchor heads for x 1.5 at its own height.
        clampedPos.x = clampedPos.x / 2;

        Vector3 targetDir = (clampedPos - startPoint.position).normalized;
        // Each step is showerMoveSpeed times the frame time long, so the anchor and head ease
        // toward their targets instead of jumping.
        Vector3 targetPos = targetDir * showerMoveSpeed * Time.deltaTime;
        startPoint.GetComponent<Rigidbody2D>().MovePosition(startPoint.position + targetPos);

        if (Vector3.Distance(fingerTouch, startPoint.position) <= maxDistance)
        {
            targetDir = (fingerTouch - showerMover.position).normalized;
            targetPos = targetDir * showerMoveSpeed * Time.deltaTime;
            showerMover.GetComponent<Rigidbody2D>().MovePosition(showerMover.position + targetPos);
        }
        else
        {
            // Beyond reach, the head aims at the point maxDistance from the anchor toward the
            // finger. For example, anchor (0,0), reach 2 and touch (4,0) give (2,0,-0.2).
            Vector3 dir = new Vector2(fingerTouch.x - startPoint.position.x, fingerTouch.y - startPoint.position.y).normalized;
            dir.z = 0;
            Vector3 maxDistanceHit = new Vector3(
                startPoint.position.x + dir.x * maxDistance,
                startPoint.position.y + dir.y * maxDistance,
                -0.2f);

            targetDir = (maxDistanceHit - showerMover.position).normalized;
            targetPos = targetDir * showerMoveSpeed * Time.deltaTime;
            showerMover.GetComponent<Rigidbody2D>().MovePosition(showerMover.position + targetPos);
        }

        //Set Rotation
        Vector3 difference = fingerTouch - startPoint.position;
        float rotZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
        // Adding 90° makes the head's local -y axis point from the anchor toward the finger. A
        // touch straight to the right gives rotZ 0 and a 90° turn.
        showerMover.rotation = Quaternion.AngleAxis(rotZ + 90, Vector3.forward);
    }

    public void OnTouchEnded()
    {
        if (Singleton<CCScenesManager>.Instance == null || (Singleton<CCScenesManager>.Instance != null && Singleton<CCScenesManager>.Instance.isFading))
        {
            return;
        }

        isUsingTool = false;
        rainMaker.animate = false;

        if (showerClip != null)
        {
            showerClip.SetTargetValues(0, 1, 0.5f);
        }

        // With the default 5, bubbles are set to clean themselves only when five or fewer are
        // still visible; with none visible, nothing happens.
        if (sceneController.rollCleaner.visibleBubbles.Count <= autoCleanMaxParticles)
        {
            for (int i = 0; i < sceneController.rollCleaner.visibleBubbles.Count; i++)
            {
                sceneController.rollCleaner.visibleBubbles[i].GetComponent<ShowerBubbleSpawned>().autoClean = true;
            }
        }
    }
    #endregion

    #region Tween
    public void Tween()
    {
        // Pulses the head's scale up by tweenMultiply and back without end. The first accepted
        // touch that finds this tween cancels it.
        EvraLio.Functions.CCTween.Launch(
            LeanTween.scale(headSprite.gameObject,
            headSprite.transform.localScale * tweenMultiply,
            tweenTime).setEaseInOutSine().setLoopPingPong(-1), null
        );
    }
    #endregion
}
