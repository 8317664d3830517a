/*
 * Keeps a stack of shown popups over a shared background element. A popup is taken first from
 * those placed under the DoozyUI master canvas; when no inactive one exists, a copy is made from
 * the prefabs in a Resources folder, with both sets keyed by m_popupName. Each show raises a
 * running sorting order by two, placing the popup above all others with the background one step
 * below it. Each hide lowers the order again and hides the background once the stack is empty. The
 * PopupType overload picks a one- or two-button layout, a localized message and Lean Localization
 * button labels, then relies on the name-based show.
 */
using System;
using System.Collections.Generic;
using DoozyUI;
using Lean.Localization;
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;

public class UIPopupManager : Singleton<UIPopupManager>
{
    public string m_popupPrefabsPath;
    public UIElement m_popupBackgroundElement;
    /// <summary>
    /// Base sorting order; the first popup is drawn at this value plus 2.
    /// </summary>
    public int m_sortingOrder;
    public Transform m_popupParent;

    /// <summary>
    /// Step per shown popup, which leaves one order between consecutive popups for the background.
    /// </summary>
    private static int ms_orderRange = 2;
    private int m_currSortingOrder;

    private Canvas m_popupBackgroundCanvas;

    private Dictionary<string, UIPopup> m_popups = new Dictionary<string, UIPopup>();
    private Dictionary<string, UIPopup> m_popupPrefabs = new Dictionary<string, UIPopup>();

    /// <summary>
    /// Shown popups in the order they were shown; the last entry is the topmost.
    /// </summary>
    private List<UIPopup> m_shownPopups = new List<UIPopup>();
    private List<UIPopup> m_queuePopups = new List<UIPopup>();

    private Transform PopupParent
    {
        get { return m_popupParent; }
    }

    private void Awake()
    {
        m_currSortingOrder = m_sortingOrder;
        m_popupBackgroundCanvas = m_popupBackgroundElement.GetComponent<Canvas>();

        UICanvas masterCanvas = UIManager.GetMasterCanvas(false);
        UIPopup[] popups = masterCanvas.GetComponentsInChildren<UIPopup>();

        foreach (var popup in popups)
        {
            // Dictionary.Add throws on a repeated key, so popup names under the master canvas must
            // be unique, and the same holds for prefab names below.
            m_popups.Add(popup.m_popupName, popup);
        }

        // Loads every UIPopup prefab under m_popupPrefabsPath inside a Resources folder.
        UIPopup[] prefabs = Resources.LoadAll<UIPopup>(m_popupPrefabsPath);

        foreach (UIPopup prefab in prefabs)
        {
            m_popupPrefabs.Add(prefab.m_popupName, prefab);
        }
    }

    public UIPopup ShowPopup(PopupType popupType, Action<UIPopup, Button> OnPupupButtonClick = null, Action<UIPopup> OnPopupHidden = null, int fontSize = 52, string messageKey = "")
    {
        // Every type uses the "OneButton" popup except ConfirmReturnToGame, which uses
        // "TwoButtons". Custom takes its message from messageKey, and types not listed keep an
        // empty key.
        string popupName = "OneButton";
        string localizationKey = string.Empty;

        switch (popupType)
        {
            case PopupType.Custom:
                localizationKey = messageKey;
                break;
            case PopupType.Disconnect:
                localizationKey = "pmDisconnect";
                break;
            case PopupType.FailedConnection:
                localizationKey = "pmFailedConnection";
                break;
            case PopupType.FailedRejoin:
                localizationKey = "pmFailedRejoin";
                break;
            case PopupType.FailedConnectionToRoom:
                localizationKey = "pmFailedConnectionToRoom";
                break;
            case PopupType.OpponentNotRespond:
                localizationKey = "pmNotRespond";
                break;
            case PopupType.ConfirmReturnToGame:
                popupName = "TwoButtons";
                localizationKey = "pmConfirmReturnToGame";
                break;
            case PopupType.DisconnectInGame:
                localizationKey = "pmDisconnectInGame";
                break;
            case PopupType.UpdateServerDataFailure:
                localizationKey = "pmUpdateServerDataFailure";
                break;
            case PopupType.PurchaseFailedByNotConnect:
                localizationKey = "pmPurchaseFailedByNotConnect";
                break;
            case PopupType.LoginWithServiceFailed:
                localizationKey = "pmLoginWithServiceFailed";
                break;
            case PopupType.UnlinkServiceFailed:
                localizationKey = "pmUnlinkServiceFailed";
                break;
            case PopupType.PurchaseByRMFailed:
                localizationKey = "pmPurchaseByRMFailed";
                break;
            default:
                break;
        }

        // This call returns null when a single-instance popup with this name is already shown, and
        // then nothing more is shown.
        UIPopup popup = ShowPopup(popupName, OnPupupButtonClick);
        if (popup == null)
        {
            return null;
        }
        // Several types share one popup, so callers can read the PopupType back from PopupID.
        popup.PopupID = (int)popupType;

        // Set on every typed popup regardless of its prefab setting.
        popup.m_isAutoHandlingEscapePress = true;
        popup.Message = LeanLocalization.GetTranslationText(localizationKey);
        popup.MessageText.fontSize = fontSize;

        if (OnPopupHidden != null)
        {
            popup.OnHide += OnPopupHidden;
        }

        if (popupType == PopupType.ConfirmReturnToGame)
        {
            string button1Text = LeanLocalization.GetTranslationText("Yes");
            string button2Text = LeanLocalization.GetTranslationText("No");

            // Ids 0 and 1 follow the order of the buttons in the popup's hierarchy.
            popup.SetButtonTextById(0, button1Text);
            popup.SetButtonTextById(1, button2Text);
        }
        else
        {
            string button1Text = LeanLocalization.GetTranslationText("Ok");
            popup.SetButtonTextById(0, button1Text);
        }

        return popup;
    }

