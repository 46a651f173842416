/*
 * Once a car enters this 2D trigger, releases the balloons one at a time, one every timeToMove
 * seconds, and tweens each to a random world height and a random horizontal offset. The list comes
 * from the inspector or, if that is empty, from the direct children in order. An index walks the
 * list, and Update does nothing once it passes the end.
 */
using ELLEDEX;
using ELLEDEX.Functions;
using UnityEngine;

namespace CR {
    [RequireComponent(typeof(BoxCollider2D))]
    public class BalloonsTrigger : MonoBehaviour {
        public float timeToMove;
        public float tweenSpeed;
        public Vector2 targetXSumMinMaxPos;
        public Vector2 targetYMinMaxPos;

        public GameObject[] balloons;

        bool triggerEntered;

        float timer;
        int index;

        void Start() {
            if (balloons == null || balloons.Length <= 0) {
                balloons = new GameObject[transform.childCount];
                for (int i = 0; i < transform.childCount; i++) {
                    balloons[i] = transform.GetChild(i).gameObject;
                }
            }
        }

        void OnTriggerEnter2D(Collider2D other) {
            // Any object for which GetComponentInAll finds a WheelJointCarMovement sets the flag,
            // and the flag is never cleared, so leaving the trigger does not stop the release.
            if (ComponentUtility.GetComponentInAll<WheelJointCarMovement>(other.gameObject) != null) {
                triggerEntered = true;
            }
        }

        // Update is called once per frame
        void Update() {
            if (!triggerEntered || index > balloons.Length - 1) {
                return;
            }

            timer += Time.deltaTime;
            // The comparison is strict and the timer is reset to 0, so leftover time is dropped;
            // with timeToMove 0.5 each balloon leaves a little after every half second.
            if (timer > (timeToMove)) {
                timer = 0;

                // X is an offset added to the balloon's current x, but Y is an absolute world
                // height: a balloon at x=3 with targetXSumMinMaxPos (1,2) ends between x=4 and
                // x=5.
                float randomXAmount = Random.Range(targetXSumMinMaxPos.x, targetXSumMinMaxPos.y);
                float randomYPos = Random.Range(targetYMinMaxPos.x, targetYMinMaxPos.y);

                // A destroyed or empty slot is skipped but still uses up its turn, because index
                // advances either way.
                if (balloons[index] != null) {
                    Vector3 finalPos = new Vector3(balloons[index].transform.position.x + randomXAmount, randomYPos, balloons[index].transform.position.z);
                    Tween.Launch(
                        LeanTween.move(balloons[index], finalPos, tweenSpeed).setEaseInSine()
                    );
                }

                index++;
            }
        }
    }
}
