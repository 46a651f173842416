/*
 * Plays a character sound one second after this collider first comes inside the screen, once per
 * instance.
 */
using UnityEngine;
using ELLEDEX;
using ELLEDEX.Functions;
namespace CR {
	[RequireComponent(typeof(Collider2D))]
	public class PNJSoundController : MonoBehaviour {
		bool enterSounPlayed;
		public bool isInEnding;

		// Use this for initialization
		void Start () {
			enterSounPlayed = false;
		}

		void Update() {
			if (!enterSounPlayed) {
				if (ScreenInfo.IsInsideScreen (transform, GetComponent<Collider2D> ().bounds)) {
					// The flag is set when the call is scheduled, so later frames don't queue it
					// again.
					Invoke ("PlayOnEnterScreenSound", 1f);
					enterSounPlayed = true;
				}
			}
		}

		void PlayOnEnterScreenSound() {
			// isInEnding is read when the delayed call runs, not when it was scheduled. The sound
			// comes from PNJManager's entry at pnjID.
			if (!isInEnding) {
				SoundManager.PlaySound (PNJManager.Instance.pnjs[PNJManager.Instance.pnjID].onEnterScreenSound);
			} else {
				SoundManager.PlaySound (PNJManager.Instance.pnjs[PNJManager.Instance.pnjID].onEndingSound);
			}
		}
	}
}
