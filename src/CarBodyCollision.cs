/*
 * Each physics step, the script sorts the parent car into one of four states from whether its
 * first and last wheels are grounded. It also tracks whether the wheels or the body touch a ramp,
 * then rotates, pushes or frees the car body to suit that state. When any tracked state changes
 * since the previous step, the wheels, motors and constraints are restored and waitToReposition
 * blocks lifted repositioning until SetNotToWait runs 0.1 s later. The collision callbacks feed
 * bodyColliding and touchingRampWithBody to FixedUpdate. For the player car, Update periodically
 * pulls the car back when it falls below y = -40 or ends up under the ground.
 */
using EvraLio;
using EvraLio.Functions;
using System;
using UnityEngine;

public class CarBodyCollision : MonoBehaviour
{
	/// <summary>
	/// FixedUpdate maps wheelsGrounded[0] alone to BackWheel and the last entry alone to
	/// FrontWheel.
	/// </summary>
	public enum WheelsCollisions
	{
		NoWheels,
		BackWheel,
		FrontWheel,
		BothWheels
	}

	/// <summary>
	/// The last* fields hold the previous step's values; FixedUpdate compares against them to
	/// detect a change, and AssignLastFrameValues refreshes them.
	/// </summary>
	private WheelsCollisions lastWheelsCollisions;

	private bool lastBodyColliding;

	private bool lastLifted;

	private bool lastTouchingRampWithBody;

	private bool lastTouchingRampWithWheels;

	public bool bodyColliding;

	public WheelsCollisions wheelsCollisions;

	public float timeMax = 0.1f;

	public float groundedAngleRepositionSpeed = 80f;

	public float liftedAngleRepositionSpeed = 40f;

	private WheelJointCarMovement car;

	public float rampAccelerationForce = 60f;

	public bool touchingRampWithWheels;

	public bool touchingRampWithBody;

	public WheelCollision frontWheelCollisionsInfo;

	public WheelCollision backWheelCollisionsInfo;

	/// <summary>
	/// Suppresses the landing sound on the very first state change; cleared at the end of that
	/// change.
	/// </summary>
	private bool isFirstGrounded = true;

	/// <summary>
	/// Current local euler angles with z clamped into [angMin, angMax]; the SmoothDamp target in
	/// the NoWheels branch.
	/// </summary>
	public Vector3 targetVector;

	public bool replacementDone;

	/// <summary>
	/// SmoothDamp velocity, carried across steps by ref.
	/// </summary>
	private Vector3 zVelocity = Vector3.zero;

	private float zAngle;

	/// <summary>
	/// The allowed z range is ±10 by default and switches to -35..0 while the car is airborne and
	/// not lifted.
	/// </summary>
	private float angMin = -10f;

	private float angMax = 10f;

	private float timer;

	/// <summary>
	/// Set on every state change; while true, CarLiftedTouchingWheels does nothing.
	/// </summary>
	private bool waitToReposition;

	private bool impulsionDone;

	/// <summary>
	/// Set by SetReturnToStartingGravity 2 s after the wheels leave a ramp; the next state change
	/// consumes it to restore the car's starting gravity.
	/// </summary>
	private bool returnToStartingGravity;

	private bool lastCarIsGrounded;

	[Header("Read Only")]
	[SerializeField]
	private float rotationTimeDamp;

	/// <summary>
	/// Accumulates frame time so that Update checks the car's position about every 2.456 s.
	/// </summary>
	private float outsideScopeTimer;

	/// <summary>
	/// Handle to the playing jump sound, so a new one starts only after the previous source is
	/// gone.
	/// </summary>
	private SMSound jumpSound;

	private void Start()
	{
		// Without a WheelJointCarMovement in the parents, the component destroys itself. Seeding
		// lastLifted keeps the first step from counting the lift state as a change.
		car = GetComponentInParent<WheelJointCarMovement>();
		if (car == null)
		{
			if (DebugManager.LogMessages())
			{
				Debug.LogError("WheelJointCarMovement could not be retrieved by carBodyCollision " + base.name);
			}
			UnityEngine.Object.Destroy(this);
			return;
		}
		lastLifted = car.isLifted;
	}