    public void HandleButtonClickHidePopup(UIPopup popup, Button button)
    {
        popup.Hide(false);
    }

    private UIPopup GetInactivePopup(string pupupName, out bool containInScene)
    {
        UIPopup popup = null;
        containInScene = false;

        if (m_popups.ContainsKey(pupupName))
        {
            // containInScene reports whether the name is registered in the scene, even when that
            // instance is busy.
            containInScene = true;
            popup = m_popups[pupupName];

            if (popup.IsActive)
            {
                // A scene popup that is already showing is not reused. The caller then makes a
                // fresh copy from the prefab, so the same name can be stacked several times.
                popup = null;
            }
        }

        return popup;
    }

    private UIPopup CreatePopup(string pupupName)
    {
        UIPopup popup = null;
        
        if (m_popupPrefabs.ContainsKey(pupupName))
        {
            GameObject prefab = m_popupPrefabs[pupupName].gameObject;
            GameObject popupObj = Instantiate(prefab);
            // worldPositionStays false keeps the prefab's local layout under the parent. Resetting
            // the name removes the "(Clone)" suffix that Unity adds to instantiated objects.
            popupObj.transform.SetParent(PopupParent, false);
            popupObj.name = prefab.name;
            popup = popupObj.GetComponent<UIPopup>();

            // Puts the new copy into its hidden state at once, before ShowPopup calls Show on it.
            popup.DoozyElement.startHidden = false;
            popup.DoozyElement.Hide(true);
            // Copies made here are destroyed by OnPopupHide once hidden.
            popup.DestroyWhenHidden = true;
        }
        else
        {
            Debug.LogWarning("CreatePopup() popup not found with name: " + pupupName);
        }

        return popup;
    }

    public UIPopup ShowPopup(string pupupName, Action<UIPopup, Button> callbackPopupButtonClick = null
        , bool addQueue = false, bool instantAction = false)
    {
        bool containInScene;

        // The single-instance check applies only to shown popups with m_onlyOneInstance set,
        // compared by name.
        foreach (UIPopup uiPopup in m_shownPopups)
        {
            if (uiPopup.m_onlyOneInstance && (uiPopup.m_popupName == pupupName))
            {
                return null;
            }
        }
        
        UIPopup popup = GetInactivePopup(pupupName, out containInScene);

        if (popup == null)
        {
            popup = CreatePopup(pupupName);
        }

        // Subscribed on each show and removed in OnPopupHide, so a reused scene popup carries one
        // manager handler at a time.
        popup.OnHide += OnPopupHide;

        // Example: with m_sortingOrder 10, the first popup gets 12 and the background 11. A second
        // popup gets 14 and the background moves to 13, covering the first popup.
        m_currSortingOrder += ms_orderRange;
        popup.SortingOrder = m_currSortingOrder;
        m_popupBackgroundCanvas.sortingOrder = m_currSortingOrder - 1;

        popup.Show(instantAction, callbackPopupButtonClick);

        m_popupBackgroundElement.gameObject.SetActive(true);

        m_shownPopups.Add(popup);
        m_popupBackgroundElement.Show(instantAction);

        return popup;
    }

    public void HideLastPopup(bool instantAction = false)
    {
        if (m_shownPopups.Count > 0)
        {
            // The top popup leaves the stack at once; when OnPopupHide later calls List.Remove,
            // there is nothing left to remove.
            int popupIndex = m_shownPopups.Count - 1;

            UIPopup popup = m_shownPopups[popupIndex];
            popup.Hide(instantAction);
            m_shownPopups.RemoveAt(popupIndex);

            // With an instant hide, the bookkeeping in OnPopupHide runs directly here.
            if (instantAction)
            {
                OnPopupHide(popup);
            }
        }
    }

    public UIPopup GetLastShowenPopup()
    {
        UIPopup popup = null;

        if (m_shownPopups.Count > 0)
        {
            int popupIndex = m_shownPopups.Count - 1;
            popup = m_shownPopups[popupIndex];
        }

        return popup;
    }

    private void OnPopupHide(UIPopup popup)
    {
        popup.OnHide -= OnPopupHide;

        m_shownPopups.Remove(popup);

        // The counter drops regardless of which popup closed. After the second of two popups
        // closes, the counter returns to 12 and the background to 11.
        m_currSortingOrder -= ms_orderRange;

        m_popupBackgroundCanvas.sortingOrder = m_currSortingOrder - 1;

        if (m_shownPopups.Count == 0)
        {
            // The background hides with the same instant flag that the last popup's own hide used.
            m_popupBackgroundElement.Hide(popup.InstantActionWhenLastHiding);
        }

        if (popup.DestroyWhenHidden)
        {
            Destroy(popup.gameObject);
        }
    }
}
