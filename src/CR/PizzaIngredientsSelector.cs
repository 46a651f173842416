/*
 * Moves the pizza toppings, the spices and the eat button on and off screen, using LeanTween value
 * tweens that drive each item's PlaceObjectInScreenSpaceCR. OnEnable gathers the placers under the
 * two parents and finds the pizza. LateUpdate waits until the last spice placer has done its first
 * update, then snaps everything to its off-screen coordinate. The public tween methods slide a
 * group between that coordinate and each placer's startingPosition, handing a callback to the last
 * item only. Update watches pizza.sortingOrder and, once the ingredient limit is reached, ends
 * active touches and sends toppings and then spices out, a single time.
 */
using UnityEngine;
using System;

namespace CR
{
	public class PizzaIngredientsSelector : MonoBehaviour
	{
	    [Header("Pizza")]
	    public PizzaController pizza;

	    [Header("Main Toppings")]
		public Transform mainToppingsParent;

	    [Header("Spices")]
	    public Transform spicesParent;
		public PlaceObjectInScreenSpaceCR[] spicesPositioning;

	    [Header("Eat Button")]
	    public PlaceObjectInScreenSpaceCR eatButton;

	    /// <summary>
	    /// Compared with pizza.sortingOrder minus 2 in Update; Spicer uses the same comparison to
	    /// decide whether its shadow fades back in.
	    /// </summary>
	    public int numberMaxOfIngredients = 100;

	    [Range(-50, 150)]
	    public float finalYPos = 5.7f;
	    /// <summary>
	    /// Off-screen y for toppings: LateUpdate puts them there, and topping tweens run between it
	    /// and each placer's startingPosition.y.
	    /// </summary>
	    [Range(-50, 150)]
	    public float startYPos = -15f;
	    public float toppingsTweenDuration = 1f;

	    public float finalXPos = 6.9f;
	    [Range(-50, 150)]
	    public float outsideXPos = -6.9f;
	    public float spicesTweenDuration = 1f;
	    public float spicesDelaySpawns = 0.25f;

	    [Range(-50, 150)]
	    public float finalXButtonPos = 88f;
	    /// <summary>
	    /// Off-screen x for the eat button, both for the initial snap and for its tweens.
	    /// </summary>
	    [Range(-50, 150)]
	    public float startXButtonPos = 110f;
	    public float buttonTweenDuration = 1f;

	    /// <summary>
	    /// Refilled from mainToppingsParent's children on every OnEnable.
	    /// </summary>
	    private PlaceObjectInScreenSpaceCR[] toppingsPositioning;
	    /// <summary>
	    /// Set once the initial off-screen snap in LateUpdate has run, so that snap happens a
	    /// single time.
	    /// </summary>
	    private bool placedIngredientsOutside = false;

	    /// <summary>
	    /// Latches the ingredient-limit handling in Update so it fires once.
	    /// </summary>
	    private bool dontAllowMoreIngredients = false;
	    void OnEnable()
	    {
	        // Spices assigned in the inspector are kept; only an empty list is filled from
	        // spicesParent's children.
	        if (spicesPositioning == null || spicesPositioning.Length == 0)
	        {
	           spicesPositioning = spicesParent.GetComponentsInChildren<PlaceObjectInScreenSpaceCR>();            
	        }

	        toppingsPositioning = mainToppingsParent.GetComponentsInChildren<PlaceObjectInScreenSpaceCR>(); 

	        //Temporary get pizza from root.
	        if (pizza == null)
	        {
	            pizza = transform.root.GetComponent<PizzaController>();
	        }
	    }

	    void Update()
	    {
	        // With the default limit of 100, this trips once pizza.sortingOrder reaches 102.
	        if (pizza != null && pizza.sortingOrder - 2 >= numberMaxOfIngredients && !dontAllowMoreIngredients)
	        {
	            // Active touches are ended first, so nothing stays held while the trays leave.
	            for (var i = 0; i < CR.Managers.TouchManagerCR.Instance.currentTouches.Count; i++)
	            {
	                if (CR.Managers.TouchManagerCR.Instance.currentTouches[i].isUsingTouch)
	                {
	                    CR.Managers.TouchManagerCR.Instance.currentTouches[i].ForceTouchEnd();
	                }
	            }

	            // Spices start leaving only after the last topping's tween completes, each one 0.2
	            // s after the previous.
	            TweenToppingsOutside(() => { TweenSpicesOutside(0.2f); });
	            dontAllowMoreIngredients = true;
	        }
	    }

