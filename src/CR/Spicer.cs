/*
 * A draggable spice shaker. Once its tilt over the pizza trigger has finished, it spawns copies of
 * spawnedObject every timeToSpawn seconds and re-tilts whenever it crosses the pizza's centre. The
 * IInteractable touch callbacks move it with the finger. A short tap near startPosition instead
 * drives it along a Bezier curve for autoSpicingTime at a third of the spawn interval, while a
 * longer drag ends with a tween back to startPosition. IsInteractable and automaticLaunch together
 * gate the trigger handlers, and SetSpicerOutIfIsBeignUsed cancels the curve and hides the spicer.
 */
using UnityEngine;
using System;

namespace CR
{
    public class Spicer : MonoBehaviour, Interfaces.IInteractable
    {
        [Header("References")]
        public PizzaController pizza;
        public Transform shadow;
        public SVGImporter.SVGRenderer svgRenderer;

        /// <summary>
        /// Set when a touch begins and cleared when the spicer returns; PizzaIngredientsSelector
        /// reads it to hide the spicer rather than slide it.
        /// </summary>
        public bool isBeignUsed = false;
        public FollowBezierCurveBasic curveFollower;

        [Header("Spawning")]
        public GameObject spawnedObject;
        public Transform spawnPosition;
        public Transform spawnsParent;
        public bool useRandomCircle = false;
        /// <summary>
        /// Home position: the tap test in OnTouchEnded measures from it, and a long drag tweens
        /// back to it.
        /// </summary>
        public Vector3 startPosition;

        [Header("Tweenings")]
        public float takenRotation = -35f;
        public float takenRotationTime = 0.2f;

        public float onPizzaLeftRotation = -165f;
        public float onPizzaRightRotation = -195f;
        public float onPizzaRotationTime = 0.5f;

        public float returnToPositionTime = 1;
        public float shadowAlphaTime = 0.5f;

        public float autoSpicingTime = 6f;

        public float circleRadius = 1f;

        public float timeToSpawn = 0.5f;

        public bool randomRotationToSpawned = true;

        /// <summary>
        /// True only once a tilt over the pizza has completed while still over it; spawning runs
        /// only then.
        /// </summary>
        bool onPizza = false;
        /// <summary>
        /// Trigger-level flag. Each tilt's completion copies it into onPizza, so leaving during the
        /// tilt keeps spawning off.
        /// </summary>
        bool overPizza = false;
        bool rightOfPizza = false;
        /// <summary>
        /// Side at the last tilt, so Update re-tilts only when the spicer crosses the pizza's
        /// centre x.
        /// </summary>
        bool lastRightOfPizza = false;

        float timer = 0;

        /// <summary>
        /// True during the auto curve, letting the trigger handlers run although IsInteractable is
        /// false.
        /// </summary>
        bool automaticLaunch = false;

        PlaceObjectInScreenSpaceCR placer;

        public bool firstPlacementDone = false;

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

        float audioSpeed;

    	void Awake ()
        {
            curveFollower = GetComponent<FollowBezierCurveBasic>();
            // Both curve ends are pinned to the current position, so the path starts and ends
            // where the spicer rests.
            curveFollower.bezier.KeyPoints[0].Position = transform.position;
            curveFollower.bezier.KeyPoints[curveFollower.bezier.KeyPoints.Count - 1].Position = transform.position;
            curveFollower.enabled = false;

            if (shadow == null)
                Debug.LogError("Please Assign Shadow");

            onPizza = false;
            IsInteractable = true;

            //Temporary get pizza from root.
            if (pizza == null)
            {
                pizza = transform.root.GetComponent<PizzaController>();
            }

            var shadowSprite = shadow.GetComponent<SpriteRenderer>();
    	    // The shadow starts fully transparent; PizzaIngredientsSelector fades it in when the
    	    // spicer arrives.
    	    shadowSprite.color = new Color(shadowSprite.color.r, shadowSprite.color.g, shadowSprite.color.b, 0);
    	}

        void Start()
        {
            placer = GetComponent<PlaceObjectInScreenSpaceCR>();
        }

