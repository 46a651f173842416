/*
 * Provides the button that ends a minigame and triggers whichever scene controller it belongs to:
 * a pizza, destroyer or paintshop controller. Start first looks for that controller among the
 * parents and then across the scene, and it also caches the back button and the drag-and-drop
 * tutorial. While the button is not held, Update starts a ping-pong Z wiggle at random intervals.
 * A touch enlarges the button. A release over its own collider disables it, hides the back button,
 * stops the tutorial and the ping-pong animations, spawns particles and runs one controller's end
 * action. Every interactable release then tweens the button back to its starting scale.
 */
using UnityEngine;
using EvraLio.Functions;
using EvraLio.Interfaces;
using UnityEngine.UI;
using ELLEDEX;

public class EndMinigameButton : MonoBehaviour, IInteractable
{
	public GameObject particlesWhenClicked;
	public bool endPingPongMovements;

	#region IInteractable Implementation
	public bool IsInteractable { get { return isInteractable; } set { isInteractable = value; } }
	#endregion

	[Header("Sound")]
	public string onButtonClickedSound = "Test"; 

	[Header("On Click Effects")]
	public float scaleTime = 0.2f;
	public float sumScale = 0.5f;

	[Header("Random Rotation")]
	public Vector2 randomTimerMoveRange = new Vector2(2.0f, 5.0f);
	public float rotationDestination = 15.0f;
	public float rotationTime = 0.2f;
	public int numOfRotations = 5;
	[HideInInspector]
	public TutorialPlaceSpawnedObject dragAndDropTutorial;
	[HideInInspector]
	public Button goBackButton;
	[HideInInspector]
	public PizzaController pizza;
	[HideInInspector]
	public DestroyerSceneController destroyer;
	[HideInInspector]
	public PaintshopController painter;
	Vector3 originalScale;
	bool isInteractable = true;
	bool isSelected;
	float timer;
	float maxTime;

	void Start()
	{
		// The parent lookup runs only when none of the three controllers was set in the inspector.
		if(pizza == null && destroyer == null && painter == null)
		{
			pizza = GetComponentInParent<PizzaController>();
			destroyer = GetComponentInParent<DestroyerSceneController>();
			painter = GetComponentInParent<PaintshopController>();
		}

		// The scene-wide fallback finds at most one controller: pizza first, then destroyer, and
		// painter only if neither of those exists.
		if(pizza == null && destroyer == null && painter == null)
		{
			if(pizza == null)
				pizza = FindObjectOfType<PizzaController>();
			
			if(pizza == null)
			{
				if(destroyer == null)
					destroyer = FindObjectOfType<DestroyerSceneController>();

				if(destroyer == null && painter == null)
					painter = FindObjectOfType<PaintshopController>();
			}
		}

		if(goBackButton == null)
		{
			goBackButton = FindObjectOfType<LoadSceneOnClickCanvas>().GetComponent<Button>();
		}

		if(dragAndDropTutorial == null)
		{
			dragAndDropTutorial = FindObjectOfType<TutorialPlaceSpawnedObject>();
		}

		// This is captured before any touch tween, so SetToOriginalScale returns to the scale the
		// button had at start.
		originalScale = transform.localScale;
		// The wait is drawn from the range, so the default (2, 5) gives a pause of 2 to 5 seconds
		// before each wiggle.
		maxTime = Random.Range(randomTimerMoveRange.x, randomTimerMoveRange.y);
	}

	void Update()
	{
		// The timer stops while the button is held and resumes from the same value afterwards, so
		// no wiggle starts mid-press.
		if(!isSelected)
		{
			timer += Time.deltaTime;

			if(timer > maxTime)
			{
				timer = 0;
				maxTime = Random.Range(randomTimerMoveRange.x, randomTimerMoveRange.y);
				// Any running Z rotation is cancelled first. The new tween then swings to
				// rotationDestination degrees and back numOfRotations times.
				gameObject.CancelTween(TweenAction.ROTATE_Z);
				CCTween.Launch(LeanTween.rotateZ(gameObject, rotationDestination, rotationTime).setLoopPingPong(numOfRotations));
			}
		}
	}

	#region IInteractable Implementation

	public void OnTouchBegan()
	{
		// This is set before the interactable check, so the wiggle also pauses when a disabled
		// button is pressed.
		isSelected = true;
		if(!IsInteractable) return;

		// sumScale is added to the current scale and z is forced to 1. For example, (1, 1) with
		// the default 0.5 grows to (1.5, 1.5, 1).
		Vector3 newScale = new Vector3(transform.localScale.x + sumScale, transform.localScale.y + sumScale, 1);
		CCTween.Launch(LeanTween.scale(gameObject, newScale, scaleTime));
	}

	public void OnTouchFixedUpdate()
	{
		if(!IsInteractable) return;
	}

	public void OnTouchEnded()
	{
		isSelected = false;
		if(!IsInteractable) return;

		// A release counts as a click only if the collider under the current touch point is this
		// button's. Releasing elsewhere just restores the scale.
		if (Physics2D.OverlapPoint (CCTouchInfo.GetCurrentTouchPosition (transform)) == GetComponent<Collider2D> ())
		{
			// After this, later presses still pause the wiggle but return before any scaling or
			// click handling.
			isInteractable = false;
			SoundManager.PlaySound(onButtonClickedSound);
			FirebaseManager.SetCurrentScreen("road", ScreenType.Game);
			if(goBackButton)
			{
				goBackButton.interactable = false;
				CCTween.Launch(LeanTween.moveX(goBackButton.GetComponent<RectTransform>(), -150.0f, 1.5f).setEaseInOutSine());
			}

			if(dragAndDropTutorial)
			{
				dragAndDropTutorial.animate = false;
			}

			if (particlesWhenClicked)
			{
				GameObject newParticles = GameObject.Instantiate(particlesWhenClicked);
				newParticles.transform.position = CCTouchInfo.GetCurrentTouchPosition(transform);
				// Unparenting keeps the particles where they were spawned, independent of this
				// button.
				newParticles.transform.parent = null;
			}

			if(endPingPongMovements)
			{
				PingPongRotationInRandomTime[] pingpongingObjects = FindObjectsOfType<PingPongRotationInRandomTime>();
				foreach (PingPongRotationInRandomTime p in pingpongingObjects)
				{
					p.CancelTweens();
					p.animate = false;
				}
			}
				
			// Exactly one end action runs, in the priority pizza, destroyer, paintshop.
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
				// Painting is locked on every car body first. The button then fades out over 1
				// second, and only after that is EndScene(true) called.
				CarPainter[] carBodys = FindObjectsOfType<CarPainter>();
				for(int i = 0; i < carBodys.Length; i++)
				{
					carBodys[i].IsInteractable = false;
				}

				CCTween.Launch(LeanTween.alpha(gameObject, 0, 1.0f), () => painter.EndScene(true));
			}
		}

		// This runs on every interactable release, whether or not it counted as a click.
		gameObject.CancelTween(TweenAction.SCALE);
		SetToOriginalScale();
	}
	#endregion

	void SetToOriginalScale()
	{
		// When the shrink finishes, the ScaleObjectInScreenSpace on this object is re-enabled, so
		// that component must be present.
		CCTween.Launch(LeanTween.scale(gameObject, originalScale, scaleTime), () => GetComponent<ScaleObjectInScreenSpace>().enabled = true);
	}
}
