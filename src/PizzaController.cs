/*
 * Runs a pizza-making minigame as a state machine that Update advances once per frame. The base
 * grows from startingPizzaScale to the size the scaler had in the scene, the sauce fades in
 * between two waits, and then ingredient spawners unlock and spices and a button are staged in as
 * placed ingredients accumulate. After that the camera zooms in for biting, and the road scene
 * loads. Start must run first: it resolves references, loads sounds and locks every spawner. The
 * fields timer, timer2, animationTime and playSound are shared between phases and reset at
 * transitions. PizzaIngredientSpawned reads pizzaState, pizzaCollider, ingredientsSpawnedParent
 * and the sound arrays from here.
 */
using EvraLio.Functions;
using UnityEngine;
using EvraLio.Interfaces;

public class PizzaController : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Sound fields hold names passed to SoundManager; they are loaded in Start and unloaded in
    /// OnDestroy.
    /// </summary>
    [Header("Sounds")]

    public string baseMakingSound = "Test";
    public string tomatoSauceSound = "Test";
    public string poppingIngredientsSound = "Test";
    public string poppingSpicesSound = "Test";

    [Header("References and States")]
    public Transform pizzaTransform;
    public Transform sauceTransform;
    public Transform plancheTransform;
    public Transform pizzaTween;

    public enum PizzaState
    {
        DoingBase,
        AddingSauce,
        AddingIngredients,
        EatingPizza,
        PizzaEaten
    }
    /// <summary>
    /// Current phase that Update switches on; dragged ingredients also read it to cut their drag
    /// short once eating starts.
    /// </summary>
    public PizzaState pizzaState;

    /// <summary>
    /// Name arrays played at random by PizzaIngredientSpawned when an ingredient lands on or off
    /// the pizza; the bite sounds are only loaded and unloaded here.
    /// </summary>
    public string[] ingredientPlacedOnPizzaSounds;
    public string[] ingredientPlacedOutsidePizzaSounds;
    public string[] pizzaBiteSounds;

    private ScaleObjectInScreenSpace pizzaScaler;

    [Header("Base Pizza Creation")]
    [Range(0f, 100f)]
    public float startingPizzaScale = 10;
    [Range(0f, 100f)]
    public float finalPizzaScale = 38f;
    /// <summary>
    /// Curve progress per second: at 1 the 0..1 curve is crossed in one second.
    /// </summary>
    public float pizzaScaleVelocity = 1f;
    public AnimationCurve pizzaScaleCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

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
    public AnimationCurve ingredientsAppearenceMovementCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// StartEatingPizza compares this value minus 2 with the selector's ingredient maximum; with
    /// the default 2 the test is 0 &lt; numberMaxOfIngredients.
    /// </summary>
    public int sortingOrder = 2;
    public float timeToShowTutorial = 5;
    private float animationTime;
    private float sauceAlpha;
    private float ingredientsStartPosition;
    private float ingredientsFinalPosition;
    private float ingredientsXPosition;

    /// <summary>
    /// Latches so that PlaceSpices and PlaceButton are each started once; the button stage only
    /// begins after spicesPlaced is set.
    /// </summary>
    public bool spicesPlaced = false;
    public bool buttonPlaced = false;

    private bool isInteractable = true;

    [Header("Eat Pizza")]
    public Transform camEndPos;
    public PizzaBitesMasker bitePizza;
    [Header("Pizza Eaten")]
    public float timeToWaitBeforeExitingScene = 2f;

    public bool allowInteraction = true;
    [HideInInspector]
    public CircleCollider2D pizzaCollider;

    /// <summary>
    /// timer counts the pre-sauce wait and later the exit wait; timer2 counts the wait after the
    /// sauce is opaque.
    /// </summary>
    private float timer = 0;
    private float timer2 = 0;
    private float pizzaScale;
    /// <summary>
    /// Differs from pizzaState only on the first frame of AddingIngredients, which lets the unlock
    /// step run once.
    /// </summary>
    private PizzaState lastPizzaState;

    private float audioSpeed = 1;
    /// <summary>
    /// One-shot flag per phase: cleared after a phase sound plays and set again when DoingBase
    /// ends, so the sauce sound can play once.
    /// </summary>
    private bool playSound = true;
    /// <summary>
    /// Replaced by the tween duration PlaceSpices gets back; PlaceButton waits this many seconds
    /// before showing the button.
    /// </summary>
    private float spicesTimeToPosition = 3;

    public bool IsInteractable
    {
        get { return isInteractable; }
        set { isInteractable = value; }
    }

    // Use this for initialization
    private void Start()
    {
        // AssignComponents sets pizzaScaler, which is used a few lines below.
        AssignComponents();
        LoadSounds();
        
        FirebaseManager.StartMinigameLevel("minigame_pizza", true);
        pizzaState = PizzaState.DoingBase;
        lastPizzaState = pizzaState;
        sauceTransform.gameObject.SetActive(false);
        // The final size is read before the next lines shrink the pizza to its starting
        // proportion.
        finalPizzaScale = pizzaScaler.GetYProportion();
        pizzaScale = startingPizzaScale;
        pizzaScaler.SetXProportion(startingPizzaScale);
        pizzaScaler.SetYProportion(startingPizzaScale);

        // Spawners stay locked until the ingredient phase, so nothing can be dragged out while the
        // base and sauce animate.
        for (int i = 0; i < ingredientSpawners.Length; i++)
        {
            ingredientSpawners[i].allowSpawner = false;
        }
    }

    private void Update()
    {
        // Change pizza scale depending on the state of the pizza (DoingBase, AddingSauce, etc)
        switch (pizzaState)
        {
            case PizzaState.DoingBase:
                // Growth and its sound wait while no scene manager exists or a fade is running.
                if (Singleton<CCScenesManager>.Instance == null)
                    return;
                if (Singleton<CCScenesManager>.Instance != null)
                    if (Singleton<CCScenesManager>.Instance.isFading)
                        return;
                if (playSound)
                {
                    SoundManager.PlaySound(baseMakingSound);
                    playSound = false;
                }
                // Example: with velocity 1 and the default ease curve, after 0.5 s animationTime
                // is 0.5, the curve gives 0.5, and the scale maps from 0..1 onto 10..38 to reach
                // 24.
                animationTime += pizzaScaleVelocity * Time.deltaTime;
                float posX = pizzaScaleCurve.Evaluate(animationTime);
                pizzaScale = ELLEDEX.Functions.Math.TransformValueInNewRange(posX, 0, 1, startingPizzaScale, finalPizzaScale);
                // Clamping keeps the scale in range if the curve returns values outside 0..1.
                pizzaScale = Mathf.Clamp(pizzaScale, startingPizzaScale, finalPizzaScale);
                pizzaScaler.SetXProportion(pizzaScale);
                pizzaScaler.SetYProportion(pizzaScale);

                // Shared timers and the sound flag are reset so AddingSauce starts its waits from
                // zero.
                if (pizzaScale >= finalPizzaScale)
                {
                    animationTime = 0;
                    timer = 0;
                    timer2 = 0;
                    playSound = true;
                    pizzaState = PizzaState.AddingSauce;
                }
                break;
            case PizzaState.AddingSauce:
                // AddingSauce only returns true after its pre-wait, fade and post-wait. Turning
                // off the screen-space scalers and placers then keeps the pizza and board fixed.
                if(AddingSauce())
                {
                    // Disable spritemask and scaler so it doesnt detect touches anymore
                    FindObjectOfType<FillScreenspace>().enabled = false;
                    plancheTransform.GetComponent<ScaleObjectInScreenSpace>().enabled = false;
                    plancheTransform.GetComponent<PlaceObjectInScreenSpace>().enabled = false;

                    pizzaTransform.GetComponent<ScaleObjectInScreenSpace>().enabled = false;
                    pizzaTransform.GetComponent<PlaceObjectInScreenSpace>().enabled = false;

                    pizzaState = PizzaState.AddingIngredients;
                }
                break;
            case PizzaState.AddingIngredients:
                // The selector is enabled in screen space only after the toppings finish tweening
                // in.
                if(lastPizzaState != pizzaState)
                {
                    ingredientsSelector.TweenToppingsToFinalPosition(() =>
                    {
                        ingredientsSelector.PlaceInScreenSpaceEnabled(true);
                    });
                    SoundManager.PlaySound(poppingIngredientsSound);
                    // The last spawner's flag stands for the whole array, since all of them are
                    // switched together.
                    if (!ingredientSpawners[ingredientSpawners.Length - 1].allowSpawner)
                    {
                        for (int i = 0; i < ingredientSpawners.Length; i++)
                        {
                            ingredientSpawners[i].allowSpawner = true;
                        }
                    }
                    lastPizzaState = pizzaState;
                }
                
                // Staging is driven by how many ingredients are parented under
                // ingredientsSpawnedParent. Once a second child exists and reports IsPlaced, the
                // spices tween in. On later frames, once a fourth child exists and is placed, the
                // button follows.
                if (!spicesPlaced)
                {
                    if (ingredientsSpawnedParent.childCount >= 2)
                    {
                        PizzaIngredientSpawned pizzaIngredientSpawned = ingredientsSpawnedParent.GetChild(1).GetComponent<PizzaIngredientSpawned>();
                        if (pizzaIngredientSpawned.IsPlaced)
                        {
                            StartCoroutine(PlaceSpices());
                            spicesPlaced = true;
                        }
                    }
                }
                else if(!buttonPlaced)
                {
                    if (ingredientsSpawnedParent.childCount >= 4)
                    {
                        PizzaIngredientSpawned pizzaIngredientSpawned = ingredientsSpawnedParent.GetChild(3).GetComponent<PizzaIngredientSpawned>();
                        if (pizzaIngredientSpawned.IsPlaced)
                        {
                            StartCoroutine(PlaceButton());
                            buttonPlaced = true;
                        }
                    }
                }
                               
                break;
            case PizzaState.EatingPizza:
                // The biter sets pizzaEaten; timer is reset so it can count the exit delay.
                if (bitePizza.pizzaEaten)
                {
                    timer = 0;
                    pizzaState = PizzaState.PizzaEaten;
                }
                break;
            case PizzaState.PizzaEaten:
                // With the default 2 s, the level is reported finished and the road scene loads
                // about two seconds after the last bite.
                if (timer < timeToWaitBeforeExitingScene)
                {
                    timer += Time.deltaTime;
                }
                else
                {
                    FirebaseManager.EndMinigameLevel(LogEventCallback.Finished);
                    CCScenesManager.LoadRoadScene();
                }
                break;
        }
    }

    public void LoadRoadScene()
    {
        CCScenesManager.LoadRoadScene();
    }

    private void OnDestroy()
    {
        UnloadSounds();
    }
    public void OnTouchBegan()
    {
        // Records whether the touch began outside the excluded corner; OnTouchEnded skips its
        // action when it did not.
        allowInteraction = AllowInteraction(EvraLio.Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform));
    }

    public void OnTouchFixedUpdate()
    {
       
    }

    public void OnTouchEnded()
    {
        if (!allowInteraction)
        {
            return;
        }

        Invoke("StopDoingBase", 0.6f);
    }

    /// <summary>
    /// Positions are in screen percent, and only a box with x below 10 and y above 85 is excluded.
    /// For example, (5, 90) returns false and (5, 50) returns true.
    /// </summary>
    public bool AllowInteraction(Vector3 touchPos) // Method that checks if we are clicking on a area where the player can interact
    {
        Vector3 touchInPorcentage = CCScreenInfo.GetScreenPositionInPorcentage(touchPos);
        bool allowInteraction = !(touchInPorcentage.x < 10.0f && touchInPorcentage.y > 85.0f);
        return allowInteraction;
    }

    /// <summary>
    /// Locks the spawners, tweens the selector's items out, then moves the camera to camEndPos and
    /// shrinks its orthographic size by 3 over 2 s after a 0.5 s delay. CCScreenInfo.Calculate runs
    /// on each zoom step so screen-space data follows the camera. The button tween callback and the
    /// zoom callback both set eatPizza.
    /// </summary>
    public void StartEatingPizza()
    {
        pizzaState = PizzaState.EatingPizza;
        
        if(ingredientSpawners[ingredientSpawners.Length - 1].allowSpawner)
        {
            for (int i = 0; i < ingredientSpawners.Length; i++)
            {
                ingredientSpawners[i].allowSpawner = false;
            }
        }

        // Spices and toppings are only tweened out while sortingOrder minus 2 is below the
        // selector's maximum.
        if (sortingOrder - 2 < ingredientsSelector.numberMaxOfIngredients)
        {
            ingredientsSelector.TweenSpicesOutside(0.2f);
            ingredientsSelector.TweenToppingsOutside();
        }
        ingredientsSelector.TweenButtonOutside(0, 0.75f, () =>
        {
            bitePizza.eatPizza = true;
        });

        float timeTween = 2f;
        float delayTween = 0.5f;

        CCTween.Launch(LeanTween.move(Camera.main.gameObject, camEndPos.position, timeTween).setEaseInOutSine().setDelay(delayTween));
        CCTween.Launch(LeanTween.value(Camera.main.gameObject, Camera.main.orthographicSize, Camera.main.orthographicSize - 3 , timeTween).setEaseInOutSine().setDelay(delayTween).setOnUpdate((float value) =>
        {
            Camera.main.orthographicSize = value;
            CCScreenInfo.Calculate();
        }), () =>
        {
            bitePizza.eatPizza = true;
        });
    }

    /// <summary>
    /// Mirrors UnloadSounds name for name, so every sound loaded in Start is released in OnDestroy.
    /// </summary>
    private void LoadSounds()
    {
        SoundManager.LoadSound(baseMakingSound);
        SoundManager.LoadSound(tomatoSauceSound);
        SoundManager.LoadSounds(ingredientPlacedOnPizzaSounds);
        SoundManager.LoadSounds(ingredientPlacedOutsidePizzaSounds);
        SoundManager.LoadSounds(pizzaBiteSounds);

        SoundManager.LoadSound(poppingIngredientsSound);
        SoundManager.LoadSound(poppingSpicesSound);
    }

    private void UnloadSounds()
    {
        SoundManager.UnloadSound(baseMakingSound);
        SoundManager.UnloadSound(tomatoSauceSound);
        SoundManager.UnloadSounds(ingredientPlacedOnPizzaSounds);
        SoundManager.UnloadSounds(ingredientPlacedOutsidePizzaSounds);
        SoundManager.UnloadSounds(pizzaBiteSounds);

        SoundManager.UnloadSound(poppingIngredientsSound);
        SoundManager.UnloadSound(poppingSpicesSound);
    }

    /// <summary>
    /// Screen-space placement, enabled when the toppings arrived, is turned off as the button
    /// tweens in.
    /// </summary>
    void PlaceButtonOnScreen(float time)
    {
        ingredientsSelector.TweenButtonToInside();
        ingredientsSelector.PlaceInScreenSpaceEnabled(false);
    }

    /// <summary>
    /// Each reference falls back to a child lookup by name or a scene search, logging an error if
    /// it is still missing. The selector is resolved before the spawners because the spawner lookup
    /// prefers the selector's mainToppingsParent.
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
        pizzaCollider = pizzaTransform.GetComponent<CircleCollider2D>();
        pizzaScaler = pizzaTransform.GetComponent<ScaleObjectInScreenSpace>();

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
            if(ingredientsSelector)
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

    /// <summary>
    /// Runs in three stages across frames and returns false until all are done. Example: a 2 s
    /// wait, then a fade at 0.1 per second for about 10 s, then another 2 s wait, for true roughly
    /// 14 s after entering. Alpha is written before it is raised, so the first visible frame shows
    /// the sauce at 0.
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
            SoundManager.PlaySound(tomatoSauceSound);
            playSound = false;
        }

        sauceTransform.gameObject.SetActive(true);
        Material sauceMat = sauceTransform.GetComponent<SpriteRenderer>().material;
        Color newSauceColor = sauceMat.color;
        newSauceColor.a = sauceAlpha;
        sauceMat.color = newSauceColor;
        if (sauceAlpha < 1)
        {
            sauceAlpha += sauceAppearenceSpeed * Time.deltaTime;
            newSauceColor.a = sauceAlpha;
            sauceMat.color = newSauceColor;
            return false;
        }
        // The last increment can overshoot 1, so alpha is pinned to exactly 1 before the final
        // wait.
        newSauceColor.a = 1;
        sauceMat.color = newSauceColor;

        if (timer2 < waitingTimeAfterSauceDone)
        {
            timer2 += Time.deltaTime;
            return false;
        }

        return true;

    }

    /// <summary>
    /// Waits for the end of the frame, then stores the spice tween duration for PlaceButton to wait
    /// on.
    /// </summary>
    System.Collections.IEnumerator PlaceSpices()
    {
        yield return new WaitForEndOfFrame();
        spicesTimeToPosition = ingredientsSelector.TweenSpicesToFinalPosition(ingredientsSelector.spicesDelaySpawns);
    }

    /// <summary>
    /// The local timer is separate from the field of the same name. spicesTimeToPosition is re-read
    /// on each loop, so a value PlaceSpices sets afterwards still applies.
    /// </summary>
    System.Collections.IEnumerator PlaceButton()
    {
        float timer = 0f;
        WaitForEndOfFrame wfef = new WaitForEndOfFrame();
        while (timer < spicesTimeToPosition)
        {
            timer += Time.deltaTime;
            yield return wfef;
        }
        float time = 1f;
        PlaceButtonOnScreen(time);
        yield return null;
    }   
}
