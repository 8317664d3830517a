// Working replacement for DoozyUI: a UI element shown and hidden with a short animation (0.3 s of
// unscaled time) or at once; hidden elements are deactivated, shown ones activated.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace DoozyUI {
    public class UIElement : MonoBehaviour {
        private const float AnimationTime = 0.3f;

        public string elementName = "";
        public string elementCategory = "Uncategorized";
        public bool startHidden;
        // True from the start of Show until the start of Hide.
        public bool isVisible = true;

        [NonSerialized]
        public UnityEvent OnInAnimationsFinish = new UnityEvent();
        [NonSerialized]
        public UnityEvent OnOutAnimationsFinish = new UnityEvent();

        private float m_timeLeft;
        private bool m_animating;
        private bool m_animatingIn;

        public void Show(bool instantAction = false) {
            gameObject.SetActive(true);
            isVisible = true;
            if (instantAction || !gameObject.activeInHierarchy) {
                FinishShow();
            } else {
                StartAnimation(true);
            }
        }

        public void Hide(bool instantAction) {
            // Already hidden and not on its way in or out: nothing to do.
            if (!isVisible && !m_animating && !gameObject.activeSelf) {
                return;
            }
            isVisible = false;
            if (instantAction || !gameObject.activeInHierarchy) {
                FinishHide();
            } else {
                StartAnimation(false);
            }
        }

        private void StartAnimation(bool animatingIn) {
            m_animating = true;
            m_animatingIn = animatingIn;
            m_timeLeft = AnimationTime;
        }

        private void Update() {
            if (!m_animating) {
                return;
            }
            m_timeLeft -= Time.unscaledDeltaTime;
            if (m_timeLeft <= 0f) {
                if (m_animatingIn) {
                    FinishShow();
                } else {
                    FinishHide();
                }
            }
        }

        private void FinishShow() {
            m_animating = false;
            OnInAnimationsFinish.Invoke();
        }

        private void FinishHide() {
            m_animating = false;
            gameObject.SetActive(false);
            OnOutAnimationsFinish.Invoke();
        }
    }
}