        void Update()
        {
            // The frame on which the placer first reports done only sets the flag and returns.
            if (!firstPlacementDone && placer.firstUpdateDone)
            {
                firstPlacementDone = true;
                return;
            }

            if (onPizza)
            {
                timer += Time.deltaTime;

                // With the default 0.5 s, holding the spicer on the pizza for two seconds yields
                // four spawns, because the timer restarts after each one.
                if (timer >= timeToSpawn && spawnedObject != null)
                {
                    var spawned = (GameObject)Instantiate(spawnedObject);
                    // With useRandomCircle, the point gets a random offset inside a sphere of
                    // circleRadius, and z is taken from the spawned object so only x and y
                    // scatter.
                    var rndPos = spawnPosition.position + UnityEngine.Random.insideUnitSphere * circleRadius;
                    rndPos.z = spawned.transform.position.z;
                    spawned.transform.position = useRandomCircle ? rndPos : spawnPosition.position;
                    spawned.transform.parent = spawnsParent;

                    // Uses the pizza's current sortingOrder, which OnTouchBegan raises on each
                    // pickup.
                    spawned.GetComponentInChildren<SpriteRenderer>().sortingOrder = pizza.sortingOrder;

                    if (randomRotationToSpawned)
                    {
                        spawned.transform.eulerAngles = new Vector3(spawned.transform.eulerAngles.x, spawned.transform.eulerAngles.y, UnityEngine.Random.Range(0f, 360f));
                    }

                    timer = 0;
                }

                rightOfPizza = transform.position.x > pizza.transform.position.x;

                if (rightOfPizza != lastRightOfPizza)
                {
                    if (rightOfPizza)
                    {
                        ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObject, onPizzaRightRotation, onPizzaRotationTime).setEaseInOutSine());
                    }
                    else
                    {
                        ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObject, onPizzaLeftRotation, onPizzaRotationTime).setEaseInOutSine());
                    }

