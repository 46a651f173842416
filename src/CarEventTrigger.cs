/*
 * Runs a road event that the player's vehicle reaches and then completes with its tool. Start
 * caches scene references, and a coroutine waits until the player car is found before setting
 * init; Update does nothing until then. Update makes the event object pulse while the car is near,
 * drives the car onto carPosTransform once the event is enabled, and calls ToolStart on arrival. A
 * trigger contact or a released touch calls StartEvent, and after that ToolTouch and ToolRelease
 * steer the car's tool joint according to the event-type flags. Update_Event checks each event
 * kind for completion, using eventState as its progress counter, and then runs the chain
 * ToolInitiateStop, ToolStop, StopEvent through Invoke.
 */
using System;
using System.Collections.Generic;
using EvraLio;
using EvraLio.Functions;
using EvraLio.Interfaces;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using System.Collections;

#pragma warning disable
public class CarEventTrigger : MonoBehaviour, IInteractable
{
	/// <summary>
	/// Passed to FirebaseManager.StartRoadEvent in StartEvent and to EndRoadEvent in StopEvent.
	/// </summary>
	[HeaderAttribute("Firebase Params")]
	public string eventName = string.Empty;

	public Transform screenPosTransform;

	[HeaderAttribute("Screen values")]
	public float screenZoom = 100;
	public string eventSecondarySound = "Test";
	public string finalActionSound = "Test";
	public string soundExitName = "SFX/MAIN_GAME/J_CARL_Event_Finished";

	/// <summary>
	/// Event-type flags. The code tests them in if / else-if chains, so when several are set the
	/// earlier branch wins. In Update_Event the order is ReparerTuyau, GrueCasserMur,
	/// GruePlacerMeuble, GrueCreuse, then the remaining kinds.
	/// </summary>
	[HeaderAttribute("Event types")]
	public bool isPelleteuseReparerTuyau;

	public bool isPelleteuseCasserRocher;
	public bool isPelleteuseCreuse;
	public bool isGrueCasserMur;
	public bool isGruePlacerMeuble;
	public bool isGrueCreuse;
	public bool isForreuseCasserRocher;

	[HeaderAttribute("PNJ")]
	public GeneratePNJ pnjGenerator;

	/// <summary>
	/// When set, StopEvent calls MakePNJMove, except for isPelleteuseCreuse and isGrueCreuse, which
	/// move the pnj themselves once eventState passes 6.
	/// </summary>
	public bool triggerMoveOnEventFinish;
	public bool assignGeneratorOnStart;
	/// <summary>
	/// Within this class pnjCar is assigned only by the onPNJGenerated callback registered in
	/// Start.
	/// </summary>
	[HideInInspector]
	public Transform pnjCar;

	[HeaderAttribute("Sound")]
	public string[] mainActionRandomSounds;
	/// <summary>
	/// Also decides whether soundExitName is loaded and unloaded, so changing it between Start and
	/// OnDestroy would leave those two calls unbalanced.
	/// </summary>
	public bool playSoundOnEventFinished;

	[HeaderAttribute("Event states")]
	public bool isLaunchAutomatic;
	/// <summary>
	/// Progress counter whose meaning depends on the event kind. GruePlacerMeuble uses 0 while
	/// waiting to grab, 1 while carrying, 2 once placed and 3 after the carPosTransform tween.
	/// GrueCasserMur goes from 0 to 1 on completion. The digging kinds treat an odd value as a held
	/// load: a throw turns it even, and the fourth throw, from 7 to 8, passes 6 and finishes the
	/// event.
	/// </summary>
	public int eventState;
	public bool eventEnabled;
	/// <summary>
	/// ToolTouch ignores input until this is true. ToolStart sets it immediately for every kind
	/// except isPelleteuseCasserRocher, which waits for SetToolStartTrue after its one-second tool
	/// tween.
	/// </summary>
	public bool toolStartFinished;

	public bool isPlaced;
	public bool isFinished;
	/// <summary>
	/// Delay for the Invoke of StopEvent at the end of ToolStop. MakePNJMove sets it to 0.8.
	/// </summary>
	public float delayBeforeStop;
    /// <summary>
    /// When set, StopEvent leaves the event enabled and the car locked, and enables the collider of
    /// the next sibling instead.
    /// </summary>
    public bool goToNextEventWhenFinish;

	public float pelleTimer;

	public bool rockTouched;
	public bool pelleTouchStartedInRock;
	[Header("Pelleteuse variables")]
	public float minClampYPelPos = -2;
	public float carYPosFromPel = 3.5f;
	public float xMinPelPos = 1;
	public float xMiddlePelPos = 7;
	public float xMaxPelPos = 20;
	[Range(0.1f, 1)]
	public float pelleTimeToWaitForNewTouch = 0.25f;

	[Header("Positioning Car")]
	public float targetSpeedToPlace = 0.1f;

	[SerializeField]
	private float startDistanceToPos;

	/// <summary>
	/// Absolute moveDir recorded at automatic launch. It is the top of the speed range used for
	/// positioning.
	/// </summary>
	[SerializeField] private float startCarDir = 1f;
	public Transform carPosTransform;
	public float bumpFeedbackForce = 1.1f;

	[HideInInspector]
	public Vector3 pellePos;

	public Transform objectToPlace;
	public Transform objectToChange;

	[Header("Tool components")]
	public Transform pelle;
	public Transform pince;
	public Transform spin;
	public Transform pelleRockBreaker;
	public TargetJoint2D toolTargetJoint;
	public DistanceJoint2D toolDistanceTargetJoint;
	public Rigidbody2D toolRB;
	public WheelJointCarMovement carScript;
	/// <summary>
	/// AllowCollisionSound returns true only while this exceeds 0.3. It grows only in the
	/// GrueCasserMur branch of Update_Event.
	/// </summary>
	private float colTimer = 1f;
	public Transform bumpTransform;
	public Vector3 bumpStartScale;
	/// <summary>
	/// True while the approach pulse tween is running. It keeps Update from launching a second
	/// pulse.
	/// </summary>
	private bool isBumping;
	public Transform bumpFeedbackTransform;
	public Transform bumpFeedbackTransform2;


	private float distanceToPos;
	private bool isInteractable = true;
	/// <summary>
	/// Brake time read from the car in InitializeCar and restored by StopEvent after positioning
	/// has set brakeTime to 0.
	/// </summary>
	private float startVehicleBrake;
	/// <summary>
	/// Set by the first OnTouchBegan once the event is enabled and placed. ToolTouch, ToolRelease
	/// and OnTouchEnded wait for it, so a touch begun before placement cannot steer the tool.
	/// </summary>
	private bool cleanFirstTouch;

	private Vector3 bumpingToolOriginalScale;
	private Transform toolTransform;
	private Transform additionalToolTransform;
	private Transform bumpingToolTransform;
	private Transform restToolPosTransform;
	private FollowCamera cameraScript;
	private LTDescr rockLeanTween;
	/// <summary>
	/// Set by TempStart once carScript is found. Update returns early until then, because it
	/// dereferences carScript and cameraScript.target.
	/// </summary>
	private bool init;
	private bool objectToPlaceGrabbed;
	public Transform goutiere2;
	public LTDescr bumpEventTween;
	public LTDescr bumpToolTween;
	public LTDescr bumpFeedbackTween;
	public LTDescr bumpFeedbackTween2;
	public Vector3 bumpFeedbackStartScale;
	public Vector3 bumpFeedbackStartScale2;



	public bool IsInteractable
	{
		get { return isInteractable; }
		set { isInteractable = value; }
	}

