/*
 * Every tickTime seconds of physics steps, checks a fixed box taken from the sprite's bounds for
 * colliders on the chosen layers. Only a change in the result acts. On contact the
 * InteractableObjectSpawner on this object is disabled and the object fades or shrinks. When the
 * box is free again, the spawner is re-enabled and alpha or scale is restored.
 * lastTouchingSomething holds the previous result so the tweens fire once per change.
 */
using UnityEngine;
using ELLEDEX;

namespace CR
{
    public class MakeNotInteractableIfTouchingSomething : MonoBehaviour
    {
        public float tickTime = 0.2f;
        public bool tween = true;

        //tween config
        public enum TweenType
        {
            scale,
            alpha
        }
        public TweenType tweenType = TweenType.alpha;
        public float tweenTargetValue = 0.25f;
        public float tweenTime = 0.5f;

        public LayerMask layers;
        public bool touchingSomething;

        //NOTE: This goes on the Parent (I mean Root GameObject), not on the Screw Object
        [SerializeField]
        private Vector3 position;
        [SerializeField]
        private Vector3 size;

        private float timer;
        private Vector3 startingScale;
        private bool lastTouchingSomething;

        private void Start()
        {
            SpriteRenderer screwRenderer = GetComponent<SpriteRenderer>();
            // The box centre is set only here, so it does not follow the object if it moves later;
            // z is 0 because it comes from a Vector2.
            position = new Vector2(screwRenderer.bounds.center.x, screwRenderer.bounds.center.y);
            // The box is 80% of the sprite's bounds, e.g. a 1 by 1 sprite checks a 0.8 by 0.8
            // area, so edges that barely meet don't count.
            size = screwRenderer.bounds.size * 0.8f;
            startingScale = transform.localScale;
            lastTouchingSomething = touchingSomething;
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime gives the fixed step, so with a 0.02 s step and
            // tickTime 0.2 the overlap runs about every tenth step.
            timer += Time.deltaTime;
            if (timer < tickTime)
            {
                return;
            }
            timer = 0;

            Collider2D[] carColliders = Physics2D.OverlapBoxAll(position, size, 0, layers);
            touchingSomething = carColliders.Length > 0;

            if(lastTouchingSomething != touchingSomething)
            {
                InteractableObjectSpawner spawner = GetComponent<InteractableObjectSpawner>();
                if (touchingSomething)
                {
                    if(spawner != null)
                    {
                        spawner.IsInteractable = false;
                    }

                    if (tween)
                    {
                        switch(tweenType)
                        {
                            case TweenType.alpha:
                                Tween.Launch(LeanTween.alpha(gameObject, tweenTargetValue, tweenTime).setEaseInOutSine());
                                break;

                            case TweenType.scale:
                                // The shrink multiplies the scale at this moment, e.g. 1 times
                                // 0.25 gives 0.25, while the way back targets startingScale.
                                Tween.Launch(LeanTween.scale(gameObject, transform.localScale * tweenTargetValue, tweenTime).setEaseInOutSine());
                                break;
                        }                        
                    }
                }
                else
                {
                    if (spawner != null)
                    {
                        spawner.IsInteractable = true;
                    }
                    if (tween)
                    {
                        switch (tweenType)
                        {
                            case TweenType.alpha:
                                Tween.Launch(LeanTween.alpha(gameObject, 1f, tweenTime).setEaseInOutSine());
                                break;

                            case TweenType.scale:
                                Tween.Launch(LeanTween.scale(gameObject, startingScale, tweenTime).setEaseInOutSine());
                                break;
                        }
                    }
                }

                lastTouchingSomething = touchingSomething;
            }
        }

        private void OnDrawGizmos()
        {
            // The box values come from Start, so nothing is drawn outside play mode.
            if (!Application.isPlaying)
            {
                return;
            }

            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(position, size);
        }
    }
}
