// Working replacement for DoozyUI: a named button whose OnClick is raised by the click of the
// Button on the same object.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DoozyUI {
    public class UIButton : MonoBehaviour {
        public string buttonName = "";

        [NonSerialized]
        public UnityEvent OnClick = new UnityEvent();

        private Button m_button;

        public bool Interactable {
            get { return Target.interactable; }
            set { Target.interactable = value; }
        }

        private Button Target {
            get {
                if (m_button == null) {
                    m_button = GetComponent<Button>();
                }
                return m_button;
            }
        }

        private void Awake() {
            if (Target != null) {
                Target.onClick.AddListener(RaiseClick);
            }
        }

        private void RaiseClick() {
            OnClick.Invoke();
        }
    }
}
