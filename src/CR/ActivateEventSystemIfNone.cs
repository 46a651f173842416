/*
 * Keeps at most one working EventSystem. Its own is switched off in Awake and switched back on in
 * Start only if no other active one exists; otherwise the whole object is destroyed.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
namespace CR {
	public class ActivateEventSystemIfNone : MonoBehaviour {
		public GameObject evSystem;

		EventSystem[] events;

		void Awake () {
			if (evSystem == null) {
				EventSystem childSystem = GetComponentInChildren<EventSystem> (true);
				if (childSystem != null)
					evSystem = childSystem.gameObject;
			}

			if (evSystem == null) {
				Destroy (this);
				return;
			}
			// Switching it off first keeps it out of the FindObjectsOfType count in Start, which
			// skips inactive objects.
			evSystem.SetActive (false);
		}

		void Start () {
			events = FindObjectsOfType<EventSystem> ();
			if (events.Length <= 0) {				
				evSystem.SetActive (true);
			} else {
				Destroy (gameObject);
			}
		}
	}
}
