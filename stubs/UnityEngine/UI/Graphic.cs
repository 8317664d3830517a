// Stand-in for the Unity engine (plain): UnityEngine.UI graphics (Graphic, Text, Image)
// that keep the colour, text and font size the scripts set.
namespace UnityEngine.UI {
    public abstract class Graphic : MonoBehaviour {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform {
            get { return transform as RectTransform; }
        }

        // As Unity's RequireComponent(RectTransform): the object gets a RectTransform.
        internal override void OnAttached() {
            if (!(transform is RectTransform)) {
                gameObject.AddComponent<RectTransform>();
            }
        }
    }

    public class Text : Graphic {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize = 14;

        public virtual string text {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        // No font here: each character is taken as half the font size wide.
        public virtual float preferredWidth {
            get { return m_Text.Length * m_FontSize * 0.5f; }
        }
    }

    public class Image : Graphic {
    }
}
