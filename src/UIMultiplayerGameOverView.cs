/*
 * Shows the post-match rewards of a multiplayer game. On enable, both reward animators are hidden.
 * For a finished match that the owner did not concede and that had at least one turn, a
 * match-completed event is sent to PlayFab. The reply carries the coin amount, the new balance,
 * the experience gained and the total experience. These update PlayerData and, if the view is
 * still visible, fill the reward texts and start a coroutine that reveals them in turn.
 */
using System;
using System.Collections;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;

public class UIMultiplayerGameOverView : MonoBehaviour
{
    public Animator m_expAnimator;
    public Animator m_moneyAnimator;

    public Text m_expCountText;
    public Text m_moneyCountText;

    private PlayState m_playState;
    /// <summary>
    /// Looked up by name from the state machine on first use and then cached. The as-cast leaves it
    /// null if the "Play" state is not a PlayState.
    /// </summary>
    private PlayState PlayState
    {
        get
        {
            if (m_playState == null)
            {
                m_playState = StateMachine.Instance.GetState("Play") as PlayState;
            }

            return m_playState;
        }
    }

    /// <summary>
    /// Unscaled time at which the event was sent, used to measure how long the reply took.
    /// </summary>
    private float m_endGameEventSendTime;

    private void OnEnable()
    {
        m_expAnimator.gameObject.SetActive(false);
        m_moneyAnimator.gameObject.SetActive(false);

        if (GameManager.Instance.CurrPlayState == GameManager.PlayState.End && !PlayState.WasOwnerConceded && GameManager.Instance.TurnCountInLastMatch > 0)
        {
            m_endGameEventSendTime = Time.unscaledTime;
            int ownerWin = PlayState.IsOwnerWin ? 1 : 0;

            PlayFabController.Instance.SendGameMatchCompletedEvent(GameManager.Instance.TurnCountInLastMatch, ownerWin, (errorCode, error, result) =>
            {
                if (errorCode == PlayFabController.ErrorCode.None)
                {
                    try
                    {
                        object amount = 0;
                        object balance = 0;
                        object exp = 0;
                        object totalExp = 0;

                        result.TryGetValue("amount", out amount);
                        result.TryGetValue("balance", out balance);
                        result.TryGetValue("exp", out exp);
                        result.TryGetValue("totalExp", out totalExp);

                        // Convert.ToInt32 converts the boxed values in the reply; a value it
                        // cannot convert throws and is caught below.
                        bool isShowMoney = Mathf.FloorToInt(Convert.ToInt32(amount)) > 0;
                        bool isShowExp = Convert.ToInt32(exp) > 0;
                        int newBalance = Convert.ToInt32(balance);

                        // A zero balance is not written, so the local money count is kept.
                        // Experience, by contrast, is written unconditionally.
                        if (newBalance > 0)
                        {
                            PlayerData.Instance.MoneyCout = newBalance;
                        }

                        PlayerData.Instance.Experience = Convert.ToInt32(totalExp);
                      
                        // A coroutine cannot be started on an inactive object. If the view closed
                        // before the reply arrived, only player data is updated.
                        if (gameObject.activeInHierarchy)
                        {
                            float deltaTime = Time.unscaledTime - m_endGameEventSendTime;
                            float rewardsDelay = 0.7f;
                            // Rewards appear about 0.7 s after the event was sent. A reply after
                            // 0.25 s waits another 0.45 s, and one after 1.2 s is clamped to no
                            // wait.
                            float delay = Mathf.Clamp(rewardsDelay - deltaTime, 0, rewardsDelay);

                            if (isShowExp)
                            {
                                m_expCountText.text = "+" + exp;
                            }

                            if (isShowMoney)
                            {
                                m_moneyCountText.text = "+" + amount;
                            }

                            StartCoroutine(ShowRewards(isShowExp, isShowMoney, delay));
                        }
                    }
                    catch (System.Exception exception)
                    {
                        Debug.LogWarning("UIMultiplayerGameOverView Exception:" + exception.Message + " Trace:" + exception.StackTrace);
                    }
                }
            });
        }
    }

    private IEnumerator ShowRewards(bool isShowExp, bool isShowMoney, float delay)
    {
        // Realtime waits keep the sequence running even when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(delay);

        if (isShowExp)
        {
            m_expAnimator.gameObject.SetActive(true);
            // Experience appears first and money 0.4 s later. Without experience, money appears
            // straight after the initial delay.
            yield return new WaitForSecondsRealtime(0.4f);
        }
        
        if (isShowMoney)
        {
            m_moneyAnimator.gameObject.SetActive(true);
        }  
    }
}
