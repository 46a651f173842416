/*
 * A draggable spice shaker that spawns copies of spawnedObject while it is held over a Tool-layer
 * collider, tilting toward whichever side of the pizza it is on. A grab raises pizza.sortingOrder
 * and moves the shaker to the foreground, and it then follows the touch. On release, a short
 * near-start tap launches an automatic run along a Bezier curve with faster spawning; otherwise
 * the shaker flies back to startPosition. Trigger events set onPizza only after the tilt tween
 * ends, and Update spawns on a timer while it is set.
 */
using UnityEngine;
using EvraLio.Functions;
using EvraLio.Interfaces;
using System;

public class Spicer : MonoBehaviour, IInteractable
{
    [Header("References")]
    public PizzaController pizza;
    public Transform shadow;
    /// <summary>
    /// Set on grab and cleared when the shaker returns to rest; PizzaIngredientsSelector reads it
    /// to choose the exit path.
    /// </summary>
    public bool isBeignUsed;
    public FollowBezierCurve curveFollower;

    [Header("Tweenings")]
    public float takenRotation = -35f;
    public float takenRotationTime = 0.2f;
    public float onPizzaLeftRotation = -165f;
    public float onPizzaRightRotation = -195f;
    public float onPizzaRotationTime = 0.5f;
    public float returnToPositionTime = 1f;
    public float shadowAlphaTime = 0.5f;
    public float autoSpicingTime = 6f;

    [Header("Spawning")]
    public GameObject spawnedObject;
    public Transform spawnPosition;
    public Transform spawnsParent;
    public float circleRadius = 1f;
    public float timeToSpawn = 0.5f;

    /// <summary>
    /// overPizza follows the trigger at once, but onPizza copies it only when the tilt tween ends,
    /// so leaving during the tilt keeps spawning off.
    /// </summary>
    bool onPizza;
    bool overPizza;
    bool rightOfPizza;
    /// <summary>
    /// The side the tilt was last set for, so Update relaunches the rotation only when the side
    /// changes.
    /// </summary>
    bool lastRightOfPizza;
    float timer;
    /// <summary>
    /// True during the automatic curve run, letting trigger events through while IsInteractable is
    /// false.
    /// </summary>
    bool automaticLaunch;

    PlaceObjectInScreenSpace placer;
    public bool firstPlacementDone;

    bool isInteractable = true;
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

    public bool useRandomCircle;
    public bool randomRotationToSpawned = true;
    /// <summary>
    /// Rest position: the target of the flight home and the reference point for telling a tap from
    /// a drag.
    /// </summary>
    public Vector3 startPosition;

    float audioSpeed;

    float touchTimer;

    /// <summary>
    /// Id of the automatic-run tween; 0 means none is running.
    /// </summary>
    int curveTweenID;

