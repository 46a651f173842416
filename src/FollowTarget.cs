/*
 * Each LateUpdate, snaps to the target's position plus offset, and destroys its own GameObject
 * once the target is gone. It can detach from its parent on enable.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour
{
	public Transform target;

	public bool noParent;

	public Vector3 offset = new Vector3(0f, 7.5f, 0f);

	private void OnEnable()
	{
		if (noParent)
		{
			base.transform.parent = null;
		}
	}

	private void LateUpdate()
	{
		if (target != null)
		{
			base.transform.position = target.position + offset;
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