	private void FixedUpdate()
	{
		// At least two wheels are needed to tell the back wheel from the front wheel.
		if (car.wheelsGrounded.Length <= 1)
		{
			return;
		}
		// For example, wheelsGrounded {true, false} gives BackWheel, and {true, true} gives
		// BothWheels.
		if (!car.wheelsGrounded[0] && !car.wheelsGrounded[car.wheelsGrounded.Length - 1])
		{
			wheelsCollisions = WheelsCollisions.NoWheels;
		}
		else if (car.wheelsGrounded[0] && !car.wheelsGrounded[car.wheelsGrounded.Length - 1])
		{
			wheelsCollisions = WheelsCollisions.BackWheel;
		}
		else if (!car.wheelsGrounded[0] && car.wheelsGrounded[car.wheelsGrounded.Length - 1])
		{
			wheelsCollisions = WheelsCollisions.FrontWheel;
		}
		else
		{
			wheelsCollisions = WheelsCollisions.BothWheels;
		}
		// Digging overrides the grounding result, so the NoWheels branch handles digging.
		if (car.isDigging)
		{
			wheelsCollisions = WheelsCollisions.NoWheels;
		}
		// Uses the two wheel collision infos when both are assigned; if that gives false, it falls
		// back to scanning the car's per-wheel ramp flags.
		if (frontWheelCollisionsInfo != null && backWheelCollisionsInfo != null)
		{
			touchingRampWithWheels = (frontWheelCollisionsInfo.touchingRamp || backWheelCollisionsInfo.touchingRamp);
		}
		if (!touchingRampWithWheels)
		{
			// Stops at the first wheel on a ramp; otherwise each iteration leaves the value false.
			for (int i = 0; i < car.wheelsTouchingRamp.Length; i++)
			{
				if (car.wheelsTouchingRamp[i])
				{
					touchingRampWithWheels = true;
					break;
				}
				touchingRampWithWheels = false;
			}
		}
		if (timer > 100f)
		{
			timer = 0f;
		}
		// The car has just left the ground without being lifted, so a jump sound plays unless one
		// is still held. A held sound whose Source is null is cleared, which lets a later takeoff
		// play again.
		if (lastCarIsGrounded && !car.isGrounded && !car.isLifted)
		{
			if (jumpSound == null)
			{
				Debug.Log("playing sound");
				jumpSound = SoundManager.PlayRandomSound(car.onRampJumpSounds);
			}
			else if (jumpSound.Source == null)
			{
				jumpSound = null;
			}
		}
		// A change in any of the five tracked states resets the repositioning cycle.
		if (wheelsCollisions != lastWheelsCollisions || bodyColliding != lastBodyColliding || lastLifted != car.isLifted || lastTouchingRampWithBody != touchingRampWithBody || lastTouchingRampWithWheels != touchingRampWithWheels)
		{
			replacementDone = false;
			waitToReposition = true;
			timer = 0f;
			// Wheels that have just left a ramp allow lifting again and schedule the gravity
			// restore in 2 s; the ramp boost below cancels that schedule.
			if (touchingRampWithWheels != lastTouchingRampWithWheels && !touchingRampWithWheels)
			{
				car.allowLifting = true;
				Invoke("SetReturnToStartingGravity", 2f);
			}
			// The landing sound plays only for the player car, when it is newly grounded (not
			// lifted or digging), after the first change and outside a scene fade.
			if (car.isGrounded && !car.isLifted && !car.isDigging && car.isGrounded != lastCarIsGrounded && !isFirstGrounded && car.isPlayer && (Singleton<CCScenesManager>.Instance == null || (Singleton<CCScenesManager>.Instance != null && !Singleton<CCScenesManager>.Instance.isFading)))
			{
				SoundManager.PlayRandomSound(car.onGroundedSounds);
			}
			if (car.leftScreen || returnToStartingGravity)
			{
				car.carRigidbody2D.gravityScale = car.startingGravity;
				car.leftScreen = false;
				returnToStartingGravity = false;
			}
			// Re-enables every wheel's simulation, gravity, motor and solid collider, since the
			// one-wheel branches below may have zeroed gravity or turned off motors.
			for (int j = 0; j < car.wheels.Length; j++)
			{
				car.wheels[j].GetComponent<Rigidbody2D>().simulated = true;
				car.wheels[j].GetComponent<Rigidbody2D>().gravityScale = 1f;
				car.wheelJoints[j].useMotor = true;
				car.wheels[j].GetComponent<Collider2D>().isTrigger = false;
				car.carRigidbody2D.freezeRotation = false;
			}
			// Recording the values here keeps the change acknowledged even when the FrontWheel
			// branch returns before the final AssignLastFrameValues.
			AssignLastFrameValues();
			ReturnToOriginalConstraints();
			Invoke("SetNotToWait", 0.1f);
			isFirstGrounded = false;
		}
		// The target keeps x and y and clamps only z, so SmoothDamp levels the body toward the
		// nearest allowed angle.
		if (IsOutsideAngle())
		{
			zAngle = ELLEDEX.Functions.Math.ClampAngle(car.transform.localEulerAngles.z, angMin, angMax);
			targetVector = new Vector3(car.transform.localEulerAngles.x, car.transform.localEulerAngles.y, zAngle);
		}
		// Ramp boost: with the wheels on a ramp, the car not lifted, a touch on screen and
		// sqrMagnitude under 500 (speed under about 22.4), gravity drops to 0.5 and an impulse
		// pushes along the body's right.
		if (touchingRampWithWheels && !impulsionDone && !car.isLifted && Singleton<TouchManager>.Instance.NumberOfTouches > 0 && car.carRigidbody2D.velocity.sqrMagnitude < 500f)
		{
			CancelInvoke("SetReturnToStartingGravity");
			car.carRigidbody2D.gravityScale = 0.5f;
			Vector2 force = transform.right * rampAccelerationForce;
			car.carRigidbody2D.AddForce(force, ForceMode2D.Impulse);
		}
		switch (wheelsCollisions)
		{
		case WheelsCollisions.NoWheels:
			if (car.isDigging)
			{
				// While digging, wheels simulate only when velocitySqrMagnitude exceeds 10 or
				// isTouchingBeton is set.
				for (int l = 0; l < car.wheels.Length; l++)
				{
					car.wheels[l].GetComponent<Rigidbody2D>().simulated = (car.velocitySqrMagnitude > 10f || car.isTouchingBeton);
				}
			}
			else if (touchingRampWithBody)
			{
				car.carRigidbody2D.freezeRotation = true;
				// When the body rests on a ramp, rotation is frozen and the body gets a forward
				// impulse while the selected car's input reports a touch.
				if (SaveParams.GetCar().GetComponentInChildren<MoveCarInput>().touchFound)
				{
					car.carRigidbody2D.AddForce(car.transform.right * 200f, ForceMode2D.Impulse);
				}
			}
			else
			{
				if (bodyColliding)
				{
					// Freezing rotation and setting rotation directly turns the body by
					// groundedAngleRepositionSpeed degrees per second; at 80 and a 0.02 s step,
					// that is 1.6° per step.
					CancelInvoke("ReturnToOriginalConstraints");
					car.carRigidbody2D.freezeRotation = true;
					car.carRigidbody2D.rotation += groundedAngleRepositionSpeed * Time.deltaTime;
				}
				else if (IsOutsideAngle())
				{
					// A larger angular distance gives a longer damping time; lifted, a distance of
					// 20 gives 20 × 0.01 = 0.2 s.
					rotationTimeDamp = Vector3.Distance(car.transform.localEulerAngles, targetVector);
					if (car.isLifted)
					{
						angMin = -10f;
						angMax = 10f;
						car.carRigidbody2D.MoveRotation(Vector3.SmoothDamp(car.transform.localEulerAngles, targetVector, ref zVelocity, rotationTimeDamp * 0.01f).z);
					}
					else
					{
						angMin = -35f;
						angMax = 0f;
						// The damping factor doubles after digging. For example, a distance of 10
						// gives 0.25 s, or 0.5 s after digging.
						float num = (!car.groundedAfterDigging) ? 0.025f : 0.05f;
						// Distances of 350 or more become a zero damping time, and distances at or
						// below 0.1 are floored at 0.1.
						if (rotationTimeDamp >= 350f)
						{
							rotationTimeDamp = 0f;
						}
						else if ((double)rotationTimeDamp <= 0.1)
						{
							rotationTimeDamp = 0.1f;
						}
						car.carRigidbody2D.MoveRotation(Vector3.SmoothDamp(car.transform.localEulerAngles, targetVector, ref zVelocity, rotationTimeDamp * num).z);
					}
				}
			}
			break;
		case WheelsCollisions.BackWheel:
			// With only the back wheel down, angular velocity is capped at zero or below.
			car.carRigidbody2D.angularVelocity = Mathf.Min(car.carRigidbody2D.angularVelocity, 0f);
			if (bodyColliding)
			{
				// A colliding body drops the gravity and motor of the wheel at index
				// wheelsRails.Length - 1, and of the middle wheel on three-wheel cars.
				car.wheels[car.wheelsRails.Length - 1].GetComponent<Rigidbody2D>().gravityScale = 0f;
				car.wheelJoints[car.wheelsRails.Length - 1].useMotor = false;
				if (car.wheels.Length == 3)
				{
					car.wheels[1].GetComponent<Rigidbody2D>().gravityScale = 0f;
					car.wheelJoints[1].useMotor = false;
				}
			}
			if (car.isLifted)
			{
				CarLiftedTouchingWheels(false, liftedAngleRepositionSpeed);
			}
			else if (!touchingRampWithBody && !touchingRampWithWheels)
			{
				// Off any ramp, rotation is frozen and the body turns in the negative direction at
				// the grounded speed.
				CancelInvoke("ReturnToOriginalConstraints");
				car.carRigidbody2D.freezeRotation = true;
				car.carRigidbody2D.angularVelocity = Mathf.Min(car.carRigidbody2D.angularVelocity, 0f);
				car.carRigidbody2D.rotation -= groundedAngleRepositionSpeed * Time.deltaTime;
			}
			else if (touchingRampWithWheels)
			{
				car.carRigidbody2D.freezeRotation = true;
			}
			break;
		case WheelsCollisions.FrontWheel:
			// Mirror of BackWheel: angular velocity is kept at zero or above, and the first wheel
			// loses its gravity and motor when the body collides.
			car.carRigidbody2D.angularVelocity = Mathf.Max(car.carRigidbody2D.angularVelocity, 0f);
			if (bodyColliding)
			{
				car.wheels[0].GetComponent<Rigidbody2D>().gravityScale = 0f;
				car.wheelJoints[0].useMotor = false;
				if (car.wheels.Length == 3)
				{
					car.wheels[1].GetComponent<Rigidbody2D>().gravityScale = 0f;
					car.wheelJoints[1].useMotor = false;
				}
			}
			if (car.isLifted && touchingRampWithBody)
			{
				// Returns before the final AssignLastFrameValues; the change block above has
				// already recorded the state.
				return;
			}
			if (car.isLifted)
			{
				CarLiftedTouchingWheels(true, liftedAngleRepositionSpeed);
			}
			else
			{
				CancelInvoke("ReturnToOriginalConstraints");
				car.carRigidbody2D.freezeRotation = true;
				car.carRigidbody2D.rotation += groundedAngleRepositionSpeed * Time.deltaTime;
			}
			break;
		case WheelsCollisions.BothWheels:
			// With both wheels grounded, the step only records the state; constraints return on
			// the next state change.
			lastWheelsCollisions = wheelsCollisions;
			break;
		}
		AssignLastFrameValues();
	}

