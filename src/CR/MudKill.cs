/*
 * Destroys any object that enters this trigger on layer 20, 21 or 28.
 */
using UnityEngine;
namespace CR {
	public class MudKill : MonoBehaviour {

		void OnTriggerEnter2D(Collider2D coll) {
			if (coll.gameObject.layer == 21 || coll.gameObject.layer == 20 || coll.gameObject.layer == 28) {		
				Destroy (coll.gameObject);
			}
		}
	}
}
