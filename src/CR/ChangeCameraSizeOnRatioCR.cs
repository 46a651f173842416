/*
 * Sets the attached camera's orthographic size once at start from the screen aspect ratio.
 * Narrower screens get a separate size when the selected car ID is 3 or -1.
 */
using UnityEngine;
using ELLEDEX;
using ELLEDEX.Functions;
using CR.Managers;

namespace CR {
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	public class ChangeCameraSizeOnRatioCR : MonoBehaviour {	
		public float bigRatioSize = 7.7f;
		public float smallRatioSize = 10f;
		public bool useBigCarsSpecialSize = true;
		public float specialGrueSize = 9;
		private DataRoadworks saveParams;

		void Start() {
			// Example: 16:9 is about 1.78, above 1.55, so the size is 7.7; 4:3 is about 1.33, so
			// the size is 10, or 9 for those car IDs.
			bool isBigRatio = ScreenInfo.GetAspectRatio () > 1.55f;
			saveParams = FindObjectOfType<DataRoadworks>();

			if (!isBigRatio && useBigCarsSpecialSize && saveParams != null) {
				if (saveParams.carID == 3 || saveParams.carID == -1) {
					GetComponent<Camera> ().orthographicSize = specialGrueSize;
					return;
				}
			}
			GetComponent<Camera> ().orthographicSize = isBigRatio ? bigRatioSize : smallRatioSize;
		}
	}
}
