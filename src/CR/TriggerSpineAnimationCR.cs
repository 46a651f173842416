/*
 * Plays a one-shot Spine animation the first time a car enters this trigger, then loops an idle
 * animation. Until then the skeleton is held paused on the first frame of animationName. Leaving
 * the screen or disabling the object returns it to that paused state, so the animation can play
 * again. If a car is within 10 units when the scene starts, it goes straight to the idle loop.
 */
using UnityEngine;
using Spine.Unity;
using ELLEDEX;
using ELLEDEX.Functions;
using CR.Managers;

namespace CR {
    [RequireComponent(typeof(BoxCollider2D))]
	public class TriggerSpineAnimationCR : MonoBehaviour {
		public SkeletonAnimation spineAnimation;
        public string animationName;
        public string idleAnimationName;

        bool firstEntry = true;
        bool startDone = false;


        private BoxCollider2D buildingBoxCol;
		// Use this for initialization
		void Start () {
            // Made a trigger so the car passes through and only OnTriggerEnter2D reacts.
            GetComponent<BoxCollider2D>().isTrigger = true;
             if (!spineAnimation)
                 spineAnimation = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<SkeletonAnimation>(gameObject);
             spineAnimation.timeScale = 1;
			buildingBoxCol =spineAnimation.GetComponent<BoxCollider2D>();




            // When the one-shot finishes, track 0 switches to the looping idle animation.
            spineAnimation.state.Complete += delegate
            {
                spineAnimation.state.SetAnimation(0, idleAnimationName, true);
            };

            OnExitScreen();

            startDone = true;


            // Needs DataRoadworks.GetCar to return a car at start.
            if (Mathf.Abs(DataRoadworks.GetCar().transform.position.x - transform.position.x) < 10) {
               spineAnimation.timeScale = 1;
                spineAnimation.state.SetAnimation(0, idleAnimationName, true);
                firstEntry = false;
            }
		}

		void Update() {
			if (!firstEntry) {
                // The screen test uses the skeleton's own BoxCollider2D; without one, leaving the
                // screen never resets the animation.
                if(buildingBoxCol != null)
				if (!ScreenInfo.IsInsideScreen (transform, buildingBoxCol.bounds)) {
					OnExitScreen ();
				}
			}
		}

        void OnDisable() {
            OnExitScreen();
        }

        void OnTriggerEnter2D (Collider2D other) {
            if (startDone && firstEntry) {			
                if (ELLEDEX.Functions.ComponentUtility.GetComponentInAll<WheelJointCarMovement>(other.gameObject)) {
                    spineAnimation.timeScale = 1;
                    // timeScale 1 resumes the animation paused in OnExitScreen, so it plays from
                    // its first frame.
                    firstEntry = false;
                }
            }
		}


		void OnExitScreen() {
            firstEntry = true;
            spineAnimation.AnimationState.ClearTracks();
            // trackTime 0 together with timeScale 0 freezes the skeleton on the animation's first
            // frame.
            spineAnimation.state.SetAnimation(0, animationName, false).trackTime = 0;
            spineAnimation.timeScale = 0;
		}
	}
}
