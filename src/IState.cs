/*
 * Base component for one screen state run by StateMachine. It switches between its own sub screens
 * and carries out a transition to another registered state. A transition is described by
 * ChangeStateOptions and runs in two passes. ChangeState acts at once on whatever is set to
 * AnimateImmediately. When fading, ChangeToNextState runs after the fade-in, enables the next
 * state and acts on the WhenFaded modes. A state hidden with None stays visible and is linked as
 * the next state's under state, so a later transition can hide the whole chain.
 */
using DoozyUI;
using Velralix.Common;
using UnityEngine;

public class IState : MonoBehaviour {
    /// <summary>
    /// Picks the pass in which an element is shown or hidden. AnimateImmediately acts in the first
    /// pass of ChangeState, the two WhenFaded modes act in the pass after the fade-in, and None
    /// acts in neither. Only ChangeToNextState runs the faded pass, so without m_useFade the
    /// WhenFaded modes are never acted on.
    /// </summary>
    public enum AnimationMode {
        AnimateImmediately,
        AnimateWhenFaded,
        InstantActionWhenFaded,
        None
    }

    /// <summary>
    /// Describes one whole transition. The string overloads of ChangeState leave both shared
    /// element arrays null, and the shared-element steps then do nothing.
    /// </summary>
    [System.Serializable]
    public struct ChangeStateOptions {
        public string m_nextStateName;
        public bool m_useFade;
        public IState.AnimationMode m_currStateHideAnimMode;
        public IState.AnimationMode m_nextStateShowAnimMode;
        public UIElement[] m_hideSharedElements;
        public UIElement[] m_showSharedElements;
        public bool m_autoHideUnderElements;
        public bool m_isShowText;
    }

    public string m_stateName;
    public string m_uiElementName;

    public bool m_autoFadeOutWhenEnable = true;

    public UIElement[] m_subScreens;
    public UIElement m_showDefaultSubScreen;
    private UIElement m_currSubScreen;

    private IState m_nextState;
    /// <summary>
    /// While true, this state ignores further ChangeState calls, and StateMachine drops button
    /// clicks meant for it.
    /// </summary>
    protected bool m_isChangingStateUseFade;
    private NavigationPointerData m_navPointerData;
    private ChangeStateOptions m_currChangeStateOptions;
    /// <summary>
    /// Previous state that stayed visible beneath this one because it was hidden with None. That
    /// state's ChangeState sets it, and HideUnderUIElements clears it.
    /// </summary>
    private IState m_activeUnderState;

    private ChangeStateOptionsContainer[] m_changeStateOptionContainers;

    public bool IsChangingStateUseFade { get { return m_isChangingStateUseFade; } }

    /// <summary>
    /// True when the current state uses the same UI element name as this one; otherwise the enabled
    /// flag decides. So a state sharing the current state's element can start a transition while
    /// disabled.
    /// </summary>
    public bool IsUInterfaceHandle {
        get {
            return (StateMachine.Instance.CurrState.m_uiElementName == m_uiElementName) ? true : enabled;
        }
    }

    public string CurrSubScreenName {
        get {
            string value = string.Empty;

            if (m_currSubScreen != null) {
                value = m_currSubScreen.name;
            }

            return value;
        }
    }

    public UIElement CurrSubScreen { get { return m_currSubScreen; } }

    /// <summary>
    /// Must run once before use; StateMachine calls it from Awake. Only the sub screen equal to
    /// m_showDefaultSubScreen is activated and shown instantly, and all others are deactivated. If
    /// none matches, m_currSubScreen stays null.
    /// </summary>
    public virtual void Init() {
        enabled = false;
        StateMachine.OnWillDisable += OnAnyStateWillDisable;
        m_navPointerData = new NavigationPointerData(false);

        m_changeStateOptionContainers = GetComponents<ChangeStateOptionsContainer>();

        foreach (UIElement element in m_subScreens) {
            if (element == m_showDefaultSubScreen) {
                m_currSubScreen = element;
                m_currSubScreen.gameObject.SetActive(true);
                m_currSubScreen.Show(true);
            }
            else {
                element.gameObject.SetActive(false);
            }
        }
    }

    public virtual void Enable(IState previousState) {
        enabled = true;
    }

    public virtual void Disable(IState nextState = null) {
        enabled = false;
    }

    /// <summary>
    /// Raises StateMachine.OnWillDisable, which every initialised state receives through
    /// OnAnyStateWillDisable. useAnimation is not used here.
    /// </summary>
    public virtual void NotifyWillDisable(string nextStateName, bool useAnimation) {
        StateMachine.Instance.NotifyWillDisable(nextStateName, this);
    }

    /// <summary>
    /// Returns null when no name matches. When several sub screens share a name, the loop keeps
    /// going and the last one wins.
    /// </summary>
    public UIElement GetSubScreen(string subScreenName) {
        UIElement value = null;

        foreach (UIElement element in m_subScreens) {
            if (element.name == subScreenName) {
                value = element;
            }
        }

        return value;
    }

