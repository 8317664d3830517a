/*
 * Shows the player's gem count and animates it toward a new total. When the money-changed event
 * fires, the target is refreshed and the easing clock is reset. Update then moves the shown number
 * toward the target a step per frame until they match. A failed skin purchase triggers a shake
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;

public class UIGemView : MonoBehaviour
{
    public Animator m_shakeAnimator;
    public Text m_gemCountText;


    /// <summary>
    /// Target count, read from PlayerData whenever money changes.
    /// </summary>
    private int m_currGemCount;
    /// <summary>
    /// Count currently on screen; Update moves it toward m_currGemCount each frame.
    /// </summary>
    private int m_previousGemCount;
    /// <summary>
    /// Easing progress between 0 and 1, reset to 0 on every money change.
    /// </summary>
    private float m_time;


    private void Awake()
    {
        UISkinItemButton.OnBuySkinHandled += OnBuySkinHandled;
        PlayerData.OnMoneyChanged += OnMoneyChanged;
    }

    private void Start()
    {

    }

    private void OnEnable()
    {
        // Sync both counts on enable so the label starts at the real value with no count-up.
        m_currGemCount = PlayerData.Instance.MoneyCout;
        m_previousGemCount = m_currGemCount;
        m_gemCountText.text = m_currGemCount.ToString();
    }

    private void Update()
    {
        if(m_previousGemCount != m_currGemCount)
        {
            // Each frame eases from the last shown value, not the original one. For example, going
            // from 100 to 150 moves the start point closer to 150 every frame until the rounded
            // result reaches it and the if-branch stops running.
            var easedCount = Interpolation.EaseOutSine(m_previousGemCount, m_currGemCount, m_time);
            m_time = Mathf.Clamp01(m_time + Time.deltaTime);

            // Convert.ToInt32 rounds to the nearest integer instead of truncating.
            var shownCount = System.Convert.ToInt32(easedCount);
            m_previousGemCount = shownCount;
            m_gemCountText.text = shownCount.ToString();
        }
    }


    private void OnBuySkinHandled(bool success)
    {
        if(!success && m_shakeAnimator != null)
        {
            // Only a failed purchase shakes, and only if an animator is assigned.
            m_shakeAnimator.SetTrigger("Shake");
        }
    }

    private void OnMoneyChanged()
    {
        m_currGemCount = PlayerData.Instance.MoneyCout;
        m_time = 0f;
    }
}
