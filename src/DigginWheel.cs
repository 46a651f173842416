/*
 * Makes a wheel stay fixed inside a DiggingCarLayer trigger and restores it on exit. Start records
 * the wheel's gravity, constraints and local position. Entering zeroes gravity, freezes all
 * constraints, disables the distance joint (and the hinge, for the player car) and snaps the wheel
 * back; staying keeps it snapped with no spin. Exiting re-enables the joints and restores the
 * recorded values.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class DigginWheel : MonoBehaviour
{
	private Rigidbody2D rb2d;

	public Vector3 startLocalPos;

	[HideInInspector]
	public WheelJointCarMovement carScript;

	private HingeJoint2D wheelHingeJoint;

	private DistanceJoint2D distJoint;

	private float startGravityScale;

	private RigidbodyConstraints2D startConstraints;

	public bool isInDiggingZone;

	private void Start()
	{
		wheelHingeJoint = GetComponent<HingeJoint2D>();
		rb2d = GetComponent<Rigidbody2D>();
		startGravityScale = rb2d.gravityScale;
		startConstraints = rb2d.constraints;
		// carScript may be assigned beforehand by the code that adds this component; otherwise it
		// comes from the parents.
		if (carScript == null)
		{
			carScript = GetComponentInParent<WheelJointCarMovement>();
		}
		startLocalPos = base.transform.localPosition;
		distJoint = GetComponentInChildren<DistanceJoint2D>();
	}

	private void OnTriggerStay2D(Collider2D other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("DiggingCarLayer"))
		{
			isInDiggingZone = true;
			rb2d.angularVelocity = 0f;
			distJoint.enabled = false;
			base.transform.localPosition = startLocalPos;
			if ((bool)wheelHingeJoint)
			{
				wheelHingeJoint.enabled = false;
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("DiggingCarLayer"))
		{
			isInDiggingZone = true;
			rb2d.gravityScale = 0f;
			base.transform.localPosition = startLocalPos;
			if ((bool)wheelHingeJoint && carScript.isPlayer)
			{
				wheelHingeJoint.enabled = false;
			}
			distJoint.enabled = false;
			rb2d.constraints = RigidbodyConstraints2D.FreezeAll;
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("DiggingCarLayer"))
		{
			isInDiggingZone = false;
			if ((bool)wheelHingeJoint && carScript.isPlayer)
			{
				wheelHingeJoint.enabled = true;
			}
			distJoint.enabled = true;
			rb2d.gravityScale = startGravityScale;
			rb2d.constraints = startConstraints;
		}
	}

	private void DisableWheels()
	{
		rb2d.simulated = false;
	}
}
