/*
 * Loose bricks stay frozen until the car's current event is running and the brick is on screen
 * within 100 units of the car. Once a brick is pushed far enough from its start, it loses its
 * collider, falls with stronger gravity, and is destroyed after leaving the screen far from its
 * start. Setup waits one second in a coroutine. Update does nothing until that setup has found the
 * car through the main camera's follow target. Hits from the NoCarCol layer play the event's
 * collision sound and knock sensible bricks off at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvraLio.Functions;

public class DeleteBricks : MonoBehaviour
{
    Rigidbody2D rb;
    Vector2 startPos;
    public bool activatedB;

    public bool isSensiblebrick;
    FollowCamera cameraScript;
    WheelJointCarMovement carScript;

    public CarEventTrigger eventTrigger;
    public bool useMaxVelocity = true;
    public float xMaxVel = 1;
    public float yMaxVel = 2;

    void Start()
    {
        StartCoroutine(TempStart());
        eventTrigger = GetComponentInParent<CarEventTrigger>();
    }

    IEnumerator TempStart(){
        yield return new WaitForSeconds(1f);
        
        cameraScript = Camera.main.GetComponent<FollowCamera>();
        carScript = cameraScript.target.GetComponent<WheelJointCarMovement>();

        // The start position is taken after the one-second wait, so displacement is measured from
        // where the brick sits at that moment.
        startPos = transform.position;
        rb = transform.GetComponent<Rigidbody2D>();
        rb.simulated = false;
    }

    void Update()
    {
        if(carScript == null)
            return;

        if(useMaxVelocity)
            rb.velocity = new Vector2(Mathf.Clamp(rb.velocity.x, 0, xMaxVel), rb.velocity.y);


        if (Vector2.Distance(carScript.transform.position, transform.position) < 100)
        {
            bool validityTest = CCScreenInfo.IsInsideScreen(transform, GetComponent<Collider2D>().bounds, true);

            if (validityTest && carScript.currentEvent != null && carScript.currentEvent.bumpFeedbackTween == null)
            {
                rb.simulated = true;
                // A brick counts as knocked off after moving more than 1.8 units vertically or 4
                // horizontally from its start; without its collider it drops through the ground.
                if (Mathf.Abs(startPos.y - transform.position.y) > 1.8f || Mathf.Abs(startPos.x - transform.position.x) > 4)
                {
                    transform.GetComponent<Collider2D>().enabled = false;
                    rb.gravityScale = 2;
                    activatedB = true;
                }
            }
            else if (!validityTest && activatedB)
            {
                // An activated brick that is off screen is destroyed only once it is more than 45
                // units from its start.
                if (Vector2.Distance(startPos, transform.position) > 45)
                {
                    Destroy(this.gameObject);
                }

            }
            else if (carScript.currentEvent == null && !activatedB)
            {
                // Bricks not yet knocked off are frozen again whenever no event is running.
                rb.simulated = false;
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer.Equals(LayerMask.NameToLayer("NoCarCol"))){
            if(eventTrigger.AllowCollisionSound())
                SoundManager.PlayRandomSound(eventTrigger.mainActionRandomSounds);

            if (isSensiblebrick){
                KillWithJump();
            }
        }

    }

    public void KillWithJump()
    {
        // This can run before the delayed setup has assigned rb, hence the lookup; rb.simulated is
        // left unchanged here.
        if (rb == null)
            rb = transform.GetComponent<Rigidbody2D>();
        transform.GetComponent<Collider2D>().enabled = false;
        rb.gravityScale = 2;
        activatedB = true;
        rb.AddForce(Vector2.up * UnityEngine.Random.Range(0.07f,0.1f));
        rb.AddTorque(UnityEngine.Random.Range(-100f,100f));
    }


}
