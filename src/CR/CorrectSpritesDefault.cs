/*
 * Sets the shared material's _Color to white on enable, which affects every renderer that uses it.
 */
using UnityEngine;
namespace CR {
	[ExecuteInEditMode]
	public class CorrectSpritesDefault : MonoBehaviour {

		void OnEnable() {
			GetComponent<SpriteRenderer> ().sharedMaterial.SetColor ("_Color", Color.white);
		}
	}
}
