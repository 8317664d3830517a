using System;
using System.Linq;
using UnityEngine;
using Velralix.Common;

/// <summary>
/// The game's link to Photon: connects, finds or creates a two-player room, sends and receives the
/// game's events, and hands the views that sync play (tower and camera) to the player whose turn it
/// is. Photon's callbacks reach it by name, as they reach every MonoBehaviour.
/// </summary>
public class NetworkManager : Singleton<NetworkManager>
{
    public string m_gameVersion = "1";
    public byte m_maxPlayersInRoom = 2;

    /// <summary>
    /// The views that sync play; control of the game is the ownership of all of them.
    /// </summary>
    public PhotonView[] m_photonViews;

    /// <summary>
    /// Empty handlers so the events can be raised without a null check.
    /// </summary>
    public static event Action<NetworkEventType, object, int> OnNetworkEvent = (a, b, c) => { };
    public static event Action<PhotonPlayer> OnNetworkPlayerConnected = (a) => { };
    public static event Action<PhotonPlayer> OnNetworkPlayerDisconnected = (a) => { };
    public static event Action OnNetworkCreatingRoomStarted = () => { };
    public static event Action OnNetworkLeftRoom = () => { };
    public static event Action OnNetworkDisconnectedFromServer = () => { };
    public static event Action<PhotonPlayer, PhotonPlayer> OnNetworkOwnershipTransferFinished = (a, b) => { };

    private Action<bool, DisconnectCause> m_connectCallback;
    private Action<bool, object[]> m_joinRoomCallback;
    private Action m_disconnectCallback;

    private bool m_isMasterPlayer;
    private bool m_isDisconnecting;
    private bool m_isInRoom;
    private DisconnectCause m_connectionFailCause;

    private ViewSynchronization[] m_stoppedSynchronizations;

    /// <summary>
    /// The local device controls the tower and the camera: it is this player's turn.
    /// </summary>
    public bool IsMasterPlayer => m_isMasterPlayer;

    /// <summary>
    /// Both players are still in the room.
    /// </summary>
    public bool IsAvailabilityPlayers => PhotonNetwork.inRoom && PhotonNetwork.playerList.Length >= m_maxPlayersInRoom;

    public int[] PlayerIDsWithoutMasterClient => PhotonNetwork.playerList.Where(p => !p.IsMasterClient).Select(p => p.ID).ToArray();

    private void OnEnable()
    {
        // Removed first, so the handler is never added twice.
        PhotonNetwork.OnEventCall -= OnPhotonEvent;
        PhotonNetwork.OnEventCall += OnPhotonEvent;
    }

    private void OnDisable()
    {
        PhotonNetwork.OnEventCall -= OnPhotonEvent;
    }

    public void ConnectToServer(Action<bool, DisconnectCause> callback)
    {
        m_connectCallback = callback;

        if (PhotonNetwork.connected)
        {
            FinishConnect(true, default(DisconnectCause));
            return;
        }

        // Without the lobby a finished connect ends in OnConnectedToMaster.
        PhotonNetwork.autoJoinLobby = false;

        if (!PhotonNetwork.ConnectUsingSettings(m_gameVersion))
        {
            FinishConnect(false, default(DisconnectCause));
        }
    }

    /// <summary>
    /// With a name the room is joined as it is; with null any open room is joined, and a new
    /// two-player room is created when there is none.
    /// </summary>
    public void JoinRoom(string roomName, Action<bool, object[]> callback)
    {
        m_joinRoomCallback = callback;

        bool isSent = roomName != null ? PhotonNetwork.JoinRoom(roomName) : PhotonNetwork.JoinRandomRoom();

        if (!isSent)
        {
            FinishJoinRoom(false, null);
        }
    }

    /// <summary>
    /// A requested disconnect drops the pending callbacks and raises no interruption events.
    /// </summary>
    public void DisconnectFromServer(Action callback = null)
    {
        m_connectCallback = null;
        m_joinRoomCallback = null;

        if (!PhotonNetwork.connected)
        {
            m_isInRoom = false;
            if (callback != null)
            {
                callback();
            }
            return;
        }

        m_isDisconnecting = true;
        m_disconnectCallback = callback;
        PhotonNetwork.Disconnect();
    }

    public void SendEvent(NetworkEventType code, object content, ReceiverGroup receivers, EventCaching caching = EventCaching.DoNotCache, bool sendReliable = true, int[] targetActors = null)
    {
        RaiseEventOptions options = new RaiseEventOptions();
        options.Receivers = receivers;
        options.CachingOption = caching;
        options.TargetActors = targetActors;

        PhotonNetwork.RaiseEvent((byte)code, content, sendReliable, options);
    }

    /// <summary>
    /// The ids of the players in the room, in ascending order, so every device lists them alike.
    /// </summary>
    public int[] GetPlayerIds()
    {
        return PhotonNetwork.playerList.Select(p => p.ID).OrderBy(id => id).ToArray();
    }

    public int GetPlayerLevelById(int id)
    {
        PhotonPlayer player = PhotonNetwork.playerList.FirstOrDefault(p => p.ID == id);
        int experience = 0;

        if (player != null && player.CustomProperties["exp"] != null)
        {
            experience = Convert.ToInt32(player.CustomProperties["exp"]);
        }

        return PlayerData.GetLevelByExperience(experience);
    }

