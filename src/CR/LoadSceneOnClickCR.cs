/*
 * Turns a collider-backed object into a tap button that either opens the full-version panel or
 * loads another scene. Touch begin freezes car movement and pauses the beep tween. Touch end
 * checks whether the release point still hits this collider. If it does, a sound plays and the
 * code branches on checkInapForPopup; if not, the tween resumes and car movement is restored. The
 * collider is registered with BlockingCanvasRoadworksManager on Start and removed on destroy, and
 * that manager decides when registered colliders are blocked; before a scene load, the car and
 * camera return positions are stored in DataRoadworks.Instance.
 */
using System;
using UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.UI;
using CR.Managers;
using ELLEDEX.Functions;
using ItemsData;
using LitJson;
using ELLEDEX;
using UnityEngine.SceneManagement;
using CR.Interfaces;
using CR;
using MM.Localizer;

namespace CR
{
	#region LoadSceneOnClickCR
	public class LoadSceneOnClickCR : MonoBehaviour, CR.Interfaces.IInteractable, ISoundLoader 
	{
		[Header("Main Variables")]
		public Collider2D col2D;
		/// <summary>
		/// When set, its position becomes the car's return point; when null, LoadLevel gets true as
		/// its second argument.
		/// </summary>
		public Transform CarlComebackPos;
		public string sceneNameToLoad;

		public bool checkInapForPopup;
		public bool goesToMinigame = true;

		public LogEventCallback callbackEventsType;
		public bool setPopupScreen;
		

		[Header("Touch Tween")]
		public BeepScale beepScale;
		public bool makeBeepScaleStop;

		[Header("Firebase")]
		public string firebaseScreenToLoadName = "road";
		public ScreenTypeRoadworks firebaseScreenToLoadType = ScreenTypeRoadworks.Game;
		public string popupScreenName = "secondMenu";

		public float scaleTime = 0.2f;
		public float multiplyTargetScale = 1.3f;

		[Header("Sound")]
		public string loadSceneSound = "Test";

		#region IInteractable implementation

		private bool isInteractable = true;

		/// <summary>
		/// Cleared by the first successful tap, so later taps don't start another load and the beep
		/// tween is no longer resumed.
		/// </summary>
		private bool firstClick = true;
		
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

		#endregion

		// Use this for initialization
		void Start () 
		{
			if(col2D == null)
			{
				// With no collider assigned in the inspector, one is looked up through
				// ComponentUtility.
				col2D = ComponentUtility.GetComponentInAll<Collider2D>(transform);
			}

			BlockingCanvasRoadworksManager.AddColToBlock(col2D);

			IsInteractable = true;
		}

		void OnDestroy()
		{
			if(col2D != null)
			{
				BlockingCanvasRoadworksManager.RemoveColToBlock(col2D);
			}

			if(CCTouchInfo.GetCurrentTouchInfo(transform) != null)
			{
				CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd();
			}

			if(ELLEDEX.UIManager.GetFullVersionTools != null)
			{
				// Removes the handler added when the panel was opened, so closing the panel
				// doesn't call into this destroyed component.
				ELLEDEX.UIManager.GetFullVersionTools.onPanelClosedCallback -= AllowCarlMovement;
			}
		}

		#region IInteractable implementation
		public void OnTouchBegan()
		{
			if(!IsInteractable)
			{
				return;
			}

			// When the manager reports colliders blocked and this collider is in its list, the
			// touch is ended at once and nothing is frozen or paused.
			if(!BlockingCanvasRoadworksManager.ColliderIsAllowed())
			{
				for(int i = 0; i < BlockingCanvasRoadworksManager.Instance.colsToBlock.Count; ++i)
				{
					if(BlockingCanvasRoadworksManager.Instance.colsToBlock[i].Equals(col2D))
					{
						CCTouchInfo.ForceTouchEnd(transform);
						return;
					}
				}
			}
			
			CCTouchInfo.GetCurrentTouchInfo(transform).isUsingTouch = true;

			/// THIS IS TO PREVENT DRAGGING THE NPC WHILE TAPPING THE INTERACTABLES, ELSE THE PLAYER WILL BE STUCK WITH A POPUP OR SMTHING
			if(DataRoadworks.Instance != null && DataRoadworks.Instance.selectedCar != null)
			{
				if(DataRoadworks.GetCar().GetComponentInChildren<MoveCarInput>() != null)
				{
					DataRoadworks.GetCar().GetComponentInChildren<MoveCarInput>().allowCarMovement = false;  
				}
			}
			else if(FindObjectOfType<WheelJointCarMovement>() != null && FindObjectOfType<WheelJointCarMovement>().GetComponentInChildren<MoveCarInput>() != null)
			{
				FindObjectOfType<WheelJointCarMovement>().GetComponentInChildren<MoveCarInput>().allowCarMovement = false;
			}

			// Only scene-loading buttons pause their pulse; popup buttons keep pulsing while held.
			if(!checkInapForPopup && beepScale && beepScale.theTween != null)
			{
				beepScale.theTween.pause();
			}

		}

