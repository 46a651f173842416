/*
 * Drives a shower head on a chain in the car wash scene. The base (startPoint) follows the touch
 * sideways. The head (showerMover) follows the touch but is kept within maxDistance of the base,
 * and is turned to point along the base-to-touch line. Each touch callback first asks the root
 * LavamaticSceneController whether the point allows interaction, then toggles rainMaker and
 * isUsingTool and changes the loop sound's target values. FixedUpdate redraws a two-point line
 * from lastChain to the head and stops the spray whenever canUseTool is false.
 */
using UnityEngine;
using ELLEDEX;
using MM.Constants;
using ELLEDEX.Functions;
using CR.Interfaces;

namespace CR
{
    public class ShowerController : MonoBehaviour, IInteractable
    {
        public Transform startPoint;
        public Transform showerMover;
        public Transform minXBasePos;
        public Transform maxXBasePos;
        public SpriteRenderer headSprite;

        public bool autoMaxDistance = true;
        public bool canUseTool = true; //when the list of instantiated spheres is ready it will change this to false
        public int autoCleanMaxParticles = 5;

        public LineRenderer lineRenderer;
        public Transform lastChain;
        public RainMaker rainMaker;
        public bool isUsingTool;
        /// <summary>
        /// The head's reach from the base; with autoMaxDistance it is the distance between them as
        /// placed in the scene at Awake.
        /// </summary>
        public float maxDistance;

        public float tweenMultiply = 1.1f;
        public float tweenTime = 1f;

        public float showerMoveSpeed = 1f;

        public LavamaticSceneController sceneController;

        private SMLoopSound showerClip;
        private float audioSpeed;

        /// <summary>
        /// Cleared only once a running head scale tween has been found and cancelled, so the idle
        /// pulse from Tween() stops on the first allowed touch.
        /// </summary>
        private bool isFirstTouch = true;
        private Vector3 headStartingScale;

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

        void Awake()
        {
            if (autoMaxDistance)
            {
                maxDistance = Vector3.Distance(startPoint.position, showerMover.position);
            }
        }
        // Use this for initialization
        void Start()
        {
            sceneController = transform.root.GetComponent<LavamaticSceneController>();
            // The loop starts with the same target values that OnTouchEnded restores; OnTouchBegan
            // raises them to (1, 1.1, 0.5).
            showerClip = SoundManager.PlayLoopSound(sceneController.showerSound, 0f, 1f, 0.5f, true);
            if (showerClip != null)
            {
                showerClip.SetTargetValues(0f, 1f, 0.5f);
            }

            headStartingScale = headSprite.transform.localScale;
        }

        void FixedUpdate()
        {
            if (lineRenderer)
            {
                Vector3 firstVec = lastChain.position;
                lineRenderer.SetPosition(0, firstVec);
                Vector3 lastVec = showerMover.position;
                lastVec.z += 0.1f;
                lineRenderer.SetPosition(1, lastVec);
            }

            if(!allowInteraction)
            {
                return;
            }

            // canUseTool false overrides any active touch and stops the spray every physics step.
            if (!canUseTool)
            {
                isUsingTool = false;
                rainMaker.animate = false;
            }
        }

        private void OnDestroy()
        {
            SoundManager.StopLoopSound(showerClip);
        }

        void OnDrawGizmos()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // Uses the mouse and the main camera rather than the touch helper, so the line and
            // reach circle follow only the mouse.
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePos.z = 0;
            Gizmos.DrawLine(startPoint.position, mousePos);
            Gizmos.DrawWireSphere(startPoint.position, maxDistance);
        }

        public void OnTouchBegan()
        {
            if (Singleton<ScenesManager>.Instance == null || // ScenesManager doesn't exit
                (Singleton<ScenesManager>.Instance != null && Singleton<ScenesManager>.Instance.IsFading)) // In a later scene fade in state
            {
                return;
            }

            // The answer is stored, so FixedUpdate skips its canUseTool check while interaction is
            // refused.
            allowInteraction = sceneController.AllowInteraction(CCTouchInfo.GetCurrentTouchPosition(transform));
            if (!allowInteraction)
            {
                return;
            }

            if (isFirstTouch)
            {
                if (ELLEDEX.Tween.HasTweenOfType(headSprite.gameObject, Constants.Tween.scale))
                {
                    ELLEDEX.Tween.CancelTween(headSprite.gameObject, Constants.Tween.scale, null);
                    ELLEDEX.Tween.Launch(LeanTween.scale(headSprite.gameObject, headStartingScale, 0.5f).setEaseInOutSine());

                    isFirstTouch = false;
                }
            }

            isUsingTool = allowInteraction;
            rainMaker.animate = allowInteraction;

            if (showerClip != null)
            {
                showerClip.SetTargetValues(1f, 1.1f, 0.5f);
            }
        }

