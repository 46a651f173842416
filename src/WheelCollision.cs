/*
 * Sets touchingRamp while this wheel's trigger or solid collider touches an object on the Ramp
 * layer.
 */
using UnityEngine;

public class WheelCollision : MonoBehaviour
{
    public bool touchingRamp;

    private int rampContacts;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Ramp"))
        {
            rampContacts++;
            touchingRamp = true;
        }
    }

    /// <summary>
    /// The flag is cleared only when no ramp collider is still touching.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Ramp"))
        {
            rampContacts = Mathf.Max(0, rampContacts - 1);
            touchingRamp = rampContacts > 0;
        }
    }


    /// <summary>
    /// Solid contacts are handled the same way as triggers, so both kinds of collider are covered.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {

        if (collision.gameObject.layer == LayerMask.NameToLayer("Ramp"))
        {
            rampContacts++;
            touchingRamp = true;
        }

    }


    private void OnCollisionExit2D(Collision2D collision)
    {

        if (collision.gameObject.layer == LayerMask.NameToLayer("Ramp"))
        {
            rampContacts = Mathf.Max(0, rampContacts - 1);
            touchingRamp = rampContacts > 0;
        }

    }
}
