/*
 * Runs the car-wash minigame as a state machine driven from Update. Awake fills in missing tool
 * references. Start spawns the saved car, binds the matching collider and dirt to the roll
 * cleaner, and parks the shower above the screen. Update does nothing while a scene fade runs;
 * otherwise it advances the states. The roller is scrubbed up to a limit and then slid off to the
 * right while the shower comes down. The shower is kept bound to a touch until no bubbles remain.
 * Then the shower rises, the car drives off, and the level ends with sounds unloaded and the road
 * scene loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using EvraLio.Functions;
using EvraLio.Interfaces;
using ELLEDEX;

public class LavamaticSceneController : MonoBehaviour
{
	public enum LavomaticState { dirtyCar, replacingTools, placingShower, showering, cleaned, endScene }

	public LavomaticState lavomatic;
	
	#region HiddenInInspector

	/// <summary>
	/// This is the shower's placed position in the scene, and it is where the shower is snapped
	/// back to when it comes down.
	/// </summary>
	Vector2 showerStartPosition;
	Vector2 showerOutsideScreenPos;

	bool showerOutsideScreen;
	bool rollerOutsideScreen;
	bool carOutsideScreen;

	#endregion

	#region Speeds

	[SerializeField]
	float rollCleanerTakeoutSpeed = 5;
	[SerializeField]
	float showerStartPlacingSpeed = 3;
	[SerializeField]
	float showerLeavingPlacingSpeed = 4;

	#endregion

	#region RollCleaner

	[SerializeField]
	float checkRollerDistanceFromLimit = 0.2f;

	#endregion

	[Header("Car Values")]
	public Transform carPosition;
	public Collider2D[] carColliders;
	public Transform carToWash;

	[Header("Scene Tools")]
	public ShowerController shower;
	public Rollcleaner rollCleaner;
	public Transform rollCleanerLimit;

	[SerializeField]
	Transform specialToolPos = null;

	[SerializeField]
	Button goBackButton = null;

	[Header("Sounds")]
	public string rollerActiveSound;
	public string rollerOnCarSound;
	public string bubblesOnScreenSound;
	public string showerSound;
	
	void Awake()
	{
		// Awake runs before Start, so the shower and roller references exist when Start reads
		// them.
		AssignComponents();
	}

	void Start()
	{
		CCScreenInfo.Calculate();

		if(Singleton<SaveParams>.Instance == null)
		{
			Debug.LogError("no saveParams found for gameObject");
		}

		// This has to run before the carColliders lookups below. It keeps only the collider at the
		// saved carID and destroys the others, so carID must be a valid index into carColliders.
		PlaceProperCar();		

		FirebaseManager.StartMinigameLevel("minigame_carwash", true);

		showerStartPosition = shower.transform.position;
		showerOutsideScreenPos = shower.transform.position;

		// The hidden height is the top of the screen plus the shower's maxDistance plus the full
		// height of its sprite (twice the extents).
		showerOutsideScreenPos.y = CCScreenInfo.maxY + shower.maxDistance + shower.showerMover.GetComponentInChildren<SpriteRenderer>().bounds.extents.y * 2;

		shower.transform.position = showerOutsideScreenPos;
		showerOutsideScreen = true;
		// Tool use stays off until the shower has finished coming down during replacingTools.
		shower.canUseTool = false;

		if (goBackButton == null)
		{
			goBackButton = FindObjectOfType<LoadSceneOnClickCanvas>().GetComponent<Button>();
		}

		// An "End" child on the chosen car's collider replaces the inspector limit. This happens
		// after Awake has already checked the inspector value.
		if(carColliders[Singleton<SaveParams>.Instance.carID].transform.Find("End") != null)
		{
			rollCleanerLimit = carColliders[Singleton<SaveParams>.Instance.carID].transform.Find("End");
		}

		// The stars stay hidden until the car is clean.
		if(carColliders[Singleton<SaveParams>.Instance.carID].transform.Find("Stars") != null)
		{
			carColliders[Singleton<SaveParams>.Instance.carID].transform.Find("Stars").gameObject.SetActive(false);
		}
		
		if(Singleton<SaveParams>.Instance.carID == 2 && specialToolPos != null)
		{			
			var wheelJoint = carToWash.GetComponent<WheelJointCarMovement>();
			CCTween.Launch(LeanTween.moveLocal(wheelJoint.toolTransform.gameObject, specialToolPos.localPosition, 1.2f).setEaseInOutSine().setDelay(0.8f));
		}
		LoadSounds();
	}

	void Update()
	{
		// Holding back during a fade keeps a state from advancing, or the road scene from loading,
		// during a transition.
		if(CCScenesManager.Instance != null && CCScenesManager.Instance.isFading)
		{
			return;
		}
		switch (lavomatic)
		{
			case LavomaticState.dirtyCar:
				
				// The roller is done when it is within tolerance of the limit or anywhere left of
				// it. With the limit at x 0 and a tolerance of 0.2, both 0.15 and -3 count.
				if((Mathf.Abs(rollCleaner.transform.position.x - rollCleanerLimit.transform.position.x) < checkRollerDistanceFromLimit ||
					rollCleaner.transform.position.x < rollCleanerLimit.transform.position.x ))
				{
					rollCleaner.canUseTool = false;
					shower.canUseTool = false;
					lavomatic = LavomaticState.replacingTools;
				}
				break;
			case LavomaticState.replacingTools:
						
				// change rolletool
				float maxXSize = CCScreenInfo.maxX + rollCleaner.rollCollider.bounds.extents.x + 5;
				// The target is the right edge of the screen plus the roller's half-width plus a
				// 5-unit margin. With maxX 9 and extents 1, the roller moves right at 5 units/s
				// until it reaches x 15.
				if(rollCleaner.transform.position.x < maxXSize)
				{
					Vector2 temp = rollCleaner.transform.position;
					temp.x += rollCleanerTakeoutSpeed * Time.deltaTime;
					rollCleaner.transform.position = temp;
				}
				else
				{
					rollerOutsideScreen = true;
				}

				// place shower
				if (shower.transform.position.y > showerStartPosition.y)
				{
					// The shower starts down only once the roller has passed a third of that
					// target, which is x 5 in the same example.
					if (rollCleaner.transform.position.x > maxXSize / 3)
					{
						Vector2 newPos = shower.transform.position;
						newPos.y -= showerStartPlacingSpeed * Time.deltaTime;
						shower.transform.position = newPos;
					}
				}
				else
				{
					// Snapping to the start position removes any overshoot from the last frame's
					// step.
					shower.transform.position = showerStartPosition;
					showerOutsideScreen = false;
					
				}
							
				// Both moves must be finished before showering starts, whichever one finishes
				// first.
				if(showerOutsideScreen == false && rollerOutsideScreen == true)
				{
					shower.canUseTool = true;
					shower.Tween();
					lavomatic = LavomaticState.showering;
				}
				break;
			case LavomaticState.showering:

				// This return skips the rest of Update for the frame, not just this state.
				if(shower.allowInteraction == false) return;

				if(CCTouchInfo.GetCurrentTouchInfo(shower.transform) == null)
				{
					// If no touch currently owns the shower, the nearest touch within 100 is
					// attached to it.
					CCTouchInfo.AssignTouchAccordingToDistance(shower.transform, 100.0f);
				}

				// The car counts as clean once the roll cleaner has no visible bubbles left.
				if(rollCleaner.visibleBubbles.Count <= 0)
				{
					shower.canUseTool = false;

					if(carColliders[Singleton<SaveParams>.Instance.carID].transform.Find("Stars") != null)
					{
						carColliders[Singleton<SaveParams>.Instance.carID].transform.Find("Stars").gameObject.SetActive(true);
					}

					goBackButton.interactable = false;
					CCTween.Launch(LeanTween.moveX(goBackButton.GetComponent<RectTransform>(), -150.0f, 1.0f).setEaseInCirc());
					lavomatic = LavomaticState.cleaned;
				}
				break;
			case LavomaticState.cleaned:
			
				if(shower.transform.position.y < showerOutsideScreenPos.y)
				{
					Vector2 newPos = shower.transform.position;
					newPos.y += showerLeavingPlacingSpeed * Time.deltaTime;
					shower.transform.position = newPos;
				}
				else
				{
					showerOutsideScreen = true;
				}

				// The car stays parked until the shower is fully off screen.
				if(showerOutsideScreen == false)
					break;

				if(carToWash != null)
				{
					var wheelJoint = carToWash.GetComponent<WheelJointCarMovement>();
					// Automatic drive is re-applied every frame until the car's x passes the right
					// edge by its collider's half-width plus 0.1. It is then set to 0 with a 0.5 s
					// brake.
					wheelJoint.SetAutomaticDrive(true, 0.8f);

					if(carToWash.transform.position.x > CCScreenInfo.maxX + carToWash.GetComponentInChildren<PolygonCollider2D>().bounds.extents.x + 0.1f)
					{
						carOutsideScreen = true;
						wheelJoint.brakeTime = 0.5f;
						wheelJoint.SetAutomaticDrive(true, 0);
					}
				}

				if(carOutsideScreen && showerOutsideScreen)
				{
					FirebaseManager.SetCurrentScreen("road", ScreenType.Game);
					// Any touch still on the shower is forced to end before leaving the scene.
					if(CCTouchInfo.GetCurrentTouchInfo(shower.transform) != null)
						CCTouchInfo.GetCurrentTouchInfo(shower.transform).ForceTouchEnd();

					lavomatic = LavomaticState.endScene;
				}


				break;
			case LavomaticState.endScene:
				UnloadSounds();
				FirebaseManager.EndMinigameLevel(LogEventCallback.Finished, false);
				CCScenesManager.LoadRoadScene();
				break;
		}
	}

	public bool AllowInteraction(Vector3 touchPos)
	{
		Vector3 touchPosInScreenSpace = CCScreenInfo.GetScreenPositionInPorcentage(touchPos, true, false);
		// In the percentage space returned for the touch, any point with y above 85 and x below 10
		// is refused, and every other point is allowed.
		bool changeScene = !(touchPosInScreenSpace.y > 85 && touchPosInScreenSpace.x < 10);
		bool willInteractWithAnyInterface = changeScene;
		return willInteractWithAnyInterface;
	}

	void LoadSounds()
	{
		SoundManager.LoadSound(rollerActiveSound);
		SoundManager.LoadSound(rollerOnCarSound);
		SoundManager.LoadSound(showerSound);
		SoundManager.LoadSound(bubblesOnScreenSound);
	}

	void UnloadSounds()
	{
		// These unload the same four sounds that LoadSounds loaded.
		SoundManager.UnloadSound(rollerActiveSound, false);
		SoundManager.UnloadSound(rollerOnCarSound, false);
		SoundManager.UnloadSound(showerSound, false);
		SoundManager.UnloadSound(bubblesOnScreenSound, false);
	}

	void PlaceProperCar()
	{
		GameObject newCar = SaveParams.InstantiateCar();
		WheelJointCarMovement wjcm = newCar.GetComponent<WheelJointCarMovement>();
		// Lifting, touch interaction and player driving are turned off, so only the scene moves
		// the car.
		wjcm.allowLifting = false;
		wjcm.IsInteractable = false;
		MoveCarInput wheelajointController = newCar.GetComponentInChildren<MoveCarInput>();
		wheelajointController.allowCarMovement = false;

		//Reposition the car to move it with the anchor
		newCar.transform.position = carPosition.position;
		// Parenting to the anchor makes the car follow carPosition, and the unit local scale sizes
		// it relative to that anchor.
		newCar.transform.SetParent(carPosition); // Assign parent
		newCar.transform.localScale = Vector3.one;
		carToWash = newCar.transform;

		rollCleaner.carCollider = carColliders[Singleton<SaveParams>.Instance.carID];
		// The chosen collider's "Dirt" child supplies the dirt sprites the roll cleaner works on.
		rollCleaner.dirtParent = carColliders[Singleton<SaveParams>.Instance.carID].transform.Find("Dirt");
		rollCleaner.dirtChildrenSprites = rollCleaner.dirtParent.GetComponentsInChildren<SpriteRenderer>();

		for (int i = 0; i < carColliders.Length; i++)
		{
			if(i == Singleton<SaveParams>.Instance.carID)
				continue;

			Destroy(carColliders[i].gameObject);
		}

		// The kept collider is moved under the new car at zero offset and unit scale, so it stays
		// on the car as it drives away.
		rollCleaner.carCollider.transform.SetParent(newCar.transform);
		rollCleaner.carCollider.transform.localScale = Vector3.one;
		rollCleaner.carCollider.transform.localPosition = Vector3.zero;
	}

	void AssignComponents()
	{
		if (!shower)
		{
			// Each tool is taken from the inspector first, then from GetComponentInAll starting at
			// this transform, then from anywhere in the scene.
			shower = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<ShowerController>(transform);
		}

		if (!shower)
		{
			shower = FindObjectOfType<ShowerController>();
		}

		if (!rollCleaner)
		{
			rollCleaner = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<Rollcleaner>(transform);
		}

		if (!rollCleaner)
		{
			rollCleaner = FindObjectOfType<Rollcleaner>();
		}

		if (!carPosition)
		{
			carPosition = transform.Find("CarPosition");
		}

		// This only reports the problem. Start may still set the limit from the car's "End" child.
		if (rollCleanerLimit == null)
		{
			Debug.LogError("Please assign a rollcleaner limit", gameObject);
		}
	}
}
