/*
 * Keeps a plane at the drag target. In pull-out mode it is laid with its forward axis turned to
 * world up, and in put-up mode it faces back along the camera pivot's forward every frame.
 */
using UnityEngine;
using Velralix.Common;

public class RaycastPlane : GameObjectBase
{
    void Update ()
    {
        if (Singleton<GameManager>.Instance.CurrDragState == GameManager.DragState.PutUp)
        {
            this.UpdateRotation();
        }
    }

    public void SetTarget(Vector3 target)
    {
        Transform.position = target;
        if (Singleton<GameManager>.Instance.CurrDragState == GameManager.DragState.PullOut)
        {
            // Rotating -90 degrees about X turns the plane's forward axis to world up.
            Transform.rotation = Quaternion.identity * Quaternion.AngleAxis(-90, Vector3.right);
        }
        else if (Singleton<GameManager>.Instance.CurrDragState == GameManager.DragState.PutUp)
        {
            this.UpdateRotation();
        }
    }

    void UpdateRotation()
    {
        Vector3 normal =  Singleton<CameraController>.Instance.m_cameraPivot.forward * -1;
        Vector3 up = Singleton<CameraController>.Instance.m_cameraPivot.up;
        Transform.rotation = Quaternion.LookRotation(normal, up);
    }
}
