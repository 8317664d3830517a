/*
 * Runs the main menu. Init hides the rate button once the saved rate flag is nonzero, and Enable
 * shows the Menu sub-screen. Button clicks pick a game mode from the button's name and then switch
 * to PresetupGame. Escape first returns from any other sub-screen to Menu, and from Menu opens a
 * yes/no quit popup. m_quitPopup holds that popup while it is shown and is cleared by its hide
 * handler, so a second Escape does not open a second popup.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuState : IState
{
    public UIButton m_rateButton;
    private const string RATE_APP_SAVEKEY = "rate_app";

    UIPopup m_quitPopup;

    #region Overrided functions

    public override void Init()
    {
        base.Init();

        // The flag defaults to 0 when it was never saved, so the button shows until RateApp stores
        // 1.
        int rateApp = PlayerPrefs.GetInt(RATE_APP_SAVEKEY, 0);
        m_rateButton.gameObject.SetActive(rateApp == 0);
    }

    public override void Enable(IState previousState)
    {
        base.Enable(previousState);

        ShowSubScreen("Menu", true);
    }

    public override void Disable(IState nextState = null)
    {
        base.Disable(nextState);
    }

    public override void HandleButtonClick(UIButton button)
    {
        bool isContainName = false;
        string chageStateName = "PresetupGame";

        // The checks run in this order and match substrings, so a name containing both Online and
        // Pass picks Online. A name matching none of them changes neither the mode nor the state.
        if (button.name.Contains("Online"))
        {
            GameManager.Instance.Mode = GameManager.GameMode.Online;
            isContainName = true;
        }
        else if (button.name.Contains("Pass"))
        {
            GameManager.Instance.Mode = GameManager.GameMode.PassNPlay;
            isContainName = true;
        }
        else if (button.name.Contains("PVC"))
        {
            GameManager.Instance.Mode = GameManager.GameMode.VersusComp;
            isContainName = true;
        }

        if (isContainName)
        {
            ChangeState
                (chageStateName, false, false, AnimationMode.AnimateImmediately, AnimationMode.AnimateImmediately, false);
        }
    }

    public override void HandleButtonEscape()
    {
        if (CurrSubScreenName != "Menu")
        {
            ShowSubScreen("Menu");
        }
        else if (m_quitPopup == null)
        {
            ShowQuitPopup();
        }
    }

    #endregion

    #region Popup functions

    public void ShowQuitPopup()
    {
        m_quitPopup = UIPopupManager.Instance.ShowPopup("TwoButtons", OnPupupButtonClick, false, false);
        m_quitPopup.Message = Lean.Localization.LeanLocalization.GetTranslationText("pmQuit");
        m_quitPopup.MessageText.fontSize = 62;
        string yes = Lean.Localization.LeanLocalization.GetTranslationText("Yes").ToUpper();
        string no = Lean.Localization.LeanLocalization.GetTranslationText("No").ToUpper();

        m_quitPopup.SetTextWithButtonsNameContains("Left", yes);
        m_quitPopup.SetTextWithButtonsNameContains("Right", no);

        // OnPupupHidden clears m_quitPopup, which is what lets Escape open the quit popup again
        // later.
        m_quitPopup.OnHide += OnPupupHidden;
    }
               
    public void RateApp()
    {
        // Saving the flag before opening the link keeps the button hidden on later launches,
        // because Init reads the same key.
        PlayerPrefs.SetInt(RATE_APP_SAVEKEY, 1);
        m_rateButton.gameObject.SetActive(false);

        UnityEngine.Analytics.Analytics.CustomEvent("rate-app");

        Application.OpenURL(GameUrls.Instance.RateLink);
    }

    #endregion

    #region Local functions

    private void OnPupupButtonClick(UIPopup popup, Button button)
    {
        if (button.name.Contains("Left"))
        {
            // The quit is delayed 0.3 seconds through a string-named Invoke, so ApplicationQuit
            // must keep this exact name.
            Invoke("ApplicationQuit", 0.3f);
        }
        else if (button.name.Contains("Right"))
        {
            m_quitPopup.Hide(false);
        }
    }

    private void OnPupupHidden(UIPopup popup)
    {
        // Unsubscribing first means this handler runs once per popup shown.
        popup.OnHide -= OnPupupHidden;
        m_quitPopup = null;
    }

    private void ApplicationQuit()
    {
        Application.Quit();
    }

    #endregion
}
