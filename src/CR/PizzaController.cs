/*
 * Runs a pizza-making minigame as a per-frame state machine: the base grows along a curve, the
 * sauce fades in, ingredient spawners open, and then the pizza is eaten and the road scene loads
 * after a delay. Start resolves references and shrinks the pizza to its starting scale. Update
 * then dispatches on pizzaState and moves to the next state when each phase's condition is met.
 * The fields timer and playSound are shared across states and are reset at each transition. Spices
 * and the button are triggered by children of ingredientsSpawnedParent reporting IsPlaced, and
 * PlaceButton waits for the duration returned by the spice tween. StartEatingPizza is the public
 * entry that switches the machine into EatingPizza.
 */
using System.Collections;
using ELLEDEX.Functions;
using UnityEngine;
using UnityEngine.UI;

using CR.Interfaces;
using CR.Managers;

using ELLEDEX;
using System;
using Random = UnityEngine.Random;

namespace CR
{
	public class PizzaController : MonoBehaviour, IInteractable, ISoundLoader
	{
		/// <summary>
		/// States follow declaration order. Update moves DoingBase to AddingSauce to
		/// AddingIngredients, and StartEatingPizza sets EatingPizza. PizzaEatenWait does nothing,
		/// so the scene load in PizzaEaten runs only once.
		/// </summary>
		public enum PizzaState
		{
			DoingBase,
			AddingSauce,
			AddingIngredients,
			EatingPizza,
			PizzaEaten,
			PizzaEatenWait,
		}

		[Header("Sounds")]
		public string baseMakingSound = "Test";
		public string tomatoSauceSound = "Test";
		public string[] ingredientPlacedOnPizzaSounds;
		public string[] ingredientPlacedOutsidePizzaSounds;
		public string[] pizzaBiteSounds;
		public string poppingIngredientsSound = "Test";
		public string poppingSpicesSound = "Test";

		[Header("References and States")]
		public Transform pizzaTransform;
		public Transform sauceTransform;
		public Transform plancheTransform;
		public Transform pizzaTween;
		public PizzaState pizzaState;

		private ScaleObjectInScreenSpace pizzaScaler;

		[Header("Base Pizza Creation")]
		[Range(0f, 100f)]
		public float startingPizzaScale = 10f;
		/// <summary>
		/// Only a default, because Start overwrites it with the scaler's current Y proportion
		/// before shrinking the pizza.
		/// </summary>
		private float finalPizzaScale = 38f;
		public float pizzaScaleVelocity = 1f;
		public AnimationCurve pizzaScaleCurve = AnimationCurve.EaseInOut(0f, 0.0f, 1f, 1f);

		[Header("Making Sauce")]
		public float sauceAppearenceSpeed = 0.1f;
		public float waitingTimeBeforeSauceAppareance = 2f;
		public float waitingTimeAfterSauceDone = 2f;

		[Header("Placing Ingredients")]
		public PizzaIngredientsSelector ingredientsSelector;
		public Transform ingredientsSpawnedParent;
		[SerializeField]
		private InteractableObjectSpawner[] ingredientSpawners;
		public float ingredientsMovementSpeed = 0.25f;
		public AnimationCurve ingredientsAppearenceMovementCurve = AnimationCurve.EaseInOut(0f, 0.0f, 1f, 1f);
		public int sortingOrder = 2;
		public float timeToShowTutorial = 5f;

		[Header("Eat Pizza")]
		public Transform camEndPos;
		public PizzaBitesMasker bitePizza;
		[Header("Pizza Eaten")]
		public float timeToWaitBeforeExitingScene = 2f;

		[HideInInspector]
		public CircleCollider2D pizzaCollider;

		private float pizzaScale;
		private float animationTime;
		private float sauceAlpha;
		private float ingredientsStartPosition;
		private float ingredientsFinalPosition;
		private float ingredientsXPosition;

