/*
 * Drives ad display from game events. It starts the mediation system once player data is ready,
 * shows a banner during games and match preparation, hides it on menus, and may show an
 * interstitial after a game longer than 20 seconds. Most banner and interstitial handlers check
 * PlayerData.AdDisabled first, while the rewarded-video path does not. A finished rewarded video
 * is reported to PlayFab, and the balance it returns becomes the player's money. All handlers are
 * subscribed in Awake, so nothing reacts before that runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Velralix.AdMediation;
using Velralix.Common;
using PlayFab;
using PlayFab.Json;

public class AdsController : Singleton<AdsController>
{
    private float m_startGameTime;

    private int m_fetchBannerTurnCount;
    private int m_fetchBannerLimitTurns;
    private bool m_isFirstGameInSession;
    private int m_adImpressionCount;

    private void Awake()
    {
        m_isFirstGameInSession = true;
        // Unity's integer Random.Range excludes its upper bound, so a banner refetch comes every 6
        // to 11 ended turns.
        m_fetchBannerLimitTurns = UnityEngine.Random.Range(6, 12);

        AdMediationSystem.OnInitializeComplete += OnInitializeComplete;
        AdMediationSystem.OnAdNetworkEvent += OnAdNetworkEvent;
        GameManager.OnGameStarted += OnGameStarted;
        GameManager.OnEndGame += OnEndGame;
        GameManager.OnBrickLaidUp += OnBrickLaidUp;
        GameManager.OnPlayerTurnEnd += OnPlayerTurnEnd;
        PlayerData.OnInitialized += OnPlayerDataInitialized;
        PlayerData.OnAdDeisabledChanged += OnAdDeisabledChanged;
        StateMachine.OnChangedState += OnChangedState;
        UIController.OnTransitionScreenFadeInAnimationsFinish += OnTransitionScreenFadeInAnimationsFinish;
        UIController.OnTransitionScreenFadeOutAnimationsStart += OnTransitionScreenFadeOutAnimationsStart;
    }

    public void ShowRewardVideo()
    {
        AdMediationSystem.Show(AdType.Incentivized, null);
    }

    public void ShowInterstitial()
    {
        // Every request is counted, whether it is shown or not. Past six, even counts are skipped:
        // requests 1 to 7 show, 8 is skipped, 9 shows, 10 is skipped, and so on.
        m_adImpressionCount++;

        if (m_adImpressionCount > 6 && m_adImpressionCount % 2 == 0)
            return;

        AdMediationSystem.Show(AdType.Interstitial, null);
    }
    public void HideBanner()
    {
        AdMediationSystem.Hide(AdType.Banner);
    }

    private void OnPlayerDataInitialized()
    {
        // The mediation system starts only after player data exists, because OnInitializeComplete
        // reads AdDisabled from it.
        Singleton<AdMediationSystem>.Instance.Initialize();
    }
    private void OnAdDeisabledChanged()
    {
        if (Singleton<PlayerData>.Instance.AdDisabled)
        {
            AdMediationSystem.Hide(AdType.Banner);
        }
    }

    private void OnInitializeComplete()
    {
        if (!Singleton<PlayerData>.Instance.AdDisabled)
        {
            AdMediationSystem.Fetch(AdType.Banner, null);
            AdMediationSystem.Fetch(AdType.Interstitial, null);
            // The banner is loaded here but kept hidden until a game start or a preparation screen
            // shows it.
            AdMediationSystem.Hide(AdType.Banner);
        }

        // Rewarded videos are fetched even with ads disabled, since ShowRewardVideo does not check
        // the flag.
        AdMediationSystem.Fetch(AdType.Incentivized, null);
    }
    private void OnBrickLaidUp(JengaBrick brick)
    {
    }
    private void OnPlayerTurnEnd()
    {
        if (!Singleton<PlayerData>.Instance.AdDisabled)
        {
            m_fetchBannerTurnCount++;
            // The count restarts at zero after each refetch, so this fires when it reaches the
            // current limit. With a limit of 8, the eighth ended turn refetches and a new limit is
            // drawn.
            if (m_fetchBannerTurnCount % m_fetchBannerLimitTurns == 0)
            {
                m_fetchBannerLimitTurns = UnityEngine.Random.Range(6, 12);
                AdMediationSystem.Fetch(AdType.Banner, null);
                m_fetchBannerTurnCount = 0;
            }
        }
    }
    private void OnGameStarted()
    {
        if (!Singleton<PlayerData>.Instance.AdDisabled)
        {
            // The start time feeds the 20-second check in OnEndGame and is refreshed only while
            // ads are enabled.
            m_startGameTime = Time.realtimeSinceStartup;
            m_fetchBannerTurnCount = 0;
            AdMediationSystem.Show(AdType.Banner, null);
        }
    }
    private void OnEndGame()
    {
        if (!Singleton<PlayerData>.Instance.AdDisabled)
        {
            if (Time.realtimeSinceStartup - m_startGameTime > 20)
            {
                // Invoke finds the method by name, so renaming ShowInterstitial silently breaks
                // this delayed call.
                Invoke("ShowInterstitial", 2.25f);

            }

            AdMediationSystem.Hide(AdType.Banner);
        }
    }

    private void OnTransitionScreenFadeInAnimationsFinish()
    {
        if (!Singleton<PlayerData>.Instance.AdDisabled)
        {
            IState currState = Singleton<StateMachine>.Instance.CurrState;
            if (currState != null)
            {
                // The banner is shown only when the transition finishes fading in while a
                // preparation state is current.
                if (currState.m_stateName == "LocalGamePrepare" || currState.m_stateName == "MultiplayerPrepare")
                {
                    AdMediationSystem.Show(AdType.Banner, null);
                }
            }
        }
    }
    private void OnTransitionScreenFadeOutAnimationsStart()
    {
        if (!Singleton<PlayerData>.Instance.AdDisabled)
        {
            IState currState = Singleton<StateMachine>.Instance.CurrState;
            if (currState != null)
            {
                if (currState.m_stateName == "PresetupGame" || currState.m_stateName == "MainMenu")
                {
                    AdMediationSystem.Hide(AdType.Banner);
                }
            }
        }
    }

    private void OnAdNetworkEvent(AdNetworkAdapter network, AdType adType, AdEvent adEvent)
    {
        if (adEvent == AdEvent.IncentivizedComplete)
        {
            Singleton<UIController>.Instance.ShowWaitingScreen();
            // The waiting screen stays up until OnResponseRewardVideo, which hides it on both
            // success and failure.
            Singleton<PlayFabController>.Instance.SendRewardVideoCompletedEvent(Singleton<AdMediationSystem>.Instance.m_projectName, network.m_networkName, OnResponseRewardVideo);
        }
    }

    private void OnChangedState(IState previousState, IState nextState)
    {
        if (nextState.m_stateName == "PresetupGame" || nextState.m_stateName == "MainMenu")
        {
            // HideBanner is also invoked by name, 0.1 seconds later, and this runs whatever
            // AdDisabled says.
            Invoke("HideBanner", 0.1f);
        }
    }

    #region PlayFab Functions

    private void OnResponseRewardVideo(PlayFabController.ErrorCode errorCode, PlayFabError error, JsonObject responseData)
    {
        Singleton<UIController>.Instance.HideWaitingScreen();

        if (errorCode == PlayFabController.ErrorCode.None)
        {
            object balance = 0;
            if (responseData.TryGetValue("balance", out balance))
            {
                // The server's balance replaces the local money value rather than adding to it.
                Singleton<PlayerData>.Instance.MoneyCout = Convert.ToInt32(balance);
            }
            else
            {
                Debug.LogWarning("OnResponseRewardVideo() failed get value balance!");
            }
        }
        else
        {
            Singleton<UIPopupManager>.Instance.ShowPopup(PopupType.Custom, Singleton<UIPopupManager>.Instance.HandleButtonClickHidePopup, null, 52, "pmRewardVideoPFFailed");
        }
    }
    #endregion
}
