/*
 * In each LateUpdate, copies the x and y of every linePoints transform into the matching
 * LineRenderer position and keeps the renderer's own z.
 */
using UnityEngine;
namespace CR {
	public class LinePlacement : MonoBehaviour {
		public Transform[] linePoints;

		private LineRenderer lineRenderer;

        public bool update = true;

        // Use this for initialization
        void Start () {
			lineRenderer = transform.GetComponent<LineRenderer>();
		}

		void LateUpdate () {
            if (!update)
                return;

			// The LineRenderer's position count must be at least linePoints.Length. Setting update
			// to false freezes the line.
			for (int i = 0; i < linePoints.Length; i++) {
                lineRenderer.SetPosition(i, new Vector3(linePoints[i].position.x, linePoints[i].position.y, lineRenderer.transform.position.z));
                
			}
		}
	}
}
