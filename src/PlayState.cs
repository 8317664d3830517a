/*
 * Runs the in-game play state of a tower-of-bricks game. Entering it subscribes to game, tower,
 * timer and network events, starts the match and shows the first turn notice. Leaving it stops
 * coroutines and removes the same subscriptions. In local modes a finished move passes the turn at
 * once. Online, only the master player has input: it sends the tower state, counts the other
 * clients' ready replies, and hands network control over once the camera stops. The ownership
 * callback then swaps input, tower slave state, timer and current player. Tower falls, timeouts,
 * concedes and leaves all end in PlayEnd, which picks the result title and the game-over view.
 */
using System.Collections;
using System.Linq;
using DoozyUI;
using Lean.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;

public class PlayState : IState
{	
	/// <summary>
	/// Remote player's link. Enable and Disable reset it to Normal, a disconnect sets Disconnected,
	/// and an accepted reconnect sets Rejoining until PlayerReadyToPlay returns it to Normal. A
	/// refused reconnect sets None.
	/// </summary>
	public enum OpponentConnectionState
    {
		None,
        Normal,
        Disconnected,
        Rejoining
    }

	/// <summary>
	/// PlayGame sets Playing for the master and WaitingTurn otherwise, and Concede and Quit set the
	/// last two. Quit, OnNetworkLeftRoom and OnNetworkPlayerConnected read it to skip repeated or
	/// late work.
	/// </summary>
	public enum PlayerState
    {
        Playing,
        WaitingTurn,
        Conceded,
        Quiting
    }

	public GameObject m_localPauseView;											// 로컬 일시정지에서 사용되는 뷰
	public GameObject m_multiplayerPauseView;									// 멀티플레이에서 사용되는 뷰
	public GameObject m_localGameOverView;										// 로컬 게임오버에서 사용되는 뷰
	public GameObject m_multiplayerGameOverView;								// 멀티플레이에서 사용되는 뷰
	/// <summary>
	/// Shown only in online mode; Enable toggles it each time the state is entered.
	/// </summary>
	public GameObject m_timerObject;

	/// <summary>
	/// The game over title for local mode.
	/// </summary>
	public Text m_gameOverTitleText;											// 사용되지 않음

	/// <summary>
	/// The game over win title text mesh - visible when win
	/// </summary>
	public TextMeshProUGUI m_gameOverWinTitleTextMesh;							// 승리 타이틀 텍스트

	/// <summary>
	/// The game over loss title text mesh - visible when loss
	/// </summary>
	public TextMeshProUGUI m_gameOverLossTitleTextMesh;							// 패배 타이틀 텍스트

	public TextMeshProUGUI m_gameOverPlayerNameText;							// 패스앤 플레이에서 사용되는 플레이어 이름

	#region private variables

	/// <summary>
	/// Reset to zero when the master sends its move, then compared with the room's player count
	/// minus one, so with two players a single reply triggers the handoff.
	/// </summary>
	private int m_readyToTransferControlPlayerCount;							// 네트워크 이벤트 타입이 PlayerReadyToTransferControl인 이벤트를 받은 플레이어들의 수

	private UIElement m_uiStabilization;										// 플레이 상태에서 활성화 되는 UI (블록을 쌓거나, 타워가 흔들릴 때 UI가 표시된다)
	private UIElement m_uiRootElement;											// Doozy UI 최상위 부모(Jenga)

	private bool m_isPaused;													// 일시정지 여부

	private PlayerState m_localPlayerState;										// 로컬 플레이어의 상태

	/// <summary>
	/// When true, the next ownership callback only clears this flag and leaves the turn, timer and
	/// notice as they are. Set by a rejoining master in PlayGame, or on PlayerReadyToPlay after a
	/// rejoin.
	/// </summary>
	private bool m_isFirstTransferControlAfterRejoinPlayer;
	private MultiplayerPrepareState m_multiplayerPrepareState;					// 멀티플레이어 준비 상태
	/// <summary>
	/// Found by the departing network ID. If the player comes back, this same record takes the new
	/// connection's ID and name.
	/// </summary>
	private JengaPlayer m_disconnectedPlayer;
	private OpponentConnectionState m_opponentConnectionState;					// 상대방 연결 상태
	/// <summary>
	/// A non-null value keeps a second watcher from starting. It is cleared when the coroutine
	/// ends, when an ownership transfer stops it, or in Disable.
	/// </summary>
	private Coroutine m_waitingResponseOpponent;								// 상대방 응답을 대기하는 코루틴 변수

	private float m_remoteTime;												// 사용되지 않음
	private bool m_isRemoteTimeSetup;										// 사용되지 않음

	private bool m_wasOwnerConceded;											// 로컬 플레이어가 포기했는지 여부
	private bool m_isOwnerWin;													// 로컬 플레이어가 승리했는지 여부

	#endregion

	#region public properties

	/// <summary>
	/// Gets a value indicating whether this instance is owner win.
	/// </summary>
	/// <value><c>true</c> if this instance is owner win; otherwise, <c>false</c>.</value>
	public bool IsOwnerWin
	{
		get { return m_isOwnerWin; }
	}

	/// <summary>
	/// Gets a value indicating whether this instance was owner conceded.
	/// </summary>
	/// <value><c>true</c> if this instance was owner conceded; otherwise, <c>false</c>.</value>
	public bool WasOwnerConceded
    {
		get { return m_wasOwnerConceded; }
    }

	#endregion

	/// <summary>
	/// Applications the on pause.
	/// </summary>
	/// <param name="pauseStatus">If set to <c>true</c> pause status.</param>
	void OnApplicationPause(bool pauseStatus) 
	{
		if(pauseStatus)
		{
		}
	}

