/*
 * Turns Unity touch input into begin, fixed-update and end calls on IInteractable components found
 * under each finger. Each frame Update reads Input.touches and tests each new touch's world point
 * against the interactable layer mask. In single-touch mode it then records one selected
 * interactable and its finger; in multitouch mode it appends a TouchInfo per finger to
 * currentTouches. On later frames it tracks positions and sends OnTouchEnded when fingers lift,
 * while FixedUpdate forwards OnTouchFixedUpdate to the active interactables. usingTouch, indexed
 * by fingerId, marks which fingers are tracked and is cleared on every scene load; IsLoadingScene,
 * driven by scene-manager events, halts processing while loading.
 */
using UnityEngine;
using System.Collections.Generic;
using EvraLio.Interfaces;
using EvraLio.Functions;

public class TouchManager : Singleton<TouchManager>
{

	[Header ("Main Params")]
	public bool allowTouch = true;
	public bool allowMultitouch = true;
	/// <summary>
	/// ~0 sets every bit, so by default the overlap queries hit colliders on every layer.
	/// </summary>
	public LayerMask interactableObjectsLayer = ~0;

	[Header ("Touches Info")]
	public List<TouchInfo> currentTouches = new List<TouchInfo>();
	/// <summary>
	/// Snapshot of Input.touches taken once per Update, so every index in the loop refers to the
	/// same frame's array.
	/// </summary>
	public Touch[] touchStates;
	/// <summary>
	/// fingerId of the finger driving the selected interactable; reset to -1 when that touch ends
	/// or the mode changes.
	/// </summary>
	public int CurrentSingleTouchID;
	/// <summary>
	/// Indexed directly by Touch.fingerId and sized in Start, so recorded finger ids must stay
	/// below its length.
	/// </summary>
	public bool[] usingTouch;
	/// <summary>
	/// In multitouch mode this is overwritten by whichever touch began most recently.
	/// </summary>
	public IInteractable currentInteractableSelected;
	public Collider2D[] collidersTouched;
	/// <summary>
	/// The single collider that OverlapPoint returns; its transform supplies the z depth even when
	/// the interactable came from another collider in collidersTouched.
	/// </summary>
	public Collider2D currentColliderTouched;

	[Header ("Physics Touch")]
	public bool allowToTakeObjects = true;
	/// <summary>
	/// Mirrors whether objectsTaken is non-empty and is refreshed at the top of each Update that
	/// isn't paused for loading.
	/// </summary>
	public bool objectTaken;
	public List<Physicstouch> objectsTaken = new List<Physicstouch>();

    /// <summary>
    /// While true, Update returns before touching any state, so currentTouches and the finger flags
    /// keep their values until loading ends.
    /// </summary>
    public bool IsLoadingScene;

	private bool scenesManagerListenersInitialized;

	#region special getters
	/// <summary>
	/// Counts tracked TouchInfo entries, not Input.touchCount, and drops to zero on any frame with
	/// touch disabled or no fingers down.
	/// </summary>
	public int NumberOfTouches
	{
		get{
			return currentTouches.Count; 
		}
	}


	private Vector3 activeTouchPosition;
	/// <summary>
	/// Written only in single-touch mode while a tool is held: the held finger's world point with z
	/// replaced by the touched collider's z.
	/// </summary>
	public Vector3 ActiveTouchPos{
		get{
			return activeTouchPosition;
		}
		private set{
			activeTouchPosition = value;
		}
	}
	#endregion

	#region Internal Params

	private Vector3 touchPos;
	/// <summary>
	/// True while an interactable is held; in single-touch mode it blocks new began-touch checks
	/// until the holding finger ends.
	/// </summary>
	private bool isUsingTool;
	/// <summary>
	/// Shared by all fingers, so tracked positions take the depth of the collider touched most
	/// recently by any finger.
	/// </summary>
	private float zPosition;

	#endregion

	#region save last state to compare between updates

