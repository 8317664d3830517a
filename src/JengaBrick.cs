/*
 * Drives one tower brick. It records the colliders it currently touches, plays throttled hit
 * sounds, and detects a fall from contacts below it or from sustained downward speed. It also
 * applies corrective torques to keep the brick aligned. When marked as a slave, it eases its
 * transform toward poses set by SetReachedOrientation instead of being simulated. OnCollisionEnter
 * and OnCollisionExit maintain the contact map that the query members read, while FixedUpdate
 * accumulates the sleep and fall timers that IsReadyToSleep and IsFall report.
 */
using System.Collections.Generic;
using UnityEngine;
using Velralix.Common;

public class JengaBrick : GameObjectBase
{
    public float m_achievedOrientationSpeed = 10.0f;
    public AudioClip m_audioClipHit;

    /// <summary>
    /// Holds the latest Collision for each touching collider. Entries are replaced on re-entry and
    /// removed on exit, so the count equals the number of colliders currently in contact.
    /// </summary>
    Dictionary<Collider, Collision> m_collision = new Dictionary<Collider, Collision>();
    
    /// <summary>
    /// Seconds of continuous near-rest motion, reset to zero as soon as either speed reaches 0.1.
    /// </summary>
    float m_readyToSleepTime = 0.0f;
    float m_width = 0.0f;

    bool m_isFall = false;
    /// <summary>
    /// Seconds of continuous downward speed above 0.9. m_isFall becomes true once this exceeds 0.4,
    /// and nothing in this class clears it again.
    /// </summary>
    float m_fallTime = 0.0f;

    // network
    bool m_isSlave = false;

    Vector3 m_sourcePositionInLayer = Vector3.zero;

    /// <summary>
    /// Interpolation endpoints for slave bricks. m_reachedFraction runs from 0 toward 1 in Update
    /// and is reset by SetReachedOrientation.
    /// </summary>
    Vector3 m_fromPosition = Vector3.zero;
    Vector3 m_reachedPosition = Vector3.zero;
    Quaternion m_fromRotation = Quaternion.identity;
    Quaternion m_reachedRotation = Quaternion.identity;
    float m_reachedFraction = 0.0f;

    Vector3 m_lastChangedPosition;
    Quaternion m_lastChangedRotatiion;

    float m_lastChangedPosTime;
    float m_lastChangedRotTime;

    float m_stablePositionY;
    Quaternion m_stableRotation;
    Vector3 m_stableProjectedForwardDir;
    Vector3 m_stableRightDir;

    Collider m_lastCollisionCollider;
    static float m_lastCollisionTime;

    /// <summary>
    /// Static, so the 0.025 s hit-sound throttle is shared by every brick rather than kept per
    /// brick.
    /// </summary>
    static float m_playHitLastTime;

    public int CollisionCount => m_collision.Count;
    /// <summary>
    /// True when any current contact is tagged Brick; the loop keeps scanning after the first
    /// match.
    /// </summary>
    public bool IsCollisionWithinTower
    {
        get
        {
            var isCollisionWithBrick = false;
            foreach (var keyPair in m_collision)
            {
                if (keyPair.Key.gameObject.CompareTag("Brick"))
                {
                    isCollisionWithBrick = true;
                }
            }
            return isCollisionWithBrick;
        }
    }
    public Collider[] ContactColliders
    {
        get
        {
            var colliders = new Collider[m_collision.Count];
            int index = 0;
            foreach (var keyPair in m_collision)
            {
                colliders[index++] = keyPair.Key;
            }
            return colliders;
        }
    }

    /// <summary>
    /// With a 0.02 s fixed step, eight consecutive near-rest steps give 0.16 and satisfy this.
    /// </summary>
    public bool IsReadyToSleep => m_readyToSleepTime > 0.15f;
    public float Width => m_width;
    public bool IsFall => m_isFall;
    public bool IsStable
    {
        get
        {
            var stable = this.Rigidbody.velocity.magnitude < 0.15f && this.Rigidbody.angularVelocity.magnitude < 0.15f;
            stable = this.Rigidbody.IsSleeping();
            return stable;
        }
    }

