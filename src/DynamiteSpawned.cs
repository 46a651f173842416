/*
 * Drives one draggable dynamite through the IInteractable touch callbacks. Dropping it over its
 * own spawner tweens it to a random spot near the pooler. Dropping it on a construction-layer
 * collider registers it with the DynamitePooler. Dropping it anywhere else removes it from the
 * pooler's list, and Update then makes it fall until it leaves the screen and is destroyed.
 * Explode pushes nearby 3D rigidbodies, spawns particles and destroys the object. Sounds come from
 * the arrays on the DestroyerSceneController found in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvraLio.Functions;
using EvraLio.Interfaces;

[RequireComponent(typeof(Collider2D))]
public class DynamiteSpawned : MonoBehaviour, IInteractable
{
    [HeaderAttribute("References")]
    public LayerMask constructionMask;
    public GameObject particlesExplosion;
    public Collider2D constructionCol;
    /// <summary>
    /// Set by any completed drop, whether auto-placed or normal. The scene controller checks it on
    /// the second list entry to end the tutorial.
    /// </summary>
    public bool dynamitePlaced = false;
    public bool explode = false;
    /// <summary>
    /// The time value fed to fallingCurve; it only advances while the object is falling.
    /// </summary>
    float animationTime = 0;

    [HeaderAttribute("Values")]
    public string constructionColLayerName = "Ramp";
    /// <summary>
    /// Radius of the 3D overlap sphere and of the explosion force in Explode.
    /// </summary>
    public float radius = 5;
    public float power = 10;
    public bool randomRotation = true;
    public Vector3 positionedScale = Vector3.one;
    [HideInInspector]
    public InteractableObjectSpawner spawner;
    public bool tweenAtStart = true;
    public float scaleMultiplyValue = 1.5f;
    public bool isUsingTool = true;

    [HeaderAttribute("Fall animation")]
    [SerializeField]
    AnimationCurve fallingCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField]
    float fallingMaxSpeed = 2;
    [SerializeField]
    float curveAccelerationTime = 0.2f;

    bool isInteractable = true;
    public bool IsInteractable
    {
        get { return isInteractable; }
        set { isInteractable = value; }
    }

    //internal use
    bool placedOnConstruction = false;
    /// <summary>
    /// True after a drop completes and false while held. Together with placedOnConstruction being
    /// false, it makes Update drop the object.
    /// </summary>
    bool objectPlaced = false;
    SpriteRenderer spriteRenderer;
    bool autoPlacement = false;
    DestroyerSceneController destroyerController;

    void Start()
    {
        //references

        destroyerController = transform.root.GetComponent<DestroyerSceneController>();
        if (!destroyerController)
        {
            destroyerController = FindObjectOfType<DestroyerSceneController>();
        }

        //values
        spriteRenderer = GetComponent<SpriteRenderer>();
        placedOnConstruction = false;
        if (randomRotation)
        {
            Vector3 randRotation = transform.eulerAngles;
            // The integer overload of Random.Range excludes its maximum, so the angle is a whole
            // degree from -180 to 179.
            randRotation.z = Random.Range(-180, 180);
            transform.eulerAngles = randRotation;
        }

        if (tweenAtStart)
        {
            // Grows the object to scaleMultiplyValue times its size (1.5 by default) over 0.3 s.
            CCTween.Launch(LeanTween.scale(gameObject, transform.localScale * scaleMultiplyValue, 0.3f).setEaseInOutSine());
        }
        
    }

    void Update()
    {
        //will explode
        if (explode)
        {
            Explode();
        }

        if (autoPlacement) //tween animation placement
        {
            // During the auto-placement tween Update does nothing else, so auto-placed dynamite
            // never falls.
            return;
        }

        //check screen bounds
        if (objectPlaced && !placedOnConstruction)
        {
            // The object falls only while inside the screen bounds of its sprite; once outside, it
            // is destroyed.
            if (CCScreenInfo.IsInsideScreen(this.transform, spriteRenderer.sprite.bounds, false))
            {
                // Example: with the defaults, after 2.5 s animationTime is 0.5, the ease curve
                // gives 0.5, and the object falls 0.5 × 2 = 1 unit per second.
                animationTime += curveAccelerationTime * Time.deltaTime;
                float velocityValue = fallingCurve.Evaluate(animationTime);

                Vector3 newPos = transform.position;
                newPos.y -= (velocityValue * Time.deltaTime * fallingMaxSpeed);

                transform.position = newPos;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Uses 3D physics, so only 3D colliders in constructionMask within radius are found; each one
    /// with a Rigidbody gets AddExplosionForce with an upwards modifier of 3. The particles are
    /// unparented so they outlive the destroyed dynamite. destroyerController must be set for the
    /// sound lookup.
    /// </summary>
    public void Explode()
    {
        SoundManager.PlayRandomSound(destroyerController.explodeFireworkSounds);

        Vector3 explosionPos = transform.position;
        Collider[] colliders = Physics.OverlapSphere(explosionPos, radius, constructionMask);
        foreach (Collider hit in colliders)
        {
            Rigidbody rb = hit.GetComponent<Rigidbody>();

            if (rb != null)
            {
                rb.AddExplosionForce(power, explosionPos, radius, 3.0F);
            }
        }

        GameObject particles = Instantiate(particlesExplosion);
        particles.transform.position = transform.position;
        particles.transform.parent = null;

        Destroy(gameObject);
    }

    public void OnTouchBegan()
    {
        if (!IsInteractable)
        {
            return;
        }
        // Clearing this stops Update's fall while the object is held.
        objectPlaced = false; //reset
        isUsingTool = true;
        if(destroyerController == null || destroyerController.dynamitePooler == null)
        {
            return;
        }

        //prevent fireworks from attaching after max number of fireworks is reached
        if(destroyerController.dynamitePooler.dynamiteSpawns.Count < destroyerController.maxNumberOfFireworks)
        {
            // Below the cap the flag is cleared, so the coming drop is judged afresh. At or above
            // the cap the old value is kept, so a dynamite that was on the construction stays
            // treated as placed there, whatever it is released over.
            placedOnConstruction = false;
        }
    }

    public void OnTouchFixedUpdate()
    {
        if (!IsInteractable)
        {
            return;
        }

        //move with finger
        Vector3 worldFingerPos = CCTouchInfo.GetCurrentTouchPosition(this.transform, false);
        // Z is forced to 0 so the dragged object stays on the 2D plane.
        worldFingerPos.z = 0;
        transform.position = worldFingerPos;
    }

    public void OnTouchEnded()
    {
        if (!IsInteractable)
        {
            return;
        }

        if (autoPlacement)
        {
            return;
        }

        //check if its placed on any support && Spawner on IA tuto
        Collider2D[] colliders = Physics2D.OverlapBoxAll(transform.position, Vector2.one * 2, 0);
        for (int i = 0; i < colliders.Length; i++)
        {
            //dropped back on its spawner: place it automatically
            if (colliders[i].gameObject == spawner.gameObject)
            {
                // Ending interaction and setting autoPlacement here makes later touches and Update
                // return early while the tween runs.
                IsInteractable = false;
                placedOnConstruction = true;
                objectPlaced = true;
                autoPlacement = true;

                dynamitePlaced = true;
                isUsingTool = false;

                //disable col to prevent overlap bug
                colliders[i].enabled = false;
                // EnableCol turns the spawner's collider back on 0.8 s later.
                StartCoroutine(EnableCol(colliders[i], 0.8f));

                //animate placement from edge towards center
                DynamitePooler pooler = FindObjectOfType<DynamitePooler>();
                //tween to random position != spawner position
                float distanceFromCenter = 6;
                // Example: insideUnitCircle (0.5, −0.4) times 6 gives (3, −2.4). After the random
                // sign flips and the 0.75 y scale, the offset is (±3, ±1.8) around the pooler, so
                // targets lie in an ellipse with half-widths 6 and 4.5.
                Vector3 finalPos = Random.insideUnitCircle * distanceFromCenter;
                finalPos.x *= Mathf.Sign(Random.Range(-1f, 1f));
                finalPos.y *= Mathf.Sign(Random.Range(-2f, 2f));
                finalPos.y *= 0.75f;
                finalPos += pooler.transform.position;

                // PlacedOnConstruction is the completion callback, so the dynamite is registered
                // only once it arrives.
                CCTween.Launch(LeanTween.move(gameObject, finalPos, 1.5f).setEaseInOutSine(), PlacedOnConstruction);

                //rotation
                float randomRot = Random.Range(-180f, 180f);
                CCTween.Launch(LeanTween.rotateAround(gameObject, Vector3.forward, randomRot, 1.5f).setEaseInOutSine());
                return;
            }

            //normal gameplay
            if (colliders[i].gameObject.layer == LayerMask.NameToLayer(constructionColLayerName))
            {
                placedOnConstruction = true;
                // The loop continues rather than breaks, so a spawner later in the array can still
                // trigger the auto-placement.
                continue;
            }
        }

        //tutorial: if placed in spawner, do nothing
        if (autoPlacement)
        {
            return;
        }

        //if placed on ramp of construction
        isUsingTool = false;
        dynamitePlaced = true; //used y destroyer controller to count enabled tools
        if (placedOnConstruction)
        {
            //tool was placed at the beginning
            PlacedOnConstruction();
        }
        else
        { //drop at a certain point to explode
            // Removing the entry keeps a dynamite dragged off the construction out of the count
            // and out of the explosions.
            if (destroyerController.dynamitePooler.dynamiteSpawns.Contains(this))
            {
                destroyerController.dynamitePooler.dynamiteSpawns.Remove(this);
            }

            SoundManager.PlayRandomSound(destroyerController.dropFireworkOutsideStructureSounds);
            IsInteractable = false;

            //scale up and tween that shit
            LeanTween.scale(gameObject, positionedScale, 1).setEaseInElastic().setEaseOutSine();
            LeanTween.rotateAround(gameObject, Vector3.forward, 720, 3).setEaseInOutSine();

            //reorder
            SpriteRenderer spr = GetComponentInChildren<SpriteRenderer>();
            spr.sortingOrder = 10;
            spr.sortingLayerName = "Carl";
        }
        // With placedOnConstruction false, this starts the fall in Update.
        objectPlaced = true;
    }

    /// <summary>
    /// Waits the given number of seconds, then re-enables the collider disabled during
    /// auto-placement.
    /// </summary>
    IEnumerator EnableCol(Collider2D collider2D, float time = 0.2f)
    {
        yield return new WaitForSeconds(time);

        collider2D.enabled = true;

        yield return null;
    }

    /// <summary>
    /// Makes the dynamite grabbable again. If it is not yet in the pooler's list, it is added,
    /// reparented under spawnsParent and given a bounce: 10% larger over 0.3 s, then to
    /// positionedScale over 0.15 s with a drop sound. Later calls for the same object only restore
    /// interactability.
    /// </summary>
    void PlacedOnConstruction()
    {
        //let user grab it later from construction
        IsInteractable = true;

        DynamitePooler pooler = FindObjectOfType<DynamitePooler>();
        if (!pooler.dynamiteSpawns.Contains(this))
        {
            pooler.dynamiteSpawns.Add(this);
            transform.parent = pooler.spawnsParent;

            float animTime = 0.3f;
            LeanTween.scale(gameObject, transform.localScale * 1.1f, animTime).setEaseInSine().setOnComplete(() =>
            {
                LeanTween.scale(gameObject, positionedScale, animTime / 2).setEaseOutSine();
                SoundManager.PlayRandomSound(destroyerController.dropFireworkOnStructureSounds);
            });
        }
    }
}
