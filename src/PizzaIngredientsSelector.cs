/*
 * Slides the topping pickers vertically, and the spice shakers and eat button horizontally,
 * between their on-screen spots and off-screen positions, and shuts ingredient input once the
 * pizza reaches its cap. OnEnable gathers the PlaceObjectInScreenSpace placers under the two
 * parents. Once the last spice placer reports its first update, LateUpdate snaps everything off
 * screen. The public Tween methods then animate groups in or out and hand the caller's callback to
 * the last item only. Update watches pizza.sortingOrder, which every Spicer grab raises; at the
 * cap it ends live touches and sends the toppings, then the spices, away.
 */
using UnityEngine;
using EvraLio.Functions;
using System;

public class PizzaIngredientsSelector : MonoBehaviour 
{
    [Header("Pizza")]
    public PizzaController pizza;

    [Header("Main Toppings")]
    public Transform mainToppingsParent;

    [Header("Spices")]
    public Transform spicesParent;
    /// <summary>
    /// Kept when set in the inspector, otherwise filled from spicesParent's children. LateUpdate
    /// reads its last element, so it must not be empty.
    /// </summary>
    public PlaceObjectInScreenSpace[] spicesPositioning;

    [Header("Eat Button")]
    public PlaceObjectInScreenSpace eatButton;

    /// <summary>
    /// Refilled on every OnEnable from mainToppingsParent's children; the last entry carries the
    /// group callback.
    /// </summary>
    PlaceObjectInScreenSpace[] toppingsPositioning;

    /// <summary>
    /// Compared with pizza.sortingOrder - 2: with 100, the lock-out fires once sortingOrder reaches
    /// 102. Spicer uses the same expression to decide whether its shadow returns.
    /// </summary>
    public int numberMaxOfIngredients = 100;
    bool placedIngredientsOutside;
    /// <summary>
    /// Latches after the cap triggers, so the touch ending and exit tweens run once.
    /// </summary>
    bool dontAllowMoreIngredients;

    [Range(-50f, 150f)]
    public float finalYPos = 5.7f;
    [Range(-50f, 150f)]
    public float startYPos = -15f;
    public float toppingsTweenDuration = 1f;

    public float finalXPos = 6.9f;
    [Range(-50f, 150f)]
    public float outsideXPos = -6.9f;
    public float spicesTweenDuration = 1f;
    public float spicesDelaySpawns = 0.25f;
    
    [Range(-50f, 150f)]
    public float finalXButtonPos = 88f;
    [Range(-50f, 150f)]
    public float startXButtonPos = 110f;
    public float buttonTweenDuration = 1f;

    void OnEnable()
    {
        // Obtening spices objects
        if (spicesPositioning == null || spicesPositioning.Length == 0)
        {
            spicesPositioning = spicesParent.GetComponentsInChildren<PlaceObjectInScreenSpace>();
        }

        // Obtening toppings objects
        toppingsPositioning = mainToppingsParent.GetComponentsInChildren<PlaceObjectInScreenSpace>();

        if (pizza == null)
        {
            // Falls back to a PizzaController on the hierarchy root.
            pizza = transform.root.GetComponent<PizzaController>();
        }
    }

    void Update()
    {
        // Example with a cap of 100: at sortingOrder 102 every touch in use is forced to end and
        // the toppings slide away. When the last topping finishes, the spices follow with a
        // 0.2-second stagger.
        if (pizza != null && (pizza.sortingOrder - 2) >= numberMaxOfIngredients && !dontAllowMoreIngredients)
        {
            /// Forcing touch to end
            for (int i = 0; i < Singleton<TouchManager>.Instance.currentTouches.Count; i++)
            {
                if (Singleton<TouchManager>.Instance.currentTouches[i].isUsingTouch)
                {
                    Singleton<TouchManager>.Instance.currentTouches[i].ForceTouchEnd();
                }
            }

            /// Tweening the toppings and spices away
            TweenToppingsOutside(() =>
            {
                TweenSpicesOutside(0.2f);
            });

            // Set in the same frame the tweens start, so later frames skip this block even though
            // sortingOrder stays at or above the cap.
            dontAllowMoreIngredients = true;
        }
    }

