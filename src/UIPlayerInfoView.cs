/*
 * Shows the player's name, level and experience bar, and lets the player edit the name. When
 * player data or authentication arrives, or after the "PresetupGame" state is left, the values are
 * set instantly through SetExperienceValues. When the view is re-enabled with higher data than it
 * shows, a coroutine fills the bar instead, stepping one level at a time. A name edit is sent to
 * PlayFab, and the field is reverted to the stored name when the edit is rejected or fails.
 */
using PlayFab;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;

public class UIPlayerInfoView : MonoBehaviour
{
    public UIProgressBar m_levelBar;
    public InputField m_playerNameField;
    public Text m_levelText;
    public Animator m_levelUpAnimator;

    private int m_level;
    private float m_percentageExp;

    /// <summary>
    /// Setting this also updates the label, which shows "999+" above 999.
    /// </summary>
    private int Level
    {
        get { return m_level; }
        set
        {
            m_level = value;
            m_levelText.text = m_level > 999 ? "999+" : m_level.ToString();
        }
    }

    /// <summary>
    /// Setting this also pushes the value to the progress bar.
    /// </summary>
    private float PercentageExp
    {
        get { return m_percentageExp; }
        set 
        {
            m_percentageExp = value;
            m_levelBar.Value = m_percentageExp;
        }
    }


    private void Awake()
    {
        // Event subscriptions are removed again in OnDestroy.
        PlayFabController.OnAutenticationCompleted += OnAutenticationCompleted;
        PlayerData.OnInitialized += OnPlayerDataInitialized;
        StateMachine.OnChangedState += OnChangedState;

        m_playerNameField.onEndEdit.AddListener(OnPlayerNameFieldEndEdit);
    }

    private void OnDestroy()
    {
        PlayFabController.OnAutenticationCompleted -= OnAutenticationCompleted;
        PlayerData.OnInitialized -= OnPlayerDataInitialized;
        StateMachine.OnChangedState -= OnChangedState;
    }

    private void OnEnable()
    {
        // Skipped until the state machine has a current state.
        if (StateMachine.Instance.CurrState != null)
        {
            int currLevel = PlayerData.Instance.Level;
            float currPercentExp = PlayerData.Instance.PercentageExpInLevel;

            // Level and PercentageExp still hold what was last displayed, so comparing them with
            // PlayerData tells whether to animate.
            bool isLevelUp = Level < currLevel;

            m_playerNameField.text = PlayerData.Instance.PlayerName;

            if (isLevelUp || PercentageExp < currPercentExp)
            {
                StartCoroutine(AnimationLevelUp(isLevelUp, currLevel, currPercentExp));
            }
        }
    }

    /// <summary>
    /// Sets both values at once with no animation.
    /// </summary>
    public void SetExperienceValues(int level, float percentageExp)
    {
        PercentageExp = percentageExp;
        Level = level;
    }


    /// <summary>
    /// Each call animates one level's worth of bar. On a level-up pass the bar fills to 1, then the
    /// level goes up by one and the coroutine starts itself again. For example, showing level 3 at
    /// 0.5 when the data says level 5 at 0.2 fills to 1, moves to level 4, fills to 1, moves to
    /// level 5, then fills to 0.2.
    /// </summary>
    private IEnumerator AnimationLevelUp(bool isLevelUp, int currLevel, float currExp)
    {
        float expTarget = isLevelUp ? 1f : currExp;
        float fraction = 0f;

        while (!Mathf.Approximately(PercentageExp, expTarget))
        {
            yield return new WaitForEndOfFrame();

            // Fraction grows by 0.25 per unscaled second, so it reaches 1 after about 4 seconds
            // even when timeScale is 0.
            fraction = Mathf.Clamp01(fraction + 0.25f * Time.unscaledDeltaTime);
            // Eases from the current bar value each frame, so the start point keeps moving toward
            // the target.
            PercentageExp = Interpolation.EaseInOutCirc(PercentageExp, expTarget, fraction);
        }

        if(isLevelUp)
        {
            PercentageExp = 0f;
            Level++;

            m_levelUpAnimator.SetTrigger("LevelUp");

            yield return new WaitForSeconds(0.1f);

            // Another level-up pass runs only while the shown level is still below the target
            // level.
            StartCoroutine(AnimationLevelUp(Level < currLevel, currLevel, currExp));
        }
    }

    private void OnPlayerDataInitialized()
    {
        SetExperienceValues(PlayerData.Instance.Level, PlayerData.Instance.PercentageExpInLevel);
        m_playerNameField.text = PlayerData.Instance.PlayerName;
    }

    private void OnPlayerNameFieldEndEdit(string value)
    {
        // Unchanged names are ignored.
        if(value != PlayerData.Instance.PlayerName)
        {
            // An empty field or a logged-out session restores the stored name without any request.
            if(m_playerNameField.text.Length > 0 && PlayFabController.Instance.IsLoggedIn)
            {
                PlayFabController.Instance.SendUpdateDisplayName(value, (errorCode, error) =>
                {
                    if (errorCode == PlayFabController.ErrorCode.None)
                    {
                        PlayerData.Instance.PlayerName = value;
                        m_playerNameField.text = value;
                    }
                    else
                    {
                        // On a logged-out error, re-authentication is started before the name is
                        // reverted and the failure popup is shown.
                        if(errorCode == PlayFabController.ErrorCode.UserUnloggined)
                        {
                            PlayFabController.Instance.Authenticate();
                        }

                        m_playerNameField.text = PlayerData.Instance.PlayerName;

                        UIPopupManager.Instance.ShowPopup(PopupType.UpdateServerDataFailure,
                            OnPupupButtonClick: UIPopupManager.Instance.HandleButtonClickHidePopup);
                    }
                });
            }
            else
            {
                m_playerNameField.text = PlayerData.Instance.PlayerName;
            }
        }
    }

    private void OnChangedState(IState previousState, IState currentState)
    {
        // Refreshed without animation after leaving "PresetupGame", and only while the view is
        // active.
        if(previousState != null && previousState.m_stateName == "PresetupGame")
        {
            if(gameObject.activeInHierarchy && gameObject.activeSelf)
                SetExperienceValues(PlayerData.Instance.Level, PlayerData.Instance.PercentageExpInLevel);
        }
    }

    private void OnAutenticationCompleted(bool success, PlayFabError error)
    {
        m_playerNameField.text = PlayerData.Instance.PlayerName;
        SetExperienceValues(PlayerData.Instance.Level, PlayerData.Instance.PercentageExpInLevel);
    }
}
