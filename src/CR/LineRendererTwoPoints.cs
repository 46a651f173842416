/*
 * Stretches a two-point LineRenderer between point1 and point2 every frame, in the editor as well
 * as in play.
 */
using UnityEngine;
namespace CR {
	[RequireComponent(typeof(LineRenderer))]
	[ExecuteInEditMode]
	public class LineRendererTwoPoints : MonoBehaviour {
		public Transform point1;
		public Transform point2;
		LineRenderer rend;

		// Use this for initialization
		void OnEnable () {
			rend = GetComponent<LineRenderer> ();

			if (Application.isPlaying) {
				// In play mode, a missing renderer or endpoint destroys the whole object. In edit
				// mode, a missing endpoint only makes Update log a warning.
				if (rend == null || point1 == null || point2 == null) {
					Destroy (gameObject);
				}
			}
			rend.positionCount = 2;
		}
		
		// Update is called once per frame
		void Update () {
			if (point1 == null || point2 == null) {
				Debug.LogWarning ("Attention, no point1 or point2. Not updating LineRenderer positions", gameObject);
				return;
			}

			rend.SetPosition(0,point1.position);
			rend.SetPosition(1,point2.position);	
		}
	}
}
