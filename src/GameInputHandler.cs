/*
 * Turns touch gestures into either camera motion or physics forces on a selected brick. Init
 * registers four recognizers with FingersScript. A tap selects, unselects or nudges a brick. A
 * one-finger pan either starts a brick drag, when it begins on the selected brick, or rotates and
 * lifts the camera. A two-finger scale sets zoom velocity, and a second pan runs only after the
 * first fails. While the GameManager reports a drag, FixedUpdate pushes the brick each physics
 * step toward a target point. That point is either raycast from the last pan screen point or
 * supplied by the Simulate methods, which share the same force path.
 */
using UnityEngine;
using DigitalRubyShared;
using Velralix.Common;

public class GameInputHandler : Singleton<GameInputHandler>
{
    public CameraController m_cameraController;
    public Camera m_staticCamera;

    /// <summary>
    /// Scales the squared, clamped distance in FixedUpdate. A pivot-to-target distance of 1 becomes
    /// 6, giving a force of 36 * 0.18 = 6.48. Any distance above about 2.33 is capped at 14, giving
    /// at most 196 * 0.18 = 35.28.
    /// </summary>
    public float m_dragDeltaForce = 0.18f;
    /// <summary>
    /// Size of the impulse a tap nudge applies along the hit normal.
    /// </summary>
    public float m_nudgeDeltaForce = 0.2f;
    /// <summary>
    /// Mask for brick picks. Hits are still checked against the "Brick" layer, so other layers in
    /// the mask cannot be selected or dragged.
    /// </summary>
    public LayerMask m_hitBrickLayerMask;

    private TapGestureRecognizer m_tapGesture;
    private PanGestureRecognizer m_panGesture;
    private ScaleGestureRecognizer m_scaleGesture;
    private PanGestureRecognizer m_secondPanGesture;

    private int m_brickLayer;
    /// <summary>
    /// Focus of the one-touch pan, which FixedUpdate raycasts every step while dragging. It is
    /// written only when exactly one touch is down.
    /// </summary>
    private Vector2 m_panScreenPoint;
    private int m_raycastPlaneLayer;

    private Vector3 m_currDragForce;
    /// <summary>
    /// Empty object created in Init and parented to the dragged brick, so the grab point moves with
    /// the brick. ResetState unparents it.
    /// </summary>
    private Transform m_forcePivot;

    /// <summary>
    /// Local drag flag kept next to GameManager.IsBrickDragging. Either one being set stops pan
    /// Executing from moving the camera.
    /// </summary>
    private bool m_isDraggin;
    private bool m_isSimulating;
    /// <summary>
    /// Target used instead of a raycast while m_isSimulating is true.
    /// </summary>
    private Vector3 m_simulatingPosition;


    private Vector3 m_scalePreviousPosition;
    private Vector3 m_panPreviousPosition;

    public JengaBrick SelectedBrick { get; set; }
    public bool EnabledInputProcessing { get; set; }
    /// <summary>
    /// Lets pan and scale move the camera when EnabledInputProcessing is off. Taps are still
    /// ignored, and a pan cannot start a brick drag.
    /// </summary>
    public bool EnabledRotateCameraOnly { get; set; }


    #region MONO METHOD

    // Use this for initialization
    void Start ()
    {
        Init();
    }
	
