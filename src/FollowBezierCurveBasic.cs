/*
 * Each frame, in the editor as well as in play, moves the object to the given fraction along a 3D
 * bezier and, if asked, turns it to face along the curve with world up as reference.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowBezierCurveBasic : MonoBehaviour
{
    public BezierCurves.BezierCurve3D bezier;

    /// <summary>
    /// Limiting the slider to 0.001–0.999 keeps the object off the exact end points of the curve.
    /// </summary>
    [Range(0.001f, 0.999f)]
    public float position = 0.001f;

    public bool rotateAlongCurve = true;

    //-------------------

    private void Update()
    {
        if (bezier == null)
        {
            return;
        }

        transform.position = bezier.GetPoint(position);

        if (rotateAlongCurve == true)
        {
            transform.rotation = bezier.GetRotation(position, Vector3.up);
        }
    }
}
