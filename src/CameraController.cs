/*
 * Drives an orbit camera around a pivot. Input writes rotate, vertical-move and zoom velocities.
 * Update applies them to a hidden intermediate pivot. LateUpdate then eases the visible pivot and
 * the camera toward it, decays the velocities and measures how far things actually moved. Inside a
 * Photon room, OnPhotonSerializeView exchanges the orientation. On non-master clients,
 * UpdateRemoteState runs after local input each frame and overrides it by interpolating toward the
 * last received values. Focus moves the pivot with DOTween tweens, and while one runs,
 * m_isFocusing stops LateUpdate from writing the pivot position.
 */
using DG.Tweening;
using UnityEngine;
using Velralix.Common;

public class CameraController : Singleton<CameraController>, IPunObservable
{
    public Transform m_cameraPivot;
    public Transform m_cameraTransform;    

    public float m_lowerLimitPosY;
    public float m_upperLimitPosY;

    /// <summary>
    /// Created in Awake as a child of this object. Update moves this target directly, and
    /// LateUpdate makes m_cameraPivot follow it, which gives the smoothing.
    /// </summary>
    private Transform m_intermediatePivot;  // used for animating the pivot center from one position to another

    /// <summary>
    /// Input velocities. Each LateUpdate pulls them toward zero.
    /// </summary>
    private float m_rotateVelocity;
    private float m_moveOnYVelocity;
    private float m_zoomVelocity;

    /// <summary>
    /// Target local position of the camera. InterpolateZoom eases the actual camera toward it.
    /// </summary>
    private Vector3 m_cameraLocalPos;

    /// <summary>
    /// Both ends are fixed once in Awake by offsetting the starting local position along the
    /// camera's forward direction.
    /// </summary>
    private Vector3 m_nearCameraPos;
    private Vector3 m_farCameraPos;

    /// <summary>
    /// Zoom parameter, kept in [0, 1] by UpdateZoom. It is also the zoom value sent over the
    /// network.
    /// </summary>
    private float m_zoomCameraPosOnDir;

    private bool m_isFocusing;

    /// <summary>
    /// While set, Update drives m_rotateVelocity itself to turn the pivot toward
    /// m_angularFocusDirection.
    /// </summary>
    private bool m_isAngularFocusing;
    private Vector3 m_angularFocusDirection;
    private float m_angularFocusDeltaSpeed = 1.0f;

    private static Camera m_mainCamera;

    /// <summary>
    /// Measured motion of the pivot and camera over the last frame, computed in LateUpdate.
    /// </summary>
    private float m_realRotationVelocity;
    private float m_realMoveVelocity;
    private float m_realZoomVelocity;

    private Quaternion m_prevRotation;
    private Vector3 m_prevPosition;
    private Vector3 m_prevZoomPosition;

    /// <summary>
    /// Latest orientation received from the network; this is the interpolation target.
    /// </summary>
    private Quaternion m_remoteCameraRotation;
    private float m_remoteCameraZoomPosOnDir;
    private float m_remoteIntermediatePivotPosY;
    private Vector3 m_remoteCameraPivotPos;

    /// <summary>
    /// Local values captured when a packet arrived; this is the interpolation start.
    /// </summary>
    private Quaternion m_onUpdateRemoteCameraRot;
    private float m_onUpdateRemoteCameraZoomPosOnDir;
    private float m_onUpdateRemoteIntermediatePivotPosY;
    private Vector3 m_onUpdateRemoteCameraPivotPos;

    /// <summary>
    /// Interpolation progress from 0 to 1 since the last packet. Horizontal position uses its own,
    /// slower fraction.
    /// </summary>
    private float m_remoteFraction;
    private float m_remoteHorizontalFraction;

    private Vector3 m_pivotCenterPos;

    /// <summary>
    /// Offset set by Focus. When not focusing, the pivot settles at m_pivotCenterPos minus this.
    /// </summary>
    private Vector3 m_centerAndOffsetDiff = Vector3.zero;

    private bool m_isAppQuitting;

    public float m_rotateDeltaSpeed = 0.18f;
    /// <summary>
    /// The negative sign means a positive MoveOnYVelocity lowers the pivot.
    /// </summary>
    public float m_moveVerticalDeltaSpeed = -0.005f;
    public float m_zoomDeltaSpeed = 3.0f;
    public float m_zoomBackwardDist = 1.0f;
    public float m_zoomForwardDist = 2.0f;