	void FixedUpdate () 
    {
        // Forces are applied only while the GameManager reports a drag, whether it came from touch
        // or from SimulateStartDrag.
        if (Singleton<GameManager>.Instance.IsBrickDragging)
        {
            RaycastHit tempRaycastHit;
            GameObject tempHitObject = null;
            Vector3 tempHitPoint = Vector3.zero;

            // The simulated path leaves tempHitObject null, which is why the check below also
            // accepts m_isSimulating.
            if (m_isSimulating)
            {
                tempHitPoint = m_simulatingPosition;
            }
            else
            {
                // Casts only against the "RaycastPlane" layer bit. If that plane is missed, no
                // force is applied this step and the drag state stays as it is.
                tempHitObject = Utils.PickObject(m_panScreenPoint, CameraController.MainCamera, (1 << m_raycastPlaneLayer), out tempRaycastHit, 0, Mathf.Infinity);
                if (tempHitObject != null)
                {
                    tempHitPoint = tempRaycastHit.point;
                }
            }
            
            if (tempHitObject != null || m_isSimulating)
            {
                Vector3 tempTargetPoint = tempHitPoint;
                // Lifting the target by 0.2 in PullOut tilts the pull direction upward. The
                // distance below uses the unlifted hit point, so the lift changes the direction
                // but not the magnitude.
                if (Singleton<GameManager>.Instance.CurrDragState == GameManager.DragState.PullOut)
                    tempTargetPoint.y += 0.2f;

                Vector3 forcePivotPosition = m_forcePivot.position;
                Vector3 tempHitForceDir = (tempTargetPoint - forcePivotPosition).normalized;
                float tempDistance = Vector3.Distance(forcePivotPosition, tempHitPoint);
                // Example: a hit 0.5 from the pivot gives 0.5 * 6 = 3, so the force is 9 *
                // m_dragDeltaForce along the direction.
                tempDistance = Mathf.Clamp(tempDistance * 6, 0, 14);
                m_currDragForce = tempHitForceDir * tempDistance * tempDistance * m_dragDeltaForce;
                // In PutUp the direction and size still come from the pivot, but the force acts at
                // the brick's transform position instead.
                if (Singleton<GameManager>.Instance.CurrDragState == GameManager.DragState.PutUp)
                    forcePivotPosition = SelectedBrick.Transform.position;

                SelectedBrick.Rigidbody.AddForceAtPosition(m_currDragForce, forcePivotPosition, ForceMode.Force);
                // Receives the pivot's real position, not the application point substituted for
                // PutUp.
                Singleton<GameManager>.Instance.UpdateDrag(SelectedBrick.Transform, m_forcePivot.position, tempHitPoint);
            }
        }
    }

    #endregion


    #region PRIVATE METHODS

    void Init()
    {
        // Init runs once from Start, so a single pivot object is reused for every drag.
        var tempPivotGao = new GameObject("Force Pivot");
        m_forcePivot = tempPivotGao.transform;
        m_brickLayer = LayerMask.NameToLayer("Brick");
        m_raycastPlaneLayer = LayerMask.NameToLayer("RaycastPlane");

        m_tapGesture = new TapGestureRecognizer();
        m_tapGesture.ThresholdSeconds = 0.4f;
        m_tapGesture.ThresholdUnits = 0.25f;
        m_tapGesture.StateUpdated += new GestureRecognizerStateUpdatedDelegate(TapGestureUpdated);

        m_panGesture = new PanGestureRecognizer();
        m_panGesture.MaximumNumberOfTouchesToTrack = 1;
        m_panGesture.ThresholdUnits = 0.08f;
        m_panGesture.StateUpdated += new GestureRecognizerStateUpdatedDelegate(PanGestureUpdated);

        m_scaleGesture = new ScaleGestureRecognizer();
        m_scaleGesture.ThresholdUnits = 0.25f;
        m_scaleGesture.StateUpdated += new GestureRecognizerStateUpdatedDelegate(ScaleGestureUpdated);
        // Pinching may run alongside the pan. PanGestureHandler cancels any drag as soon as the
        // touch count is not one.
        m_scaleGesture.AllowSimultaneousExecution(m_panGesture);

        m_secondPanGesture = new PanGestureRecognizer();
        m_secondPanGesture.MaximumNumberOfTouchesToTrack = 1;
        m_secondPanGesture.ThresholdUnits = 0.1f;
        m_secondPanGesture.StateUpdated += new GestureRecognizerStateUpdatedDelegate(SecondPanGestureUpdated);
        // The second pan can begin only after the first pan fails. SecondPanGestureUpdated also
        // checks the first pan's state before forwarding.
        m_secondPanGesture.AddRequiredGestureRecognizerToFail(m_panGesture);
        m_secondPanGesture.AllowSimultaneousExecution(m_scaleGesture);


        FingersScript.Instance.AddGesture(m_scaleGesture);
        FingersScript.Instance.AddGesture(m_tapGesture);
        FingersScript.Instance.AddGesture(m_panGesture);
        FingersScript.Instance.AddGesture(m_secondPanGesture);
    }

