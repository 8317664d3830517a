// Stand-in for the Unity engine (plain): Selectable, ColorBlock and Button (a click is the start
// invoking onClick).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI {
    [Serializable]
    public struct ColorBlock {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;

        public static ColorBlock defaultColorBlock {
            get {
                ColorBlock block = new ColorBlock();
                block.normalColor = new Color(1f, 1f, 1f, 1f);
                block.highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                block.pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f);
                return block;
            }
        }
    }

    public class Selectable : MonoBehaviour {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        public bool interactable {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public ColorBlock colors {
            get { return m_Colors; }
            set { m_Colors = value; }
        }
    }

    public class Button : Selectable {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent {
        }

        // Not serialized: a copy made by Instantiate starts with no listeners.
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }
}