	/// <summary>
	/// Looks up the prepare state once; it is later used to resend location and setup events to a
	/// rejoining player.
	/// </summary>
	public override void Init()
    {
        base.Init();

        m_multiplayerPrepareState = Singleton<StateMachine>.Instance.GetState("MultiplayerPrepare") as MultiplayerPrepareState;
    }

	protected override void OnAnyStateWillDisable (string nextStateName, IState state)
	{
		base.OnAnyStateWillDisable (nextStateName, state);
	}

	/// <summary>
	/// Resets per-match flags and subscribes to each event that Disable unsubscribes. It then fades
	/// out and starts the match; the brief popup is scheduled only while the player data says it
	/// was never shown.
	/// </summary>
	public override void Enable(IState previousState)
    {
		base.Enable (previousState);

		// Must run before PlayGame and the delayed hide, both of which use the cached
		// stabilization element.
		InitElements();

        m_timerObject.SetActive(Singleton<GameManager>.Instance.Mode == GameManager.GameMode.Online);
        m_isPaused = false;
        m_opponentConnectionState = OpponentConnectionState.Normal;
		// -1 means no brick is being raised; network events and the put-up flow set a real index.
		Singleton<GameManager>.Instance.PutUpBrickIndex = -1;

		PlayerManager.OnChangePlayer += OnChangePlayer;
		GameManager.OnPlayerTurnEnd += OnPlayerMoveEnd;
		GameManager.OnBrickLaidUp += OnBrickLaidUp;
        Singleton<GameManager>.Instance.Tower.OnTowerFallStarted += OnTowerFallStarted;
        NetworkManager.OnNetworkOwnershipTransferFinished += OnNetworkOwnershipTransferFinished;
        NetworkManager.OnNetworkEvent += OnNetworkEvent;
        NetworkManager.OnNetworkPlayerDisconnected += OnNetworkPlayerDisconnected;
        NetworkManager.OnNetworkLeftRoom += OnNetworkLeftRoom;
        NetworkManager.OnNetworkPlayerConnected += OnNetworkPlayerConnected;
        TimeManager.OnPlayerTurnTimeOut += OnPlayerTurnTimeOut;
		GameManager.OnEnabledPutUpState += OnEnabledPutUpState;

		FadeOutWithDelay (0.3f);

		if(Singleton<PlayerData>.Instance.WasShownBrief == false)
		{
			// Invoke by name calls ShowBrief after 0.8 s; ShowBrief sets WasShownBrief, so later
			// matches skip it.
			Invoke ("ShowBrief", 0.8f);
		}

		PlayGame ();

		// 타워 회전 조각코드를 미리 호출하기 위한 코드
		Invoke ("HideUIStabilization", 0.01f);
    }

	/// <summary>
	/// Hides the stabilization UI only if it is active in the hierarchy; Enable schedules this 0.01
	/// s after entering.
	/// </summary>
	private void HideUIStabilization()
    {
		if (m_uiStabilization.gameObject.activeInHierarchy) {
			m_uiStabilization.Hide (true);	
		}
    }

    /// <summary>
    /// Undoes Enable: stops each coroutine on this component, including the opponent watcher, and
    /// ends return-to-game mode. It then removes each handler added in Enable, so the next Enable
    /// does not subscribe twice.
    /// </summary>
    public override void Disable(IState nextState = null)
    {
        base.Disable(nextState);
		StopAllCoroutines ();
        // StopAllCoroutines leaves the handle set; clearing it lets the next match start a new
        // watcher.
        m_waitingResponseOpponent = null;
        m_opponentConnectionState = OpponentConnectionState.Normal;

		if(Singleton<GameManager>.Instance.IsReturnToGame)
        {
            Singleton<GameManager>.Instance.ResetReturnGameState();
        }

        PlayerManager.OnChangePlayer -= OnChangePlayer;
        GameManager.OnPlayerTurnEnd -= OnPlayerMoveEnd;
		GameManager.OnBrickLaidUp -= OnBrickLaidUp;
		Singleton<GameManager>.Instance.Tower.OnTowerFallStarted -= OnTowerFallStarted;
		NetworkManager.OnNetworkOwnershipTransferFinished -= OnNetworkOwnershipTransferFinished;
		NetworkManager.OnNetworkEvent -= OnNetworkEvent;
		NetworkManager.OnNetworkPlayerDisconnected -= OnNetworkPlayerDisconnected;
        NetworkManager.OnNetworkLeftRoom -= OnNetworkLeftRoom;
		NetworkManager.OnNetworkPlayerConnected -= OnNetworkPlayerConnected;
		TimeManager.OnPlayerTurnTimeOut -= OnPlayerTurnTimeOut;
		GameManager.OnEnabledPutUpState -= OnEnabledPutUpState;
    }

	#region ### PUBLIC ###

	private void ShowBrief()
	{
		Singleton<UIPopupManager>.Instance.ShowPopup ("Brief");
		Singleton<PlayerData>.Instance.WasShownBrief = true;
	}

    /// <summary>
    /// Finds the root UI element and its stabilization child once and caches them, so later Enables
    /// return at once. If the lookup finds nothing, both fields stay null.
    /// </summary>
    private void InitElements()
    {
        if (m_uiStabilization != null) return;
			
		var list = UIManager.GetUiElements(m_uiElementName, "Jenga");
		if (list.Count > 0) {
			m_uiRootElement = list[0];
			m_uiStabilization = list[0].transform.Find("UI - Stabilization").GetComponent<UIElement>();
		}
    }

