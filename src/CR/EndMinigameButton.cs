using UnityEngine;
using UnityEngine.UI;
using ELLEDEX;
using Common.Firebase;
using MM.Constants;
using CR.Interfaces;
using ELLEDEX.Functions;
using CR.Managers;

namespace CR
{
    /// <summary>
    /// End the game with this button.
    /// </summary>
    public class EndMinigameButton : MonoBehaviour, IInteractable
    {
        #region VARIABLES
        /// <summary>
        /// The clicked sound.
        /// </summary>
        [Header("Sound")]
        public string onButtonClickedSound = "Test";
        /// <summary>
        /// The particles when clicked.
        /// </summary>
        public GameObject particlesWhenClicked;

        /// <summary>
        /// Do we need to end all ping pong movements of the objects.
        /// </summary>
        public bool endPingPongMovements;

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

        bool isInteractable = true;

        Vector3 originalScale;

        [Header("On Click Effects")]
        public float scaleTime = 0.2f;
        public float sumScale = 0.5f;

        [Header("Random Rotation")]
        public Vector2 randomTimerMoveRange = new Vector2(2, 5);
        public float rotationDestination = 15;
        public float rotationTime = 0.2f;
        public int numOfRotations = 5;

        //selected
        bool isSelected;

        //timer
        float timer;
        float maxTime;
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:CR.EndMinigameButton"/> is interactable.
        /// </summary>
        /// <value><c>true</c> if is interactable; otherwise, <c>false</c>.</value>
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


        #region MONOBEHAVIOUR
        // Use this for initialization
        void Start()
        {
			// Controllers are looked up only when none was set in the inspector; a parent lookup
			// is tried first so a button inside a minigame prefab binds to its own controller.
			if(pizza == null && destroyer == null && painter == null)
			{
				pizza = GetComponentInParent<PizzaController>();
				destroyer = GetComponentInParent<DestroyerSceneController>();
				painter = GetComponentInParent<PaintshopControllerCR>();
			}
			//if no parent controller see in children or the scene
			if(pizza == null && destroyer == null && painter == null)
			{
				// Scene-wide search runs in a fixed priority, pizza then destroyer then painter,
				// and stops at the first kind found, so only one controller is ever bound by this
				// path.
				if(pizza == null)
				{
					pizza = FindObjectOfType<PizzaController>();
				}
				if(pizza == null)
				{
					
					if(destroyer == null)
					{
						destroyer = FindObjectOfType<DestroyerSceneController>();
					}
					if(destroyer == null && painter == null)
					{
						painter = FindObjectOfType<PaintshopControllerCR>();
					}
				}
			}
            if (goBackButton == null)
            {
                
                // Throws if the scene has no LoadSceneOnClickCanvasCR, because GetComponent is
                // called on the result without a null check.
                goBackButton = FindObjectOfType<LoadSceneOnClickCanvasCR>().GetComponent<Button>();
            }
            if (dragAndDropTutorial == null)
            {
                dragAndDropTutorial = FindObjectOfType<TutorialPlaceSpawnedObject>();
            }

            originalScale = transform.localScale;
            // Seconds until the first idle wobble, drawn from the inspector range; with the
            // default (2, 5) it falls between 2 and 5 seconds.
            maxTime = Random.Range(randomTimerMoveRange.x, randomTimerMoveRange.y);
        }

        // Update is called once per frame
        void Update()
        {
            // The idle wobble only counts down while the button is not held, so it never fights
            // the press-scale tween.
            if (!isSelected)
            {
                timer += Time.deltaTime;
                if (timer > maxTime)
                {
                    timer = 0;
                    maxTime = Random.Range(randomTimerMoveRange.x, randomTimerMoveRange.y);
                    // Cancels the previous Z rotation tween before the ping-pong rotation is launched.
                    Tween.CancelTween(gameObject, TweenAction.ROTATE_Z);

                    // Rotates to rotationDestination degrees and back numOfRotations times; with
                    // the defaults that is 15 degrees, 0.2 s per leg, 5 loops.
                    Tween.Launch(LeanTween.rotateZ(gameObject, rotationDestination, rotationTime).setLoopPingPong(numOfRotations));
                }
            }
        }
        #endregion

        #region INTERACTABLE INTERFACE