		public void OnTouchFixedUpdate()
		{
			
		}

		public void OnTouchEnded()
		{
			if(!IsInteractable || transform == null)
			{
				return;
			}

			// A blocked release resumes the pulse (until the first successful tap) and re-enables
			// car movement, then stops without handling the tap.
			if(!BlockingCanvasRoadworksManager.ColliderIsAllowed())
			{
				for(int i = 0; i < BlockingCanvasRoadworksManager.Instance.colsToBlock.Count; ++i)
				{
					//return if the collider isnt allowed because it is below the blocker
					if(BlockingCanvasRoadworksManager.Instance.colsToBlock[i].Equals(col2D))
					{
						if(beepScale != null && firstClick && beepScale.theTween != null)
						{
							beepScale.theTween.resume();
						}
						AllowCarlMovement();
						return;
					}
				}
			}

			// The tap counts only if the release point still overlaps this collider, so dragging
			// off the button cancels it.
			Vector3 point = CCTouchInfo.GetCurrentTouchPosition(transform);
			
			Collider2D [] hitColliders = Physics2D.OverlapPointAll(point);
			
			bool clicked = false;
			
			for(int i = 0; i < hitColliders.Length; ++i)
			{
				if(hitColliders[i].Equals(col2D))
				{
					clicked = true;
					break;
				}
			}
			
			// A tap made while ScenesManager is fading is treated like a miss: the else branch
			// resumes the tween and restores movement.
			if(clicked && !ScenesManager.Instance.IsFading) 
			{

				ELLEDEX.SoundManager.PlaySound(loadSceneSound);

				if(checkInapForPopup)
				{
					if(ELLEDEX.UIManager.GetFullVersionTools != null)
					{
						

						// Movement stays frozen while the panel is open; AllowCarlMovement,
						// registered below as the close callback, turns it back on.
						if(DataRoadworks.GetCar() != null) DataRoadworks.GetCar().carMove.allowCarMovement = false;

						Debug.Log("tring to open Get Full Version Panel");
						ELLEDEX.UIManager.GetFullVersionTools.Open(false, ELLEDEX.UIManager.CanvasTween.fromBottom, -3000);

						FirebaseAnalytics.LogEvent("click_getFullVersion_roadScene_open");

						GaManagerRoadworks.LogGoogleAnalytics("click_getFullVersion_roadScene_open");

						ELLEDEX.UIManager.GetFullVersionTools.onPanelClosedCallback += AllowCarlMovement;

					}
					else
					{
						// With no panel there is nothing to wait for, so movement is restored at
						// once.
						Debug.Log("tring to open Get Full Version Panel failed because it doesnt exist");
						Debug.Log("no canvas to show");

						//allow car movement
						if(DataRoadworks.Instance != null && DataRoadworks.Instance.selectedCar != null)
						{
							if(DataRoadworks.GetCar().carMove != null)
							{
								DataRoadworks.GetCar().carMove.allowCarMovement = true;
							}
						}
						else if(FindObjectOfType<WheelJointCarMovement>() != null &&
							FindObjectOfType<WheelJointCarMovement>().GetComponentInChildren<MoveCarInput>() != null)
						{
							FindObjectOfType<WheelJointCarMovement>().GetComponentInChildren<MoveCarInput>().allowCarMovement = true;
						}
					}
				}
				//checkInapForPopup == false
				else
				{
					if(firstClick)
					{
						firstClick = false;

						if(beepScale)
						{
							// Swaps the idle pulse for one ping-pong scale to multiplyTargetScale
							// and back over scaleTime; with the defaults that is 1.3 times the
							// current scale in 0.2 s.
							beepScale.CancelTween();

							ELLEDEX.Tween.Launch(LeanTween.scale(beepScale.gameObject, 
															beepScale.transform.localScale*multiplyTargetScale,
															scaleTime)
												.setEaseInOutSine().setLoopPingPong(1));
						}

						GaManagerRoadworks.SetCurrentScreen(firebaseScreenToLoadName, firebaseScreenToLoadType);

						if(setPopupScreen)
						{
							FirebaseAnalytics.currentFirebaseScreen = popupScreenName;
						}

						if(DataRoadworks.Instance != null)
						{
							// Keeps a copy of the current disguise ID in disguiseIDtmp before
							// leaving the scene.
							DataRoadworks.Instance.disguiseIDtmp = DataRoadworks.Instance.disguiseID;
						}

						if(goesToMinigame && DataRoadworks.Instance != null)
						{
							DataRoadworks.Instance.firstEnteredMinigame = true;
						}
						
						FollowCameraCR theCamera = FindObjectOfType<FollowCameraCR>();
						
						if(theCamera && theCamera.carScript)
						{
							// The return point takes x from CarlComebackPos, y one unit above the
							// car's current y, and z from the selected car; the camera keeps its
							// own y and z and takes the car's new x.
							if(CarlComebackPos && DataRoadworks.Instance != null)
							{
								DataRoadworks.Instance.carPos = CarlComebackPos.position;
								DataRoadworks.Instance.carPos.y = DataRoadworks.GetCar().transform.position.y + 1f;
								DataRoadworks.Instance.carPos.z = DataRoadworks.Instance.selectedCar.transform.position.z;
								DataRoadworks.Instance.cameraPos = theCamera.transform.position;
								DataRoadworks.Instance.cameraPos.x = DataRoadworks.Instance.carPos.x;
							}

							
							
							
							// With a follow camera that has a car, the camera runs the load;
							// otherwise ScenesManager fades and loads directly.
							theCamera.LoadLevel(sceneNameToLoad, CarlComebackPos == null);
						}
						else
						{
							ScenesManager.Instance.FadeAndLoadScene(sceneNameToLoad);
						}
					}
				}
			}
			else
			{
				// A missed tap undoes what touch begin did: it resumes the pulse and re-enables
				// car movement.
				if(beepScale != null && firstClick && beepScale.theTween != null)
				{
					beepScale.theTween.resume();
				}

				//allow car movement
				if(DataRoadworks.Instance != null && DataRoadworks.Instance.selectedCar != null)
				{
					if(DataRoadworks.Instance.selectedCar.GetComponentInChildren<MoveCarInput>() != null)
					{
						DataRoadworks.Instance.selectedCar.GetComponentInChildren<MoveCarInput>().allowCarMovement = true;
					}
				}
				else if(FindObjectOfType<WheelJointCarMovement>() != null &&
					FindObjectOfType<WheelJointCarMovement>().GetComponentInChildren<MoveCarInput>() != null)
				{
					FindObjectOfType<WheelJointCarMovement>().GetComponentInChildren<MoveCarInput>().allowCarMovement = true;
				}

			}
		}
		#endregion

		/// <summary>
		/// Used as the panel-closed callback and after a blocked release; it does nothing when no
		/// car is found.
		/// </summary>
		void AllowCarlMovement()
		{
			if(DataRoadworks.GetCar() != null)
			{
				DataRoadworks.GetCar().carMove.allowCarMovement = true;
			}
		}

		#region ISoundLoader Implementation

		/// <summary>
		/// Loads only loadSceneSound; UnloadSounds does nothing and KeepSounds returns true.
		/// </summary>
		public void LoadSounds()
		{
			ELLEDEX.SoundManager.LoadSound(loadSceneSound);
		}

		public void UnloadSounds()
		{
			
		}

		public bool KeepSounds()
		{
			return true;
		}

		#endregion
	}
	#endregion
}