	private	Quaternion rotUpdateVar;
	public MultistateObject rock;
	private GarageUIButton garageButton;
	/// <summary>
	/// The object sits on the Ignore Raycast layer while idle. This layer is restored on automatic
	/// launch, and Ignore Raycast is set again by StopEvent.
	/// </summary>
	private int originalLayer;
	/// <summary>
	/// Makes the rock collider in Update_Event get enabled only once per instance.
	/// </summary>
	private bool rockFound;
	public bool inPelleExit;
	[HideInInspector]
	public bool pelleAssigned;

	/// <summary>
	/// Caches references and puts the event in its idle state. Car-dependent setup is deferred to
	/// TempStart because the player car may not exist yet.
	/// </summary>
	private void Start()
	{
		colTimer = 1;
		LoadSounds();
		cameraScript = Camera.main.GetComponent<FollowCamera>();
		garageButton = FindObjectOfType<GarageUIButton>();
		StartCoroutine(TempStart());

		carPosTransform = transform.Find("CarPosTransform");

		rock = GetComponentInChildren<MultistateObject>();
		if (objectToPlace == null)
		{
			objectToPlace = transform.Find("ObjectToPlace");
		}

		if (objectToPlace == null)
		{
			objectToPlace = transform.Find("BumpObject/ObjectToPlace");
		}

		// Default generator lookup is the parent's subtree. With assignGeneratorOnStart, the
		// grandparent's subtree is searched first, then the whole root hierarchy.
		if (pnjGenerator == null && transform.parent != null)
		{
			pnjGenerator = transform.parent.GetComponentInChildren<GeneratePNJ>();
		}

		if (assignGeneratorOnStart)
		{
			if (transform.parent.parent != null)
			{
				pnjGenerator = transform.parent.transform.parent.GetComponentInChildren<GeneratePNJ>();
			}

			if (pnjGenerator == null)
			{
				pnjGenerator = transform.root.GetComponentInChildren<GeneratePNJ>();

				if (pnjGenerator == null)
				{
					Debug.LogWarning("pnj generator not found in object: " + transform.name);
				}
			}
		}

		if (pnjGenerator != null)
		{
			// Keeps pnjCar pointing at the latest generated pnj. ToolStart and Update_Event use it
			// for the digging kinds without a null check.
			pnjGenerator.onPNJGenerated += () =>
			{
				pnjCar = pnjGenerator.generatedPNJ.transform;
			};
		}

		if (bumpTransform == null)
		{
			bumpTransform = transform;
		}

		// The drilling rock's trigger stays off until the event launches. OnTriggerEnter2D or
		// OnTouchEnded turns it back on.
		if (isForreuseCasserRocher)
		{
			Transform rock2Break = bumpTransform.Find("Rocktobreak");
			rock2Break.Find("Trigger").GetComponent<Collider2D>().enabled = false;
		}

		// Start scales are cached before any tween runs, so each pulse can bounce back to exactly
		// these values.
		bumpStartScale = bumpTransform.localScale;
		if (bumpFeedbackTransform)
		{
			bumpFeedbackStartScale = bumpFeedbackTransform.localScale;
		}

		if (bumpFeedbackTransform2)
		{
			bumpFeedbackStartScale2 = bumpFeedbackTransform2.localScale;
		}

		if (goutiere2 == null)
		{
			goutiere2 = transform.Find("Goutiere2");
		}

		if (goutiere2 == null)
		{
			goutiere2 = transform.Find("BumpObject/Goutiere2");
		}

		originalLayer = gameObject.layer;
		gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

	}

	private void OnDestroy()
	{
		UnloadSounds();
	}

	/// <summary>
	/// Waits a random 2 to 3 seconds, then retries InitializeCar every frame until a car is found.
	/// </summary>
	private IEnumerator TempStart()
	{
		float randomWait = UnityEngine.Random.Range(2, 3f);
		yield return new WaitForSeconds(randomWait);
		InitializeCar();
		while (carScript == null)
		{
			yield return null;
			InitializeCar();
		}
		init = true;
	}

	/// <summary>
	/// Returns without change until the camera has a target. It prefers SaveParams.GetCar and falls
	/// back to the component on the camera target, then copies tool references from the car.
	/// </summary>
	private void InitializeCar()
	{
		if (cameraScript == null || cameraScript.target == null)
		{
			return;
		}

		carScript = SaveParams.GetCar();
		if (carScript == null)
		{
			carScript = cameraScript.target.GetComponent<WheelJointCarMovement>();
		}

		if (carScript != null)
		{
			startVehicleBrake = carScript.startBreakTime;
			toolTransform = carScript.toolTransform;

			if (toolTransform != null)
			{
				toolTargetJoint = toolTransform.GetComponent<TargetJoint2D>();
				toolRB = toolTransform.GetComponent<Rigidbody2D>();
				toolDistanceTargetJoint = toolTransform.GetComponent<DistanceJoint2D>();
			}

			additionalToolTransform = carScript.additionalToolTransform;

			if (carScript.bumpingToolTransform != null)
			{
				bumpingToolTransform = carScript.bumpingToolTransform;
				bumpingToolOriginalScale = bumpingToolTransform.localScale;
			}

			// The car's stored value replaces the scale read from the transform just above.
			bumpingToolOriginalScale = carScript.bumpingToolOriginalScale;
			restToolPosTransform = carScript.restToolPosTransform;

			// Tools are found by child name on the car. Which of pelle, pince and spin exist
			// selects the branches taken in ToolStart, ToolTouch and ToolStop.
			if (pelle == null)
			{
				pelle = carScript.transform.Find("Pelle");
			}

			if (pince == null)
			{
				pince = carScript.transform.Find("Pince");
			}

			if (spin == null)
			{
				spin = carScript.transform.Find("spin");
			}

			if (pelle != null)
			{
				pelleRockBreaker = pelle.transform.Find("PelleRockPos");
			}
		}
	}