    /// <summary>
    /// Values stored for later use by SetCameraOrientationFromAfterRejoinValues.
    /// </summary>
    public Quaternion m_remoteRotationAfterRejoin;
    public float m_remotePosYAfterRejoin;
    public float m_remoteZoomCameraPosOnDirAfterRejoin;
    public Vector3 m_remoteCameraPivotPosAfterRejoin;

    public static Camera MainCamera {
        get {
            // find the main camera at first use
            if (m_mainCamera == null)
            {
                // Needs an object tagged MainCamera with a Camera component on first access. After
                // that, the static cache is used.
                m_mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            }

            return m_mainCamera;
        }
    }

    public float RotateVelocity { get { return m_rotateVelocity; } set { m_rotateVelocity = value; } }
    public float MoveOnYVelocity { get { return m_moveOnYVelocity; } set { m_moveOnYVelocity = value; } }
    public float ZoomVelocity { get { return m_zoomVelocity; } set { m_zoomVelocity = value; } }

    public Vector3 CenterPosition
    {
        get
        {
            return m_pivotCenterPos;
        }

        set
        {
            // The height is kept. For example, with the center at (0,3,0), setting (5,9,2) stores
            // (5,3,2).
            var y = m_pivotCenterPos.y;
            m_pivotCenterPos = value;
            m_pivotCenterPos.y = y;
        }
    }

    public Vector3 CurrTargetPosition => m_intermediatePivot.position;

    public bool IsFocusing => m_isFocusing;

    public Vector3 PivotForward
    {
        get
        {
            return m_cameraPivot.forward;
        }
    }

    /// <summary>
    /// Unscaled time, so the camera keeps moving and easing while Time.timeScale is 0.
    /// </summary>
    public float DeltaTime { get { return Time.unscaledDeltaTime; } }

    public float RealRotationVelocity { get { return m_realRotationVelocity; } }
    public float RealMoveVelocity { get { return m_realMoveVelocity; } }
    public float RealZomeVelocity { get { return m_realZoomVelocity; } }

    private void Awake()
    {
        m_pivotCenterPos = m_cameraPivot.position;

        GameObject intermediatePivotObj = new GameObject("CameraIntermediatePivot");

        m_intermediatePivot = intermediatePivotObj.transform;
        // The intermediate pivot starts matching the pivot's pose, so the first LateUpdate
        // produces no jump.
        m_intermediatePivot.parent = transform;
        m_intermediatePivot.rotation = m_cameraPivot.rotation;
        m_intermediatePivot.position = m_cameraPivot.position;

        m_cameraLocalPos = m_cameraTransform.localPosition;

        m_nearCameraPos = m_cameraTransform.localPosition + m_zoomForwardDist * m_cameraTransform.forward;
        m_farCameraPos = m_cameraTransform.localPosition - m_zoomBackwardDist * m_cameraTransform.forward;

        m_zoomCameraPosOnDir = 0.8f; // a value of 0.0f is the nearest position, 1.0f - the farest one
        // Example: with forward 2 and backward 1, near is p+2f and far is p−1f. At 0.8 the
        // position is p+2f−0.8·3f = p−0.4f.
        m_cameraLocalPos = Vector3.Lerp(m_nearCameraPos, m_farCameraPos, m_zoomCameraPosOnDir);
    }

    private void OnApplicationQuit()
    {
        m_isAppQuitting = true;
    }

    public void Update()
    {
        if (m_isAngularFocusing)
        {
            // Signed yaw, about world up, from the current forward to the target direction.
            var signedAngle = Vector3.SignedAngle(PivotForward, m_angularFocusDirection, Vector3.up);
            var sign = signedAngle < 0f ? -1f : 1f;
            // The small sign-matched term keeps a minimum push near zero. For example, 30° gives
            // 30·0.07+0.0005 = 2.1005, which is under the ±3.5 cap, then it is scaled by speed,
            // frame time and 1.45.
            m_rotateVelocity = Mathf.Clamp(signedAngle * 0.07f + .0005f * sign, -3.5f, 3.5f) * m_angularFocusDeltaSpeed * DeltaTime * 1.45f;
            // Angular focus ends once the pivot is within ±0.7° of the target.
            if (signedAngle < 0.7f && signedAngle > -0.7f)
            {
                m_isAngularFocusing = false;
            }
        }

        if (Mathf.Abs(m_rotateVelocity) > 0.0001f)
        {
            m_intermediatePivot.Rotate(new Vector3(0, m_rotateVelocity * m_rotateDeltaSpeed, 0));
        }

        if (Mathf.Abs(m_moveOnYVelocity) > 0.0001f)
        {
            var pos = m_intermediatePivot.position;
            pos.y += m_moveOnYVelocity * m_moveVerticalDeltaSpeed;
            // Limits come from SetupLimits or from the inspector.
            pos.y = Mathf.Clamp(pos.y, m_lowerLimitPosY, m_upperLimitPosY);
            m_intermediatePivot.position = pos;
        }

        // Non-master clients in a room run this every frame, so the camera position follows the
        // zoom value that UpdateRemoteState writes. Since that happens later in Update, they apply
        // the previous frame's value.
        if (Mathf.Abs(m_zoomVelocity) > 0.0001f || ((PhotonNetwork.inRoom) && !NetworkManager.Instance.IsMasterPlayer))
        {
            UpdateZoom();
        }

        // Runs last, so for non-master clients the networked state overrides rotation, height and
        // pivot position set earlier this frame.
        UpdateRemoteState();
    }