		public bool allowInteraction = true;
		public bool spicesPlaced;
		public bool buttonPlaced;

		/// <summary>
		/// Fallback wait for PlaceButton. PlaceSpices replaces it with the real duration of the
		/// spice tween.
		/// </summary>
		private float spicesTimeToPosition = 3f;

		/// <summary>
		/// Counts the pre-sauce wait and later the exit delay, while timer2 counts the hold after
		/// the sauce is opaque.
		/// </summary>
		private float timer = 0f;
		private float timer2 = 0f;

		/// <summary>
		/// Differs from pizzaState only on the first AddingIngredients frame, because it is set
		/// once in Start and then at the end of the one-time entry block.
		/// </summary>
		private PizzaState lastPizzaState;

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

		/// <summary>
		/// Lets each phase's sound play on its first active frame only. It is set back to true when
		/// DoingBase ends, so the sauce sound can fire once.
		/// </summary>
		bool playSound = true;

		void Start()
		{
			AssignComponents();

			// NEVER COMMENT THIS FUNCTION UNLESS IN EXTREMLY NECESSARY SITUATIONS
			GaManagerRoadworks.StartMinigameLevel("minigame_pizza");

			pizzaState = PizzaState.DoingBase;
			lastPizzaState = pizzaState;
			sauceTransform.gameObject.SetActive(false);

			// Must read the scene-fitted size before the proportions are overwritten below, or the
			// final scale would equal the starting one.
			finalPizzaScale = pizzaScaler.GetYProportion();
			pizzaScale = startingPizzaScale;

			pizzaScaler.SetXProportion(startingPizzaScale);
			pizzaScaler.SetYProportion(startingPizzaScale);

			// Disable all spawners
			for (int i = 0; i < ingredientSpawners.Length; i++)
			{
				// Spawners stay closed until the AddingIngredients entry block opens them.
				ingredientSpawners[i].allowSpawner = false;
			}
		}

