/*
 * Badge showing a player's level that slides and fades in and out with DOTween. Awake records the
 * original colors of the child Text and Image and makes fully transparent copies of them. PlayShow
 * starts from the transparent colors and tweens to the originals. PlayHide tweens back to
 * transparent and deactivates the object when done. Hide stops all tweens immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIPlayerLevelView : MonoBehaviour
{
    private Image m_background;
    private Text m_levelText;

    private RectTransform m_rectTrans;

    /// <summary>
    /// The original colors, used as fade-in targets.
    /// </summary>
    private Color m_sourceTextColor;
    private Color m_sourceBackgroundColor;

    /// <summary>
    /// Copies of the original colors with alpha 0, used as the start and fade-out values.
    /// </summary>
    private Color m_startTextColor;
    private Color m_startBackgroundColor;


    public float Width
    {
        get { return m_rectTrans.rect.width; }
    }


    private void Awake()
    {
        // The first Image and Text found in the hierarchy, which can include this object itself.
        m_background = GetComponentInChildren<Image>(true);
        m_levelText = GetComponentInChildren<Text>(true);

        m_rectTrans = GetComponent<RectTransform>();

        m_sourceTextColor = m_levelText.color;
        m_sourceBackgroundColor = m_background.color;

        m_startTextColor = m_sourceTextColor;
        m_startTextColor.a = 0f;

        m_startBackgroundColor = m_sourceBackgroundColor;
        m_startBackgroundColor.a = 0f;
    }

    public void PlayShow(int level, Vector2 startPosition, Vector2 targetPosition, float duration, float delay)
    {
        gameObject.SetActive(true);

        m_rectTrans.anchoredPosition = startPosition;

        m_levelText.color = m_startTextColor;
        m_background.color = m_startBackgroundColor;
        // Levels above 999 are shown as "999".
        m_levelText.text = level > 999 ? "999" : level.ToString();

        // The color and position tweens share the same duration and delay, so they run together.
        m_levelText.DOColor(m_sourceTextColor, duration)
            .SetDelay(delay);

        m_background.DOColor(m_sourceBackgroundColor, duration)
            .SetDelay(delay);

        m_rectTrans.DOAnchorPos(targetPosition, duration)
            .SetDelay(delay);
    }

    public void PlayHide(float duration)
    {
        m_levelText.DOColor(m_startTextColor, duration);

        // Completion is tied to the background fade. It stops any remaining text and position
        // tweens before the object is deactivated.
        m_background.DOColor(m_startBackgroundColor, duration)
            .OnComplete(delegate
            {
                m_levelText.DOKill();
                m_rectTrans.DOKill();

                gameObject.SetActive(false);
            });
    }

    public void Hide()
    {
        // Kills tweens without completing them, so no PlayHide callback runs afterward.
        m_background.DOKill();
        m_levelText.DOKill();
        m_rectTrans.DOKill();

        gameObject.SetActive(false);
    }
}
