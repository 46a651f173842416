/*
 * Keeps a brick's physics off until the car is within 100 units, the brick is on screen and the
 * car's current event has no bump tween running. A brick pushed far enough from its start, or sent
 * flying by KillWithJump, loses its collider and falls, then is destroyed once it is off screen
 * and more than 45 units from its start. Setup waits one second in TempStart, and Update does
 * nothing until carScript is found there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CR
{
    public class DeleteBricks : MonoBehaviour
    {
        private Rigidbody2D rb;
        private Vector2 startPos;

        public bool activatedB;

        public bool useMaxVelocity = true;
        public float xMaxVel = 1;
        public float yMaxVel = 2;

        public bool isSensiblebrick;

        private FollowCameraCR cameraScript = null;
        private WheelJointCarMovement carScript = null;
        public CarEventTrigger eventTrigger;

        // Use this for initialization
        void Start()
        {
            StartCoroutine(TempStart());
            eventTrigger = GetComponentInParent<CarEventTrigger>();
        }

        /// <summary>
        /// Finds the car through the main camera's follow target; the start position recorded here
        /// is the reference for both displacement limits and the 45-unit destroy distance.
        /// </summary>
        IEnumerator TempStart()
        {
            yield return new WaitForSeconds(1f);
            cameraScript = Camera.main.GetComponent<FollowCameraCR>();
            carScript = cameraScript.target.GetComponent<WheelJointCarMovement>();
            startPos = transform.position;
            rb = transform.GetComponent<Rigidbody2D>();
            rb.simulated = false;
        }

        // Update is called once per frame
        void Update()
        {
            if (carScript == null)
                return;

            if (useMaxVelocity)
            {
                // Horizontal speed is clamped to 0..xMaxVel, so a brick cannot drift in negative
                // x; vertical speed is left alone.
                rb.velocity = new Vector2(Mathf.Clamp(rb.velocity.x, 0, xMaxVel), rb.velocity.y);
            }

            if (Vector2.Distance(carScript.transform.position, transform.position) < 100)
            {
                if (ELLEDEX.Functions.ScreenInfo.IsInsideScreen(transform, transform.GetComponent<Collider2D>().bounds, true)
                    && carScript.currentEvent != null && carScript.currentEvent.bumpFeedbackTween == null)
                {
                    rb.simulated = true;

                    // Example: a brick 2 units below its start crosses the 1.8 vertical limit and
                    // is knocked loose.
                    if (Mathf.Abs(startPos.y - transform.position.y) > 1.8f || Mathf.Abs(startPos.x - transform.position.x) > 4)
                    {
                        transform.GetComponent<Collider2D>().enabled = false;
                        rb.gravityScale = 2;
                        activatedB = true;
                    }
                }
                else if (!ELLEDEX.Functions.ScreenInfo.IsInsideScreen(transform, transform.GetComponent<Collider2D>().bounds, true) && activatedB)
                {
                    if (Vector2.Distance(startPos, transform.position) > 45)
                    {
                        Destroy(gameObject);
                    }
                }
                else if (carScript.currentEvent == null && !activatedB)
                {
                    rb.simulated = false;
                }
            }
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.layer.Equals((int)CustomLayers.GROUND)) {
                if (eventTrigger.AllowCollisionSound())
                {
                    ELLEDEX.SoundManager.PlayRandomSound(eventTrigger.mainActionRandomSounds);
                    // The int Range excludes 5, so values 3 or 4 give a 2-in-5 chance of the
                    // delayed second sound.
                    int random = Random.Range(0, 5);
                    if (random >= 3) {
                        ELLEDEX.SoundManager.PlaySoundWithDelay(PNJManagerRoadworks.Instance.pnjInfo.onEventActionSound, 1);
                    }
                }
                if (isSensiblebrick)
                {
                    KillWithJump();
                }
            }
        }

        /// <summary>
        /// Can run before TempStart has fetched rb, hence the lookup; sets the same knocked-loose
        /// state as Update's displacement check, adding a small upward push and a random spin.
        /// </summary>
        public void KillWithJump()
        {
            if (rb == null)
                rb = transform.GetComponent<Rigidbody2D>();
            transform.GetComponent<Collider2D>().enabled = false;
            rb.gravityScale = 2;
            activatedB = true;
            rb.AddForce(Vector2.up * Random.Range(0.07f, 0.1f));
            rb.AddTorque(Random.Range(-100f, 100f));
        }
    }
}
