/*
 * Handles press and release for a sprite button on the second menu. Touch begin stops the pulse
 * and shows the pressed sprite. On touch end, a release over the same collider lifts Carl through
 * the menu's car selector and slides the placer's x to 125. Any other release restores the pulse
 * and the active sprite. Touches are ignored until IsInteractable is set from outside.
 */
using CR.Interfaces;
using System.Collections;
using System.Collections.Generic;
using Simulation;
using UnityEngine;
using UnityEngine.Internal;

namespace CR
{
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(Collider2D))]
    public class SecondMenuButton : MonoBehaviour, IInteractable
    {
        #region Implementation of IInteractable

        bool m_isInteractable = false;
        /// <summary>
        /// Start sets this back to false, so a value set before Start is lost.
        /// </summary>
        public bool IsInteractable { get => m_isInteractable; set => m_isInteractable = value; }

        #endregion
        public Sprite buttonActive;
        public Sprite buttonPressed;
        /// <summary>
        /// Filled in Start from the required SpriteRenderer.
        /// </summary>
        [HideInInspector] public SpriteRenderer buttonRenderer;
        /// <summary>
        /// Rest scale captured in Start, used as the base for the pulse and for resetting it.
        /// </summary>
        public Vector3 startingScale;
        public PlaceObjectInScreenSpaceCR placer;

        LTDescr scaleTween;
        SecondMenuCarSelector menuControl;

        public float scaleBeepMultiplier = 1.1f;

        // Start is called before the first frame update
        void Start()
        {
            buttonRenderer = GetComponent<SpriteRenderer>();
            this.m_isInteractable = false;
            startingScale = transform.localScale;
            // Looks for the selector among the parents first, then anywhere in the scene.
            this.menuControl = GetComponentInParent<SecondMenuCarSelector>();
            if(this.menuControl == null)
            {
                this.menuControl = FindObjectOfType<SecondMenuCarSelector>();
            }

            if(this.placer == null)
            {
                this.placer = this.GetComponentInParent<PlaceObjectInScreenSpaceCR>();
            }
        }

        public void Tween()
        {
            // Pulses between the rest scale and 1.1 times it, taking 0.5 s per leg.
            this.scaleTween = LeanTween.scale(gameObject, startingScale * this.scaleBeepMultiplier, 0.5f).setEaseInOutSine().setLoopPingPong(-1);
        }

        public void CancelTween()
        {
            // Acts only while a pulse is recorded. The scale eases back to rest over 0.1 s,
            // starting 0.05 s after the cancel.
            if (scaleTween != null)
            {
                LeanTween.cancel(scaleTween.id);
                scaleTween = null;
                StartCoroutine(CancelTheTween(0.05f));
            }
        }

        IEnumerator CancelTheTween(float time)
        {
            yield return new WaitForSeconds(time);
            LeanTween.scale(gameObject, startingScale, 0.1f);
            yield return null;
        }

        public void OnTouchBegan()
        {
            if (!IsInteractable)
            {
                return;
            }
            if (scaleTween != null)
            {
                // scaleTween is not cleared here, so a later CancelTween still runs the ease-back.
                LeanTween.cancel(scaleTween.id);
            }
            this.transform.localScale = startingScale;
            this.buttonRenderer.sprite = this.buttonPressed;
        }

        public void OnTouchEnded()
        {
            if (!IsInteractable)
            {
                return;
            }

            // The release activates the button only when the collider at the current touch point
            // is the collider stored in that touch's info.
            Collider2D raycastedCollider = Physics2D.OverlapPoint(CCTouchInfo.GetCurrentTouchPosition(this.transform));
            if (raycastedCollider == CCTouchInfo.GetCurrentTouchInfo(this.transform).touchCol)
            {
                Debug.Log("button activated");
                this.menuControl.LiftCarl();
                // The sprite stays pressed after activation; it is not swapped back to the active
                // one.
                buttonRenderer.sprite = buttonPressed;

                //Tweens the car selector's X position to 125
                float startXPos = this.placer.GetXPosition();
                // The start x is read at release, and the 2 s ease-out begins 0.7 s later. The
                // placer's game object owns the tween.
                LeanTween.value(this.placer.gameObject, startXPos, 125f, 2f).setOnUpdate(
                    (float val) => 
                    {
                        this.placer.SetXPosition(val);
                    }).setEaseOutSine().setDelay(0.7f);
            }
            else
            {
                // A release elsewhere restarts the pulse and shows the active sprite again.
                Tween();
                buttonRenderer.sprite = buttonActive;
            }
        }

        public void OnTouchFixedUpdate()
        {
        }

    }
}
