/*
 * Makes a foam bubble wash away once the shower reaches it: each physics step it checks for shower
 * colliders overlapping its scaled circle, or for autoClean, and from then on shrinks and sinks
 * until a random lifetime runs out, then drops its sprite from the roller's visible list and
 * destroys itself.
 */
using System.Collections.Generic;
using CommonMechanics;
using UnityEngine;

namespace BRAMENEX
{
    public class ShowerBubbleSpawned : MonoBehaviour
    {
        public LayerMask showerColliderMask;
        
        private CircleCollider2D col;
        private ShowerController shower;
        private Rollcleaner rollCleaner;

        public Vector2 randomMinMaxTimeToClean = new Vector2(1, 3);
        private float maxTime;
        private float timer;
        public float reduceBubbleSpeed = .2f;
        public float goDownDeltaVel = .5f;
        public bool autoClean;

        float firstTimer = 0;
        bool startAnimation;
        private float timeToDisappear = .2f;
        SpriteRenderer rend;

        private void Awake()
        {
            rend = GetComponent<SpriteRenderer>();
        }
        
        void Start()
        {
            col = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<CircleCollider2D>(transform);
            // Lifetime in seconds, drawn once from the range (1 to 3 by default); it counts only
            // after the initial delay.
            maxTime = Random.Range(randomMinMaxTimeToClean.x, randomMinMaxTimeToClean.y);
            shower = GetComponentInParent<ShowerController>();
            if (shower == null)
            {
                shower = FindObjectOfType<ShowerController>();
            }

            rollCleaner = FindObjectOfType<Rollcleaner>();
        }

        void FixedUpdate()
        {

            // Until triggered the bubble only tests for overlap; the circle radius is scaled by
            // localScale.x, so a radius 0.5 collider at scale 2 tests 1 unit.
            if (!startAnimation)
            {
                if (Physics2D.OverlapCircle(transform.position, col.radius * transform.localScale.x, showerColliderMask) != null || autoClean)
                {
                    startAnimation = true;
                }

                return;
            }
            
            if (timer < maxTime)
            {
               
                if (startAnimation || autoClean)
                {
                    firstTimer += Time.deltaTime;
                    // After timeToDisappear (0.2 seconds) the bubble loses reduceBubbleSpeed of
                    // scale per second and sinks by goDownDeltaVel per second; with the defaults a
                    // scale-1 bubble with maxTime 2 ends near 0.6 and 1 unit lower. Scale is
                    // clamped at 0.001, so it never reaches zero or turns negative.
                    if (firstTimer > timeToDisappear)
                    {
                        timer += Time.deltaTime;
                        Vector3 toScale = transform.localScale;
                        toScale.x -= reduceBubbleSpeed * Time.deltaTime;
                        toScale.y -= reduceBubbleSpeed * Time.deltaTime;
                        toScale.x = Mathf.Max(toScale.x, 0.001f);
                        toScale.y = Mathf.Max(toScale.y, 0.001f);
                        Vector3 toPos = transform.position;
                        toPos.y -= goDownDeltaVel * Time.deltaTime;
                        transform.position = toPos;
                        transform.localScale = toScale;
                    }
                }
            }
            else
            {
                firstTimer = 0;
                // Removing the renderer from visibleBubbles keeps that list free of destroyed
                // bubbles.
                if (rend && rollCleaner.visibleBubbles.Contains(rend))
                {
                    rollCleaner.visibleBubbles.Remove(rend);
                }
                Destroy(gameObject);
            }
        }

        private void OnDrawGizmos()
        {
            if (Application.isPlaying)
            {
                Gizmos.color = Color.green;
                if (col != null)
                {
                    Gizmos.DrawWireSphere(transform.position, col.radius * transform.localScale.x);
                }
            }
            
        }
    }
}
