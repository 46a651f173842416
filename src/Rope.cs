/*
 * Chains the children's hinge joints into a rope: the first child hangs on this object's Rigidbody
 * and each later child on the previous child's, with collision and springs enabled; children
 * without a HingeJoint are logged and skipped.
 */
using UnityEngine;

public class Rope : MonoBehaviour
{
    private void Start()
    {
        int childCount = transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            HingeJoint hj = transform.GetChild(i).GetComponent<HingeJoint>();

            if (hj == null)
            {
                Debug.LogError("assign a hinge joint to child objects for making a rope!");
                continue;
            }

            hj.connectedBody = i == 0 ? GetComponent<Rigidbody>() : transform.GetChild(i - 1).GetComponent<Rigidbody>();
            hj.enableCollision = true;
            hj.useSpring = true;
        }
    }

    private void Update()
    {
    }
}
