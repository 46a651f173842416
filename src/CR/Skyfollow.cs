/*
 * Every LateUpdate, keeps this object at the main camera's x and y plus offset, while keeping its
 * own z.
 */
using UnityEngine;

namespace CR
{
    public class Skyfollow : MonoBehaviour
    {
        public Vector3 offset;
        Vector3 startScale;

        void Start()
        {

        }

        void LateUpdate()
        {
            transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, transform.position.z) + offset;
        }
    }
}
