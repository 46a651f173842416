/*
 * Sizes this object's BoxCollider2D by screen aspect ratio, in edit mode too: smallRatioSize below
 * 1.55 and bigRatioSize otherwise. The size is applied in the first Update, and then the component
 * disables itself until it is re-enabled.
 */
using UnityEngine;

using ELLEDEX.Functions;


namespace CR
{
    [RequireComponent(typeof(BoxCollider2D))]
    [ExecuteInEditMode]
    public class SetColliderSizeDependingOnRatio : MonoBehaviour
    {
        public Vector2 smallRatioSize;
        public Vector2 bigRatioSize;

        BoxCollider2D bc;

        bool firstUpdateDone;

        bool useSmallRatioProportion;

        private void OnEnable()
        {
            firstUpdateDone = false;
            bc = GetComponent<BoxCollider2D>();
            ScreenInfo.Calculate();
            // A ratio of 1.33 picks smallRatioSize; a ratio of 1.78 picks bigRatioSize.
            useSmallRatioProportion = ScreenInfo.GetAspectRatio() < 1.55;
        }

        void Update()
        {
            if (!firstUpdateDone)
            {
                useSmallRatioProportion = ScreenInfo.GetAspectRatio() < 1.55;
                bc.size = useSmallRatioProportion ? smallRatioSize : bigRatioSize;

                firstUpdateDone = false;
                // Disabling stops Update; re-enabling runs OnEnable again and refreshes the
                // choice.
                enabled = false; // same as this, to avoid checking condition every frame
            }
        }
    }
}
