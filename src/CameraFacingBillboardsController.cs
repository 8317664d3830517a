/*
 * Turns each listed billboard to face the camera on every frame, around its vertical axis only.
 * The look target takes the camera's position but the billboard's own height, so billboards never
 * tilt up or down.
 */
using UnityEngine;

public class CameraFacingBillboardsController : MonoBehaviour
{
    public Camera m_camera;
    public Transform[] m_billboards;

    private Transform m_target;

    #region Unity functions

    private void Start()
    {
        if (m_camera == null)
        {
            m_camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        }

        m_target = m_camera.transform;
    }

    private void Update()
    {
        foreach (Transform billboard in m_billboards)
        {
            Vector3 target = m_target.position;
            target.y = billboard.position.y;

            billboard.LookAt(target);
        }
    }

    #endregion
}