    #region GESTURE HANDLER

    void TapGestureUpdated(GestureRecognizer gesture)
    {
        if (!EnabledInputProcessing)
            return;

        if (gesture.State == GestureRecognizerState.Ended)
        {
            if (Singleton<GameManager>.Instance.CurrDragState == GameManager.DragState.PullOut)
            {
                RaycastHit tempHit;
                GameObject tempSelectedGao = Utils.PickObject(new Vector2(gesture.FocusX, gesture.FocusY), CameraController.MainCamera, m_hitBrickLayerMask, out tempHit, 0, Mathf.Infinity);
                if (tempSelectedGao && tempSelectedGao.layer == m_brickLayer)
                {
                    // True when nothing is selected or the tapped brick differs from the selected
                    // one. Tapping the selected brick again goes to the nudge branch.
                    bool hasDifferentObject = SelectedBrick == null;
                    if (SelectedBrick != null)
                        hasDifferentObject = SelectedBrick.gameObject != tempSelectedGao;

                    if (hasDifferentObject)
                    {
                        var tempRigi = tempSelectedGao.GetComponent<Rigidbody>();

                        //Don't select flying objects
                        if (tempSelectedGao.GetComponent<Rigidbody>().velocity.magnitude < 0.5f)
                            Singleton<GameManager>.Instance.SelectBrick(tempSelectedGao.transform, true);
                    }
                    else
                    {
                        // Pushes the already-selected brick inward from the tapped face, using the
                        // raycast hit normal.
                        AddNudgeForce(tempHit.normal, SelectedBrick, m_nudgeDeltaForce);
                    }
                }
                else
                {
                    // In PullOut, a tap that misses or hits a non-brick object clears the
                    // selection.
                    Singleton<GameManager>.Instance.UnselectBrick(true);
                }
            }
        }
    }

    void SecondPanGestureUpdated(GestureRecognizer gesture)
    {
        if (!EnabledInputProcessing && !EnabledRotateCameraOnly)
            return;

        //Handle second pan gesture only when the first one ended or is in Possible state
        if (m_panGesture.State == GestureRecognizerState.Ended || m_panGesture.State == GestureRecognizerState.Possible)
        {
            PanGestureHandler(gesture);
        }
    }

    void PanGestureUpdated(GestureRecognizer gesture)
    {
        if (!EnabledInputProcessing && !EnabledRotateCameraOnly)
            return;

        PanGestureHandler(gesture);
    }

    void ScaleGestureUpdated(GestureRecognizer gesture)
    {
        if (!EnabledInputProcessing && !EnabledRotateCameraOnly)
            return;

        switch (gesture.State)
        {
            case GestureRecognizerState.Began:
                m_scalePreviousPosition = new Vector2(gesture.FocusX, gesture.FocusY);
                break;

            case GestureRecognizerState.Executing:
                // Executing reads tracked touches 0 and 1 and converts each through the static
                // camera at a fixed depth. Zeroing z measures the spread only in the x/y plane.
                GestureTouch tempT = m_scaleGesture.CurrentTrackedTouches[0];
                Vector3 tempStartPosition = ConvertScreenToWorldPos(new Vector2(tempT.X, tempT.Y));
                Vector3 tempPreviousPosition = ConvertScreenToWorldPos(new Vector2(tempT.PreviousX, tempT.PreviousY));
                tempStartPosition.z = 0;
                tempPreviousPosition.z = 0;
                tempT = m_scaleGesture.CurrentTrackedTouches[1];
                Vector3 tempEndPosition = ConvertScreenToWorldPos(new Vector2(tempT.X, tempT.Y));
                Vector3 tempPreviousEndPosition = ConvertScreenToWorldPos(new Vector2(tempT.PreviousX, tempT.PreviousY));
                tempEndPosition.z = 0;
                tempPreviousEndPosition.z = 0;


                // Example: touches 2.0 apart last frame and 2.3 apart now give a ZoomVelocity of
                // 0.3, while pinching in gives a negative value.
                float tempPreviousDistance = Vector3.Distance(tempPreviousPosition, tempPreviousEndPosition);
                float tempDistance = Vector3.Distance(tempStartPosition, tempEndPosition);

                // ZoomVelocity gets the frame-to-frame change in finger spread in world units, positive
                // when spreading, not a total scale.
                m_cameraController.ZoomVelocity = tempDistance - tempPreviousDistance;

                m_scalePreviousPosition.x = gesture.FocusX;
                m_scalePreviousPosition.y = gesture.FocusY;
                break;

            case GestureRecognizerState.Ended:
                break;
        }
    }

