/*
 * Counts down a per-turn move time while the component is enabled; Unity calls Update only on
 * enabled behaviours, so enabled doubles as the running flag. OnTimerChanged fires on start,
 * roughly once per elapsed second, and at zero. Reaching zero also raises OnPlayerTurnTimeOut and
 * stops the timer. In a multiplayer game the master records the network time at turn start and
 * sends it to the other players. Those players pass it to StartTimerWithTurnStartTime, which
 * deducts the time already elapsed.
 */
using System;
using UnityEngine;
using Velralix.Common;

public class TimeManager : Singleton<TimeManager>
{
    public float m_moveTime = 75;

    private float m_currPlayerMoveTime;
    private float m_prevPlayerMoveTime;

    private float m_prevTimeScale = 1;

    private double m_turnStartTime;

    public static event Action OnPlayerTurnTimeOut = () => { };
    public static event Action OnTimerChanged = () => { };

    public float CurrPlayerMoveTime { get => m_currPlayerMoveTime; }
    public bool IsTimerEnabled { get => enabled; }
    public double TurnStartTime { get => m_turnStartTime; set => m_turnStartTime = value; }

    private void Update()
    {
        UpdateTimer();
    }


    /// <summary>
    /// Обновить таймер
    /// </summary>
    private void UpdateTimer()
    {
        // Time.deltaTime scales with Time.timeScale, so Pause also freezes the countdown.
        m_currPlayerMoveTime -= Time.deltaTime;

        if (m_currPlayerMoveTime <= 0)
        {
            m_currPlayerMoveTime = 0;

            OnTimerChanged();

            OnPlayerTurnTimeOut();

            StopTimer();
        }
        else if (m_prevPlayerMoveTime - m_currPlayerMoveTime >= 1)
        {
            m_prevPlayerMoveTime = m_currPlayerMoveTime;

            OnTimerChanged();
        }
    }

    /// <summary>
    /// Запустить таймер
    /// </summary>
    public void StartTimer()
    {
        m_currPlayerMoveTime = m_moveTime;
        m_prevPlayerMoveTime = m_currPlayerMoveTime;

        // Only the master stamps and broadcasts the turn start, and it sends only when other
        // players are available.
        if (GameManager.Instance.IsMultiplayerGame && NetworkManager.Instance.IsMasterPlayer)
        {
            m_turnStartTime = PhotonNetwork.time;

            if (NetworkManager.Instance.IsAvailabilityPlayers) 
            {
                NetworkManager.Instance.SendEvent(NetworkEventType.MasterPlayerStartTimer, m_turnStartTime, ReceiverGroup.Others, EventCaching.DoNotCache, sendReliable: true);
            }
        }

        OnTimerChanged();
        enabled = true;
    }

    /// <summary>
    /// Запуск таймера с началом хода игрока
    /// </summary>
    public void StartTimerWithTurnStartTime(double turnStartTime)
    {
        m_turnStartTime = turnStartTime;

        // For example, with a move time of 75 and a turn that started 20 s ago on the network
        // clock, 55 s remain. If more than 75 s have passed, the value is negative and the first
        // Update ends the turn.
        float pastTime = (float)(PhotonNetwork.time - m_turnStartTime);
        float leftOfMoveTime = m_moveTime - pastTime;

        StartTimerWithValue(leftOfMoveTime);
    }

    public void StartTimerWithValue(float time)
    {
        m_currPlayerMoveTime = time;
        m_prevPlayerMoveTime = m_currPlayerMoveTime;

        OnTimerChanged();
        enabled = true;
    }

    public void StartTimerWithRemoteTimeAfterRejoinPlayer()
    {
        // Reuses the turn start time stored earlier through the TurnStartTime setter.
        StartTimerWithTurnStartTime(TurnStartTime);
    }

    /// <summary>
    /// Остановить таймер
    /// </summary>
    public void StopTimer()
    {
        enabled = false;
    }

    public void Pause()
    {
        // The current scale is saved so that ResumeFromPause restores it rather than forcing 1.
        m_prevTimeScale = Time.timeScale;
        Time.timeScale = 0;
    }

    public void ResumeFromPause()
    {
        Time.timeScale = m_prevTimeScale;
    }
}
