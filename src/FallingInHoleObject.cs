/*
 * A mud piece that drops into a hole. While active, it disables its collider once within 1 unit
 * horizontally of fallPoint, re-enables it once more than 3 units below, then notifies
 * holeController and removes itself 5 to 7 s later. state steps 0, 1, 2, and each step happens
 * only once. Activation comes from the GeneratePNJ signal or from outside through active. Sounds
 * play on car contact and on the first touch of a target object.
 */
using UnityEngine;


public class FallingInHoleObject : MonoBehaviour
{
    public float randomFallMargin;
    public Transform fallPoint;

    public bool setParentOnTouch;

    public HoleEventController holeController;

    public GeneratePNJ pnjGenerator;

    [Header("Values")]
    public float timeBeforeReactivate = 1;

    private Vector3 startPos;

    private bool firstToolTouch = true, firstTargetTouch = true;

    public bool active;

    [Header("Sounds")]
    public bool playOnlyOnFirstToolContact = true;
    public string[] onToolContactSounds;
    public string[] onTouchingTargetSounds;

    private int state;

    void Start()
    {
        startPos = transform.position;
        active = false;
        
        if(pnjGenerator != null)
        {
            // Becoming active on the generator's signal is what lets Update start the fall
            // sequence.
            pnjGenerator.onPNJGenerated += () => active = true;
        }
        
        SoundManager.LoadSounds(onToolContactSounds);
        SoundManager.LoadSounds(onTouchingTargetSounds);


        firstToolTouch = true;
        firstTargetTouch = true;
    }

    void Update()
    {
        // Once state reaches 2, Update runs regardless of active, but only the distance check
        // below can still act.
        if(!active && state < 2) return;

        // Lining up within 1 unit of fallPoint turns the collider off so the piece drops through
        // the ground.
        if(Mathf.Abs(fallPoint.position.x - transform.position.x) < 1 && state == 0){
            EnableObjectFall();
            state ++;
        }

        // Falling more than 3 units below fallPoint restores the collider and ends the sequence.
        if(fallPoint.position.y - transform.position.y > 3 && state == 1){
            DisableObjectFall();
            state ++;
            active = false;

        }

        if (holeController == null)
        {
            // Without a hole controller, a piece that has moved 125 units vertically from its
            // start is destroyed.
            if (Mathf.Abs(transform.position.y - startPos.y) > 125)
            {
                Destroy(this.gameObject);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (firstToolTouch)
        {
            // A MainCar contact returns early, so it never counts as a target touch; with
            // playOnlyOnFirstToolContact off, its sound plays on every car contact.
            if(col.collider.gameObject.layer.Equals(LayerMask.NameToLayer("MainCar"))){
                if (onToolContactSounds.Length > 0)
                    SoundManager.PlayRandomSound(onToolContactSounds);

                if(playOnlyOnFirstToolContact)
                    firstToolTouch = false;

                return;
            }
        }

        if (col.gameObject.name.Equals("Remorque") || col.gameObject.name.Equals("Body") || col.gameObject.name.Equals("Hole"))
        {
            // Only the first non-player contact with an object named Remorque, Body or Hole plays
            // the sound and may reparent this piece to it.
            if (!SaveParams.PlayerIsCollider(col.collider) && firstTargetTouch)
            {
                if (onTouchingTargetSounds.Length > 0)
                    SoundManager.PlayRandomSound(onTouchingTargetSounds);

                if (setParentOnTouch)
                    transform.SetParent(col.transform);
                firstTargetTouch = false;
            }
        }
            
    }

    void OnDestroy(){
        SoundManager.UnloadSounds(onToolContactSounds, false);
        SoundManager.UnloadSounds(onTouchingTargetSounds, false);
    }

    void EnableObjectFall()
    {
        transform.GetComponent<Collider2D>().enabled = false;
        // Keeps 30% of the current velocity; (4, -1) becomes (1.2, -0.3).
        transform.GetComponent<Rigidbody2D>().velocity = transform.GetComponent<Rigidbody2D>().velocity * 0.3f;
    }

    void DisableObjectFall()
    {
        transform.GetComponent<Collider2D>().enabled = true;

        if (holeController != null)
        {
            holeController.AddMud();
            // Each landed piece adds to the hole's fill and is removed 5 to 7 s later.
            Invoke("DestroyParticle", Random.Range(5f, 7f));
        }
    }

    void DestroyParticle()
    {
        Destroy(this.gameObject);

    }
}
