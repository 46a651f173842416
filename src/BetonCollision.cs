/*
 * Keeps the parent WheelJointCarMovement's isTouchingBeton flag true while this object touches a
 * collider named "beton", "Beton" or "beton (1)", for both solid and trigger contacts.
 */
using UnityEngine;
using EvraLio;

public class BetonCollision : MonoBehaviour {
    
    void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.collider.name == "beton" || collision.collider.name == "Beton" || collision.collider.name == "beton (1)")
		{
			DebugManager.Log("beton touched");
			// Needs a WheelJointCarMovement on this object or one of its parents to store the
			// flag.
			WheelJointCarMovement carMov = GetComponentInParent<WheelJointCarMovement>();
			carMov.isTouchingBeton = true;
		}
	}

	void OnCollisionExit2D(Collision2D collision)
	{
		if (collision.collider.name == "beton" || collision.collider.name == "Beton" || collision.collider.name == "beton (1)")
		{
			// The flag is one bool, not a count, so leaving any matching collider clears it even
			// if another is still touching.
			WheelJointCarMovement carMov = GetComponentInParent<WheelJointCarMovement>();
			carMov.isTouchingBeton = false;
		}
	}

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.name == "beton" || collider.name == "Beton" || collider.name == "beton (1)")
        {
			DebugManager.Log("beton touched");
			WheelJointCarMovement carMov = GetComponentInParent<WheelJointCarMovement>();
            carMov.isTouchingBeton = true;
        }
    }

	void OnTriggerExit2D(Collider2D collider)
	{
		if (collider.name == "beton" || collider.name == "Beton" || collider.name == "beton (1)")
		{
			WheelJointCarMovement carMov = GetComponentInParent<WheelJointCarMovement>();
			carMov.isTouchingBeton = false;
		}
	}
}