	    void LateUpdate()
	    {
	        if (!placedIngredientsOutside)
	        {
	            // Keeps checking every frame until the last spice placer reports its first update,
	            // then snaps all items off screen.
	            if (spicesPositioning[spicesPositioning.Length - 1].firstUpdateDone)
	            {
	                UpdateIngredientsPosition(startYPos, outsideXPos, startXButtonPos);
	                placedIngredientsOutside = true;
	            }
	        }
	    }

	    public void TweenToppingsToFinalPosition(Action callback = null)
	    {
	        for (var i = 0; i < toppingsPositioning.Length; i++)
	        {
	            // Only the last topping gets the callback. All toppings share the same duration
	            // and no delay, so it fires once, when the whole group has finished.
	            var callbackAction = i == toppingsPositioning.Length - 1 ? callback : null;
	            TweenIngredientInside(toppingsPositioning[i], true, startYPos, toppingsTweenDuration, LeanTweenType.easeInOutSine, 0, callbackAction);
	        }
	    }

	    public void TweenToppingsOutside(Action callback = null)
	    {
	        for (var i = 0; i < toppingsPositioning.Length; i++)
	        {
	            toppingsPositioning[i].enabled = true;
	            var callbackAction = i == toppingsPositioning.Length - 1 ? callback : null;
	            TweenIngredientOutside(toppingsPositioning[i], true, startYPos, toppingsTweenDuration, LeanTweenType.easeInOutSine, 0, callbackAction);
	        }
	    }

	    public float TweenSpicesToFinalPosition(float delaySumTime, Action callback = null)
	    {
	        // The delay grows by delaySumTime per spice, so the spices start one after another.
	        float delay = 0;

	        for (var i = 0; i < spicesPositioning.Length; i++)
	        {
	            var callbackAction = i == spicesPositioning.Length - 1 ? callback : null;
	            // Each spice plays the pizza's popping sound when its own delayed tween starts.
	            Action onStartAction = () =>
	            {
	                ELLEDEX.SoundManager.PlaySound(pizza.poppingSpicesSound, true);
	            };
	            TweenIngredientPositionWithoutLaunch(spicesPositioning[i], false, outsideXPos, spicesTweenDuration, LeanTweenType.easeInOutSine, delay, callbackAction, onStartAction);
	            var spicer = spicesPositioning[i].GetComponent<Spicer>();
	            if (spicer)
	            {
	                // The shadow fades in after that spice has arrived, at its delay plus the
	                // slide duration.
	                ELLEDEX.Tween.Launch(LeanTween.alpha(spicer.shadow.gameObject, 1, spicer.shadowAlphaTime).setDelay(delay + spicesTweenDuration));
	            }

	            delay += delaySumTime;
	        }

	        // Gives the end time of the last spice. With 4 spices, step 0.25 and duration 1, the
	        // delays are 0 to 0.75, the loop leaves delay at 1, and 1 + 1 - 0.25 = 1.75.
	        return delay + spicesTweenDuration - delaySumTime;
	    }

	    public float TweenSpicesOutside(float delaySumTime, Action callback = null)
	    {
	        float delay = 0;

	        for (var i = 0; i < spicesPositioning.Length; i++)
	        {
	            var spicer = spicesPositioning[i].GetComponent<Spicer>();
	            if (spicer)
	            {
	                // A spicer that is held or auto-spicing is not slid out;
	                // SetSpicerOutIfIsBeignUsed runs the callback and deactivates it at once.
	                if (spicer.isBeignUsed)
	                {
	                    spicer.SetSpicerOutIfIsBeignUsed(callback);
	                }
	                else
	                {
	                    spicesPositioning[i].enabled = true;
	                    var callbackAction = i == spicesPositioning.Length - 1 ? callback : null;
	                    TweenIngredientOutside(spicesPositioning[i], false, outsideXPos, spicesTweenDuration, LeanTweenType.easeInOutSine, delay, callbackAction);
	                    // The shadow fades out starting with the same per-spice delay as the
	                    // slide.
	                    ELLEDEX.Tween.Launch(LeanTween.alpha(spicer.shadow.gameObject, 0, spicer.shadowAlphaTime).setDelay(delay));
	                }
	            }
	            else
	            {
	                spicesPositioning[i].enabled = true;
	                var callbackAction = i == spicesPositioning.Length - 1 ? callback : null;
	                TweenIngredientOutside(spicesPositioning[i], false, outsideXPos, spicesTweenDuration, LeanTweenType.easeInOutSine, delay, callbackAction);
	            }

	            delay += delaySumTime;
	        }

	        // Same total-time formula as TweenSpicesToFinalPosition.
	        return delay + spicesTweenDuration - delaySumTime;
	    }

