/*
 * Wraps a DoozyUI UIElement as a popup that UIPopupManager shows, hides and stacks. Child texts,
 * buttons and the canvas are found on first access and cached, including inactive children. Show
 * stores a click callback and plays the element's in-animation. Button clicks reach that callback
 * only if listeners were attached, which Start does when m_initCallbackButtonsWhenStart is set.
 * When the out-animation finishes, OnHide is raised with this popup, which is how the manager
 * learns that a popup has gone.
 */
using System;
using System.Collections;
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

public class UIPopup : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty delegate, so it can be invoked without a null check even when nothing
    /// has subscribed.
    /// </summary>
    public event Action<UIPopup> OnHide = delegate { };

    public string m_popupName;

    public bool m_initCallbackButtonsWhenStart;
    public bool m_isAutoHandlingEscapePress;
    /// <summary>
    /// Read by UIPopupManager: while a popup with this flag and the same name is shown, another
    /// show request for that name returns null.
    /// </summary>
    public bool m_onlyOneInstance;

    /// <summary>
    /// Free-form per-popup data for callers; the popup itself never reads it.
    /// </summary>
    private Hashtable m_customProporties = new Hashtable();

    private Text m_messageText;
    private UIButton[] m_doozybuttons;
    private Button[] m_buttons;

    private bool m_isAnimate;

    private Action<UIPopup, Button> CallbackButtonClick;

    /// <summary>
    /// Kept so that the manager can hide the shared background in the same way once the last popup
    /// is gone.
    /// </summary>
    private bool m_instantActionWhenLastHiding;

    private UIElement m_doozyElement;
    private Canvas m_popupCanvas;

    public int PopupID { get; set; }

    public Hashtable CustomProporties
    {
        get
        {
            return m_customProporties;
        }

        set
        {
            m_customProporties = value;
        }
    }

    public bool IsActive
    {
        get
        {
            return gameObject.activeSelf;
        }
    }

    public string Message
    {
        set
        {
            MessageText.text = value;
        }
    }

    public bool InstantActionWhenLastHiding
    {
        get
        {
            return m_instantActionWhenLastHiding;
        }
    }

    /// <summary>
    /// Set by UIPopupManager on popups created from prefabs, which are destroyed after hiding
    /// instead of being reused.
    /// </summary>
    public bool DestroyWhenHidden { get; set; }

    public Text MessageText
    {
        get
        {
            if (m_messageText == null)
            {
                // The message text is the first child named exactly "MessageText". If there is
                // none, the field stays null and the search repeats on the next access.
                Text[] textComponents = GetComponentsInChildren<Text>(true);

                foreach (var text in textComponents)
                {
                    if (text.name == "MessageText")
                    {
                        m_messageText = text;
                        break;
                    }
                }
            }

            return m_messageText;
        }
    }

    public UIButton[] DoozyButtons
    {
        get
        {
            if (m_doozybuttons == null)
            {
                // Cached on first access, so buttons added afterwards are not seen; the same
                // applies to Buttons.
                m_doozybuttons = GetComponentsInChildren<UIButton>(true);
            }

            return m_doozybuttons;
        }
    }

    public Button[] Buttons
    {
        get
        {
            if (m_buttons == null)
            {
                m_buttons = GetComponentsInChildren<Button>(true);
            }

            return m_buttons;
        }
    }

    public UIElement DoozyElement
    {
        get
        {
            if (m_doozyElement == null)
            {
                m_doozyElement = GetComponent<UIElement>();
            }

            return m_doozyElement;
        }
    }

    public int SortingOrder
    {
        set
        {
            PopupCanvas.sortingOrder = value;
        }
    }

    private Canvas PopupCanvas
    {
        get
        {
            if (m_popupCanvas == null)
            {
                m_popupCanvas = GetComponent<Canvas>();
            }

            return m_popupCanvas;
        }
    }

    private void Awake()
    {
        DoozyElement.OnOutAnimationsFinish.AddListener(OnOutAnimationsFinish);
    }

    private void Start()
    {
        if (m_initCallbackButtonsWhenStart)
        {
            InitCallbackButtons();
        }
    }

    private void InitCallbackButtons()
    {
        Button[] buttons = Buttons;

        foreach (var button in buttons)
        {
            // The listener calls OnButtonClick, which reads the callback at click time, so the
            // callback passed to a later Show is the one used.
            button.onClick.AddListener(() => { OnButtonClick(button); });
        }
    }

    public Button GetButton(string doozyButtonName)
    {
        Button button = null;

        UIButton[] doozyButtons = DoozyButtons;

        // There is no break, so if several buttons share the name the last one found wins. The
        // result is null if none matches or the match has no Button.
        foreach (UIButton doozyButton in doozyButtons)
        {
            if (doozyButton.buttonName == doozyButtonName)
            {
                button = doozyButton.GetComponent<Button>();
            }
        }

        return button;
    }

    public Text GetTextWithButtonNameContains(string str)
    {
        Button[] buttons = Buttons;

        Text textComponent = null;

        foreach (var button in buttons)
        {
            // Matches a substring of the GameObject name, and the first match in hierarchy order
            // is used.
            if (button.name.Contains(str))
            {
                textComponent = button.GetComponentInChildren<Text>(true);
                break;
            }
        }

        return textComponent;
    }

    public void SetTextWithButtonsNameContains(string str, string text)
    {
        Text textComponent = GetTextWithButtonNameContains(str);

        if (textComponent != null)
        {
            textComponent.text = text;
        }
        else
        {
            Debug.LogWarning("Text in buttons not found!");
        }
    }

    public void SetButtonTextById(int id, string text)
    {
        // Ids index Buttons in GetComponentsInChildren order, and an id at or past the end is
        // ignored.
        if (id < Buttons.Length)
        {
            Buttons[id].GetComponentInChildren<Text>(true).text = text;
        }
    }

    public void Show(bool instantAction, Action<UIPopup, Button> callbackButtonClick)
    {
        CallbackButtonClick = callbackButtonClick;

        DoozyElement.gameObject.SetActive(true);
        m_isAnimate = true;
        DoozyElement.Show(instantAction);
    }

    public void Hide(bool instantAction = false)
    {
        DoozyElement.Hide(instantAction);
        m_instantActionWhenLastHiding = instantAction;
    }

    private void OnButtonClick(Button button)
    {
        // Clicks before the first Show, or with a null callback, do nothing.
        if (CallbackButtonClick != null)
        {
            CallbackButtonClick(this, button);
        }
    }

    private void OnOutAnimationsFinish()
    {
        OnHide(this);
    }
}