        public void OnTouchFixedUpdate()
        {
            if (Singleton<ScenesManager>.Instance == null || // ScenesManager doesn't exit
                (Singleton<ScenesManager>.Instance != null && Singleton<ScenesManager>.Instance.IsFading)) // In a later scene fade in state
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
            if(!allowInteraction)
            {
                return;
            }

            Vector3 mousePos = CCTouchInfo.GetCurrentTouchPosition(transform);
            mousePos.z = -0.2f;
            Vector3 pivotPoint = mousePos;
            pivotPoint.y = startPoint.position.y; //we need to rotate on the y axis, so to get the correct pivot we assume it's at the same height

            // The base x is clamped between the two markers and then halved relative to world x 0:
            // with markers at -8 and 8, a touch at x 6 stays 6 and becomes 3, so the base moves
            // toward (3, its own y).
            pivotPoint.x = Mathf.Clamp(pivotPoint.x, minXBasePos.position.x, maxXBasePos.position.x);
            pivotPoint.x = pivotPoint.x / 2f; //the whole movement only goes half of screen so we divide by two

            Vector3 direction = (pivotPoint - startPoint.position).normalized;
            // Moves showerMoveSpeed units per second toward the target, so the base and head lag
            // behind fast swipes.
            Vector3 velocity1 = direction * showerMoveSpeed * Time.deltaTime;
            startPoint.GetComponent<Rigidbody2D>().MovePosition(startPoint.position + velocity1);

            // Within reach, the head moves straight for the touch; otherwise it moves toward the
            // point at maxDistance from the base in the touch's direction, e.g. base (0, 0), reach
            // 4 and touch (0, 10) give (0, 4).
            if (Vector3.Distance(mousePos, startPoint.position) <= maxDistance)
            {
                direction = (mousePos - showerMover.position).normalized;
            }
            else
            {
                Vector3 directionVector = new Vector2(mousePos.x - startPoint.position.x, mousePos.y - startPoint.position.y).normalized;
                directionVector.z = 0;

                Vector3 destination = new Vector3(startPoint.position.x + directionVector.x * maxDistance, startPoint.position.y + directionVector.y * maxDistance, mousePos.z);
                direction = (destination - showerMover.position).normalized;
            }
            Vector3 velocity = direction * showerMoveSpeed * Time.deltaTime;
            showerMover.GetComponent<Rigidbody2D>().MovePosition(showerMover.position + velocity);

            Vector3 diff = mousePos - startPoint.position;
            float rotation = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;

            // Atan2 gives the base-to-touch angle and 90 degrees is added, e.g. a touch straight
            // above the base gives 90 and a rotation of 180 degrees around z.
            showerMover.rotation = Quaternion.AngleAxis(rotation + 90f, Vector3.forward);
        }

        public void OnTouchEnded()
        {
            if (Singleton<ScenesManager>.Instance == null || // ScenesManager doesn't exit
                (Singleton<ScenesManager>.Instance != null && Singleton<ScenesManager>.Instance.IsFading)) // In a later scene fade in state
            {
                return;
            }

            isUsingTool = false;
            rainMaker.animate = false;

            if (showerClip != null)
            {
                showerClip.SetTargetValues(0f, 1f, 0.5f);
            }

            // When few bubbles remain, e.g. 5 or fewer with the default, every visible one is
            // flagged autoClean on release; with 6 none are.
            if (sceneController.rollCleaner.visibleBubbles.Count <= autoCleanMaxParticles)
            {
                for (int i = 0; i < sceneController.rollCleaner.visibleBubbles.Count; i++)
                {
                    sceneController.rollCleaner.visibleBubbles[i].GetComponent<ShowerBubbleSpawned>().autoClean = true;
                }
            }

        }

        public void Tween()
        {
            // Pulses the head by tweenMultiply and back without end; the first allowed touch
            // cancels it.
            ELLEDEX.Tween.Launch(LeanTween.scale(headSprite.gameObject, headSprite.transform.localScale * tweenMultiply, tweenTime).setEaseInOutSine().setLoopPingPong(-1));
        }
    }
}
