/*
 * A draggable physics prop. It stays unsimulated until it enters the camera view, then takes part
 * in physics and offers itself to the touch system. When a touch is accepted, it is lifted: it
 * moves to a ground-only collision layer, and its TargetJoint2D follows the finger each fixed step
 * until release. Contact with the main car can play a sound, let the prop pass through the car, or
 * knock it away once. FixedUpdate destroys the prop when it drifts too far from the car, and
 * touching a CarEventTrigger makes it fall out of the scene.
 */
using EvraLio.Functions;
using EvraLio.Interfaces;
using UnityEngine;

public class Physicstouch : MonoBehaviour, IInteractable
{
	[Header("Touch Values")]
	public SpriteRenderer rend;

	/// <summary>
	/// When set, a hit on the main car moves this object to the ground-only layer, either at once
	/// if the car is airborne or after throughCarAfterColTimer seconds.
	/// </summary>
	public bool throughCarAfterCol;

	/// <summary>
	/// One-shot flag: it is cleared after the first car hit applies the knock-back impulse.
	/// </summary>
	public bool repulseOnCol;

	public bool desapearAfterUsage;

	public bool hasBeenActivated;

	/// <summary>
	/// Passed as the distance to CCTouchInfo.AssignTouchAccordingToDistance when offering this
	/// object to a touch.
	/// </summary>
	public float touchObjectDist = 1.2f;

	public float throughCarAfterColTimer = 1f;

	[Header("Animations")]
	public bool hasAnimation;

	public string idleAnimationName;

	public string touchAnimationName;

	[Header("Sounds")]
	public string[] onGroundTouchSound = new string[0];

	public string[] onCarTouchSound = new string[0];

	private WheelJointCarMovement carScript;

	private Vector3 startScale;

	private TargetJoint2D spring;

	private Rigidbody2D rigidbodyComp;

	private DesactivateInteractableOnScreenLimits des;

	/// <summary>
	/// True from an accepted OnTouchBegan until OnTouchEnded or a forced release in FixedUpdate.
	/// </summary>
	private bool isLifted;

	private bool objectStarted;

	private bool onScreen;

	private float groundSoundTimer;

	private float carSoundTimer;

	private bool isInteractable = true;

	/// <summary>
	/// Cleared by the first collision of any kind, so the ground sound cannot play on that first
	/// contact.
	/// </summary>
	private bool isFirstGroundCollision = true;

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

	private void Start()
	{
		if (Camera.main.GetComponent<FollowCamera>() != null && Camera.main.GetComponent<FollowCamera>().target != null)
		{
			carScript = Camera.main.GetComponent<FollowCamera>().target.GetComponent<WheelJointCarMovement>();
		}
		// The renderer is looked up only here; its bounds feed the on-screen check before a ground
		// sound plays.
		rend = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<SpriteRenderer>(base.transform);
		spring = base.transform.GetComponent<TargetJoint2D>();
		rigidbodyComp = base.transform.GetComponent<Rigidbody2D>();
		if ((bool)spring)
		{
			spring.target = base.transform.position;
		}
		startScale = base.transform.localScale;
		// Physics stays off until FixedUpdate finds the object inside the viewport margin.
		rigidbodyComp.simulated = false;
		des = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<DesactivateInteractableOnScreenLimits>(base.transform);
		try
		{
			// If no "PhysicTouches" object exists, Find returns null and reading transform throws,
			// so the catch leaves the object at the scene root.
			base.transform.parent = GameObject.Find("PhysicTouches").transform;
		}
		catch
		{
			base.transform.parent = null;
		}
		SoundManager.LoadSounds(onCarTouchSound);
		SoundManager.LoadSounds(onGroundTouchSound);
	}

	private void OnEnable()
	{
		if (Camera.main.GetComponent<FollowCamera>() != null && Camera.main.GetComponent<FollowCamera>().target != null)
		{
			carScript = Camera.main.GetComponent<FollowCamera>().target.GetComponent<WheelJointCarMovement>();
		}
		spring = base.transform.GetComponent<TargetJoint2D>();
		rigidbodyComp = base.transform.GetComponent<Rigidbody2D>();
		if ((bool)spring)
		{
			spring.target = base.transform.position;
		}
		startScale = base.transform.localScale;
		// OnEnable runs before Start on the first enable, so these lookups are also in place
		// whenever the object is re-enabled.
		rigidbodyComp.simulated = false;
	}