    void Awake()
    {
        curveFollower = GetComponent<FollowBezierCurve>();
        // Pinning the first and last key points to the current position makes the curve start and
        // end at the shaker.
        curveFollower.bezier.KeyPoints[0].Position = transform.position;
        curveFollower.bezier.KeyPoints[curveFollower.bezier.KeyPoints.Count - 1].Position = transform.position;
        curveFollower.enabled = false;

        if (shadow == null)
        {
            Debug.LogError("Please Assign Shadow");
        }
        onPizza = false;

        IsInteractable = true;

        if (pizza == null)
        {
            pizza = transform.root.GetComponent<PizzaController>();
        }
        SpriteRenderer sr = shadow.GetComponent<SpriteRenderer>();
        // The shadow starts fully transparent; the selector fades it in as the spices slide on
        // screen.
        sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 0f);
    }

	void Start ()
    {
        placer = GetComponent<PlaceObjectInScreenSpace>();
        GetComponent<Renderer>().sortingLayerName = "Default";
	}
	
	void Update ()
    {
        // The frame in which the placer first finishes is skipped.
        if ((!firstPlacementDone && placer.firstUpdateDone))
        {
            firstPlacementDone = true;
            return;
        }

        if (onPizza)
        {
            timer += Time.deltaTime;
            // timer grows only while onPizza, and every trigger exit clears it.
            if (timer >= timeToSpawn && spawnedObject != null)
            {
                // Faz Raycast para ver se pode spawnar etc
                Collider2D coll = Physics2D.OverlapPoint(spawnPosition.position);
                // Spawns only when the spawn point overlaps a Tool-layer collider. After a miss
                // timer is not reset, so the next hit spawns at once.
                if (coll != null && coll.gameObject.layer == LayerMask.NameToLayer("Tool"))
                {
                    GameObject go = Instantiate(spawnedObject);
                    // The offset is up to circleRadius in any direction; restoring the prefab's
                    // own z leaves only x and y jitter.
                    Vector3 toppingRndCircle = spawnPosition.position + (UnityEngine.Random.insideUnitSphere * circleRadius);
                    toppingRndCircle.z = go.transform.position.z;
                    go.transform.position = useRandomCircle ? toppingRndCircle : spawnPosition.position;
                    go.transform.parent = spawnsParent;
                    // New spawns take the pizza's current sortingOrder, which every grab raises.
                    go.GetComponentInChildren<SpriteRenderer>().sortingOrder = pizza.sortingOrder;

                    if (randomRotationToSpawned)
                    {
                        go.transform.eulerAngles = new Vector3(go.transform.eulerAngles.x, go.transform.eulerAngles.y, UnityEngine.Random.Range(0f, 360f));
                    }
                    timer = 0f;
                }
            }

            // Crossing the pizza's x while on it swaps between the left and right tilt.
            rightOfPizza = transform.position.x > pizza.transform.position.x;
            if (rightOfPizza != lastRightOfPizza)
            {
                if (rightOfPizza)
                {
                    CCTween.Launch(LeanTween.rotateZ(gameObject, onPizzaRightRotation, onPizzaRotationTime).setEaseInOutSine(), null);
                }
                else
                {
                    CCTween.Launch(LeanTween.rotateZ(gameObject, onPizzaLeftRotation, onPizzaRotationTime).setEaseInOutSine(), null);
                }
                lastRightOfPizza = rightOfPizza;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Ignored while not interactable, unless the automatic run is in progress.
        if (!IsInteractable && !automaticLaunch)
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer("Tool"))
        {
            overPizza = true;
            rightOfPizza = transform.position.x > pizza.transform.position.x;
            if (rightOfPizza)
            {
                CCTween.Launch(
                LeanTween.rotateZ(gameObject, onPizzaRightRotation, onPizzaRotationTime).setEaseInOutSine(),
                () =>
                {
                    // Reads overPizza when the tilt ends, so an exit during the tilt leaves
                    // onPizza false.
                    onPizza = overPizza;
                });
            }
            else
            {
                CCTween.Launch(
                LeanTween.rotateZ(gameObject, onPizzaLeftRotation, onPizzaRotationTime).setEaseInOutSine(),
                () =>
                {
                    onPizza = overPizza;
                });
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // Cleared before the interactability check, so every exit restarts the spawn interval.
        timer = 0f;

        if (!IsInteractable && !automaticLaunch)
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer("Tool"))
        {
            overPizza = false;
            onPizza = false;
            CCTween.Launch(LeanTween.rotateZ(gameObject, takenRotation, onPizzaRotationTime).setEaseInOutSine(), null);
        }
    }

    public void OnTouchBegan()
    {
        isBeignUsed = true;

        // Each grab raises pizza.sortingOrder, the value the selector checks against
        // numberMaxOfIngredients.
        pizza.sortingOrder++;
        GetComponent<Renderer>().sortingLayerName = "Foreground";

        CCTween.Launch(LeanTween.rotateZ(gameObject, takenRotation, takenRotationTime).setEaseInOutSine(), null);
        CCTween.Launch(LeanTween.alpha(shadow.gameObject, 0f, shadowAlphaTime), null);

        transform.position = CCTouchInfo.GetCurrentTouchPosition(transform);
    }

    public void OnTouchFixedUpdate()
    {
        if (placer)
        {
            // The placer is turned off while the shaker follows the touch.
            placer.enabled = false;
        }
        transform.position = CCTouchInfo.GetCurrentTouchPosition(transform);

        touchTimer += Time.deltaTime;

        // If the pizza enters EatingPizza mid-drag, the shaker fades out, stops spawning and ends
        // the touch itself.
        if (pizza.pizzaState == PizzaController.PizzaState.EatingPizza)
        {
            CCTween.Launch(LeanTween.alpha(gameObject, 0f, 0.5f), null);
            IsInteractable = false;
            onPizza = false;
            CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd(false);
        }
    }

    public void OnTouchEnded()
    {
        // A tap means under 2 seconds of touch time and within 2 units of startPosition. Held 0.5
        // s and released 1 unit away starts the run; 3 s or 5 units sends it home.
        if (touchTimer < 2f && (Vector3.Distance(transform.position, startPosition) < 2f))
        {
            touchTimer = 0f;
            IsInteractable = false;
            automaticLaunch = true;
            placer.enabled = false;
            curveFollower.enabled = true;
            float regularTimeToSpawn = timeToSpawn;
            // Spawning runs three times as often during the run, so 0.5 s becomes about 0.167 s;
            // the captured value is restored on completion.
            timeToSpawn = timeToSpawn / 3;
            curveFollower.bezier.KeyPoints[0].Position = transform.position;
            curveFollower.bezier.KeyPoints[curveFollower.bezier.KeyPoints.Count - 1].Position = transform.position;
            // The curve parameter runs from 0 to 1 over autoSpicingTime, and the id is kept so
            // SetSpicerOutIfIsBeignUsed can cancel it.
            curveTweenID = CCTween.Launch(
                LeanTween.value(gameObject, 0, 1f, autoSpicingTime).setEaseInSine().setOnUpdate((float value) =>
                {
                    curveFollower.position = value;
                }),
                () =>
                {
                    IsInteractable = true;
                    automaticLaunch = false;
                    curveFollower.enabled = false;
                    isBeignUsed = false;
                    onPizza = false;
                    CCTween.Launch(LeanTween.rotateZ(this.gameObject, 0, returnToPositionTime).setEaseInOutSine(), null);
                    this.GetComponent<Renderer>().sortingLayerName = "Default";

                    // The shadow comes back only while sortingOrder - 2 has not passed
                    // numberMaxOfIngredients.
                    if ((pizza.sortingOrder - 2) <= pizza.ingredientsSelector.numberMaxOfIngredients)
                    {
                        CCTween.Launch(LeanTween.alpha(shadow.gameObject, 1f, shadowAlphaTime).setDelay(returnToPositionTime / 3f), null);
                    }
                    placer.enabled = true;
                    timeToSpawn = regularTimeToSpawn;
                    curveTweenID = 0;
                }).id;

            return;
        }

        GetComponent<Renderer>().sortingLayerName = "Default";
        automaticLaunch = false;
        // Interaction stays off during the flight home and returns when the move tween completes.
        IsInteractable = false;
        isBeignUsed = false;
        onPizza = false;
        CCTween.Launch(LeanTween.rotateZ(gameObject, 0, returnToPositionTime).setEaseInOutSine(), null);
        CCTween.Launch(LeanTween.move(gameObject, startPosition, returnToPositionTime).setEaseInOutSine(), () =>
        {
            IsInteractable = true;
        });

        if ((pizza.sortingOrder - 2) <= pizza.ingredientsSelector.numberMaxOfIngredients)
        {
            CCTween.Launch(LeanTween.alpha(shadow.gameObject, 1f, shadowAlphaTime).setDelay(returnToPositionTime / 3f), null);
        }
        touchTimer = 0f;
    }

    public void SetSpicerOutIfIsBeignUsed(Action callback = null)
    {
        onPizza = false;
        if (curveTweenID != 0)
        {
            // Cancelled with false, so the run's completion, which would restore the shaker, does
            // not fire.
            LeanTween.cancel(curveTweenID, false);
        }
        // Fades out over 1 second after a 0.05-second delay, then calls the callback and
        // deactivates the object.
        LeanTween.alpha(gameObject, 0f, 1f).setDelay(0.05f).setOnComplete(() =>
        {
            if (callback != null)
                callback();
            this.gameObject.SetActive(false);
        });
        curveTweenID = 0;
    }
}
