/*
 * Controls one draggable ingredient. While unplaced, it follows the touch on each fixed touch
 * update. When the touch ends, it stays on the pizza if released over the pizza collider, or moves
 * to a random spot on the pizza if released over its own spawner. Otherwise it spins and falls
 * until it leaves the screen and is destroyed. Spices count as placed from Start and are never
 * dragged. Ingredients that land are reparented under the controller's ingredientsSpawnedParent,
 * whose child count drives the controller's spice and button stages.
 */
using EvraLio.Interfaces;
using UnityEngine;
using EvraLio.Functions;

public class PizzaIngredientSpawned : MonoBehaviour, IInteractable
{
    [HideInInspector]
    public int currentFingerID;
    [HideInInspector]
    public float zPos;
    [SerializeField]
    private SpriteRenderer spriteRenderer; public bool isSpice;
    public bool autoPlacement;
    private PizzaController pizza;
    public InteractableObjectSpawner spawner;
    private CircleCollider2D pizzaCol;
    /// <summary>
    /// objectPlaced marks the drag as over; placedOnPizza and autoPlacement together make up
    /// IsPlaced.
    /// </summary>
    private bool objectPlaced;
    private float animationTime;
    private bool placedOnPizza;

    private Vector3 startingScale;

    [SerializeField]
    private AnimationCurve fallingCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField]
    private float fallingMaxSpeed = 2;
    [SerializeField]
    private float curveAccelerationTime = 0.2f;

    private bool isInteractable = true;

    public bool IsPlaced
    {
        get { return placedOnPizza || autoPlacement; }
    }
    public bool IsInteractable
    {
        get { return isInteractable; }
        set { isInteractable = value; }
    }

    void Start()
    {
        startingScale = transform.localScale;
        // The controller is taken from the root object first, then searched for in the scene.
        pizza = transform.root.GetComponent<PizzaController>();
        if (pizza == null)
        {
            pizza = FindObjectOfType<PizzaController>();
        }
        // startingScale is captured before this 1.5x pop, so later tweens shrink back to the
        // original size.
        CCTween.Launch(LeanTween.scale(gameObject, startingScale * 1.5f, 0.2f).setEaseInOutSine());

        // Spices start placed and non-interactable, so they never follow a touch and never fall.
        if(isSpice)
        {
            objectPlaced = true;
            placedOnPizza = true;
            IsInteractable = false;
        }
        else
        {
            objectPlaced = false;
            CCScreenInfo.FirstCalculate();
            pizzaCol = pizza.pizzaCollider;

            if (pizza == null || pizzaCol == null)
            {
                pizza = FindObjectOfType<PizzaController>();
                pizzaCol = pizza.pizzaCollider;
            }

            // Update needs the renderer's sprite bounds for its on-screen check, so the child
            // renderer is used if the object has none.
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

    private void Update()
    {
        // A dropped piece that missed the pizza falls faster over time. animationTime grows by 0.2
        // per second, so the curve spans 5 s. After 2.5 s the default curve gives 0.5, which with
        // fallingMaxSpeed 2 is a fall of 1 unit per second.
        if (objectPlaced)
        {
            if (autoPlacement || placedOnPizza)
                return;

            if (CCScreenInfo.IsInsideScreen(transform, spriteRenderer.sprite.bounds))
            {
                animationTime += curveAccelerationTime * Time.deltaTime;
                float posX = fallingCurve.Evaluate(animationTime);
                Vector3 newPos = transform.position;
                newPos.y -= posX * Time.deltaTime * fallingMaxSpeed;
                transform.position = newPos;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public void OnTouchBegan()
    {
       
    }

    public void OnTouchFixedUpdate()
    {
        if (!IsInteractable)
            return;
        // The dragged piece snaps to the touch with z forced to 0. If eating has begun, the touch
        // is ended at once so OnTouchEnded resolves the drop.
        if (!objectPlaced && transform != null)
        {
            Vector3 increasedY = EvraLio.Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform);
            increasedY.z = 0;
            transform.position = increasedY;
            if(pizza.pizzaState == PizzaController.PizzaState.EatingPizza)
            {
                EvraLio.Interfaces.CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd();
            }
        }
    }

    public void OnTouchEnded()
    {
        // OverlapPoint returns a single collider, so a drop counts as on the pizza only when that
        // collider is the pizza's.
        bool droppedOnPizza = pizzaCol != null && pizzaCol == Physics2D.OverlapPoint(transform.position);
        if (droppedOnPizza)
        {
            placedOnPizza = true;
        }
        if (!droppedOnPizza && spawner != null && spawner.GetComponent<Collider2D>() == Physics2D.OverlapPoint(transform.position))
        {
            autoPlacement = true;

            if (pizzaCol != null)
            {
                // This picks a point within a radius of the pizza's x extent around its centre.
                // For example, (0.3, -0.2) with extent 2 becomes (0.6, -0.4), may have either sign
                // flipped, and is then offset by the pizza position. IsPlaced turns true at once
                // through autoPlacement, but reparenting waits for the tween.
                Vector3 newPos = Random.insideUnitCircle * pizzaCol.bounds.extents.x;
                newPos.x *= Mathf.Sign(Random.Range(-1f, 1f));
                newPos.y *= Mathf.Sign(Random.Range(-2f, 2f));
                newPos += pizzaCol.transform.position;
                CCTween.Launch(LeanTween.move(gameObject, newPos, 1.5f).setEaseInOutSine(), () =>
                {
                    SoundManager.PlayRandomSound(pizza.ingredientPlacedOnPizzaSounds);
                    placedOnPizza = true;
                    LeanTween.scale(gameObject, startingScale, 0.2f).setEaseInOutSine();
                    transform.parent = pizza.ingredientsSpawnedParent;
                });
                objectPlaced = true;
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else
        {
            // The piece settles at the release point and stops following touches. On the pizza it
            // bounces to 1.2x and back and is parented where the controller counts it. Off the
            // pizza it shrinks, spins 720 degrees, draws in front at order 10 on the Carl layer,
            // and is left to fall in Update.
            transform.position = EvraLio.Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform);

            objectPlaced = true;
            if (placedOnPizza)
            {
                float timeComparison = isSpice ? 0.15f : 0.3f;

                CCTween.Launch(LeanTween.scale(gameObject, transform.localScale * 1.2f, timeComparison).setEaseInOutSine(), () =>
                {
                    LeanTween.scale(gameObject, startingScale, timeComparison);
                });
                SoundManager.PlayRandomSound(pizza.ingredientPlacedOnPizzaSounds);
                transform.parent = pizza.ingredientsSpawnedParent;
            }
            else
            {
                LeanTween.scale(gameObject, startingScale * 0.85f, 1).setEaseInElastic().setEaseOutSine();
                LeanTween.rotateAround(gameObject, Vector3.forward, 720.0f, 3.0f).setEaseInOutSine();

                SpriteRenderer spriteR = GetComponentInChildren<SpriteRenderer>();
                spriteR.sortingOrder = 10;
                spriteR.sortingLayerName = "Carl";
                SoundManager.PlayRandomSound(pizza.ingredientPlacedOutsidePizzaSounds);
            }
        }
    }
}