		void Update()
		{
			switch (pizzaState)
			{
				case PizzaState.DoingBase:
					// Growth and its sound are held back while there is no scene manager or a fade
					// is running.
					if (ScenesManager.Instance == null)
					{
						return;
					}
					else if (ScenesManager.Instance != null && ScenesManager.Instance.IsFading == true)
					{
						return;
					}
					if (playSound)
					{
						SoundManager.PlaySound(baseMakingSound, true);
						playSound = false;
					}

					// With velocity 1 and the default EaseInOut curve, the curve output rises from
					// 0 to 1 over about one second and is mapped to a scale between
					// startingPizzaScale and finalPizzaScale. The clamp keeps the scale in that
					// range, so the test below fires once the top is reached.
					animationTime += pizzaScaleVelocity * Time.deltaTime;
					float transformedAnimation = pizzaScaleCurve.Evaluate(animationTime);
					pizzaScale = Functions.Math.TransformValueInNewRange(transformedAnimation, 0f, 1f, startingPizzaScale, finalPizzaScale);
					pizzaScale = Mathf.Clamp(pizzaScale, startingPizzaScale, finalPizzaScale);

					pizzaScaler.SetXProportion(pizzaScale);
					pizzaScaler.SetYProportion(pizzaScale);

					if (pizzaScale >= finalPizzaScale)
					{
						// Clears the counters and the sound flag that AddingSauce relies on.
						animationTime = 0f;
						timer = 0f;
						timer2 = 0f;
						playSound = true;
						pizzaState = PizzaState.AddingSauce;
					}
					break;
				case PizzaState.AddingSauce:
					if (AddingSauce())
					{
						// Once the sauce is done, the screen-space fitting on the board and pizza
						// is switched off. This freezes their size and position for the ingredient
						// and zoom phases.
						FillScreenspace fill = GameObject.FindObjectOfType<FillScreenspace>();
						fill.enabled = false;

						plancheTransform.GetComponent<ScaleObjectInScreenSpace>().enabled = false;
						plancheTransform.GetComponent<PlaceObjectInScreenSpaceCR>().enabled = false;

						pizzaTransform.GetComponent<ScaleObjectInScreenSpace>().enabled = false;
						pizzaTransform.GetComponent<PlaceObjectInScreenSpaceCR>().enabled = false;

						pizzaState = PizzaState.AddingIngredients;
					}
					break;
				case PizzaState.AddingIngredients:
					// Runs once on entering the state: it tweens the toppings in, plays the pop
					// sound and opens the spawners.
					if (lastPizzaState != pizzaState)
					{
						ingredientsSelector.TweenToppingsToFinalPosition(() =>
						{
							ingredientsSelector.PlaceInScreenSpaceEnabled(true);
						});

						SoundManager.PlaySound(poppingIngredientsSound, true);

						// The last spawner stands in for all of them, because they are always
						// toggled together.
						if (ingredientSpawners[ingredientSpawners.Length - 1].allowSpawner == false)
						{
							for (int i = 0; i < ingredientSpawners.Length; i++)
							{
								ingredientSpawners[i].allowSpawner = true;
							}
						}
						lastPizzaState = pizzaState;
					}

					// Place Spices
					if (spicesPlaced == false)
					{
						// The second child being placed starts the spice tween. The flag makes
						// this happen once, and the else-if below means the button check only
						// begins on later frames.
						if (ingredientsSpawnedParent.childCount >= 2)
						{
							PizzaIngredientSpawned ingredient1 = ingredientsSpawnedParent.GetChild(1).GetComponent<PizzaIngredientSpawned>();
							if (ingredient1.IsPlaced == true)
							{
								StartCoroutine(PlaceSpices());
								spicesPlaced = true;
							}
						}
					}
					// Place Buttons
					else if (buttonPlaced == false && ingredientsSpawnedParent.childCount >= 4)
					{
						// The fourth child being placed schedules the button, which waits for the
						// spice tween to finish.
						PizzaIngredientSpawned ingredient3 = ingredientsSpawnedParent.GetChild(3).GetComponent<PizzaIngredientSpawned>();
						if (ingredient3.IsPlaced == true)
						{
							StartCoroutine(PlaceButton());
							buttonPlaced = true;
						}
					}
					break;
				case PizzaState.EatingPizza:
					if (bitePizza.pizzaEaten == true)
					{
						timer = 0f;
						pizzaState = PizzaState.PizzaEaten;
					}
					break;
				case PizzaState.PizzaEaten:
					// Reuses timer, which is cleared when the pizza is eaten, so the exit delay
					// lasts timeToWaitBeforeExitingScene.
					if (timer < timeToWaitBeforeExitingScene)
					{
						timer += Time.deltaTime;
						return;
					}
					// Records the minigame as finished before loading the road scene. The state
					// change below stops this from repeating.
					GaManagerRoadworks.EndMinigameLevel(LogEventCallback.Finished, false);
					Tools.Scenes.LoadRoadScene();
					pizzaState = PizzaState.PizzaEatenWait;
					break;
				case PizzaState.PizzaEatenWait:
					break;
			}
		}

		public void LoadRoadScene()
		{

		}

		private void PlaceButtonOnScreen(float time)
		{
			ingredientsSelector.TweenButtonToInside(0f);
			ingredientsSelector.PlaceInScreenSpaceEnabled(false);
		}

		public void OnTouchBegan()
		{

			// Touches are ignored when they begin in the closing zone.
			allowInteraction = AllowInteraction(CCTouchInfo.GetCurrentTouchPosition(transform));
		}
		public void OnTouchFixedUpdate() { }
		public void OnTouchEnded()
		{
			if (allowInteraction == false)
			{
				return;
			}

			// Invoke resolves the method by its string name at runtime, so renaming the target is
			// not caught by the compiler.
			Invoke("StopDoingBase", 0.6f);
		}

