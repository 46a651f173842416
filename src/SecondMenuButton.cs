/*
 * A sprite button that shows a pressed sprite on touch, pulses its scale with a looping tween when
 * a touch ends off it, and on a release over its own collider calls the car selector's LiftCarl
 * and slides the screen-space placer to x 125. Start caches the renderer, original scale, selector
 * and placer, and sets IsInteractable false, so touches are ignored until it is switched on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvraLio.Interfaces;

[RequireComponent(typeof(SpriteRenderer), typeof(Collider2D))]
public class SecondMenuButton : MonoBehaviour, IInteractable
{
	public bool IsInteractable
	{
		get
		{
			return m_isInteractable;
		}
		set
		{
			m_isInteractable = value;
		}
	}

	public Sprite buttonActive;
	public Sprite buttonPressed;
	[HideInInspector]
	public SpriteRenderer buttonRenderer; 
	private bool m_isInteractable; 
	public Vector3 startingScale;

	public PlaceObjectInScreenSpace placer;

	private LTDescr scaleTween;
	private SecondMenuCarSelector menuControl;

	public float scaleBeepMultiplier = 1.1f;

	// Use this for initialization
	void Start ()
	{
		buttonRenderer = GetComponent<SpriteRenderer> ();
		m_isInteractable = false;
		startingScale 		=	this.transform.localScale;
		menuControl			=	GetComponentInParent<SecondMenuCarSelector>();
		if(menuControl == null)
		{
			menuControl		=	FindObjectOfType<SecondMenuCarSelector>();
		}
		if(placer == null)
		{
			placer			=	GetComponentInParent<PlaceObjectInScreenSpace>();

		}
	}

	public void Tween()
	{
		// A loop count of -1 ping-pongs forever: the button grows to scaleBeepMultiplier times its
		// start scale and back, 0.5s each way, until cancelled.
		scaleTween			= LeanTween.scale(gameObject, startingScale * scaleBeepMultiplier, 0.5f).setEaseInOutSine().setLoopPingPong(-1);      
	}

	public void CancelTween ()
	{
		if(scaleTween != null)
		{
			LeanTween.cancel(scaleTween.id);
			scaleTween			=	null;
			// Cancelling leaves the scale wherever the pulse stopped, so after 0.05s the scale is
			// eased back to startingScale over 0.1s.
			StartCoroutine(CancelTheTween(0.05f));
		}
	}

	IEnumerator CancelTheTween(float time)
	{
		yield return new WaitForSeconds(time);
		LeanTween.scale(gameObject, startingScale, 0.1f);
		yield return null;
	}

	public void OnTouchBegan ()
	{
		if(!IsInteractable)
			return;

		if(scaleTween != null)
		{
			LeanTween.cancel(scaleTween.id);
		}
		// Snaps back to the original size, since the cancelled pulse may have left it enlarged.
		this.transform.localScale = startingScale;
		buttonRenderer.sprite = buttonPressed;
	}

	public void OnTouchEnded ()
	{
		if(!IsInteractable)
			return;
		// Activates only when the point under the current touch hits the same collider the touch
		// began on, i.e. the finger was released still on the button.
		if(Physics2D.OverlapPoint(CCTouchInfo.GetCurrentTouchPosition(transform, false))==CCTouchInfo.GetCurrentTouchInfo(transform).touchCol)
		{
			Debug.Log("button activated");
			menuControl.LiftCarl();
			buttonRenderer.sprite 	=	buttonPressed;

			float currentPosition = placer.GetXPosition();
			// After a 0.7s delay the placer's X is eased from its current value to 125 over 2s.
			LeanTween.value(placer.gameObject, currentPosition, 125f, 2f).setOnUpdate((float val)=>{placer.SetXPosition(val);}).setEaseOutSine().setDelay(0.7f);
		}

		else
		{
			Tween();
			buttonRenderer.sprite = buttonActive;
		}
	}

	public void OnTouchFixedUpdate ()
	{
	}
}