	private void Update()
	{
		// Only the player car gets the periodic position rescue.
		if (!car.isPlayer)
		{
			return;
		}
		outsideScopeTimer += Time.deltaTime;
		if (outsideScopeTimer > 2.456f)
		{
			// A car below y = -40 is moved to y = 40, keeping its x and z.
			if (car.transform.position.y < -40f)
			{
				car.transform.position = new Vector3(car.transform.position.x, 40f, car.transform.position.z);
				Debug.Log("car is down the screen");
			}
			else
			{
				// A 5-unit upward ray from each wheel that hits the ground layer means that wheel
				// is under the surface. The car then rises 5 units, its rotation resets to 0, and
				// only one lift happens per check.
				int num = (int)car.wheelRaycastGroundLayer;
				for (int i = 0; i < car.wheels.Length; i++)
				{
					if ((bool)Physics2D.Raycast(car.wheels[i].position, Vector3.up, 5f, num))
					{
						car.transform.position = new Vector3(car.transform.position.x, car.transform.position.y + 5f, car.transform.position.z);
						car.carRigidbody2D.MoveRotation(0f);
						Debug.Log("wheels are down the ground");
						break;
					}
				}
			}
			outsideScopeTimer = 0f;
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		// OnCollisionStay2D re-asserts these flags every step while contact lasts.
		bodyColliding = true;
		if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Ramp"))
		{
			touchingRampWithBody = true;
		}
	}

	private void OnCollisionStay2D(Collision2D collision)
	{
		bodyColliding = true;
		if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Ramp"))
		{
			touchingRampWithBody = true;
		}
	}

	private void OnCollisionExit2D(Collision2D collision)
	{
		bodyColliding = false;
		if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Ramp"))
		{
			touchingRampWithBody = false;
		}
	}

	/// <summary>
	/// Draws the upward rays that Update casts from each wheel.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (Application.isPlaying)
		{
			Gizmos.color = Color.green;
			for (int i = 0; i < car.wheels.Length; i++)
			{
				Gizmos.DrawRay(car.wheels[i].position, Vector3.up * 5f);
			}
		}
	}

