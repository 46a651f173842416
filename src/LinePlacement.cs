/*
 * Copies each linePoints transform into the matching LineRenderer vertex in LateUpdate, after
 * Update has moved the points, and keeps the renderer's own z.
 */
using UnityEngine;

public class LinePlacement : MonoBehaviour
{
    public Transform[] linePoints;
    private LineRenderer lineRenderer;

    private void Start()
    {
        lineRenderer = transform.GetComponent<LineRenderer>();
    }

    void LateUpdate()
    {
        for (int i = 0; i < linePoints.Length; i++)
        {
            lineRenderer.SetPosition(i, new Vector3(linePoints[i].position.x, linePoints[i].position.y, lineRenderer.transform.position.z));
        }
    }
}
