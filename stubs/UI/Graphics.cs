// Stand-in for Unity's UI graphics (Graphic, Image, RawImage, Text, Outline): plain state
// holders that give back what was set; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public abstract class Graphic : UIBehaviour {
        static Material s_DefaultMaterial;
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;

        public static Material defaultGraphicMaterial {
            get {
                if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
                return s_DefaultMaterial;
            }
        }

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material != null ? m_Material : defaultGraphicMaterial; set => m_Material = value; }
    }

    public class Image : Graphic {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : Graphic {
        [SerializeField] Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Text : Graphic {
        [SerializeField] protected string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    /// <summary>
    /// Outline here is a bare UIBehaviour with no effect settings; in Unity it derives from Shadow
    /// and has effectColor and effectDistance.
    /// </summary>
    public class Outline : UIBehaviour {
    }
}
