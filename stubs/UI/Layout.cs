// Stand-in for Unity's UI layout (RectOffset, layout groups, CanvasScaler): state holders, no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine {
    /// <summary>
    /// RectOffset here holds only left; Unity's also has right, top and bottom.
    /// </summary>
    [System.Serializable]
    public class RectOffset {
        public int left;
    }
}

namespace UnityEngine.UI {
    public abstract class LayoutGroup : UIBehaviour {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class VerticalLayoutGroup : LayoutGroup {
    }

    public class GridLayoutGroup : LayoutGroup {
    }

    public class CanvasScaler : UIBehaviour {
        public float matchWidthOrHeight { get; set; }
    }
}
