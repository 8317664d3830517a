using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar filled by stretching its fill image across its width.
/// </summary>
public class UIProgressBar : MonoBehaviour {
    /// <summary>
    /// The fill, pivoted at its left edge, so scaling its width fills the bar from the left.
    /// </summary>
    public Image m_fillImage;

    /// <summary>
    /// From 0 (empty) to 1 (full); values outside are clamped.
    /// </summary>
    public float Value {
        set { m_fillImage.rectTransform.localScale = new Vector3(Mathf.Clamp01(value), 1f, 1f); }
    }
}
