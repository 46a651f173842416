/*
 * Makes a physics object that the player can pick up and drag by touch. It stays frozen until the
 * camera first sees it, then simulates and offers itself for touch assignment. While it is held, a
 * TargetJoint2D pulls it toward the touch point; on release the spring is dropped and the throw
 * speed is capped. Hits on the car or the ground play throttled sounds and can push the object
 * away or move it to a non-colliding layer. The object destroys itself once it is far from the
 * car.
 */
using UnityEngine;
using System.Collections.Generic;
using ELLEDEX;
using MM.Audio;
using ELLEDEX.Functions;

namespace CR {
	using Managers;
	using Interfaces;


	public class Physicstouch : MonoBehaviour, IInteractable {
		[Header("Touch Values")]
		public Renderer rend;
		public float touchObjectDist = 1.2f; 
		public bool throughCarAfterCol;
		public float throughCarAfterColTimer = 1f;
		public bool repulseOnCol;
		public bool desapearAfterUsage;
		public bool hasBeenActivated;

		[Header("Animations")]
		public bool hasAnimation;
		public string idleAnimationName;
		public string touchAnimationName;

		[Header("Sounds")]
		public string[] onGroundTouchSound = new string[0];
		public string[] onCarTouchSound = new string[0];


		bool isInteractable = true;
		/// <summary>
		/// Cleared by the first collision of any kind, so that collision never plays the ground
		/// sound.
		/// </summary>
		bool firstSecondsAfterEnteringScreen = true;

		WheelJointCarMovement carScript;
		TargetJoint2D spring;

		Rigidbody2D rigidbodyComp;
		Vector3 startScale;

		DesactivateInteractableOnScreenLimits des;

		/// <summary>
		/// True from an accepted touch start until its end; it blocks new touches and ground
		/// sounds.
		/// </summary>
		bool isLifted;

		/// <summary>
		/// Both become true the first time the object is seen and then stay true, because onScreen
		/// is only recomputed while simulation is off.
		/// </summary>
		bool objectStarted;
		bool onScreen;

		/// <summary>
		/// Seconds since the last ground or car sound; repeats need 0.8 s and 0.5 s.
		/// </summary>
		float groundSoundTimer;
		float carSoundTimer;

		#region IInteractable variables and methods
		public bool IsInteractable {
			get {
				return isInteractable;
			}
			set {
				isInteractable = value;
			}
		}
		#endregion

		/// <summary>
		/// Pins the spring target at the spawn point and turns simulation off, so the object hangs
		/// still until FixedUpdate sees it on screen.
		/// </summary>
		void Awake () 
		{
			spring = transform.GetComponent <TargetJoint2D>();
			rigidbodyComp = transform.GetComponent <Rigidbody2D>();
			des = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<DesactivateInteractableOnScreenLimits>(transform);
			rend = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<Renderer>(transform);

            if (spring)
				spring.target = transform.position;
			startScale = transform.localScale;

		    rigidbodyComp.simulated = false;
		}


		void Start () 
		{
			// Falls back to the car followed by the camera when DataRoadworks returns none.
			carScript = DataRoadworks.GetCar ();
			if (carScript == null && Camera.main.GetComponent<FollowCameraCR> () != null && Camera.main.GetComponent<FollowCameraCR> ().target != null) {
				carScript = Camera.main.GetComponent<FollowCameraCR> ().target.GetComponent<WheelJointCarMovement> ();
			}

			SoundManager.LoadSounds (onCarTouchSound);
			SoundManager.LoadSounds (onGroundTouchSound);

			// If no "PhysicTouches" object is found after the 0.5 s delay, reading .transform
			// throws and the catch leaves the object unparented.
			Invoke ("SetParent", 0.5f);
		}


		/// <summary>
		/// Repeats the Awake setup, so a re-enabled object is frozen until it is seen again. Its
		/// sound timers restart at zero.
		/// </summary>
		void OnEnable () 
		{
			if (Camera.main.GetComponent<FollowCameraCR> () != null && Camera.main.GetComponent<FollowCameraCR> ().target != null) {
				carScript = Camera.main.GetComponent<FollowCameraCR> ().target.GetComponent<WheelJointCarMovement> ();
			}

			spring = transform.GetComponent <TargetJoint2D>();
			rigidbodyComp = transform.GetComponent <Rigidbody2D>();

			if (spring)
				spring.target = transform.position;
			startScale = transform.localScale;

		    rigidbodyComp.simulated = false;

			groundSoundTimer = 0f;
			carSoundTimer = 0f;
		}


