/*
 * On Start, puts the object at fractions of the main orthographic camera's view, where 0 is the
 * left or bottom edge and 1 the right or top edge. ExecuteInEditMode runs this in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlacePizzaInScreenSpace : MonoBehaviour
{
    [Range(0f, 1f)]
    public float xPosition = 0.75f;
    [Range(0f, 1f)]
    public float yPosition = 0.75f;

    // Use this for initialization
    void Start ()
    {
        PlacePizza();
    }
	
	// Update is called once per frame
	void Update ()
    {
	}

    void PlacePizza()
    {
        float camHeight = Camera.main.orthographicSize * 2f;
        float camWidth = camHeight * Screen.width / Screen.height;
        float camOrtographicSizeHalf = Camera.main.orthographicSize;
        float camWidthHalf = camOrtographicSizeHalf * Screen.width / Screen.height;
        float startingXPos = Camera.main.transform.position.x - camWidthHalf;
        float startingYPos = Camera.main.transform.position.y - camOrtographicSizeHalf;
        // Example: orthographic size 5 at 1920x1080 with the camera at the origin spans -8.89 to
        // 8.89 by -5 to 5, so 0.75, 0.75 lands at (4.44, 2.5, 0).
        transform.position = new Vector3(startingXPos + (camWidth * xPosition), startingYPos + (camHeight * yPosition));
    }
}
