using System;
using System.Collections;
using UnityEngine;
using Velralix.Common;

/// <summary>
/// Runs a game on the tower: the turn's two phases (a brick pulled out of the tower, then put up
/// on top), the selection, the drag, the end of a turn and of the game, and the state an online
/// player needs to return to an unfinished match.
/// </summary>
public class GameManager : Singleton<GameManager> {
    public enum GameMode {
        Online,
        PassNPlay,
        VersusComp
    }

    public enum PlayState {
        None,
        Playing,
        End
    }

    public enum DragState {
        PullOut,
        PutUp
    }

    public JengaTower m_tower;
    public SelectedObject m_selectedObject;
    public RaycastPlane m_raycastPlane;
    public DragView m_dragView;

    /// <summary>
    /// How long the tower must stay stable before the turn ends.
    /// </summary>
    public float m_stableTowerWaitTime = 1.0f;

    /// <summary>
    /// A disconnect this many seconds ago or less still offers the return to the match.
    /// </summary>
    public float m_returnToGameTimeLimit = 60.0f;

    private PlayState m_playState = PlayState.None;
    private DragState m_dragState = DragState.PullOut;
    private JengaBrick m_putUpBrick;

    private LayerMask m_brickLayerMask;
    private LayerMask m_locationLayerMask;
    private LayerMask m_ignoreRaycastLayerMask;

    private const string LAST_ROOM_NAME_KEY = "last_room_name";
    private const string MATCH_STATE_KEY = "multiplayer_match_state";
    private const string DISCONNECTED_TIME_KEY = "arbitrary_disconnected_time";

    /// <summary>
    /// Empty handlers so the events can be raised without a null check.
    /// </summary>
    public static event Action OnGameStarted = () => { };
    public static event Action<JengaPlayer> OnPlayerTurnStarted = (a) => { };
    public static event Action<JengaBrick> OnEnabledPutUpState = (a) => { };
    public static event Action<JengaBrick> OnBrickLaidUp = (a) => { };
    public static event Action OnPlayerTurnEnd = () => { };
    public static event Action OnEndGame = () => { };

    public GameMode Mode { get; set; }
    public bool IsMultiplayerGame { get; set; }
    public bool IsReturnToGame { get; set; }
    public bool IsBrickDragging { get; set; }
    public int PutUpBrickIndex { get; set; } = -1;
    public int RemotePutUpBrickIndexAfterRejoin { get; set; } = -1;
    public int TurnCountInLastMatch { get; set; }

    public JengaTower Tower { get => m_tower; }
    public PlayState CurrPlayState { get => m_playState; }
    public bool IsPlaying { get => m_playState == PlayState.Playing; }
    public DragState CurrDragState { get => m_dragState; }
    public JengaBrick SelectedBrick { get => Singleton<GameInputHandler>.Instance.SelectedBrick; }

    /// <summary>
    /// The values are layer numbers, not bit masks, because the scripts compare them with
    /// GameObject.layer.
    /// </summary>
    public LayerMask BrickLayerMask { get => m_brickLayerMask; }
    public LayerMask LocationLayerMask { get => m_locationLayerMask; }
    public LayerMask IgnoreRaycastLayerMask { get => m_ignoreRaycastLayerMask; }

    public string LastRoomName { get => SaveSystem.Get(LAST_ROOM_NAME_KEY, string.Empty); }
    public bool WasUnfinishedMatch { get => SaveSystem.Get(MATCH_STATE_KEY, 1) == 0; }

    public bool WasArbitraryDisconnected {
        get {
            long ticks;
            bool result = false;

            if (long.TryParse(SaveSystem.Get(DISCONNECTED_TIME_KEY, string.Empty), out ticks)) {
                result = (DateTime.UtcNow - new DateTime(ticks, DateTimeKind.Utc)).TotalSeconds <= m_returnToGameTimeLimit;
            }

            return result;
        }
    }

    private void Awake() {
        m_brickLayerMask = LayerMask.NameToLayer("Brick");
        m_locationLayerMask = LayerMask.NameToLayer("Location");
        m_ignoreRaycastLayerMask = LayerMask.NameToLayer("Ignore Raycast");
    }

    private void FixedUpdate() {
        if (!IsPlaying) {
            return;
        }

        if (m_dragState == DragState.PullOut) {
            JengaBrick brick = SelectedBrick;
            if (IsBrickDragging && brick != null && IsBrickPulledOut(brick)) {
                EnablePutUpState(brick);
            }
        } else if (m_putUpBrick != null && !IsBrickDragging && IsBrickLaidUp(m_putUpBrick)) {
            LayUpBrick(m_putUpBrick);
        }
    }

    #region Game

