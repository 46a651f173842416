/*
 * A tappable sign in a minigame that switches the player to the next vehicle and reloads the paint
 * shop. It stays inert for one second after Start; on maps that are not minigame maps it hides its
 * sprite and never becomes interactive. While not held it wiggles around z at random intervals. A
 * press enlarges it. A release over its own collider plays a sound, slides the back button away,
 * stops tutorial and ping-pong animations, advances DataRoadworks.carID and fades to the Paintshop
 * scene; either way the scale is tweened back.
 */
using UnityEngine;
using ELLEDEX;
using ELLEDEX.Functions;
using UnityEngine.UI;
using CR.Interfaces;
using CR.Managers;

namespace CR
{
    public class PaintshopChangeVehicleButton : MonoBehaviour, IInteractable
    {
        [Header("Sound")]
        public string onButtonClickedSound = "Test";

        [Header("On Click Effects")]
        public float scaleTime = 0.2f;
        public float sumScale = 0.5f;
        public GameObject particlesWhenClicked;

        [Header("Random Rotation")]
        public Vector2 randomTimerMoveRange = new Vector2(2, 5);
        public float rotationDestination = 15;
        public float rotationTime = 0.2f;
        public int numOfRotations = 5;

        public bool endPingPongMovements = false;

        [HideInInspector]
        public TutorialPlaceSpawnedObject dragAndDropTutorial;
        [HideInInspector]
        public Button goBackButton;

        [HideInInspector]
        public PizzaController pizza;
        [HideInInspector]
        public DestroyerSceneController destroyer;
        [HideInInspector]
        public PaintshopControllerCR painter;

        private Vector3 originalScale;
        /// <summary>
        /// Set on touch begin and cleared on touch end even when the button is not interactive;
        /// while true the idle wiggle timer is paused.
        /// </summary>
        private bool isSelected;

        //Local Variables
        private float timer;
        private float maxTime;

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

        void Start()
        {
            isInteractable = false;
            if (!DataRoadworks.Instance.isMinigameMap)
            {
                GetComponent<SpriteRenderer>().enabled = false;
            }
            else
            {
                Invoke("EnableIsInteractable", 1f);
            }

            // First looks only among parents, and only when neither pizza nor destroyer was
            // assigned beforehand.
            if (pizza == null && destroyer == null)
            {
                pizza = GetComponentInParent<PizzaController>();
                destroyer = GetComponentInParent<DestroyerSceneController>();
                painter = GetComponentInParent<PaintshopControllerCR>();
            }

            // Scene-wide fallback: a PizzaController wins; only without one is a
            // DestroyerSceneController searched, and only without both is a PaintshopControllerCR
            // searched while painter is still empty.
            if (pizza == null && destroyer == null)
            {
                if (pizza == null)
                    pizza = FindObjectOfType<PizzaController>();

                if (pizza == null)
                {
                    if (destroyer == null)
                    {
                        destroyer = FindObjectOfType<DestroyerSceneController>();
                    }

                    if (destroyer == null && painter == null)
                    {
                        painter = FindObjectOfType<PaintshopControllerCR>();
                    }
                }
            }

            if (goBackButton == null) { goBackButton = FindObjectOfType<LoadSceneOnClickCanvasCR>().GetComponent<Button>(); }
            if (dragAndDropTutorial == null) { dragAndDropTutorial = FindObjectOfType<TutorialPlaceSpawnedObject>(); }

            originalScale = transform.localScale;
            // With the default range (2, 5) the first wiggle comes after 2 to 5 seconds; each
            // wiggle picks a new wait.
            maxTime = Random.Range(randomTimerMoveRange.x, randomTimerMoveRange.y);
        }

        void Update()
        {
            if (!isSelected)
            {
                timer += Time.deltaTime;
                if (timer > maxTime)
                {
                    timer = 0;
                    maxTime = Random.Range(randomTimerMoveRange.x, randomTimerMoveRange.y);

                    // Cancelling any running z rotation first keeps two ping-pongs from fighting;
                    // the swing goes to rotationDestination and back numOfRotations times.
                    Tween.CancelTween(gameObject, Constants.Tween.rotationZ, null);
                    Tween.Launch(LeanTween.rotateZ(gameObject, rotationDestination, rotationTime).setLoopPingPong(numOfRotations));
                }
            }
        }

        public void OnTouchBegan()
        {
            if (Singleton<ScenesManager>.Instance.IsFading)
            {
                return;
            }

            isSelected = true;
            if (!IsInteractable)
            {
                return;
            }

            // Adds sumScale to x and y and fixes z at 1, e.g. (1, 1, 1) with 0.5 becomes (1.5,
            // 1.5, 1).
            Vector3 norm = new Vector3(transform.localScale.x + sumScale, transform.localScale.y + sumScale, 1.0f);
            Tween.Launch(LeanTween.scale(gameObject, norm, scaleTime));
        }

        public void OnTouchFixedUpdate()
        {
            if (!IsInteractable)
            {
                return;
            }
        }

        public void OnTouchEnded()
        {
            if (Singleton<ScenesManager>.Instance.IsFading)
            {
                return;
            }

            isSelected = false;
            if (!IsInteractable)
            {
                return;
            }

            // The release counts as a click only when the touch point lies on this button's own
            // collider, so dragging off and letting go just restores the scale.
            if (Physics2D.OverlapPoint(CCTouchInfo.GetCurrentTouchPosition(transform)) == GetComponent<Collider2D>())
            {
                // Turned off at once so a second release during the fade can't advance carID
                // again.
                isInteractable = false;

                SoundManager.PlaySound(onButtonClickedSound);
                if (goBackButton)
                {
                    goBackButton.interactable = false;
                    Tween.Launch(LeanTween.moveX(goBackButton.GetComponent<RectTransform>(), -150f, 1.5f).setEaseInOutSine());
                }

                if (dragAndDropTutorial)
                {
                    dragAndDropTutorial.animate = false;
                }
                if (particlesWhenClicked)
                {
                    GameObject particles = Instantiate(particlesWhenClicked);
                    particles.transform.position = CCTouchInfo.GetCurrentTouchPosition(transform);
                    particles.transform.parent = null;
                }

                if(endPingPongMovements)
                {
                    PingPongRotationInRandomTime[] obj= FindObjectsOfType<PingPongRotationInRandomTime>();
                    foreach(var item in obj)
                    {
                        item.CancelTweens();
                        item.animate = false;
                    }
                }

                // carID steps through -1, 0, 1, 2, 3 and then wraps: 3 plus 1 is 4, which is above
                // 3 and becomes -1.
                DataRoadworks.Instance.carID += 1;
                if (DataRoadworks.Instance.carID > 3)
                {
                    DataRoadworks.Instance.carID = -1;
                }

                Singleton<ScenesManager>.Instance.FadeAndLoadScene("Paintshop");
            }

            Tween.CancelTween(gameObject, Constants.Tween.scale);
            SetToOriginalScale();
        }

        private void SetToOriginalScale()
        {
            // ScaleObjectInScreenSpace is re-enabled only after the scale is back at
            // originalScale; the callback expects that component on this object.
            Tween.Launch(LeanTween.scale(gameObject, originalScale, scaleTime), () => GetComponent<ScaleObjectInScreenSpace>().enabled = true);
        }

        private void EnableIsInteractable()
        {
            isInteractable = true;
        }
    }
}