                    lastRightOfPizza = rightOfPizza;
                }
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Triggers are ignored while the spicer is not interactable, unless the auto curve is
            // running.
            if (!IsInteractable && !automaticLaunch)
            {
                return;
            }

            if (other.gameObject.layer == 24)
            {
                overPizza = true;
                rightOfPizza = transform.position.x > pizza.transform.position.x;

                if (rightOfPizza)
                {
                    // onPizza becomes true only if the spicer is still over the pizza when the
                    // tilt finishes.
                    ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObject, onPizzaRightRotation, onPizzaRotationTime).setEaseInOutSine(), () => { onPizza = overPizza; });
                }
                else
                {
                    ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObject, onPizzaLeftRotation, onPizzaRotationTime).setEaseInOutSine(), () => { onPizza = overPizza; });
                }
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            // The timer resets before the gate, so leaving any trigger restarts the spawn
            // countdown even while the spicer is blocked.
            timer = 0;

            if (!IsInteractable && !automaticLaunch)
            {
                return;
            }

            if (other.gameObject.layer == 24)
            {
                overPizza = false;
                onPizza = false;
                ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObject, takenRotation, onPizzaRotationTime).setEaseInOutSine());
            }
        }

	    public void	OnTouchBegan()
        {
            isBeignUsed = true;
            // Each pickup raises the pizza's sortingOrder by one, and PizzaIngredientsSelector
            // counts that against numberMaxOfIngredients.
            pizza.sortingOrder++;

            ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObject, takenRotation, takenRotationTime).setEaseInOutSine());
            ELLEDEX.Tween.Launch(LeanTween.alpha(shadow.gameObject, 0, shadowAlphaTime));
            transform.position = Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform);
        }

        public void OnTouchFixedUpdate()
        {
    	    if(placer)
    	        placer.enabled = false;

            transform.position =  Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform);

    	    // Measures how long the touch has lasted, for the tap test in OnTouchEnded.
    	    touchTimer += Time.deltaTime;

            // Once the pizza is being eaten, the spicer fades out, stops interacting and forces
            // the touch to end.
            if (pizza.pizzaState == PizzaController.PizzaState.EatingPizza)
            {
    			ELLEDEX.Tween.Launch(LeanTween.alpha(gameObject, 0, 0.5f));

    			IsInteractable = false;
    			onPizza = false;

    			Interfaces.CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd(false);
    		}
        }

        float touchTimer;

        public void	OnTouchEnded()
    	{
            // A tap is a touch shorter than 2 s that ends within 2 units of startPosition.
            // Releasing after 0.5 s at 1.5 units starts the curve; 3 s or 2.5 units sends the
            // spicer home.
            if (touchTimer < 2f && Vector3.Distance(transform.position, startPosition) < 2f)
            {
                touchTimer = 0f;
                IsInteractable = false;
                automaticLaunch = true;
                placer.enabled = false;
                curveFollower.enabled = true;

                var regularTimeToSpawn = timeToSpawn;
                // Spawns three times as often during the sweep, about every 0.17 s with the
                // default, and the old value is restored on completion.
                timeToSpawn /= 3f;

                // Both ends are pinned to where the tap ended, so the sweep starts and finishes
                // there.
                curveFollower.bezier.KeyPoints[0].Position = transform.position;
                curveFollower.bezier.KeyPoints[curveFollower.bezier.KeyPoints.Count - 1].Position = transform.position;

                curveTweenID = ELLEDEX.Tween.Launch(LeanTween.value(gameObject, 0f, 1f, autoSpicingTime).setEaseInSine().setOnUpdate((float value) =>
                {
                    curveFollower.position = value;
                }), () => 
                {
                    IsInteractable = true;
                    automaticLaunch = false;
                    curveFollower.enabled = false;
                    isBeignUsed = false;
                    onPizza = false;

                    ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObject, 0, returnToPositionTime).setEaseInOutSine());

                    // The shadow reappears only while sortingOrder minus 2 has not passed the
                    // ingredient limit.
                    if (pizza.sortingOrder - 2 <= pizza.ingredientsSelector.numberMaxOfIngredients)
                    {
                        ELLEDEX.Tween.Launch(LeanTween.alpha(shadow.gameObject, 1, shadowAlphaTime).setDelay(returnToPositionTime / 3));
                    }

                    placer.enabled = true;

                    timeToSpawn = regularTimeToSpawn;

                    // Zero marks no curve running, which SetSpicerOutIfIsBeignUsed checks before
                    // cancelling.
                    curveTweenID = 0;
                }).id;
            }
            else
            {
                automaticLaunch = false;
                // Stays non-interactable during the return; the move tween's completion restores
                // it.
                IsInteractable = false;
                isBeignUsed = false;
                onPizza = false;

                ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObject, 0, returnToPositionTime).setEaseInOutSine());
                ELLEDEX.Tween.Launch(LeanTween.move(gameObject, startPosition, returnToPositionTime).setEaseInOutSine(), () => { IsInteractable = true; });

                if (pizza.sortingOrder - 2 <= pizza.ingredientsSelector.numberMaxOfIngredients)
                {
                    ELLEDEX.Tween.Launch(LeanTween.alpha(shadow.gameObject, 1, shadowAlphaTime).setDelay(returnToPositionTime / 3));
                }

                touchTimer = 0f;
            }
    	}

        int curveTweenID;

        /// <summary>
        /// Cancels any running curve tween, then deactivates the spicer, either at once or after a
        /// one-second fade when tween is true. The callback runs just before deactivation in both
        /// cases.
        /// </summary>
        public void SetSpicerOutIfIsBeignUsed(Action callback = null, bool tween = false)
        {
            onPizza = false;

            if (curveTweenID != 0)
            {
                LeanTween.cancel(curveTweenID, false);
            }

            if (tween)
            {
                LeanTween.alpha(gameObject, 0, 1f).setDelay(0.05f).setOnComplete(() => 
                {
                    if (callback != null)
                    {
                        callback();
                    }

                    gameObject.SetActive(false);
                });
            }
            else
            {
                if (callback != null)
                {
                    callback();
                }

                gameObject.SetActive(false);
            }

            curveTweenID = 0;
        }
    }
}
