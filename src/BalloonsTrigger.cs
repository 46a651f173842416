/*
 * When a car with a WheelJointCarMovement enters the trigger, the balloons are sent off one at a
 * time. Each launch waits timeToMove seconds and tweens one balloon sideways and to a random
 * height. Nothing is counted until the trigger has fired, and the script stops once every balloon
 * has gone.
 */
using UnityEngine;
using EvraLio.Functions;

[RequireComponent(typeof(BoxCollider2D))]
public class BalloonsTrigger : MonoBehaviour
{
    public float timeToMove;
    public float tweenSpeed;
    public Vector2 targetXSumMinMaxPos;
    public Vector2 targetYMinMaxPos;
    public GameObject[] balloons;

    private bool triggerEntered;
    private float timer;
    private int index;

    // Start is called before the first frame update
    private void Start()
    {
        // With no balloons assigned, every direct child of this object is used, in hierarchy
        // order.
        if (balloons == null || balloons.Length <= 0)
        {
            balloons = new GameObject[transform.childCount];
            for (int i = 0; i < transform.childCount; i++)
            {
                balloons[i] = transform.GetChild(i).gameObject;
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (ELLEDEX.Functions.ComponentUtility.GetComponentInAll<WheelJointCarMovement>(other.gameObject))
        {
            triggerEntered = true;            
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // index runs from 0 up to balloons.Length, and past the last balloon Update does nothing.
        if (!triggerEntered || index > balloons.Length - 1)
            return;

        timer += Time.deltaTime;

        if (timer > timeToMove)
        {
            timer = 0;
            // The x offset is added to the balloon's current x, while y is an absolute world
            // height; e.g. a range of (2, 4) takes a balloon at x 10 to between 12 and 14.
            float xSum = Random.Range(targetXSumMinMaxPos.x, targetXSumMinMaxPos.y);
            float pos = Random.Range(targetYMinMaxPos.x, targetYMinMaxPos.y);

            if (balloons[index] != null)
            {
                Vector3 targetPos = new Vector3(balloons[index].transform.position.x + xSum,
                    pos, balloons[index].transform.position.z);

                CCTween.Launch(LeanTween.move(balloons[index], targetPos, tweenSpeed).setEaseInSine(), null);
            }

            index++;
        }
    }
}
