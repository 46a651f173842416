/*
 * Places the object at parameter position along bezier every frame, in the editor as well. It can
 * also turn the object to the curve's rotation, using world up as the reference. Nothing happens
 * while bezier is unset.
 */
using BezierCurves;
using UnityEngine;

[ExecuteInEditMode]
public class FollowBezierCurve : MonoBehaviour
{
    public BezierCurve3D bezier;

    [Range(0.001f, 0.999f)]
    public float position = 0.001f;

    public bool rotateAlongCurve = true;

    // Update is called once per frame
    void Update()
    {
        if (bezier == null)
            return;

        transform.position = bezier.GetPoint(position);

        if (rotateAlongCurve)
            transform.rotation = bezier.GetRotation(position, Vector3.up);
    }
}