    /// <summary>
    /// Called once the tower is built and its start state set. The players' turn order is set
    /// before, and the current player takes the first turn.
    /// </summary>
    public void StartGame() {
        StopAllCoroutines();

        m_playState = PlayState.Playing;
        m_dragState = DragState.PullOut;
        m_putUpBrick = null;
        PutUpBrickIndex = -1;
        ResetBrickDragging();
        UnselectBrick(false);

        m_tower.OnCenterPositionCalculated -= OnTowerCenterPositionCalculated;
        m_tower.OnCenterPositionCalculated += OnTowerCenterPositionCalculated;
        // The centre is worked out at once, so the camera is reset around the new tower.
        m_tower.PerformCalculateCenterPosition();
        Singleton<CameraController>.Instance.ResetToStartOrintation(m_tower.CenterPosition);

        Singleton<GameInputHandler>.Instance.EnabledInputProcessing = true;

        OnGameStarted();
        OnPlayerTurnStarted(Singleton<PlayerManager>.Instance.CurrPlayer);
        // Raised last, so that the computer starts its turn when it moves first.
        Singleton<PlayerManager>.Instance.NotifyChangePlayer();
    }

    /// <summary>
    /// Only the first call of a game ends it and raises OnEndGame.
    /// </summary>
    public void EndGame() {
        if (m_playState == PlayState.End) {
            return;
        }

        m_playState = PlayState.End;
        StopCoroutine("WaitStableTower");
        ResetBrickDragging();
        m_tower.StopCheckConditionTower();

        OnEndGame();
    }

    /// <summary>
    /// The marker and the force pivot are taken off the bricks before the bricks are destroyed.
    /// </summary>
    public void ClearGame() {
        StopAllCoroutines();
        m_tower.OnCenterPositionCalculated -= OnTowerCenterPositionCalculated;

        ResetBrickDragging();
        UnselectBrick(false);
        Singleton<GameInputHandler>.Instance.ResetState();
        m_tower.Destroy();

        m_dragState = DragState.PullOut;
        m_putUpBrick = null;
        PutUpBrickIndex = -1;
    }

    public void NextPlayerMove() {
        Singleton<PlayerManager>.Instance.NextPlayer();
        StartPlayerMove();
    }

    public void NextPlayerMove(JengaPlayer player) {
        Singleton<PlayerManager>.Instance.NextPlayer(player);
        StartPlayerMove();
    }

    private void StartPlayerMove() {
        m_dragState = DragState.PullOut;
        m_putUpBrick = null;
        PutUpBrickIndex = -1;
        ResetBrickDragging();
        UnselectBrick(false);
        Singleton<GameInputHandler>.Instance.ResetState();
        Singleton<CameraController>.Instance.ResetToDefaultFocus();

        OnPlayerTurnStarted(Singleton<PlayerManager>.Instance.CurrPlayer);
    }

    /// <summary>
    /// The turn ends once the tower has stayed stable for m_stableTowerWaitTime; a fall ends the
    /// game first, and then the turn does not end.
    /// </summary>
    public void EnableWaitStableTower() {
        StopCoroutine("WaitStableTower");
        StartCoroutine("WaitStableTower");
    }

    private IEnumerator WaitStableTower() {
        float stableTime = 0.0f;

        while (stableTime < m_stableTowerWaitTime) {
            yield return null;

            if (m_playState != PlayState.Playing) {
                yield break;
            }

            stableTime = m_tower.IsStable ? stableTime + Time.deltaTime : 0.0f;
        }

        OnPlayerTurnEnd();
    }

    private void OnTowerCenterPositionCalculated(Vector3 position) {
        Singleton<CameraController>.Instance.CenterPosition = position;
    }

    #endregion

    #region Selection and drag

    /// <summary>
    /// notify is true for a choice made on this device (a tap); in an online game the other device
    /// follows it through SelectAndDragBrickSynchronizer, which writes SelectedBrick while this
    /// device controls the tower. A selection received from the other device passes false.
    /// </summary>
    public void SelectBrick(Transform brick, bool notify = false) {
        Singleton<GameInputHandler>.Instance.SelectedBrick = brick.GetComponent<JengaBrick>();
        m_selectedObject.SetActiveBrick(brick);
        Singleton<CameraController>.Instance.Focus(brick.position);
    }

    public void UnselectBrick(bool notify) {
        Singleton<GameInputHandler>.Instance.SelectedBrick = null;
        m_selectedObject.UnlinkFromActiveBrick();
    }

    public void StartDrag(Transform brick, Vector3 forcePosition, Vector3 targetPosition) {
        IsBrickDragging = true;
        // The drag plane goes through the brick: level while pulling out, facing the camera while
        // putting up.
        m_raycastPlane.SetTarget(brick.position);
        m_dragView.Show();

        if (m_dragState == DragState.PullOut) {
            m_tower.StartWakeUpNeighborBricks(brick.GetComponent<JengaBrick>());
        }
    }

