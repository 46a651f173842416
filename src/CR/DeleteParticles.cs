using UnityEngine;

namespace CR
{
    public class DeleteParticles : MonoBehaviour
    {

        float startPosY;

        // Use this for initialization
        void Start()
        {
            startPosY = transform.position.y;
        }

        // Update is called once per frame
        void Update()
        {
            // Removes the particle once it has moved 125 units vertically from where it started.
            if (Mathf.Abs(transform.position.y - startPosY) > 125)
            {
                Destroy(gameObject);
            }
        }
    }
}
