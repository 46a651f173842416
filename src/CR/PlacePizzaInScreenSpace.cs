/*
 * Places the object at a fraction of the main orthographic camera's view, measured from the
 * bottom-left corner, once in Start and also in edit mode.
 */
using UnityEngine;

namespace CR
{
	[ExecuteInEditMode]
	public class PlacePizzaInScreenSpace : MonoBehaviour
	{
		[Range(0f,1f)]
		public float xPosition = 0.75f;
		[Range(0f,1f)]
		public float yPosition = 0.75f;

		void Start ()
		{
			PlacePizza();
		}

		void Update ()
		{ 
		}

	    void PlacePizza()
	    {
	        var height = Camera.main.orthographicSize * 2.0f;
	        var width = height * Screen.width / Screen.height;

	        var camHeight = Camera.main.orthographicSize;
	        var camWidth = camHeight * Screen.width / Screen.height;

	        var bottomLeftX = Camera.main.transform.position.x - camWidth;
	        var bottomLeftY = Camera.main.transform.position.y - camHeight;

	        // Example: size 5 on a 16:9 screen gives a view 10 high and about 17.8 wide. With 0.75
	        // on both axes and the camera at the origin, the object lands near (4.44, 2.5, 0).
	        transform.position = new Vector3(bottomLeftX + width * xPosition, bottomLeftY + height * yPosition);
	    }
	}
}