    void LateUpdate()
    {
        // Waits for the last spice placer's firstUpdateDone, then moves toppings, spices and
        // button off screen a single time.
        if (spicesPositioning[spicesPositioning.Length - 1].firstUpdateDone && !placedIngredientsOutside)
        {
            UpdateIngredientsPosition(startYPos, outsideXPos, startXButtonPos);
            placedIngredientsOutside = true;
        }
    }

    public void TweenToppingsToFinalPosition(System.Action callback = null)
    {
        for (int i = 0; i < toppingsPositioning.Length; i++)
        {
            // All toppings share duration and zero delay, so the last one's callback fires when
            // the group has arrived; with no toppings it never runs.
            System.Action callbackAction = (i == toppingsPositioning.Length - 1) ? callback : null;
            TweenIngredientInside(toppingsPositioning[i], true, startYPos, toppingsTweenDuration, LeanTweenType.easeInOutSine, 0f, callbackAction);
        }
    }

    public void TweenToppingsOutside(System.Action callback = null)
    {
        for (int i = 0; i < toppingsPositioning.Length; i++)
        {
            // Placers can be off, as Spicer turns its own off while dragged, so each is switched
            // on before its exit tween.
            toppingsPositioning[i].enabled = true;
            System.Action callbackAction = (i == (toppingsPositioning.Length - 1)) ? callback : null;
            TweenIngredientOutside(toppingsPositioning[i], true, startYPos, toppingsTweenDuration, LeanTweenType.easeInOutSine, 0f, callbackAction);
        }
    }

    /// <summary>
    /// Staggers the spices in from outsideXPos, playing the popping sound as each starts and fading
    /// its shadow in when it lands. Returns when the group finishes. Example with four spices,
    /// delaySumTime 0.25 and duration 1: delays are 0, 0.25, 0.5 and 0.75, and the result is 1.0 +
    /// 1 - 0.25 = 1.75.
    /// </summary>
    public float TweenSpicesToFinalPosition(float delaySumTime, System.Action callback = null)
    {
        float delay = 0f;

        for (int i = 0; i < spicesPositioning.Length; i++)
        {
            System.Action callbackAction = (i != spicesPositioning.Length - 1) ? null : callback;
            System.Action playSoundOnStart = () =>
            {
                SoundManager.PlaySound(pizza.poppingSpicesSound);
            };

            // This path calls LeanTween directly instead of CCTween, so the callback goes through
            // setOnComplete.
            TweenIngredientPositionWithoutLaunch(spicesPositioning[i], false, outsideXPos, spicesTweenDuration, LeanTweenType.easeInOutSine, delay, callbackAction, playSoundOnStart);

            Spicer spicer = spicesPositioning[i].GetComponent<Spicer>();
            if (spicer)
            {
                // The shadow fade begins when this spice's slide ends, at delay +
                // spicesTweenDuration.
                CCTween.Launch(LeanTween.alpha(spicer.shadow.gameObject, 1f, spicer.shadowAlphaTime).setDelay(delay + spicesTweenDuration));
            }

            delay += delaySumTime;
        }

        return delay + spicesTweenDuration - delaySumTime;
    }

    /// <summary>
    /// Mirror of the entrance: slides each spice from its current X to outsideXPos, with the same
    /// stagger and return value.
    /// </summary>
    public float TweenSpicesOutside(float delaySumTime, System.Action callback = null)
    {
        float delay = 0f;

        for (int i = 0; i < spicesPositioning.Length; i++)
        {
            Spicer spicer = spicesPositioning[i].GetComponent<Spicer>();

            if (spicer)
            {
                // A spicer in use is faded out and deactivated instead of slid, and receives the
                // callback itself. The callback can therefore run once per in-use spicer, plus
                // once more if the last item is idle; the returned time does not include that
                // fade.
                if (spicer.isBeignUsed)
                {
                    spicer.SetSpicerOutIfIsBeignUsed(callback);
                }
                else
                {
                    spicesPositioning[i].enabled = true;
                    System.Action callbackAction = (i == spicesPositioning.Length - 1) ? callback : null;

                    TweenIngredientOutside(spicesPositioning[i], false, outsideXPos, spicesTweenDuration, LeanTweenType.easeInOutSine, delay, callbackAction);
                    // The shadow fade-out starts together with this spice's slide.
                    CCTween.Launch(LeanTween.alpha(spicer.shadow.gameObject, 0f, spicer.shadowAlphaTime).setDelay(delay));
                }
            }
            else
            {
                spicesPositioning[i].enabled = true;
                System.Action callbackAction = (i == spicesPositioning.Length - 1) ? callback : null;

                TweenIngredientOutside(spicesPositioning[i], false, outsideXPos, spicesTweenDuration, LeanTweenType.easeInOutSine, delay, callbackAction);
            }
            
            delay += delaySumTime;
        }

        return delay + spicesTweenDuration - delaySumTime;
    }

