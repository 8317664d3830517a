// Stand-in for the game's server, Photon (plain): one client per process and no network.
// Connecting succeeds; joining a random room finds none, so the caller creates one and is its
// master, alone; joining a named room fails (no room outlives its players); events to All come
// back to the sender, events to Others reach nobody; `time` is the engine's unscaled clock.
// Photon's callbacks (OnConnectedToMaster, OnJoinedRoom, ...) are called by name on every
// MonoBehaviour on a later frame, as the real client does from its update loop.
// Not Photon API, for tests: AddOtherPlayer / RemoveOtherPlayer stand for another device's player
// entering or leaving the room (CloseConnection removes a player the same way).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StubServices;
using UnityEngine;

public static class PhotonNetwork {
    private enum State {
        Disconnected,
        Connecting,
        Connected
    }

    private const int LOCAL_ACTOR_ID = 1;

    public static EventCallback OnEventCall;
    public static bool autoJoinLobby = true;
    public static int sendRateOnSerialize = 10;

    private static State ms_state;
    private static Room ms_room;
    // Raised by every disconnect, so answers posted before it are dropped.
    private static int ms_session;
    private static readonly PhotonPlayer ms_player = new PhotonPlayer();
    private static readonly List<PhotonPlayer> ms_others = new List<PhotonPlayer>();

    public static bool connected { get { return ms_state == State.Connected; } }
    public static bool inRoom { get { return ms_room != null; } }
    public static bool isMasterClient { get { return inRoom; } }
    public static Room room { get { return ms_room; } }
    public static PhotonPlayer player { get { return ms_player; } }
    public static PhotonPlayer[] playerList { get { return inRoom ? new[] { ms_player }.Concat(ms_others).ToArray() : new PhotonPlayer[0]; } }
    public static double time { get { return Time.realtimeSinceStartup; } }

    public static string playerName {
        get { return ms_player.NickName; }
        set { ms_player.NickName = value; }
    }

    public static bool ConnectUsingSettings(string gameVersion) {
        if (ms_state != State.Disconnected) return false;

        ms_state = State.Connecting;
        Post(() => {
            ms_state = State.Connected;
            Callback("OnConnectedToMaster", null);
        });
        return true;
    }

    public static void Disconnect() {
        if (ms_state == State.Disconnected) return;

        bool wasInRoom = inRoom;
        LeaveRoomState();
        ms_state = State.Disconnected;
        ms_session++;

        Post(() => {
            if (wasInRoom) {
                Callback("OnLeftRoom", null);
            }
            Callback("OnDisconnectedFromPhoton", null);
        });
    }

    public static bool JoinRandomRoom() {
        if (!connected || inRoom) return false;

        Post(() => Callback("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" }));
        return true;
    }

    public static bool JoinRoom(string roomName) {
        if (!connected || inRoom) return false;

        Post(() => Callback("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" }));
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
        if (!connected || inRoom) return false;

        Post(() => {
            ms_room = new Room { Name = roomName ?? Guid.NewGuid().ToString() };
            ms_player.ID = LOCAL_ACTOR_ID;
            Callback("OnCreatedRoom", null);
            Callback("OnJoinedRoom", null);
        });
        return true;
    }

    /// <summary>Only the master may close a connection; nobody else is ever here to close.</summary>
    public static bool CloseConnection(PhotonPlayer kickPlayer) {
        if (!isMasterClient || kickPlayer == ms_player) return false;

        RemoveOtherPlayer(kickPlayer);
        return true;
    }

    /// <summary>Not Photon API (tests): another device's player enters the room on a later frame.</summary>
    public static PhotonPlayer AddOtherPlayer(int id, string nickName) {
        PhotonPlayer other = new PhotonPlayer { ID = id, NickName = nickName };
        Post(() => {
            ms_others.Add(other);
            Callback("OnPhotonPlayerConnected", other);
        });
        return other;
    }

    /// <summary>Not Photon API (tests): that player leaves the room on a later frame.</summary>
    public static void RemoveOtherPlayer(PhotonPlayer other) {
        Post(() => {
            if (ms_others.Remove(other)) {
                Callback("OnPhotonPlayerDisconnected", other);
            }
        });
    }

    /// <summary>
    /// The sender alone is in the room, so the event comes back to it when it is among the
    /// receivers: All, or its own id in TargetActors (which replaces the group when given).
    /// </summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options) {
        if (!inRoom) return false;

        bool isToSelf = options.TargetActors != null
            ? options.TargetActors.Contains(ms_player.ID)
            : options.Receivers == ReceiverGroup.All;

        if (isToSelf) {
            int senderId = ms_player.ID;
            Post(() => {
                if (inRoom && OnEventCall != null) {
                    OnEventCall(eventCode, eventContent, senderId);
                }
            });
        }
        return true;
    }

    internal static PhotonPlayer FindPlayer(int id) {
        return playerList.FirstOrDefault(p => p.ID == id);
    }

    internal static void PostCallback(string methodName, object value) {
        Post(() => Callback(methodName, value));
    }

    private static void LeaveRoomState() {
        ms_room = null;
        ms_others.Clear();
        ms_player.ID = -1;
    }

    private static void Post(Action answer) {
        int session = ms_session;
        NextFrame.Post(() => {
            if (session == ms_session) {
                answer();
            }
        });
    }

    /// <summary>Calls the method of that name, with or without its one argument, on every MonoBehaviour.</summary>
    private static void Callback(string methodName, object value) {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, flags);
            if (method == null) continue;

            object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
            try {
                method.Invoke(behaviour, args);
            } catch (TargetInvocationException e) {
                Debug.LogError(e.InnerException.ToString());
            }
        }
    }
}
