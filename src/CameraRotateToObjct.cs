/*
 * Turns the shared camera toward m_target's forward direction once each time m_rotation is set
 * true.
 */
using UnityEngine;

public class CameraRotateToObjct : MonoBehaviour
{
    public Transform m_target;
    public bool m_rotation;

    void Start ()
    {
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (m_rotation)
        {
            m_rotation = false;

            Velralix.Common.Singleton<CameraController>.Instance.FocusByRotation(m_target.forward, true, 1f);
        }
    }
}