	/// <summary>
	/// Compared at the start of each Update to detect a mode toggle; written only at the end of
	/// Update or just before its early return.
	/// </summary>
	private bool lastAllowMultiTouch;
	/// <summary>
	/// Count at the previous FixedUpdate; multitouch callbacks are skipped on any step where the
	/// count changed.
	/// </summary>
	private int lastCurrentTouches;

	#endregion

	#region Awake (load manager configs)

	protected override void OnAwake()
	{
		// Registers NewLevelLoaded so the per-finger flags are cleared on every scene load.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += NewLevelLoaded;
	}
	#endregion


	#region Unity Callbacks
	// Use this for initialization
	void Start () {
		#region last variables setting
		lastAllowMultiTouch = allowMultitouch;
		#endregion

		#region  number of touches that we have, activating all to false in the beggining(might change in the future)
		// Every finger starts untracked.
		usingTouch = new bool[25];
		for(int i = 0; i < usingTouch.Length; i++){
			usingTouch[i] = false;
		}
		#endregion

		EvraLio.Functions.CCTween.ClearDictionary();


	}

	// Update is called once per frame
	void Update () {

        // CCScenesManager may not exist when this object starts, so the hookup is retried every
        // frame until the instance is found, then done once.
        if (!scenesManagerListenersInitialized && Singleton<CCScenesManager>.Instance != null)
        {
                CCScenesManager.BeforeSceneUnload += () =>
            	{
            		IsLoadingScene = true;
            	};

            	CCScenesManager.AfterSceneLoad += () =>
            	{
            		IsLoadingScene = false;
            	};

            scenesManagerListenersInitialized = true;
        }
		
        if (IsLoadingScene)
        {
            return;
        }

		#region check if the touch manager allows touch or not if true exit this function
		objectTaken = objectsTaken.Count > 0;

		// Disabling touch or lifting every finger drops tracked entries without sending
		// OnTouchEnded to them.
		if(!allowTouch){
			currentTouches.Clear();
			return;
		}
		if(Input.touchCount <= 0){
			currentTouches.Clear();
			return;
		}
		#endregion

		#region check if the values has been modified and reset if true
		// A mode switch discards all tracking state so entries made under one mode aren't read by
		// the other.
		if(allowMultitouch != lastAllowMultiTouch){
			CurrentSingleTouchID = -1;
			isUsingTool = false;
			for(int i = 0; i < usingTouch.Length; i++){
				usingTouch[i] = false;
			}
			currentTouches.Clear();
		}
		#endregion

		#region got to stop the update if the camera is inactive
		// ScreenToWorldPoint needs Camera.main; without one the frame is skipped after the reset
		// above.
		if(Camera.main == null){
			return;
		}
		#endregion

		#region process every touch

		touchStates = Input.touches;

		for(int i = 0; i < Input.touchCount; i++){

			#region check with raycast if something were touched

			// New touches are examined always in multitouch mode, and in single-touch mode only
			// while nothing is held; otherwise the else branch watches the held finger for its
			// end.
			if(!isUsingTool || allowMultitouch)
			{

				if(touchStates[i].phase == TouchPhase.Began)
				{
					
					// Screen z is 0, so the world point lies on the camera's plane; later steps
					// replace z with the touched collider's z.
					touchPos = Camera.main.ScreenToWorldPoint(touchStates[i].position);

					//cast touch into the world
					collidersTouched = Physics2D.OverlapPointAll(touchPos, interactableObjectsLayer);
					currentColliderTouched = Physics2D.OverlapPoint(touchPos, interactableObjectsLayer);

					if(collidersTouched.Length > 0){
						// Single-touch: only an interactable whose IsInteractable is true gets
						// OnTouchBegan, and CurrentSingleTouchID ties the selection to this
						// finger.
						if(!allowMultitouch)
						{
							Transform touchedTransform = null;
							currentInteractableSelected = GetIInteractableFromColliders(collidersTouched, ref touchedTransform);

							if (currentInteractableSelected != null)
							{

								if(currentInteractableSelected.IsInteractable)
								{
									//check if is interactable
                                zPosition = currentColliderTouched.transform.position.z;
									currentInteractableSelected.OnTouchBegan();
									CurrentSingleTouchID = touchStates[i].fingerId;
									isUsingTool = true;
								}
							}
						}
						else
						{

							Transform touchedTransform = null;
							currentInteractableSelected = GetIInteractableFromColliders(collidersTouched, ref touchedTransform);

							if (currentInteractableSelected != null)
							{

								if(currentInteractableSelected.IsInteractable)
								{
									touchPos.z = currentColliderTouched.transform.position.z;
									TouchInfo touchInfo = new TouchInfo(currentInteractableSelected, touchStates[i].fingerId, touchPos, currentColliderTouched, true);
									touchInfo.interactableTransform = touchedTransform;
									bool exists = false;

									// Duplicates are found by collider: a second finger on an
									// already tracked collider adds no entry, but the rest of this
									// branch still runs for it.
									for(int j = 0; j < currentTouches.Count; j++){
										if(touchInfo.touchCol.Equals(currentTouches[j].touchCol)){
											exists = true;
										}
									}

									if(!exists)
									{
										currentTouches.Add(touchInfo);
									}

									// With taking disabled and a Physicstouch on the hit
									// transform, OnTouchBegan is skipped and only the finger flag
									// is set.
									if(!allowToTakeObjects && touchInfo.interactableTransform.GetComponent<Physicstouch>() != null){
										touchInfo.interactableSelected = null;
										touchInfo.touchCol = null;
										touchInfo.interactableTransform = null;
										touchInfo.isUsingTouch = false;
										
										usingTouch[touchStates[i].fingerId] = true;


									}
									else
									{
										DesactivateInteractableOnScreenLimits desactivateScreenLimits = 
											ELLEDEX.Functions.ComponentUtility.GetComponentInAll<DesactivateInteractableOnScreenLimits>(touchInfo.interactableTransform);

										// Without a DesactivateInteractableOnScreenLimits
										// component the touch can always activate; otherwise
										// IsOutsideScope at the touch point decides.
										bool canActivate = 
											desactivateScreenLimits != null ? 
												!desactivateScreenLimits.IsOutsideScope(touchInfo.touchPos) 
												: 
												true;

										zPosition = currentColliderTouched.transform.position.z;
											// The finger is flagged even when activation is
											// refused, so its position is still tracked and its
											// end still removes the entry.
											usingTouch[touchStates[i].fingerId] = true;


										if(canActivate){
											touchInfo.isUsingTouch = true;
											isUsingTool = true;
											CurrentSingleTouchID = touchStates[i].fingerId;
											currentInteractableSelected.OnTouchBegan();

										}else{
											// Refused touches lose interactable and collider, so
											// no OnTouchEnded is sent when they end.
											touchInfo.interactableSelected = null;
											touchInfo.touchCol = null;
											touchInfo.isUsingTouch = false;
											touchInfo.interactableTransform = null;
										}
									}
								}
								else
								{
									// A hit whose interactable reports IsInteractable false
									// becomes a free touch, tracked by finger with no
									// interactable, and it takes over CurrentSingleTouchID.
									if(Singleton<DebugManager>.Instance != null){
										if(Singleton<DebugManager>.Instance.logDebugMessages)
										{
											if(collidersTouched != null && collidersTouched[0] != null){
												Debug.Log("touched something that is not interactable: " + collidersTouched[0].name + ". Creating a free touch.");
											}else{
												Debug.Log("touched something that is not interactable. Creating a free touch.");
											}
										}	
									}



									bool touchCreated = false;

									touchPos.z = currentColliderTouched.transform.position.z;
									TouchInfo touchInfo = new TouchInfo(null, touchStates[i].fingerId, touchPos, null, false);
									touchInfo.isUsingTouch = false;

									for(int j = 0; j < currentTouches.Count; j++){
										// TouchInfo does not override Equals, so this compares
										// references, and a freshly built instance matches no
										// stored entry.
										if(touchInfo.Equals(currentTouches[j])){
											touchCreated = true;
										}
									}

									if(!touchCreated) {
										currentTouches.Add(touchInfo);
									}

									usingTouch[touchStates[i].fingerId] = true;
									CurrentSingleTouchID = touchStates[i].fingerId;
								}

							}
						}
					}
					else
					{
						//not touch in any interactable object. Example: deselect or something.
						if(allowMultitouch)
						{
							// In multitouch mode, touches on empty space are tracked as free
							// touches so their end clears the finger flag; in single-touch mode
							// they are ignored.
							TouchInfo touchInfo = new TouchInfo(touchStates[i].fingerId, touchPos, false);
							bool exists = false;

							for(int j = 0; j < currentTouches.Count; j++){
								if(touchInfo.Equals(currentTouches[j])){
									exists = true;
								}
							}

							if(!exists){
								currentTouches.Add(touchInfo);
							}

							usingTouch[touchStates[i].fingerId] = true;
						}
					}

				}
			}
			else
			{

				// Only the finger that made the selection can end it; other fingers are ignored
				// while a tool is held.
				if(touchStates[i].fingerId == CurrentSingleTouchID){
					if(currentInteractableSelected != null){
						if(touchStates[i].phase == TouchPhase.Ended || touchStates[i].phase == TouchPhase.Canceled){
							// OnTouchEnded is sent only when CCTouchInfo returns an info with both
							// interactable and transform set; the selection is cleared either way.
							if(currentInteractableSelected != null && CCTouchInfo.GetCurrentInfo(currentInteractableSelected) != null
								&& CCTouchInfo.GetCurrentInfo(currentInteractableSelected).interactableSelected != null 
								&& CCTouchInfo.GetCurrentInfo(currentInteractableSelected).interactableTransform != null){
								currentInteractableSelected.OnTouchEnded();
							}

							CurrentSingleTouchID = -1;
							isUsingTool = false;
							currentInteractableSelected = null;
						}
					}
				}
			}

			// Runs on every frame the held finger is down, including the began frame; for example,
			// a collider at z=2 gives ActiveTouchPos (x, y, 2).
			if(!allowMultitouch && isUsingTool)
			{
				if(touchStates[i].fingerId == CurrentSingleTouchID && currentInteractableSelected != null){
					activeTouchPosition = Camera.main.ScreenToWorldPoint(touchStates[i].position);
					activeTouchPosition.z = zPosition;
				}
			}


			#endregion

			#region check if we have one or multiple touches

			// Runs for each finger after the began handling, so a touch that began this frame gets
			// its position in the same pass.
			if(allowMultitouch)
			{
				if(currentTouches.Count > 0){
					for(int j = 0; j < currentTouches.Count; j++){

						// Tracked entries are matched to this finger by fingerId, and the finger's
						// usingTouch flag must also be set.
						if(usingTouch[touchStates[i].fingerId] && currentTouches[j].touchID == touchStates[i].fingerId)
						{
							//check if the current touch info is the same as the array check position
							if(Camera.main != null){
								currentTouches[j].touchPos = Camera.main.ScreenToWorldPoint(touchStates[i].position);
							}
							currentTouches[j].touchPos.z = zPosition;

							//in this part we have to check if we have multiple touches to avoid errors
							if(touchStates.Length != currentTouches.Count && touchStates.Length < currentTouches.Count)
							{
								currentTouches.Remove(currentTouches[currentTouches.Count - 1]);

								lastAllowMultiTouch = allowMultitouch;

								return;
							}

							// On lift or cancel the interactable gets OnTouchEnded if it still has
							// a transform, then both the entry and the finger flag are cleared.
							if(touchStates[i].phase == TouchPhase.Ended || touchStates[i].phase == TouchPhase.Canceled)
							{
								if(currentTouches[j].interactableSelected != null && currentTouches[j].interactableTransform != null){
									currentTouches[j].interactableSelected.OnTouchEnded();
								}
								currentTouches.Remove(currentTouches[j]);
								usingTouch[touchStates[i].fingerId] = false;
							}

						}
					}
				}else{
					// With nothing tracked, any leftover single selection is cleared.
					CurrentSingleTouchID = -1;
					isUsingTool = false;
					currentInteractableSelected = null;
				}
			}

			#endregion

		}
		#endregion

		#region set the new last values to compare
		lastAllowMultiTouch = allowMultitouch;
		#endregion
	}

