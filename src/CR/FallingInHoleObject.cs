/*
 * Takes an object through a fall over a hole once a PNJ generator marks it active, and sits idle
 * until then. In state 0 it waits until it is within 1 unit of fallPoint horizontally, then drops
 * its collider and keeps 30% of its velocity. Once it is more than 3 units below fallPoint the
 * collider returns, any hole controller gets mud and a timed destroy is queued, and state becomes
 * 2. Collisions play tool-contact and target-touch sounds.
 */
using UnityEngine;

namespace CR
{
    public class FallingInHoleObject : MonoBehaviour
    {
        public float randomFallMargin = 0f;
        public Transform fallPoint;
        public bool setParentOnTouch = false;


        public HoleEventController holeController = null;

        public GeneratePNJ pnjGenerator;
        public bool active = false;
        Vector3 startPos;
        int state = 0; //0 = not start falling / 1 = all is disable / 2=end falling
        [Header("Values")]
        public float timeBeforeReactivate = 1;

        public string[] onToolContactSounds;
        public string[] onTouchingTargetSounds;
        [Header("Sounds")]
        public bool playOnlyOnFirstToolContact = true;
        bool firstToolTouch = true, firstTargetTouch = true;

        // Use this for initialization
        void Start()
        {
            startPos = transform.position;
            active = false;
            if (pnjGenerator != null)
            {
                pnjGenerator.AddOnGeneratedActionOrCallIfAlreadyGenerated(SetActive);
            }

            ELLEDEX.SoundManager.LoadSounds(onToolContactSounds);
            ELLEDEX.SoundManager.LoadSounds(onTouchingTargetSounds);

            firstToolTouch = true;
            firstTargetTouch = true;
        }

        void SetActive()
        {
            active = true;
        }

        // Update is called once per frame
        void Update()
        {
            // Once state reaches 2, Update keeps running even though active is false, so the
            // clean-up checks below still apply.
            if (!active && state < 2)
                return;

            if (Mathf.Abs(fallPoint.position.x - transform.position.x) < 1 && state == 0)
            {
                EnableObjectFall();
                state = 1;
            }

            if (fallPoint.position.y - transform.position.y > 3 && state == 1)
            {
                DisableObjectFall();
                state = 2;
                active = false;
            }

            // Without a hole controller, the object is destroyed after moving 125 units vertically
            // from its start.
            if (holeController == null)
            {
                if (Mathf.Abs(transform.position.y - startPos.y) > 125)
                {
                    Destroy(gameObject);
                }

            }

            // A finished fall is also destroyed as soon as it leaves the screen, whichever comes
            // first with the timed destroy.
            if (state > 1 && !ELLEDEX.Functions.ScreenInfo.IsInsideScreen(transform, transform.GetComponent<Collider2D>().bounds, true))
            {
                Destroy(gameObject);
            }
        }

        void OnCollisionEnter2D(Collision2D col)
        {

            if (firstToolTouch)
            {
                // Layer 11 contacts play tool sounds and return before the target check; once
                // firstToolTouch is cleared they fall through to it.
                if (col.collider.gameObject.layer.Equals(11))
                {
                    if (onToolContactSounds.Length > 0) { ELLEDEX.SoundManager.PlayRandomSound(onToolContactSounds); }
                    if (playOnlyOnFirstToolContact) { firstToolTouch = false; }
                    return;
                }
            }

            if (
                col.gameObject.name.Equals("Remorque") ||
                col.gameObject.name.Equals("Body") ||
                col.gameObject.name.Equals("Hole"))
            {
                // Only the first qualifying touch by a non-player collider plays a target sound.
                if (!Managers.DataRoadworks.PlayerIsCollider(col.collider) && firstTargetTouch)
                {
                    if (onTouchingTargetSounds.Length > 0) { ELLEDEX.SoundManager.PlayRandomSound(onTouchingTargetSounds); }
                    firstTargetTouch = false;
                }
            }
        }

        void OnDestroy()
        {
            ELLEDEX.SoundManager.UnloadSounds(onToolContactSounds);
            ELLEDEX.SoundManager.UnloadSounds(onTouchingTargetSounds);
        }

        void EnableObjectFall()
        {
            transform.GetComponent<Collider2D>().enabled = false;
            transform.GetComponent<Rigidbody2D>().velocity = transform.GetComponent<Rigidbody2D>().velocity * .3f;
        }

        void DisableObjectFall()
        {
            transform.GetComponent<Collider2D>().enabled = true;

            if (holeController != null)
            {
                holeController.AddMud();
                // Invoke looks the method up by its string name, so DestroyParticle must keep this
                // name.
                Invoke("DestroyParticle", Random.Range(5f, 7f));
            }
        }

        void DestroyParticle()
        {
            Destroy(gameObject);
        }

    }
}