	    public void TweenButtonToInside(float delay = 0, Action callback = null)
	    {
	        // Slides the button from startXButtonPos to its placer's startingPosition.x.
	        TweenIngredientInside(eatButton, false, startXButtonPos, buttonTweenDuration, LeanTweenType.easeInOutSine, delay, callback);
	    }

	    public void TweenButtonOutside(float delay = 0, float time = 0.65f, Action callback = null)
	    {
	        // Slides the button from its current x back to startXButtonPos, over 0.65 s by
	        // default.
	        TweenIngredientOutside(eatButton, false, startXButtonPos, time, LeanTweenType.easeInOutSine, delay, callback);
	    }

	    /// <summary>
	    /// toppings picks the group: true means the toppings, false means the spices.
	    /// </summary>
	    public void PlaceInScreenSpaceEnabled(bool toppings, bool enabled)
	    {
	        if (toppings)
	        {
	            for (var i = 0; i < toppingsPositioning.Length; i++)
	            {
	                toppingsPositioning[i].enabled = enabled;
	            }
	        }
	        else
	        {
	            for (var i = 0; i < spicesPositioning.Length; i++)
	            {
	                spicesPositioning[i].enabled = enabled;
	            }
	        }
	    }

	    /// <summary>
	    /// Queries the children again on each call instead of using the cached placer arrays.
	    /// </summary>
	    public void BlockSpawnersInteractions()
	    {
	        var toppings = mainToppingsParent.GetComponentsInChildren<InteractableObjectSpawner>();
	        foreach (var topping in toppings)
	        {
	            topping.IsInteractable = false;
	        }

	        var spices = spicesParent.GetComponentsInChildren<Spicer>();
	        foreach (var spice in spices)
	        {
	            spice.IsInteractable = false;
	        }
	    }

	    public void UnblockSpawnersInteractions()
	    {
	        var toppings = mainToppingsParent.GetComponentsInChildren<InteractableObjectSpawner>();
	        foreach (var topping in toppings)
	        {
	            topping.IsInteractable = true;
	        }

	        var spices = spicesParent.GetComponentsInChildren<Spicer>();
	        foreach (var spice in spices)
	        {
	            spice.IsInteractable = true;
	        }
	    }

	    /// <summary>
	    /// Moves every item instantly; LateUpdate uses it once to start everything off screen.
	    /// </summary>
	    private void UpdateIngredientsPosition(float toppingsPos, float spicesPos, float buttonPos)
	    {
	        for (var i = 0; i < toppingsPositioning.Length; i++)
	        {
	            toppingsPositioning[i].SetYPosition(toppingsPos);
	        }
	        for (var i = 0; i < spicesPositioning.Length; i++)
	        {
	            spicesPositioning[i].SetXPosition(spicesPos);
	        }
	        eatButton.SetXPosition(buttonPos);
	    }