		void FixedUpdate () 
		{
			// Nothing runs without a TouchManagerCR, including activation.
			if (TouchManagerCR.Instance == null)
				return;

			if (rigidbodyComp.simulated) {
				// Time.deltaTime gives the fixed step here. Values past 3000 are reset to 0.2,
				// below both sound thresholds, so a sound can be held back briefly after the
				// reset.
				groundSoundTimer += Time.deltaTime;
				if (groundSoundTimer > 3000) {
					groundSoundTimer = 0.2f;
				}
				
				carSoundTimer += Time.deltaTime;
				if (carSoundTimer > 3000) {
					carSoundTimer = 0.2f;
				}
			}

			// Until a car is known, the rest is skipped and the object cannot activate.
			if (carScript == null) {
				if (DataRoadworks.Instance != null && DataRoadworks.Instance.selectedCar != null) {
					carScript = DataRoadworks.GetCar ();
				} else
					return;
				
			}

		    if (!rigidbodyComp.simulated)
		    {
		        var viewPos = Camera.main.WorldToViewportPoint(transform.position);
		        // Viewport coordinates run from 0 to 1 across the view; the 0.1 margin means a
		        // point at x = 1.05 already counts as on screen.
		        onScreen = viewPos.x > -0.1f && viewPos.x < 1.1f && viewPos.y > -0.1f && viewPos.y < 1.1f;

		        if (onScreen)
		        {
		            objectStarted = true;
		            rigidbodyComp.simulated = true;

		            hasBeenActivated = true;
		        }
		    }


            if (!isLifted && isInteractable && onScreen && TouchManagerCR.Instance.allowToTakeObjects)
            {
                // Each fixed step while the object is free and visible, it offers itself to
                // CCTouchInfo with touchObjectDist as the pick distance.
                CCTouchInfo.AssignTouchAccordingToDistance(transform, touchObjectDist, true);
			}

            if (carScript != null && rigidbodyComp.simulated && objectStarted)
            {
                // An object more than 80 world units to the left or right of the car is removed,
                // and any touch on it is ended first.
                if (Mathf.Abs(transform.position.x - carScript.transform.position.x) > 80) {
					if (CCTouchInfo.GetCurrentTouchInfo (transform) != null) {
						CCTouchInfo.GetCurrentTouchInfo (transform).ForceTouchEnd ();
					}
					Destroy (gameObject);
				}
			}

			// If taking objects is turned off during a drag, the touch is ended and handed to the
			// car's IInteractable.
			if (!TouchManagerCR.Instance.allowToTakeObjects) {
				if (isLifted) {
					CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd(true);
					if (carScript != null) {
						CCTouchInfo.AssignTouchToNewInteractable (transform, carScript.GetComponent<IInteractable> ());
					}
					isLifted = false;
				}
			}
        }
		

		void OnCollisionEnter2D (Collision2D collision) {
			// A layer 11 hit plays a car sound at most every 0.5 s, then changes layer: at once
			// when the car is airborne, otherwise after throughCarAfterColTimer seconds.
			if (throughCarAfterCol && collision.gameObject.layer == 11) {
					if (carSoundTimer > 0.5f) {
						SoundManager.PlayRandomSound (onCarTouchSound, false);
						carSoundTimer = 0;
					}

					WheelJointCarMovement iScript = collision.collider.gameObject.transform.root.GetComponent<WheelJointCarMovement> (); 
					if (iScript != null && !iScript.isGrounded) {
						DisableCollisions ();
					} else {
						Invoke ("DisableCollisions", throughCarAfterColTimer);
					}
			} else {
				// Any other collision plays a ground sound only on layer 8, when not held, not on
				// the first collision, at least 0.8 s after the last one, and with the renderer on
				// screen.
				if (!isLifted && !firstSecondsAfterEnteringScreen && collision.gameObject.layer == 8 && groundSoundTimer > 0.8f) {
					if (ScreenInfo.IsInsideScreen (transform, rend.bounds)) {
						SoundManager.PlayRandomSound (onGroundTouchSound, false);
						groundSoundTimer = 0;
					}				
				}
			}


			// Repulsion happens once: a spin impulse of 30 and a push of 20 along the car's
			// moveDir with 15 upward, after which the flag is cleared.
			if (repulseOnCol) {		
				if (collision.gameObject.layer == 11) {		
					rigidbodyComp.AddTorque (30, ForceMode2D.Impulse);
					rigidbodyComp.AddForce (new Vector2 (20 * carScript.moveDir, 15), ForceMode2D.Impulse);
					repulseOnCol = false;
				}			
			}
			firstSecondsAfterEnteringScreen = false;	
		}