    private void UpdateZoom()
    {
        // The velocity is negated, so positive input zooms in. For example, 0.8 + 0.01·(−3) =
        // 0.77.
        m_zoomCameraPosOnDir = Mathf.Clamp(m_zoomCameraPosOnDir + m_zoomVelocity * -m_zoomDeltaSpeed, 0.0f, 1.0f);
        m_cameraLocalPos = Vector3.Lerp(m_nearCameraPos, m_farCameraPos, m_zoomCameraPosOnDir);
    }

    private void LateUpdate()
    {
        // The pivots and camera are eased first; velocity decay and motion measurement follow, so
        // the measurements include this frame's easing.
        InterpolateRotation();
        InterpolateMoveOnY();
        InterpolateZoom();

        InterpolatePivotPosition();

        // Faster velocities decay harder. At dt 0.016, v=10 gives t=1.28, which Lerp clamps to 1,
        // so the velocity drops straight to 0. v=0.5 gives t=0.128, so 0.5 becomes about 0.436.
        var fraction = DeltaTime * 8 * Mathf.Clamp(Mathf.Abs(m_rotateVelocity), 1, 50);
        m_rotateVelocity = Mathf.Lerp(m_rotateVelocity, 0, fraction);

        fraction = DeltaTime * 8 * Mathf.Clamp(Mathf.Abs(m_moveOnYVelocity), 1, 50);
        m_moveOnYVelocity = Mathf.Lerp(m_moveOnYVelocity, 0, fraction);

        fraction = DeltaTime * 8 * Mathf.Clamp(Mathf.Abs(m_zoomVelocity), 1, 50);
        m_zoomVelocity = Mathf.Lerp(m_zoomVelocity, 0, fraction);

        // The differences from last frame's stored values become the Real* velocities, and then
        // the stored values are refreshed.
        m_realRotationVelocity = Quaternion.Angle(m_cameraPivot.rotation, m_prevRotation);
        m_realMoveVelocity = Vector3.Distance(m_cameraPivot.position, m_prevPosition);
        m_realZoomVelocity = Vector3.Distance(m_cameraTransform.localPosition, m_prevZoomPosition);

        m_prevRotation = m_cameraPivot.rotation;
        m_prevPosition = m_cameraPivot.position;
        m_prevZoomPosition = m_cameraTransform.localPosition;
    }

    private void InterpolateRotation()
    {
        m_cameraPivot.rotation = Quaternion.Lerp(m_cameraPivot.rotation, m_intermediatePivot.rotation, DeltaTime * 14);
    }

    private void InterpolateMoveOnY()
    {
        var position = m_cameraPivot.position;
        position.y = Mathf.Lerp(position.y, m_intermediatePivot.position.y, DeltaTime * 14);

        // During a Focus tween, the tween owns the pivot's position, so the interpolated height is
        // thrown away.
        if (!m_isFocusing)
        {
            m_cameraPivot.position = position;
        }

    }

    private void InterpolateZoom()
    {
        m_cameraTransform.localPosition = Vector3.Lerp(m_cameraTransform.localPosition, m_cameraLocalPos, DeltaTime * 10);
    }

    private void InterpolatePivotPosition()
    {
        if (!m_isFocusing)
        {
            // Only the horizontal position eases here, slowly (factor 2), because the height is
            // copied from the current pivot.
            var pivotPos = m_pivotCenterPos - m_centerAndOffsetDiff;
            pivotPos.y = m_cameraPivot.position.y;
            m_cameraPivot.position = Vector3.Lerp(m_cameraPivot.position, pivotPos, DeltaTime * 2);
        }
        
        
    }

