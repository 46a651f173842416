/*
 * Like a simple follower, it snaps to the target plus offset in LateUpdate, can copy the target's
 * rotation and self-destroys without a target. On enable, it also links a DiggingController to the
 * parent car.
 */
using UnityEngine;

public class FollowTheTarget : MonoBehaviour
{
	public Transform target;

	public bool rotateWithCar;

	public Vector3 offset = new Vector3(0f, 7.5f, 0f);

	public bool parentNull = true;

	private void OnEnable()
	{
		if (GetComponent<DiggingController>() != null)
		{
			// The parent car lookup must come before the detach below, since after it no parent
			// remains to search.
			GetComponent<DiggingController>().car = GetComponentInParent<WheelJointCarMovement>();
			if (GetComponent<DiggingController>().car == null)
			{
				Debug.LogWarning("No Car Found For FollowTheTarget Script");
			}
		}
		if (parentNull)
		{
			base.transform.parent = null;
		}
	}

	private void LateUpdate()
	{
		if (target != null)
		{
			base.transform.position = target.position + offset;
			if (rotateWithCar)
			{
				base.transform.rotation = target.rotation;
			}
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