        /// <summary>
        /// What do we want to do when the tool is touched.
        /// </summary>
        public void OnTouchBegan()
        {
            // While a scene fade is running, touches are ignored entirely, including the selected
            // flag.
            if (ScenesManager.Instance.IsFading)
                return;

            // Selection is set before the interactable check, so even a disabled button pauses its
            // idle wobble while held.
            isSelected = true;



            if (!IsInteractable)
                return;

            // Grows by a fixed amount rather than a factor: a scale of (1, 1) becomes (1.5, 1.5)
            // with the default sumScale; Z is forced to 1.
            Vector3 newScale = new Vector3(transform.localScale.x + sumScale, transform.localScale.y + sumScale, 1f);
            Tween.Launch(LeanTween.scale(gameObject, newScale, scaleTime));


        }

        /// <summary>
        /// Whats done on fixed update
        /// </summary>
        public void OnTouchFixedUpdate()
        {
            if (!IsInteractable)
                return;


		

        }

        /// <summary>
        /// Whats done when we finish using the tool. Called by the touch manager
        /// </summary>
        public void OnTouchEnded()
        {
            if (ScenesManager.Instance.IsFading)
                return;

            isSelected = false;

            if (!IsInteractable)
                return;

            // The minigame ends only if the finger is released over this button's own collider;
            // sliding off before release just restores the scale.
            if (Physics2D.OverlapPoint(CCTouchInfo.GetCurrentTouchPosition(transform)) == GetComponent<Collider2D>())
            {
                // Cleared first so a second release cannot run the ending effects twice.
                isInteractable = false;

                SoundManager.PlaySound(onButtonClickedSound);
                GaManagerRoadworks.SetCurrentScreen("road", ScreenTypeRoadworks.Game);

                //animate moving the go back button and locking it from being interactable
                if (goBackButton) {
                    goBackButton.interactable = false;
                    // Slides the back button to x = -150 so it cannot be used while the minigame
                    // is ending.
                    Tween.Launch(LeanTween.moveX(goBackButton.GetComponent<RectTransform>(), -150, 1.5f).setEaseInOutSine());
                }


                if (dragAndDropTutorial)
                    dragAndDropTutorial.animate = false;

				//create particles
                if (particlesWhenClicked)
                {
                    GameObject particles = Instantiate(particlesWhenClicked);
                    particles.transform.position = CCTouchInfo.GetCurrentTouchPosition(transform);
                    // Particles are detached so they stay where the finger was, whatever happens
                    // to this button.
                    particles.transform.parent = null;
                }

                //if it's set to true, cancel all ping pong movements
                if(endPingPongMovements)
                {
                    PingPongRotationInRandomTime[] pingPongs = GameObject.FindObjectsOfType<PingPongRotationInRandomTime>();
                    foreach(PingPongRotationInRandomTime pin in pingPongs)
                    {
                        pin.CancelTweens();
                        pin.animate = false;
                    }
                }

                // Only one ending runs, in priority pizza, destroyer, painter, matching the lookup
                // order in Start.
                if (pizza)
                {
                    pizza.StartEatingPizza();
                }
                else if (destroyer)
                {
                    destroyer.ExploteEverything();
                }
                else if(painter)
                {
                    //end the touch doing effects and call the method that ends the scene
                    CarPainter[] painters = FindObjectsOfType<CarPainter>();
                    // Every CarPainter is locked before the fade, so painting cannot go on during
                    // the one-second fade.
                    for (int i = 0; i < painters.Length; i++)
                    {
                        painters[i].IsInteractable = false;
                    }
                        

                    Tween.Launch(LeanTween.alpha(gameObject, 0, 1), () =>
                    {
                        // Ends the paint scene only after the button has faded fully out.
                        painter.EndScene(true);
                    });
                    
                }
            }

            // Runs on every release, ending or not, so the press growth never sticks.
            Tween.CancelTween(gameObject, TweenAction.SCALE);
            SetToOriginalScale();
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Sets to original scale.
        /// </summary>
        void SetToOriginalScale()
        {
            Tween.Launch(LeanTween.scale(gameObject, originalScale, scaleTime), delegate
            {
                // Assumes a ScaleObjectInScreenSpace component on this object; it is re-enabled
                // only after the scale is back to its original size.
                GetComponent<ScaleObjectInScreenSpace>().enabled = true;
            });
        }

        #endregion
    }
}
