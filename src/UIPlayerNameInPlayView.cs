/*
 * Announces whose turn it is by sliding the player's name into place over a background panel. In
 * multiplayer it also adds a level badge beside the name. OnPlayerTurnStarted only schedules the
 * display, and Update shows it once the delay has passed. Three text objects are reused in turn:
 * each new name takes an inactive one, and the previous name fades out and deactivates, which
 * frees it again. Game start resets the texts, badges and background, and game end cancels any
 * display still waiting.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerNameInPlayView : MonoBehaviour
{
    public Vector2 m_posWhenLocalGameMode;
    public Vector2 m_posWhenMultiplayerMode;
    public Image m_backgroundImage;
    public UIPlayerLevelView[] m_levelViews;

    private RectTransform m_background;

    /// <summary>
    /// Three texts: the template child plus two clones made in Awake.
    /// </summary>
    private RectTransform[] m_textPool;

    private RectTransform m_soruceText;
    private RectTransform m_currText;
    private Color m_finalTextColor;

    private float m_textWidth;
    private float m_textHeight;

    private Text m_levelText;
    private Image m_levelBackground;


    /// <summary>
    /// Set while a display is waiting for its delay; the fields below hold its arguments.
    /// </summary>
    private bool m_isStarted;
    private float m_currTime;
    private float m_delay;
    private string m_strText;
    private Vector2 m_textStartPosition;
    private Color m_startColor;

    private UIPlayerLevelView m_currLevelView;

    private Color m_backgroundColor;
    private float m_showLevelDalay;


    private bool IsMultiplayerGame
    {
        get { return GameManager.Instance.IsMultiplayerGame; }
    }

    private Vector2 PlayerNamePosition
    {
        get 
        {
            return IsMultiplayerGame ? m_posWhenMultiplayerMode : m_posWhenLocalGameMode;
        }
    }

    /// <summary>
    /// Name position with x forced to 0 and y raised by 10. For example, (50, -20) becomes (0,
    /// -10).
    /// </summary>
    private Vector2 BackgroundPosition
    {
        get
        {
            var res = PlayerNamePosition;
            res.x = 0f;
            res.y += 10f;

            return res;
        }
    }

    /// <summary>
    /// Starts 1.1 badge widths to the left of the background, so the badge slides in from off to
    /// the side.
    /// </summary>
    private Vector2 LevelStartPosition
    {
        get 
        {
            var res = BackgroundPosition;
            res.x -= m_levelViews[0].Width * 1.1f;

            return res;
        }
    }

    private Vector2 LevelTargetPosition
    {
        get
        {
            return BackgroundPosition;
        }
    }


    private void Awake()
    {
        UIController.OnNotificationWasShown += OnNotificationWasShown;
        GameManager.OnGameStarted += OnGameStarted;
        GameManager.OnEndGame += OnEndGame;
        GameManager.OnPlayerTurnStarted += OnPlayerTurnStarted;

        m_background = m_backgroundImage.GetComponent<RectTransform>();
        m_backgroundColor = m_backgroundImage.color;

        // The first child is the template for the pool and begins inactive.
        var tempText = transform.GetChild(0).GetComponent<RectTransform>();
        tempText.gameObject.SetActive(false);

        int countText = 3;

        m_textPool = new RectTransform[countText];
        m_textPool[0] = tempText;

        var tempTextComp = tempText.GetComponent<Text>();
        // The template's size is read once; OnPlayerTurnStarted uses its width to place new names
        // off to the left.
        m_textWidth = tempTextComp.rectTransform.rect.width;
        m_textHeight = tempTextComp.rectTransform.rect.height;

        m_finalTextColor = tempTextComp.color;

        for (int i = 1; i < countText; i++)
        {
            var newText = Instantiate(tempText, tempText.parent);
            newText.gameObject.SetActive(false);

            m_textPool[i] = newText;
        }
    }

    private void Update()
    {
        if(m_isStarted)
        {
            m_currTime += Time.deltaTime;

            // Once the delay has passed the display runs once; a new StartShowPlayerName call
            // before then replaces the waiting one and restarts the timer.
            if(m_currTime >= m_delay)
            {
                m_isStarted = false;
                ShowPlayerName(m_strText, m_textStartPosition, m_startColor);
            }
        }
    }

    private void StartShowPlayerName(string strText, Vector2 position, Color startColor, float delay)
    {
        m_isStarted = true;

        m_currTime = 0f;
        m_delay = delay;
        m_strText = strText;
        m_textStartPosition = position;
        m_startColor = startColor;
    }

    private void ShowPlayerName(string strText, Vector2 position, Color startColor)
    {   
        // Returns null if all three texts are still active.
        var newText = GetNotActiveText();
        newText.anchoredPosition = position; 

        float animationDuration = 1f; 

        if (m_currText != null)
        {
            var textComp = m_currText.GetComponent<Text>();

            var color = textComp.color;
            color.a = 0f;

            // The outgoing name fades over half the duration and is then deactivated, which
            // returns it to the pool.
            textComp.DOColor(color, animationDuration * 0.5f)
                .OnComplete(delegate 
                {
                    OnTextHidden(textComp);
                });
        }

        m_currText = newText;

        var rectTrans = m_currText.GetComponent<RectTransform>();
        rectTrans.DOAnchorPos(PlayerNamePosition, animationDuration)
            .SetEase(Ease.OutCirc);

        var text = m_currText.GetComponent<Text>();
        text.text = strText;
        text.color = startColor;
        // Clears any tween still on a reused Text, so an unfinished fade-out cannot later complete
        // and deactivate it.
        text.DOKill();

        text.DOColor(m_finalTextColor, animationDuration);

        m_currText.gameObject.SetActive(true);

        if(IsMultiplayerGame)
        {
            // In multiplayer the old badge fades out while a free one slides in after a 0.5 s
            // delay.
            if (m_currLevelView != null)
                m_currLevelView.PlayHide(animationDuration);

            m_currLevelView = GetNotActiveLevelView();

            int level = PlayerManager.Instance.CurrPlayer.Level;
            m_currLevelView.PlayShow(level, LevelStartPosition, LevelTargetPosition, animationDuration, 0.5f);
        }


        var sizeDelta = m_background.sizeDelta;
        // Width is the name's preferred width clamped between 100 and the text rect width, plus 80
        // and the mode's x offset. For example, a 60-wide name with x offset 50 gives 100 + 130 =
        // 230.
        var interval = 80f + (IsMultiplayerGame ? m_posWhenMultiplayerMode.x : m_posWhenLocalGameMode.x);
        sizeDelta.x = Mathf.Clamp(text.preferredWidth, 100f, rectTrans.rect.width) + interval;

        m_background.DOSizeDelta(sizeDelta, animationDuration);

        // The background fades in only if it is effectively transparent, as it is after
        // OnGameStarted.
        if(m_backgroundImage.color.a <= 0.0001f)
        {
            m_backgroundImage.DOColor(m_backgroundColor, animationDuration);
        }
    }

    private RectTransform GetNotActiveText()
    {
        RectTransform res = null;

        for (int i = 0; i < m_textPool.Length; i++)
        {
            if(m_textPool[i].gameObject.activeSelf == false)
            {
                res = m_textPool[i];
                break;
            }
        }

        return res;
    }

    /// <summary>
    /// The chosen badge is hidden first, so no old tweens are left on it before PlayShow.
    /// </summary>
    private UIPlayerLevelView GetNotActiveLevelView()
    {
        UIPlayerLevelView res = null;

        for (int i = 0; i < m_levelViews.Length; i++)
        {
            if(m_levelViews[i].gameObject.activeSelf == false)
            {
                res = m_levelViews[i];
                res.Hide();

                break;
            }
        }

        return res;
    }


    private void OnNotificationWasShown(DoozyUI.UINotification notificatioin, float lifeTime)
    {
    }
    
    private void OnPlayerTurnStarted(JengaPlayer player)
    {
        var startPos = PlayerNamePosition;
        // The name starts 1.1 text widths to the left, fully transparent white, and appears after
        // 0.5 s.
        startPos.x -= m_textWidth * 1.1f;

        var color = Color.white;
        color.a = 0f;

        float delay = 0.5f;
        StartShowPlayerName(player.m_name, startPos, color, delay);
    }

    private void OnGameStarted()
    {
        m_isStarted = false;

        for(int i = 0; i < m_textPool.Length; i++)
        {
            m_textPool[i].gameObject.SetActive(false);
            m_textPool[i].transform.DOKill();
        }

        m_currLevelView = null;
        foreach (var levelView in m_levelViews)
            levelView.Hide();

        // Background is repositioned and made transparent, so the first turn's name fades it in.
        m_background.anchoredPosition = BackgroundPosition;

        var color = m_backgroundColor;
        color.a = 0f;

        m_backgroundImage.color = color;
    }

    private void OnEndGame()
    {
        // Only cancels a waiting display; names already shown stay visible.
        m_isStarted = false;
    }


    private void OnTextHidden(Text text)
    {
        text.gameObject.SetActive(false);
    }


    public bool m_testIsMultiplayerGame;
}
