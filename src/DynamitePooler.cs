/*
 * Keeps the list of placed dynamite and explodes the entries one at a time, after switching the
 * linked platforms to fall and collide. DynamiteSpawned adds and removes entries. The scene
 * controller calls ExplodeAll, and the serialized explodeAll flag runs the same sequence from
 * Update with a longer interval.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DynamitePooler : MonoBehaviour
{
    public DestroyerPlatforms destroyerPlatforms;
    public Transform spawnsParent;
    /// <summary>
    /// Setting this in the Inspector starts an explosion run on the next frame, with 0.5 s spacing.
    /// Update clears it right after.
    /// </summary>
    [SerializeField]
    private bool explodeAll = false;
    public List<DynamiteSpawned> dynamiteSpawns = new List<DynamiteSpawned>();


    void Start()
    {
        // DestroyerPlatforms.Start also registers itself on this field, so either lookup can
        // supply the link.
        if (destroyerPlatforms == null)
        {
            destroyerPlatforms = FindObjectOfType<DestroyerPlatforms>();
        }
        if (spawnsParent == null)
        {
            spawnsParent = transform;
        }

    }

    void Update()
    {
        if (explodeAll && dynamiteSpawns.Count > 0)
        {
            if (destroyerPlatforms)
            {
                destroyerPlatforms.SetReadyToExplode();
            }

            StartCoroutine(ExplodingFireworks(0.5f));
            explodeAll = false;
        }
    }

    public void ExplodeAll()
    {
        if (dynamiteSpawns.Count > 0)
        {
            if (destroyerPlatforms)
            {
                destroyerPlatforms.SetReadyToExplode();
            }
            StartCoroutine(ExplodingFireworks(0.35f));
        }
        else
        {
            if (DebugManager.Instance != null && DebugManager.Instance.logDebugMessages)
                DebugManager.Log("No booombs to explode man!");
        }
    }

    /// <summary>
    /// Explodes the entries in list order, waiting waitTime after each one, then clears the list.
    /// Example: eight entries at 0.35 s explode at 0, 0.35 … 2.45 s, and the list is cleared at 2.8
    /// s. Entries stay in the list until then, even though each Explode destroys its object.
    /// </summary>
    IEnumerator ExplodingFireworks(float waitTime)
    {
        WaitForSeconds wfs = new WaitForSeconds(waitTime);
        for (int i = 0; i < dynamiteSpawns.Count; i++)
        {
            dynamiteSpawns[i].Explode();

            yield return wfs;
        }

        dynamiteSpawns.Clear();
    }
}