    public void SetMasterPlayer(bool isMasterPlayer)
    {
        m_isMasterPlayer = isMasterPlayer;
    }

    /// <summary>
    /// Hands the views to the player's device. OnNetworkOwnershipTransferFinished is raised on every
    /// device once the last view has changed hands.
    /// </summary>
    public bool TransferControl(JengaPlayer player)
    {
        if (player == null || !PhotonNetwork.inRoom || !PhotonNetwork.playerList.Any(p => p.ID == player.m_networkId))
        {
            return false;
        }

        foreach (PhotonView view in m_photonViews)
        {
            view.TransferOwnership(player.m_networkId);
        }

        return true;
    }

    /// <summary>
    /// Stops the views that sync play (at the game's end); joining a room starts them again.
    /// </summary>
    public void DeactivatePhotonViewWhichLoadedInStart()
    {
        if (m_stoppedSynchronizations != null)
        {
            return;
        }

        m_stoppedSynchronizations = new ViewSynchronization[m_photonViews.Length];

        for (int i = 0; i < m_photonViews.Length; i++)
        {
            m_stoppedSynchronizations[i] = m_photonViews[i].synchronization;
            m_photonViews[i].synchronization = ViewSynchronization.Off;
        }
    }

    private void RestartPhotonViews()
    {
        if (m_stoppedSynchronizations == null)
        {
            return;
        }

        for (int i = 0; i < m_photonViews.Length; i++)
        {
            m_photonViews[i].synchronization = m_stoppedSynchronizations[i];
        }

        m_stoppedSynchronizations = null;
    }

    private void FinishConnect(bool isSuccess, DisconnectCause cause)
    {
        Action<bool, DisconnectCause> callback = m_connectCallback;
        m_connectCallback = null;

        if (callback != null)
        {
            callback(isSuccess, cause);
        }
    }

    private void FinishJoinRoom(bool isSuccess, object[] codeAndMsg)
    {
        Action<bool, object[]> callback = m_joinRoomCallback;
        m_joinRoomCallback = null;

        if (callback != null)
        {
            callback(isSuccess, codeAndMsg);
        }
    }

    private static void OnPhotonEvent(byte eventCode, object content, int senderId)
    {
        OnNetworkEvent((NetworkEventType)eventCode, content, senderId);
    }

    #region Photon callbacks

    public void OnConnectedToMaster()
    {
        FinishConnect(true, default(DisconnectCause));
    }

    public void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        FinishConnect(false, cause);
    }

    /// <summary>
    /// A connection that fails once established; Photon follows it with OnDisconnectedFromPhoton.
    /// </summary>
    public void OnConnectionFail(DisconnectCause cause)
    {
        m_connectionFailCause = cause;
    }

    /// <summary>
    /// An unrequested disconnect inside a room also counts as leaving it, so play notices it.
    /// </summary>
    public void OnDisconnectedFromPhoton()
    {
        bool isRequested = m_isDisconnecting;
        bool wasInRoom = m_isInRoom;

        m_isDisconnecting = false;
        m_isInRoom = false;

        FinishConnect(false, m_connectionFailCause);
        m_connectionFailCause = default(DisconnectCause);
        FinishJoinRoom(false, null);

        Action callback = m_disconnectCallback;
        m_disconnectCallback = null;

        if (callback != null)
        {
            callback();
        }

        if (!isRequested)
        {
            if (wasInRoom)
            {
                OnNetworkLeftRoom();
            }

            OnNetworkDisconnectedFromServer();
        }
    }

    public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        OnNetworkCreatingRoomStarted();

        RoomOptions roomOptions = new RoomOptions() { MaxPlayers = m_maxPlayersInRoom };

        if (!PhotonNetwork.CreateRoom(null, roomOptions, null))
        {
            FinishJoinRoom(false, codeAndMsg);
        }
    }

    public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        FinishJoinRoom(false, codeAndMsg);
    }

    /// <summary>
    /// A new room's views start scene-owned, so its master client controls them, as in the first match.
    /// </summary>
    public void OnJoinedRoom()
    {
        m_isInRoom = true;

        foreach (PhotonView view in m_photonViews)
        {
            view.ownerId = 0;
        }

        RestartPhotonViews();
        FinishJoinRoom(true, null);
    }

    public void OnLeftRoom()
    {
        bool wasInRoom = m_isInRoom;
        m_isInRoom = false;

        if (wasInRoom && !m_isDisconnecting)
        {
            OnNetworkLeftRoom();
        }
    }

    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        OnNetworkPlayerConnected(newPlayer);
    }

    public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        OnNetworkPlayerDisconnected(otherPlayer);
    }

    public void OnOwnershipTransfered(object[] viewAndPlayers)
    {
        PhotonView view = viewAndPlayers[0] as PhotonView;
        PhotonPlayer newOwner = viewAndPlayers[1] as PhotonPlayer;
        PhotonPlayer oldOwner = viewAndPlayers[2] as PhotonPlayer;

        // The views are handed over in list order, so the last one closes the transfer.
        if (newOwner != null && m_photonViews.Length > 0 && view == m_photonViews[m_photonViews.Length - 1])
        {
            OnNetworkOwnershipTransferFinished(newOwner, oldOwner);
        }
    }

    #endregion
}
