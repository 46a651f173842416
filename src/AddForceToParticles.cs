/*
 * Pushes objects on the Mud layer that stay in this trigger with a small force, applied once per
 * randomly timed tick rather than every physics step.
 */
using UnityEngine;


public class AddForceToParticles : MonoBehaviour
{
    public Vector2 forceDirection = Vector2.right;
    public float force = 0.01f;
    public Vector2 tickTimeRange = new Vector2(0.5f, 1f);

    private float timer = 0;
    private float tickTime;

    void Start()
    {
        tickTime = Random.Range(tickTimeRange.x, tickTimeRange.y);
    }

    void OnTriggerStay2D(Collider2D col)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer("Mud"))
        {
            // The timer is shared, so with several Mud objects inside it grows once per object per
            // step and ticks come sooner.
            timer += Time.deltaTime;

            if (timer > tickTime)
            {
                Rigidbody2D rb = col.gameObject.GetComponent<Rigidbody2D>();

                timer = 0;
                tickTime = Random.Range(tickTimeRange.x, tickTimeRange.y);

                if(rb)
                    rb.AddForce(forceDirection * force, ForceMode2D.Force);
            }
        }
    }
}