	/// <summary>
	/// Starts a match and sets who acts first: the master player plays and gets input, and the
	/// others wait. Online matches start the timer, or on rejoin restore the camera and the remote
	/// timer; other modes stop it. It saves match state 0 and schedules the turn notice 0.5 s
	/// later.
	/// </summary>
	public void PlayGame()
    {
        Singleton<GameManager>.Instance.StartGame();
        Singleton<GameInputHandler>.Instance.EnabledRotateCameraOnly = false;

        m_isRemoteTimeSetup = false;

		// True only when this client returned to a running game and holds control.
		bool isOwnerRejoinPlayer = (Singleton<GameManager>.Instance.IsReturnToGame && NetworkManager.Instance.IsMasterPlayer);
        bool isMultiplayerGame = Singleton<GameManager>.Instance.IsMultiplayerGame;
		m_localPlayerState = NetworkManager.Instance.IsMasterPlayer ? PlayerState.Playing : PlayerState.WaitingTurn;
		m_isFirstTransferControlAfterRejoinPlayer = false;

		Singleton<GameManager>.Instance.TurnCountInLastMatch = 0;
		m_isOwnerWin = false;
		m_wasOwnerConceded = false;
		
		if (Singleton<GameManager>.Instance.Mode == GameManager.GameMode.Online)
		{
			if (Singleton<GameManager>.Instance.IsReturnToGame)
			{
				Singleton<CameraController>.Instance.SetCameraOrientationFromAfterRejoinValues();
				Singleton<TimeManager>.Instance.StartTimerWithRemoteTimeAfterRejoinPlayer ();
                // Only a rejoining master skips the turn advance on the next ownership callback.
                m_isFirstTransferControlAfterRejoinPlayer = NetworkManager.Instance.IsMasterPlayer;
			}
			else
			{
				Singleton<TimeManager>.Instance.StartTimer();
			}
		}
		else
        {
			Singleton<TimeManager>.Instance.StopTimer();
		}

		if(isMultiplayerGame)
        {
            Singleton<GameInputHandler>.Instance.EnabledInputProcessing = NetworkManager.Instance.IsMasterPlayer;

			if (isOwnerRejoinPlayer)
			{
				// -1 means no brick was raised when the disconnect happened; otherwise the index
				// picks the brick from the tower list and re-enters the put-up state.
				if (Singleton<GameManager>.Instance.RemotePutUpBrickIndexAfterRejoin != - 1)
				{
					JengaBrick putUpBrick = Singleton<GameManager> .Instance.Tower.Bricks[Singleton<GameManager>.Instance.RemotePutUpBrickIndexAfterRejoin];
					Singleton<GameManager>.Instance.EnablePutUpState(putUpBrick);
				}
			}
		}

        // The local and multiplayer pause views are mutually exclusive, chosen by game type.
        m_localPauseView.SetActive(!isMultiplayerGame);
        m_multiplayerPauseView.SetActive(isMultiplayerGame);

        // Match state 0 is saved at start, and 1 at the end or on quit.
        Singleton<GameManager>.Instance.SaveGameMatchStateInMultiplayer(0);
        Invoke ("ShowUIPlayerTurnNotification", 0.5f);
    }

    /// <summary>
    /// Ends the match on this client and shows the result. isCurrPlayerWinner is read only online.
    /// Versus computer derives the result from whose turn it is, and pass-and-play always shows a
    /// loss under the current player's name. With canSendNetworkEvent false, a master does not
    /// broadcast game over; this is used when the end came from the network or a concede.
    /// </summary>
    public void PlayEnd(bool isCurrPlayerWinner, bool canSendNetworkEvent = true)
    {
		if (m_uiStabilization.gameObject.activeSelf) {
			m_uiStabilization.Hide (true);
		}

		Singleton<GameManager>.Instance.EndGame();
		Singleton<TimeManager>.Instance.StopTimer();

        Singleton<GameManager>.Instance.SaveGameMatchStateInMultiplayer(1);
		Singleton<GameManager>.Instance.PutUpBrickIndex = -1;

		string result = string.Empty;
        bool isWin = false;

		switch (Singleton<GameManager>.Instance.Mode)
        {
			case GameManager.GameMode.VersusComp:
				m_gameOverPlayerNameText.gameObject.SetActive(false);
				// The current player is the one on turn when the game ended. For example, if the
				// tower falls during the computer's turn, the human sees a win.
				if (Singleton<PlayerManager>.Instance.CurrPlayer.IsComputer) {
					result = LeanLocalization.GetTranslationText("YouWon");
                    isWin = true;
				} else {
					result = LeanLocalization.GetTranslationText("YouLose");
				}
				break;

			case GameManager.GameMode.PassNPlay:
				m_gameOverPlayerNameText.gameObject.SetActive (true);
				m_gameOverPlayerNameText.text = Singleton<PlayerManager> .Instance.CurrPlayer.m_name;
				result = LeanLocalization.GetTranslationText ("YouLose");
				break;

			case GameManager.GameMode.Online:
                isWin = isCurrPlayerWinner;
				if (isWin) {
					result = LeanLocalization.GetTranslationText ("YouWon");
				} else {
					result = LeanLocalization.GetTranslationText ("YouLose");
				}
				m_gameOverPlayerNameText.gameObject.SetActive (false);
				break;
		}

		// Stored for IsOwnerWin; pass-and-play always leaves it false.
		m_isOwnerWin = isWin;

		m_gameOverWinTitleTextMesh.gameObject.SetActive (isWin);
		m_gameOverLossTitleTextMesh.gameObject.SetActive (!isWin);

		if (isWin) {
			m_gameOverWinTitleTextMesh.text = result.ToUpper ();
			Singleton<SFXController> .Instance.PlayGameWon ();
		} else {
			m_gameOverLossTitleTextMesh.text = result.ToUpper ();
			Singleton<SFXController> .Instance.PlayGameLose ();
		}

		bool isMultiplayerGame = Singleton<GameManager>.Instance.IsMultiplayerGame;
		m_localGameOverView.SetActive(!isMultiplayerGame);
		m_multiplayerGameOverView.SetActive(isMultiplayerGame);
		
		// In multiplayer, releases the tower from slave state and deactivates the network views
		// before any game-over message goes out.
		if (isMultiplayerGame)
        {
			Singleton<GameManager>.Instance.Tower.SetSlaveState (false);
			NetworkManager.Instance.DeactivatePhotonViewWhichLoadedInStart ();

			// Only the master announces game over. Receivers call PlayEnd(true, false), so they
			// show a win and send nothing back.
			if (canSendNetworkEvent && NetworkManager.Instance.IsMasterPlayer)
            {
				NetworkManager.Instance.SendEvent(NetworkEventType.MasterPlayerGameOver, null, ReceiverGroup.Others);
			}
		}

		// Closes an open pause panel and clears the flag before the play UI is swapped for the
		// game-over UI.
		if (m_isPaused) {
			UIManager.HideUiElement("Pause", "Jenga");
			m_isPaused = false;
		}
		UIManager.HideUiElement("Play", "Jenga");
		UIManager.ShowUiElement("GameOver", "Jenga");
    }

