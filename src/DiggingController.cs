/*
 * Shows a trail while a digging car passes through this trigger, hides it a few seconds after the
 * car leaves, and passes entry and exit on to the car's digging handlers. Start makes the box a
 * trigger and schedules LateStart. LateStart hides the trail, marks the controller ready and, if
 * no car is assigned, uses the player car from SaveParams.
 */
using UnityEngine;

/// <summary>
/// Sets Trail line visibility to false and then activates and deactivates TrailRender depending if the car is digging
/// </summary>
[RequireComponent(typeof(BoxCollider2D))] 

public class DiggingController : MonoBehaviour
{
    private TrailRenderer rend;
    private BoxCollider2D bc;
    
    public bool exitDone = false;
    public WheelJointCarMovement car;
    public float timer;
    public int indexToPrint = 0;

    private bool initialized = false;
    private bool hasBeenHidden = true;

    void Start()
    {
        rend = GetComponent<TrailRenderer>();
        bc = GetComponent<BoxCollider2D>();
        bc.isTrigger = true;
        // Until LateStart runs, initialized stays false and trigger entries are ignored.
        Invoke("LateStart", 0.0845f);
    }

    void LateStart()
    {
        if (rend)
        {
            rend.enabled = false;
        }
        initialized = true;

        if (!car) car = SaveParams.GetCar();
    }

    private void LateUpdate()
    {
        if (rend == false) return;

        if (exitDone && rend.enabled)
        {
            timer += Time.deltaTime;
        }

        // Example: with a trail time of 2 s, the trail is hidden once the timer passes 5 s after
        // the exit. hasBeenHidden stops this from repeating.
        if (timer > rend.time + 3 && hasBeenHidden == false)
        {
            timer = 0;
            rend.enabled = false;
            hasBeenHidden = true;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (initialized == false) return;

        if (other.gameObject.layer == LayerMask.NameToLayer("DiggingCarLayer"))
        {
            timer = 0;
            hasBeenHidden = false;
            exitDone = false;

            if (rend) rend.enabled = true;
            
            if (car == false)
            {
                return;
            }
            // OnDiggingEnter is called only when the car reports groundedAfterDigging.
            if (car.groundedAfterDigging)
            {
                car.OnDiggingEnter();
            }
        }
    }


    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("DiggingCarLayer"))
        {
            exitDone = true;

            if (car == false)
            {
                return;
            }
            car.OnDiggingExit();
            if (car.isPNJ)
            {
                // A PNJ car that leaves to the left of this object turns the trigger off and stops
                // digging, so this trigger gets no further entries.
                if (transform.position.x > other.transform.position.x)
                {
                    bc.enabled = false;
                    car.isDigging = false;
                }
            }
        }
    }
}