	private void FixedUpdate()
	{
		if (Singleton<TouchManager>.Instance == null)
		{
			return;
		}
		// The timers are wrapped back to 0.2 so they never grow without bound. Because 0.2 is
		// below the 0.5 and 0.8 sound thresholds, there is a short silent gap after each wrap.
		groundSoundTimer += Time.deltaTime;
		if (groundSoundTimer > 3000f)
		{
			groundSoundTimer = 0.2f;
		}
		carSoundTimer += Time.deltaTime;
		if (carSoundTimer > 3000f)
		{
			carSoundTimer = 0.2f;
		}
		// When the camera target gave no car, the selected car from SaveParams is used instead;
		// without either, the rest of the step is skipped.
		if (carScript == null)
		{
			if (Singleton<SaveParams>.Instance != null && Singleton<SaveParams>.Instance.selectedCar != null)
			{
				carScript = SaveParams.GetCar();
			}
			else
			{
				return;
			}
		}
		if (!rigidbodyComp.simulated)
		{
			Vector3 vector = Camera.main.WorldToViewportPoint(base.transform.position);
			// The viewport is widened by 10% on each side. For example, a viewport point of (1.05,
			// 0.5) counts as on screen, and physics starts a little before the object becomes
			// visible.
			onScreen = vector.x > -0.1f && vector.x < 1.1f && vector.y > -0.1f && vector.y < 1.1f;
			if (onScreen)
			{
				objectStarted = true;
				rigidbodyComp.simulated = true;
				hasBeenActivated = true;
			}
		}
		if (!isLifted && isInteractable && onScreen && Singleton<TouchManager>.Instance.allowToTakeObjects)
		{
			CCTouchInfo.AssignTouchAccordingToDistance(base.transform, touchObjectDist, true, false);
		}
		// Once the object is active and more than 80 world units from the car horizontally, any
		// touch on it is ended and the object is destroyed.
		if ((bool)carScript && rigidbodyComp.simulated && objectStarted && carScript != null && Mathf.Abs(base.transform.position.x - carScript.transform.position.x) > 80f)
		{
			if (CCTouchInfo.GetCurrentTouchInfo(base.transform) != null)
			{
				CCTouchInfo.GetCurrentTouchInfo(base.transform).ForceTouchEnd(false);
			}
			Object.Destroy(base.gameObject);
		}
		// If taking objects is switched off while this object is held, the touch is released and
		// handed to the car's IInteractable.
		if (!Singleton<TouchManager>.Instance.allowToTakeObjects && isLifted)
		{
			CCTouchInfo.GetCurrentTouchInfo(base.transform).ForceTouchEnd(true);
			if (carScript != null)
			{
				CCTouchInfo.AssignTouchToNewInteractable(base.transform, carScript.GetComponent<IInteractable>(), false);
			}
			isLifted = false;
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (throughCarAfterCol && collision.gameObject.layer == LayerMask.NameToLayer("MainCar"))
		{
			if (carSoundTimer > 0.5f)
			{
				SoundManager.PlayRandomSound(onCarTouchSound);
				carSoundTimer = 0f;
			}
			// The car script is looked up on the root of the collider that was hit. Against an
			// airborne car, the object stops colliding at once instead of waiting for the timer.
			WheelJointCarMovement component = collision.collider.gameObject.transform.root.GetComponent<WheelJointCarMovement>();
			if (component != null && !component.isGrounded)
			{
				DisableCollisions();
			}
			else
			{
				Invoke("DisableCollisions", throughCarAfterColTimer);
			}
		}
		else if (!isLifted && !isFirstGroundCollision && collision.gameObject.layer == LayerMask.NameToLayer("GroundForWheels") && groundSoundTimer > 0.8f && CCScreenInfo.IsInsideScreen(base.transform, rend.bounds, true))
		{
			SoundManager.PlayRandomSound(onGroundTouchSound);
			groundSoundTimer = 0f;
		}
		if (repulseOnCol && collision.gameObject.layer == LayerMask.NameToLayer("MainCar"))
		{
			rigidbodyComp.AddTorque(30f, ForceMode2D.Impulse);
			// The push follows the car's moveDir horizontally, 20 units per unit of moveDir, and
			// adds 15 upward.
			rigidbodyComp.AddForce(new Vector2(20f * carScript.moveDir, 15f), ForceMode2D.Impulse);
			repulseOnCol = false;
		}
		isFirstGroundCollision = false;
	}

	private void OnTriggerEnter2D(Collider2D collider)
	{
		if (ELLEDEX.Functions.ComponentUtility.GetComponentInAll<CarEventTrigger>(collider.gameObject) != null)
		{
			if (CCTouchInfo.GetCurrentTouchInfo(base.transform) != null)
			{
				CCTouchInfo.GetCurrentTouchInfo(base.transform).ForceTouchEnd(true);
			}
			MakeDisappearFromScreen();
		}
	}

	public void OnTouchBegan()
	{
		if (isLifted || !isInteractable)
		{
			return;
		}
		// Touches that begin outside the scope reported by DesactivateInteractableOnScreenLimits
		// are ignored.
		if (des != null && des.IsOutsideScope(CCTouchInfo.GetCurrentTouchPosition(base.transform, false)))
		{
			return;
		}
		if (!Singleton<TouchManager>.Instance.objectsTaken.Contains(this))
		{
			Singleton<TouchManager>.Instance.objectsTaken.Add(this);
		}
		isLifted = true;
		// While held, the object sits on the ground-only layer so that dragging it does not push
		// the car.
		DisableCollisions();
		if ((bool)spring)
		{
			// The joint target is reset to the current position before enabling it, so the object
			// does not jump toward an old target.
			spring.target = base.transform.position;
			spring.enabled = true;
		}
		if (!CCTween.HasTweenOfType(base.transform.gameObject, TweenAction.SCALE))
		{
			float num = 0.1f;
			float num2 = Random.Range(0.3f, 0.2f);
			// This plays a 0.1-second shrink that ping-pongs back to startScale. It is skipped
			// while a scale tween is already running, so shrinks cannot stack.
			CCTween.Launch(LeanTween.scale(base.transform.gameObject, new Vector3(startScale.x - num2, startScale.y - num2, startScale.z), num).setEase(LeanTweenType.easeInOutCubic).setLoopPingPong(1), null);
		}
	}

	public void OnTouchFixedUpdate()
	{
		if (base.transform == null || spring == null)
		{
			return;
		}
		if (!Singleton<TouchManager>.Instance.allowToTakeObjects)
		{
			CCTouchInfo.GetCurrentTouchInfo(base.transform).ForceTouchEnd(true);
			if (carScript != null)
			{
				CCTouchInfo.AssignTouchToNewInteractable(base.transform, carScript.GetComponent<IInteractable>(), false);
			}
		}
		else if (isLifted)
		{
			// Each physics step, the spring pulls the object toward the current touch position.
			spring.target = CCTouchInfo.GetCurrentTouchPosition(base.transform, false);
		}
	}

	public void OnTouchEnded()
	{
		if (isLifted)
		{
			spring.enabled = false;
			// Capping the speed at 40 limits how hard a release can throw the object.
			rigidbodyComp.velocity = Vector3.ClampMagnitude(rigidbodyComp.velocity, 40f);
			isLifted = false;
			if (Singleton<TouchManager>.Instance.objectsTaken.Contains(this))
			{
				Singleton<TouchManager>.Instance.objectsTaken.Remove(this);
			}
		}
	}

	public void MakeDisappearFromScreen()
	{
		DisableCollisions();
		isInteractable = false;
		base.transform.GetComponent<Collider2D>().enabled = false;
		// With its collider off and doubled gravity, the object falls through everything and
		// leaves the screen.
		rigidbodyComp.gravityScale = 2f;
	}

	private void DisableCollisions()
	{
		base.gameObject.layer = LayerMask.NameToLayer("InteractableObjectGroundOnly");
	}
}
