/*
 * Runs the options panel: sound and music toggles tied to the audio controller's mute flags, a
 * Google account button, and a link to more games. The login button follows PlayFab authentication
 * through two static events, subscribed in Awake and removed in OnDestroy. These events disable
 * the button when authentication starts, and restore it, its label and the waiting screen when it
 * completes. A click while no authentication is running does one of two things: if the GPG
 * controller is already authenticated, it logs out of Google and re-authenticates; otherwise it
 * logs in with a Google account.
 */
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;

public class UIOptionsView : MonoBehaviour
{
    public UIToggleButton m_soundButton;
    public UIToggleButton m_musicButton;
    public UIButtonView m_loginGoogleButton;

    private void Awake()
    {
        PlayFabController.OnAutenticationStarted += OnAutenticationStarted;
        PlayFabController.OnAutenticationCompleted += OnAutenticationCompleted;
    }

    private void OnDestroy()
    {
        PlayFabController.OnAutenticationStarted -= OnAutenticationStarted;
        PlayFabController.OnAutenticationCompleted -= OnAutenticationCompleted;
    }

    private void Start()
    {
        // A toggle that is on means its channel is not muted, so the flag is inverted both here
        // and when clicks write it back.
        m_soundButton.ToggleValue = !AudioController.Instance.IsSFXMuted;
        m_musicButton.ToggleValue = !AudioController.Instance.IsMusicMuted;
    }

    private void SetAudioSnapshot()
    {
        // Applies both toggles at once with a 0.1 s transition, compared with 0.3 s for single
        // clicks.
        AudioController.Instance.SetMuteSFX(!m_soundButton.ToggleValue, 0.1f);
        AudioController.Instance.SetMuteMusic(!m_musicButton.ToggleValue, 0.1f);
    }

    public void OnSoundButtonClick()
    {
        // The toggle flips first so that the mute call reads the new value.
        m_soundButton.Toggle();
        AudioController.Instance.SetMuteSFX(!m_soundButton.ToggleValue, 0.3f);
    }

    public void OnMusicButtonClick()
    {
        m_musicButton.Toggle();
        AudioController.Instance.SetMuteMusic(!m_musicButton.ToggleValue, 0.3f);
    }

    public void OnGoogleLoginButtonClick()
    {
        // Clicks are ignored while the authentication state is anything other than Nothing.
        if (PlayFabController.Instance.AuthState == PlayFabController.AuthenticationState.Nothing)
        {
            UIController.Instance.ShowWaitingScreen();

            if (GPGController.Instance.IsAuthenticated)
            {
                m_loginGoogleButton.Interacteble = false;

                PlayFabController.Instance.LogoutGoogleAccount((errorCode, error) =>
                {   
                    if (errorCode == PlayFabController.ErrorCode.None)
                    {
                        // When Authenticate returns true, the button stays disabled and the
                        // waiting screen stays up, and OnAutenticationCompleted restores them.
                        // When it returns false, they are restored here.
                        if (!PlayFabController.Instance.Authenticate(false))
                        {
                            m_loginGoogleButton.Interacteble = true;
                            UIController.Instance.HideWaitingScreen();
                        }
                    }
                    else
                    {
                        m_loginGoogleButton.Interacteble = true;

                        // error can be null even when the code reports a failure, so it is checked
                        // before logging.
                        if (error != null)
                        {
                             Debug.Log("OnGoogleLoginButtonClick() " + error.Error + " :" + error.ErrorMessage);
                        }

                        UIController.Instance.HideWaitingScreen();
                        UIPopupManager.Instance.ShowPopup(PopupType.UnlinkServiceFailed, UIPopupManager.Instance.HandleButtonClickHidePopup);
                    }
                });
            }
            else
            {
                m_loginGoogleButton.Interacteble = false;

                PlayFabController.Instance.LoginWithGoogleAccount((success, errorCode, error) =>
                {
                    // The button and waiting screen are restored whatever the outcome; only a
                    // failure code adds a popup.
                    m_loginGoogleButton.Interacteble = true;
                    UIController.Instance.HideWaitingScreen();

                    if (errorCode != PlayFabController.ErrorCode.None)
                    { 
                         if (error != null)
                         {
                             Debug.Log("OnGoogleLoginButtonClick() " + error.Error + " :" + error.ErrorMessage);
                         }

                         UIPopupManager.Instance.ShowPopup(PopupType.LoginWithServiceFailed, UIPopupManager.Instance.HandleButtonClickHidePopup);
                    }
                });
            }
        }
    }

    public void OnMoreGamesButtonClick()
    {
        Application.OpenURL(GameUrls.Instance.GamesLink);
    }

    private void OnAutenticationStarted()
    {
        m_loginGoogleButton.Interacteble = false;
    }

    private void OnAutenticationCompleted(bool success, PlayFabError error)
    {
        int labelIndex = 0;

        // Label index 1 is chosen only when the current PlayFab login uses Google and the GPG
        // controller is authenticated; otherwise the index is 0.
        if (PlayFabController.Instance.CurrLoginPlatform == PlayFabController.AuthenticationServiceType.Google && GPGController.Instance.IsAuthenticated)
        {
            labelIndex = 1;
        }

        m_loginGoogleButton.SetLableTypeIndex(labelIndex);
        m_loginGoogleButton.Interacteble = true;
        UIController.Instance.HideWaitingScreen();
    }
}