    /// <summary>
    /// Waits delay seconds before PlayEnd; the network handler passes 2 s so its concede or leave
    /// notice is seen first.
    /// </summary>
    private IEnumerator PlayEndWithDelay(float delay, bool isCurrPlayerWinner, bool canSendNetworkEvent = true)
    {
        yield return new WaitForSeconds(delay);
        PlayEnd(isCurrPlayerWinner, canSendNetworkEvent);
    }

    /// <summary>
    /// The notice title is the current player's name. The message is the enemy-turn text for a
    /// computer, or in multiplayer whenever this client is not master; otherwise it is your-turn.
    /// </summary>
    private void ShowUIPlayerTurnNotification()
    {
        var titleString = Singleton<PlayerManager>.Instance.CurrPlayer.m_name;
		var messageString = string.Empty;
        if (Singleton<PlayerManager>.Instance.CurrPlayer.IsComputer || Singleton<GameManager>.Instance.IsMultiplayerGame && !NetworkManager.Instance.IsMasterPlayer)
        {
            messageString = LeanLocalization.GetTranslationText("EnemyTurn");
        }
        else
        {
            messageString = LeanLocalization.GetTranslationText("YourTurn");
        }

		Singleton<UIController>.Instance.ShowNotification("UIPlayerNotification", titleString, messageString);
    }

    private void ShowUIPlayerNotification(string playerName, string messageLocalizeKey)
    {
        var msgString = LeanLocalization.GetTranslationText(messageLocalizeKey);
		Singleton<UIController>.Instance.ShowNotification("UIPlayerNotification", playerName, msgString);
    }

    /// <summary>
    /// Only single-device games pause the timer. In multiplayer the pause panel appears while the
    /// clock keeps running, though Resume still calls ResumeFromPause.
    /// </summary>
    public void Pause()
    {
        if (!Singleton<GameManager>.Instance.IsMultiplayerGame)
        {
			Singleton<TimeManager>.Instance.Pause();
        }

        m_isPaused = true;
		UIManager.ShowUiElement("Pause", "Jenga");
    }

    public void Resume()
    {
        m_isPaused = false;
		UIManager.HideUiElement("Pause", "Jenga");
        Singleton<TimeManager>.Instance.ResumeFromPause();
    }

    /// <summary>
    /// Restart game (used for single game mode only (Versus Computer or Pass n Play)).
    /// </summary>
    public void Restart()
    {
        // Fades in, then OnPlayStateFadeInCompletedForReset ends the game and switches to the
        // Restart container.
        Singleton<UIController>.Instance.FadeIn (OnPlayStateFadeInCompletedForReset);
    }

    /// <summary>
    /// State Quit.
    /// </summary>
    public void Quit()
    {
        // Guarded so repeated calls do nothing. The left event goes out only if the player had not
        // conceded and the match is still running. A fade-in then leads to disconnecting, EndGame,
        // unloading the location and the Quit container.
        if (m_localPlayerState != PlayerState.Quiting)
        {
			if (m_localPlayerState != PlayerState.Conceded && Singleton<GameManager>.Instance.CurrPlayState != GameManager.PlayState.End) {
				SendPlayerLeftEvent ();
			}

            m_localPlayerState = PlayerState.Quiting;

			Singleton<GameManager> .Instance.SaveGameMatchStateInMultiplayer (1);
			Singleton<UIController> .Instance.FadeIn (OnPlayStateFadeInCompleted);
        }
    }

	/// <summary>
	/// Ignored after a concede or once the match has ended. Ends locally as a loss without the
	/// game-over broadcast, then sends the conceded event, which makes receivers show a notice and
	/// a win after 2 s.
	/// </summary>
	public void Concede()
    {
		if (m_localPlayerState != PlayerState.Conceded && Singleton<GameManager>.Instance.CurrPlayState != GameManager.PlayState.End) {
			m_localPlayerState = PlayerState.Conceded;
            m_wasOwnerConceded = true;
            PlayEnd (false, false);
            SendPlayerConcendedEvent ();
		}
    }

