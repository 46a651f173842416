/*
 * A firework the player drags onto the structure; after a scale pop in Start, it follows the
 * touch. On release, it is placed if its 2×2 box touches a layer 25 collider. If it touches its
 * own spawner, it instead moves to a random spot around the pooler and is placed there. Otherwise
 * it leaves the pooler's list, spins, and falls until it leaves the screen and is destroyed.
 * Placed fireworks join DynamitePooler.dynamiteSpawns, and Explode pushes nearby 3D rigidbodies on
 * constructionMask, spawns an effect and destroys the firework.
 */
using UnityEngine;
using System.Collections;
using CR.Interfaces;

namespace CR
{
    [RequireComponent(typeof(Collider2D))]
    public class DynamiteSpawned : MonoBehaviour, IInteractable
    {
        [Header("Values")]
        public float radius = 5.0F;
        public float power = 10.0F;
        public bool randomRotation = true;
        public Vector3 positionedScale = Vector3.one;
        public bool tweenAtStart = true;
        public float scaleMultiplyValue = 1.5f;
        public bool isUsingTool = true;

        [Header("Fall animation")]
        [SerializeField] AnimationCurve fallingCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField] float fallingMaxSpeed = 2;
        [SerializeField] float curveAccelerationTime = 0.2f;
        private bool isInteractable = true;

        [Header("References")]
        public LayerMask constructionMask;
        public GameObject particlesExplosion;
        public Collider2D constructionCol;
        public bool dynamitePlaced = false;
        public bool explode = false;
        private float animationTime = 0;
        public InteractableObjectSpawner spawner;
        /// <summary>
        /// True once the firework was released over the construction or its spawner; while false, a
        /// released firework keeps falling.
        /// </summary>
        private bool placedOnConstruction;
        private bool objectPlaced = false;
        private SpriteRenderer spriteRenderer;
        /// <summary>
        /// Set by a drop on the spawner. It stops Update's falling and makes later OnTouchEnded
        /// calls return early.
        /// </summary>
        private bool autoPlacement;
        DestroyerSceneController destroyerController;

        public bool IsInteractable
        {
            get
            {
                return isInteractable;
            }

            set
            {
                isInteractable = value;
            }
        }

        void Start()
        {
            // Looks on the root of its own hierarchy first, then anywhere in the scene. Explode
            // and the drop sounds depend on this reference.
            destroyerController = transform.root.GetComponent<DestroyerSceneController>();
            if (!destroyerController)
            {
                destroyerController = FindObjectOfType<DestroyerSceneController>();
            }

            spriteRenderer = GetComponent<SpriteRenderer>();
            placedOnConstruction = false;

            // Base rotation
            if (randomRotation)
            {
                Vector3 eulerAngles = transform.eulerAngles;
                // The int overload yields whole degrees from -180 to 179.
                eulerAngles.z = Random.Range(-180, 180);
                transform.eulerAngles = eulerAngles;
            }

            // Start animation
            if (tweenAtStart)
            {
                // Grows to scaleMultiplyValue times its current scale (1.5 by default) over 0.3 s.
                ELLEDEX.Tween.Launch(LeanTween.scale(gameObject, transform.localScale * scaleMultiplyValue, 0.3f).setEaseInOutSine());
            }
        }

        void Update()
        {
            // Lets the explode field trigger a detonation from outside; Explode destroys the
            // object.
            if (explode)
                Explode();

            if (autoPlacement)
                return;

            // Only fireworks released off the structure fall. Holding one again clears
            // objectPlaced in OnTouchBegan, which stops the fall.
            if (objectPlaced && !placedOnConstruction)
            {
                if (ELLEDEX.Functions.ScreenInfo.IsInsideScreen(transform, spriteRenderer.sprite.bounds))
                {
                    // Progress advances at curveAccelerationTime per second. With 0.2 it reaches
                    // the end of the 0-to-1 curve after 5 s, so the drop speeds up from 0 to
                    // fallingMaxSpeed (2 units per second by default).
                    animationTime += curveAccelerationTime * Time.deltaTime;
                    float evaluated = fallingCurve.Evaluate(animationTime);

                    Vector3 pos = transform.position;
                    pos.y -= evaluated * Time.deltaTime * fallingMaxSpeed;

                    transform.position = pos;
                }
                else
                {
                    // Destroyed as soon as its sprite bounds leave the screen.
                    Destroy(gameObject);
                }
            }
        }

        public void Explode()
        {
            ELLEDEX.SoundManager.PlayRandomSound(destroyerController.explodeFireworkSounds);
            // Explode all bomb children
            Vector3 explosionPos = transform.position;
            // Uses 3D physics, hitting the platform colliders that SetReadyToExplode made solid
            // and gravity-driven. The 3.0 upwards modifier lifts pieces as they are pushed.
            Collider[] colliders = Physics.OverlapSphere(explosionPos, radius, constructionMask);
            foreach (Collider hit in colliders)
            {
                Rigidbody rb = hit.GetComponent<Rigidbody>();

                if (rb != null)
                    rb.AddExplosionForce(power, explosionPos, radius, 3.0F);
            }

            // Instantiate a FX for explosion
            GameObject go = GameObject.Instantiate(particlesExplosion);
            go.transform.position = transform.position;
            // Detached so the effect outlives this object's Destroy.
            go.transform.parent = null;

            // Destroy this object
            Destroy(gameObject);
        }