	void FixedUpdate()
	{
		// Single-touch: each physics step goes to the held interactable while CCTouchInfo reports
		// a transform for it.
		if(!allowMultitouch && currentInteractableSelected != null && CCTouchInfo.GetCurrentInfo(currentInteractableSelected).interactableTransform != null && isUsingTool)
		{
			currentInteractableSelected.OnTouchFixedUpdate();
		}

		// With a steady count of 2 entries, each active entry that has an interactable gets one
		// call per step; the first step after the count changes is skipped.
		if(allowMultitouch && currentTouches.Count > 0 && lastCurrentTouches == currentTouches.Count){
			for(int j = 0; j < currentTouches.Count; j++){
				if(currentTouches[j].interactableSelected != null && CCTouchInfo.GetCurrentInfo(currentTouches[j].interactableSelected).interactableTransform != null && currentTouches[j].isUsingTouch)
				{
					currentTouches[j].interactableSelected.OnTouchFixedUpdate();
				}
			}
		}

		lastCurrentTouches = currentTouches.Count;
	}

	#endregion

	#region Scenes Manager
	/// <summary>
	/// Clears only the finger flags; currentTouches and the single selection survive the load.
	/// </summary>
	void NewLevelLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadMode)
	{

		for(int i = 0; i < usingTouch.Length; i++){
			usingTouch[i] = false;
		}	
	}
	#endregion

	#region Useful Functions

	/// <summary>
	/// Sets only touchID; the other fields keep their defaults (null, zero vector, false).
	/// </summary>
	TouchInfo AssignTouchInfoToInteractable(int touchID)
	{
		TouchInfo tInfo = new TouchInfo(touchID);

		return tInfo;
	}

	/// <summary>
	/// Searches the collider's own object, then its parents, then its children, and logs whenever
	/// none of them carries an IInteractable.
	/// </summary>
	IInteractable GetIInteractableFromCollider(Collider2D colTouched)
	{
		IInteractable interactable = colTouched.GetComponent<IInteractable>();

		if(interactable == null)
		{
			interactable = colTouched.GetComponentInParent<IInteractable>();
			if(interactable == null){
				interactable = colTouched.GetComponentInChildren<IInteractable>();
			}
		}


		if(interactable == null){
			Debug.Log("Attention, added a touch for a not interactable object. Please check the layerMask to avoid unwanted collisions");
		}

		return interactable;
	}

	/// <summary>
	/// Returns the first IInteractable in collider order; with checkChildrenAndParent false, only
	/// each collider's own object is searched.
	/// </summary>
	IInteractable GetIInteractableFromColliders(Collider2D[] colTouched, bool checkChildrenAndParent = true)
	{
		IInteractable interactable = null;

		for(int i = 0; i < colTouched.Length; i++){

			interactable = colTouched[i].GetComponent<IInteractable>();

			if(interactable == null && checkChildrenAndParent)
			{
				interactable = colTouched[i].GetComponentInParent<IInteractable>();
				if(interactable == null){
					interactable = colTouched[i].GetComponentInChildren<IInteractable>();
				}
			}

			if(interactable != null){
				break;
			}
		}

		if(interactable == null){
			if(Singleton<DebugManager>.Instance != null){
				if(Singleton<DebugManager>.Instance.logDebugMessages){
					Debug.Log("interactable for the colliders touched is null");
				}
			}
		}

		return interactable;

	}

	/// <summary>
	/// Unlike the overload above, the loop passes over interactables whose IsInteractable is false,
	/// so a later interactable one wins; if none qualifies, the result is whatever the last
	/// collider yielded, possibly null. The ref transform is always the hit collider's own
	/// transform, not the object carrying the interactable, and is set to null only when no
	/// interactable is found.
	/// </summary>
	IInteractable GetIInteractableFromColliders(Collider2D[] colTouched, ref Transform interactableTransform, bool checkChildrenAndParent = true)
	{
		IInteractable interactable = null;

		for(int i = 0; i < colTouched.Length; i++){

			interactable = colTouched[i].GetComponent<IInteractable>();
			interactableTransform = colTouched[i].transform;

			if(interactable == null && checkChildrenAndParent)
			{
				interactable = colTouched[i].GetComponentInParent<IInteractable>();
				interactableTransform = colTouched[i].transform;
				if(interactable == null){
					interactable = colTouched[i].GetComponentInChildren<IInteractable>();
					interactableTransform = colTouched[i].transform;
				}
			}

			if(interactable != null && interactable.IsInteractable){
				break;
			}
		}

		if(interactable == null){
			interactableTransform = null;
			if(Singleton<DebugManager>.Instance != null){
				if(Singleton<DebugManager>.Instance.logDebugMessages){
					if(colTouched.Length >= 1){
						Debug.Log("interactable for the colliders touched is null: " + colTouched[0].name);
					}else{
						Debug.Log("interactable for the colliders touched is null");
					}
				}
			}
		}

		return interactable;

	}
	#endregion
}