    /// <summary>
    /// Slave bricks are made kinematic so physics no longer moves them and Update's interpolation
    /// alone sets the pose.
    /// </summary>
    public bool IsSlave
    {
        set
        {
            m_isSlave = value;
            this.Rigidbody.isKinematic = m_isSlave;
        }
    }



    public int Index { get; set; }

    public JengaTower.TowerBrickLayer Layer { get; set; }
    /// <summary>
    /// Moves half of the world bounding box's x extent along the brick's forward axis.
    /// </summary>
    public Vector3 ForwardPosition => this.Transform.position + this.Transform.forward * (this.Collider.bounds.size.x * 0.5f);
    public Vector3 BackwardPosition => this.Transform.position + this.Transform.forward * -1.0f * (this.Collider.bounds.size.x * 0.5f);
    public Vector3 SourcePositionInLayer => m_sourcePositionInLayer;
    public JengaTower.TowerBrickLayer TowerLayer { get; set; }
    

    void Awake()
    {
        // Reparents under the builder's transform. Width is the local box height times the local y
        // scale, e.g. size 1 and scale 0.3 give 0.3.
        this.Transform.parent = JengaTowerBuilder.Instance.Transform;
        m_width = GetComponent<BoxCollider>().size.y * this.Transform.localScale.y;
        
        this.Audio.clip = m_audioClipHit;
        this.Audio.playOnAwake = false;
        this.Audio.outputAudioMixerGroup = SFXController.Instance.SFXMixerGroup;
    }
    
    
    void OnCollisionEnter(Collision collision)
    {
        // A hit sound needs impulse and relative speed both above 1, and at least 0.025 s since
        // any brick last played one. In a multiplayer game only the master forwards the brick
        // index to the synchronizer.
        if (collision.impulse.magnitude > 1.0f)
        {
            if (collision.relativeVelocity.magnitude > 1.0f && Time.time - m_playHitLastTime > 0.025f)
            {
                PlayCollisionSFX();
                m_playHitLastTime = Time.time;

                if (GameManager.Instance.IsMultiplayerGame && NetworkManager.Instance.IsMasterPlayer && SelectAndDragBrickSynchronizer.Instance != null)
                    SelectAndDragBrickSynchronizer.Instance.SynchronizeBrickCollisionSFX(this.Index);
            }
        }

        // Removing first keeps Add from throwing on a repeated collider and stores the newest
        // Collision.
        if (m_collision.ContainsKey(collision.collider))
        {
            m_collision.Remove(collision.collider);
        }
        m_collision.Add(collision.collider, collision);

        var collisionTransform = collision.collider.transform;
        // Contacts involving the dragged brick never count as a fall.
        if (GameManager.Instance.SelectedBrick != null)
        {
            if (GameManager.Instance.SelectedBrick == this ||
                GameManager.Instance.SelectedBrick.Collider == collision.collider)
            {
                return;
            }
        }
        // Only colliders whose transform lies more than 0.2 below this brick are fall candidates,
        // and bricks in the first layer never report one. Otherwise, touching the location layer
        // counts as a fall. So does touching a brick that the layer one below does not contain,
        // which covers a brick resting across an offset brick.
        if (collisionTransform.position.y < this.Transform.position.y - 0.2f)
        {
            var tower = GameManager.Instance.Tower;
            var isFall = false;
            if (!tower.IsFirstLayer(this.Layer))
            {
                isFall = collision.collider.gameObject.layer == (int)GameManager.Instance.LocationLayerMask;
                // handle when brick fall on offset brick in first layer and rest on second layer  
                if (!isFall)
                {
                    if (collision.collider.gameObject.layer == (int)GameManager.Instance.BrickLayerMask)
                    {
                        var underLayer = tower.GetUnderLayer(this, 1);
                        var brick = collision.collider.GetComponent<JengaBrick>();
                        isFall = underLayer != null && !underLayer.ContainsBrick(brick);
                    }
                }
            }
            // Reports this brick as fallen and halts the tower's condition checks.
            if (isFall)
            {
                tower.NotifyTowerFall(new JengaBrick[] { this });
                tower.StopCheckConditionTower();
            }
        }
    }
    
