/*
 * Handles one spawned ingredient that follows a touch. On release it either lands on the pizza,
 * auto-places itself at a random point on the pizza when dropped back on its spawner, or spins,
 * falls and is destroyed once off-screen. Spices start already placed and cannot be dragged.
 * Ingredients that land are reparented under the controller's ingredientsSpawnedParent. The
 * controller indexes the children there and reads IsPlaced to trigger the spice and button steps.
 */
using UnityEngine;
using CR.Interfaces;

using ELLEDEX;
using ELLEDEX.Functions;
using CR.Managers;

namespace CR
{
	public class PizzaIngredientSpawned : MonoBehaviour, IInteractable
	{
		[HideInInspector]
		public int currentFingerID;
		[HideInInspector]
		public float zPos;

		[SerializeField] SpriteRenderer spriteRenderer;

		public bool isSpice = false;
		public bool autoPlacement = false;

		private PizzaController pizza;
		public InteractableObjectSpawner spawner;

		private CircleCollider2D pizzaCol;

		/// <summary>
		/// Set once the touch is released (or at Start for spices). From then on, dragging stops
		/// and Update takes over.
		/// </summary>
		private bool objectPlaced = false;

		private float animationTime = 0f;

		private bool placedOnPizza = false;

		private Vector3 startingScale;

		[SerializeField]
		private AnimationCurve fallingCurve = AnimationCurve.EaseInOut(0f, 0.0f, 1f, 1f);

		[SerializeField]
		private float fallingMaxSpeed = 2f;

		[SerializeField]
		private float curveAccelerationTime = 0.2f;

		private bool isInteractable = true;

		/// <summary>
		/// Auto-placed ingredients count as placed as soon as their tween starts, before they reach
		/// the pizza.
		/// </summary>
		public bool IsPlaced
		{
			get
			{
				return placedOnPizza || autoPlacement;
			}
		}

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
			startingScale = transform.localScale;

			// Prefers a controller on the hierarchy root and falls back to a scene search.
			pizza = transform.root.GetComponent<PizzaController>();
			if (pizza == null)
			{
				pizza = GameObject.FindObjectOfType<PizzaController>();
			}
			// Pops to 1.5 times the starting size while held. Placement scales it back to
			// startingScale, and a drop off the pizza scales it to 0.85 times.
			Tween.Launch(LeanTween.scale(this.gameObject, startingScale * 1.5f, 0.2f).setEaseInOutSine());

			if (isSpice)
			{
				objectPlaced = true;
				placedOnPizza = true;
				IsInteractable = false;
			}
			else
			{
				objectPlaced = false;

				ScreenInfo.FirstCalculate();
				pizzaCol = pizza.pizzaCollider;
				if (pizza == null || pizzaCol == null)
				{
					pizza = GameObject.FindObjectOfType<PizzaController>();
					pizzaCol = pizza.pizzaCollider;
				}

				if (!spriteRenderer)
				{
					spriteRenderer = GetComponent<SpriteRenderer>();
					if (!spriteRenderer)
					{
						spriteRenderer = GetComponentInChildren<SpriteRenderer>();
					}
				}
			}
		}

		void Update()
		{
			// Only released ingredients that missed the pizza get past the early return, and those
			// fall.
			if (objectPlaced)
			{
				if (autoPlacement || placedOnPizza)
				{
					return;
				}

				if (ScreenInfo.IsInsideScreen(transform, spriteRenderer.sprite.bounds))
				{
					// With curveAccelerationTime 0.2, animationTime reaches 1 after 5 s. The eased
					// curve therefore ramps the fall speed from 0 up to fallingMaxSpeed units per
					// second over those 5 s. The ingredient is destroyed once it leaves the
					// screen.
					animationTime += curveAccelerationTime * Time.deltaTime;
					float transformedAnimation = fallingCurve.Evaluate(animationTime);
					Vector3 pos = this.transform.position;
					pos.y -= transformedAnimation * Time.deltaTime * fallingMaxSpeed;
					this.transform.position = pos;
				}
				else
				{
					GameObject.Destroy(this.gameObject);
				}

			}
		}

