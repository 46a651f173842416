/*
 * Plays a random sound from soundNames when a matching contact collides, either only the first
 * time or with at least 0.75 s between sounds.
 */
using UnityEngine;
using ELLEDEX;
using CR.Managers;
namespace CR {
	public class PlaySoundOnContactWithCar : MonoBehaviour {
		public bool contactWithTool;
		public bool playEventPNJSound;
		public string[] soundNames;

		public bool onlyFirstTouch = true;
		bool isFirstTouch = true;

		/// <summary>
		/// Starts at 1 so the very first contact can play at once; Update stops adding to it near
		/// 10.
		/// </summary>
		float timer = 1f;


		// Use this for initialization
		void Start () {
			isFirstTouch = true;
			SoundManager.LoadSounds (soundNames);
		}

		// Update is called once per frame
		void Update () {
			if (timer < 10f) {
				timer += Time.deltaTime;
			}				
		}

		void OnCollisionEnter2D(Collision2D collision) {
			if (isFirstTouch) {
				// Without contactWithTool, only the player's collider counts; with it, layers 11
				// and 12 count too.
				if ((!contactWithTool && collision.collider.PlayerIsCollider ()) || 
					(contactWithTool && (collision.collider.gameObject.layer.Equals (11) || 
						collision.collider.PlayerIsCollider () || 
						collision.collider.gameObject.layer.Equals (12)))) {
					if (timer >= 0.75f) {
						if (playEventPNJSound) {
							SoundManager.PlaySoundWithDelay (PNJManagerRoadworks.Instance.pnjInfo.onEventActionSound, 0.8f, true);
						}
						SoundManager.PlayRandomSound (soundNames, false);
					}
					// With onlyFirstTouch, the first matching contact ends all further checks.
					// Otherwise the timer resets, so the next sound needs another 0.75 s.
					if (onlyFirstTouch) {
						isFirstTouch = false;
					} else {
						timer = 0;
					}
				}
			}
		}
			

		void OnDestroy() {

		}
	}
}
