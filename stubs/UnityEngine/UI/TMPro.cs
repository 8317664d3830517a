// Stand-in for TextMesh Pro (plain): TMP_Text and TextMeshProUGUI keeping text, colour and font size.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
    public abstract class TMP_Text : Graphic {
        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;

        public virtual string text {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public float fontSize {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text {
    }
}