    /// <summary>
    /// These are the same four values, in the same order, that OnPhotonSerializeView sends.
    /// </summary>
    public void GetCameraOrientationData(out Quaternion rotation, out float posY, out float zoomCameraPosOnDir, out Vector3 cameraPivotPos)
    {
        rotation = m_intermediatePivot.rotation;
        posY = m_intermediatePivot.position.y;
        zoomCameraPosOnDir = m_zoomCameraPosOnDir;
        cameraPivotPos = m_cameraPivot.position;
    }

    public void SetCameraOrientationData(Quaternion rotation, float posY, float zoomCameraPosOnDir, Vector3 cameraPivotPos)
    {
        m_intermediatePivot.rotation = rotation;
        // Both pivots are set directly, so the pose applies at once with no easing.
        m_cameraPivot.rotation = rotation;

        var intermPivotPos = cameraPivotPos;
        intermPivotPos.y = posY;
        m_intermediatePivot.position = intermPivotPos;

        cameraPivotPos.y = posY;
        m_cameraPivot.position = intermPivotPos;

        m_zoomCameraPosOnDir = zoomCameraPosOnDir;
        // Recomputes the target camera local position from the new zoom. The camera itself still
        // eases toward it in LateUpdate.
        UpdateZoom();

        // Start and target are made equal, so UpdateRemoteState holds this pose until the next
        // packet arrives.
        m_remoteCameraRotation = m_onUpdateRemoteCameraRot = rotation;
        m_remoteCameraZoomPosOnDir = m_onUpdateRemoteCameraZoomPosOnDir = zoomCameraPosOnDir;
        m_remoteIntermediatePivotPosY = m_onUpdateRemoteIntermediatePivotPosY = posY;
        m_remoteCameraPivotPos = m_onUpdateRemoteCameraPivotPos = m_cameraPivot.position;
    }

    public void SetCameraOrientationFromAfterRejoinValues() => SetCameraOrientationData(m_remoteRotationAfterRejoin, m_remotePosYAfterRejoin, m_remoteZoomCameraPosOnDirAfterRejoin, m_remoteCameraPivotPosAfterRejoin);

    private void UpdateRemoteState()
    {
        if (PhotonNetwork.inRoom && !NetworkManager.Instance.IsMasterPlayer && GameManager.Instance.CurrPlayState != GameManager.PlayState.End)
        {
            // The fraction reaches 1 in 1/(0.8·sendRate) seconds, slightly longer than the send
            // interval. For example, at 10 sends per second it takes 0.125 s against a 0.1 s gap,
            // so motion keeps going between packets.
            m_remoteFraction += DeltaTime * PhotonNetwork.sendRateOnSerialize * 0.8f;
            m_remoteFraction = Mathf.Clamp01(m_remoteFraction);

            m_remoteHorizontalFraction += DeltaTime * PhotonNetwork.sendRateOnSerialize * 0.7f;
            m_remoteHorizontalFraction = Mathf.Clamp01(m_remoteHorizontalFraction);

            m_intermediatePivot.rotation = Quaternion.Slerp(m_onUpdateRemoteCameraRot, m_remoteCameraRotation, m_remoteFraction);

            var intermediatePivotPos = m_intermediatePivot.position;
            intermediatePivotPos.y = Mathf.Lerp(m_onUpdateRemoteIntermediatePivotPosY, m_remoteIntermediatePivotPosY, m_remoteFraction);
            m_intermediatePivot.position = intermediatePivotPos;

            var targetPivotPos = m_remoteCameraPivotPos;
            // The target's height is taken from the current pivot, and the result's height is then
            // replaced with the interpolated intermediate height.
            targetPivotPos.y = m_cameraPivot.position.y;

            var cameraPivotPos = Vector3.Lerp(m_onUpdateRemoteCameraPivotPos, targetPivotPos, m_remoteHorizontalFraction);
            cameraPivotPos.y = m_intermediatePivot.position.y;

            m_cameraPivot.position = cameraPivotPos;

            m_zoomCameraPosOnDir = Mathf.Lerp(m_onUpdateRemoteCameraZoomPosOnDir, m_remoteCameraZoomPosOnDir, m_remoteFraction);
        }
    }

