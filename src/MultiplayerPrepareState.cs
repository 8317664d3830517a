/*
 * Drives online matchmaking for a two-player game: connect to Photon, join or create a room (or
 * rejoin the saved one), sync location and tower, then change state. The master client loads the
 * more experienced player's location, tells the other client to load it, builds the tower and
 * sends a PrimarySetup event. The other client rebuilds the tower from that data and replies
 * PlayerReadyToPlay, and then both set up players and move on. Network callbacks record an
 * interrupt cause, and a watchdog coroutine turns any interruption or a 10-second stall into a
 * popup and a cancel.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Velralix.Common;
using Lean.Localization;
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerPrepareState : IState
{
    public Text m_stateText;
    public UIButton m_buttonCancel;

    /// <summary>
    /// Written through CurrConnectionState so that the status label always matches the stored
    /// value.
    /// </summary>
    private ConnectionState m_connectionState;
    /// <summary>
    /// Set by Cancel and reset in Enable; while true, OnNetworkEvent drops every incoming event.
    /// </summary>
    private bool m_isCanceled;
    /// <summary>
    /// True once this client has started loading a match location; it decides whether the watchdog
    /// unloads the location before canceling.
    /// </summary>
    private bool m_isLoading;
    /// <summary>
    /// None while matchmaking is healthy. Network callbacks and the watchdog timeout overwrite it,
    /// and the setup steps check it before going on.
    /// </summary>
    private InterruptCause m_interruptCause;

    /// <summary>
    /// Each value maps to a localization key that the CurrConnectionState setter shows in
    /// m_stateText.
    /// </summary>
    public enum ConnectionState
    {
        Connection,
        FindingGame,
        CreatingRoom,
        WaitingStartGame,
        FailedConnectionToServer,
        FailedConnectionToRoom
    }

    /// <summary>
    /// Records why matchmaking stopped; ShowPopupByInterruptCause maps each non-None value to a
    /// popup.
    /// </summary>
    public enum InterruptCause
    {
        None,
        OpponentOverResponseTimeLimit,
        OpponentDisconnected,
        KickFromServer,
        KickFromRoom
    };

    #region Overrided functions

    ConnectionState CurrConnectionState
    {
        get
        {
            return m_connectionState;
        }
        // Both failure states share the FailedConnection text and also lock the cancel button. A
        // value outside the listed cases leaves the key empty.
        set
        {
            string localizationKey = string.Empty;

            switch (value)
            {
                case ConnectionState.Connection:
                    localizationKey = "Connection"; break;
                case ConnectionState.FindingGame:
                    localizationKey = "FindingGame"; break;
                case ConnectionState.CreatingRoom:
                    localizationKey = "CreatingRoom"; break;
                case ConnectionState.WaitingStartGame:
                    localizationKey = "WaitingStartGame"; break;
                case ConnectionState.FailedConnectionToServer:
                case ConnectionState.FailedConnectionToRoom:
                    m_buttonCancel.Interactable = false;
                    localizationKey = "FailedConnection"; break;
                default: break;
            }

            m_stateText.text = LeanLocalization.GetTranslationText(localizationKey);
            m_connectionState = value;
        }
    }

    public override void Init()
    {
        base.Init();
    }

    /// <summary>
    /// Subscribes to the same six NetworkManager events that Disable removes, resets the
    /// per-attempt flags and starts connecting.
    /// </summary>
    public override void Enable(IState previousState)
    {
        base.Enable(previousState);

        NetworkManager.OnNetworkPlayerConnected += OnNetworkPlayerConnected;
        NetworkManager.OnNetworkEvent += OnNetworkEvent;
        NetworkManager.OnNetworkCreatingRoomStarted += OnNetworkCreatingRoomStarted;
        NetworkManager.OnNetworkPlayerDisconnected += OnNetworkPlayerDisconnected;
        NetworkManager.OnNetworkLeftRoom += OnNetworkLeftRoom;
        NetworkManager.OnNetworkDisconnectedFromServer += OnNetworkDisconnectedFromServer;

        GameManager.Instance.IsMultiplayerGame = true;
        // Keeps the device screen awake while waiting for an opponent.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        m_isCanceled = false;
        m_buttonCancel.Interactable = true;
        m_isLoading = false;
        m_interruptCause = InterruptCause.None;

        StartConnect();
    }

    public override void Disable(IState nextState = null)
    {
        base.Disable(nextState);
        // Stops the watchdog and any pending setup coroutine from this state.
        StopAllCoroutines();

        // The multiplayer flag stays set only when moving on to Play, so the match started here
        // remains online.
        if (nextState.m_stateName != "Play")
        {
            GameManager.Instance.IsMultiplayerGame = false;
        }

        NetworkManager.OnNetworkPlayerConnected -= OnNetworkPlayerConnected;
        NetworkManager.OnNetworkEvent -= OnNetworkEvent;
        NetworkManager.OnNetworkCreatingRoomStarted -= OnNetworkCreatingRoomStarted;
        NetworkManager.OnNetworkPlayerDisconnected -= OnNetworkPlayerDisconnected;
        NetworkManager.OnNetworkLeftRoom -= OnNetworkLeftRoom;
        NetworkManager.OnNetworkDisconnectedFromServer -= OnNetworkDisconnectedFromServer;
    }

    #endregion

    #region Network functions

    /// <summary>
    /// Publishes the local name, location, brick type and experience as Photon custom properties
    /// before connecting. The master client reads these from both players to choose whose location
    /// to load.
    /// </summary>
    private void StartConnect()
    {
        CurrConnectionState = ConnectionState.Connection;
        PhotonNetwork.playerName = Singleton<PlayerData>.Instance.PlayerName;
        ExitGames.Client.Photon.Hashtable playerProperties = new ExitGames.Client.Photon.Hashtable();

        string locationName = Singleton<SkinManager>.Instance.LocationName;
        string brickTypeName = Singleton<SkinManager>.Instance.BrickTypeName;

        playerProperties["locName"] = locationName;
        playerProperties["brickType"] = brickTypeName;
        playerProperties["exp"] = Singleton<PlayerData>.Instance.Experience;

        PhotonNetwork.player.SetCustomProperties(playerProperties, null, false);

        NetworkManager.Instance.ConnectToServer(OnConnectToServerFinish);
    }

    /// <summary>
    /// Uses the ChangeStateOptionsContainer on this object to pick the next state; both clients
    /// reach it once setup completes.
    /// </summary>
    private void NextState()
    {
        ChangeState(GetComponent<ChangeStateOptionsContainer>());
    }

    /// <summary>
    /// Assumes exactly two players in the room, which OnNetworkPlayerConnected checks before
    /// calling it. The higher experience supplies the location, and on a tie the second entry wins:
    /// 120 against 120 picks playerList[1].
    /// </summary>
    public void StartLoadingStuff()
    {
        PhotonPlayer playerOne = PhotonNetwork.playerList[0];
        PhotonPlayer playerTwo = PhotonNetwork.playerList[1];

        int expPlayerOne = System.Convert.ToInt32(playerOne.CustomProperties["exp"]);
        int expPlayerTwo = System.Convert.ToInt32(playerTwo.CustomProperties["exp"]);

        PhotonPlayer player = expPlayerOne > expPlayerTwo ? playerOne : playerTwo;

        LoadStuffFromPlayer(player);
    }

    /// <summary>
    /// Runs on the master client. It first tells the other players which location and brick type to
    /// load, then fades in and loads the same pair locally. OnLocationLoaded continues from there
    /// once loading is done.
    /// </summary>
    public void LoadStuffFromPlayer(PhotonPlayer player)
    {
        string locationName = (string)player.CustomProperties["locName"];
        string brickTypeName = (string)player.CustomProperties["brickType"];

        SendLoadingLocationEvent(locationName, brickTypeName);

        Singleton<UIController>.Instance.FadeIn(null, true);

        m_isLoading = true;

        Singleton<SkinManager>.Instance.LoadLocation(locationName, brickTypeName, OnLocationLoaded);
    }

    /// <summary>
    /// The payload is a two-element array, name then brick type, which the LoadingLocation case of
    /// OnNetworkEvent reads back by index. It goes to every player except the master client.
    /// </summary>
    public void SendLoadingLocationEvent(string locationName, string brickTypeName)
    {
        object[] content = new object[2] { locationName, brickTypeName };
        Debug.Log("SendLoadingLocationEvent()");
        NetworkManager.Instance.SendEvent(
            NetworkEventType.LoadingLocation, content, 
            ReceiverGroup.All, EventCaching.DoNotCache, true, 
            NetworkManager.Instance.PlayerIDsWithoutMasterClient);
    }

    /// <summary>
    /// Packs the tower in a fixed order that PerformPrimarySetupAfterLoadingLocation reads by
    /// index: 0 player ids, 1 prefab numbers, 2 positions, 3 rotations, 4 reconnect flag. When
    /// reconnecting it appends 5 current player's network id, 6 and 7 layer data, 8 turn start
    /// time, 9 to 12 camera orientation, 13 put-up brick index, 14 turn count. Any added or
    /// reordered entry must be mirrored on the receiving side.
    /// </summary>
    public void SendPrimarySetupEvent(bool isReconnected=false)
    {
        int[] players = NetworkManager.Instance.GetPlayerIds();

        int[] brickPrefabNumbers;
        Vector3[] brickPositions;
        Quaternion[] brickRotations;

        Singleton<GameManager>.Instance.Tower.GetBricksData(out brickPrefabNumbers, out brickPositions, out brickRotations);

        List<object> content = new List<object>();

        content.Add(players);
        content.Add(brickPrefabNumbers);
        content.Add(brickPositions);
        content.Add(brickRotations);
        content.Add(isReconnected);

        if (isReconnected)
        {
            content.Add(Singleton<PlayerManager>.Instance.CurrPlayer.m_networkId);

            int[] layerNumbers;
            int[] turnsNumberInLayers;

            Singleton<GameManager>.Instance.Tower.GetLayersData(out layerNumbers, out turnsNumberInLayers);

            content.Add(layerNumbers);
            content.Add(turnsNumberInLayers);
            content.Add(Singleton<TimeManager>.Instance.TurnStartTime);

            Quaternion cameraTargetRotation;
            float cameraCurrentYPosition;
            float zoomCameraPosOnDirection;
            Vector3 cameraPivotPosition;

            Singleton<CameraController>.Instance.GetCameraOrientationData(
                out cameraTargetRotation, out cameraCurrentYPosition,
                out zoomCameraPosOnDirection, out cameraPivotPosition);

            content.Add(cameraTargetRotation);
            content.Add(cameraCurrentYPosition);
            content.Add(zoomCameraPosOnDirection);
            content.Add(cameraPivotPosition);
            content.Add(Singleton<GameManager>.Instance.PutUpBrickIndex);
            content.Add(Singleton<GameManager>.Instance.TurnCountInLastMatch);
        }

        Debug.Log("SendPrimarySetupEvent()");
        NetworkManager.Instance.SendEvent(
            NetworkEventType.PrimarySetup, content.ToArray(), 
            ReceiverGroup.All, EventCaching.DoNotCache, true, 
            NetworkManager.Instance.PlayerIDsWithoutMasterClient);
    }

    /// <summary>
    /// Stops coroutines, marks the attempt canceled so late network events are dropped, and
    /// disconnects with no callback. It then returns to PresetupGame.
    /// </summary>
    public void Cancel()
    {
        StopAllCoroutines();
        m_isCanceled = true;
        NetworkManager.Instance.DisconnectFromServer(null);
        ChangeState(
            "PresetupGame", false, false, AnimationMode.AnimateImmediately, AnimationMode.AnimateImmediately, false);
    }

    #endregion

    #region Overrided functions

    public override void HandleButtonClick(UIButton button)
    {
    }

    /// <summary>
    /// Stores isCancelWhenHide on the popup so OnPopupHidden knows whether closing it should cancel
    /// matchmaking. When no popup is returned, nothing is stored.
    /// </summary>
    public void ShowConnectionStatusPopup(
        PopupType popupType, bool isCancelWhenHide = true)
    {
        UIPopup popup = UIPopupManager.Instance.ShowPopup(popupType, OnPupupButtonClick, OnPopupHidden, 52, string.Empty);

        if (popup != null)
        {
            popup.CustomProporties["isCancelWhenHide"] = isCancelWhenHide;
        }
    }

    /// <summary>
    /// Every interrupt popup is shown with isCancelWhenHide false, because its callers call Cancel
    /// themselves right afterwards. None shows nothing.
    /// </summary>
    private void ShowPopupByInterruptCause(InterruptCause interruptCause)
    {
        switch (interruptCause)
        {
            case InterruptCause.OpponentOverResponseTimeLimit:
            case InterruptCause.OpponentDisconnected:
                ShowConnectionStatusPopup(PopupType.OpponentNotRespond, false);
                break;
            case InterruptCause.KickFromServer:
                ShowConnectionStatusPopup(PopupType.Disconnect, false);
                break;
            case InterruptCause.KickFromRoom:
                ShowConnectionStatusPopup(PopupType.FailedRejoin, false);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs on the non-master client, whose own location load may still be in progress when
    /// PrimarySetup arrives. It polls every 0.1 seconds of real time until loading reports Loaded,
    /// then gives up if an interruption was recorded meanwhile.
    /// </summary>
    private IEnumerator PerformPrimarySetupAfterLoadingLocation(
        object[] setupData, int playerId)
    {
        while (Singleton<SkinManager>.Instance.LocationLoadingState != SkinManager.LoadingState.Loaded)
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }

        if (m_interruptCause != InterruptCause.None)
        {
            yield break;
        }

        string brickTypeName = Singleton<SkinManager>.Instance.LoadedBrickTypeName;
        // A wrongly typed element becomes null through as, and the null check below then skips the
        // whole setup with a warning.
        int[] players = setupData[0] as int[];
        int[] prefabNumbers = setupData[1] as int[];
        Vector3[] brickPositions = setupData[2] as Vector3[];
        Quaternion[] brickRotations = setupData[3] as Quaternion[];
        bool isReconnected = (bool)setupData[4];

        if (players != null && prefabNumbers != null &&
            brickPositions != null && brickRotations != null)
        {
            Singleton<JengaTowerBuilder>.Instance.BuildTowerFromData(brickTypeName, prefabNumbers, brickPositions, brickRotations);
            Singleton<GameManager>.Instance.Tower.InitStartState();

            // playerId is the sender, the master client that built the tower, so by default the
            // master moves first.
            PhotonPlayer movedPlayer = PhotonNetwork.playerList.FirstOrDefault(p => p.ID == playerId);

            if (isReconnected)
            {
                // The reconnect branch casts entries 5 to 14 directly, so it needs the full
                // reconnect payload. The saved current player then replaces the sender as the
                // player who moves.
                int movedPlayerNetworkId = (int)setupData[5];
                int[] layerNumbers = setupData[6] as int[];
                int[] turnsNumberInLayers = setupData[7] as int[];
                double turnStartTime = (double)setupData[8];

                CameraController.Instance.m_remoteRotationAfterRejoin = (Quaternion)setupData[9];
                CameraController.Instance.m_remotePosYAfterRejoin = (float)setupData[10];
                CameraController.Instance.m_remoteZoomCameraPosOnDirAfterRejoin = (float)setupData[11];
                CameraController.Instance.m_remoteCameraPivotPosAfterRejoin = (Vector3)setupData[12];

                Singleton<GameManager>.Instance.RemotePutUpBrickIndexAfterRejoin = (int)setupData[13];
                Singleton<GameManager>.Instance.TurnCountInLastMatch = (int)setupData[14];

                Singleton<GameManager>.Instance.Tower.SetLayersFromData(layerNumbers, turnsNumberInLayers);
                Singleton<TimeManager>.Instance.TurnStartTime = turnStartTime;

                movedPlayer = PhotonNetwork.playerList.FirstOrDefault(p => p.ID == movedPlayerNetworkId);
            }

            SetupPlayers(players, movedPlayer.ID);

            Debug.Log("---> PrimarySetup curr:" + movedPlayer.ID + " own:" + PhotonNetwork.player.ID + 
                " isMP:" + NetworkManager.Instance.IsMasterPlayer + " isReconnected:" + isReconnected + 
                " playerCount:" + PhotonNetwork.playerList.Length);

            // Replies only to the sender. That reply makes the master client set up its players
            // and leave this state too.
            NetworkManager.Instance.SendEvent(
                NetworkEventType.PlayerReadyToPlay, "success", 
                ReceiverGroup.All, EventCaching.DoNotCache, true, new int[] { playerId });            
            NextState();
        }
        else
        {
            Debug.LogWarning("OnNetworkEvent() Incorect received tower data");
        }
    }

    /// <summary>
    /// Watchdog started once both players are in the room. It ticks every 0.1 seconds until an
    /// interrupt cause is set or the waiting passes 10 seconds, about 100 ticks, which counts as
    /// the opponent exceeding the response limit. Disable stops it when the state changes first.
    /// </summary>
    private IEnumerator CheckAvailabilityConnection()
    {
        float waitTime = 0;
        float waitTimeLimit = 10;
        float period = 0.1f;

        while (m_interruptCause == InterruptCause.None)
        {
            yield return new WaitForSeconds(period);
            waitTime += period;

            if (waitTime > waitTimeLimit)
            {
                m_interruptCause = InterruptCause.OpponentOverResponseTimeLimit;
                break;
            }
        }

        Debug.Log("CheckAvailabilityConnection() " + m_interruptCause);

        if (GameManager.Instance.IsReturnToGame)
        {
            GameManager.Instance.ResetReturnGameState();
        }

        // If a location is being loaded, it waits for Loaded and unloads it. OnLocationUnloaded
        // then destroys the tower, shows the popup and cancels. Otherwise the popup and cancel
        // happen at once.
        if (m_isLoading)
        {
            while (Singleton<SkinManager>.Instance.LocationLoadingState != SkinManager.LoadingState.Loaded)
            {
                yield return new WaitForSecondsRealtime(0.1f);
            }
            
            Singleton<SkinManager>.Instance.UnloadLocation(OnLocationUnloaded);
        }
        else
        {
            ShowPopupByInterruptCause(m_interruptCause);
            Cancel();
        }
    }

    #endregion

    #region Local functions

    /// <summary>
    /// Both clients use this as the load callback. Only the master builds the tower and sends its
    /// layout; the other client builds its tower later from the PrimarySetup data.
    /// </summary>
    private void OnLocationLoaded(string locationName)
    {
        if (PhotonNetwork.isMasterClient &&
            m_interruptCause == InterruptCause.None)
        {
            //run on location loaded - build tower after location has been loaded
            Singleton<JengaTowerBuilder>.Instance.BuildTower();
            Singleton<GameManager>.Instance.Tower.InitStartState();
            SendPrimarySetupEvent(false);
        }
    }

    private void OnLocationUnloaded(string locationName)
    {
         //run on location unloaded - destroy tower and cancel connection
        Singleton<GameManager>.Instance.Tower.Destroy();
        // The tower is destroyed before Cancel leaves the state, and the fade-out follows the
        // state change.
        ShowPopupByInterruptCause(m_interruptCause);
        Cancel();
        Singleton<UIController>.Instance.FadeOut();
    }

    private void OnPupupButtonClick(UIPopup popup, Button button)
    {
        // Any button only hides the popup; OnPopupHidden then decides whether to cancel.
        PopupType popupID = (PopupType)popup.PopupID;

        popup.Hide(false);
    }

    private void OnPopupHidden(UIPopup popup)
    {
        popup.OnHide -= OnPopupHidden;

        // Relies on ShowConnectionStatusPopup having stored this flag on the same popup.
        bool isCancelWhenHide = (bool)popup.CustomProporties["isCancelWhenHide"];

        if (isCancelWhenHide)
        {
            Cancel();
        }
    }

    /// <summary>
    /// When the room reaches two players, only the master client hides the room from matchmaking
    /// and locks the cancel button. It then starts both the watchdog and the location exchange.
    /// </summary>
    private void OnNetworkPlayerConnected(PhotonPlayer newPlayer)
    {
        Debug.Log("OnNetworkPlayerConnected() " + newPlayer.NickName + " Player Count:" + PhotonNetwork.room.PlayerCount);

        if (PhotonNetwork.room.PlayerCount == 2)
        {
            if (PhotonNetwork.isMasterClient)
            {
                PhotonNetwork.room.IsVisible = false;
                m_buttonCancel.Interactable = false;
                StartCoroutine(CheckAvailabilityConnection());
                StartLoadingStuff();
            }
        }
        else if (PhotonNetwork.playerList.Length > 2)
        {
            Debug.LogWarning("Joined more players than expected!");
        }

        // A PlayFab login that has not completed yet is started again here without faking.
        if (!PlayFabController.Instance.IsLoggedIn)
        {
            PlayFabController.Instance.Authenticate(false);
        }
    }

    /// <summary>
    /// Only records the cause; the watchdog, if running, notices it on its next tick and shows the
    /// popup and cancels.
    /// </summary>
    private void OnNetworkPlayerDisconnected(PhotonPlayer player)
    {
        Debug.Log("OnNetworkPlayerDisconnected()");
        
        m_interruptCause = InterruptCause.OpponentDisconnected;
    }

    /// <summary>
    /// On success it rejoins the saved room when returning to a game, and otherwise joins any room
    /// by passing a null name. On failure it shows a popup, a separate one when the server's
    /// concurrent-user limit was reached, and closing it cancels.
    /// </summary>
    private void OnConnectToServerFinish(bool succes, DisconnectCause cause)
    {
        if (succes)
        {
            if (GameManager.Instance.IsReturnToGame)
            {
                CurrConnectionState = ConnectionState.Connection;
                NetworkManager.Instance.JoinRoom(
                    GameManager.Instance.LastRoomName, OnJoinRoomFinish);
            }
            else
            {
                CurrConnectionState = ConnectionState.FindingGame;
                NetworkManager.Instance.JoinRoom(null, OnJoinRoomFinish);
            }
        }
        else
        {
            CurrConnectionState = ConnectionState.FailedConnectionToServer;
            PopupType popupType =
                    cause == DisconnectCause.MaxCcuReached ?
                    PopupType.FailedConnectionCCULimitReached : PopupType.FailedConnection;
            ShowConnectionStatusPopup(popupType);
        }
    }

    /// <summary>
    /// Also switches the status text to the failure message; the popup comes from the watchdog.
    /// </summary>
    private void OnNetworkLeftRoom()
    {
        m_interruptCause = InterruptCause.KickFromRoom;
        CurrConnectionState = ConnectionState.FailedConnectionToRoom;
    }

    private void OnNetworkDisconnectedFromServer()
    {
        m_interruptCause = InterruptCause.KickFromServer;
    }

    private void OnNetworkCreatingRoomStarted()
    {
        CurrConnectionState = ConnectionState.CreatingRoom;
    }

    /// <summary>
    /// A successful join saves the room name for a later rejoin. The non-master client starts its
    /// watchdog here, while the master starts it when the second player arrives.
    /// </summary>
    private void OnJoinRoomFinish(bool succes, object[] codeAndMsg)
    {
        Debug.Log("OnJoinRoomFinish: " + succes);

        if (succes)
        {
            GameManager.Instance.SaveMultiplayerRoom(PhotonNetwork.room.Name);
            if (!PhotonNetwork.isMasterClient)
            {
                StartCoroutine(CheckAvailabilityConnection());
            }

            if (!PlayFabController.Instance.IsLoggedIn)
            {
                PlayFabController.Instance.Authenticate(false);
            }
        }
        else
        {
            CurrConnectionState = ConnectionState.FailedConnectionToRoom;

            if (GameManager.Instance.IsReturnToGame)
            {
                ShowConnectionStatusPopup(PopupType.FailedRejoin, true);
            }
            else
            {
                ShowConnectionStatusPopup(PopupType.FailedConnectionToRoom, true);
            }
        }

        // A room created by this client leaves the state at CreatingRoom after the join, so it
        // moves on to WaitingStartGame. Joining an existing room keeps FindingGame or Connection.
        if (CurrConnectionState == ConnectionState.CreatingRoom)
        {
            CurrConnectionState = ConnectionState.WaitingStartGame;
        }
    }

    /// <summary>
    /// Dispatches the three setup events by role. The non-master handles LoadingLocation and
    /// PrimarySetup, the master handles PlayerReadyToPlay, and each is skipped once an interrupt
    /// cause is set.
    /// </summary>
    private void OnNetworkEvent(NetworkEventType eventcode, object content, int playerId)
    {
        Debug.Log("MultiplayerPrepareState.OnNetworkEvent(): " + eventcode + " isMasterClient:" + PhotonNetwork.isMasterClient);

        if (m_isCanceled)
        {
            Debug.Log("MultiplayerPrepareState.OnNetworkEvent() The event will be not perform, because the user clicked cancel.");

            return;
        }

        switch (eventcode)
        {
            case NetworkEventType.LoadingLocation:
                if (!PhotonNetwork.isMasterClient &&
                    m_interruptCause == InterruptCause.None)
                {
                    object[] locationData = content as object[];

                    string locationName = locationData[0] as string;
                    string brickTypeName = locationData[1] as string;

                    if (!PhotonNetwork.isMasterClient)
                    {
                        m_buttonCancel.Interactable = false;
                    }

                    m_isLoading = true;

                    Singleton<UIController>.Instance.FadeIn(null, true);
                    Singleton<SkinManager>.Instance.LoadLocation(locationName, brickTypeName, OnLocationLoaded);
                }
                break;
            case NetworkEventType.PrimarySetup:
                if (!PhotonNetwork.isMasterClient &&
                    m_interruptCause == InterruptCause.None)
                {
                    object[] setupData = content as object[];
                    StartCoroutine(PerformPrimarySetupAfterLoadingLocation(setupData, playerId));
                }
                break;
            case NetworkEventType.PlayerReadyToPlay:
                if (PhotonNetwork.isMasterClient &&
                    m_interruptCause == InterruptCause.None)
                {
                    // In a fresh match this agrees with the non-master, which takes the sender,
                    // the master, as the starting player.
                    SetupPlayers(
                        NetworkManager.Instance.GetPlayerIds(),
                        PhotonNetwork.player.ID);
                    NextState();
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Rebuilds the player list in the order of playerIds, flagging the player whose id equals
    /// startedPlayerId as the starter. This client becomes master player only if that id is its
    /// own, and otherwise the tower goes to slave state. For example, ids 1 and 2 with starter 1
    /// seen from client 2: player 1 is flagged, client 2 is not master, and its tower is slave.
    /// </summary>
    private void SetupPlayers(int[] playerIds, int startedPlayerId)
    {
        Singleton<PlayerManager>.Instance.RemovePlayers();

        int playerCount = playerIds.Length;

        for (int i = 0; i < playerCount; i++)
        {
            // Each id must be present in PhotonNetwork.playerList, since the result is used
            // without a null check.
            PhotonPlayer searchedPlayer = PhotonNetwork.playerList.FirstOrDefault(p => p.ID == playerIds[i]);
            Singleton<PlayerManager>.Instance.AddPlayer(
                searchedPlayer.NickName, false, startedPlayerId == searchedPlayer.ID, searchedPlayer.ID);
        }

        NetworkManager.Instance.SetMasterPlayer(startedPlayerId == PhotonNetwork.player.ID);
        GameManager.Instance.Tower.SetSlaveState(!NetworkManager.Instance.IsMasterPlayer);
    }

    #endregion
}