		void OnTriggerEnter2D (Collider2D collider) 
		{
			// Entering any object that carries a CarEventTrigger ends the current touch and takes
			// the object out of play.
			if (ELLEDEX.Functions.ComponentUtility.GetComponentInAll<CarEventTrigger>(collider.gameObject) != null) {
				if (CCTouchInfo.GetCurrentTouchInfo(transform) != null) {
					CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd(true);
				}
				MakeDisappearFromScreen ();			
			}
		}


        #region IInteractable touch methods

		public void OnTouchBegan()
		{
			// Returns without claiming the touch when the object is already held, is disabled, or
			// the touch falls outside the allowed screen band.
			if (isLifted || !isInteractable)
				return;

			if (des != null && des.IsOutsideScope(CCTouchInfo.GetCurrentTouchPosition(transform))) {
				return;
			}
            
			// The Contains check keeps duplicates out of objectsTaken.
			if (!TouchManagerCR.Instance.objectsTaken.Contains(this)) {
				TouchManagerCR.Instance.objectsTaken.Add (this);
			}
			isLifted = true;

			// The held object moves to layer 19 and stays there after release, because nothing
			// here restores the layer.
			DisableCollisions ();

			// Starting the target at the current position avoids a jump; OnTouchFixedUpdate then
			// moves it with the touch.
			if (spring) {
				spring.target = transform.position;
				spring.enabled = true;
			}

			if (!Tween.HasTweenOfType (transform.gameObject, TweenAction.SCALE)) {
				float scaleTime = .1f;
				// Squash feedback: with startScale (1,1,1) and 0.25 drawn, x and y shrink to 0.75
				// over 0.1 s and ping-pong back once. An existing scale tween skips this.
				float substractScalePorcent = Random.Range (0.2f, 0.3f);		
                
                Tween.Launch (LeanTween.scale (transform.gameObject, new Vector3 (startScale.x - substractScalePorcent, startScale.y - substractScalePorcent, startScale.z), scaleTime).setEase(LeanTweenType.easeInOutCubic).setLoopPingPong(1), null);
            }
        }


        public void OnTouchFixedUpdate()
		{
			// Returns early when the object or its spring no longer exists.
			if (transform == null || spring == null)
				return;

			if (!TouchManagerCR.Instance.allowToTakeObjects) {
				CCTouchInfo.GetCurrentTouchInfo(transform).ForceTouchEnd(true);
				if (carScript != null) {
					CCTouchInfo.AssignTouchToNewInteractable (transform, carScript.GetComponent<IInteractable>());
				}
				return;
			}

            if (isLifted) {			
				// The joint pulls the body toward the current touch position on every physics
				// step.
				spring.target = CCTouchInfo.GetCurrentTouchPosition(transform);
			}
		}


		public void OnTouchEnded()
		{
			if (isLifted) {							
				spring.enabled = false;
				// Caps the release speed at 40 and keeps its direction.
				rigidbodyComp.velocity = Vector3.ClampMagnitude (rigidbodyComp.velocity, 40);

				isLifted = false;

				if (TouchManagerCR.Instance.objectsTaken.Contains (this)) {
					TouchManagerCR.Instance.objectsTaken.Remove (this);
				}
			}
		}
        #endregion


		/// <summary>
		/// With collisions off, the collider disabled and gravity scale set to 2, the object falls
		/// and can no longer be touched.
		/// </summary>
		public void MakeDisappearFromScreen() {
			DisableCollisions ();
			isInteractable = false;
			transform.GetComponent<Collider2D> ().enabled = false;
			rigidbodyComp.gravityScale = 2;
		}


		void DisableCollisions() {			
			// Sets layer 19 without storing the previous layer.
			gameObject.layer = 19;			
		}

		void SetParent() {
			try {
				transform.parent = GameObject.Find ("PhysicTouches").transform;
			} catch {
				transform.parent = null;
			}
		}
	}
}
