using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follows the master player's hand on the other device during an online game: the master's device
/// writes the selected brick, the drag line and the poses of the bricks that move into the view that
/// observes this component, and sends the brick hit sounds as events; the other device shows the
/// selection and the drag line, moves its slave bricks and plays the sounds.
/// </summary>
public class SelectAndDragBrickSynchronizer : MonoBehaviour, IPunObservable
{
    private static SelectAndDragBrickSynchronizer m_instance;

    /// <summary>
    /// Null outside online play.
    /// </summary>
    public static SelectAndDragBrickSynchronizer Instance => PhotonNetwork.inRoom ? m_instance : null;

    private void Awake()
    {
        m_instance = this;
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    private void OnEnable()
    {
        NetworkManager.OnNetworkEvent += OnNetworkEvent;
    }

    private void OnDisable()
    {
        NetworkManager.OnNetworkEvent -= OnNetworkEvent;
    }

    public void SynchronizeBrickCollisionSFX(int brickIndex)
    {
        NetworkManager.Instance.SendEvent(NetworkEventType.BrickCollisionSFX, brickIndex, ReceiverGroup.Others, EventCaching.DoNotCache, false);
    }

    private void OnNetworkEvent(NetworkEventType eventcode, object content, int playerId)
    {
        if (m_instance != this)
        {
            return;
        }

        if (eventcode == NetworkEventType.BrickCollisionSFX && content is int)
        {
            JengaBrick brick = GetBrick((int)content);

            if (brick != null)
            {
                brick.PlayCollisionSFX();
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // As in CameraController: nothing is written or read outside active play, on both sides.
        if (!GameManager.Instance.IsMultiplayerGame || !GameManager.Instance.IsPlaying)
        {
            return;
        }

        if (stream.isWriting)
        {
            WriteState(stream);
        }
        else if (stream.isReading)
        {
            ReadState(stream);
        }
    }

    /// <summary>
    /// The write order must match the ReceiveNext order in ReadState.
    /// </summary>
    private void WriteState(PhotonStream stream)
    {
        JengaBrick selectedBrick = GameManager.Instance.SelectedBrick;
        DragView dragView = GameManager.Instance.m_dragView;
        bool isDragShown = dragView.gameObject.activeSelf;

        List<int> indexes = new List<int>();
        List<Vector3> positions = new List<Vector3>();
        List<Quaternion> rotations = new List<Quaternion>();

        foreach (JengaBrick brick in GameManager.Instance.Tower.Bricks)
        {
            bool posChanged;
            bool rotChanged;
            brick.GetOrientationChanged(out posChanged, out rotChanged);

            if (posChanged || rotChanged)
            {
                indexes.Add(brick.Index);
                positions.Add(brick.Transform.position);
                rotations.Add(brick.Transform.rotation);
            }
        }

        stream.SendNext(selectedBrick != null ? selectedBrick.Index : -1);
        stream.SendNext(isDragShown);
        stream.SendNext(dragView.FromPoint);
        stream.SendNext(dragView.ToPoint);
        stream.SendNext(indexes.ToArray());
        stream.SendNext(positions.ToArray());
        stream.SendNext(rotations.ToArray());
    }

    private void ReadState(PhotonStream stream)
    {
        int selectedIndex = (int)stream.ReceiveNext();
        bool isDragShown = (bool)stream.ReceiveNext();
        Vector3 dragFrom = (Vector3)stream.ReceiveNext();
        Vector3 dragTo = (Vector3)stream.ReceiveNext();
        int[] indexes = (int[])stream.ReceiveNext();
        Vector3[] positions = (Vector3[])stream.ReceiveNext();
        Quaternion[] rotations = (Quaternion[])stream.ReceiveNext();

        ApplySelection(GetBrick(selectedIndex));

        // Only the line is shown: the drag itself stays with the master's physics.
        DragView dragView = GameManager.Instance.m_dragView;
        if (isDragShown)
        {
            dragView.Show();
            dragView.UpdateLine(dragFrom, dragTo);
        }
        else if (dragView.gameObject.activeSelf)
        {
            dragView.Hide();
        }

        for (int i = 0; i < indexes.Length; i++)
        {
            JengaBrick brick = GetBrick(indexes[i]);

            if (brick != null)
            {
                brick.SetReachedOrientation(positions[i], rotations[i]);
            }
        }
    }

    /// <summary>
    /// The selection is shown without notifying, so the other device takes no turn action.
    /// </summary>
    private void ApplySelection(JengaBrick brick)
    {
        if (GameManager.Instance.SelectedBrick == brick)
        {
            return;
        }

        if (brick != null)
        {
            GameManager.Instance.SelectBrick(brick.Transform, false);
        }
        else
        {
            GameManager.Instance.UnselectBrick(false);
        }
    }

    private JengaBrick GetBrick(int index)
    {
        List<JengaBrick> bricks = GameManager.Instance.Tower.Bricks;

        if (index < 0 || index >= bricks.Count)
        {
            return null;
        }

        return bricks[index];
    }
}