    void OnCollisionExit(Collision collision)
    {
        m_collision.Remove(collision.collider);
    }

    void FixedUpdate()
    {
        // Timers only advance while the body is awake; a sleeping body leaves them as they were.
        if (!this.Rigidbody.IsSleeping())
        {
            if (this.Rigidbody.velocity.magnitude < 0.1f && this.Rigidbody.angularVelocity.magnitude < 0.1f)
            {
                m_readyToSleepTime += Time.fixedDeltaTime;

            }
            else
            {
                m_readyToSleepTime = 0.0f;
            }

            // Slave bricks and the selected brick never accumulate fall time.
            if (!m_isSlave && GameManager.Instance.SelectedBrick != this && Rigidbody.velocity.y < -0.9f)
            {
                m_fallTime += Time.fixedDeltaTime;
                if (m_fallTime > 0.4f)
                {
                    m_isFall = true;
                }
            }
            else
            {
                m_fallTime = 0.0f;
            }
        }
    }

    void Update()
    {
        if (m_isSlave)
        {
            // The fraction grows by sendRate times 0.9 per second, e.g. at 10 sends per second it
            // reaches 1 after about 0.11 s. Lerp and Slerp clamp it there, so the brick holds the
            // target until the next SetReachedOrientation.
            m_reachedFraction += Time.deltaTime * PhotonNetwork.sendRateOnSerialize * 0.9f;
            this.Transform.position = Vector3.Lerp(m_fromPosition, m_reachedPosition, m_reachedFraction);
            this.Transform.rotation = Quaternion.Slerp(m_fromRotation, m_reachedRotation, m_reachedFraction);
        }
    }

    public bool IsCollideWith(Collider collider)
    {
        bool isCollide = false;
        foreach (var keyCollision in m_collision)
        {
            if (keyCollision.Key == collider)
            {
                isCollide = true;
                break;
            }
        }
        return isCollide;
    }

    public void ResetCollisions()
    {
        m_collision.Clear();
    }

    public void ResetVelocity()
    {
        this.Rigidbody.angularVelocity = Vector3.zero;
        this.Rigidbody.velocity = Vector3.zero;
    }

    public void UpdateForceRotation(Vector3 targetUp, Vector3 targetForward, float alignmentSpeed = 0.03f, float alignmentDamping = 0.4f)
    {
        // Builds the rotation that keeps the current heading but uses targetUp as up, then takes
        // its difference from the current rotation in local space.
        var alignedDirection = Vector3.ProjectOnPlane(this.transform.forward, targetUp);
        var targetRotation = Quaternion.LookRotation(alignedDirection, targetUp);
        var q = Quaternion.Inverse(this.transform.rotation) * targetRotation;

        // Wrapped local Euler angles become a world direction used as a torque scaled by the
        // error, with angular velocity subtracted as damping.
        var relativeAngles = GetRelativeAngles(q.eulerAngles);
        var targetDir = this.transform.TransformDirection(relativeAngles);

        var rigidbody = this.GetComponent<Rigidbody>();

        rigidbody.AddTorque(alignmentSpeed * targetDir - alignmentDamping * rigidbody.angularVelocity);

        // align rotation around Y axis of brick
        var angle = Vector3.SignedAngle(targetForward, this.transform.forward, this.Transform.up);
        angle = Mathf.Clamp(angle, -15.0f, 15.0f);

        rigidbody.AddRelativeTorque(new Vector3(0.0f, angle * -alignmentSpeed * 0.8f, 0.0f) - alignmentDamping * rigidbody.angularVelocity);
    }

