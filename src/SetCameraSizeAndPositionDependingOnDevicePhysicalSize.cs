/*
 * Sets the orthographic camera's size and position to the tablet or smartphone values chosen by
 * Device.IsTablet, applied on enable in play mode. Update reapplies them, refreshes ScreenInfo,
 * then enables and updates every listed placer and scaler so that objects tied to the camera
 * follow the new size.
 */
using UnityEngine;
using ELLEDEX.Constants;
using ELLEDEX.Functions;

/// <summary>
/// Changes the camera physical size and position depending on the device type (smartphone or tablet) + change the placement and scale of objects that are dependent on the size of the cam.</br>
/// Active in behavior in editor : On Enable
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class SetCameraSizeAndPositionDependingOnDevicePhysicalSize : MonoBehaviour
{
	public PlaceObjectInScreenSpace[] placers;
	public ScaleObjectInScreenSpace[] scalers;
    private int numberOfUpdates = 0;

    [Header("Values")]
	public float smartphoneSize = 1.0f;
	public Vector3 smartphonePosition = Vector3.zero;
	public float tabletSize = 1.0f;
	public Vector3 tabletPosition = Vector3.zero;

    void OnEnable()
    {
		if (Application.isPlaying)
		{
			GetComponent<Camera>().orthographicSize = Device.IsTablet() ? tabletSize : smartphoneSize;
            transform.position = Device.IsTablet() ? tabletPosition : smartphonePosition;
        }
    }

	private void PlaceAndScaleDependingOnScreenSizeRoadworks()
	{
        // Null arrays and null entries are skipped, and each placer and scaler is enabled before
        // it is updated.
        if (placers != null)
        {
            for (int i = 0; i < placers.Length; i++)
            {
                if (placers[i] != null)
                {
                    placers[i].enabled = true;
                    placers[i].UpdatePosition();
                }
            }
        }
        if (scalers != null)
        {
            for (int i = 0; i < scalers.Length; i++)
            {
                if (scalers[i] != null)
                {
                    scalers[i].enabled = true;
                    scalers[i].UpdateScale();
                }
            }
        }
	}

    void Update()
    {
		// This also runs in edit mode because of ExecuteInEditMode, so inspector values are
		// previewed in the scene.
		GetComponent<Camera>().orthographicSize = Device.IsTablet() ? tabletSize : smartphoneSize;
		transform.position = Device.IsTablet() ? tabletPosition : smartphonePosition;

        ScreenInfo.Calculate();
        PlaceAndScaleDependingOnScreenSizeRoadworks();
        ++numberOfUpdates;
        // The counter reaches 6 on the sixth Update, which then disables the component; the
        // counter is never reset, so every later enable gets only one Update.
        if (numberOfUpdates > 5)
        {
            enabled = false;
        }
    }
}
