/*
 * Turns a 2D collider into a touch button that loads a scene. When a touch begins, it freezes the
 * player's car input and squashes the BeepScale feedback. When the touch ends, it either loads the
 * scene or restores the car and the feedback. A load happens only when the touch ends over col2D,
 * it is the first accepted click, no scene fade is running, and no CanvasSceneInfo blocks the
 * collider. If a FollowCamera with a car exists, the load goes through it after saving return
 * positions for the car and camera; otherwise CCScenesManager fades and loads directly.
 */
using EvraLio;
using EvraLio.Functions;
using EvraLio.Interfaces;
using UnityEngine;
using ELLEDEX;

public class LoadSceneOnClick : MonoBehaviour, IInteractable
{
	[Header("Main Variables")]
	public Collider2D col2D;

	/// <summary>
	/// Optional; when set, the car and camera return positions are saved from it before loading.
	/// </summary>
	public Transform CarlComebackPos;
    public string sceneNameToLoad;

	public LogEventCallback callbackEventsType;

	[Header("Touch Tween")]
	public BeepScale beepScale;

	public bool makeBeepScaleStop;

	public bool goesToMinigame = true;

	[Header("Firebase")]
	public string firebaseScreenToLoadName = "road";

	public ScreenType firebaseScreenToLoadType = ScreenType.Game;

    public float scaleTime = 0.2f;

    public float multiplyTargetScale = 1.3f;

    [Header("Sound")]
	public string loadSceneSound = "Test";
    /// <summary>
    /// Checked first by both touch handlers; Start sets it to true again.
    /// </summary>
    bool isInteractable = true;

	/// <summary>
	/// Cleared on the first accepted click, so touches during the transition cannot start a second
	/// load.
	/// </summary>
	bool firstClick = true;

	public bool IsInteractable
    {
        get
        {
            return this.isInteractable;
        }
        set
        {
            this.isInteractable = value;
        }
    }

    void Start ()
    {
        SoundManager.LoadSound(loadSceneSound);

        if (col2D == null)
        {
            // Used when no collider was assigned in the inspector.
            col2D = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<Collider2D>(this.transform);
        }
        IsInteractable = true;
    }

    void OnDestroy()
    {
        // Ends any touch still tracked on this transform so that it does not outlive the button.
        if (CCTouchInfo.GetCurrentTouchInfo(transform) != null)
        { 
            CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd(false);
        }
    }

    public void OnTouchBegan()
    {
        if (!IsInteractable) { return; }

        CCTouchInfo.GetCurrentTouchInfo(transform).isUsingTouch = true;

        // The car comes from SaveParams when one is selected, otherwise from a scene search; its
        // input is switched off so the press does not also drive it.
        if (SaveParams.Instance != null && SaveParams.Instance.selectedCar != null )
        {
            if (SaveParams.GetCar().GetComponentInChildren<MoveCarInput>() != null)
            {
                SaveParams.GetCar().GetComponentInChildren<MoveCarInput>().allowCarMovement = false;
            }
        }
        else
        {
            WheelJointCarMovement carMovement = FindObjectOfType<WheelJointCarMovement>();
            if (carMovement != null && carMovement.GetComponentInChildren<MoveCarInput>() != null)
            {
                carMovement.GetComponentInChildren<MoveCarInput>().allowCarMovement = false;
            }
        }

        // Makes sure the scene manager exists before OnTouchEnded reads its isFading flag.
        if (CCScenesManager.Instance == null)
        {
            CCScenesManager.Init();
        }



        if (beepScale)
        {
            // Stops the idle beep, then plays the press feedback: shrink to 90% of the resting
            // scale over 0.2 s, then back.
            beepScale.CancelTween();
            CCTween.Launch(LeanTween.scale(beepScale.gameObject, beepScale.startingScale * 0.9f, 0.2f).setEaseInSine(), () => {
                CCTween.Launch(LeanTween.scale(beepScale.gameObject, beepScale.startingScale, 0.2f).setEaseOutSine());
            });
        }
    }

    public void OnTouchFixedUpdate()
    {
        
    }

