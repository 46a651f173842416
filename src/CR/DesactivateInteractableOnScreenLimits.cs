/*
 * Reports whether a touch lies outside a horizontal band of the screen, with the band given as x
 * percentages from 0 to 100.
 */
using UnityEngine;
using ELLEDEX;
using ELLEDEX.Functions;


namespace CR {
	public class DesactivateInteractableOnScreenLimits : MonoBehaviour {
        private bool isOutsideScope = false;

        [Range(0f, 100f)]
        public float minXPos = 30f;

        [Range(0f, 100f)]
        public float maxXPos = 70f;

        public bool IsOutsideScope(Vector3 touchPos) {
            float xScreenPosition = ScreenInfo.GetXScreenPositionInPorcentage(touchPos, false);
            // Both bounds are exclusive. With 30 and 70, a touch at 50 is inside and a touch at
            // exactly 30 is outside.
            isOutsideScope = !(xScreenPosition < maxXPos && xScreenPosition > minXPos);
            ELLEDEX.DebugManager.Log("Interactable Touched is in screen scope: " + !isOutsideScope);
            return isOutsideScope;
        }       
	}
}