	void Update()
	{
		if (!init)
		{
			return;
		}

		// Once finished, the collider is disabled on every frame, so no further trigger or touch
		// can reach this event.
		if (isFinished)
		{
			if (transform.GetComponent <Collider2D>() != null){
				transform.GetComponent <Collider2D>().enabled = false;
			}
		}
		else
		{
			if (!isLaunchAutomatic)
			{
				// Only the x axis counts, so height differences do not affect the 100-unit
				// approach radius.
				float distanceFromCar = Vector3.Distance(
					new Vector3(cameraScript.target.position.x, 0, 0),
					new Vector3(transform.position.x, 0, 0)
				);

				// Starts an endless ping-pong to 1.1 times the start scale in x and y, and flags
				// the car as slowed while it is near the event.
				if (!eventEnabled && !isBumping && distanceFromCar < 100f)
				{
					isBumping = true;
					DebugManager.Log("starting bumping " + name);
					bumpEventTween = CCTween.Launch(LeanTween.scale(bumpTransform.gameObject,
							new Vector3(bumpStartScale.x * 1.1f, bumpStartScale.y * 1.1f, bumpStartScale.z),
							0.5f).setEaseInOutCirc().setLoopPingPong(-1), null);

					carScript.isSlowedForEventExposure = true;
				}

				if (isBumping)
				{
					// Stops the pulse when the car leaves the radius or the event starts, bouncing
					// the object back to bumpStartScale.
					if (distanceFromCar >= 100f || eventEnabled)
					{
						isBumping = false;
						bumpEventTween.toggle = false;
						CCTween.Launch(LeanTween.scale(bumpTransform.gameObject, bumpStartScale, .3f).setEase(LeanTweenType.easeOutBounce), null);
						carScript.isSlowedForEventExposure = false;
					}
				}
			}
		}

		// Drives the car to carPosTransform while the event is enabled and not yet placed.
		// ToolTouch and ToolRelease clear isPlaced for drilling to drive it again.
		if (eventEnabled && !isPlaced && carPosTransform && !isFinished)
		{
			cameraScript.target.GetComponent<WheelJointCarMovement>().brakeTime = 0f;

			Vector3 carTargetPos = carPosTransform.position;
			carTargetPos.y = carScript.transform.position.y;

			distanceToPos = carScript.transform.position.x - carTargetPos.x;
			// Maps the current x distance from the range 8 to startDistanceToPos onto 0 to
			// startCarDir. The result is made positive and floored at targetSpeedToPlace, so speed
			// falls as the car closes in but never drops below that floor.
			float dir = ELLEDEX.Functions.Math.TransformValueInNewRange(distanceToPos, 8f, startDistanceToPos, 0f, startCarDir);
			dir = Mathf.Abs(dir);
			dir = Mathf.Max(targetSpeedToPlace, dir);

			// A car left of the target (distanceToPos ≤ 0) drives forward. For example, a distance
			// of −5 gives a positive dir.
			float dirSign = distanceToPos <= 0 ? dir : -dir;

			if (Mathf.Abs(distanceToPos) > 1)
			{
				carScript.SetAutomaticDrive(true, dirSign);
			}
			else
			{
				// Within one unit, the car is snapped only once it is grounded. Otherwise the next
				// frame tries again. Placing it stops auto drive, tweens x exactly onto the
				// target, and calls ToolStart.
				if (carScript.isGrounded)
				{
					cameraScript.target.GetComponent<WheelJointCarMovement>().brakeTime = 0f;

					carScript.SetAutomaticDrive(false, 0);
					CCTween.Launch(LeanTween.moveX(carScript.gameObject, carPosTransform.position.x, 0.5f)
						.setEase(LeanTweenType.easeInOutSine), null);
					SoundManager.PlayRandomSound(carScript.brakeSounds);
					carScript.motorClip.SetTargetValues(0f, carScript.minPitch, 1f);
					carScript.playBrakeSounds = false;
					isPlaced = true;

					ToolStart();
				}
			}
		}

		// For the rock-breaking shovel after its tool intro, if neither the car nor this event
		// holds a touch, the nearest touch is assigned to this event using the arguments 30 and
		// true.
		if (carScript.currentEvent != null && toolStartFinished && carScript.currentEvent.isPelleteuseCasserRocher &&
			carScript.currentEvent.Equals(this))
		{
			if (CCTouchInfo.GetCurrentTouchInfo(carScript.transform) == null &&
				CCTouchInfo.GetCurrentTouchInfo(transform) == null)
			{
				CCTouchInfo.AssignTouchAccordingToDistance(transform, 30, true);
			}
		}

		#region Event update stuff
		if (eventEnabled)
		{
			Update_Event();
		}
		#endregion Event update stuff
	}

	/// <summary>
	/// Reacts only to colliders whose root carries the same WheelJointCarMovement as carScript, and
	/// launches automatic events that are not yet enabled or finished.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D col)
	{
		if (!carScript)
		{
			return;
		}

		if (col.transform.root.GetComponent <WheelJointCarMovement>() == null || !col.transform.root.GetComponent <WheelJointCarMovement>().Equals(carScript))
		{
			return;
		}

		if (!isFinished)
		{
			if (isLaunchAutomatic && !eventEnabled)
			{
				// Calls MakeDisappearFromScreen on every Physicstouch that has been activated
				// before the event takes over input.
				Physicstouch[] allPhysicsTouch = FindObjectsOfType<Physicstouch>();

				for (int i = 0; i < allPhysicsTouch.Length; i++)
				{
					if (allPhysicsTouch[i].hasBeenActivated)
					{
						allPhysicsTouch[i].MakeDisappearFromScreen();
					}
				}

				carScript.allowLifting = false;

				gameObject.layer = originalLayer;

				MoveCarInput carMove = carScript.GetComponentInChildren<MoveCarInput>();
				carMove.allowCarMovement = false;

				// Records speed and distance at launch. Update maps the remaining distance against
				// these to slow the car as it approaches.
				startCarDir = Mathf.Abs(carScript.moveDir);
				startDistanceToPos = carScript.transform.position.x - carPosTransform.position.x;
				carScript.toolInfo = CCTouchInfo.GetCurrentTouchInfo(transform);

				if (isForreuseCasserRocher && !isFinished)
				{
					if (rock != null)
					{
						Transform rockTrigger = rock.transform.Find("Trigger");
						if (rockTrigger)
						{
							rockTrigger.GetComponent<Collider2D>().enabled = true;
						}
					}
				}

				StartEvent();
			}
		}
	}
	void OnCollisionEnter2D(Collision2D collision)
	{
		Debug.Log("col entered");
		if (!isGrueCasserMur || !collision.collider.gameObject.layer.Equals(LayerMask.NameToLayer("NoCarCol")))
		{
			return;
		}

		SoundManager.PlayRandomSound(mainActionRandomSounds);
	}
	private void OnDrawGizmos()
	{
		if (!DebugManager.DrawGizmos())
		{
			return;
		}

		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(pellePos, 0.5f);

		Gizmos.color = Color.blue;
		if (Application.isPlaying && toolTargetJoint != null)
		{
			Gizmos.DrawWireSphere(toolTargetJoint.target, 0.5f);
		}
	}

	/// <summary>
	/// Ignored until the event is enabled and the car placed. After that the touch is handed to the
	/// car's IInteractable, so later input drives the tool rather than this object.
	/// </summary>
	public void OnTouchBegan()
	{
		if (!eventEnabled || !isPlaced)
		{
			return;
		}

		if (!cleanFirstTouch)
		{
			cleanFirstTouch = true;
		}

		// The rock-breaking shovel must not take the touch during its one-second intro.
		// OnTouchFixedUpdate hands it over once toolStartFinished is set.
		if (isPelleteuseCasserRocher && !toolStartFinished)
		{
			return;
		}

		carScript.toolInfo = CCTouchInfo.GetCurrentTouchInfo(transform);
		CCTouchInfo.AssignTouchToNewInteractable(transform, carScript.GetComponent<IInteractable>());
	}

	public void OnTouchFixedUpdate()
	{
		if (isPelleteuseCasserRocher)
		{
			if (toolStartFinished && !pelleAssigned)
			{
				carScript.toolInfo = CCTouchInfo.GetCurrentTouchInfo(transform);
				CCTouchInfo.AssignTouchToNewInteractable(transform, carScript.GetComponent<IInteractable>());
				pelleAssigned = true;
			}
		}
	}

