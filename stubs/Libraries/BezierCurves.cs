// Stand-in for the Bezier Curves package (BezierCurve3D made of BezierPoint3D key points): written from what
// this game's scripts call, not the package's source. Points are found by approximate arc length.
using System.Collections.Generic;
using UnityEngine;

namespace BezierCurves {
    public class BezierPoint3D : MonoBehaviour {
        public Vector3 leftHandleLocalPosition = new Vector3(-0.5f, 0f, 0f);
        public Vector3 rightHandleLocalPosition = new Vector3(0.5f, 0f, 0f);

        public Vector3 Position { get { return transform.position; } set { transform.position = value; } }
        public Vector3 LeftHandlePosition { get { return transform.TransformPoint(leftHandleLocalPosition); } }
        public Vector3 RightHandlePosition { get { return transform.TransformPoint(rightHandleLocalPosition); } }
    }

    public class BezierCurve3D : MonoBehaviour {
        public int sampling = 25;
        public List<BezierPoint3D> KeyPoints = new List<BezierPoint3D>();

        static Vector3 Cubic(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        Vector3 SegmentPoint(int segment, float t) {
            BezierPoint3D a = KeyPoints[segment], b = KeyPoints[segment + 1];
            return Cubic(t, a.Position, a.RightHandlePosition, b.LeftHandlePosition, b.Position);
        }

        public float GetApproximateLength() {
            float length = 0f;
            for (int s = 0; s + 1 < KeyPoints.Count; s++) {
                for (int i = 1; i <= sampling; i++) {
                    length += Vector3.Distance(SegmentPoint(s, (i - 1f) / sampling), SegmentPoint(s, (float)i / sampling));
                }
            }
            return length;
        }

        // t in [0, 1] is the fraction of the curve's approximate length.
        public Vector3 GetPoint(float t) {
            if (KeyPoints.Count == 0) return transform.position;
            if (KeyPoints.Count == 1) return KeyPoints[0].Position;
            float target = Mathf.Clamp01(t) * GetApproximateLength(), walked = 0f;
            int last = KeyPoints.Count - 2;
            for (int s = 0; s <= last; s++) {
                for (int i = 1; i <= sampling; i++) {
                    float t0 = (i - 1f) / sampling, t1 = (float)i / sampling;
                    float step = Vector3.Distance(SegmentPoint(s, t0), SegmentPoint(s, t1));
                    if (walked + step >= target && step > 0f) {
                        return SegmentPoint(s, Mathf.Lerp(t0, t1, (target - walked) / step));
                    }
                    walked += step;
                }
            }
            return KeyPoints[last + 1].Position;
        }

        public Vector3 GetTangent(float t) {
            float d = 0.001f;
            float a = Mathf.Clamp01(t - d), b = Mathf.Clamp01(t + d);
            return (GetPoint(b) - GetPoint(a)).normalized;
        }

        public Quaternion GetRotation(float t, Vector3 up) {
            Vector3 tangent = GetTangent(t);
            return tangent == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(tangent, up);
        }
    }
}
