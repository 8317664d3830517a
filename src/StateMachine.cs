/*
 * Singleton that owns every IState below it, keyed by m_stateName, and is the one place that
 * switches the current state. Awake calls Init on each state and wires every UIButton under the
 * master canvas to OnButtonClick; Start then enables m_startStateName. Clicks and Escape presses
 * go only to the current state. They are held back during a fade, and Escape goes to an open popup
 * instead.
 */
using DoozyUI;
using System;
using System.Collections.Generic;
using Velralix.Common;
using UnityEngine;
using UnityEngine.UI;

public class StateMachine : Singleton<StateMachine> {
    /// <summary>
    /// Both start as empty lambdas so they can be invoked with no subscribers.
    /// </summary>
    public static Action<IState, IState> OnChangedState = (IState a, IState b) => { };
    public static Action<string, IState> OnWillDisable = (string a, IState b) => { };

    public string m_startStateName;

    private Dictionary<string, IState> m_states = new Dictionary<string, IState>();
    private IState m_currentState;

    private UIButton m_lastClickedButton;

    public IState CurrState { get { return m_currentState; } }
    public UIButton LastClickedButton {  get { return m_lastClickedButton; } }

    void Awake() {
        // Unlike the button lookup below, no includeInactive flag is passed. Dictionary.Add throws
        // if two states share an m_stateName.
        IState[] gameStates = GetComponentsInChildren<IState>();

        foreach (IState st in gameStates) {
            st.Init();
            m_states.Add(st.m_stateName, st);
        }

        UICanvas canvas = UIManager.GetMasterCanvas();
        // Inactive buttons are included so that buttons on hidden screens are wired once at
        // startup. A plain Button without a UIButton is left to its own listeners.
        Button[] buttons = canvas.GetComponentsInChildren<Button>(true);

        foreach (Button btn in buttons)
        {
            UIButton doozyButton = btn.GetComponent<UIButton>();
            if (doozyButton != null)
            {
                doozyButton.OnClick.AddListener(() => { OnButtonClick(doozyButton); });
            }
        }
    }

    // Use this for initialization
    void Start () {
        EnableState(m_startStateName);
    }
	
	// Update is called once per frame
	void Update () {
        // Escape is ignored while the fading or waiting screen is up. If a popup is showing, the
        // press belongs to it even when it does not auto-handle Escape, so the state then gets
        // nothing.
        if (Input.GetKeyDown(KeyCode.Escape) &&
            UIController.Instance.IsFadingScreenActive == false &&
            UIController.Instance.IsWaitingScreenActive == false) {

            UIPopup lastPopup = UIPopupManager.Instance.GetLastShowenPopup();
            bool isStateEscape = true;

            if (lastPopup != null) {
                isStateEscape = false;

                if (lastPopup.m_isAutoHandlingEscapePress) {
                    lastPopup.Hide();
                }
            }

            if (isStateEscape && CurrState != null) {
                CurrState.HandleButtonEscape();
            }
        }
    }

    /// <summary>
    /// Throws for an unknown name and does nothing if that state is already current. The old state
    /// is disabled, the current state switched, OnChangedState raised, and then the new state is
    /// enabled. On the first call prevState is null.
    /// </summary>
    public void EnableState(string stateName) {
        IState nextState = m_states[stateName];

        if (!nextState.Equals(m_currentState)) {
            if (m_currentState != null) {
                m_currentState.Disable(nextState);
            }

            IState prevState = m_currentState;
            m_currentState = nextState;

            OnChangedState(prevState, m_currentState);

            m_currentState.Enable(prevState);
        }
    }

    public void ChangeState(ChangeStateOptionsContainer optionsContainer) {
        m_currentState.ChangeState(optionsContainer.m_changeStateOptions);
    }

    /// <summary>
    /// Unlike the IState overload, isShowText is not exposed and stays false. The current state's
    /// guards still apply.
    /// </summary>
    public void ChangeState(string stateName, bool useFade = false,
                                             IState.AnimationMode currStateHideAnimMode = IState.AnimationMode.AnimateImmediately,
                                             IState.AnimationMode nextStateShowAnimMode = IState.AnimationMode.AnimateImmediately, bool autoHideUnderElements = false)
    {
        IState.ChangeStateOptions options;

        options = new IState.ChangeStateOptions();
        options.m_currStateHideAnimMode = currStateHideAnimMode;
        options.m_nextStateShowAnimMode = nextStateShowAnimMode;
        options.m_nextStateName = stateName;
        options.m_useFade = useFade;
        options.m_autoHideUnderElements = autoHideUnderElements;

        m_currentState.ChangeState(options);
    }

    public void NotifyWillDisable(string nextStateName, IState state) {
        OnWillDisable(nextStateName, state);
    }

    public IState GetState(string stateName) {
        return m_states[stateName];
    }

    /// <summary>
    /// Clicks are dropped when no state is current, when it is disabled, or while its fade
    /// transition is pending. LastClickedButton changes only for delivered clicks.
    /// </summary>
    public void OnButtonClick(UIButton button) {
        if (m_currentState != null &&
            m_currentState.enabled &&
            !m_currentState.IsChangingStateUseFade) {

            m_lastClickedButton = button;
            m_currentState.HandleButtonClick(button);
        }
    }
}
