/*
 * Animated marker for the selected brick: it starts hidden and parked far above the scene, then is
 * parented to a brick and shown, or detached and hidden.
 */
using UnityEngine; 
using Velralix.Common;

public class SelectedObject : GameObjectBase
{
    private Animator m_animator;

    void Awake ()
    {
        m_animator = this.GetComponent<Animator>();
        Transform.position = new Vector3(0, 1000, 0);
    }


    void Start ()
    {
        m_animator.Play("Hidden");
    }

    public void SetActiveBrick(Transform brick)
    {
        Transform.parent = brick;
        Transform.localPosition = Vector3.zero;
        Transform.rotation = brick.rotation;
        // Restarting at normalized time 0 replays Show even when it is already playing.
        m_animator.Play("Show", -1, 0.0f);
    }

    public void UnlinkFromActiveBrick()
    {
        Transform.parent = null;
        m_animator.Play("Hidden");
    }
}