[System.Serializable]
public class TouchInfo{
	public IInteractable interactableSelected;
	public Transform interactableTransform;


	public int touchID;
	public Vector3 touchPos;
	public Collider2D touchCol;
	public bool isUsingTouch;
	public bool isMovingCar;

	#region constructors
	public TouchInfo(){
		interactableSelected = null;
		// -1 marks no finger, matching the reset value of CurrentSingleTouchID.
		touchID = -1;
		touchPos = Vector3.zero;
		touchCol = null;
		isUsingTouch = false;
	}

	public TouchInfo(int touchID){
		this.touchID = touchID;
	}

	public TouchInfo(int touchID, Vector3 touchPos){
		this.touchID = touchID;
		this.touchPos = touchPos;
	}

	public TouchInfo(int touchID, Vector3 touchPos, bool isUsingTouch){
		this.touchID = touchID;
		this.touchPos = touchPos;
		this.isUsingTouch = isUsingTouch;
	}

	public TouchInfo(IInteractable interactable){
		this.interactableSelected = interactable;
	}

	public TouchInfo(IInteractable interactable, int touchID){
		this.interactableSelected = interactable;
		this.touchID = touchID;
	}

	public TouchInfo(IInteractable interactable, int touchID, Vector3 touchPos){
		this.interactableSelected = interactable;
		this.touchID = touchID;
		this.touchPos = touchPos;
	}

