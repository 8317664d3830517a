/*
 * Snapshots a transform's world and local rotation and position, its local scale and its parent
 * into parallel arrays with m_cacheCount slots, and later writes chosen snapshots back onto the
 * transform. Awake allocates the arrays, so every Cache, Setup and Cached property call needs
 * Awake to have run first. The overloads without an index all use slot 0, which is also the slot
 * PerformReset restores. Local scale is recorded but never written back.
 */
using UnityEngine;
using Velralix.Common;

public class ResettableObject : GameObjectBase, IResettableObject
{
    public bool m_isCacheWhenAwake;

    public bool m_isResetParent;
    public bool m_isResetLocal;

    /// <summary>
    /// Length of every cache array, so valid indexes run from 0 to m_cacheCount - 1: with 3, index
    /// 3 throws. With 0, every slot-0 access throws, and a negative value makes Awake throw.
    /// </summary>
    public int m_cacheCount = 1;

    private Vector3[] m_cachedPosition;
    private Quaternion[] m_cachedRotation;

    private Vector3[] m_cachedLocalPosition;
    private Quaternion[] m_cachedLocalRotation;
    private Vector3[] m_cachedLocalScale;

    private Transform[] m_cachedParent;

    public Vector3 CachedPosition => m_cachedPosition[0];
    public Quaternion CachedRotation => m_cachedRotation[0];

    public Vector3 CachedLocalPosition => m_cachedLocalPosition[0];
    public Quaternion CachedLocalRotation => m_cachedLocalRotation[0];
    public Vector3 CachedLocalScale => m_cachedLocalScale[0];

    public Transform CachedParent => m_cachedParent[0];

    private void Awake()
    {
        Initialise();

        // With this off, the slots keep their default values until a Cache method fills them.
        if (m_isCacheWhenAwake)
        {
            CacheTransform();
            CacheParent();
        }
    }

    private void Initialise()
    {
        m_cachedPosition = new Vector3[m_cacheCount];
        m_cachedRotation = new Quaternion[m_cacheCount];

        m_cachedLocalPosition = new Vector3[m_cacheCount];
        m_cachedLocalRotation = new Quaternion[m_cacheCount];
        m_cachedLocalScale = new Vector3[m_cacheCount];

        m_cachedParent = new Transform[m_cacheCount];
    }

    public void CacheOrientation()
    {
        m_cachedRotation[0] = transform.rotation;
        m_cachedLocalRotation[0] = transform.localRotation;
    }

    public void CachePosition()
    {
        m_cachedPosition[0] = transform.position;
        m_cachedLocalPosition[0] = transform.localPosition;
    }

    public void CacheParent()
    {
        m_cachedParent[0] = transform.parent;
    }

    public void CacheTransform()
    {
        CacheOrientation();
        CachePosition();
        
        CacheParent();
    }

    public void CacheOrientation(int index)
    {
        m_cachedRotation[index] = transform.rotation;
        m_cachedLocalRotation[index] = transform.localRotation;
    }

    public void CachePosition(int index)
    {
        m_cachedPosition[index] = transform.position;
        m_cachedLocalPosition[index] = transform.localPosition;
    }

    public void CacheParent(int index)
    {
        m_cachedParent[index] = transform.parent;
    }

    public void CacheTransform(int index)
    {
        CacheOrientation(index);
        CachePosition(index);

        CacheParent(index);
    }

    /// <summary>
    /// Both the world and local values are captured together, so either choice reads a filled slot
    /// once that slot has been cached.
    /// </summary>
    public void SetupCachedOrientation(bool isLocal = false)
    {
        if (isLocal)
        {
            transform.localRotation = m_cachedLocalRotation[0];
        }
        else
        {
            transform.rotation = m_cachedRotation[0];
        }
    }

    public void SetupCachedPosition(bool isLocal = false)
    {
        if (isLocal)
        {
            transform.localPosition = m_cachedLocalPosition[0];
        }
        else
        {
            transform.position = m_cachedPosition[0];
        }
    }

    public void SetupCachedParent()
    {
        transform.parent = m_cachedParent[0];
    }

    /// <summary>
    /// Restores the parent before the pose, so local values apply relative to the restored parent
    /// and world values are not shifted by a later re-parent.
    /// </summary>
    public void SetupCachedTransform(bool isLocal = false)
    {
        SetupCachedParent();
        SetupCachedOrientation(isLocal);
        SetupCachedPosition(isLocal);
    }

    public void SetupCachedOrientation(int index, bool isLocal = false)
    {
        if (isLocal)
        {
            transform.localRotation = m_cachedLocalRotation[index];
        }
        else
        {
            transform.rotation = m_cachedRotation[index];
        }
    }

    public void SetupCachedPosition(int index, bool isLocal = false)
    {
        if (isLocal)
        {
            transform.localPosition = m_cachedLocalPosition[index];
        }
        else
        {
            transform.position = m_cachedPosition[index];
        }
    }

    public void SetupCachedParent(int index)
    {
        transform.parent = m_cachedParent[index];
    }

    /// <summary>
    /// Uses the same parent-first order as the slot-0 version.
    /// </summary>
    public void SetupCachedTransform(int index, bool isLocal = false)
    {
        SetupCachedParent(index);
        SetupCachedOrientation(index, isLocal);
        SetupCachedPosition(index, isLocal);
    }

    /// <summary>
    /// Restores slot 0 using the serialized flags. The parent is reset only when m_isResetParent is
    /// set, and it is reset before the rotation and position.
    /// </summary>
    public virtual void PerformReset()
    {
        if (m_isResetParent)
        {
            SetupCachedParent();
        }

        SetupCachedOrientation(m_isResetLocal);
        SetupCachedPosition(m_isResetLocal);
    }
}
