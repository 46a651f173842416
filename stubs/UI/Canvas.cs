// Stand-in for Unity's Canvas and CanvasGroup: plain state holders, nothing is drawn.
namespace UnityEngine {
    public class Canvas : Behaviour {
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour {
        float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