    private void AddNudgeForce(Vector3 normal, JengaBrick brick, float deltaForce)
    {
        // The force pushes against the face normal, into the brick. A face whose normal is within
        // 0.1° of the brick's up axis, or of its opposite, gets no impulse, so only side faces
        // move. Example: a side face at 90° gets normal * 0.2 * -1 as an impulse.
        var tempAngle = Vector3.Angle(normal, brick.Transform.up);
        var tempForce = normal * deltaForce * -1;
        bool tempIsTolerance = tempAngle < 0.1f && tempAngle > -0.1f;
        bool tempIstoleranceFlat = tempAngle < 180.1f && tempAngle > 179.9f;
        if (!tempIsTolerance && !tempIstoleranceFlat)
        {
            brick.Rigidbody.AddForce(tempForce, ForceMode.Impulse);
        }
    }


    void PanGestureHandler(GestureRecognizer gesture)
    {
        if (!EnabledInputProcessing && !EnabledRotateCameraOnly)
            return;

        // Any touch count other than one ends the drag and skips the state switch. Putting down a
        // second finger therefore cancels a brick drag.
        if (FingersScript.Instance.Touches.Count != 1)
        {
                Singleton<GameManager>.Instance.ResetBrickDragging();
                m_isDraggin = false;
            
            return;
        }
        else
        {
            m_panScreenPoint = new Vector2(gesture.FocusX, gesture.FocusY);
        }
       
        switch (gesture.State)
        {
            case GestureRecognizerState.Began:
                // Starting a drag requires a selected brick. The hits are searched for the first
                // collider that is on the brick layer and is the selected brick's collider, so
                // other bricks in the path do not block the grab.
                if (SelectedBrick != null)
                {
                    // In rotate-only mode, a pan that begins with a brick selected neither starts
                    // a drag nor records its start position.
                    if (!EnabledInputProcessing)
                        return;

                    RaycastHit[] tempHits = Utils.PickObjects(new Vector2( gesture.FocusX, gesture.FocusY), CameraController.MainCamera,
                        m_hitBrickLayerMask, 0.250f, 100);

                    int tempHitPointIndex = 0;
                    bool tempIsPicked = false;

                    for (int i = 0; i < tempHits.Length; i++ )
                    {
                        tempIsPicked = tempHits[i].collider.gameObject.layer == m_brickLayer && tempHits[i].collider == SelectedBrick.Collider;

                        if (tempIsPicked)
                        {
                            tempHitPointIndex = i;
                            break;
                        }
                    }
                    

                    if (tempIsPicked)
                    {
                        m_currDragForce = Vector3.zero;
                        m_isDraggin = true;
                        Singleton<GameManager>.Instance.IsBrickDragging = true;
                        m_forcePivot.parent = SelectedBrick.Transform;


                        Vector3 tempForcePosition = tempHits[tempHitPointIndex].point;
                        // Keeps the hit's x and z but uses the brick's centre height, so the grab
                        // point sits level with the brick's transform.
                        tempForcePosition.y = SelectedBrick.Transform.position.y;
                        m_forcePivot.position = tempForcePosition;

                        // StartDrag is followed by UpdateDrag with the same point as both pivot
                        // and target, so the drag state is set before the first FixedUpdate.
                        Singleton<GameManager>.Instance.StartDrag(SelectedBrick.Transform, m_forcePivot.position, tempForcePosition);
                        Singleton<GameManager>.Instance.UpdateDrag(SelectedBrick.Transform, m_forcePivot.position, tempForcePosition);
                    }
                }
                m_panPreviousPosition = new Vector2(gesture.FocusX, gesture.FocusY);
                break;

            case GestureRecognizerState.Executing:
                // The camera moves only when no drag is active. The world-space delta between the
                // current and previous touch drives rotation through x and vertical movement
                // through y.
                if (!Singleton<GameManager>.Instance.IsBrickDragging && !m_isDraggin)
                {
                    Vector3 tempStartPosition = ConvertScreenToWorldPos(new Vector2(gesture.FocusX, gesture.FocusY));
                    Vector3 tempPreviousPosition = ConvertScreenToWorldPos(new Vector2(gesture.CurrentTrackedTouches[0].PreviousX, gesture.CurrentTrackedTouches[0].PreviousY));
                    Vector3 tempDeltaPosition = tempStartPosition - tempPreviousPosition;
                    m_cameraController.RotateVelocity = tempDeltaPosition.x;
                    m_cameraController.MoveOnYVelocity = tempDeltaPosition.y;
                    m_panPreviousPosition.x = gesture.FocusX;
                    m_panPreviousPosition.y = gesture.FocusY;
                }
                break;

            case GestureRecognizerState.Ended:
                // ResetBrickDragging is called only when a selected brick was being dragged, but
                // the local flag is cleared on every pan end.
                if (SelectedBrick != null && Singleton<GameManager>.Instance.IsBrickDragging)
                {
                    Singleton<GameManager>.Instance.ResetBrickDragging();
                }
                m_isDraggin = false;
                break;
        }
    }