	/// <summary>
	/// Starts non-automatic events when a touch is released over this object's touch collider.
	/// </summary>
	public void OnTouchEnded()
	{
		DebugManager.Log("Touch end interactable object");
		// Ignores releases while the car is airborne, or while an event runs and no clean first
		// touch has begun.
		if (!carScript.isGrounded || (eventEnabled && !cleanFirstTouch))
		{
			return;
		}

		// Before the event starts, a release outside the scope of a
		// DesactivateInteractableOnScreenLimits component is dropped.
		if (!eventEnabled)
		{
			DesactivateInteractableOnScreenLimits reactivateScript =
				ELLEDEX.Functions.ComponentUtility.GetComponentInAll<DesactivateInteractableOnScreenLimits>(transform);

			if (reactivateScript != null)
			{
				if (reactivateScript.IsOutsideScope(CCTouchInfo.GetCurrentTouchPosition(transform)))
				{
					return;
				}
			}
		}

		TouchInfo currInfo = CCTouchInfo.GetCurrentTouchInfo(transform);
		if (transform != null)
		{
			if (currInfo == null)
			{
				Debug.LogError("entered in weird situation, check why this happens");
				return;
			}
		}

		// The touch counts only if the collider that began it is still under the release point.
		Collider2D[] objectAtTouch = Physics2D.OverlapPointAll(CCTouchInfo.GetCurrentTouchPosition(transform));

		bool isTouchingObj = false;
		for (int i = 0; i < objectAtTouch.Length; i++)
		{
			if (objectAtTouch[i] == CCTouchInfo.GetCurrentTouchInfo(transform).touchCol)
			{
				isTouchingObj = true;
				break;
			}
		}

		if (isTouchingObj)
		{
			DebugManager.Log("Touching Interactable Object:" + isTouchingObj + ". Object: " + CCTouchInfo.GetCurrentTouchInfo(transform).touchCol.name, this);
		}
		else
		{
			DebugManager.Log("Touching Interactable Object:" + isTouchingObj, this);
		}

		if (!isFinished)
		{
			if (isTouchingObj)
			{
				if (!isLaunchAutomatic)
				{
					carScript.allowLifting = false;
					CCTouchInfo.GetCurrentTouchInfo(transform).isMovingCar = false;
					CCTouchInfo.GetCurrentTouchInfo(transform).isUsingTouch = true;

                    MoveCarInput carMove = carScript.GetComponentInChildren<MoveCarInput>();
					carMove.allowCarMovement = false;

					if (isForreuseCasserRocher && !isFinished)

					{
						if (rock != null)
						{
							Transform rockTrigger = rock.transform.Find("Trigger");
							if (rockTrigger)
							{
								rockTrigger.GetComponent<Collider2D>().enabled = true;
							}
						}
					}

					// Pops the object by 1.7 in x and y over 0.35 s (0.5 × 0.7), then
					// ReturnTweenToPosition bounces it back over 0.15 s (0.5 × 0.3).
					float animTime = 0.5f;
					Action completeAction = () =>
					{
						ReturnTweenToPosition(bumpTransform, animTime);
					};

					CCTween.Launch(LeanTween.scale(bumpTransform.gameObject,
							new Vector3(bumpStartScale.x + 1.7f, bumpStartScale.y + 1.7f, bumpStartScale.z),
							animTime * 0.7f)
						.setEase(LeanTweenType.easeInOutCubic), completeAction);

					StartEvent();

					carScript.toolInfo = CCTouchInfo.GetCurrentTouchInfo(transform);
				}
			}
		}
	}
	/// <summary>
	/// Moves the car's tool into its working pose for the current event kind and locks car
	/// movement. The pelle and pince blocks are separate ifs, so both run if both tools exist.
	/// </summary>
	public void ToolStart()
	{
		pelle = carScript.transform.Find("Pelle");
		pince = carScript.transform.Find("Pince");
		spin = carScript.transform.Find("spin");

		carScript.carMove.allowCarMovement = false;
		carScript.isUsingTool = true;

		toolTargetJoint = toolTransform.GetComponent<TargetJoint2D>();
		toolRB = toolTransform.GetComponent<Rigidbody2D>();


		// Endless pulse of the feedback object at bumpFeedbackForce times its start scale, until
		// ToolTouch or Update_Event stops it.
		if (bumpFeedbackTransform)
		{
			bumpFeedbackTween = CCTween.Launch(LeanTween.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale * bumpFeedbackForce, 0.5f).setEaseInOutCirc().setRepeat(-1).setLoopPingPong(), null);
		}

		if (pelle != null)
		{
			// The rock breaker moves to PelleRockPos over one second, and its joint target is set
			// there at once. toolStartFinished is deferred to SetToolStartTrue so touches are
			// ignored during the move.
			if (isPelleteuseCasserRocher)
			{
				CCTween.Launch(LeanTween.rotateZ(toolTransform.gameObject, 0, 0.5f).setEaseInOutCirc(), null);
				toolTransform.GetComponent<PolygonCollider2D>().enabled = true;
				float animTime = 1;
				CCTween.Launch(LeanTween.moveLocal(toolTransform.gameObject, pelleRockBreaker.localPosition, animTime).setEase(LeanTweenType.easeInOutQuad), null);
				pellePos = pelleRockBreaker.position;

				toolTargetJoint.target = pellePos;

				Invoke("SetToolStartTrue", animTime);
			}
			else if (isPelleteuseCreuse)
			{
				CCTween.Launch(LeanTween.rotateZ(toolTransform.gameObject, -29, 0.5f).setEaseInOutCirc(), null);
				toolTransform.GetComponent<BoxCollider2D>().enabled = true;
				CCTween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(restToolPosTransform.localPosition.x, restToolPosTransform.localPosition.y, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc(), null);
				toolTargetJoint.enabled = true;

				// The digging kinds pulse the pnj car as second feedback, so pnjCar must already
				// have been generated.
				bumpFeedbackTransform2 = pnjCar;
				bumpFeedbackStartScale2 = pnjCar.localScale;
			}
			else if (isPelleteuseReparerTuyau)
			{
				CCTween.Launch(LeanTween.rotateZ(toolTransform.gameObject, 0, 0.5f).setEaseInOutCirc(), null);
				toolTransform.GetComponent<PolygonCollider2D>().enabled = true;
				CCTween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(restToolPosTransform.localPosition.x, restToolPosTransform.localPosition.y, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc(), null);

				toolTargetJoint.enabled = true;
			}
		}

		if (pince != null)
		{
			toolTargetJoint.enabled = true;
			CCTween.Launch(LeanTween.rotateZ(toolTransform.gameObject, 0, 0.5f).setEaseInOutCirc(), null);
			if (isGruePlacerMeuble)
			{
				toolTransform.GetComponent<BoxCollider2D>().enabled = true;
				CCTween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(2, additionalToolTransform.localPosition.y - 3, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc(), null);
				CCTween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_right").gameObject, 20, 0.3f).setEaseInOutCirc(), null);
				CCTween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_left").gameObject, -20, 0.3f).setEaseInOutCirc(), null);
			}
			else if (isGrueCasserMur)
			{
				toolTransform.GetComponent<CircleCollider2D>().enabled = true;
				CCTween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(2, additionalToolTransform.localPosition.y - 3, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc(), null);
				CCTween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_right").gameObject, -42, 0.5f).setEaseInOutCirc(), null);
				CCTween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_left").gameObject, 42, 0.5f).setEaseInOutCirc(), null);
			}
			else if (isGrueCreuse)
			{
				toolTransform.GetComponent<BoxCollider2D>().enabled = true;
				CCTween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(6, additionalToolTransform.localPosition.y - 3, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc(), null);
				CCTween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_right").gameObject, 0, 0.3f).setEaseInOutCirc(), null);
				CCTween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_left").gameObject, 0, 0.3f).setEaseInOutCirc(), null);

				bumpFeedbackTransform2 = pnjCar;
				bumpFeedbackStartScale2 = pnjCar.localScale;
			}
		}