		public void OnTouchBegan() { }

		public void OnTouchFixedUpdate()
		{
			if (!IsInteractable)
			{
				return;
			}

			if (objectPlaced == false && this.transform != null)
			{
				Vector3 newPos = CCTouchInfo.GetCurrentTouchPosition(this.transform);
				newPos.z = 0f;

				this.transform.position = newPos;

				// If eating starts mid-drag, the touch is forced to end so the ingredient is
				// released through OnTouchEnded.
				if (pizza.pizzaState == PizzaController.PizzaState.EatingPizza)
				{
					CCTouchInfo.GetCurrentTouchInfo(this.transform).ForceTouchEnd();
				}
			}
		}

		public void OnTouchEnded()
		{
			// The ingredient counts as on the pizza only when the single collider under its
			// position is the pizza's own collider.
			if (pizzaCol != null && pizzaCol == Physics2D.OverlapPoint(transform.position))
			{
				placedOnPizza = true;
			}
			else if (spawner != null && spawner.GetComponent<Collider2D>() == Physics2D.OverlapPoint(transform.position)) // if an ingredient was spawned, but it was still close to its spawner and the user releases the touch... do random placement
			{
				this.autoPlacement = true;
				if (pizzaCol != null)
				{
					// A random point within the pizza's world-space radius of its centre; the random sign flips
					// only mirror it, so the spread stays circular.
					Vector3 result = (Vector3)UnityEngine.Random.insideUnitCircle * pizzaCol.bounds.extents.x;
					result.x *= Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));
					result.y *= Mathf.Sign(UnityEngine.Random.Range(-2f, 2f));
					result += pizzaCol.transform.position;

					ELLEDEX.Tween.Launch(LeanTween.move(gameObject, result, 1.5f).setEaseInOutSine(),
					() =>
					{
						SoundManager.PlayRandomSound(pizza.ingredientPlacedOnPizzaSounds);

						placedOnPizza = true;
						LeanTween.scale(gameObject, startingScale, 0.2f).setEaseInOutSine();
						transform.parent = pizza.ingredientsSpawnedParent;
					});

					// Marked released at once. Update's early return on autoPlacement keeps the
					// falling logic from fighting the move tween.
					objectPlaced = true;
				}
				else
				{
					Destroy(this.gameObject);
				}
				// End of auto placement
				return;
			}

			this.transform.position = CCTouchInfo.GetCurrentTouchPosition(this.transform);
			objectPlaced = true;

			if (placedOnPizza)
			{
				// Spices settle in half the time of toppings.
				float placingTime = isSpice ? 0.15f : 0.3f;
				ELLEDEX.Tween.Launch(LeanTween.scale(this.gameObject, this.transform.localScale * 1.2f, placingTime).setEaseInOutSine(),
				() =>
				{
					LeanTween.scale(this.gameObject, startingScale, placingTime);
				});
				SoundManager.PlayRandomSound(pizza.ingredientPlacedOnPizzaSounds);
				transform.parent = pizza.ingredientsSpawnedParent;
			}
			else
			{
				// A missed drop shrinks the ingredient, spins it twice over 3 s and lifts it to
				// sorting order 10 on the "Carl" layer so it draws above the scene while Update
				// drops it.
				LeanTween.scale(gameObject, startingScale * 0.85f, 1f).setEaseInElastic().setEaseOutSine();
				LeanTween.rotateAround(gameObject, Vector3.forward, 720f, 3f).setEaseInOutSine();
				SpriteRenderer sRenderer = GetComponentInChildren<SpriteRenderer>();
				sRenderer.sortingOrder = 10;
				sRenderer.sortingLayerName = "Carl";
				SoundManager.PlayRandomSound(pizza.ingredientPlacedOutsidePizzaSounds);
			}
		}

	}
}
