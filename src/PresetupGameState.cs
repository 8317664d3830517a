/*
 * Runs the pre-game screen for the current GameManager mode. On Enable it activates the matching
 * one of three views and labels the play button. In Online mode, a disconnected or unfinished
 * match turns the button into return-to-game, and pressing it asks for confirmation in a
 * two-button popup before going to MultiplayerPrepare. The IsReturnToGameEnabled setter keeps the
 * label in step with the flag.
 */
using DoozyUI;
using Lean.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;
using Object = UnityEngine.Object;

public class PresetupGameState : IState
{
    public GameObject m_onlineView;
    public GameObject m_pvcView;
    public GameObject m_pnpView;

    public UIButton m_playButton;


    private bool m_isReturnToGameEnabled;
    private Text   m_playButtonText;

    private bool IsReturnToGameEnabled { get => m_isReturnToGameEnabled;
        set {
            m_isReturnToGameEnabled = value;

            UpdatePlayButton();
        } }

    /// <summary>
    /// Found lazily among the play button's children, inactive ones included, then cached.
    /// </summary>
    private Text PlayButtonText {
        get {
            if (m_playButtonText == null) {
                m_playButtonText = m_playButton.GetComponentInChildren<Text>(true);
            }

            return m_playButtonText;
        }
    }

    public override void Enable(IState previousState)
    {
        base.Enable(previousState);

        bool isOnlineModeActive = GameManager.Instance.Mode == GameManager.GameMode.Online;
        bool isPVCModeActive    = GameManager.Instance.Mode == GameManager.GameMode.VersusComp;
        bool isTwoPlayerActive  = GameManager.Instance.Mode == GameManager.GameMode.PassNPlay;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // The label is reset to Play first. Only in Online mode is the return flag evaluated
        // again, which may switch the label back; outside it the field keeps its earlier value.
        PlayButtonText.text = LeanLocalization.GetTranslationText("Play").ToUpper();

        switch (GameManager.Instance.Mode)
        {
            case GameManager.GameMode.Online:
                break;
            case GameManager.GameMode.VersusComp:
                isPVCModeActive = true;
                break;
            case GameManager.GameMode.PassNPlay:
                break;
        }

        m_onlineView.SetActive(isOnlineModeActive);
        m_pvcView.SetActive(isPVCModeActive);
        m_pnpView.SetActive(isTwoPlayerActive);

        if (GameManager.Instance.Mode == GameManager.GameMode.Online)
        {
            IsReturnToGameEnabled = GameManager.Instance.WasArbitraryDisconnected || GameManager.Instance.WasUnfinishedMatch;
        }
    }

    public override void Disable(IState nextState = null)
    {
        base.Disable(nextState);
    }

    /// <summary>
    /// Dispatches by button name. Play in Online mode either opens the confirmation popup or clears
    /// IsReturnToGame and goes to MultiplayerPrepare without a fade. Both local modes go to
    /// LocalGamePrepare with a fade that shows text. Other names and modes do nothing.
    /// </summary>
    public override void HandleButtonClick(UIButton button)
    {
        if (button == null) {
            return;
        }

        if (button.buttonName == "Back"){
            ChangeState("MainMenu");
        }
        else if (button.buttonName == "Play")
        {
            switch (GameManager.Instance.Mode)
            {
                case GameManager.GameMode.Online:
                    if (m_isReturnToGameEnabled) {
                        ShowUIConfirmationRetrunToGamePopup();
                    }
                    else {
                        GameManager.Instance.IsReturnToGame = false;

                        ChangeState("MultiplayerPrepare");
                    }
                    break;
                case GameManager.GameMode.VersusComp:
                    ChangeState("LocalGamePrepare", true, true);
                    break;
                case GameManager.GameMode.PassNPlay:
                    ChangeState("LocalGamePrepare", true, true);
                    break;
            }
        }
        else if (button.buttonName == "AddGems") {
            UIPopupManager.Instance.ShowPopup("GemStore");
        }
    }

    public override void HandleButtonEscape() {
        ChangeState("MainMenu");
    }

    /// <summary>
    /// The left button confirms and the right one declines; OnReturnToGamePupupButtonClick matches
    /// both by name. Escape hides this popup through StateMachine.Update because
    /// m_isAutoHandlingEscapePress is set.
    /// </summary>
    public void ShowUIConfirmationRetrunToGamePopup() {
        UIPopup popup = UIPopupManager.Instance.ShowPopup("TwoButtons",
                                                      OnReturnToGamePupupButtonClick);
        popup.PopupID = (int)PopupType.ConfirmReturnToGame;
        popup.Message = LeanLocalization.GetTranslationText("pmConfirmReturnToGame");
        popup.MessageText.fontSize = 52;
        popup.m_isAutoHandlingEscapePress = true;

        string txtYes = LeanLocalization.GetTranslationText("Yes").ToUpper();
        string txtNo  = LeanLocalization.GetTranslationText("No").ToUpper();

        popup.SetTextWithButtonsNameContains("Left", txtYes);
        popup.SetTextWithButtonsNameContains("Right", txtNo);
    }

    /// <summary>
    /// Any button whose name lacks Left counts as declining. ResetReturnGameState is called, and
    /// the setter relabels the play button.
    /// </summary>
    private void OnReturnToGamePupupButtonClick(UIPopup popup, Button button) {
        if (button.name.Contains("Left")) {
            GameManager.Instance.IsReturnToGame = true;

            ChangeState("MultiplayerPrepare");
            popup.Hide();
        }
        else {
            GameManager.Instance.ResetReturnGameState();

            IsReturnToGameEnabled = false;
            popup.Hide();
        }
    }

    private void UpdatePlayButton() {
        string translation = string.Empty;

        if (IsReturnToGameEnabled) {
            translation = LeanLocalization.GetTranslationText("ReturnToGame");
        }
        else {
            translation = LeanLocalization.GetTranslationText("Play");
        }

        PlayButtonText.text = translation.ToUpper();
    }
}