    /// <summary>
    /// Freezes remote interpolation at the current pose by making start and target equal.
    /// </summary>
    public void ResetRemoteValues()
    {
        m_remoteFraction = 0.0f;
        m_remoteHorizontalFraction = 0.0f;
        m_remoteCameraRotation = m_onUpdateRemoteCameraRot = m_intermediatePivot.rotation;
        m_remoteCameraZoomPosOnDir = m_onUpdateRemoteCameraZoomPosOnDir = m_zoomCameraPosOnDir;
        m_remoteIntermediatePivotPosY = m_onUpdateRemoteIntermediatePivotPosY = m_intermediatePivot.position.y;
        m_remoteCameraPivotPos = m_onUpdateRemoteCameraPivotPos = m_cameraPivot.position;
    }

    public void Focus(Vector3 pos)
    {
        // Lowers the requested point by 5. ResetToDefaultFocus adds 5 first to cancel this out.
        pos.y = pos.y - 5.0f;

        var targetFocusPos = pos;
        var focusedCenterPosXZ = m_pivotCenterPos;
        targetFocusPos.y = m_cameraPivot.position.y;
        focusedCenterPosXZ.y = targetFocusPos.y;

        var maxDistance = 2.5f;

        var distance = Vector3.Distance(targetFocusPos, focusedCenterPosXZ);

        // Keeps the target within 2.5 of the center horizontally. For example, with the center at
        // x=0 and pos x=5, the distance is 5, so the target is pulled 2.5 toward the center, to
        // x=2.5.
        if(distance > maxDistance)
        {
            var distAwayFromMax = distance - maxDistance;

            var normalizedPush = (focusedCenterPosXZ - targetFocusPos).normalized;
            targetFocusPos += distAwayFromMax * normalizedPush;
        }

        targetFocusPos.y = Mathf.Clamp(pos.y, m_lowerLimitPosY, m_upperLimitPosY);

        // Stored so that InterpolatePivotPosition holds the pivot at this target once the tween
        // ends.
        m_centerAndOffsetDiff = focusedCenterPosXZ - targetFocusPos;

        m_isFocusing = true;

        // Stops any earlier focus tweens so two tweens don't drive the same transforms.
        m_cameraPivot.DOKill();
        m_intermediatePivot.DOKill();

        Vector3 intermPivotTargetPos = m_intermediatePivot.position;
        intermPivotTargetPos.y = targetFocusPos.y;

        // With SetSpeedBased, DOTween reads 0.5 as a speed in units per second instead of a
        // duration.
        m_intermediatePivot.DOMove(intermPivotTargetPos, 0.5f).SetSpeedBased().SetEase(Ease.InOutSine);
        m_cameraPivot.DOMove(targetFocusPos, 0.5f).SetSpeedBased().SetEase(Ease.InOutSine).OnComplete(() =>
        {
            // Hands control back to LateUpdate and lines the intermediate pivot's height up with
            // where the pivot ended.
            m_isFocusing = false;
            m_intermediatePivot.SetY(m_cameraPivot.position.y, Space.World);
        });
    }

    public void StopFocus()
    {
        m_cameraPivot.DOKill();
        m_intermediatePivot.DOKill();
        m_isFocusing = false;
        m_isAngularFocusing = false;
    }

    public void FocusByRotation(Vector3 targetForward, bool useNearest = true, float deltaSpeed = 1.0f)
    {
        m_isAngularFocusing = true;

        // Picks whichever of the target and its opposite needs the smaller turn. For example,
        // facing (0,0,1) with target (0,0,−1) gives angles 180° and 0°, so it picks (0,0,1) and no
        // turn is needed.
        if (useNearest)
        {
            Vector3 thisForward = PivotForward;
            targetForward.y = thisForward.y;
            Vector3 oppTargetForward = targetForward * -1.0f;

            var angle = Vector3.Angle(thisForward, targetForward);
            var oppAngle = Vector3.Angle(thisForward, oppTargetForward);

            m_angularFocusDirection = angle > oppAngle ? oppTargetForward : targetForward;
        }
        else
        {
            // Without useNearest, the opposite of the given direction is always used.
            m_angularFocusDirection = targetForward * -1.0f;
        }

        m_angularFocusDeltaSpeed = deltaSpeed;
    }

    public void ResetCenterAndOffsetFocusDifference()
    {
        m_centerAndOffsetDiff = Vector3.zero;
    }

    public void ResetToDefaultFocus()
    {
        var lookOnJenga = m_pivotCenterPos;
        // The +5 cancels Focus's −5, so before clamping, the target height equals the current
        // pivot height.
        lookOnJenga.y = m_cameraPivot.position.y + 5.0f;
        Focus(lookOnJenga);
    }

