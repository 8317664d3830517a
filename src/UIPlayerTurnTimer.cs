/*
 * Shows the current player's remaining move time as mm:ss. It subscribes to the timer event only
 * while enabled and refreshes the text on enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerTurnTimer : MonoBehaviour
{
    private Text m_timerText;


    private void Awake()
    {
        m_timerText = GetComponent<Text>();
    }

    private void OnEnable()
    {
        TimeManager.OnTimerChanged += OnTimerChanged;
        UpdateTimerText();
    }

    private void OnDisable()
    {
        TimeManager.OnTimerChanged -= OnTimerChanged;
    }

    private void OnTimerChanged()
    {
        UpdateTimerText();
    }

    
    private void UpdateTimerText()
    {
        int minutes = Mathf.FloorToInt(TimeManager.Instance.CurrPlayerMoveTime / 60f);
        // This starts as the total number of whole seconds and is reduced to the seconds within
        // the current minute below.
        int seconds = Mathf.FloorToInt(TimeManager.Instance.CurrPlayerMoveTime);

        var currSeconds = seconds % 60;
        // For example, 125.7 gives minutes 2 and seconds 125, which becomes 5, so the text is
        // "02:05"; 60.0 gives minutes 1 and seconds 60, which the next check turns into 0, so the
        // text is "01:00".
        seconds = seconds > 60 ? currSeconds : seconds;

        if (seconds == 60)
            seconds = 0;

        // Pads single digits with a leading zero.
        string minutesStr = minutes < 10 ? "0" + minutes.ToString() : minutes.ToString();
        string secondsStr = seconds < 10 ? "0" + seconds.ToString() : seconds.ToString();

        m_timerText.text = minutesStr + ":" + secondsStr;
    }
}
