// Stand-in for the game's server, Photon (plain): the small types the scripts pass around.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public enum ReceiverGroup : byte {
    Others = 0,
    All = 1
}

public enum EventCaching : byte {
    DoNotCache = 0
}

public enum DisconnectCause {
    MaxCcuReached = 32757
}

public enum ViewSynchronization {
    Off,
    Unreliable
}

public delegate void EventCallback(byte eventCode, object content, int senderId);

public class RoomOptions {
    public byte MaxPlayers;
}

public class TypedLobby {
}

public class RaiseEventOptions {
    public ReceiverGroup Receivers;
    public EventCaching CachingOption;
    public int[] TargetActors;
}

public class Room {
    public string Name { get; internal set; }
    public int PlayerCount { get { return PhotonNetwork.playerList.Length; } }
    public bool IsVisible { get; set; } = true;
}

public class PhotonPlayer {
    public int ID { get; internal set; } = -1;
    public string NickName { get; set; }
    public bool IsMasterClient { get { return PhotonNetwork.isMasterClient && this == PhotonNetwork.player; } }
    public Hashtable CustomProperties { get; } = new Hashtable();

    /// <summary>Keys set to null are removed, as the server does.</summary>
    public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false) {
        foreach (KeyValuePair<object, object> pair in propertiesToSet) {
            if (pair.Value == null) {
                CustomProperties.Remove(pair.Key);
            } else {
                CustomProperties[pair.Key] = pair.Value;
            }
        }
        return true;
    }
}

public struct PhotonMessageInfo {
}

public interface IPunObservable {
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public class PhotonStream {
    private readonly bool m_isWriting;
    private readonly List<object> m_data;
    private int m_readIndex;

    public PhotonStream(bool write, object[] incomingData) {
        m_isWriting = write;
        m_data = incomingData != null ? new List<object>(incomingData) : new List<object>();
    }

    public bool isWriting { get { return m_isWriting; } }
    public bool isReading { get { return !m_isWriting; } }

    public void SendNext(object obj) {
        m_data.Add(obj);
    }

    public object ReceiveNext() {
        return m_data[m_readIndex++];
    }
}

/// <summary>
/// A networked view. Ownership transfer works locally: the owner changes at once and
/// OnOwnershipTransfered(object[] { view, newOwner, oldOwner }) reaches the scripts on a later frame.
/// While in a room, the owner's view hands its observed components a writing stream
/// sendRateOnSerialize times a second (a scene view, owner 0, belongs to the master); with one
/// client a process nobody reads what they write.
/// </summary>
public class PhotonView : MonoBehaviour {
    public ViewSynchronization synchronization;
    public int ownerId;
    public List<Component> ObservedComponents = new List<Component>();

    private float m_nextSerializeTime;

    private void Update() {
        bool isMine = ownerId == 0 ? PhotonNetwork.isMasterClient : PhotonNetwork.inRoom && ownerId == PhotonNetwork.player.ID;

        if (!isMine || synchronization == ViewSynchronization.Off || Time.unscaledTime < m_nextSerializeTime) {
            return;
        }

        m_nextSerializeTime = Time.unscaledTime + 1f / PhotonNetwork.sendRateOnSerialize;

        foreach (Component observed in ObservedComponents) {
            ((IPunObservable)observed).OnPhotonSerializeView(new PhotonStream(true, null), new PhotonMessageInfo());
        }
    }

    public void TransferOwnership(int newOwnerId) {
        PhotonPlayer oldOwner = PhotonNetwork.FindPlayer(ownerId);
        ownerId = newOwnerId;
        PhotonNetwork.PostCallback("OnOwnershipTransfered", new object[] { this, PhotonNetwork.FindPlayer(newOwnerId), oldOwner });
    }
}