		public bool AllowInteraction(Vector3 touchPos)
		{
			Vector3 screenPosInPorcentage = ScreenInfo.GetScreenPositionInPorcentage(touchPos);
			// Positions are in screen percent. For example, a touch at x 5 and y 90 lies in the
			// top-left zone and returns false, while x 50 and y 90 returns true.
			bool isClosingZone = screenPosInPorcentage.x < 10f && screenPosInPorcentage.y > 85f;
			return ((!isClosingZone));
		}

		public void StartEatingPizza()
		{
			pizzaState = PizzaState.EatingPizza;

			// Disable spawners
			if (ingredientSpawners[ingredientSpawners.Length - 1].allowSpawner)
			{
				for (int i = 0; i < ingredientSpawners.Length; i++)
				{
					ingredientSpawners[i].allowSpawner = false;
				}
			}

			// With the default sortingOrder of 2, the left side is 0, so toppings and spices are
			// tweened out whenever numberMaxOfIngredients is positive.
			if (sortingOrder - 2 < ingredientsSelector.numberMaxOfIngredients)
			{
				ingredientsSelector.TweenSpicesOutside();

				ingredientsSelector.TweenToppingsOutside();
			}
			// Both this callback and the zoom's completion enable biting, so whichever finishes
			// first starts it.
			ingredientsSelector.TweenButtonOutside(0f, 0.75f, () =>
			{
				bitePizza.eatPizza = true;
			});

			// Camera zoom-in
			float time = 2f;
			float delay = 0.5f;
			Tween.Launch(LeanTween.move(Camera.main.gameObject, camEndPos.position, time).setEaseInOutSine().setDelay(delay));
			// After a 0.5 s delay, this shrinks the orthographic size by 3 over 2 s, for example
			// from 10 to 7. ScreenInfo is recalculated on every step so screen-space helpers
			// follow the camera.
			Tween.Launch(LeanTween.value(Camera.main.gameObject, Camera.main.orthographicSize, Camera.main.orthographicSize - 3f, time).setEaseInOutSine().setDelay(delay).setOnUpdate((value) =>
			{
				Camera.main.orthographicSize = value;
				ScreenInfo.Calculate();

			}), () =>
			{
				bitePizza.eatPizza = true;
			});
		}

		#region private functions

		/// <summary>
		/// Each reference falls back to a lookup when it is unassigned and logs an error if none is
		/// found. The order matters: the sauce is found under pizzaTransform, and spawners come
		/// from the selector's toppings parent when a selector exists.
		/// </summary>
		private void AssignComponents()
		{
			if (!pizzaTransform)
			{
				pizzaTransform = transform.Find("PizzaSprite");
				if (!pizzaTransform)
				{
					Debug.LogError("Please assign the pizza transform to pizzaController component");
				}
			}
			this.pizzaCollider = this.pizzaTransform.GetComponent<CircleCollider2D>();
			this.pizzaScaler = this.pizzaTransform.GetComponent<ScaleObjectInScreenSpace>();

			if (!sauceTransform)
			{
				sauceTransform = pizzaTransform.Find("Sauce");

				if (!sauceTransform)
				{
					Debug.LogError("Please assign the sauce transform to pizzaController component");
				}
			}

			if (!ingredientsSelector)
			{
				ingredientsSelector = FindObjectOfType<PizzaIngredientsSelector>();
				if (!ingredientsSelector)
				{
					Debug.LogError("Please place an ingredients selector to scene and assign it to pizzaController component");
				}
			}

			if (ingredientSpawners.Length <= 0)
			{
				if (ingredientsSelector)
				{
					ingredientSpawners = ingredientsSelector.mainToppingsParent.GetComponentsInChildren<InteractableObjectSpawner>();
				}
				else
				{
					ingredientSpawners = FindObjectsOfType<InteractableObjectSpawner>();
				}
				if (ingredientSpawners.Length <= 0)
				{
					Debug.LogError("Please assign ingredientSpawners to pizzaController component");
				}
			}

			if (!bitePizza)
			{
				bitePizza = FindObjectOfType<PizzaBitesMasker>();
				if (!bitePizza)
				{
					Debug.LogError("Please place a pizza biter to scene and assign it to pizzaController component");
				}
			}
		}