    public void ResetToStartOrintation(Vector3 cameraPosition)
    {
        // Tweens and velocities are cleared first, so nothing moves the pivots while they are
        // being placed.
        StopFocus();

        RotateVelocity = 0.0f;
        MoveOnYVelocity = 0.0f;
        ZoomVelocity = 0.0f;

        transform.position = GameManager.Instance.Tower.CenterPosition;

        m_zoomCameraPosOnDir = 0.8f;
        m_cameraLocalPos = Vector3.Lerp(m_nearCameraPos, m_farCameraPos, m_zoomCameraPosOnDir);
        m_cameraTransform.localPosition = m_cameraLocalPos;

        ResetCenterAndOffsetFocusDifference();
        CenterPosition = cameraPosition;

        m_cameraPivot.rotation = Quaternion.identity;

        var position = CenterPosition;
        position.y = transform.position.y - 2.5f;
        m_cameraPivot.position = position;

        m_intermediatePivot.rotation = m_cameraPivot.rotation;
        m_intermediatePivot.position = m_cameraPivot.position;

        // Matching the previous-frame values stops a one-frame spike in the Real* velocities.
        m_prevRotation = m_cameraPivot.rotation;
        m_prevPosition = m_cameraPivot.position;
        m_prevZoomPosition = m_cameraTransform.localPosition;

        // Makes remote interpolation start and end at the new pose.
        m_remoteCameraRotation = m_onUpdateRemoteCameraRot = m_intermediatePivot.rotation;
        m_remoteCameraZoomPosOnDir = m_onUpdateRemoteCameraZoomPosOnDir = m_zoomCameraPosOnDir;
        m_remoteIntermediatePivotPosY = m_onUpdateRemoteIntermediatePivotPosY = m_intermediatePivot.position.y;
        m_remoteCameraPivotPos = m_onUpdateRemoteCameraPivotPos = m_cameraPivot.position;

        // Called after the pivot has been placed. SetupLimits measures from the pivot's height.
        JengaLocation.Instance.SetupCameraLimits();

        ResetToDefaultFocus();
    }

    public void SetupLimits(float reduce = 4.0f, float increase = 10.0f)
    {
        // Example: with the pivot at y=3 and the defaults, the range is −1 to 13.
        m_lowerLimitPosY = m_cameraPivot.position.y - reduce;
        m_upperLimitPosY = m_cameraPivot.position.y + increase;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Nothing is sent or read while not playing.
        if (!GameManager.Instance.IsPlaying) return;

        if(stream.isWriting)
        {
            // The read branch below must use this same order: rotation, zoom, intermediate height,
            // pivot position.
            stream.SendNext(m_intermediatePivot.rotation);
            stream.SendNext(m_zoomCameraPosOnDir);
            stream.SendNext(m_intermediatePivot.position.y);
            stream.SendNext(m_cameraPivot.position);

            // The writing side sets its remote start and target to its own current pose, so
            // UpdateRemoteState has no stale target.
            m_remoteFraction = 0.0f;
            m_remoteHorizontalFraction = 0.0f;
            m_remoteCameraRotation = m_onUpdateRemoteCameraRot = m_intermediatePivot.rotation;
            m_remoteCameraZoomPosOnDir = m_onUpdateRemoteCameraZoomPosOnDir = m_zoomCameraPosOnDir;
            m_remoteIntermediatePivotPosY = m_onUpdateRemoteIntermediatePivotPosY = m_intermediatePivot.position.y;
            m_remoteCameraPivotPos = m_onUpdateRemoteCameraPivotPos = m_cameraPivot.position;
        } 
        else if (stream.isReading)
        {
            m_remoteFraction = 0.0f;
            m_remoteHorizontalFraction = 0.0f;
            m_remoteCameraRotation = (Quaternion)stream.ReceiveNext();
            m_remoteCameraZoomPosOnDir = (float)stream.ReceiveNext();
            m_remoteIntermediatePivotPosY = (float)stream.ReceiveNext();
            m_remoteCameraPivotPos = (Vector3)stream.ReceiveNext();

            // Interpolation starts from the current local pose, so it continues smoothly from
            // wherever the previous interpolation stopped.
            m_onUpdateRemoteCameraRot = m_intermediatePivot.rotation;
            m_onUpdateRemoteCameraZoomPosOnDir = m_zoomCameraPosOnDir;
            m_onUpdateRemoteIntermediatePivotPosY = m_intermediatePivot.position.y;
            m_onUpdateRemoteCameraPivotPos = m_cameraPivot.position;
        }
    }
}