    /// <summary>
    /// Hands network control to the next player; the resulting ownership callback drives the turn
    /// change.
    /// </summary>
    private void TransferControlToNextPlayer()
    {
        var nextPlayer = Singleton<PlayerManager>.Instance.GetNextPlayer();
        var isTransferred = NetworkManager.Instance.TransferControl(nextPlayer);
    }

    /// <summary>
    /// Packs each brick's prefab number, position and rotation into one payload so receivers can
    /// match the master's tower. The ready counter is reset before sending so this turn's replies
    /// count from zero, and the watcher starts if it is not already running.
    /// </summary>
    private void SendMasterPlayerMoveCompletedEvent()
    {
        m_readyToTransferControlPlayerCount = 0;

        int[] prefabNumbers;
        Vector3[] positions;
        Quaternion[] orientations;
        var playerIds = NetworkManager.Instance.GetPlayerIds();
        Singleton<GameManager>.Instance.Tower.GetBricksData(out prefabNumbers, out positions, out orientations);
        object[] content = new object[] { prefabNumbers, positions, orientations };

        if (m_waitingResponseOpponent == null)
        {
            m_waitingResponseOpponent = StartCoroutine(WaitResponseOpponentWhenTurnEnded());
        }

        NetworkManager.Instance.SendEvent(NetworkEventType.MasterPlayerMoveCompleted, content, ReceiverGroup.Others);
    }

    private void SendPlayerConcendedEvent()
    {
        if (Singleton<GameManager>.Instance.IsMultiplayerGame)
        {
            NetworkManager.Instance.SendEvent(NetworkEventType.PlayerConceded, null, ReceiverGroup.Others);
        }
    }

	private void SendPlayerLeftEvent()
	{
		if (Singleton<GameManager>.Instance.IsMultiplayerGame)
		{
			NetworkManager.Instance.SendEvent(NetworkEventType.PlayerLeft, null, ReceiverGroup.Others);
		}
	}

    /// <summary>
    /// Used when the opponent has dropped. It advances to the next player, starts the timer and
    /// drops the local master flag, which turns input off. With the opponent still marked
    /// Disconnected, the timer running out later ends the game as a win here; see
    /// OnPlayerTurnTimeOut.
    /// </summary>
    private void NextPlayerWhenOpponentDisconnected()
    {
        Singleton<CameraController>.Instance.ResetRemoteValues();
        Singleton<TimeManager>.Instance.StartTimer();
        Singleton<GameManager>.Instance.NextPlayerMove();
        NetworkManager.Instance.SetMasterPlayer(false);
        Singleton<GameInputHandler>.Instance.EnabledInputProcessing = NetworkManager.Instance.IsMasterPlayer;
        ShowUIPlayerTurnNotification ();
    }

    /// <summary>
    /// Polls each physics step until the camera's move, rotation and zoom speeds are all below
    /// 0.01, then transfers control once and stops.
    /// </summary>
    private IEnumerator PerformTransferControlAfterStoppingCamera()
    {
		while (true)
        {
			yield return new WaitForFixedUpdate();

            float moveVelocity = Mathf.Abs(Singleton<CameraController>.Instance.RealMoveVelocity);
            float rotationVelocity = Mathf.Abs(Singleton<CameraController>.Instance.RealRotationVelocity);
            float zoomVelocity = Mathf.Abs(Singleton<CameraController>.Instance.RealZomeVelocity);

            if(moveVelocity < 0.01f && rotationVelocity < 0.01f && zoomVelocity < 0.01f)
            {
                TransferControlToNextPlayer();
                break;
            }
		}
    }

    /// <summary>
    /// Checks every 0.1 s after the master's move. If the opponent drops before ownership changes,
    /// it clears its handle and advances the turn locally; otherwise an ownership callback or
    /// Disable stops it.
    /// </summary>
    private IEnumerator WaitResponseOpponentWhenTurnEnded()
    {
        float period = 0.1f;
        float responseTimeLimit = 8.0f;
        float passedTime = 0;

        while (true)
        {
            yield return new WaitForSeconds(period);
            passedTime += period;

            if (m_opponentConnectionState == OpponentConnectionState.Disconnected)
            {
                m_waitingResponseOpponent = null;
                NextPlayerWhenOpponentDisconnected();
                yield break;
            }
        }
    }

    #endregion

    #region action

    /// <summary>
    /// Escape toggles between pause and resume.
    /// </summary>
    public override void HandleButtonEscape()
    {
        if (m_isPaused)
        {
            Resume();
        }
        else
        {
            Pause();
        }
    }

    /// <summary>
    /// In multiplayer only the master ends the game on a fall; the other client ends when
    /// MasterPlayerGameOver arrives.
    /// </summary>
    private void OnTowerFallStarted(JengaBrick[] fallBricks)
    {
        Debug.Log("Game Over - Tower Fall");

        if (Singleton<GameManager>.Instance.IsMultiplayerGame && !NetworkManager.Instance.IsMasterPlayer)
        {
            return;
        }

        PlayEnd(false);
    }