		// All kinds except isPelleteuseCasserRocher accept tool input immediately after the intro
		// tweens are launched.
		if (isPelleteuseCasserRocher == false)
		{
			toolStartFinished = true;
		}
	}

	/// <summary>
	/// Invoked at the end of the rock-breaker intro. It freezes the tool's rotation and opens it to
	/// input.
	/// </summary>
	public void SetToolStartTrue()
	{
		carScript.toolTransform.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
		toolStartFinished = true;
	}

	/// <summary>
	/// Turns a touch position into a clamped joint target for whichever tool the car carries, and
	/// stops the intro pulse tweens on the first use.
	/// </summary>
	public void ToolTouch(Vector3 touchPos)
	{
		if (!toolStartFinished || !cleanFirstTouch)
		{
			return;
		}

		if (toolRB != null && toolTargetJoint != null)
		{
			toolRB.simulated = true;
			toolTargetJoint.enabled = true;
		}
		else if (pelle != null || pince != null)
		{
			Debug.LogError("toolRigidBody or toolJoint could not be found");
		}

		if (pelle != null)
		{
			float touchY = touchPos.y;
			if (!isPelleteuseCreuse)
			{
				// Keeps shovel targets no lower than minClampYPelPos below the car. The upper
				// bound is effectively open. isPelleteuseCreuse skips this clamp.
				touchY = Mathf.Clamp(touchPos.y, carScript.transform.position.y + minClampYPelPos, carScript.transform.position.y + (100000f));
			}
			float touchX = Mathf.Clamp(touchPos.x, carScript.transform.position.x + xMinPelPos, carScript.transform.position.x + xMaxPelPos);

			// Targets below carYPosFromPel above the car get the larger x floor, xMiddlePelPos,
			// which keeps low targets farther out.
			if (touchY < carYPosFromPel + carScript.transform.position.y)
			{
				touchX = Mathf.Clamp(touchPos.x, carScript.transform.position.x + xMiddlePelPos, carScript.transform.position.x + xMaxPelPos);
			}

			// For digging, a target more than 12.5 right of the car and below 4 above it is pulled
			// back to x = car + 12.5.
			if (isPelleteuseCreuse)
			{
				if (touchX > carScript.transform.position.x + 12.5f)
				{
					if (touchY < carScript.transform.position.y + 4f)
					{
						touchX = Mathf.Clamp(touchX, carScript.transform.position.x, carScript.transform.position.x + 12.5f);
					}
				}
			}

			Vector3 adaptativeTouchPos = new Vector3(touchX, touchY, toolTransform.position.z);

			// The target becomes an offset from the shovel pivot, limited to 17.29 long. An offset
			// of (20, 0) becomes (17.29, 0).
			Vector3 offsetFromPelle = adaptativeTouchPos - pelle.position;
			adaptativeTouchPos = Vector3.ClampMagnitude(offsetFromPelle, 17.29f);

			if (!isPelleteuseCasserRocher)
			{
				if (carScript.toolInfo != null)
				{
					if (carScript.toolInfo.touchPos != Vector3.zero)
					{
						// Other shovels move only while the touch is right of 30 percent of screen
						// width and below 100 percent of its height. The rock breaker skips this
						// check.
						if (IsInMovablePosition(CCScreenInfo.GetScreenPositionInPorcentage(carScript.toolInfo.touchPos, true, false), 30, 100))
						{
							pellePos = pelle.position + adaptativeTouchPos;
							toolTargetJoint.target = pellePos;
						}
					}
				}
			}
			else
			{
				pellePos = pelle.position + adaptativeTouchPos;
				toolTargetJoint.target = pellePos;
			}
		}

		if (pince != null)
		{
			// Crane targets are boxed to ±15 in y and −5 to +23 in x around the car.
			float touchY = Mathf.Clamp(touchPos.y,
				carScript.transform.position.y - 15, carScript.transform.position.y + 15);
			float touchX = Mathf.Clamp(touchPos.x,
				carScript.transform.position.x - 5, carScript.transform.position.x + 23);

			if (isGrueCasserMur || isGruePlacerMeuble)
			{
				if (touchY < carScript.transform.position.y - 1.7f)
				{
					touchY = carScript.transform.position.y - 1.7f;
				}
			}

			// For crane digging, a low target right of the mud mesh is pulled back to 2 units left
			// of the mesh.
			if (isGrueCreuse)
			{
				DynamicGroundMesh mesh = pnjCar.GetComponentInChildren<DynamicGroundMesh>();

				if (touchX > mesh.transform.position.x - 2f)
				{
					if (touchY < mesh.transform.position.y + 2.5f)
					{
						touchX = Mathf.Clamp(touchX, carScript.transform.position.x, mesh.transform.position.x - 2f);
					}
				}
			}

			Vector3 adaptativeTouchPos = new Vector3(touchX, touchY, toolTransform.position.z);

			toolTargetJoint.target = adaptativeTouchPos;
		}

		// Drilling alternates between pos2 while touching and pos1 on release. Clearing isPlaced
		// makes Update drive the car there again.
		if (spin != null && isForreuseCasserRocher)
		{
			carPosTransform.position = transform.Find("pos2").position;
			isPlaced = false;
		}

		if (bumpingToolTransform)
		{
			if (bumpToolTween != null)
			{
				bumpToolTween.toggle = false;
				CCTween.Launch(LeanTween.scale(bumpingToolTransform.gameObject, bumpingToolOriginalScale, .3f).setEase(LeanTweenType.easeOutBounce), null);
				bumpToolTween = null;
			}
		}

		if (bumpFeedbackTransform)
		{
			// Digging and placing kinds keep the feedback pulse until Update_Event stops it on
			// their first progress.
			if (bumpFeedbackTween != null && !isGrueCreuse && !isGruePlacerMeuble && !isPelleteuseCreuse)
			{
				bumpFeedbackTween.toggle = false;
				if (bumpFeedbackTransform)
				{
					CCTween.Launch(LeanTween.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale, .3f).setEase(LeanTweenType.easeOutBounce), null);
				}
				bumpFeedbackTween = null;
			}
		}
	}

	/// <summary>
	/// For the crane, the joint keeps holding during unfinished placing or digging while it is
	/// enabled, and always during an unfinished wall break. Otherwise the distance joint takes
	/// over.
	/// </summary>
	public void ToolRelease()
	{
		if (!cleanFirstTouch)
		{
			return;
		}

		if (pince != null)
		{
			if (isGruePlacerMeuble && !isFinished && toolTargetJoint.enabled)
			{
				return;
			}

            if (isGrueCreuse && !isFinished && toolTargetJoint.enabled)
            {
                return;
            }
		    
            if (isGrueCasserMur && !isFinished)
            {
                return;
            }

            if (!isFinished)
			{
				toolTargetJoint.enabled = false;
				toolDistanceTargetJoint.enabled = true;
			}

		}
		else if (spin != null && isForreuseCasserRocher)
		{
			carPosTransform.position = transform.Find("pos1").position;
			isPlaced = false;
		}
	}

	/// <summary>
	/// Tweens the tool to its rest position, then ends tool use after 0.3 s if the car is still
	/// using it.
	/// </summary>
	public void ToolInitiateStop()
	{
		CCTween.Launch(LeanTween.moveLocal(toolTransform.gameObject, new Vector3(restToolPosTransform.localPosition.x, restToolPosTransform.localPosition.y, toolTransform.localPosition.z), 0.5f).setEaseInOutCirc(), null);
		if (carScript.isUsingTool)
		{
			Invoke("ToolStop", 0.3f);
		}
	}

	/// <summary>
	/// Ends tool use: lifting returns after one second, any car touch is forced to end, the tool is
	/// parked per kind, and StopEvent follows after delayBeforeStop.
	/// </summary>
	public void ToolStop()
	{
		carScript.isUsingTool = false;
		Invoke("AllowLiftingTrue", 1f);

		if (CCTouchInfo.GetCurrentTouchInfo(carScript.transform) != null)
		{
			if (carScript.toolInfo.touchPos != Vector3.zero)
			{
				carScript.toolInfo.ForceTouchEnd();
			}
		}

		ToolRelease();

		if (pelle != null)
		{
			toolRB.simulated = false;
			toolTargetJoint.enabled = false;
			toolTransform.GetComponent<PolygonCollider2D>().enabled = false;
			toolTransform.GetComponent<BoxCollider2D>().enabled = false;
			CCTween.Launch(LeanTween.rotateZ(toolTransform.gameObject, 0, 0.5f).setEaseInOutCirc(), null);
			if(isPelleteuseCreuse)
			{
				// A shovel released with a load drops it: the state steps back to even, the dirt
				// pieces get physics, and the dirt is unparented.
				if (eventState % 2 != 0)
				{
					eventState--;
					Transform dirt = pnjCar.GetComponentInChildren<DynamicGroundMesh>().currentMudPrefab.transform;
					int dirtChildNumber = dirt.childCount;
					for (int i = 0; i < dirtChildNumber; i++)
					{
						if (dirt.GetChild(i).GetComponent<Rigidbody2D>())
						{
							dirt.GetChild(i).GetComponent<Rigidbody2D>().simulated = true;
						}
					}
					dirt.parent = null;
				}

                if (eventState > 6)
                {
                    MakePNJMove();
                }

            }
		}
		else if (pince != null)
		{
			toolTargetJoint.enabled = false;
			toolDistanceTargetJoint.enabled = true;
			toolTransform.GetComponent<CircleCollider2D>().enabled = false;
			toolTransform.GetComponent<BoxCollider2D>().enabled = false;
			toolDistanceTargetJoint.distance = 5.5f;
			CCTween.Launch(LeanTween.moveLocalX(additionalToolTransform.gameObject, 10.98f, 0.4f).setEaseInSine(), null);
			CCTween.Launch(LeanTween.rotateZ(toolTransform.gameObject, 0, 0.4f).setEaseInOutSine(), null);
			CCTween.Launch(LeanTween.rotateZ(toolTransform.transform.Find("Pince_right").gameObject, -25, 0.4f).setEaseInOutSine(), null);
			CCTween.Launch(LeanTween.rotateZ(toolTransform.transform.Find("Pince_left").gameObject, 25, 0.4f).setEaseInOutSine(), null);
			// Releasing the crane while carrying returns the object to 8 units right of
			// carPosTransform and resets placing to state 0.
			if (isGruePlacerMeuble && eventState == 1)
			{
				eventState = 0;
				CCTween.Launch(LeanTween.move(objectToPlace.gameObject, new Vector3(carPosTransform.position.x + 8f, carPosTransform.position.y, objectToPlace.position.z), 0.5f).setEaseInOutCirc(), null);
				objectToPlace.GetComponent<SpriteRenderer>().sortingOrder = -2;
				objectToPlaceGrabbed = false;
			}
			if (isGrueCreuse)
			{
				// A crane released with a load steps back to even and spawns thrown mud at the
				// joint target.
				if (eventState % 2 != 0)
				{
					eventState--;
					Instantiate(bumpFeedbackTransform.GetComponentInChildren<DynamicGroundMesh>().throwMudPrefab, toolTargetJoint.target, Quaternion.identity);
				}
				if (eventState > 6)
				{
					MakePNJMove();
				}
			}
		}
		else if (spin != null)
		{
			if (bumpTransform.Find("Rocktobreak") && bumpTransform.Find("Rocktobreak").GetComponent<PolygonCollider2D>() != null)
			{
				bumpTransform.Find("Rocktobreak").GetComponent<PolygonCollider2D>().enabled = false;
			}
			carPosTransform.position = transform.Find("pos1").position;
		}

		carScript.autoMove = false;

		// MakePNJMove, when run above, has already set delayBeforeStop to 0.8, so that value
		// applies to this Invoke.
		Invoke("StopEvent", delayBeforeStop);
	}

	/// <summary>
	/// Throttles collision sounds. It returns true and resets the timer only after more than 0.3 s
	/// have built up in colTimer. With two calls 0.2 s apart, only the first returns true.
	/// </summary>
	public bool AllowCollisionSound(){
		if (colTimer > 0.3f){
			colTimer = 0f;
			return true;
		}

		return false;
	}

	void DestroyPNJCar()
	{
		if (pnjCar != null)
		{
			Destroy(pnjCar.gameObject);
		}
	}

    /// <summary>
    /// Requires pnjCar. It plays the exit sound if enabled and sets delayBeforeStop.
    /// </summary>
    void MakePNJMove()
    {
	    if (pnjCar == null)
	    {
		    Debug.LogWarning("PnjCar is null, cannot move it");
		    return;
	    }
	    
        if (playSoundOnEventFinished)
        {
            SoundManager.PlaySound(soundExitName);
        }

        delayBeforeStop = 0.8f;
        // Prefers a PNJMoveTrigger under the pnj's grandparent. Otherwise the pnj drives with
        // moveDir 3 and is destroyed after three seconds.
        if (pnjCar.parent.parent.GetComponentInChildren<PNJMoveTrigger>() != null)
        {
            pnjCar.parent.parent.GetComponentInChildren<PNJMoveTrigger>().TriggerMove();
        }
        else
        {
            pnjCar.GetComponent<WheelJointCarMovement>().moveDir = 3;
            Invoke("DestroyPNJCar", 3f);
        }
    }

	void AllowLiftingTrue()
	{
		carScript.allowLifting = true;
	}

	/// <summary>
	/// Bounces bumpTransform back to its start scale over 30 percent of animTime.
	/// </summary>
	void ReturnTweenToPosition(Transform trans, float animTime)
	{
		CCTween.Launch(LeanTween.scale(bumpTransform.gameObject, bumpStartScale, animTime * 0.3f).setEase(LeanTweenType.easeOutBounce), null);
	}

	//0, 0 is bottom left, 100, 100 is top right
	bool IsInMovablePosition(Vector3 touchPosScreenSpace, float minXPosInScreenSpace, float maxYPosInScreenSpace, bool logMessages = false)
	{
		return touchPosScreenSpace.x > minXPosInScreenSpace && touchPosScreenSpace.y < maxYPosInScreenSpace;
	}

	/// <summary>
	/// Does nothing if the event is already enabled. Otherwise it blocks object pickup, registers
	/// this event as the car's current event, and hides the garage button.
	/// </summary>
	public void StartEvent()
	{
		if (!eventEnabled)
		{
			FirebaseManager.StartRoadEvent(eventName);
			TouchManager.Instance.allowToTakeObjects = false;
			carScript.currentEvent = this;

			eventEnabled = true;

			if (garageButton)
			{
				garageButton.HideButton();
			}
		}
	}

	private void LoadSounds()
	{
		SoundManager.LoadSounds(mainActionRandomSounds);
		SoundManager.LoadSound(eventSecondarySound);
		SoundManager.LoadSound(finalActionSound);

		if (playSoundOnEventFinished)
		{
			SoundManager.LoadSound(soundExitName);
		}
	}
	
	private void UnloadSounds()
	{
		SoundManager.UnloadSounds(mainActionRandomSounds, false);
		SoundManager.UnloadSound(eventSecondarySound, false);
		SoundManager.UnloadSound(finalActionSound, false);

		if (playSoundOnEventFinished)
		{
			SoundManager.UnloadSound(soundExitName, false);
		}
	}
	
	/// <summary>
	/// Runs only while the event is enabled. It releases braking and placement and restores the
	/// saved brake time before either ending or chaining.
	/// </summary>
	public void StopEvent()
	{
		if (eventEnabled)
		{
			FirebaseManager.EndRoadEvent(eventName);
			carScript.carMove.carBrake = false;
			isPlaced = false;
			cameraScript.target.GetComponent<WheelJointCarMovement>().brakeTime = startVehicleBrake;

			MoveCarInput carMove = carScript.GetComponentInChildren<MoveCarInput>();

			// A normal end restores input and pickup, clears the current event, and puts the
			// object back on Ignore Raycast so it takes no more touches.
			if (!goToNextEventWhenFinish)
			{
				eventEnabled = false;
				carScript.currentEvent = null;
				TouchManager.Instance.allowToTakeObjects = true;
				carMove.allowCarMovement = true;
				carScript.isSlowedForEventExposure = false;
				if (garageButton)
				{
					garageButton.ShowButton();
				}

				gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

				if (pnjCar != null && triggerMoveOnEventFinish)
				{
					if (!isPelleteuseCreuse && !isGrueCreuse)
					{
						Debug.Log("called moving event");
						MakePNJMove();
					}
				}
			}
			else
			{
				// Chaining requires a next sibling with a Collider2D. The car stays locked and the
				// event stays enabled, so a later StopEvent can run again.
				int eventIndex = transform.GetSiblingIndex();
				carMove.allowCarMovement = false;
				transform.parent.GetChild(eventIndex + 1).GetComponent<Collider2D>().enabled = true;
			}

			Invoke("AllowBrakeSound", 2f);
		}
	}

	#region Event update stuff
	/// <summary>
	/// Called each frame while the event is enabled. It checks completion for the event kind
	/// selected by the first matching flag.
	/// </summary>
	public void Update_Event()
	{
		if (isPelleteuseReparerTuyau && !isFinished)
		{
			if (goutiere2 != null)
			{
				// localEulerAngles.z lies in 0 to 360, so this accepts roughly −60° to 20°. Once
				// the second gutter is near upright, it is locked, tweened to 0 and the event
				// finishes.
				if (goutiere2.localEulerAngles.z < 20 || goutiere2.localEulerAngles.z > 300)
				{
					goutiere2.GetComponent<Rigidbody2D>().simulated = false;
					goutiere2.GetComponent<Collider2D>().enabled = false;
					goutiere2.GetComponent<HingeJoint2D>().enabled = false;

					CCTween.Launch(LeanTween.rotateLocal(goutiere2.gameObject, new Vector3(0, 0, 0), .5f).setEase(LeanTweenType.easeOutBounce), null);
					SoundManager.PlayRandomSound(mainActionRandomSounds);

					isFinished = true;
					Invoke("ToolInitiateStop", 0.5f);
				}
			}
		}
		else if (isGrueCasserMur && !isFinished)
		{
			colTimer += Time.deltaTime;

			if (toolTargetJoint.enabled)
			{
				// Slides the crane's additional tool toward the tool's local x, clamped to 0 to
				// 11.95, easing by 5 × deltaTime each frame.
				Vector3 newPos = new Vector3(Mathf.Clamp(toolTransform.localPosition.x, 0, 11.95f), additionalToolTransform.localPosition.y, additionalToolTransform.localPosition.z);
				additionalToolTransform.localPosition = Vector3.Lerp(additionalToolTransform.localPosition, newPos, 5 * Time.deltaTime);
			}


			if (eventState == 0)
			{
				// When fewer than six bricks remain, every remaining brick with DeleteBricks jumps
				// away and the event finishes.
				if (bumpTransform.Find("Briques").childCount < 6)
				{

					int bricksNumber = bumpTransform.Find("Briques").childCount;
					for (int i = 0; i < bricksNumber; i++)
					{
						if (bumpTransform.Find("Briques").GetChild(i).GetComponent<DeleteBricks>())
						{
							bumpTransform.Find("Briques").GetChild(i).GetComponent<DeleteBricks>().KillWithJump();
						}
					}
					isFinished = true;
					Invoke("ToolInitiateStop", 0.5f);
					eventState++;
				}
			}
		}
		else if (isGruePlacerMeuble && !isFinished)
		{
			if (toolTargetJoint.enabled)
			{
				Vector3 newPos = new Vector3(Mathf.Clamp(toolTransform.localPosition.x, 0, 11.95f),
					additionalToolTransform.localPosition.y, additionalToolTransform.localPosition.z);
				additionalToolTransform.localPosition = Vector3.Lerp(additionalToolTransform.localPosition, newPos,
					5 * Time.deltaTime);
			}

			if (eventState == 0)
			{
				// Grabs the object once the tool is within 5 units while the car is placed,
				// closing the pincers and switching the pulse to the second feedback object.
				float distanceObject = Vector2.Distance(toolTransform.position, objectToPlace.position);
				if (distanceObject < 5f && isPlaced)
				{
					eventState = 1;

                    CCTween.Launch(LeanTween.rotateZ(toolTransform.transform.Find("Pince_right").gameObject, -5, .3f).setEaseInOutCirc(), null);
                    CCTween.Launch(LeanTween.rotateZ(toolTransform.transform.Find("Pince_left").gameObject, 5, .3f).setEaseInOutCirc(), null);

                    Debug.Log("SOUND1");
					SoundManager.PlayRandomSound(mainActionRandomSounds);

					if (bumpFeedbackTransform2)
					{
						bumpFeedbackTween2 = CCTween.Launch(LeanTween.scale(bumpFeedbackTransform2.gameObject,
							bumpFeedbackStartScale2 * bumpFeedbackForce, 0.5f).setEaseInOutCirc().setRepeat(-1)
							.setLoopPingPong(), null);
					}

					if (bumpFeedbackTween != null)
					{
						bumpFeedbackTween.toggle = false;
					}
					if (bumpFeedbackTransform)
					{
						CCTween.Launch(LeanTween.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale, .3f).setEase(LeanTweenType.easeOutBounce), null);
					}

					bumpFeedbackTween = null;
				}
			}
			else if (eventState == 1)
			{
				// Follows slowly at 5 until the object has once been more than 1 unit from the
				// tool, then at 30, holding it 5 units below the tool.
				float speed = 30f;
				if (objectToPlaceGrabbed == false)
				{
					speed = 5f;
				}

				if(Vector2.Distance(objectToPlace.position, toolTransform.position) > 1f)
				{
					objectToPlaceGrabbed = true;
				}

				objectToPlace.position = Vector3.Lerp(objectToPlace.position,
					new Vector3(toolTransform.position.x, toolTransform.position.y - 5, toolTransform.position.z + .01f),
					speed * Time.deltaTime);
				objectToPlace.GetComponent<SpriteRenderer>().sortingOrder = 0;

				// Looks for the placement target as a direct child first, then under BumpObject.
				Transform objectTransformPlacement = transform.Find("targetPointille");
				if (objectTransformPlacement == null)
				{
					objectTransformPlacement = transform.Find("BumpObject/targetPointille");
				}
				float distanceObject = Vector2.Distance(objectToPlace.position, objectTransformPlacement.position);
				// Within 4.5 units the object is dropped onto the target. carPosTransform then
				// moves 10 right after a one-second delay, and its completion calls
				// IncrementEventState.
				if (distanceObject < 4.5f)
				{
					eventState++;
					objectToPlace.GetComponent<SpriteRenderer>().sortingOrder = -9;

					CCTween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_right").gameObject, 25, .3f).setEaseInOutSine(), null);
					CCTween.Launch(LeanTween.rotateZ(toolTransform.Find("Pince_left").gameObject, -25, .3f).setEaseInOutSine(), null);

					CCTween.Launch(LeanTween.move(objectToPlace.gameObject, objectTransformPlacement.position, .5f).setEaseInOutCirc(), () =>
					{
						SoundManager.PlayRandomSound(mainActionRandomSounds);
					});
					
					CCTween.Launch(LeanTween.move(carPosTransform.gameObject, carPosTransform.position + (Vector3.right * 10), 0.5f).setEaseInOutCirc().setDelay(1.0f), IncrementEventState);

					if (bumpFeedbackTween2 != null)
					{
						bumpFeedbackTween2.toggle = false;
						if (bumpFeedbackTransform2)
						{
							CCTween.Launch(LeanTween.scale(bumpFeedbackTransform2.gameObject, bumpFeedbackStartScale2, .3f)
								.setEase(LeanTweenType.easeOutBounce), null);
						}

						bumpFeedbackTween2 = null;
					}

					objectToChange.GetComponent<SwapColour>()
						.SwapColor(objectToPlace.GetComponent<SwapColour>().baseColors);

					isFinished = true;
					Invoke("ToolInitiateStop", 0.5f);
				}
			}
		}
		else if (isGrueCreuse && !isFinished)
		{
			if (toolTargetJoint.enabled)
			{
				Vector3 newPos = new Vector3(Mathf.Clamp(toolTransform.localPosition.x, 0, 11.95f),
					additionalToolTransform.localPosition.y, additionalToolTransform.localPosition.z);
				additionalToolTransform.localPosition = Vector3.Lerp(additionalToolTransform.localPosition, newPos,
					5 * Time.deltaTime);
			}

			DynamicGroundMesh mesh = pnjCar.GetComponentInChildren<DynamicGroundMesh>();
			// A crane throw counts when the joint target is right of the mud mesh and the tool is
			// more than 4 above it. Each throw spawns mud that moves to the MudKill x over one
			// second.
			if (eventState % 2 != 0)
			{
				if (toolTargetJoint.target.x > mesh.transform.position.x)
				{
					if (toolTransform.position.y > mesh.transform.position.y + 4f)
					{
						eventState++;

						CCTween.Launch(LeanTween.rotateZ(toolTransform.transform.Find("Pince_right").gameObject, 0, 0.3f).setEaseInOutCirc(), null);
						CCTween.Launch(LeanTween.rotateZ(toolTransform.transform.Find("Pince_left").gameObject, 0, 0.3f).setEaseInOutCirc(), null);
						GameObject mud = Instantiate(
							bumpFeedbackTransform.GetComponentInChildren<DynamicGroundMesh>().throwMudPrefab,
							toolTargetJoint.target, Quaternion.identity);
						CCTween.Launch(LeanTween.moveX(mud.gameObject, pnjCar.GetComponentInChildren<MudKill>().transform.position.x, 1)
							.setEaseLinear(), null);
						SoundManager.PlayRandomSound(mainActionRandomSounds);

						if (bumpFeedbackTween2 != null)
						{
							bumpFeedbackTween2.toggle = false;
							if (bumpFeedbackTransform2)
							{
								CCTween.Launch(LeanTween.scale(bumpFeedbackTransform2.gameObject, bumpFeedbackStartScale2, .3f)
									.setEase(LeanTweenType.easeOutBounce), null);
							}

							bumpFeedbackTween2 = null;
						}

						if (eventState > 6)
						{
							isFinished = true;
							Invoke("ToolInitiateStop", 1f);
						}
					}
				}
			}

			// Any progress stops the first feedback pulse. bumpFeedbackTween is null afterwards,
			// so this runs only once.
			if (eventState > 0)
			{
				if (bumpFeedbackTween != null)
				{
					bumpFeedbackTween.toggle = false;
					if (bumpFeedbackTransform)
					{
						CCTween.Launch(LeanTween.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale, .3f)
							.setEase(LeanTweenType.easeOutBounce), null);
					}

					bumpFeedbackTween = null;
				}
			}
		}
		else
		{
			if (isPelleteuseCasserRocher || isForreuseCasserRocher)
			{
				// Once placed, the rock's collider is enabled a single time. The return skips the
				// digging checks below for both rock kinds.
				if (isPlaced)
				{
					if (!rockFound)
					{
						if (bumpTransform.Find("Rocktobreak"))
						{
							Transform rockTrans = bumpTransform.Find("Rocktobreak");
							if (rockTrans && rockTrans.GetComponent<Collider2D>() != null)
							{
								rockTrans.GetComponent<Collider2D>().enabled = true;
								rockFound = true;
							}
						}
					}

					return;
				}
			}

			if (isPelleteuseCreuse)
			{
				if (pnjCar != null)
				{
					if (eventState % 2 != 0)
					{
						DynamicGroundMesh mesh = pnjCar.GetComponentInChildren<DynamicGroundMesh>();
						MudKill killer = pnjCar.GetComponentInChildren<MudKill>();

						// The dirt comes from this event's own mesh, while the throw threshold
						// comes from the pnj's mesh.
						Transform dirt = transform.GetComponentInChildren<DynamicGroundMesh>().currentMudPrefab.transform;

						// A throw counts once the dirt is more than 1 unit right of the pnj mesh
						// and the tool is more than 2 above it. The tool is tilted to −29°, and
						// the dirt is released toward the MudKill x.
						if (dirt.position.x > mesh.transform.position.x + 1)
						{
							if (toolTransform.position.y > mesh.transform.position.y + 2f)
							{
								eventState++;

								CCTween.Launch(LeanTween.rotateZ(toolTransform.gameObject, -29, 0.3f).setEaseInOutCirc(), null);

								if (bumpFeedbackTween2 != null)
								{
									bumpFeedbackTween2.toggle = false;
									if (bumpFeedbackTransform2)
									{
										CCTween.Launch(LeanTween.scale(bumpFeedbackTransform2.gameObject, bumpFeedbackStartScale2, .3f)
											.setEase(LeanTweenType.easeOutBounce), null);
									}

									bumpFeedbackTween2 = null;
								}

								Debug.Log("Playing pelle sound");
								SoundManager.PlayRandomSound(mainActionRandomSounds);

								CCTween.Launch(LeanTween.moveX(dirt.gameObject, killer.transform.position.x, 1).setEaseLinear(), null);

								int dirtChildNumber = dirt.childCount;
								for (int i = 0; i < dirtChildNumber; i++)
								{
									if (dirt.GetChild(i).GetComponent<Rigidbody2D>())
									{
										dirt.GetChild(i).GetComponent<Rigidbody2D>().simulated = true;
									}
								}

								dirt.parent = null;

								if (eventState > 6)
								{
									isFinished = true;
									Invoke("ToolInitiateStop", 1f);
								}
							}
						}
					}
				}

				if (eventState > 0)
				{
					if (bumpFeedbackTween != null)
					{
						bumpFeedbackTween.toggle = false;
						if (bumpFeedbackTransform)
						{
							CCTween.Launch(LeanTween.scale(bumpFeedbackTransform.gameObject, bumpFeedbackStartScale, .3f)
								.setEase(LeanTweenType.easeOutBounce), null);
						}

						bumpFeedbackTween = null;
					}
				}
			}
		}
	}
	#endregion Event update stuff

	/// <summary>
	/// Used as the completion action of the carPosTransform tween, moving placing from state 2 to
	/// 3.
	/// </summary>
	public void IncrementEventState()
	{
		eventState++;
	}

	void AllowBrakeSound()
	{
		carScript.playBrakeSounds = true;
	}
}
