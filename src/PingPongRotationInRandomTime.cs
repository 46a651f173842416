/*
 * After each random interval, picks one of gameObjectsToChoose and plays a LeanTween ping-pong on
 * it, either a z rotation or a scale. It skips objects whose Spicer is marked in use and objects
 * that already run such a tween. The interval and the target are drawn again after each attempt.
 */
using UnityEngine;

    public class PingPongRotationInRandomTime : MonoBehaviour
    {
        public bool animate = true;

        public enum AnimationType
        {
            zRotation,
            scale
        }

        public AnimationType animationType;

        /// <summary>
        /// Bounds in seconds for the wait: x is the minimum and y the maximum.
        /// </summary>
        public Vector2 randomTimerMoveRange = new Vector2(2.0f, 5.0f);
        public float rotationDestination = 15.0f;
        public float rotationTime = 0.2f;
        public int numOfRotations = 2;
        public GameObject[] gameObjectsToChoose;

        private float timer;
        private float maxTime;
        private int index;

        private void Start()
        {
            // With an empty array, this object itself becomes the only target.
            if (gameObjectsToChoose.Length <= 0)
            {
                gameObjectsToChoose = new GameObject[1];
                gameObjectsToChoose[0] = gameObject;
            }
            maxTime = Random.Range(randomTimerMoveRange.x, randomTimerMoveRange.y);
            // The int overload of Random.Range excludes the upper bound, so the index stays inside
            // the array.
            index = Random.Range(0, gameObjectsToChoose.Length);
        }

        /// <summary>
        /// Cancels only z rotation tweens; scale tweens keep running.
        /// </summary>
        public void CancelTweens()
        {
            for (int i = 0; i < gameObjectsToChoose.Length; ++i)
            {
                ELLEDEX.Tween.CancelTween(gameObjectsToChoose[i], TweenAction.ROTATE_Z);
            }
        }

        void Update()
        {
            if (!animate) return;

            timer += Time.deltaTime;

            if (timer > maxTime)
            {
                Spicer spiceObject = gameObjectsToChoose[index].GetComponent<Spicer>();

                switch (animationType)
                {
                    case AnimationType.zRotation:
                        if (!ELLEDEX.Tween.HasTweenOfType(gameObjectsToChoose[index], TweenAction.ROTATE_Z))
                        {
                            if (spiceObject == null || (spiceObject != null && spiceObject.isBeignUsed == false))
                                ELLEDEX.Tween.Launch(LeanTween.rotateZ(gameObjectsToChoose[index], rotationDestination, rotationTime).setLoopPingPong(numOfRotations));
                        }
                        break;
                    case AnimationType.scale:
                        if (!ELLEDEX.Tween.HasTweenOfType(gameObjectsToChoose[index], TweenAction.SCALE))
                        {
                            // In scale mode, rotationDestination is a factor on the current scale,
                            // so a value of 1.2 grows the object to 120% and back.
                            if (spiceObject == null || (spiceObject != null && spiceObject.isBeignUsed == false))
                                ELLEDEX.Tween.Launch(LeanTween.scale(gameObjectsToChoose[index], gameObjectsToChoose[index].transform.localScale * rotationDestination, rotationTime).setLoopPingPong(numOfRotations));
                        }
                        break;
                    default:
                        break;
                }

                // The timer and the target reset even when no tween was started.
                timer = 0.0f;
                maxTime = Random.Range(randomTimerMoveRange.x, randomTimerMoveRange.y);
                index = Random.Range(0, gameObjectsToChoose.Length);
            }
        }
    }