    /// <summary>
    /// A timeout is a loss for the player on turn, so in multiplayer the non-master wins. With both
    /// sides reachable, only the master calls PlayEnd, and its broadcast ends the other client. If
    /// the opponent is marked Disconnected or players are unavailable, the client that times out
    /// ends at once. For example, a disconnected opponent with this client not master gives a win
    /// here.
    /// </summary>
    private void OnPlayerTurnTimeOut()
    {
        Debug.Log("Game Over - Player Timeout");

        bool isCurrPlayerWinner = false;
        bool canReceivePlayEndResultMessage = true;

        if (Singleton<GameManager>.Instance.IsMultiplayerGame)
        {
            isCurrPlayerWinner = !NetworkManager.Instance.IsMasterPlayer;
            bool isPossibleCommunication = (NetworkManager.Instance.IsAvailabilityPlayers && m_opponentConnectionState != OpponentConnectionState.Disconnected);

            if (isPossibleCommunication)
            {
                canReceivePlayEndResultMessage = NetworkManager.Instance.IsMasterPlayer;
            }
        }

        if (canReceivePlayEndResultMessage)
        {
            PlayEnd(isCurrPlayerWinner);
        }
    }

    /// <summary>
    /// Shows the stabilization UI and tells others which brick was laid, but only when this client
    /// is master and players are available. It then stops the turn timer and waits for the tower to
    /// settle.
    /// </summary>
    private void OnBrickLaidUp(JengaBrick brick)
    {
		m_uiStabilization.gameObject.SetActive (true);
		m_uiStabilization.Show ();

        if (Singleton<GameManager>.Instance.IsMultiplayerGame && NetworkManager.Instance.IsMasterPlayer && NetworkManager.Instance.IsAvailabilityPlayers)
        {
            NetworkManager.Instance.SendEvent(NetworkEventType.MasterPlayerBlockLaidUp, brick.Index, ReceiverGroup.Others);
        }

        Singleton<TimeManager>.Instance.StopTimer();

        Singleton<GameManager>.Instance.EnableWaitStableTower();

		// ## 컴퓨터 플레이어 코드 추가 : 블록이 내려놓아질 때 회전이 막혀버리는 버그때문에 추가된 코드로 보인다
		if (Singleton<PlayerManager>.Instance.CurrPlayer.IsComputer)
		{
			Singleton<GameInputHandler> .Instance.EnabledRotateCameraOnly = true;
		}
	}

	/// <summary>
	/// Mirrors the raised brick's index to the others, who store it in PutUpBrickIndex.
	/// </summary>
	private void OnEnabledPutUpState(JengaBrick brick)
	{
		if (Singleton<GameManager>.Instance.IsMultiplayerGame && NetworkManager.Instance.IsMasterPlayer)
		{
			NetworkManager.Instance.SendEvent(NetworkEventType.MasterPlayerBlockMovePutUp, brick.Index, ReceiverGroup.Others);
		}
	}

    /// <summary>
    /// Runs when a turn ends. In multiplayer only the master acts: it counts the turn and blocks
    /// input. It then either advances locally if the opponent dropped, or sends the tower state and
    /// stops the timer to wait for the handoff. Locally the turn passes at once, and input follows
    /// whether the new player is a computer.
    /// </summary>
    private void OnPlayerMoveEnd()
    {
        if (Singleton<GameManager>.Instance.IsMultiplayerGame)
        {
            if (NetworkManager.Instance.IsMasterPlayer)
            {
                Singleton<GameManager>.Instance.TurnCountInLastMatch++;
                Singleton<GameInputHandler>.Instance.EnabledInputProcessing = false;

                if (m_uiStabilization.gameObject.activeSelf)
                {
                    m_uiStabilization.Hide(false);
                }

                if (m_opponentConnectionState == OpponentConnectionState.Disconnected)
                {
                    NextPlayerWhenOpponentDisconnected();
                }
                else
                {
                    SendMasterPlayerMoveCompletedEvent();
					Singleton<TimeManager>.Instance.StopTimer();
                }
            }
        }
        else
        {
            Singleton<GameManager>.Instance.TurnCountInLastMatch++;
            Singleton<GameManager>.Instance.NextPlayerMove();

            if (Singleton<PlayerManager>.Instance.CurrPlayer.IsComputer)
            {
                Singleton<GameInputHandler>.Instance.EnabledInputProcessing = false;
            }
            else
            {
                Singleton<GameInputHandler>.Instance.EnabledInputProcessing = true;
                Singleton<GameInputHandler>.Instance.EnabledRotateCameraOnly = false;
            }

            ShowUIPlayerTurnNotification();

            if (m_uiStabilization.gameObject.activeSelf)
            {
                m_uiStabilization.Hide(false);
            }
        }
    }

    private void OnChangePlayer(JengaPlayer player)
    {
		// Disable computer player move ( have no information : why this codes are here)
		if (!Singleton<GameManager> .Instance.IsMultiplayerGame && player.IsComputer)
		{
			Singleton<GameInputHandler> .Instance.EnabledInputProcessing = false;
		}
	}

    /// <summary>
    /// Quit path: disconnects in multiplayer, ends the game and unloads the location, after which
    /// OnLocationUnloaded switches to the Quit container. The disconnect popup also leads here.
    /// </summary>
    private void OnPlayStateFadeInCompleted()
    {
        Debug.Log("PlayState.OnPlayStateFadeInCompleted() " + Singleton<GameManager>.Instance.IsMultiplayerGame);

		if (Singleton<GameManager>.Instance.IsMultiplayerGame)
        {
            NetworkManager.Instance.DisconnectFromServer();
        }

        Singleton<GameManager>.Instance.EndGame();
		Singleton<SkinManager>.Instance.UnloadLocation (OnLocationUnloaded);
    }

    /// <summary>
    /// Restart path: ends the game and changes to the Restart container without unloading the
    /// location.
    /// </summary>
    private void OnPlayStateFadeInCompletedForReset()
    {
        Singleton<GameManager>.Instance.EndGame();
        ChangeStateByContainerName("Restart");
    }

