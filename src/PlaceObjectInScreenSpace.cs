/*
 * Places an object at a percentage of the main orthographic camera's view, using separate
 * percentages on screens whose aspect ratio is below 1.55. Update places it on the first frame,
 * optionally disabling itself after that. It places it again whenever xPosition or yPosition
 * change, or on every frame when updateValuesInGame is set. On enable it recalculates ScreenInfo,
 * and when a Spicer sits under a PizzaIngredientsSelector it passes the chosen x percentage to the
 * selector. After the first placement, the Spicer's startPosition is taken from the new position.
 */
using UnityEngine;
using ELLEDEX.Functions;

	#region PlaceObjectInScreenSpace
	[ExecuteInEditMode]
	public class PlaceObjectInScreenSpace : MonoBehaviour {

		public bool updateValuesInGame = false;
		public bool useSmallRatioProportion = false;
		public bool useCustomZ;

		private Vector2 lastPosition;

		[HideInInspector] public bool firstUpdateDone;
		public bool disableAfterFirstUpdate;

		public Vector2 startingPosition;

		/// <summary>
		/// Percent of view width and height measured from the bottom-left corner; values outside 0
		/// to 100 lie off screen, for example -50 is half a view width left of the left edge.
		/// </summary>
		[Range(-50, 150)] public float xPosition = 50;
		[Range(-50, 150)] public float yPosition = 50;

		[Range(-50, 150)] public float xPositionSmallRatio = 50;
		[Range(-50, 150)] public float yPositionSmallRatio = 50;
		public float zPos = 5;


		
		void Start () 
		{
			firstUpdateDone = false;

			useSmallRatioProportion = ScreenInfo.GetAspectRatio() < 1.55;//small ratio = small than 16:9 values can are calculated based on iPhone 4 screen which is 4:3		

			startingPosition = useSmallRatioProportion ? new Vector2(xPositionSmallRatio,
																	 yPositionSmallRatio) :
														  new Vector2(xPosition, yPosition);
		}
		
		void OnEnable()
		{
			firstUpdateDone = false;
			ScreenInfo.Calculate();

			useSmallRatioProportion = ScreenInfo.GetAspectRatio() < 1.55;//small ratio = small than 16:9 values can are calculated based on iPhone 4 screen which is 4:3		

			startingPosition = useSmallRatioProportion ? new Vector2(xPositionSmallRatio,
																	 yPositionSmallRatio) :
														 new Vector2(xPosition, yPosition);

			if(GetComponent<Spicer>() != null && GetComponentInParent<PizzaIngredientsSelector>() != null)
			{
				GetComponentInParent<PizzaIngredientsSelector>().finalXPos = GetXPosition();
			}
		}

		void Update () 
		{
			if(!firstUpdateDone)
			{
				useSmallRatioProportion = ScreenInfo.GetAspectRatio() < 1.55;
				
				lastPosition.x = GetXPosition();
				lastPosition.y = GetYPosition();
				
				UpdatePosition();
				
				Spicer spicerScript = GetComponent<Spicer>();
				if(spicerScript != null)
				{
					// Runs after UpdatePosition, so the Spicer records its placed position rather
					// than its position in the scene file.
					spicerScript.startPosition = spicerScript.transform.position;
				}

				firstUpdateDone = true;
				
				if(disableAfterFirstUpdate)
				{
					this.enabled = false;
				}
			}

			// Only xPosition and yPosition are watched; the small-ratio values are applied again
			// only on the first frame or when updateValuesInGame is set.
			if(lastPosition.x != xPosition || lastPosition.y != yPosition || updateValuesInGame)
			{
				UpdatePosition();
				lastPosition.x = xPosition;
				lastPosition.y = yPosition;
			}

		}

		public void UpdatePosition()
		{
			useSmallRatioProportion = ScreenInfo.GetAspectRatio() < 1.55;//small ratio = small than 16:9 values can are calculated based on iPhone 4 screen which is 4:3	 

			// Example: orthographic size 5 on a 1920x1080 screen gives a view 10 high and about
			// 17.78 wide; with the camera at the origin the bottom-left corner is (-8.89, -5), so
			// 50/50 lands on (0, 0) and 25/75 on (-4.44, 2.5).
			float worldHeight = Camera.main.orthographicSize * 2;
			float worldWidth = worldHeight * Screen.width / Screen.height;
			
			float cameraOrthoSize = Camera.main.orthographicSize;
			float halfWidth = cameraOrthoSize * Screen.width / Screen.height;
			
			float initialX = Camera.main.transform.position.x - halfWidth;
			float initialY = Camera.main.transform.position.y - cameraOrthoSize;

			float xValue = GetXPosition();
			float yValue = GetYPosition();


			// The z component is 0 here, so without useCustomZ the object is moved to z = 0.
			Vector3 addOffset = new Vector3(initialX + (worldWidth) * (xValue/ 100.0f), initialY + (worldHeight) * (yValue/ 100.0f));

			if(useCustomZ)
			{
				addOffset.z = zPos;
			}
			
			transform.position = addOffset;
		}

		/// <summary>
		/// Writes both the normal and the small-ratio value, so the position is the same on every
		/// aspect ratio.
		/// </summary>
		public void SetXPosition(float value)
		{
			xPosition = value;
			xPositionSmallRatio = value;
		}

		public void SetYPosition(float value)
		{
			yPosition = value;
			yPositionSmallRatio = value;
		}

		public float GetXPosition()
		{
			// The aspect test runs again on each call, so every read uses the ratio ScreenInfo
			// reports at that moment.
			useSmallRatioProportion = ScreenInfo.GetAspectRatio() < 1.55;//small ratio = small than 16:9 values can are calculated based on iPhone 4 screen which is 4:3	 

			return useSmallRatioProportion ? xPositionSmallRatio : xPosition;
		}

		public float GetYPosition()
		{
			useSmallRatioProportion = ScreenInfo.GetAspectRatio() < 1.55;//small ratio = small than 16:9 values can are calculated based on iPhone 4 screen which is 4:3	 

			return useSmallRatioProportion ? yPositionSmallRatio : yPosition;
		}
	}
	#endregion
