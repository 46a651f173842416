/*
 * Starts an NPC car driving when the player's car enters this trigger or when TriggerMove is
 * called, for example by MultistateObject's FinalDestroy. Awake subscribes SetPNJ to the
 * generator, and SetPNJ captures the generated car, an optional "Remorque" child and padded
 * bounds, then sets init. After triggering, FixedUpdate waits until the car or its trailer is off
 * screen, or a timeout passes. It then exits the linked triggers and destroys the NPC car and this
 * component.
 */
using EvraLio.Functions;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class PNJMoveTrigger : MonoBehaviour
{
    bool init = false;

    [Header("Trigger")]
    public GeneratePNJ generator;
    public bool useTrigger = true;
    public float triggerSpeed = 3f;
    /// <summary>
    /// Only the sign is used for driving. A value of 0 drives in the positive direction, since
    /// Mathf.Sign(0) is 1 and dir uses &gt;= 0.
    /// </summary>
    [Range(-1, 1)]
    public int triggerDirection = 1;


    [Header("Kill trigger at exit")]
    public CarlTriggerBehaviour[] triggersToKill;

    WheelJointCarMovement carPnj;

    WheelJointCarMovement carScript;

    bool isTriggered;

    Transform remorque;

    Bounds bounds;

    [Header("Sounds")]
    public bool playSoundOnMovingCar = true;
    public float startMovingSoundDelay = .5f;
    public string startMovingSound = "SFX/MAIN_GAME/J_CARL_Event_Finished";
    public string carSoundOnStartMoving = "VOX/VOX_Billy_Happy";

    /// <summary>
    /// Time since triggering without leaving the screen. The limit is 5 s with the generator cache
    /// and 7 s without.
    /// </summary>
    float timerToDestroy;

    private void Awake()
    {
        isTriggered = false;
        // The collider is forced to be a trigger whatever its inspector setting.
        GetComponent<BoxCollider2D>().isTrigger = true;

        if (generator == null)
        {
            // Falls back to a GeneratePNJ among the parent's children. If none is found, the
            // component removes itself before subscribing.
            generator = transform.parent.GetComponentInChildren<GeneratePNJ>();

            if (generator == null)
            {
                Debug.LogError("PNJ Generator not assigned to follower script. Please, manually assign", gameObject);
                Destroy(this);
                return;
            }
        }

        generator.onPNJGenerated += SetPNJ;
    }

    private void Start()
    {
        if (playSoundOnMovingCar)
        {
            SoundManager.LoadSound(startMovingSound);
        }
    }

    private void FixedUpdate()
    {
        if (!init || !isTriggered)
        {
            return;
        }

        bool dir = triggerDirection >= 0;

        // In cache mode, the car going off screen ends it only when there is no active trailer. An
        // active trailer must leave the screen itself, and the timer runs meanwhile.
        if (generator.withCache)
        {
            if (CCScreenInfo.OutsideScreenFromOneSide(carPnj.transform, bounds, dir, true))
            {
                if (remorque == null || !remorque.gameObject.activeInHierarchy)
                {
                    DestroyCarAndTrigger();
                    return;
                }
            }

            if (remorque != null && remorque.gameObject.activeInHierarchy && CCScreenInfo.OutsideScreenFromOneSide(remorque, bounds, dir, true))
            {
                DestroyCarAndTrigger();
            }
            else
            {
                timerToDestroy += Time.deltaTime;
                if (timerToDestroy > 5f)
                {
                    DestroyCarAndTrigger();
                }
            }
        }
        else if (CCScreenInfo.OutsideScreenFromOneSide(carPnj.transform, bounds, dir, true))
        {
            DestroyCarAndTrigger();
        }
        else
        {
            timerToDestroy += Time.deltaTime;
            if (timerToDestroy > 7f)
            {
                DestroyCarAndTrigger();
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (!init)
        {
            return;
        }

        // The player car is fetched on each entry. Only a collider whose root is that car starts
        // the move.
        carScript = SaveParams.GetCar();

        if (useTrigger && carScript && col.transform.root.transform.Equals(SaveParams.GetCar().transform))
        {
            TriggerMove();
        }
    }

    private void OnDrawGizmos()
    {
        if (Application.isPlaying && init)
        {
            Gizmos.color = Color.black;
            Gizmos.DrawWireCube(carPnj.transform.position, bounds.size);
        }
    }

    void DestroyCarAndTrigger()
    {
        Debug.Log("Killing Triggers");
        // Null entries are skipped with a warning. Each remaining trigger is exited as if
        // triggered manually.
        if (triggersToKill.Length > 0)
        {
            for (int i = 0; i < triggersToKill.Length; i++)
            {
                if (triggersToKill[i] == null)
                {
                    Debug.LogWarning("empty element in triggers to kill array");
                    continue;
                }

                triggersToKill[i].triggeredManually = true;
                triggersToKill[i].ExitTrigger(false);
            }
        }

        Destroy(carPnj.gameObject);
        // Only the NPC car and this component are destroyed. The trigger's GameObject stays.
        Destroy(this);
    }

    public void TriggerMove()
    {
        if (carPnj == null)
        {
            Debug.LogError("PNJ is not initialized when car entered the trigger, check why");
            return;
        }

        // Speed is triggerSpeed signed by triggerDirection, for example 3 with direction -1 gives
        // -3.
        carPnj.SetAutomaticDrive(true, triggerSpeed * Mathf.Sign(triggerDirection));
        // Disabling the collider keeps the car from triggering the move twice.
        GetComponent<BoxCollider2D>().enabled = false;
        isTriggered = true;

        if (playSoundOnMovingCar)
        {
            SoundManager.PlaySoundWithDelay(startMovingSound, startMovingSoundDelay, true);
            // The car's voice plays half a second after the start sound.
            SoundManager.PlaySoundWithDelay(carSoundOnStartMoving, startMovingSoundDelay + .5f, true);
        }
    }

    void SetPNJ()
    {
        carPnj = generator.generatedPNJ.GetComponent<WheelJointCarMovement>();
        if (carPnj)
        {
            remorque = generator.withCache ? carPnj.transform.Find("Remorque") : null;
            // The trailer's collider bounds are used when an active trailer exists, otherwise the
            // car spine renderer's bounds. These are captured once, at generation.
            bounds = remorque != null && remorque.gameObject.activeInHierarchy ? remorque.GetComponent<Collider2D>().bounds : carPnj.spineTransform.GetComponent<Renderer>().bounds;
            Vector3 extents = bounds.extents;
            // Growing the extents by 1.5 and 0.5 makes the box 3 units wider and 1 unit taller, so
            // off-screen checks wait until the car is clearly gone.
            extents.x += 1.5f;
            extents.y += .5f;
            bounds.extents = extents;
            init = true;

        }
        else
        {
            Debug.LogError("Car PNJ could not be found, check why");
        }
    }
}