	/// <summary>
	/// Stores the interactable, id, position and collider and marks the touch active; Update clears
	/// isUsingTouch itself on paths that must stay inactive.
	/// </summary>
	public TouchInfo(IInteractable interactable, int touchID, Vector3 touchPos, Collider2D touchCol, bool isUsingTouch){
		this.interactableSelected = interactable;
		this.touchID = touchID;
		this.touchPos = touchPos;
		this.touchCol = touchCol;
		this.isUsingTouch = true;
	}
	#endregion

	#region
	/// <summary>
	/// Acts only on an active touch that has an interactable: it sends OnTouchEnded and drops the
	/// references, but interactableTransform is kept.
	/// </summary>
	public void ForceTouchEnd(){
		if(isUsingTouch && interactableSelected != null){
			isUsingTouch = false;
			interactableSelected.OnTouchEnded();
			interactableSelected = null;
			touchCol = null;
		}
	}

	/// <summary>
	/// As above, but OnTouchEnded is sent only when requested and CCTouchInfo reports both
	/// interactable and transform; the touch is deactivated either way.
	/// </summary>
	public void ForceTouchEnd(bool callOnTouchEnded){
		if(isUsingTouch && interactableSelected != null){
			isUsingTouch = false;

			if(callOnTouchEnded && interactableSelected != null 
				&& CCTouchInfo.GetCurrentInfo(interactableSelected) != null
				&& CCTouchInfo.GetCurrentInfo(interactableSelected).interactableSelected != null 
				&& CCTouchInfo.GetCurrentInfo(interactableSelected).interactableTransform != null)
			{
				interactableSelected.OnTouchEnded();
			}
			interactableSelected = null;
			touchCol = null;
		}
	}
	#endregion

}
