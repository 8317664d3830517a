using System;
using System.Collections;
using System.Collections.Generic;
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;

/// <summary>
/// Shows and hides the screens laid over everything: the transition screen that covers state
/// changes, the waiting screen that blocks input while the backend answers, and the short
/// notifications. Each is a DoozyUI element of the scene.
/// </summary>
public class UIController : Singleton<UIController> {
    public static event Action OnTransitionScreenFadeInAnimationsFinish = delegate { };
    public static event Action OnTransitionScreenFadeOutAnimationsStart = delegate { };
    public static event Action<UINotification, float> OnNotificationWasShown = delegate { };

    public UIElement m_transitionScreen;
    /// <summary>
    /// The text on the transition screen, shown only when FadeIn asks for it.
    /// </summary>
    public GameObject m_transitionText;
    public UIElement m_waitingScreen;
    /// <summary>
    /// Seconds (unscaled) a notification stays before it hides itself.
    /// </summary>
    public float m_notificationLifeTime = 2f;

    private Action m_fadeInFinished;
    private bool m_isFadingScreenActive;
    private bool m_isWaitingScreenActive;

    /// <summary>
    /// Each shown notification with the coroutine that will hide it.
    /// </summary>
    private Dictionary<UIElement, Coroutine> m_activeNotifications = new Dictionary<UIElement, Coroutine>();

    public bool IsFadingScreenActive => m_isFadingScreenActive;
    public bool IsWaitingScreenActive => m_isWaitingScreenActive;

    private void Awake() {
        m_transitionScreen.OnInAnimationsFinish.AddListener(OnTransitionScreenShown);
        m_transitionScreen.OnOutAnimationsFinish.AddListener(OnTransitionScreenHidden);
    }

    /// <summary>
    /// Covers the screen; onFadeInFinished is called once it covers it.
    /// </summary>
    public void FadeIn(Action onFadeInFinished, bool isShowText = false) {
        m_fadeInFinished = onFadeInFinished;
        m_isFadingScreenActive = true;

        m_transitionText.SetActive(isShowText);
        m_transitionScreen.Show(false);
    }

    public void FadeOut() {
        OnTransitionScreenFadeOutAnimationsStart();
        m_transitionScreen.Hide(false);
    }

    public void ShowWaitingScreen() {
        m_isWaitingScreenActive = true;
        m_waitingScreen.Show(false);
    }

    public void HideWaitingScreen() {
        m_isWaitingScreenActive = false;
        m_waitingScreen.Hide(false);
    }

    /// <summary>
    /// Shows the notification element of that name (category "Jenga") with the title and message
    /// in its Text children named "Title" and "Message", and hides it after its life time.
    /// </summary>
    public void ShowNotification(string notificationName, string title, string message) {
        foreach (UIElement element in UIManager.GetUiElements(notificationName, "Jenga")) {
            foreach (Text text in element.GetComponentsInChildren<Text>(true)) {
                if (text.name == "Title") {
                    text.text = title;
                } else if (text.name == "Message") {
                    text.text = message;
                }
            }

            element.Show(false);

            // A notification shown again while up starts its life time anew.
            Coroutine hiding;
            if (m_activeNotifications.TryGetValue(element, out hiding)) {
                StopCoroutine(hiding);
            }

            m_activeNotifications[element] = StartCoroutine(HideNotificationWithDelay(element));

            OnNotificationWasShown(element.GetComponent<UINotification>(), m_notificationLifeTime);
        }
    }

    public void HideAllActiveNotifications() {
        foreach (KeyValuePair<UIElement, Coroutine> notification in m_activeNotifications) {
            StopCoroutine(notification.Value);
            notification.Key.Hide(true);
        }

        m_activeNotifications.Clear();
    }

    private IEnumerator HideNotificationWithDelay(UIElement element) {
        yield return new WaitForSecondsRealtime(m_notificationLifeTime);

        m_activeNotifications.Remove(element);
        element.Hide(false);
    }

    private void OnTransitionScreenShown() {
        OnTransitionScreenFadeInAnimationsFinish();

        // Cleared before the call, so a FadeIn made inside the callback keeps its own callback.
        Action fadeInFinished = m_fadeInFinished;
        m_fadeInFinished = null;

        if (fadeInFinished != null) {
            fadeInFinished();
        }
    }

    private void OnTransitionScreenHidden() {
        m_isFadingScreenActive = false;
    }
}
