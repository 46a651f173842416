/*
 * Keeps each Rigidbody under this object as a gravity-free trigger from Start and registers itself
 * with a DynamitePooler. When SetReadyToExplode is called, the platforms get gravity and solid
 * colliders so explosion forces can knock them down.
 */
using UnityEngine;

namespace CR
{
    public class DestroyerPlatforms : MonoBehaviour
    {
        [System.Serializable]
        public struct DPlatform
        {
            public Rigidbody rigidbody;
            public BoxCollider boxCollider;
        }

        public Rigidbody[] rbds;
        public BoxCollider[] bcrs;

        void Start()
        {
            rbds = GetComponentsInChildren<Rigidbody>();
            bcrs = GetComponentsInChildren<BoxCollider>();

            // The loop indexes both arrays by the Rigidbody count, so it relies on at least as
            // many BoxColliders as Rigidbodies, paired by order.
            for(int i = 0; i < rbds.Length; i++)
            {
                rbds[i].useGravity = false;
                bcrs[i].isTrigger = true;
            }

            // The pooler search widens from this object, to the children of the scene root, to the
            // whole scene.
            DynamitePooler dp = GetComponent<DynamitePooler>();

            if(dp == null)
            {
                dp = transform.root.GetComponentInChildren<DynamitePooler>();
            }

            if(dp == null)
            {
                dp = FindObjectOfType<DynamitePooler>();
            }

            dp.destroyerPlatforms = this;
        }

        public void SetReadyToExplode()
        {
            for (int i = 0; i < rbds.Length; i++)
            {
                rbds[i].useGravity = true;
                bcrs[i].isTrigger = false;
            }
        }
    }
}
