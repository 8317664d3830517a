using UnityEngine;

/// <summary>
/// Base of the scene objects that use their own Transform, Rigidbody, Collider and AudioSource
/// often; each is looked up on first use and kept.
/// </summary>
public class GameObjectBase : MonoBehaviour {
    private Transform m_transform;
    private Rigidbody m_rigidbody;
    private Collider m_collider;
    private AudioSource m_audio;

    public Transform Transform {
        get {
            if (m_transform == null) {
                m_transform = transform;
            }

            return m_transform;
        }
    }

    /// <summary>
    /// Null when the object has no Rigidbody.
    /// </summary>
    public Rigidbody Rigidbody {
        get {
            if (m_rigidbody == null) {
                m_rigidbody = GetComponent<Rigidbody>();
            }

            return m_rigidbody;
        }
    }

    /// <summary>
    /// The first Collider of the object; null when it has none.
    /// </summary>
    public Collider Collider {
        get {
            if (m_collider == null) {
                m_collider = GetComponent<Collider>();
            }

            return m_collider;
        }
    }

    /// <summary>
    /// Null when the object has no AudioSource.
    /// </summary>
    public AudioSource Audio {
        get {
            if (m_audio == null) {
                m_audio = GetComponent<AudioSource>();
            }

            return m_audio;
        }
    }
}
