/*
 * Keeps a two-vertex LineRenderer stretched between point1 and point2, in edit mode too. Each
 * frame Update copies both world positions, and when either point is missing it only warns and
 * leaves the last positions in place.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[ExecuteInEditMode]
public class LineRendererTwoPoints : MonoBehaviour
{
    public Transform point1;
    public Transform point2;

    LineRenderer rend;
    void OnEnable()
    {
        rend = GetComponent<LineRenderer>();

        // Only in play mode does a missing renderer or point destroy the whole object, and in the
        // editor the object stays.
        if (Application.isPlaying)
        {
            if (rend == null || point1 == null || point2 == null)
            {
                Destroy(gameObject);
            }
        }

        rend.positionCount = 2;
    }

    // Update is called once per frame
    void Update()
    {
        if (point1 == null || point2 == null)
        {
            Debug.LogWarning("Attention, no point1 or point2. Not updating LineRenderer positions", gameObject);
            return;
        }

        rend.SetPosition(0, point1.position);
        rend.SetPosition(1, point2.position);
    }
}