    #endregion

    #endregion

    #region PUBLIC METHODS

    public Vector3 ConvertScreenToWorldPos(Vector2 screenPosition)
    {
        // With the static camera and a fixed depth of 10, a given screen delta maps to the same
        // world delta across calls. The pan and scale handlers depend on this.
        return m_staticCamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 10));
    }

    /// <summary>
    /// Leaves m_isDraggin and m_isSimulating unchanged. It only drops the selection, detaches the
    /// pivot and clears the stored force.
    /// </summary>
    public void ResetState()
    {
        SelectedBrick = null;
        m_forcePivot.parent = null;
        m_currDragForce = Vector3.zero;
    }

    #region SIMULATION

    /// <summary>
    /// Mirrors pan Began without a raycast. The pivot goes exactly to forcePosition with no height
    /// adjustment, and later steps use m_simulatingPosition as the target.
    /// </summary>
    public void SimulateStartDrag(JengaBrick brick, Vector3 forcePosition, Vector3 targetPosition)
    {
        m_currDragForce = Vector3.zero;
        m_isSimulating = true;
        m_isDraggin = true;
        Singleton<GameManager>.Instance.IsBrickDragging = true;

        m_forcePivot.parent = brick.Transform;
        m_forcePivot.position = forcePosition;
        m_simulatingPosition = targetPosition;

        Singleton<GameManager>.Instance.StartDrag(brick.Transform, forcePosition, targetPosition);
        Singleton<GameManager>.Instance.UpdateDrag(brick.Transform, forcePosition, targetPosition);
    }

    /// <summary>
    /// Only moves the target, and the brick argument is not used. The next FixedUpdate applies
    /// force toward the new point.
    /// </summary>
    public void SimulateDrag(JengaBrick brick, Vector3 targetPosition)
    {
        m_simulatingPosition = targetPosition;
       
    }

    /// <summary>
    /// Must follow SimulateStartDrag, or FixedUpdate keeps using the last simulated target for as
    /// long as the GameManager reports dragging.
    /// </summary>
    public void SimulateEndDrag()
    {
        m_isSimulating = false;
        m_isDraggin = false;
        Singleton<GameManager>.Instance.ResetBrickDragging();
    }

    /// <summary>
    /// Uses the same face test as a tap nudge, so a normal along the brick's up axis produces no
    /// impulse.
    /// </summary>
    public void SimulateNugle(Vector3 normal, JengaBrick brick)
    {
        AddNudgeForce(normal, brick, m_nudgeDeltaForce);
    }

    #endregion

    #endregion
}
