/*
 * Every LateUpdate, places the object at the main camera's x and y plus offset, keeping its own z
 * as the base.
 */
using UnityEngine;

public class Skyfollow : MonoBehaviour {

    public Vector3 offset;
    private Vector3 startScale;

    void Start () {
    }
	
	// Update is called once per frame
	void LateUpdate () {
        transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, transform.position.z) + offset;
    }
}
