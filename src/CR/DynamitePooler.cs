/*
 * Keeps the list of fireworks placed on the structure and sets them off one by one. ExplodeAll, or
 * the serialized explodeAll flag checked in Update, first makes the platforms fall and collide. It
 * then runs a coroutine that explodes each listed firework with a pause between them and empties
 * the list at the end.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CR
{
    public class DynamitePooler : MonoBehaviour
    {
        public List<DynamiteSpawned> dynamiteSpawns = new List<DynamiteSpawned>();

        public DestroyerPlatforms destroyerPlatforms;
        public Transform spawnsParent;
        [SerializeField] bool explodeAll = false;

        private void Start()
        {
            // DestroyerPlatforms also assigns itself here from its own Start, so this lookup
            // matters only when that has not happened yet.
            if (destroyerPlatforms == null)
            {
                destroyerPlatforms = FindObjectOfType<DestroyerPlatforms>();
            }

            if(spawnsParent == null)
            {
                spawnsParent = transform;
            }
        }

        private void Update()
        {
            if (explodeAll && dynamiteSpawns.Count > 0)
            {
                if (destroyerPlatforms)
                {
                    destroyerPlatforms.SetReadyToExplode();
                }

                StartCoroutine(ExplodingFireworks(0.5f));

                // The flag is cleared after one run starts, so each time it is set it triggers one
                // sequence at 0.5 s intervals, against 0.35 s for ExplodeAll.
                explodeAll = false;
            }
        }

        public void ExplodeAll()
        {
            if(dynamiteSpawns.Count > 0)
            {
                if(destroyerPlatforms)
                {
                    destroyerPlatforms.SetReadyToExplode();
                }

                StartCoroutine(ExplodingFireworks(0.35f));
            }
        }

        private System.Collections.IEnumerator ExplodingFireworks(float waitTime)
        {
            WaitForSeconds wfs = new WaitForSeconds(waitTime);
            // Count is read on each pass and the list is cleared only after the loop. For example,
            // three fireworks at 0.35 s explode at 0, 0.35 and 0.7 s, and the list empties at 1.05
            // s.
            for (int i = 0; i < dynamiteSpawns.Count; i++)
            {
                dynamiteSpawns[i].Explode();
                yield return wfs;
            }

            dynamiteSpawns.Clear();
        }
    }
}
