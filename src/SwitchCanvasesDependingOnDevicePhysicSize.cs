/*
 * On Start, sets the root CanvasScaler's matchWidthOrHeight to the tablet or smartphone value from
 * Device.IsTablet and activates only the canvas for that device type; a missing canvas reference
 * is skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using ELLEDEX.Constants;
using ELLEDEX.Functions;

/// <summary>
/// Change les canvas et leurs enfants selon le type de device utilisé (active ou non les canvas selon que le device soit une tablette ou non)
/// </summary>
public class SwitchCanvasesDependingOnDevicePhysicSize : MonoBehaviour
{
	[Header("References")]
	public RectTransform smartphoneCanvas;
	[Range(0.0f, 1.0f)]
	public float smartphoneScalerWidthHeight;
	public RectTransform tabletCanvas;
	[Range(0.0f, 1.0f)]
	public float tabletScalerWidthHeight;

	void Start ()
	{
		// The root object must carry a CanvasScaler; a matchWidthOrHeight of 0 matches width and 1
		// matches height.
		var canvasScaler = transform.root.GetComponent<CanvasScaler> ();
		canvasScaler.matchWidthOrHeight = Device.IsTablet () ? tabletScalerWidthHeight : smartphoneScalerWidthHeight;

		if (smartphoneCanvas != null)
			smartphoneCanvas.gameObject.SetActive (!Device.IsTablet ());
		if (tabletCanvas != null)
			tabletCanvas.gameObject.SetActive (Device.IsTablet ());
	}
}
