/*
 * Tells the WheelJointCarMovement on this object or a parent whether it touches a collider named
 * "beton", "Beton" or "beton (1)". It sets isTouchingBeton on enter and clears it on exit, for
 * both collisions and triggers.
 */
using UnityEngine;
namespace CR {
	public class BetonCollision : MonoBehaviour {

		void OnCollisionEnter2D(Collision2D collision) {	
			// Names are compared exactly, so a copy named "beton (2)" is not recognized.
			if ((collision.collider.name == "beton") || (collision.collider.name == "Beton") || (collision.collider.name == "beton (1)")) {
                ELLEDEX.DebugManager.Log("beton touched");
				// GetComponentInParent also checks this GameObject; a WheelJointCarMovement must
				// exist there or on an ancestor.
				WheelJointCarMovement script = GetComponentInParent<WheelJointCarMovement> ();
				script.isTouchingBeton = true;
			}
		}

		/// <summary>
		/// Leaving any one matching collider clears the flag, even while another one is still
		/// touched.
		/// </summary>
		void OnCollisionExit2D(Collision2D collision) {	
			if ((collision.collider.name == "beton") || (collision.collider.name == "Beton") || (collision.collider.name == "beton (1)")) {
				WheelJointCarMovement script = GetComponentInParent<WheelJointCarMovement> ();
				script.isTouchingBeton = false;
			}
		}

		void OnTriggerEnter2D(Collider2D collider) {	
			if ((collider.name == "beton") || (collider.name == "Beton") || (collider.name == "beton (1)")) {
                ELLEDEX.DebugManager.Log("beton touched");
				WheelJointCarMovement script = GetComponentInParent<WheelJointCarMovement> ();
				script.isTouchingBeton = true;
			}
		}

		void OnTriggerExit2D(Collider2D collider) {	
			if ((collider.name == "beton") || (collider.name == "Beton") || (collider.name == "beton (1)")) {
				WheelJointCarMovement script = GetComponentInParent<WheelJointCarMovement> ();
				script.isTouchingBeton = false;
			}
		}
	}
}