	private void AssignLastFrameValues()
	{
		lastWheelsCollisions = wheelsCollisions;
		lastLifted = car.isLifted;
		lastBodyColliding = bodyColliding;
		lastTouchingRampWithBody = touchingRampWithBody;
		lastTouchingRampWithWheels = touchingRampWithWheels;
		lastCarIsGrounded = car.isGrounded;
	}

	private void ResetReplacement()
	{
		if (wheelsCollisions != WheelsCollisions.BothWheels)
		{
			replacementDone = false;
		}
	}

	/// <summary>
	/// Setting constraints to None also clears the freezeRotation that the branches set.
	/// </summary>
	private void ReturnToOriginalConstraints()
	{
		car.carRigidbody2D.constraints = RigidbodyConstraints2D.None;
	}

	/// <summary>
	/// Does nothing until waitToReposition clears. The front wheel turns the body positive; the
	/// back wheel turns it negative only when neither body nor wheels touch a ramp.
	/// </summary>
	private void CarLiftedTouchingWheels(bool frontWheel, float angularVel = 20f)
	{
		if (!waitToReposition)
		{
			if (frontWheel)
			{
				car.carRigidbody2D.freezeRotation = true;
				car.carRigidbody2D.rotation += angularVel * Time.deltaTime;
			}
			else
			{
				car.carRigidbody2D.freezeRotation = true;
				if (!touchingRampWithBody && !touchingRampWithWheels)
				{
					car.carRigidbody2D.angularVelocity = Mathf.Min(car.carRigidbody2D.angularVelocity, 0f);
					car.carRigidbody2D.rotation -= angularVel * Time.deltaTime;
				}
			}
		}
	}

	/// <summary>
	/// DeltaAngle maps z into (-180, 180], so z = 350 reads as -10. The check is true when rotation
	/// is authorized, the car is not digging, and it is airborne or outside the range.
	/// </summary>
	private bool IsOutsideAngle()
	{
		bool flag = Mathf.DeltaAngle(0f, car.transform.eulerAngles.z) > angMax;
		bool flag2 = Mathf.DeltaAngle(0f, car.transform.eulerAngles.z) < angMin;
		return car.autorizeRotate && !car.isDigging && (!car.isGrounded || flag || flag2);
	}

	private void SetNotToWait()
	{
		waitToReposition = false;
	}

	private void SetReturnToStartingGravity()
	{
		returnToStartingGravity = true;
	}
}