        public void OnTouchBegan()
        {
            if (!IsInteractable)
                return;

            objectPlaced = false;
            isUsingTool = true;

            if (destroyerController == null || destroyerController.dynamitePooler == null)
                return;

            // Below the maximum, a held firework must be dropped on the structure again to count.
            // At the maximum, its earlier placement state is kept.
            if (destroyerController.dynamitePooler.dynamiteSpawns.Count < destroyerController.maxNumberOfFireworks)
            {
                placedOnConstruction = false;
            }
        }

        public void OnTouchFixedUpdate()
        {
            if (!IsInteractable)
                return;

            Vector3 pos = CR.Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform);
            pos.z = 0;
            transform.position = pos;
        }

        public void OnTouchEnded()
        {
            if (!IsInteractable)
                return;

            if (autoPlacement)
                return;

            // Collects 2D colliders in an unrotated 2×2 box centred on the firework.
            Collider2D[] col = Physics2D.OverlapBoxAll(transform.position, ELLEDEX.Constants.Vectors.One * 2, 0);

            for (int i = 0; i < col.Length; i++)
            {
                // A match on its own spawner wins at once and returns; spawner must be assigned.
                if (col[i].gameObject == spawner.gameObject)
                {
                    IsInteractable = false;
                    placedOnConstruction = true;
                    objectPlaced = true;
                    autoPlacement = true;
                    dynamitePlaced = true;
                    isUsingTool = false;
                    col[i].enabled = false;
                    // The spawner's collider stays off for 0.8 s before EnableCol turns it back
                    // on.
                    StartCoroutine(EnableCol(col[i], 0.8f));

                    // Move to a random point around the pooler
                    DynamitePooler dynamitePooler = FindObjectOfType<DynamitePooler>();
                    float placementRadius = 6;
                    // For example, a point (2, 4) may flip to (-2, 4) and then shrink to (-2, 3)
                    // before being offset by the pooler's position. Sign flips keep the point
                    // inside the 6-unit circle.
                    Vector3 finalPos = Random.insideUnitCircle * placementRadius;
                    finalPos.x *= Mathf.Sign(Random.Range(-1f, 1f));
                    finalPos.y *= Mathf.Sign(Random.Range(-2f, 2f));
                    finalPos.y *= 0.75f;
                    finalPos += dynamitePooler.transform.position;

                    // After the 1.5 s move, PlacedOnConstruction adds the firework to the pooler
                    // list.
                    ELLEDEX.Tween.Launch(LeanTween.move(gameObject, finalPos, 1.5f).setEaseInOutSine(), PlacedOnConstruction);

                    float rGZ = Random.Range(-180f, 180f);
                    ELLEDEX.Tween.Launch(LeanTween.rotateAround(gameObject, Vector3.forward, rGZ, 1.5f).setEaseInOutSine());
                    return;
                }
                else if (col[i].gameObject.layer == 25)
                {
                    placedOnConstruction = true;
                    continue;
                }
            }

            if (autoPlacement)
                return;

            isUsingTool = false;

            dynamitePlaced = true;

            // A placement on the structure adds the firework; otherwise it is taken off the list,
            // so both the count and the explosion skip it.
            if (placedOnConstruction)
            {
                PlacedOnConstruction();
            }
            else
            {
                if (destroyerController.dynamitePooler.dynamiteSpawns.Contains(this))
                {
                    destroyerController.dynamitePooler.dynamiteSpawns.Remove(this);
                }

                ELLEDEX.SoundManager.PlayRandomSound(destroyerController.dropFireworkOutsideStructureSounds);

                IsInteractable = false;

                LeanTween.scale(gameObject, positionedScale, 1).setEaseInElastic().setEaseOutSine();
                LeanTween.rotateAround(gameObject, Vector3.forward, 720, 3).setEaseInOutSine();

                SpriteRenderer rend = GetComponentInChildren<SpriteRenderer>();
                // Put on the "Carl" layer at order 10 while it spins and falls.
                rend.sortingOrder = 10;
                rend.sortingLayerName = "Carl";
            }

            objectPlaced = true;
        }

        /// <summary>
        /// Waits time seconds, then re-enables the given collider.
        /// </summary>
        private IEnumerator EnableCol(Collider2D co, float time = 0.2f)
        {
            yield return new WaitForSeconds(time);
            co.enabled = true;
            yield return null;
        }

        /// <summary>
        /// Adds the firework to the pooler only once and reparents it under spawnsParent. It then
        /// pulses to 1.1 times its scale over 0.3 s and settles to positionedScale in 0.15 s while
        /// the drop sound plays. It also sets interactable back to true, so even an auto-placed
        /// firework can be dragged again after landing.
        /// </summary>
        private void PlacedOnConstruction()
        {
            isInteractable = true;

            DynamitePooler dynamitePooler = FindObjectOfType<DynamitePooler>();

            if(!dynamitePooler.dynamiteSpawns.Contains(this))
            {
                dynamitePooler.dynamiteSpawns.Add(this);
                transform.parent = dynamitePooler.spawnsParent;

                float time = 0.3f;

                LeanTween.scale(gameObject, transform.localScale * 1.1f, time).setEaseInSine().setOnComplete(() => 
                {
                    LeanTween.scale(gameObject, positionedScale, time / 2).setEaseOutSine();
                    ELLEDEX.SoundManager.PlayRandomSound(destroyerController.dropFireworkOnStructureSounds);
                });
            }
        }
    }
}
