/*
 * Plays a computer player's Jenga turn by sending synthetic drags and nudges through
 * GameInputHandler instead of reading real input. A player-change event turns the AI on, which
 * starts FindBrickInTower; that search picks either a brick to pull or a layer to straighten and
 * hands it to InitializeActiveBrick. InitializeActiveBrick sets the action state and starts the
 * CameraFocusing coroutine. While GameManager is in its PullOut drag state, Update carries out the
 * push, rotate or pull steps, but only after the camera focus has returned to None. Otherwise
 * Update runs the put-up state machine that carries the removed brick onto the top layer. All
 * steps share the fields below, and turning the AI off clears them and stops every coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Velralix.Common;
using Random = System.Random;

/// <summary>
/// One instance drives the AI through the Singleton base. It reacts to the events it subscribes to
/// in OnEnable.
/// </summary>
public class AIEnemyController : Singleton<AIEnemyController> {

    /// <summary>
    /// CameraFocusing advances this state from Rotation to Focusing to Zooming, checking every 0.05
    /// s, and ends at None. Update does nothing to the tower until it is None again.
    /// </summary>
    public enum FocusState {
        None,
        Rotation,
        Focusing,
        Zooming,
    }

    /// <summary>
    /// Records what the AI is doing to m_actionBrick: nudging it before a pull, nudging it toward
    /// the layer above to straighten it, turning it first, pulling it, or carrying it to the top
    /// (Put).
    /// </summary>
    public enum ActionState {
        None,
        PushToDrag,
        PushToStabilize,
        RotationToStabilize,
        Drag,
        Put,
    }

    /// <summary>
    /// Phases of one simulated drag. Start sends SimulateStartDrag on the next update, Executing
    /// sends SimulateDrag each frame, and End sends SimulateEndDrag.
    /// </summary>
    public enum DragState {
        None,
        Start,
        Executing,
        End,
    }

    /// <summary>
    /// How the pull target moves. Linear adds no sideways term. Swinging adds a sine offset along
    /// the brick's right axis. Outside shifts the end target away from the layer centre and
    /// switches to Swinging after one second of pulling.
    /// </summary>
    public enum PullStrategyType {
        Linear,
        Swinging,
        Outside
    }

    /// <summary>
    /// Tells which end of the brick is grabbed; GetDirectionPullingBrick fills in Forward or
    /// Backward.
    /// </summary>
    public enum Direction {
        Forward,
        Backward,
        Right,
        Left,
    }

    /// <summary>
    /// Stages of carrying the removed brick to the top layer. The usual route goes through
    /// DragToPutMiddle, DragToPutEnd, DragToFinish and WaitBrickLaidUp. When no free slot is found,
    /// the route instead approaches from beside the tower (DragToPushEdge), drops two brick heights
    /// (DragToPushDownEdge), then drives sideways into the slot (DragToPushEnd).
    /// </summary>
    public enum PutupDragState {
        None,
        DragStart,
        DragToPutMiddle,
        DragToPutEnd,
        DragToPushEdge,
        DragToPushDownEdge,
        DragToPushEnd,
        DragToFinish,
        WaitBrickLaidUp,
    }

    /// <summary>
    /// Turning the AI on resets the put-up stage and starts a new search of the tower. Turning it
    /// off clears all per-turn state, releases any simulated drag and stops every coroutine,
    /// including CameraFocusing.
    /// </summary>
    private bool m_aiEnabled = false;
    private bool AiEnabled {
        get { return m_aiEnabled; }
        set {
            m_aiEnabled = value;
            if (m_aiEnabled) {
                m_putupDragState = PutupDragState.None;
                StartCoroutine(FindBrickInTower());
            } else {
                m_actionState = ActionState.None;
                CurrFocusState = FocusState.None;
                m_dragState = DragState.None;
                m_putupDragState = PutupDragState.None;
                m_actionBrick = null;
                m_stabilizedBrick = null;
                m_actionLayer = null;
                m_putupDragState = PutupDragState.None;
                m_pullingTime = 0;
                // Ends the drag before the coroutines stop, so no simulated grab is left open when
                // control passes back.
                GameInputHandler.Instance.SimulateEndDrag();
                StopAllCoroutines();
            }
        }
    }

    /// <summary>
    /// The setter has side effects. Entering Rotation turns the camera toward m_focusDirection, so
    /// that field must be set first, as StartCameraFocusing does. Entering Focusing selects
    /// m_actionBrick if it is not already selected, so the brick must be non-null then.
    /// </summary>
    FocusState m_focusState = FocusState.None;
    FocusState CurrFocusState {
        get { return m_focusState; }
        set {
            m_focusState = value;
            switch (m_focusState) {
                case FocusState.Rotation:
                    CameraController.Instance.FocusByRotation(m_focusDirection);
                    break;
                case FocusState.Focusing:
                    if (GameManager.Instance.SelectedBrick != m_actionBrick) {
                        GameManager.Instance.SelectBrick(m_actionBrick.Transform);
                    }
                    break;
            }
        }
    }

    ActionState m_actionState = ActionState.None;
    /// <summary>
    /// Entering RotationToStabilize or Drag sets m_dragState to Start, so the next update opens a
    /// new simulated drag. The push states and Put leave the drag state as it is.
    /// </summary>
    ActionState CurrActionState {
        get { return m_actionState; }
        set {
            m_actionState = value;
            switch (m_actionState) {
                case ActionState.PushToDrag:
                case ActionState.PushToStabilize:
                    break;
                case ActionState.RotationToStabilize:
                case ActionState.Drag:
                    m_dragState = DragState.Start;
                    break;
            }
        }
    }

    /// <summary>
    /// Debug overrides for FindBrickInTower. A set m_debugActiveBrick replaces the random choice of
    /// brick to pull, and a set m_debugActiveStabilizedBrick forces its layer to be straightened.
    /// Both are cleared after each search. Update reads m_debugBrick only when it is assigned, and
    /// m_debugBrickTarget must then be assigned as well.
    /// </summary>
    public JengaBrick m_debugActiveBrick = null;
    public JengaBrick m_debugActiveStabilizedBrick = null;
    public Transform m_debugBrick;
    public Transform m_debugBrickTarget;

    DragState m_dragState = DragState.None;
    /// <summary>
    /// The end chosen by GetDirectionPullingBrick; UpdatePullingBrick grabs and pulls along that
    /// end.
    /// </summary>
    Direction m_actionBrickDirection;
    /// <summary>
    /// Serves two purposes: the direction the camera focuses along, and, once negated, the
    /// direction of each push.
    /// </summary>
    Vector3 m_focusDirection;
    JengaBrick m_actionBrick = null;
    /// <summary>
    /// In the straightening flow this holds the brick to pull after the push finishes, while
    /// m_actionBrick holds the brick being pushed.
    /// </summary>
    JengaBrick m_stabilizedBrick = null;
    JengaTower.TowerBrickLayer m_actionLayer = null;
    PullStrategyType m_pullType;
    /// <summary>
    /// The pull target is blended from m_pullTargetFrom to m_pullTargetTo and extended along
    /// m_pullForceDirection as the brick travels. m_pullingTime counts the seconds of the current
    /// pull, which gives up after 4.8 s.
    /// </summary>
    Vector3 m_pullTargetFrom;
    Vector3 m_pullTargetTo;
    Vector3 m_startPullRightDirection;
    Vector3 m_startPullPosition;
    Vector3 m_pullForceDirection;
    Vector3 m_pullOutsideDirection;
    /// <summary>
    /// A 0..1 blend fraction that reaches 1 after 0.8 s, because it grows by 1.25 per second.
    /// </summary>
    float m_pullChangeTargetTime;
    float m_pullingTime;
    float m_pullingSwingingAmplitude;
    float m_pullingSwingingSpeed;
    /// <summary>
    /// Ramps from 0 to 1 over one second, so a swing starts with no sideways offset and grows to
    /// full amplitude.
    /// </summary>
    float m_pullingSwingingDeltaSpeed;
    Vector3 m_currPullTarget;

    /// <summary>
    /// A nudge is sent each time m_pushIntervalTime reaches 0.5 s. m_pushCount counts the nudges
    /// toward the give-up limit.
    /// </summary>
    float m_pushIntervalTime = 0;
    Vector3 m_pushDirection;
    Vector3 m_pushStartPosition;
    /// <summary>
    /// The centre of the layer above, moved to the pushed brick's height, used as the goal of a
    /// straightening push.
    /// </summary>
    Vector3 m_pushStabilizeLayerPos;
    int m_pushCount = 0;
    /// <summary>
    /// Times the DragToPutEnd and DragToPushEnd phases; after 2.2 s the brick backs off and tries
    /// again.
    /// </summary>
    float m_dragToPushEndTime = 0;

    Vector3 m_stabilizedRotationLayerTargetPos;
    bool m_isStabilizedRotationRight = false;
    float m_stabilizedRotateTime = 0;

    PutupDragState m_putupDragState;
    float m_putupDelayTime;
    Vector3 m_putupPushPosition;
    /// <summary>
    /// Index into CalculateUpperBrickPositions. Index 1 is treated as the reference slot that the
    /// outer slots are offset from.
    /// </summary>
    int m_putupEndPositionIndex = 0;
    Vector3 m_putupStartPosition;
    Vector3 m_putupMiddlePosition;
    Vector3 m_putupEndPosition;
    float m_putupFraction;
    Vector3 m_putupDragTarget;
    float m_putupFinishTime;
    float m_putupWaitLaidupBrickTime;

    /// <summary>
    /// Subscribes to static events; OnDisable removes the same handlers so they do not fire on a
    /// disabled component.
    /// </summary>
    private void OnEnable() {
        PlayerManager.OnChangePlayer += OnChangePlayer;
        GameManager.OnEndGame += OnEndGame;
        GameManager.OnBrickLaidUp += OnBrickLaidUp;
    }

    private void OnDisable() {
        PlayerManager.OnChangePlayer -= OnChangePlayer;
        GameManager.OnEndGame -= OnEndGame;
        GameManager.OnBrickLaidUp -= OnBrickLaidUp;
    }

    private void Update() {
        if (m_debugBrick != null) {
            var dir = (m_debugBrickTarget.position - m_debugBrick.position).normalized;
            var angle = Vector3.SignedAngle(m_debugBrick.forward, dir, Vector3.up);
        }

        // The tower actions run only while GameManager reports PullOut, and only once the camera
        // focus has finished.
        if (GameManager.Instance.CurrDragState == GameManager.DragState.PullOut) {
            if (CurrFocusState == FocusState.None) {
                switch (CurrActionState) {
                    case ActionState.Drag:
                        UpdatePullingBrick();
                        break;
                    // After the pre-pull push succeeds, the brick is pulled. The camera turns back
                    // along the pull direction, because the push stage had negated
                    // m_focusDirection.
                    case ActionState.PushToDrag:
                        bool isPushOk = UpdatePushBrick();
                        if (isPushOk) {
                            CurrActionState = ActionState.Drag;
                            StartCameraFocusing(m_focusDirection * -1);
                        }
                        break;
                    // After straightening, the brick kept in m_stabilizedBrick is set up again
                    // with no partner, so it now gets the ordinary pull strategy.
                    case ActionState.PushToStabilize:
                        var isPushedOk = UpdatePushBrick();
                        if (isPushedOk) {
                            InitializeActiveBrick(m_stabilizedBrick);
                        }
                        break;
                    // UpdateRotationStabilizedBrick itself changes the state to PushToStabilize
                    // when the turn ends, so its result is not needed here.
                    case ActionState.RotationToStabilize:
                        var isRotatedOk = UpdateRotationStabilizedBrick(m_actionBrick, m_isStabilizedRotationRight, m_stabilizedRotationLayerTargetPos);
                        break;
                }
            }
        } else {
            // Outside PullOut the put-up stages run instead; FindBrickInTower sets DragStart when
            // each search begins.
            switch (m_putupDragState) {
                case PutupDragState.DragStart:
                    m_putupDelayTime += Time.deltaTime;

                    // Each DragStart frame releases any pull drag and stops focusing, so the carry
                    // starts from an idle grip.
                    if (m_dragState != DragState.None) {
                        m_dragState = DragState.None;
                        GameInputHandler.Instance.SimulateEndDrag();
                    }
                    if (CurrFocusState != FocusState.None)
                        StopCameraFocusing();

                    // After more than one second the destination is chosen and the carry drag
                    // begins.
                    if (m_putupDelayTime > 1f) {
                        CurrActionState = ActionState.Put;
                        m_putupStartPosition = m_actionBrick.Transform.position;

                        var upperLayerBrickCount = GameManager.Instance.Tower.UpperLayer.BrickCount;
                        var positions = GameManager.Instance.Tower.CalculateUpperBrickPositions;
                        // With three bricks in the upper layer, any computed position may be
                        // chosen at random, and it is approached through a raised middle point.
                        if (upperLayerBrickCount == 3) {
                            m_putupEndPositionIndex = UnityEngine.Random.Range(0, positions.Length);
                            m_putupEndPosition = positions[m_putupEndPositionIndex];
                            m_putupDragState = PutupDragState.DragToPutMiddle;
                        } else {
                            var upperBricks = GameManager.Instance.Tower.UpperLayer.ContainedBricks;
                            // FindFreePlacePutupPosition writes the slot and its index through the
                            // ref arguments. When it fails, the brick is brought in from beside
                            // the tower to push the top bricks aside.
                            var isFocusFreePlaceOk = GameManager.Instance.Tower.FindFreePlacePutupPosition(
                                upperBricks, ref m_putupEndPosition, ref m_putupEndPositionIndex);
                            m_putupDragState = isFocusFreePlaceOk ? PutupDragState.DragToPutMiddle : PutupDragState.DragToPushEdge;
                            if (m_putupDragState == PutupDragState.DragToPushEdge) {
                                // Range(0, 2) on integers returns 0 or 1, so the side is +1 or -1
                                // with equal chance.
                                var nextDirection = UnityEngine.Random.Range(0, 2) == 0 ? 1f : -1;
                                var putUpOrigin = GameManager.Instance.Tower.PutUpOriginPosition;

                                // With two upper bricks the side is not random. It is +1 when the
                                // first brick reaches less far across the tower than the second,
                                // measured by GetFarDistanceBrickToCenter.
                                if (upperLayerBrickCount == 2) {
                                    var upperDist1 = GetFarDistanceBrickToCenter(upperBricks[0],
                                        putUpOrigin, GameManager.Instance.Tower.TowerForward);
                                    var upperDist2 = GetFarDistanceBrickToCenter(upperBricks[1],
                                        putUpOrigin, GameManager.Instance.Tower.TowerForward);
                                    nextDirection = upperDist1 < upperDist2 ? 1f : -1f;
                                }
                                // Side +1 targets slot 2 and side -1 targets slot 0.
                                m_putupEndPositionIndex = nextDirection > 0 ? 2 : 0;

                                // The approach point sits 2.5 brick widths from the put-up origin
                                // along TowerRight; for example, a width of 1.5 puts it 3.75 units
                                // out.
                                m_putupMiddlePosition = putUpOrigin +
                                                        GameManager.Instance.Tower.TowerRight *
                                                        GameManager.Instance.Tower.BrickWidth * 2.5f * nextDirection;
                            }
                        }

                        // For a direct put, the middle point is 0.6 above the slot. For an outer
                        // slot it is also moved outward by half that slot's offset from slot 1.
                        // For example, slot 0 lying 1.5 left of slot 1 gives a middle point 0.75
                        // further left.
                        if (m_putupDragState != PutupDragState.DragToPushEdge) {
                            m_putupMiddlePosition = m_putupEndPosition + Vector3.up * 0.6f;
                            if (m_putupEndPositionIndex != 1) {
                                var slotOffset = positions[m_putupEndPositionIndex] - positions[1];
                                m_putupMiddlePosition += slotOffset * 0.5f;
                            }
                        }

                        m_putupFraction = 0;
                        m_putupDragTarget = m_putupStartPosition;
                        // Grabs the brick where it lies, with the drag target at its current
                        // position, so the grab itself does not jerk it.
                        GameInputHandler.Instance.SimulateStartDrag(m_actionBrick, m_actionBrick.Transform.position, m_putupStartPosition);
                    }
                    break;
                case PutupDragState.DragToPutMiddle:
                case PutupDragState.DragToPutEnd:
                case PutupDragState.DragToPushEdge:
                case PutupDragState.DragToPushDownEdge:
                case PutupDragState.DragToPushEnd:
                    // The end slot is read again every frame, so the target follows the upper
                    // layer if its bricks move.
                    var positionsUp = GameManager.Instance.Tower.CalculateUpperBrickPositions;
                    m_putupEndPosition = positionsUp[m_putupEndPositionIndex];
                    Vector3 target = Vector3.zero;
                    var targetPoint = Vector3.zero;
                    var targetDist = 0f;
                    var divFract = 0.8f;

                    if (m_putupDragState == PutupDragState.DragToPutMiddle
                        || m_putupDragState == PutupDragState.DragToPushEdge) {
                        targetPoint = m_putupMiddlePosition;
                        targetDist = Vector3.Distance(m_actionBrick.Transform.position, targetPoint);
                        // Reaching within 0.3 of the middle point advances the stage and resets
                        // the end-phase timer.
                        if (targetDist <= 0.3f) {
                            m_putupDragState = m_putupDragState == PutupDragState.DragToPushEdge
                                ? PutupDragState.DragToPushDownEdge
                                : PutupDragState.DragToPutEnd;
                            m_dragToPushEndTime = 0;
                        }
                    } else if (m_putupDragState == PutupDragState.DragToPushDownEdge) {
                        // The push-down point is two brick heights below the edge point, which
                        // brings the brick level with the slot before it drives sideways.
                        targetPoint = m_putupMiddlePosition
                         - Vector3.up * GameManager.Instance.Tower.BrickHeight * 2;
                        targetDist = Vector3.Distance(m_actionBrick.Transform.position, targetPoint);

                        if (targetDist <= 0.3f) {
                            m_putupDragState = PutupDragState.DragToPushEnd;
                            m_dragToPushEndTime = 0;
                        }
                    } else {
                        // The end phases step with factor 1.2 instead of 0.8, pushing harder into
                        // the slot.
                        m_dragToPushEndTime += Time.deltaTime;
                        divFract = 1.2f;
                        targetPoint = m_putupEndPosition;
                        targetDist = Vector3.Distance(m_actionBrick.Transform.position, targetPoint);

                        // If the slot is not reached within 2.2 s, a new middle point is set 1
                        // unit back from the slot and 0.6 up, and the carry restarts from
                        // DragToPutMiddle. Range(-1, 1) on integers returns -1 or 0, so the
                        // sideways shift is 0.15 to the left or none.
                        if (m_dragToPushEndTime > 2.2f) {
                            Vector3 newDir = (m_actionBrick.Transform.position - targetPoint).normalized;
                            m_putupMiddlePosition = m_actionBrick.Transform.position + newDir;
                            m_putupMiddlePosition += Vector3.up * 0.6f;
                            m_putupMiddlePosition += m_actionBrick.Transform.right * 0.15f * UnityEngine.Random.Range(-1, 1);
                            m_putupDragState = PutupDragState.DragToPutMiddle;
                            m_dragToPushEndTime = 0;
                        } else if (targetDist <= 0.1f) {
                            m_putupDragState = PutupDragState.DragToFinish;
                            m_putupFinishTime = 0;
                        }
                    }

                    m_putupFraction = Mathf.Clamp01(m_putupFraction + Time.deltaTime * 2);
                    var targetDir = (targetPoint - m_actionBrick.Transform.position).normalized;
                    var target2 = Vector3.Lerp(m_putupStartPosition,
                        m_putupEndPosition, m_putupFraction);
                    // The step aims from the brick toward the target by the remaining distance
                    // clamped to [0.35, 1], times divFract. For example, a distance of 3 with
                    // factor 0.8 aims 0.8 ahead, and a distance of 0.2 in an end phase aims 0.42
                    // ahead.
                    target2 = m_actionBrick.Transform.position +
                              targetDir * Mathf.Clamp(targetDist, 0.35f, 1f) * divFract;

                    // Easing the drag target by deltaTime × 5 per frame, about 8% at 60 fps, keeps
                    // the simulated hand from jumping.
                    m_putupDragTarget =
                        Vector3.Lerp(m_putupDragTarget, target2, Time.deltaTime * 5f);
                    GameInputHandler.Instance.SimulateDrag(m_actionBrick, m_putupDragTarget);
                    break;
                // For half a second the drag target eases toward a point one unit below the brick,
                // pressing it down. The drag is then released to wait for the lay-up event.
                case PutupDragState.DragToFinish:
                    m_putupFinishTime += Time.deltaTime;
                    if (m_putupFinishTime > 0.5f) {
                        m_putupDragState = PutupDragState.WaitBrickLaidUp;
                        m_putupWaitLaidupBrickTime = 0;
                        m_putupFinishTime = 0;
                        GameInputHandler.Instance.SimulateEndDrag();
                    }
                    target = Vector3.Lerp(m_putupDragTarget,
                        m_actionBrick.Transform.position + Vector3.up * -1f, Time.deltaTime * 2f);
                    m_putupDragTarget = target;
                    GameInputHandler.Instance.SimulateDrag(m_actionBrick, target);
                    break;
                // If OnBrickLaidUp has not arrived within 2 s, the brick is grabbed again and the
                // press is repeated.
                case PutupDragState.WaitBrickLaidUp:
                    m_putupWaitLaidupBrickTime += Time.deltaTime;
                    if (m_putupWaitLaidupBrickTime > 2f) {
                        m_putupWaitLaidupBrickTime = 0f;
                        m_putupDragState = PutupDragState.DragToFinish;
                        GameInputHandler.Instance.SimulateStartDrag(m_actionBrick,
                            m_actionBrick.Transform.position, m_putupDragTarget);
                    }
                    break;
            }
        }
    }

    void OnChangePlayer(JengaPlayer player) {
        // The AI runs only while the current player is a computer; a change to a human turns it
        // off and clears its state.
        AiEnabled = player.IsComputer;
    }

    void OnEndGame() {
        AiEnabled = false;
    }

    /// <summary>
    /// A laid-up brick ends the put-up stages and releases the drag, but only while the AI is
    /// playing.
    /// </summary>
    private void OnBrickLaidUp (JengaBrick brick) {
        if (AiEnabled) {
            m_putupDragState = PutupDragState.None;
            GameInputHandler.Instance.SimulateEndDrag();
        }
        
    }

    /// <summary>
    /// Polls the camera every 0.05 s. Rotation ends when the rotation speed falls below 0.1, and
    /// Focusing ends when both the move and zoom speeds fall below 0.1. Zooming then adjusts
    /// ZoomVelocity until the brick is 9 to 10 units from the camera, and setting None lets Update
    /// act.
    /// </summary>
    IEnumerator CameraFocusing() {
        bool focusing = true;
        while(focusing) {
            yield return new WaitForSeconds(0.05f);
            switch (CurrFocusState) {
                    case FocusState.Rotation:
                    if (CameraController.Instance.RealRotationVelocity < 0.1f) {
                        CurrFocusState = FocusState.Focusing;
                    }
                    break;
                case FocusState.Focusing:
                    if (CameraController.Instance.RealMoveVelocity < 0.1f && CameraController.Instance.RealZomeVelocity < 0.1f) {
                        CurrFocusState = FocusState.Zooming;
                    }
                    break;
                case FocusState.Zooming:
                    var dist = Vector3.Distance(m_actionBrick.Transform.position,
                        CameraController.Instance.m_cameraTransform.position);
                    if (dist <= 10f && dist >= 9f) {
                        CurrFocusState = FocusState.None;
                        focusing = false;
                    } else {
                        // The zoom sign is +1 above 9.5 units and -1 at or below, driving the
                        // distance toward the 9–10 band.
                        var zoomDir = dist > 9.5f ? 1f : -1;
                        CameraController.Instance.ZoomVelocity = Time.deltaTime * 2f * zoomDir;
                    }
                    break;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Waits 0.9 s, marks the put-up stage as DragStart, then checks each layer except the top one,
    /// since every checked layer needs a layer above it. Layers flagged IsUnactiveDragging are
    /// skipped. A layer with more than one brick and no pullable brick is queued for straightening.
    /// </summary>
    IEnumerator FindBrickInTower() {
        yield return new WaitForSeconds(0.9f);
        m_putupDragState = PutupDragState.DragStart;
        m_putupDelayTime = 0;

        var layers = GameManager.Instance.Tower.Layers;
        var bricks = new List<JengaBrick>();
        var layersToStabilize = new List<JengaTower.TowerBrickLayer>();

        for (int layerIndex = 0; layerIndex < layers.Count - 1; layerIndex ++) {
            yield return new WaitForFixedUpdate(); // сделано для растягивания расчета на послед. кадры
            JengaTower.TowerBrickLayer layer = layers[layerIndex];
            if(!layer.IsUnactiveDragging) {
                JengaTower.TowerBrickLayer aboveLayer = layers[layerIndex + 1];
                
                var isAddOk = AddAvailableDraggingBricks(ref bricks, layer, aboveLayer);
                if (!isAddOk && layer.BrickCount > 1) {
                    layersToStabilize.Add(layer);
                }
            }
        }

        yield return new WaitForSeconds(0.5f);
        // Pulling takes priority; straightening is tried only when no pullable brick was found or
        // the debug override is set. If neither is found, no action starts.
        if (bricks.Count > 0 && m_debugActiveStabilizedBrick == null) {
            var brickDrag = bricks[UnityEngine.Random.Range(0, bricks.Count)];
            if (m_debugActiveBrick != null) {
                brickDrag = m_debugActiveBrick;
            }
            InitializeActiveBrick(brickDrag);
        } else if (layersToStabilize.Count > 0 || m_debugActiveStabilizedBrick != null) {
            if (m_debugActiveStabilizedBrick != null) {
                m_actionLayer = m_debugActiveStabilizedBrick.Layer;
            } else {
                m_actionLayer = layersToStabilize[UnityEngine.Random.Range(0, layersToStabilize.Count)];
            }

            var lbricks = m_actionLayer.ContainedBricks;
            // A three-brick layer is handled by its outer pair, as when looking for pullable
            // bricks. The brick further from the centre of the layer above is the one passed as the
            // stabilized brick, and the push is carried out by the other.
            if (lbricks.Length == 3) {
                lbricks = new JengaBrick[] { lbricks[0], lbricks[2] };
            }
            // With two bricks, the one further from the centre of the layer above goes to the
            // stabilizedBrick parameter and the nearer one to activeBrick; InitializeActiveBrick
            // then swaps their roles.
            if (lbricks.Length == 2) {
                var aboveLayer = GameManager.Instance.Tower.GetAboveLayer(lbricks[0]);
                var pos = aboveLayer.AveragePosition;
                var dist1 = Vector3.Distance(lbricks[0].Transform.position, pos);
                var dist2 = Vector3.Distance(lbricks[1].Transform.position, pos);

                if (dist1 > dist2) {
                    InitializeActiveBrick(lbricks[1], lbricks[0]);
                } else {
                    InitializeActiveBrick(lbricks[0], lbricks[1]);
                }
            }
        }
        // Clearing the overrides limits them to one search.
        m_debugActiveStabilizedBrick = null;
        m_debugActiveBrick = null;
        yield return null;
    }

    /// <summary>
    /// Adds the pullable bricks of currLayer to bricks, judged against comparativeLayer, the layer
    /// above, and returns whether any were added. A three-brick layer whose bounds size is shorter
    /// than 4.32 lets all three be pulled. Otherwise the outer pair is compared, and only a
    /// two-brick layer whose two distances to the layer-above centre differ by more than 1 adds its
    /// farther brick; for example, 2.4 and 0.9 differ by 1.5 and add the 2.4 brick. A one-brick
    /// layer adds nothing.
    /// </summary>
    bool AddAvailableDraggingBricks(ref List<JengaBrick> bricks, JengaTower.TowerBrickLayer currLayer, JengaTower.TowerBrickLayer comparativeLayer) {
        var isOk = false;
        var currLayerBrickCount = currLayer.BrickCount;
        if (currLayerBrickCount > 1) {
            var isPullOutAll = currLayerBrickCount == 3;
            var pos = comparativeLayer.AveragePosition;

            JengaBrick brick1 = null, brick2 = null;
            if (isPullOutAll) {
                isPullOutAll = currLayer.LayerBounds.size.magnitude < 4.32f;
            }

            if (!isPullOutAll) {
                if (currLayerBrickCount == 3) {
                    brick1 = currLayer.m_bricks[0];
                    brick2 = currLayer.m_bricks[2];
                } else {
                    var twoBricks = currLayer.ContainedBricks;
                    brick1 = twoBricks[0];
                    brick2 = twoBricks[1];
                }
            }

            if (isPullOutAll) {
                // можно тянуть из 3
                foreach (JengaBrick brick in currLayer.m_bricks) {
                    bricks.Add(brick);
                }
                isOk = true;
            } else {
                // можно тянуть кирпич дальний от пересекающегося
                var twoBricks = currLayer.ContainedBricks;
                
                var dist1 = Vector3.Distance(brick1.Transform.position, pos);
                var dist2 = Vector3.Distance(brick2.Transform.position, pos);
                var distDiff = Mathf.Abs(dist2 - dist1);
                if (distDiff > 1 && currLayerBrickCount == 2) {
                    // брик слоя дальше - это тот что можно тянуть(не пересекается)
                    var brickDrag = dist1 > dist2 ? brick1 : brick2;
                    isOk = true;
                    bricks.Add(brickDrag);
                }
            }
        }
        return isOk;
    }

    /// <summary>
    /// Compares the brick's forward and backward end points against its own layer's centre and
    /// returns the unit direction toward the end that lies further out, with that distance and the
    /// matching Direction. For example, a forward end 1.2 from the centre and a backward end 0.3
    /// away gives the brick's forward vector.
    /// </summary>
    Vector3 GetDirectionPullingBrick(JengaBrick brick, out float distance, out Direction actualDirection) {
        var referencePoint = brick.Layer.AveragePosition;
        var forwardPos = brick.ForwardPosition;
        var backwardPos = brick.BackwardPosition;

        var distForward = Vector3.Distance(referencePoint, forwardPos);
        var distBackward = Vector3.Distance(referencePoint, backwardPos);

        var direction = Vector3.zero;
        if (distForward > distBackward) {
            direction = brick.Transform.forward;
            distance = distForward;
            actualDirection = Direction.Forward;
        } else {
            direction = brick.Transform.forward * -1;
            distance = distBackward;
            actualDirection = Direction.Backward;
        }

        return direction;
    }

    /// <summary>
    /// Chooses how to treat the brick and starts the camera focusing on it. Without
    /// stabilizedBrick, the brick is prepared for a pull. With stabilizedBrick, the roles swap:
    /// stabilizedBrick becomes m_actionBrick and is nudged toward the centre of the layer above,
    /// and activeBrick is kept in m_stabilizedBrick to be pulled after the push.
    /// </summary>
    void InitializeActiveBrick(JengaBrick activeBrick, JengaBrick stabilizedBrick = null) {
        m_actionBrick = activeBrick;

        var dist = 0f;
        m_focusDirection = GetDirectionPullingBrick(m_actionBrick, out dist, out m_actionBrickDirection);
        m_pullingSwingingAmplitude = 1.7f;
        m_pullingSwingingSpeed = 2.8f;
        var actionState = ActionState.Drag;
        var pullType = PullStrategyType.Linear;

        if (stabilizedBrick == null) {
            // тянем
            bool isSwingingPull = true;
            var layerCenter = activeBrick.Layer.AveragePosition;
            // Swinging is chosen only when no other brick of a three-brick layer is nearer the
            // layer centre than this one, that is, for the middle brick. Outer bricks and bricks
            // of two-brick layers use Outside.
            if (activeBrick.Layer.BrickCount == 3) {
                var actionBrickDist = Vector3.Distance(layerCenter, m_actionBrick.Transform.position);
                foreach (JengaBrick brick in activeBrick.Layer.m_bricks) {
                    if (brick != activeBrick) {
                        var dist2 = Vector3.Distance(layerCenter, brick.Transform.position);
                        if (dist2 < actionBrickDist) {
                            isSwingingPull = false;
                            break;
                        }    
                    }
                }
            } else {
                isSwingingPull = false;
            }
            
            if (isSwingingPull) {
                // свингом
                pullType = PullStrategyType.Swinging;
                m_pullingSwingingDeltaSpeed = 0;
                m_pullingSwingingAmplitude = 0.6f;
                m_pullingSwingingSpeed = 3;

                var aboveLayer = GameManager.Instance.Tower.GetAboveLayer(m_actionBrick);
                // Even a middle brick is nudged before the pull when the layer above has several
                // bricks and this brick lies within that layer's bounds, or sits within 0.3 of its
                // SourcePositionInLayer.
                if (aboveLayer.BrickCount > 1) {
                    if (m_actionBrick.IsContainsInLayerBounds(aboveLayer)) {
                        // если все кирчи выше лежат на мертвом, можно тянуть ближний
                        actionState = ActionState.PushToDrag;
                    } else {
                        var focusDistFromCenter = Vector3.Distance(m_actionBrick.Transform.position,
                            m_actionBrick.SourcePositionInLayer);
                        if (focusDistFromCenter < 0.3f) { // ближний брик к центру теперь. 100% шанс что если есть пересечение то наверху 1 кирпич
                            actionState = ActionState.PushToDrag;
                        }
                    }
                }
            } else {
                // outside
                pullType = PullStrategyType.Outside;
                // Points from the brick toward the layer centre; UpdatePullingBrick subtracts it
                // so the end target moves away from the layer.
                m_pullOutsideDirection = (layerCenter - m_actionBrick.Transform.position).normalized;
            }

        } else {
            actionState = ActionState.PushToStabilize;
            m_actionBrick = stabilizedBrick;
            m_stabilizedBrick = activeBrick;
            // The push goal is the centre of the layer above, flattened to the pushed brick's
            // height.
            m_pushStabilizeLayerPos = GameManager.Instance.Tower.GetAboveLayer(m_actionBrick).AveragePosition;
            m_pushStabilizeLayerPos.y = m_actionBrick.Transform.position.y;
            m_focusDirection = (m_actionBrick.Layer.AveragePosition - m_actionBrick.Transform.position).normalized;

            m_stabilizedRotationLayerTargetPos = m_pushStabilizeLayerPos;
            var angle = GetAngleBetweenForwardDirPoint(m_actionBrick, m_stabilizedRotationLayerTargetPos);
            
            // When the brick's forward axis is not roughly across the line to the goal (80–110
            // degrees on either side), it is turned by a drag first.
            if (!IsStabilizedDirectionToPush(angle)) {
                actionState = ActionState.RotationToStabilize;
                m_stabilizedRotateTime = 0;
                m_isStabilizedRotationRight = angle < 85 && angle > -90;
            }
        }
        
        m_pushIntervalTime = 0;
        m_pullType = pullType;
        CurrActionState = actionState;
        // For push and turn states the focus vector is negated and reused as the push direction.
        // m_pushCount starts at 0, giving the full nudge budget.
        if (CurrActionState == ActionState.PushToDrag
            || CurrActionState == ActionState.PushToStabilize
            || CurrActionState == ActionState.RotationToStabilize) {
            m_dragState = DragState.Start;
            m_focusDirection *= -1;
            m_pushDirection = m_focusDirection;
            m_pushStartPosition = m_actionBrick.Transform.position;
            m_pushCount = 0;
        }
        // Update waits for this focusing to finish before carrying out the chosen action.
        StartCameraFocusing(m_focusDirection);
    }

    void StartCameraFocusing(Vector3 direction) {
        // The direction is stored before the state changes because the Rotation setter reads it.
        m_focusDirection = direction;
        CurrFocusState = FocusState.Rotation;
        // Starting the coroutine by name is what lets StopCameraFocusing stop it by the same name.
        StartCoroutine("CameraFocusing");
    }

    void StopCameraFocusing() {
        StopCoroutine("CameraFocusing");
        CurrFocusState = FocusState.None;
    }

    void UpdatePullingBrick() {
        // On the first frame the brick is grabbed 0.9 along its chosen end, with the target line
        // running 5 units out along that end (4 for Outside).
        if (m_dragState == DragState.Start) {
            // начинаем тянуть
            var farDist = m_pullType == PullStrategyType.Outside ? 1.5f : 3f;
            var targetDist = m_pullType == PullStrategyType.Outside ? 4f : 5f;
            Vector3 actionBrickPoint = Vector3.zero;
            if (m_actionBrickDirection == Direction.Forward) {
                // двигаем вперед к коробке (к оси вращения)
                actionBrickPoint = m_actionBrick.GetForwardPosition(0.9f);
                m_pullTargetFrom = actionBrickPoint;
                m_pullTargetTo = m_actionBrick.GetForwardPosition(targetDist);
            } else {
                // двигаем назад к башне
                actionBrickPoint = m_actionBrick.GetBackwardPosition(0.9f);
                m_pullTargetFrom = actionBrickPoint;
                m_pullTargetTo = m_actionBrick.GetBackwardPosition(targetDist);
            }

            m_startPullRightDirection = m_actionBrick.Transform.right;
            m_startPullPosition = m_actionBrick.Transform.position;
            m_pullForceDirection = (m_pullTargetTo - m_pullTargetFrom).normalized;
            GameInputHandler.Instance.SimulateStartDrag(m_actionBrick, actionBrickPoint, m_pullTargetFrom);
            
            m_dragState = DragState.Executing;
            m_pullChangeTargetTime = 0;
            m_pullingTime = 0;
            m_currPullTarget = m_pullTargetFrom;

            switch (m_pullType) {
                case PullStrategyType.Linear:
                    break;
                case PullStrategyType.Swinging:
                    break;
                case PullStrategyType.Outside:
                    // Outside moves the end target 2 units further from the layer centre, so the
                    // brick is drawn outward as well as along its axis.
                    m_pullTargetTo = m_pullTargetTo - m_pullOutsideDirection * 2;
                    break;
            }
        } else if (m_dragState == DragState.Executing) {
            var travelDist = Vector3.Distance(m_startPullPosition, m_actionBrick.Transform.position);
            m_pullChangeTargetTime = Mathf.Clamp01(m_pullChangeTargetTime + Time.deltaTime * 1.25f);
            m_pullingTime += Time.deltaTime;
            var target = Vector3.Lerp(m_pullTargetFrom, m_pullTargetTo, m_pullChangeTargetTime);
            // The target is pushed ahead by half the distance travelled; for example, a brick that
            // has moved 2 units adds 1 unit along the pull direction, keeping the target in front
            // of it.
            target += m_pullForceDirection * travelDist * 0.5f;

            switch (m_pullType) {
                case PullStrategyType.Linear:
                    break;
                case PullStrategyType.Swinging:
                    // The sideways offset is sin(time × speed) × amplitude × ramp. With amplitude
                    // 0.6 and speed 3 it swings ±0.6 with a period of about 2.1 s once the ramp
                    // reaches 1.
                    target += m_actionBrick.Transform.right
                              * Mathf.Sin(Time.time * m_pullingSwingingSpeed)
                              * m_pullingSwingingAmplitude * m_pullingSwingingDeltaSpeed;
                    m_pullingSwingingDeltaSpeed = Mathf.Clamp01(m_pullingSwingingDeltaSpeed + Time.deltaTime);
                    break;
                case PullStrategyType.Outside:
                    // After one second an Outside pull changes to Swinging, with its ramp reset so
                    // the swing fades in.
                    if (m_pullingTime > 1) {
                        m_pullType = PullStrategyType.Swinging;
                        m_pullingSwingingDeltaSpeed = 0;
                    }
                    break;
            }

            // After 4.8 s the pull is abandoned and the brick is nudged again before a new pull.
            // The count starts at 3, so this retry ends after at most 5 nudges instead of 8.
            if (m_pullingTime > 4.8f) {
                GameInputHandler.Instance.SimulateEndDrag();
                m_dragState = DragState.None;
                CurrActionState = ActionState.PushToDrag;
                m_focusDirection *= -1;
                m_pushDirection = m_focusDirection;
                m_pushStartPosition = m_actionBrick.Transform.position;
                m_pushCount = 3;
                StartCameraFocusing(m_focusDirection);
            } else {
                m_currPullTarget = Vector3.Lerp(m_currPullTarget, target, 
                    Time.deltaTime * 2.5f);
                GameInputHandler.Instance.SimulateDrag(m_actionBrick, target);
            }
        } else if (m_dragState == DragState.End) {
            m_dragState = DragState.None;
            GameInputHandler.Instance.SimulateEndDrag();
        }
    }

    /// <summary>
    /// Sends one nudge every 0.5 s and returns true only on the nudge that ends the push.
    /// PushToDrag ends once the brick has moved 0.5 from its start or after 8 nudges (about 4 s).
    /// PushToStabilize ends once the brick is within 0.15 of its goal or after 12 nudges (about 6
    /// s).
    /// </summary>
    bool UpdatePushBrick() {
        m_pushIntervalTime += Time.deltaTime;
        bool isPushOk = false;
        if (m_pushIntervalTime >= 0.5f) {
            m_pushIntervalTime = 0;
            ++m_pushCount;
            GameInputHandler.Instance.SimulateNugle(m_pushDirection, m_actionBrick);
            if (CurrActionState == ActionState.PushToDrag) {
                var travelDist = Vector3.Distance(m_pushStartPosition, m_actionBrick.Transform.position);
                if (travelDist >= 0.5f || m_pushCount >= 8) {
                    isPushOk = true;
                }
            } else if (CurrActionState == ActionState.PushToStabilize) {
                var travelDist = Vector3.Distance(m_pushStabilizeLayerPos, m_actionBrick.Transform.position);
                if (travelDist < 0.15f || m_pushCount >= 12) {
                    isPushOk = true;
                }
            }
        }

        return isPushOk;
    }

    /// <summary>
    /// Returns the signed angle about the up axis, from -180 to 180, between the brick's forward
    /// vector and the direction from point to the brick.
    /// </summary>
    float GetAngleBetweenForwardDirPoint(JengaBrick brick, Vector3 point) {
        var dir = (brick.Transform.position - point).normalized;
        return Vector3.SignedAngle(brick.Transform.forward, dir, Vector3.up);
    }

    bool IsStabilizedDirectionToPush(JengaBrick brick, Vector3 point) {
        var angle = GetAngleBetweenForwardDirPoint(brick, point);
        return IsStabilizedDirectionToPush(angle);
    }

    /// <summary>
    /// True for angles from 80 to 110 degrees on either side; for example, 95 and -100 pass and 60
    /// does not.
    /// </summary>
    bool IsStabilizedDirectionToPush(float angle) {
        return ((angle > 80 && angle < 110)
                || (angle < -80 && angle > -110));
    }

    /// <summary>
    /// The isRight argument is worked out again from the current angle every frame. The rotation
    /// ends when the brick faces across the push line or after three seconds; the timer starts over
    /// for the next rotation.
    /// </summary>
    bool UpdateRotationStabilizedBrick(JengaBrick brick, bool isRight, Vector3 center) {
        bool isOk = false;
        switch (m_dragState) {
            case DragState.Start:
            case DragState.Executing:
                m_stabilizedRotateTime += Time.deltaTime;
                var angle = GetAngleBetweenForwardDirPoint(brick, center);
                
                var target = brick.GetForwardPosition(0.95f);
                // Angles in [0, 90] or [-180, -90] pull the grip to the brick's left, and other
                // angles pull it to the right. The grip sits 0.95 along the forward end and is
                // dragged 1.4 sideways, turning the brick about its centre.
                if ((angle >= 0 && angle <= 90) || (angle <= -90 && angle >= -180)) {
                    isRight = false;
                } else {
                    isRight = true;
                }

                if (isRight) {
                    target += brick.Transform.right * 1.4f;
                } else {
                    target += brick.Transform.right * -1.4f;
                }

                // The first frame opens the drag at the forward end and later frames only move it.
                // A drag opened here continues across frames until the End case releases it.
                if (m_dragState == DragState.Start) {
                    var point = brick.GetForwardPosition(1f);
                    GameInputHandler.Instance.SimulateStartDrag(brick, point, target);
                    m_dragState = DragState.Executing;
                } else {
                    GameInputHandler.Instance.SimulateDrag(brick, target);
                }

                if (IsStabilizedDirectionToPush(angle) || m_stabilizedRotateTime > 3) {
                    m_dragState = DragState.End;
                }
                break;
            // Releases the grip and switches to PushToStabilize, which leaves m_dragState as it
            // is, so the nudging starts on the next frame.
            case DragState.End:
                GameInputHandler.Instance.SimulateEndDrag();
                CurrActionState = ActionState.PushToStabilize;
                m_dragState = DragState.None;
                isOk = true;
                break;
        }
        return isOk;
    }

    /// <summary>
    /// Projects both brick ends and the centre onto the plane perpendicular to direction, which
    /// removes their component along that axis, and returns the larger end distance. For example,
    /// ends measuring 0.4 and 2.0 from the centre give 2.0.
    /// </summary>
    float GetFarDistanceBrickToCenter(JengaBrick brick, Vector3 center, Vector3 direction) {
        var forwPoint = Vector3.ProjectOnPlane(brick.GetForwardPosition(1), direction); 
        var backPoint = Vector3.ProjectOnPlane(brick.GetBackwardPosition(1), direction);
        var centerPoint = Vector3.ProjectOnPlane(center, direction);
        var dist1 = Vector3.Distance(centerPoint, forwPoint);
        var dist2 = Vector3.Distance(centerPoint, backPoint);
        return dist1 > dist2 ? dist1 : dist2;
    }
}