    public void TweenButtonToInside(float delay = 0f, System.Action callback = null)
    {
        // Slides the button from startXButtonPos to its placer's starting X.
        TweenIngredientInside(eatButton, false, startXButtonPos, buttonTweenDuration, LeanTweenType.easeInOutSine, delay, callback);
    }

    public void TweenButtonOutside(float delay = 0f, float time = 0.65f, System.Action callback = null)
    {
        // Slides from the button's current X back to startXButtonPos, timed by time rather than
        // buttonTweenDuration.
        TweenIngredientOutside(eatButton, false, startXButtonPos, time, LeanTweenType.easeInOutSine, delay, callback);
    }

    /// <summary>
    /// true targets the topping placers, false the spice placers.
    /// </summary>
    public void PlaceInScreenSpaceEnabled(bool toppings, bool enabled = true)
    {
        if (toppings)
        {
            for (int i = 0; i < toppingsPositioning.Length; i++)
            {
                toppingsPositioning[i].enabled = enabled;
            }
        }
        else
        {
            for (int i = 0; i < spicesPositioning.Length; i++)
            {
                spicesPositioning[i].enabled = enabled;
            }
        }
    }

    public void BlockSpawnersInteractions()
    {
        // Children are looked up on each call, so whatever spawners and spicers exist now are
        // affected.
        InteractableObjectSpawner[] spawners = mainToppingsParent.GetComponentsInChildren<InteractableObjectSpawner>();
        foreach (InteractableObjectSpawner sp in spawners)
        {
            sp.IsInteractable = false;
        }

        Spicer[] spicers = spicesParent.GetComponentsInChildren<Spicer>();
        foreach (Spicer sp in spicers)
        {
            sp.IsInteractable = false;
        }
    }

    public void UnblockSpawnersInteractions()
    {
        InteractableObjectSpawner[] spawners = mainToppingsParent.GetComponentsInChildren<InteractableObjectSpawner>();
        foreach (InteractableObjectSpawner sp in spawners)
        {
            sp.IsInteractable = true;
        }

        Spicer[] spicers = spicesParent.GetComponentsInChildren<Spicer>();
        foreach (Spicer sp in spicers)
        {
            sp.IsInteractable = true;
        }
    }
    
    /// <summary>
    /// Moves toppings on Y, and the spices and eat button on X, instantly with no tween.
    /// </summary>
    void UpdateIngredientsPosition(float toppingsPos, float spicesPos, float buttonPos)
    {
        for (int i = 0; i < toppingsPositioning.Length; i++)
        {
            toppingsPositioning[i].SetYPosition(toppingsPos);
        }
        for (int i = 0; i < spicesPositioning.Length; i++)
        {
            spicesPositioning[i].SetXPosition(spicesPos);
        }
        eatButton.SetXPosition(buttonPos);
    }

