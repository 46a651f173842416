/*
 * Keeps a fixed pool of rain drop objects under a generated parent and, while animate is true,
 * shows them one at a time in round-robin order at the spawner's position with random jitter and
 * tilt. Start builds the pool hidden. Update steps an index through the pool, and each shown
 * drop's SpawnedDrop component, if it has one, receives this spawner, the fall speed and its pool
 * index.
 */
using System.Collections.Generic;
using ELLEDEX;
using UnityEngine;

namespace BRAMENEX
{
    public class RainMaker : MonoBehaviour
    {
        public GameObject rainPrefab;
        public int maxNumberOfDrops = 200;
        public float timeToInstantiate = 0.2f;
        /// <summary>
        /// Total spread of the random z tilt in degrees; each drop gets the spawner's z angle plus
        /// a value in [-angle/2, angle/2], so 30 gives ±15.
        /// </summary>
        public float angle = 30;
        public float randomPosForce = 0.5f;
        public float dropSpeed = 2;

        public List<GameObject> rainDrops = new List<GameObject>();
        private GameObject rainParent;
        public bool animate;

        private int currIndex;
        private float timer;

        // Start is called before the first frame update
        void Start()
        {
            // Drops stay idle until another caller sets animate, since Start clears it.
            animate = false;
            rainParent = new GameObject();
            rainParent.transform.position = Constants.Vectors.Zero;
            rainParent.name = "RainParent";
            rainParent.transform.rotation = Constants.Quaternions.Identity;
            for (int i = 0; i < maxNumberOfDrops; i++)
            {
                var instatiatedRain = Instantiate(rainPrefab, rainParent.transform);
                rainDrops.Add(instatiatedRain);
                ResetDrop(ref instatiatedRain);
            }

            Functions.ScreenInfo.Calculate();
        }

        // Update is called once per frame
        void Update()
        {
            if (animate)
            {
                timer += Time.deltaTime;
                // The timer is reset to zero rather than reduced, so at most one drop appears per
                // frame; with 0.2 seconds that is about five drops per second, and a pool of 200
                // lasts 40 seconds before the index wraps and reuses the first drop.
                if (timer > timeToInstantiate)
                {
                    rainDrops[currIndex].SetActive(true);
                    Vector3 newPos = transform.position;
                    newPos += Random.onUnitSphere * randomPosForce;
                    rainDrops[currIndex].transform.position = newPos;
                    Vector3 newRotation = transform.eulerAngles;
                    newRotation.z += Random.Range(-angle / 2, angle / 2);
                    rainDrops[currIndex].transform.eulerAngles = newRotation;

                    // The current scale is saved before zeroing so the tween grows the drop back
                    // to it over 0.1 seconds.
                    Vector3 finalScale = rainDrops[currIndex].transform.localScale;
                    rainDrops[currIndex].transform.localScale = Constants.Vectors.Zero;
                    LeanTween.scale(rainDrops[currIndex], finalScale, 0.1f);
                    SpawnedDrop spawnedDrop = rainDrops[currIndex].GetComponent<SpawnedDrop>();
                    if (spawnedDrop)
                    {
                        spawnedDrop.rainMaker = this;
                        spawnedDrop.speed = dropSpeed;
                        spawnedDrop.index = currIndex;
                    }

                    currIndex++;
                    if (currIndex > maxNumberOfDrops - 1)
                    {
                        currIndex = 0;
                    }

                    timer = 0;
                }
            }
        }

        /// <summary>
        /// Hides a drop and parks it near the spawner, shifted down and left by randomPosForce and
        /// then jittered by up to that amount, with the same random tilt as shown drops.
        /// </summary>
        public void ResetDrop(ref GameObject drop)
        {
            drop.SetActive(false);
            Vector3 newPos = transform.position;
            newPos.x -= randomPosForce;
            newPos -= Vector3.up * randomPosForce;
            newPos += Random.onUnitSphere * randomPosForce;
            drop.transform.position = newPos;
            Vector3 newRotation = transform.eulerAngles;
            newRotation.z += Random.Range(-angle / 2, angle / 2);
            drop.transform.eulerAngles = newRotation;
        }

        /// <summary>
        /// Hides a drop, puts it exactly at the spawner with a random tilt, and returns the same
        /// object.
        /// </summary>
        public GameObject ResetDrop(GameObject drop)
        {
            drop.SetActive(false);
            drop.transform.position = transform.position;
            Vector3 newRotation = transform.eulerAngles;
            newRotation.z += Random.Range(-angle / 2, angle / 2);
            drop.transform.eulerAngles = newRotation;

            return drop;
        }

        private void MakeThisTinyDropFallDown(ref GameObject drop)
        {
        }
    }
}
