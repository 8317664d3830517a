/*
 * Draws the player's drag as a straight line on this object's LineRenderer. UpdateLine spreads the
 * renderer's existing points evenly between two given points and stores those ends for FromPoint
 * and ToPoint. Show and Hide toggle the object, and Start hides it first.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
///     玩家拖拽视图，使用LineRenderer绘制直线
/// </summary>
public class DragView : MonoBehaviour
{
    private Vector3 m_fromPoint;

    private Vector3 m_toPoint;

    private LineRenderer m_lineRenderer;

    private Material m_scrollMaterial;//动画使用的 线材质
    
    public Vector3 FromPoint { get { return m_fromPoint; } }

    public Vector3 ToPoint { get { return m_toPoint; } }

    private void Awake()
    {
        // A LineRenderer must be on this same object, since UpdateLine relies on it.
        m_lineRenderer = GetComponent<LineRenderer>();        
        m_scrollMaterial = m_lineRenderer.material;
    }

    private void Start ()
    {
        // The view starts hidden until Show is called.
        Hide();
    }
	
    /// <summary>
    ///     显示
    /// </summary>
    public void Show()
    {
        if(!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    ///     隐藏
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    ///     更新线段
    /// </summary>
    public void UpdateLine(Vector3 start, Vector3 end)
    {
        // The renderer's existing point count is kept; only point positions change.
        for (int i = 0, count = m_lineRenderer.positionCount; i < count; ++i)
        {
            Vector3 position = m_lineRenderer.GetPosition(i);
            // Ratio falls from 1 to 0, so point 0 lands on end and the last point on start; with 3
            // points the ratios are 1, 0.5, 0.
            float ratio = 1.0f - i / (count - 1.0f);
            position = Vector3.Lerp(start, end, ratio);           
            m_lineRenderer.SetPosition(i, position);
        }

        m_fromPoint = start;
        m_toPoint = end;
    }
}