    public void UpdateDrag(Transform brick, Vector3 forcePosition, Vector3 targetPosition) {
        m_dragView.UpdateLine(forcePosition, targetPosition);

        if (m_dragState == DragState.PutUp) {
            // Kept level and turned across the top layer; of the two directions across it, the one
            // nearer the brick's forward is taken, so the brick is never spun round.
            Vector3 forward = m_tower.TowerForward;
            if (Vector3.Dot(forward, brick.forward) < 0.0f) {
                forward = forward * -1.0f;
            }

            brick.GetComponent<JengaBrick>().UpdateForceRotation(m_tower.TowerUp, forward);
        }
    }

    public void ResetBrickDragging() {
        IsBrickDragging = false;
        m_dragView.Hide();
    }

    #endregion

    #region Turn phases

    /// <summary>
    /// A brick is out of the tower once it is farther from its place in its layer than its own
    /// length.
    /// </summary>
    private bool IsBrickPulledOut(JengaBrick brick) {
        BoxCollider box = brick.Collider as BoxCollider;
        float length = box.size.z * brick.Transform.localScale.z;
        return Vector3.Distance(brick.Transform.position, brick.SourcePositionInLayer) > length;
    }

    /// <summary>
    /// The brick must rest on the top of the tower; a kinematic brick is still being moved to the
    /// put-up place (or followed from the other device) and is not laid up yet.
    /// </summary>
    private bool IsBrickLaidUp(JengaBrick brick) {
        return !brick.Rigidbody.isKinematic && m_tower.IsBrickOnTopTower(brick) && brick.IsReadyToSleep;
    }

    /// <summary>
    /// The pulled-out brick is lifted beside the tower and moved above its top, turned to whichever
    /// put-up rotation is nearer its own.
    /// </summary>
    public void EnablePutUpState(JengaBrick brick) {
        m_dragState = DragState.PutUp;
        m_putUpBrick = brick;
        PutUpBrickIndex = brick.Index;
        ResetBrickDragging();
        m_tower.RemoveFocusedBrick(brick);

        Vector3 putUpPosition = m_tower.PutUpOriginPosition;
        Quaternion rotation = m_tower.PutUpOriginRotation;
        Quaternion invertedRotation = m_tower.InvertOnUpAsixPutUpOriginRotation;
        if (Quaternion.Angle(brick.Transform.rotation, invertedRotation) < Quaternion.Angle(brick.Transform.rotation, rotation)) {
            rotation = invertedRotation;
        }

        Vector3 liftPosition = brick.Transform.position;
        liftPosition.y = putUpPosition.y;

        PutUpPositionBrickTweener.StartTween(brick.gameObject, liftPosition, putUpPosition, rotation.eulerAngles);
        Singleton<CameraController>.Instance.Focus(putUpPosition);

        OnEnabledPutUpState(brick);
    }

    /// <summary>
    /// The same steps PlayState takes for a brick laid up on the other device.
    /// </summary>
    private void LayUpBrick(JengaBrick brick) {
        m_putUpBrick = null;
        PutUpBrickIndex = -1;

        UnselectBrick(false);
        m_tower.RemoveFromLayer(brick);
        m_tower.AddUnactiveRaycastBrick(brick);
        m_tower.AddToUpperLayer(brick);
        m_tower.AddFocusedBrick(brick);

        OnBrickLaidUp(brick);
    }

    #endregion

    #region Return to an online match

    public void SaveMultiplayerRoom(string roomName) {
        SaveSystem.Set(LAST_ROOM_NAME_KEY, roomName);
        SaveSystem.Instance.Save();
    }

    /// <summary>
    /// 0 while the match is played, 1 once it is over; kept in a multiplayer game only.
    /// </summary>
    public void SaveGameMatchStateInMultiplayer(int state) {
        if (IsMultiplayerGame) {
            SaveSystem.Set(MATCH_STATE_KEY, state);
            SaveSystem.Instance.Save();
        }
    }

    public void SaveArbitraryDisconnectedTime() {
        SaveSystem.Set(DISCONNECTED_TIME_KEY, DateTime.UtcNow.Ticks.ToString());
        SaveSystem.Instance.Save();
    }

    public void ResetReturnGameState() {
        IsReturnToGame = false;
        SaveSystem.Set(MATCH_STATE_KEY, 1);
        SaveSystem.Set(DISCONNECTED_TIME_KEY, string.Empty);
        SaveSystem.Instance.Save();
    }

    #endregion
}
