/*
 * Applies the scene's skybox material and ambient light at start, and on request passes its camera
 * height limits to the camera controller.
 */
using UnityEngine;
using Velralix.Common;

public class JengaLocation : Singleton<JengaLocation>
{
    public Collider m_towerPedestal;

    public Material m_skaybox;
    public Color m_ambientLight;

    public float m_cameraLowLimitPosY = 6.0f;
    public float m_cameraUpperLimitPosY = 15.0f;
    
    void Start()
    {
        Setup();
    }

    void Setup()
    {
        var skybox = Camera.main.GetComponent<Skybox>();
        skybox.material = m_skaybox;
        RenderSettings.ambientLight = m_ambientLight;
    }

    /// <summary>
    /// Start does not call this, so callers decide when the limits apply.
    /// </summary>
    public void SetupCameraLimits()
    {
        CameraController.Instance.SetupLimits(m_cameraLowLimitPosY, m_cameraUpperLimitPosY);
    }
}
