using UnityEngine;
namespace CR {
	public class DestroyOnAwake : MonoBehaviour {
		void Awake () {
			Destroy (gameObject);
		}			

		/// <summary>
		/// Second destroy call also covers re-enabling a disabled instance.
		/// </summary>
		void OnEnable () {
			//in case awake does not work...
			Destroy (gameObject);
		}
	}
}