		private System.Collections.IEnumerator PlaceSpices()
		{
			// Waits to the end of the frame, then stores the duration returned by the spice tween
			// for PlaceButton to wait on.
			yield return new WaitForEndOfFrame();
			spicesTimeToPosition = ingredientsSelector.TweenSpicesToFinalPosition(ingredientsSelector.spicesDelaySpawns);
		}

		private System.Collections.IEnumerator PlaceButton()
		{
			float timer = 0f;

			var wfef = new WaitForEndOfFrame();
			// Re-reads spicesTimeToPosition on every iteration, so the value stored by PlaceSpices
			// applies even if it arrives after this loop starts.
			while (timer < spicesTimeToPosition)
			{
				timer += Time.deltaTime;
				yield return wfef;
			}

			var delay = 1f;
			PlaceButtonOnScreen(delay);

			yield return null;
		}

		/// <summary>
		/// Has three phases and returns true only after all of them. It waits
		/// waitingTimeBeforeSauceAppareance seconds, raises alpha by sauceAppearenceSpeed per
		/// second (at 0.1 that takes 10 s to reach 1), pins alpha at 1, and then holds for
		/// waitingTimeAfterSauceDone seconds.
		/// </summary>
		private bool AddingSauce()
		{
			if (timer < waitingTimeBeforeSauceAppareance)
			{
				timer += Time.deltaTime;
				return false;
			}
			if (playSound)
			{
				SoundManager.PlaySound(tomatoSauceSound, true);
				playSound = false;
			}
			sauceTransform.gameObject.SetActive(true);
			SpriteRenderer sr = sauceTransform.GetComponent<SpriteRenderer>();
			// Renderer.material gives this renderer its own material instance, so changing the
			// alpha affects only the sauce.
			Material material = sr.material;
			Color color = material.color;
			color.a = this.sauceAlpha;
			material.color = color;
			if (sauceAlpha < 1f)
			{
				sauceAlpha += sauceAppearenceSpeed * Time.deltaTime;
				color.a = this.sauceAlpha;
				material.color = color;
				return false;
			}

			color.a = 1f;
			material.color = color;

			if (timer2 < waitingTimeAfterSauceDone)
			{
				timer2 += Time.deltaTime;
				return false;
			}
			return true;
		}
		#endregion

		public bool KeepSounds()
		{
			return false;
		}

		/// <summary>
		/// Loads the same set of sounds that UnloadSounds releases, so a new sound field needs an
		/// entry in both.
		/// </summary>
		public void LoadSounds()
		{
			SoundManager.LoadSound(baseMakingSound);
			SoundManager.LoadSound(tomatoSauceSound);
			SoundManager.LoadSounds(ingredientPlacedOnPizzaSounds);
			SoundManager.LoadSounds(ingredientPlacedOutsidePizzaSounds);
			SoundManager.LoadSounds(pizzaBiteSounds);
			SoundManager.LoadSound(poppingIngredientsSound);
			SoundManager.LoadSound(poppingSpicesSound);
		}

		public void UnloadSounds()
		{
			SoundManager.UnloadSound(baseMakingSound);
			SoundManager.UnloadSound(tomatoSauceSound);
			SoundManager.UnloadSounds(ingredientPlacedOnPizzaSounds);
			SoundManager.UnloadSounds(ingredientPlacedOutsidePizzaSounds);
			SoundManager.UnloadSounds(pizzaBiteSounds);
			SoundManager.UnloadSound(poppingIngredientsSound);
			SoundManager.UnloadSound(poppingSpicesSound);
		}
	}
}
