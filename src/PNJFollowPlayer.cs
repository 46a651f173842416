/*
 * Drives the generated character car behind the player while the player is inside this trigger,
 * then lets it speed off once the player leaves ahead. Awake subscribes SetPNJ to the generator,
 * and SetPNJ marks the script ready once it finds a WheelJointCarMovement; until then the triggers
 * and FixedUpdate do nothing. Entry starts automatic drive and following, and FixedUpdate steers
 * toward a point followDist behind the player. Exit either stops the car or, after a forward exit,
 * speeds it up until it is off screen. At that point the listed triggers are exited and both the
 * car and this script are destroyed.
 */
using EvraLio.Functions;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class PNJFollowPlayer : MonoBehaviour
{
    public float followSpeed = 0.32f;
    public float followDist = 15.0f;
    public float startDistBrakeValue = 5.0f;
    
    [Header("Following")]
    public GeneratePNJ generator;
    public bool carAcceleratesAtEnding = true;
    public bool disableTriggerWhenExitForward = false;

    [Header("Kill trigger at exit")]
    public CarlTriggerBehaviour[] triggersToKill;

    [Header("Sounds")]
    public bool playSoundOnExit = true;
    public string soundExitName = "SFX/MAIN_GAME/J_CARL_Event_Finished";
    public bool playSoundOnStartMoving = true;
    public string tempSoundOnStartMoving = "VOX/VOX_Billy_Happy";

    [Header("Read Only Values")]
    public Vector3 targetPos;
    public float distance;
    [SerializeField]
    private bool following;
    public bool exitedForward = false;
    public float trueMoveDir = 1f;

    /// <summary>
    /// +1 when the target is at or to the right of the PNJ, -1 when it is to the left, and 0 with
    /// no player car. For example, a player at x 40 with followDist 15 gives a target of 25, so a
    /// PNJ at 20 moves right.
    /// </summary>
    private int Direction { get { return (carScript) ? (targetPos.x >= carPnj.transform.position.x) ? 1 : -1 : 0; } }
    private float carSpeedAfterExitingTrigger = 3f;
    private bool init = false;

    private WheelJointCarMovement carPnj, carScript;


    // Use this for initialization
    void Awake()
    {
        GetComponent<BoxCollider2D>().isTrigger = true;
        following = false;
        targetPos.x = 99999;
        // Until FixedUpdate first updates it, the speed used on entry is the full followSpeed.
        trueMoveDir = followSpeed;

        if (generator == null)
        {
            Debug.LogError("PNJ Generator not assigned to follower script. Please, manually assign", this.gameObject);
            // Without a generator, SetPNJ can never be subscribed, so the follower removes itself.
            Destroy(this);
            return;
        }

        generator.onPNJGenerated += SetPNJ;
    }

    private void Start()
    {
        if (playSoundOnExit)
        {
            SoundManager.LoadSound(soundExitName);
        }
    }

    private bool exitSoundPlayed = false;

    // Update is called once per frame
    void FixedUpdate()
    {
        if (init == false)
        {
            return;
        }

        // A digging PNJ keeps its own movement.
        if (carPnj.isDigging)
        {
            return;
        }

        if (following && carScript && carPnj)
        {
            targetPos = carScript.transform.position;
            targetPos.x -= followDist;
            distance = Mathf.Abs(carPnj.transform.position.x - targetPos.x);
            // The remapped speed is capped at followSpeed, and anything under 0.1 is set to zero,
            // so the car stops instead of creeping near the target.
            trueMoveDir = ELLEDEX.Functions.Math.TransformValueInNewRange(distance, 0.0f, startDistBrakeValue, 0.0f, this.followSpeed);
            trueMoveDir = Mathf.Min(trueMoveDir, this.followSpeed);
            if (trueMoveDir < .1)
            {
                trueMoveDir = 0f;
            }
            carPnj.moveDir = (trueMoveDir * Direction);
        }
        else if (!following && exitedForward && carScript && carPnj)
        {
            if (carAcceleratesAtEnding)
            {
                // Grows by 10% on each grounded physics step: 3, 3.3, 3.63 and so on.
                if (carPnj.isGrounded) carSpeedAfterExitingTrigger *= 1.1f;

                if (playSoundOnExit && !exitSoundPlayed)
                {
                    SoundManager.PlaySound(soundExitName);
                    exitSoundPlayed = true;
                }

                carPnj.SetAutomaticDrive(true, carSpeedAfterExitingTrigger);
                // Once the car's spine renderer is off screen, the listed triggers are exited by
                // hand and the car and this component are destroyed.
                if (!CCScreenInfo.IsInsideScreen(carPnj.transform, carPnj.spineTransform.GetComponent<Renderer>().bounds, true))
                {
                    if (triggersToKill.Length > 0)
                    {
                        for (int i = 0; i < triggersToKill.Length; i++)
                        {
                            triggersToKill[i].triggeredManually = true;
                            triggersToKill[i].ExitTrigger(false);
                        }
                    }

                    Destroy(carPnj.gameObject);
                    Destroy(this);
                }
            }
            else
            {
                carPnj.SetAutomaticDrive(false, 0);
                exitedForward = false;
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (init == false)
        {
            return;
        }

        carScript = SaveParams.GetCar();
        // Only the player car's root counts; other colliders are ignored.
        if (carScript && col.transform.root.transform.Equals(SaveParams.GetCar().transform))
        {
            if (carPnj == null)
            {
                Debug.LogError("PNJ is not initialized when car entered the trigger, check why");
                return;
            }
            carPnj.SetAutomaticDrive(true, trueMoveDir * Direction);

            following = true;
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (init == false || carScript == null)
        {
            return;
        }

        if (carScript != null && col.transform.root.Equals(carScript.transform))
        {
            following = false;
            // Leaving to the right of the trigger counts as a forward exit, which FixedUpdate
            // turns into the ending run.
            if (carScript.transform.position.x > transform.position.x)
            {
                exitedForward = true;
                if (disableTriggerWhenExitForward) GetComponent<BoxCollider2D>().enabled = false;
            }
            else
            {
                exitedForward = false;
            }
            // Any other exit stops automatic drive wherever the car is.
            if (!exitedForward) carPnj.SetAutomaticDrive(false, 0f);
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(targetPos, 1f);
    }

    private void SetPNJ()
    {
        Debug.Log("assigning PNJ Car");

        carPnj = generator.generatedPNJ.GetComponent<WheelJointCarMovement>();
        if (carPnj)
        {
            init = true;
        }
        else
        {
            Debug.LogError("Car PNJ could not be found, check why");
        }
    }
}
