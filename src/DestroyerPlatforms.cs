/*
 * Holds every child platform still at start, then lets them fall and collide when
 * SetReadyToExplode is called. It links itself to a DynamitePooler, which calls that method just
 * before the dynamite explodes.
 */
using UnityEngine;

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
        //get components
        rbds = GetComponentsInChildren<Rigidbody>();
        bcrs = GetComponentsInChildren<BoxCollider>();

        //disable rigidbodies gravity && set collider to trigger
        for (int i = 0; i < rbds.Length; i++)
        {
            rbds[i].useGravity = false;
            bcrs[i].isTrigger = true;
        }
        //set reference
        DynamitePooler pooler = GetComponent<DynamitePooler>();
        if (pooler == null)
        {
            pooler = transform.root.GetComponentInChildren<DynamitePooler>();
        }
        if (pooler == null)
        {
            pooler = FindObjectOfType<DynamitePooler>();
        }
        pooler.destroyerPlatforms = this;
    }

    public void SetReadyToExplode()
    {
        // Turns gravity back on and makes the colliders solid, so pieces pushed by explosion
        // forces fall and collide with each other.
        for (int i = 0; i < rbds.Length; i++)
        {
            rbds[i].useGravity = true;
            bcrs[i].isTrigger = false;
        }
    }
}
