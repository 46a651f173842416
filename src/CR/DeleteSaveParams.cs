/*
 * Defines a component whose Start body is empty, so it does nothing at runtime.
 */
using UnityEngine;
using ELLEDEX;
namespace CR {
	public class DeleteSaveParams : MonoBehaviour {
		void Start() {
		
		}
	}
}
