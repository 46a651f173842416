/*
 * Removes its own GameObject as soon as it awakes in a running scene.
 */
using UnityEngine;

public class DestroyIfGameBuilded : MonoBehaviour {

	void Awake ()
    {
        Destroy(gameObject);
	}
}