    /// <summary>
    /// If the current sub screen is visible in the hierarchy it is hidden (animated unless
    /// instantAction); otherwise it is only deactivated. An unknown name leaves m_currSubScreen
    /// null. Show is called only if the new element really became active in the hierarchy, which
    /// also needs its parents to be active.
    /// </summary>
    public void ShowSubScreen(string subScreenName, bool instantAction) {
        if (m_currSubScreen != null) {
            if (m_currSubScreen.gameObject.activeInHierarchy) {
                m_currSubScreen.gameObject.SetActive(true);
                m_currSubScreen.Hide(instantAction);
            }
            else {
                m_currSubScreen.gameObject.SetActive(false);
            }
        }

        m_currSubScreen = GetSubScreen(subScreenName);
        if (m_currSubScreen != null) {
            m_currSubScreen.gameObject.SetActive(true);

            if (m_currSubScreen.gameObject.activeInHierarchy) {
                m_currSubScreen.Show(instantAction);
            }
        }
    }

    public void ShowSubScreen(string subScreenName) {
        ShowSubScreen(subScreenName, false);
    }

    protected virtual void OnAnyStateWillDisable(string nextStateName, IState state) {

    }

    /// <summary>
    /// In the faded pass, AnimateWhenFaded animates and InstantActionWhenFaded shows instantly. In
    /// the first pass, only AnimateImmediately shows. Each element is activated before Show.
    /// </summary>
    private void ShowSharedUIElements(ChangeStateOptions options, bool inFade = false) {
        if (options.m_showSharedElements != null) {
            foreach (UIElement element in options.m_showSharedElements) {
                if (inFade) {
                    if (options.m_nextStateShowAnimMode == AnimationMode.AnimateWhenFaded) {
                        element.gameObject.SetActive(true);

                        element.Show(false);
                    }
                    else if (options.m_nextStateShowAnimMode == AnimationMode.InstantActionWhenFaded) {
                        element.gameObject.SetActive(true);

                        element.Show(true);
                    }
                }
                else {
                    if (options.m_nextStateShowAnimMode == AnimationMode.AnimateImmediately) {
                        element.gameObject.SetActive(true);

                        element.Show(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same split as showing, keyed on the hide mode; elements are not deactivated here.
    /// </summary>
    private void HideSharedUIElements(ChangeStateOptions options, bool inFade = false) {
        if (options.m_hideSharedElements != null) {
            foreach (UIElement element in options.m_hideSharedElements) {
                if (inFade) {
                    if (options.m_currStateHideAnimMode == AnimationMode.AnimateWhenFaded) {
                        element.Hide(false);
                    }
                    else if (options.m_currStateHideAnimMode == AnimationMode.InstantActionWhenFaded) {
                        element.Hide(true);
                    }
                }
                else {
                    if (options.m_currStateHideAnimMode == AnimationMode.AnimateImmediately) {
                        element.Hide(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The third argument is true only for InstantActionWhenFaded. The next state is looked up by
    /// name, so an unknown m_nextStateName throws.
    /// </summary>
    private void ShowUI(ChangeStateOptions options, bool inFade = false) {
        bool animate = false;
        bool instant = false;

        IState nextState = StateMachine.Instance.GetState(options.m_nextStateName);

        AnimationMode showAnimMode = options.m_nextStateShowAnimMode;

        if (inFade) {
            animate = (showAnimMode == AnimationMode.InstantActionWhenFaded ||
                       showAnimMode == AnimationMode.AnimateWhenFaded);

            instant = showAnimMode == AnimationMode.InstantActionWhenFaded;
        }
        else {
            animate = showAnimMode == AnimationMode.AnimateImmediately;
        }

        if (animate) {
            UIManager.ShowUiElement(nextState.m_uiElementName, "Jenga", instant);
        }

        ShowSharedUIElements(options, inFade);
    }

    /// <summary>
    /// With autoHideUnderElements, the chain of under states is hidden in the same pass with the
    /// same instant flag.
    /// </summary>
    private void HideUI(ChangeStateOptions options, bool inFade = false) {
        bool animate = true;
        bool instant = false;

        AnimationMode hideAnimMode = options.m_currStateHideAnimMode;

        if (inFade) {
            animate = hideAnimMode == AnimationMode.InstantActionWhenFaded ||
                hideAnimMode == AnimationMode.AnimateWhenFaded;

            instant = hideAnimMode == AnimationMode.InstantActionWhenFaded;
        }
        else {
            animate = hideAnimMode == AnimationMode.AnimateImmediately;
        }

        if (animate) {
            UIManager.HideUiElement(m_uiElementName, "Jenga", instant);

            if (options.m_autoHideUnderElements &&
                m_activeUnderState != null) {

                IState state = StateMachine.Instance.GetState(options.m_nextStateName);
                HideUnderUIElements(state, instant);
            }
        }

        HideSharedUIElements (options, inFade);
    }

    /// <summary>
    /// Walks the chain of screens left visible with None. It drops the link, then hides each one
    /// unless the next state uses the same element, so two states under each other end the walk.
    /// </summary>
    private void HideUnderUIElements(IState nextState, bool instantAction) {
        if (m_activeUnderState != null) {
            IState underState = m_activeUnderState;
            m_activeUnderState = null;

            if (underState.m_uiElementName != nextState.m_uiElementName) {
                UIManager.HideUiElement(underState.m_uiElementName,
                                        "Jenga", instantAction);
            }

            underState.HideUnderUIElements(nextState, instantAction);
        }
    }

    /// <summary>
    /// Returns at once while a fade is pending or when this state does not handle the UI. Without a
    /// fade, EnableState switches states before the UI passes run. With a fade, that switch waits
    /// for ChangeToNextState. Example: A changes to B with hide mode None, so A stays visible as
    /// B's under state. If B later changes to C with autoHideUnderElements and AnimateImmediately,
    /// B's element is hidden, then A's unless C uses the same element.
    /// </summary>
    public virtual void ChangeState(ChangeStateOptions options) {
        if (!IsUInterfaceHandle || m_isChangingStateUseFade)
            return;

        m_currChangeStateOptions = options;
        m_nextState = StateMachine.Instance.GetState(options.m_nextStateName);

        if (options.m_useFade) {
            m_isChangingStateUseFade = true;
            UIController.Instance.FadeIn(OnFadeInCompleted, options.m_isShowText);
        }
        else {
            StateMachine.Instance.EnableState(options.m_nextStateName);
        }

        if (m_currChangeStateOptions.m_currStateHideAnimMode == AnimationMode.None) {
            // The link is stored on the next state, so it is that state's later transition that
            // can hide this one.
            m_nextState.m_activeUnderState = this;
        }

        HideUI(m_currChangeStateOptions, false);
        ShowUI(m_currChangeStateOptions, false);
    }

    public void ChangeState(ChangeStateOptionsContainer optionsContainer) {
        ChangeState(optionsContainer.m_changeStateOptions);
    }

    /// <summary>
    /// Uses the first container on this GameObject whose m_containerName matches. If none matches,
    /// only a warning is logged and no transition starts.
    /// </summary>
    public void ChangeStateByContainerName(string optionsContainerName) {
        ChangeStateOptionsContainer optionsContainer = null;

        foreach (ChangeStateOptionsContainer container in m_changeStateOptionContainers) {
            if (container.m_containerName == optionsContainerName) {
                optionsContainer = container;
                break;
            }
        }

        if (optionsContainer != null) {
            ChangeState(optionsContainer);
        }
        else {
            Debug.LogWarning("ChangeState() change options container not found with name " + optionsContainerName);
        }
    }

    public void ChangeState(string stateName, bool useFade = false, bool isShowText = false, AnimationMode currStateHideAnimMode = AnimationMode.AnimateImmediately,
                            AnimationMode nextStateShowAnimMode = AnimationMode.AnimateImmediately, bool autoHideUnderElements = false) {
        ChangeStateOptions options;

        options = new ChangeStateOptions();
        options.m_currStateHideAnimMode = currStateHideAnimMode;
        options.m_nextStateShowAnimMode = nextStateShowAnimMode;
        options.m_nextStateName = stateName;
        options.m_useFade = useFade;
        options.m_autoHideUnderElements = autoHideUnderElements;
        options.m_isShowText = isShowText;

        ChangeState(options);
    }

    /// <summary>
    /// Waits 0.1 seconds before the faded pass. Invoke finds the method by its name string, so
    /// renaming ChangeToNextState breaks the call.
    /// </summary>
    protected virtual void OnFadeInCompleted() {
        Invoke("ChangeToNextState", 0.1f); 
    }

    /// <summary>
    /// Clears the fade flag first so the new state can take clicks and transitions again. Without
    /// m_autoFadeOutWhenEnable, FadeOut has to be called separately, for example through
    /// FadeOutWithDelay.
    /// </summary>
    private void ChangeToNextState() {
        m_isChangingStateUseFade = false;

        if (m_nextState.m_autoFadeOutWhenEnable) {
            UIController.Instance.FadeOut();
        }

        StateMachine.Instance.EnableState(m_nextState.m_stateName);

        HideUI(m_currChangeStateOptions, true);
        ShowUI(m_currChangeStateOptions, true);
    }

    public void FadeOut() {
        UIController.Instance.FadeOut();
    }

    public void FadeOutWithDelay(float delay) {
        Invoke("FadeOut", delay);
    }

    /// <summary>
    /// StateMachine sends clicks and unhandled Escape presses only to the current state.
    /// </summary>
    public virtual void HandleButtonClick(UIButton button) {

    }

    public virtual void HandleButtonEscape() {

    }
}