    private void OnLocationUnloaded(string locationName)
    {
        ChangeStateByContainerName("Quit");
    }

    /// <summary>
    /// Runs once the screen is covered. It clears the stabilization UI, the timer and pause state,
    /// the notifications, and the pause and game-over panels, then clears the game so the next
    /// state starts empty.
    /// </summary>
    protected override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();
		m_uiStabilization.gameObject.SetActive (false);
		Singleton<TimeManager>.Instance.StopTimer ();
        Singleton<TimeManager>.Instance.ResumeFromPause();
        Singleton<UIController>.Instance.HideAllActiveNotifications();
		UIManager.HideUiElement("Pause", "Jenga", true);
		UIManager.HideUiElement("GameOver", "Jenga", true);
        Singleton<GameManager>.Instance.ClearGame();
    }

    /// <summary>
    /// Only the in-game disconnect popup has an action; every popup is hidden after any button
    /// click.
    /// </summary>
    private void OnPupupButtonClick(UIPopup popup, Button button)
    {
		PopupType popupType = (PopupType)popup.PopupID;
		switch(popupType)
		{
			case PopupType.DisconnectInGame:
				Singleton<UIController>.Instance.FadeIn(OnPlayStateFadeInCompleted);
				break;
		}

		popup.Hide();
    }

    /// <summary>
    /// Only records the player and state; the turn-end handler, the watcher coroutine and the
    /// timeout check act on Disconnected.
    /// </summary>
    private void OnNetworkPlayerDisconnected(PhotonPlayer player)
    {
		m_disconnectedPlayer = Singleton<PlayerManager> .Instance.FindPlayerByNetworkId (player.ID);
		m_opponentConnectionState = OpponentConnectionState.Disconnected;
    }

	/// <summary>
	/// Ignored while quitting. Otherwise it saves the disconnect time and, if the match is still
	/// running, shows the disconnect popup, whose button leads to the quit path.
	/// </summary>
	private void OnNetworkLeftRoom()
	{
        Debug.Log("OnNetworkLeftRoom()");

        if (m_localPlayerState != PlayerState.Quiting)
        {
			Singleton<GameManager>.Instance.SaveArbitraryDisconnectedTime();

			if (Singleton<GameManager>.Instance.CurrPlayState != GameManager.PlayState.End)
			{
				var disconnectInGamePopup = Singleton<UIPopupManager>.Instance.ShowPopup(PopupType.DisconnectInGame, OnPupupButtonClick);
			}
        }
	}

    private void OnNetworkPlayerConnected(PhotonPlayer player)
    {
        // 자기자신이 방에 들어온 것으로 친다
        if (PhotonNetwork.playerList.Length >= 2 && m_opponentConnectionState == OpponentConnectionState.Disconnected)
        {
            // The reconnect is refused and the state set to None when the game is over, the
            // current turn has run under 5 s, the room holds more than two players, or this player
            // is leaving. For example, two players 12 s into a turn pass all four checks.
            bool isGameEnded = Singleton<GameManager>.Instance.CurrPlayState == GameManager.PlayState.End;
			bool isMasterPlayerPlayingTimeTooShort = Singleton<TimeManager>.Instance.CurrPlayerMoveTime < 5.0f;
			bool isRoundGame = PhotonNetwork.playerList.Length > 2;
            bool isLocalPlayerQuiting = m_localPlayerState == PlayerState.Quiting || m_localPlayerState == PlayerState.Conceded;

			if (isGameEnded || isMasterPlayerPlayingTimeTooShort || isRoundGame || isLocalPlayerQuiting)
			{
                m_opponentConnectionState = OpponentConnectionState.None;
                PhotonNetwork.CloseConnection(player);
			}
			else
            {
        		// Reuses the stored player record for the newcomer, then resends the location and
        		// primary setup events so it can rebuild the match.
        		m_disconnectedPlayer.m_networkId = player.ID;
        		m_disconnectedPlayer.m_name = player.NickName;
                m_opponentConnectionState = OpponentConnectionState.Rejoining;

				m_multiplayerPrepareState.SendLoadingLocationEvent(Singleton<SkinManager>.Instance.LoadedLocationName, Singleton<SkinManager>.Instance.LoadedBrickTypeName);
				m_multiplayerPrepareState.SendPrimarySetupEvent(true);
			}
        }
    }

    /// <summary>
    /// Called when network control changes hands. The new owner turns on input and drives the
    /// tower, and the others put it in slave state; any running turn watcher is stopped. Normally
    /// it then advances to the new owner's turn, restarts the timer and shows the notice. The first
    /// transfer after a rejoin only clears the flag instead.
    /// </summary>
    private void OnNetworkOwnershipTransferFinished(PhotonPlayer newOwner, PhotonPlayer oldOwner)
    {
		var isMineNewOwner = PhotonNetwork.player.ID == newOwner.ID;
        NetworkManager.Instance.SetMasterPlayer(isMineNewOwner);
        var nextPlayer = Singleton<PlayerManager>.Instance.FindPlayerByNetworkId(newOwner.ID);

        Singleton<GameInputHandler>.Instance.EnabledInputProcessing = isMineNewOwner;
        Singleton<GameManager>.Instance.Tower.SetSlaveState(!isMineNewOwner);

        if (m_waitingResponseOpponent != null)
        {
            StopCoroutine(m_waitingResponseOpponent);
            m_waitingResponseOpponent = null;
        }

		if (m_isFirstTransferControlAfterRejoinPlayer)
		{
			m_isFirstTransferControlAfterRejoinPlayer = false;
		}
		else
        {
            Singleton<GameManager>.Instance.NextPlayerMove(nextPlayer);
			Singleton<TimeManager>.Instance.StartTimer();
			ShowUIPlayerTurnNotification ();
		}
    }

    /// <summary>
    /// Accepts only a boxed int within the tower's brick count; with 10 bricks, 0 to 9 pass and any
    /// other payload is rejected.
    /// </summary>
    private bool IsValidBrickIndex(object content)
    {
        if (!(content is int))
        {
            return false;
        }

        int index = (int)content;
        return index >= 0 && index < Singleton<GameManager>.Instance.Tower.Bricks.Count();
    }

    /// <summary>
    /// Handles events from other clients. A turn normally runs put-up, laid-up, move completed with
    /// tower data, ready replies counted on the master, and then control transfer.
    /// </summary>
    private void OnNetworkEvent(NetworkEventType eventcode, object content, int playerId)
    {
		switch(eventcode)
        {
			case NetworkEventType.MasterPlayerBlockMovePutUp:
				if (!IsValidBrickIndex(content))
				{
					break;
				}
				Singleton<GameManager>.Instance.PutUpBrickIndex = (int)content;
				break;

			case NetworkEventType.MasterPlayerBlockLaidUp:
				if (!IsValidBrickIndex(content))
				{
					break;
				}
				// Mirrors the master's placement: clears the raised index, deselects, moves the
				// brick to the upper layer, excludes it from raycasts, and stops the timer.
				m_uiStabilization.gameObject.SetActive (true);
				m_uiStabilization.Show ();

				Singleton<GameManager>.Instance.PutUpBrickIndex = -1;

				// 상대클라이언트가 내려놓은 블록을 하이라이팅 처리하도록 한다.
				int brickIndex = (int)content;
				JengaBrick brick = Singleton<GameManager>.Instance.Tower.Bricks[brickIndex];
				Singleton<GameManager> .Instance.UnselectBrick(false);
				Singleton<GameManager>.Instance.Tower.RemoveFromLayer(brick);
				Singleton<GameManager>.Instance.Tower.AddUnactiveRaycastBrick(brick);
				Singleton<GameManager>.Instance.Tower.AddToUpperLayer(brick);
				Singleton<TimeManager>.Instance.StopTimer();
				break;

			case NetworkEventType.MasterPlayerMoveCompleted:
				Singleton<GameManager>.Instance.TurnCountInLastMatch++;

				if (m_uiStabilization.gameObject.activeSelf)
				{
					m_uiStabilization.Hide(false);

				}

				// The payload order matches SendMasterPlayerMoveCompletedEvent: prefab numbers,
				// positions, rotations. Only the positions and rotations are applied.
				object[] data = content as object[];
				int[] prefabNumbers = data[0] as int[];
				Vector3[] positions = data[1] as Vector3[];
				Quaternion[] orientations = data[2] as Quaternion[];
				Singleton<GameManager>.Instance.Tower.SetBricksOrientationFromData(positions, orientations);

				// The reply tells the master that this client holds the new tower state.
				NetworkManager.Instance.SendEvent(NetworkEventType.PlayerReadyToTransferControl, string.Empty, ReceiverGroup.Others);
				break;

			case NetworkEventType.PlayerReadyToTransferControl:
				if (NetworkManager.Instance.IsMasterPlayer)
				{
					m_readyToTransferControlPlayerCount ++;
					// Waits for all other players; with three in the room, two replies are needed.
					if (m_readyToTransferControlPlayerCount >= PhotonNetwork.playerList.Length - 1)
					{
						StartCoroutine("PerformTransferControlAfterStoppingCamera");
					}
				}
				break;

			case NetworkEventType.MasterPlayerGameOver:
				// A game over from the master means the master lost, so this client shows a win
				// and sends nothing.
				PlayEnd(true, false);
				break;

			case NetworkEventType.PlayerConceded:
			case NetworkEventType.PlayerLeft:
				// Shows the sender's name with the conceded or left message, then ends as a win
				// after 2 s without broadcasting.
				var senderPlayer = PhotonNetwork.playerList.FirstOrDefault(p => p.ID == playerId);
				var locKey = eventcode == NetworkEventType.PlayerConceded ? "pmPlayerConceded" : "pmPlayerLeft";
				ShowUIPlayerNotification(senderPlayer.NickName, locKey);
				StartCoroutine(PlayEndWithDelay(2.0f, true, false));
				break;

            case NetworkEventType.PlayerReadyToPlay:
                // Completes a rejoin. The client that is not master transfers control to the
                // rejoined player, and the flag makes the resulting ownership callback skip the
                // turn advance.
                if (m_opponentConnectionState == OpponentConnectionState.Rejoining)
                {
                    m_opponentConnectionState = OpponentConnectionState.Normal;
                    m_isFirstTransferControlAfterRejoinPlayer = true;
                 
                    if (!NetworkManager.Instance.IsMasterPlayer)  
                    {
                        var rejoinedPlayer = Singleton<PlayerManager>.Instance.FindPlayerByNetworkId(playerId);
                        NetworkManager.Instance.TransferControl(rejoinedPlayer);
                    }
                }
                break;

            case NetworkEventType.MasterPlayerStartTimer:
                // The content is the turn start time as a double; the timer is started from it.
                double turnStartTime = (double)content;
                Singleton<TimeManager>.Instance.StartTimerWithTurnStartTime(turnStartTime);
				break;
		}
    }

    #endregion
}
