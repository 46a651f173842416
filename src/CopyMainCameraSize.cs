/*
 * Keeps this camera's orthographic size equal to the main camera's and scales its first child by
 * the same ratio to their starting sizes.
 */
using UnityEngine;

public class CopyMainCameraSize : MonoBehaviour
{
    private Camera cam;
    private float startCamSize;
    private Transform child;
    private Vector3 startChildSize;

    private void Start()
    {
        cam = GetComponent<Camera>();
        startCamSize = cam.orthographicSize;

        child = transform.childCount > 0 ? transform.GetChild(0) : null;

        if(child != null)
        {
            startChildSize = child.localScale;
        }
    }

    private void Update()
    {
        cam.orthographicSize = Camera.main.orthographicSize;

        if (child != null)
        {
            // e.g. a starting size of 5 and a main size of 10 give a factor of 2, which doubles
            // the child's starting scale.
            float factor = cam.orthographicSize / startCamSize;
            transform.GetChild(0).localScale = startChildSize * factor;
        }
    }
}
