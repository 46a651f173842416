/*
 * Keeps this object's local position inside a box around the selected car's
 * additionalToolTransform, and retries each frame until a selected car exists. Clamping pauses
 * while the car has a currentEvent.
 */
using UnityEngine;

public class ClampCraneExploPosition : MonoBehaviour
{
	private WheelJointCarMovement carScript;

	private Transform refObject;

	public float xOffset;

	public float yOffset;

	private void Start()
	{
		carScript = Singleton<SaveParams>.Instance.selectedCar;
		if ((bool)carScript)
		{
			refObject = carScript.additionalToolTransform;
		}
	}

	private void Update()
	{
		if (carScript == null)
		{
			carScript = Singleton<SaveParams>.Instance.selectedCar;
			if ((bool)carScript)
			{
				refObject = carScript.additionalToolTransform;
			}
		}
		else if (!(carScript.currentEvent != null))
		{
			base.transform.localPosition = new Vector3(Mathf.Clamp(base.transform.localPosition.x, refObject.localPosition.x - xOffset, refObject.localPosition.x + xOffset), base.transform.localPosition.y, base.transform.localPosition.z);
			// The y range is asymmetric: down to yOffset below the reference, but only 5% of
			// yOffset above; a yOffset of 10 around y = 0 gives [-10, 0.5].
			base.transform.localPosition = new Vector3(base.transform.localPosition.x, Mathf.Clamp(base.transform.localPosition.y, refObject.localPosition.y - yOffset, refObject.localPosition.y + yOffset * 0.05f), base.transform.localPosition.z);
		}
	}
}