    /// <summary>
    /// Maps each angle from 0..360 into -180..180, e.g. 350 becomes -10, so the torque takes the
    /// shorter way round.
    /// </summary>
    Vector3  GetRelativeAngles(Vector3 angles)
    {
        var angle = angles;
        if (angle.x > 180.0f) angle.x -= 360.0f;
        if (angle.y > 180.0f) angle.y -= 360.0f;
        if (angle.z > 180.0f) angle.z -= 360.0f;
        return angle;
    }

    /// <summary>
    /// A change counts as ongoing for 4 s after the last movement above 0.01 units or 0.01 degrees.
    /// The final call sets the reached pose to the current one, so interpolation holds still until
    /// new values arrive.
    /// </summary>
    public void GetOrientationChanged(out bool posChanged, out bool rotChanged)
    {
        posChanged = false;
        posChanged = Vector3.Distance(m_lastChangedPosition, this.Transform.position) > 0.01f;
        if (posChanged)
        {
            m_lastChangedPosition = this.Transform.position;
            m_lastChangedPosTime = Time.time;
        }
        else
        {
            posChanged = (Time.time - m_lastChangedPosTime) < 4.0f;
        }

        rotChanged = false;
        rotChanged = Quaternion.Angle(m_lastChangedRotatiion, this.Transform.rotation) > 0.01f;
        if (rotChanged)
        {
            m_lastChangedRotatiion = this.Transform.rotation;
            m_lastChangedRotTime = Time.time;
        }
        else
        {
            rotChanged = (Time.time - m_lastChangedRotTime) < 4.0f;
        }

        SetReachedOrientation(this.Transform.position, this.Transform.rotation);
    }


    /// <summary>
    /// Starts a new interpolation from the current pose to the given one, which Update carries out
    /// on a slave brick.
    /// </summary>
    public void SetReachedOrientation(Vector3 pos, Quaternion rot)
    {
        m_reachedFraction = 0.0f;
        m_fromPosition = this.Transform.position;
        m_reachedPosition = pos;
        m_fromRotation = this.Transform.rotation;
        m_reachedRotation = rot;
    }

    public void SetupStableOrientation()
    {
        m_stablePositionY = this.Transform.position.y;
    }

    /// <summary>
    /// deltaPosition scales the half-length, so 0.9 gives a point 90% of the way from the centre to
    /// the end.
    /// </summary>
    public Vector3 GetForwardPosition(float deltaPosition = 1.0f)
    {
        return this.Transform.position + this.Transform.forward * (this.Collider.bounds.size.x * 0.5f * deltaPosition);
    }
    public Vector3 GetBackwardPosition(float deltaPosition = 1.0f)
    {
        return this.Transform.position + this.Transform.forward * -1.0f * (this.Collider.bounds.size.x * 0.5f * deltaPosition);
    }

    public void SetupSourcePositionInLayer()
    {
        m_sourcePositionInLayer = this.Transform.position;
    }

    /// <summary>
    /// True only when both points at 90% of the half-length lie inside the layer bounds, so a brick
    /// slid partly out of its layer fails.
    /// </summary>
    public bool IsContainsInLayerBounds(JengaTower.TowerBrickLayer layer)
    {
        var bounds = layer.LayerBounds;
        var posForward = GetForwardPosition(0.9f);
        var posBackward = GetBackwardPosition(0.9f);
        var contains = bounds.Contains(posForward);
        contains = contains ? bounds.Contains(posBackward) : false;
        return contains;
    }

    public void PlayCollisionSFX()
    {
        // A random pitch within 10% either way varies repeated hits.
        this.Audio.pitch = Random.Range(0.9f, 1.1f);
        this.Audio.Play();
    }
}