	    /// <summary>
	    /// Tweens one axis from the given off-screen coordinate to the placer's startingPosition on
	    /// that axis: y when verticalMovement is true, x otherwise. A callback is passed as
	    /// Launch's second argument.
	    /// </summary>
	    private void TweenIngredientInside(PlaceObjectInScreenSpaceCR ingredient, bool verticalMovement, float startingPosition, float duration,
            LeanTweenType easeType, float delay = 0, Action callbackAction = null, Action onStartAction = null)
	    {
	        // A missing start action becomes an empty delegate, so setOnStart always receives one.
	        if (onStartAction == null)
	        {
	            onStartAction = () =>
	            {
	            };
	        }

	        var initialPosY = verticalMovement ? ingredient.startingPosition.y : ingredient.startingPosition.x;
	        if (callbackAction != null)
	        {
	            ELLEDEX.Tween.Launch(LeanTween.value(ingredient.gameObject, startingPosition, initialPosY, duration).setOnUpdate((float val) =>
	            {
	                if (verticalMovement)
	                    ingredient.SetYPosition(val);
	                else
	                    ingredient.SetXPosition(val);
	            })
                .setEase(easeType)
                .setDelay(delay)
                .setOnStart(onStartAction), callbackAction);
	        }
	        else
	        {
                ELLEDEX.Tween.Launch(LeanTween.value(ingredient.gameObject, startingPosition, initialPosY, duration).setOnUpdate((float val) =>
                {
                    if (verticalMovement)
                        ingredient.SetYPosition(val);
                    else
                        ingredient.SetXPosition(val);
	            })
	                .setEase(easeType)
	                .setDelay(delay)).setOnStart(onStartAction);
	        }
	    }

	    /// <summary>
	    /// Mirrors TweenIngredientInside, but starts from the item's current coordinate read
	    /// through its placer and ends at outsidePosition.
	    /// </summary>
	    private void TweenIngredientOutside(PlaceObjectInScreenSpaceCR ingredient, bool verticalMovement, float outsidePosition, float duration,
            LeanTweenType easeType, float delay = 0, Action callbackAction = null, Action onStartAction = null)
	    {
	        if (onStartAction == null)
	        {
	            onStartAction = () =>
	            {
	            };
	        }

	        // A topping sitting at y = 3 slides from 3 to startYPos, which is -15 by default.
	        var currentPos = verticalMovement ? ingredient.GetYPosition() : ingredient.GetXPosition();
	        if (callbackAction != null)
	        {
	            ELLEDEX.Tween.Launch(LeanTween.value(ingredient.gameObject, currentPos, outsidePosition, duration).setOnUpdate((float val) =>
	            {
	                if (verticalMovement)
	                    ingredient.SetYPosition(val);
	                else
	                    ingredient.SetXPosition(val);
	            })
	                .setEase(easeType)
	                .setDelay(delay)
	                .setOnStart(onStartAction), callbackAction);
	        }
	        else
	        {
	            ELLEDEX.Tween.Launch(LeanTween.value(ingredient.gameObject, currentPos, outsidePosition, duration).setOnUpdate((float val) =>
	            {
	                if (verticalMovement)
	                    ingredient.SetYPosition(val);
	                else
	                    ingredient.SetXPosition(val);
	            })
	                .setEase(easeType)
	                .setDelay(delay)).setOnStart(onStartAction);
	        }
	    }

	    /// <summary>
	    /// Same path as TweenIngredientInside, but the tween is started directly with LeanTween
	    /// rather than through ELLEDEX.Tween.Launch, and the callback becomes its OnComplete.
	    /// </summary>
	    private void TweenIngredientPositionWithoutLaunch(PlaceObjectInScreenSpaceCR ingredient, bool verticalMovement, float startingYPos, float duration,
            LeanTweenType easeType, float delay = 0, Action callbackAction = null, Action onStartAction = null)
	    {
	        if (onStartAction == null)
	        {
	            onStartAction = () =>
	            {
	            };
	        }

	        var targetPos = verticalMovement ? ingredient.startingPosition.y : ingredient.startingPosition.x;
	        if (callbackAction != null)
	        {
	            LeanTween.value(ingredient.gameObject, startingYPos, targetPos, duration).setOnUpdate((float val) =>
	            {
	                if (verticalMovement)
	                    ingredient.SetYPosition(val);
	                else
	                    ingredient.SetXPosition(val);
	            })
	                .setEase(easeType)
	                .setDelay(delay)
	                .setOnStart(onStartAction)
	                .setOnComplete(callbackAction);
	        }
	        else
	        {
	            LeanTween.value(ingredient.gameObject, startingYPos, targetPos, duration).setOnUpdate((float val) =>
	            {
	                if (verticalMovement)
	                    ingredient.SetYPosition(val);
	                else
	                    ingredient.SetXPosition(val);
	            })
	                .setEase(easeType)
	                .setDelay(delay)
	                .setOnStart(onStartAction);
	        }
	    }
	}
}
