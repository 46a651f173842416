/*
 * Keeps a fixed pool of rain drops and releases them one at a time from this emitter. Start
 * instantiates maxNumberOfDrops copies of rainPrefab under a new root object, then hides and
 * places each one through ResetDrop. While animate is true, Update shows the drop at currIndex
 * each time timer passes timeToInstantiate. It also hands that drop this maker, dropSpeed and its
 * pool index through SpawnedDrop when the prefab has one, reusing drops in round-robin order.
 */
using System.Collections.Generic;
using EvraLio.Functions;
using UnityEngine;

public class RainMaker : MonoBehaviour
{
    public GameObject rainPrefab;
    public int maxNumberOfDrops = 200;
    public float timeToInstantiate = 0.2f;
    public float angle = 30;
    public float randomPosForce = 0.5f;
    public float dropSpeed = 2f;
    public bool animate;
    private GameObject rainParent;
    public List<GameObject> rainDrops = new List<GameObject>();

    private int currIndex;
    private float timer;

    private void Start()
    {
        animate = false;
        // Created without a parent, so the pooled drops sit at the scene root and do not follow
        // this emitter when it moves.
        rainParent = new GameObject();

        rainParent.transform.position = Vector3.zero;
        rainParent.name = "RainParent";
        rainParent.transform.rotation = Quaternion.identity;

        for (int i = 0; i < maxNumberOfDrops; i++)
        {
            GameObject dr = Instantiate(rainPrefab, rainParent.transform);
            rainDrops.Add(dr);

            ResetDrop(ref dr);
        }

        CCScreenInfo.Calculate();
    }

    private void Update()
    {
        if (animate)
        {
            timer += Time.deltaTime;

            // timer is reset to 0 rather than reduced, so at most one drop is released per frame;
            // with 0.2 the rate is just under five drops per second.
            if (timer > timeToInstantiate)
            {
                rainDrops[currIndex].SetActive(true);

                var finalPos = transform.position;
                finalPos += Random.onUnitSphere * randomPosForce;

                rainDrops [currIndex].transform.position = finalPos;

                var angles = transform.eulerAngles;
                // Tilt stays within half of angle either side of the emitter's own z rotation:
                // with angle 30 the offset lies between -15 and 15 degrees.
                angles.z += Random.Range(-angle / 2, angle / 2);
                rainDrops [currIndex].transform.eulerAngles = angles;

                // The prefab's scale is read before zeroing so the 0.1 s tween grows the drop back
                // to it.
                var scale = rainDrops [currIndex].transform.localScale;
                rainDrops [currIndex].transform.localScale = Vector3.zero;
                LeanTween.scale(rainDrops [currIndex], scale, 0.1f);
                
                SpawnedDrop dr = rainDrops [currIndex].GetComponent<SpawnedDrop>();
                if (dr)
                {
                    dr.rainMaker = this;
                    dr.speed = dropSpeed;
                    dr.index = currIndex;
                }

                currIndex++;
                // With 200 drops, index 199 is the last one used before wrapping to 0.
                if (currIndex > maxNumberOfDrops - 1)
                {
                    currIndex = 0;
                }

                timer = 0;
            }
        }
    }

    /// <summary>
    /// Resets the drop.
    /// </summary>
    public void ResetDrop(ref GameObject drop)
    {
        drop.SetActive(false);

        // Shifts the base point left and down by randomPosForce before adding the random sphere
        // offset; the overload below places the drop exactly on the emitter instead.
        var finalPos = transform.position;
        finalPos.x -= randomPosForce;
        finalPos.y -= randomPosForce;
        finalPos += Random.onUnitSphere * randomPosForce;

        drop.transform.position = finalPos;

        var angles = transform.eulerAngles;
        angles.z += Random.Range(-angle / 2, angle / 2);
        drop.transform.eulerAngles = angles;
    }

    /// <summary>
    /// Resets the drop.
    /// </summary>
    public GameObject ResetDrop(GameObject drop)
    {
        drop.SetActive(false);

        drop.transform.position = transform.position;

        var angles = transform.eulerAngles;
        angles.z += Random.Range(-angle / 2, angle / 2);
        drop.transform.eulerAngles = angles;

        return drop;
    }

    private void MakeThisTinyDropFallDown(ref GameObject drop)
    {
    }
}