    public void OnTouchEnded()
    {
        if (!IsInteractable) { return; }
        if (this.transform == null) { return; }

        // A CanvasSceneInfo can block this button: if col2D is listed in collidersToBlock and
        // ColliderIsAllowed returns false, car input is restored and nothing loads.
        CanvasSceneInfo canvasBlockInfo = FindObjectOfType<CanvasSceneInfo>();
        if (canvasBlockInfo != null)
        {
            for (int i = 0; i < canvasBlockInfo.collidersToBlock.Length; i++)
            {
                if (canvasBlockInfo.collidersToBlock[i].Equals(col2D))
                {
                    if (!canvasBlockInfo.ColliderIsAllowed())
                    {
                        WheelJointCarMovement car = SaveParams.GetCar() != null ? SaveParams.GetCar() : FindObjectOfType<WheelJointCarMovement>();
                        if (car != null && car.GetComponentInChildren<MoveCarInput>() != null)
                        {
                            car.GetComponentInChildren<MoveCarInput>().allowCarMovement = true;
                        }
                        return;
                    }
                }
            }
        }

        // Checks that the finger is still over this button on release; releasing elsewhere goes to
        // the cancel branch below.
        Vector3 touchPos = CCTouchInfo.GetCurrentTouchPosition(transform, false);
		Collider2D hitTouch = Physics2D.OverlapPoint(touchPos);
		if (col2D == hitTouch && firstClick && !Singleton<CCScenesManager>.Instance.isFading)
		{
			FirebaseManager.SetCurrentScreen(firebaseScreenToLoadName, firebaseScreenToLoadType);
			firstClick = false;

            if (goesToMinigame && SaveParams.Instance != null)
            {
                SaveParams.Instance.firstEnteredMinigame = true;
            }

			if (beepScale)
			{
				// With the defaults, the button grows to 1.3 times its current scale over 0.2 s
				// and returns once.
				CCTween.Launch(LeanTween.scale(beepScale.gameObject, beepScale.transform.localScale * multiplyTargetScale, scaleTime).setEaseInOutSine().setLoopPingPong(1));
			}

			FollowCamera followCamera = FindObjectOfType<FollowCamera>();
			if (followCamera && followCamera.carScript)
			{
				// comeback position
				if (CarlComebackPos && SaveParams.Instance != null && SaveParams.Instance.selectedCar != null)
				{
                    // x comes from CarlComebackPos, y is one unit above the car, z keeps the car's
                    // z, and the camera is centred on that x; for example, a return point at x=40
                    // with the car at y=2 gives carPos (40, 3, carZ).
                    SaveParams.Instance.carPos = CarlComebackPos.position;
                    SaveParams.Instance.carPos.y = SaveParams.GetCar().transform.position.y + 1f;
                    SaveParams.Instance.carPos.z = SaveParams.Instance.selectedCar.transform.position.z;
                    SaveParams.Instance.cameraPos = followCamera.transform.position;
                    SaveParams.Instance.cameraPos.x = SaveParams.Instance.carPos.x;
                }

                if (goesToMinigame && SaveParams.Instance != null)
                {
                    CCScenesManager.AfterSceneLoad += null;
                }

                SoundManager.PlaySound(loadSceneSound);
                followCamera.LoadLevel(sceneNameToLoad, CarlComebackPos == null);
            }
			else
			{
				SoundManager.PlaySound(loadSceneSound);
				Singleton<CCScenesManager>.Instance.FadeAndLoadScene(sceneNameToLoad);
			}
		}
		else
		{
			// Cancel path: return the button to its resting scale, restart the idle beep, and give
			// driving control back to the car.
			if (beepScale != null)
			{
				CCTween.Launch(LeanTween.scale(beepScale.gameObject, beepScale.startingScale, 0.2f).setEaseInOutSine(), () => {
					beepScale.Tween();
				});
			}

            if (SaveParams.Instance != null && SaveParams.Instance.selectedCar != null )
            {
                if (SaveParams.Instance.selectedCar.GetComponentInChildren<MoveCarInput>() != null)
                {
                    SaveParams.Instance.selectedCar.GetComponentInChildren<MoveCarInput>().allowCarMovement = true;
                }
            }
            else
            {
                if (FindObjectOfType<WheelJointCarMovement>() != null && FindObjectOfType<WheelJointCarMovement>().GetComponentInChildren<MoveCarInput>() != null)
                {
                    FindObjectOfType<WheelJointCarMovement>().GetComponentInChildren<MoveCarInput>().allowCarMovement = true;
                }
              }

		}
    }

}
