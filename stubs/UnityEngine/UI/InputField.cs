// Stand-in for the Unity engine (plain): InputField. Typing is done by the caller: it sets text and
// raises onEndEdit with the text, as ending an edit does.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI {
    public class InputField : Selectable {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> {
        }

        [SerializeField] private string m_Text = "";
        [SerializeField] private bool m_ReadOnly;
        // Not serialized: a copy made by Instantiate starts with no listeners.
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public bool readOnly {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        public SubmitEvent onEndEdit {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public void ActivateInputField() {
        }
    }
}