    /// <summary>
    /// Tweens one placer from the startingPosition argument to its own startingPosition, on Y when
    /// verticalMovement is true and on X otherwise. The empty default onStartAction keeps
    /// setOnStart from receiving null.
    /// </summary>
    void TweenIngredientInside(PlaceObjectInScreenSpace ingredient, bool verticalMovement, float startingPosition, float duration, LeanTweenType easeType, float delay = 0f, System.Action callbackAction = null, System.Action onStartAction = null)
    {
        if (onStartAction == null)
        {
            onStartAction = () => { };
        }

        float goalPosition = verticalMovement ? ingredient.startingPosition.y : ingredient.startingPosition.x;

        // With a callback, it is passed to CCTween.Launch along with the tween; without one, only
        // the tween is launched.
        if (callbackAction != null)
        {
            CCTween.Launch(LeanTween.value(ingredient.gameObject, startingPosition, goalPosition, duration).setOnUpdate((float val) =>
            {
                if (verticalMovement)
                {
                    ingredient.SetYPosition(val);
                }
                else
                {
                    ingredient.SetXPosition(val);
                }
            }).setEase(easeType).setDelay(delay).setOnStart(onStartAction),
            callbackAction);
        }
        else
        {
            CCTween.Launch(LeanTween.value(ingredient.gameObject, startingPosition, goalPosition, duration).setOnUpdate((float val) =>
            {
                if (verticalMovement)
                {
                    ingredient.SetYPosition(val);
                }
                else
                {
                    ingredient.SetXPosition(val);
                }
            }).setEase(easeType).setDelay(delay)).setOnStart(onStartAction);
        }
    }

    void TweenIngredientOutside(PlaceObjectInScreenSpace ingredient, bool verticalMovement, float outsidePosition, float duration, LeanTweenType easeType, float delay = 0f, System.Action callbackAction = null, System.Action onStartAction = null)
    {
        if (onStartAction == null)
        {
            onStartAction = () => { };
        }

        // Starts from the placer's current coordinate on the moving axis, so the exit begins
        // wherever the item is, without a jump.
        float startingYPos = verticalMovement ? ingredient.GetYPosition() : ingredient.GetXPosition();
        if (callbackAction != null)
        {
            CCTween.Launch(LeanTween.value(ingredient.gameObject, startingYPos, outsidePosition, duration).setOnUpdate((float val) =>
            {
                if (verticalMovement)
                {
                    ingredient.SetYPosition(val);
                }
                else
                {
                    ingredient.SetXPosition(val);
                }
            }).setEase(easeType).setDelay(delay).setOnStart(onStartAction),
            callbackAction);
        }
        else
        {
            CCTween.Launch(LeanTween.value(ingredient.gameObject, startingYPos, outsidePosition, duration).setOnUpdate((float val) =>
            {
                if (verticalMovement)
                {
                    ingredient.SetYPosition(val);
                }
                else
                {
                    ingredient.SetXPosition(val);
                }
            }).setEase(easeType).setDelay(delay)).setOnStart(onStartAction);
        }
    }

    /// <summary>
    /// Same movement as TweenIngredientInside, but built with LeanTween alone and completed through
    /// setOnComplete. The startingYPos argument is the X start when verticalMovement is false.
    /// </summary>
    void TweenIngredientPositionWithoutLaunch(PlaceObjectInScreenSpace ingredient, bool verticalMovement, float startingYPos, float duration, LeanTweenType easeType, float delay = 0f, System.Action callbackAction = null, System.Action onStartAction = null)
    {
        if (onStartAction == null)
        {
            onStartAction = () => { };
        }

        float goalPosition = verticalMovement ? ingredient.startingPosition.y : ingredient.startingPosition.x;
        if (callbackAction != null)
        {
            LeanTween.value(ingredient.gameObject, startingYPos, goalPosition, duration).setOnUpdate((float val) =>
            {
                if (verticalMovement)
                {
                    ingredient.SetYPosition(val);
                }
                else
                {
                    ingredient.SetXPosition(val);
                }
            }).setEase(easeType).setDelay(delay).setOnStart(onStartAction).setOnComplete(callbackAction);
        }
        else
        {
            LeanTween.value(ingredient.gameObject, startingYPos, goalPosition, duration).setOnUpdate((float val) =>
            {
                if (verticalMovement)
                {
                    ingredient.SetYPosition(val);
                }
                else
                {
                    ingredient.SetXPosition(val);
                }
            }).setEase(easeType).setDelay(delay).setOnStart(onStartAction);
        }
    }
}
