/*
 * Links the children into a hinge chain at start: each child's HingeJoint connects to the previous
 * child's Rigidbody, and the first connects to this object's Rigidbody, with collision between
 * linked bodies and the spring enabled.
 */
using UnityEngine;

namespace BRAMENEX
{
    public class Rope : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            int numberOfObjects = transform.childCount;
            for (int i = 0; i < numberOfObjects; i++)
            {
                HingeJoint hinge = transform.GetChild(i).GetComponent<HingeJoint>();
                // A child without a hinge is skipped, but the next child still connects to that
                // child's Rigidbody.
                if (hinge == null)
                {
                    Debug.LogError("assign a hinge joint to child objects for making a rope!");
                    continue;
                }

                hinge.connectedBody = i == 0
                    ? GetComponent<Rigidbody>()
                    : transform.GetChild(i - 1).GetComponent<Rigidbody>();
                hinge.enableCollision = true;
                hinge.useSpring = true;
            }
        }
    }
}
