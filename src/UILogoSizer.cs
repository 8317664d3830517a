/*
 * Keeps two logo texts at the font size that the TextMeshPro component on this object settles on.
 * It checks every frame and copies the size only when the main logo differs; the mirror text is
 * updated in the same step.
 */
using TMPro;
using UnityEngine;

public class UILogoSizer : MonoBehaviour
{
    public TextMeshProUGUI m_logoText;
    public TextMeshProUGUI m_mirrorLogoText;

    private TextMeshProUGUI m_autoSizedText;

    private void Start()
    {
        m_autoSizedText = GetComponent<TextMeshProUGUI>();
        CheckAndUpdateFontSize();
    }

    private void Update()
    {
        CheckAndUpdateFontSize();
    }

    private void CheckAndUpdateFontSize()
    {
        if (m_logoText.fontSize != m_autoSizedText.fontSize)
        {
            m_logoText.fontSize = m_autoSizedText.fontSize;
            m_mirrorLogoText.fontSize = m_autoSizedText.fontSize;
        }
    }
}
