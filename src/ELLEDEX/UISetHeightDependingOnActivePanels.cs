// Sizes this RectTransform's height to the active panels: their heights, the spacing between
// them and the padding.
using UnityEngine;

namespace ELLEDEX
{
    public class UISetHeightDependingOnActivePanels : MonoBehaviour
    {
        public RectTransform[] panels;
        public float spacing;
        public float padding;

        void LateUpdate()
        {
            float height = padding;
            int active = 0;
            for (int i = 0; i < panels.Length; i++)
            {
                if (panels[i] != null && panels[i].gameObject.activeSelf)
                {
                    height += panels[i].rect.height;
                    active++;
                }
            }

            if (active > 1)
                height += spacing * (active - 1);

            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
    }
}
