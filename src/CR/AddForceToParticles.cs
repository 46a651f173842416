/*
 * Periodically nudges tool-layer rigidbodies resting in this trigger, applying forceDirection
 * times force after a random wait drawn from tickTimeRange.
 */
using UnityEngine;

namespace CR
{
    public class AddForceToParticles : MonoBehaviour
    {
        float timer;
        public Vector2 forceDirection = Vector2.right;
        public float force = 0.01f;
        public Vector2 tickTimeRange = new Vector2(0.5f, 1);
        float tickTime;

        void Start()
        {
            tickTime = Random.Range(tickTimeRange.x, tickTimeRange.y);
        }

        void OnTriggerStay2D(Collider2D col)
        {
            if (col.gameObject.layer == (int)CustomLayers.TOOL)
            {
                // One timer serves every touching tool collider, each adding deltaTime, so two
                // colliders fill it twice as fast; the reset and new interval happen even when no
                // Rigidbody2D is found.
                timer += Time.deltaTime;
                if (timer > tickTime)
                {
                    Rigidbody2D rb = col.gameObject.GetComponent<Rigidbody2D>();
                    timer = 0;
                    tickTime = Random.Range(tickTimeRange.x, tickTimeRange.y);
                    if (rb)
                    {
                        rb.AddForce(forceDirection * force, ForceMode2D.Force);
                    }
                }
            }
        }
    }
}
