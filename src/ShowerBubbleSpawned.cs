/*
 * Makes a car bubble wash away once the shower reaches it. Each FixedUpdate it first waits until a
 * circle of the collider's radius times localScale.x overlaps anything on showerColliderMask, or
 * autoClean is set; the check is not repeated afterwards. After a further 0.2 s it shrinks and
 * sinks the bubble for a random time between the two values of randomMinMaxTimeToClean. Then it
 * takes the bubble out of the roller's visibleBubbles list and destroys it.
 */
using EvraLio.Functions;
using UnityEngine;

public class ShowerBubbleSpawned : MonoBehaviour
{
    public LayerMask showerColliderMask;
    public Vector2 randomMinMaxTimeToClean = new Vector2(1f, 3f);
    public float reduceBubbleSpeed = 0.2f;
    public float goDownDeltaVel = 0.5f;
    public bool autoClean;
    private float timeToDisappear = 0.2f;

    private CircleCollider2D col;
    private ShowerController shower;
    private Rollcleaner rollCleaner;

    private float maxTime;
    private float timer;
    private float firstTimer;

    private bool startAnimation;

    private void Start()
    {
        col = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<CircleCollider2D>(transform);
        maxTime = Random.Range(randomMinMaxTimeToClean.x, randomMinMaxTimeToClean.y);
        shower = GetComponentInParent<ShowerController>();

        if (shower == null)
        {
            shower = FindObjectOfType<ShowerController>();
        }

        rollCleaner = FindObjectOfType<Rollcleaner>();
    }

    private void FixedUpdate()
    {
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
                // timer only advances after firstTimer passes timeToDisappear, so a bubble lasts
                // about 0.2 s plus maxTime once the shower touches it.
                firstTimer += Time.deltaTime;

                if (firstTimer > timeToDisappear)
                {
                    timer += Time.deltaTime;

                    var currScale = transform.localScale;
                    // Shrinking and sinking are per second: with reduceBubbleSpeed 0.2 and
                    // goDownDeltaVel 0.5, a bubble of scale 1 ends 2 s of shrinking at scale 0.6
                    // and 1 unit lower; scale never falls below 0.001.
                    currScale.x -= reduceBubbleSpeed * Time.deltaTime;
                    currScale.y -= reduceBubbleSpeed * Time.deltaTime;

                    currScale.x = Mathf.Max(currScale.x, 0.001f);
                    currScale.y = Mathf.Max(currScale.y, 0.001f);

                    var currPos = transform.position;
                    currPos.y -= goDownDeltaVel * Time.deltaTime;

                    transform.position = currPos;
                    transform.localScale = currScale;
                }
            }
        }
        else
        {
            firstTimer = 0f;
            // Removing it first keeps the roller's list free of destroyed objects.
            if (rollCleaner.visibleBubbles.Contains(gameObject))
            {
                rollCleaner.visibleBubbles.Remove(gameObject);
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
