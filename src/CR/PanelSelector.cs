/*
 * Holds the parts of one selectable panel and the car assigned to it. Init fills unset references
 * from the panel and records its starting local position and rotation. It then shows the unlocked
 * sprite and starts the BeepScale tween when available, or shows the locked sprite otherwise; the
 * collider is enabled in both cases.
 */
using UnityEngine;

namespace CR
{
    [System.Serializable]
    public class PanelSelector
    {
        [Header("Panel Properties")]
        public GameObject panel;
        public SpriteRenderer rend;
        public Sprite spriteUnlocked, spriteLocked;
        public Collider2D col;
        public Transform post;
        [HideInInspector]
        public BeepScale animator;
        public Vector3 startLocalPosition;
        public Vector3 startLocalEulerAngles;

        [Header("Car")]
        public int carID;
        public bool gameModeAvailable = true;
        public GameObject carAssigned;
        public Transform carStartPos;
        public void Init(bool available)
        {
            if (panel == null)
            {
                // Only logs an error; Init goes on and reads panel on the next lines.
                Debug.LogError("Please assign panel to panelselector");
            }

            if (col == null)
            {
                col = panel.GetComponent<Collider2D>();
            }

            if (rend == null)
            {
                rend = panel.GetComponent<SpriteRenderer>();
            }

            if (animator == null)
            {
                animator = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<BeepScale>(panel);
            }

            if (post == null)
            {
                // Transform.Find with a plain name looks for a direct child called "Post" under
                // the renderer's transform.
                post = rend.transform.Find("Post");
            }

            // Stored on every Init call, so a later call overwrites them with the panel's pose at
            // that moment.
            startLocalPosition = panel.transform.localPosition;
            startLocalEulerAngles = panel.transform.localEulerAngles;
            animator.animateOnStart = false;

            if (available)
            {
                col.enabled = true;
                rend.sprite = spriteUnlocked;
                if (animator != null)
                {
                    animator.Tween();
                }
            }
            else
            {
                col.enabled = true;
                rend.sprite = spriteLocked;
                if (animator != null)
                {
                }
            }
        }
    }
}
