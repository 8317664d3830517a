/*
 * Tracks a stack of brick objects as horizontal layers and watches it for falls. InitStartState
 * reads the bricks from the builder's children, groups them into layers of the builder's column
 * count, takes brick sizes from the first collider, and marks the top three bricks as unactive for
 * raycasts. It then starts two coroutines: one keeps recomputing the combined bounds and center of
 * the focused bricks, and the other polls the bricks until one reports a fall. The second unactive
 * brick is the reference for the tower's axes, top height and put-up pose, so most geometry
 * members need that list to hold at least three bricks. Results leave through three events, and
 * GetBricksData and GetLayersData with their setters save and restore the state by brick Index.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Velralix.Common;

using Object = UnityEngine.Object;

#endregion

public class JengaTower : MonoBehaviour
{
    #region TowerBrickLayer
    /// <summary>
    /// Fixed-size slot array for one tier. Empty slots stay null, so every query skips nulls, and
    /// m_position is the reference point for telling whether the tier has moved vertically.
    /// </summary>
    public class TowerBrickLayer
    {
        public JengaBrick[] m_bricks;

        private Vector3 m_position;
        private static int m_count;

        /// <summary>
        /// count sets the number of slots. The position is only a starting reference until
        /// CalculateCurrPosition overwrites it with a brick's position.
        /// </summary>
        public TowerBrickLayer(int count, Vector3 position)
        {
            m_bricks = new JengaBrick[count];
            m_position = position;
        }

        /// <summary>
        /// Packs the non-null slots, in slot order, into a new array sized by BrickCount. An empty
        /// layer gives an empty array.
        /// </summary>
        public JengaBrick[] ContainedBricks
        {
            get
            {
                var bricks = new JengaBrick[this.BrickCount];
                var curr = 0;
                foreach (var brick in m_bricks)
                {
                    if (brick != null)
                    {
                        bricks[curr++] = brick;
                    }
                }

                return bricks;
            }
        }

        public int BrickCount
        {
            get
            {
                var count = 0;
                foreach (var brick in m_bricks)
                {
                    if (brick != null)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// True when every brick present sits more than 0.04 units above or below the stored layer
        /// height. With a stored y of 2.0, bricks at 2.05 and 1.9 give true, but one at 2.03 gives
        /// false. An empty layer returns true, since 0 equals 0.
        /// </summary>
        public bool IsWasOffsetPosition
        {
            get
            {
                var offsetBrickCount = 0;
                foreach (var brick in m_bricks)
                {
                    if (brick != null)
                    {
                        if (Mathf.Abs(brick.Transform.position.y - m_position.y) > 0.04f)
                        {
                            ++offsetBrickCount;
                        }
                    }
                }

                return offsetBrickCount == this.BrickCount;
            }
        }

        public Vector3 AveragePosition
        {
            get
            {
                return Utils.GetAveragePositionByColliders(this.ContainedBricks);
            }
        }

        /// <summary>
        /// Decided by the first non-null brick only: true when its GameObject layer differs from
        /// the GameManager's brick layer value. An empty layer gives false.
        /// </summary>
        public bool IsUnactiveDragging
        {
            get
            {
                bool result = false;
                foreach (var brick in m_bricks)
                {
                    if (brick != null)
                    {
                        result = brick.gameObject.layer != Singleton<GameManager>.Instance.BrickLayerMask;
                        break;
                    }
                }

                return result;
            }
        }

        public Bounds LayerBounds
        {
            get
            {
                return Velralix.Common.Utils.GetBoundsByCollider(this.ContainedBricks);
            }
        }

        /// <summary>
        /// Takes the whole position of the first non-null brick in slot order. With no bricks,
        /// m_position is left unchanged.
        /// </summary>
        public void CalculateCurrPosition()
        {
            foreach (var brick in m_bricks)
            {
                if (brick != null)
                {
                    m_position = brick.Transform.position;
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the first empty slot and links the brick back through its Layer property. When
        /// every slot is taken it only logs a warning and returns false. The reference position is
        /// recomputed in both cases.
        /// </summary>
        public bool AddBrick(JengaBrick brick)
        {
            bool result = false;
            for (int i = 0; i < m_bricks.Length; i++)
            {
                if (m_bricks[i] == null)
                {
                    m_bricks[i] = brick;
                    brick.SetupSourcePositionInLayer();
                    result = true;
                    break;
                }
            }

            if (result)
            {
                brick.Layer = this;
            }
            else
            {
                Debug.LogWarning("AddBrick() Not adding brick to layer!");
            }

            this.CalculateCurrPosition();
            return result;
        }

        /// <summary>
        /// Clears only the first matching slot and leaves the brick's own Layer reference
        /// untouched.
        /// </summary>
        public bool RemoveBrick(JengaBrick brick)
        {
            bool result = false;
            for (int i = 0; i < m_bricks.Length; i++)
            {
                if (m_bricks[i] == brick)
                {
                    m_bricks[i] = null;
                    result = true;
                    break;
                }
            }

            return result;
        }

        public bool ContainsBrick(JengaBrick brick)
        {
            bool result = false;
            for (int i = 0; i < m_bricks.Length; i++)
            {
                if (m_bricks[i] == brick)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
    }
    #endregion

    #region Properties

    public float BrickHeight
    {
        get { return m_brickHeight; }
    }

    public float BrickWidth
    {
        get { return m_brickWidth; }
    }

    public List<JengaBrick> Bricks
    {
        get { return m_bricks; }
    }

    public List<TowerBrickLayer> Layers
    {
        get { return m_layers; }
    }

    /// <summary>
    /// Last entry in m_layers. The list indexer throws when no layers exist.
    /// </summary>
    public TowerBrickLayer UpperLayer
    {
        get
        {
            return m_layers[m_layers.Count - 1];
        }
    }

    /// <summary>
    /// Center of the combined bounding box of the first three unactive bricks, lifted 1.5 units.
    /// Boxes spanning x -1.5..1.5, y 9..10 and z -0.5..0.5 give (0, 11, 0).
    /// </summary>
    public Vector3 PutUpOriginPosition
    {
        get
        {
            var minX = 0.0f;
            var maxX = 0.0f;

            var minY = 0.0f;
            var maxY = 0.0f;

            var minZ = 0.0f;
            var maxZ = 0.0f;

            var bounds = m_unactiveRaycastingBricks[0].Collider.bounds;
            minX = bounds.min.x; maxX = bounds.max.x; minY = bounds.min.y; maxY = bounds.max.y; minZ = bounds.min.z; maxZ = bounds.max.z;
            for (int i = 1; i < 3; i++)
            {
                bounds = m_unactiveRaycastingBricks[i].Collider.bounds;

                if (bounds.min.x < minX)
                {
                    minX = bounds.min.x;
                }

                if (bounds.max.x > maxX)
                {
                    maxX = bounds.max.x;
                }

                if (bounds.min.y < minY)
                {
                    minY = bounds.min.y;
                }

                if (bounds.max.y > maxY)
                {
                    maxY = bounds.max.y;
                }

                if (bounds.min.z < minZ)
                {
                    minZ = bounds.min.z;
                }

                if (bounds.max.z > maxZ)
                {
                    maxZ = bounds.max.z;
                }
            }

            var position = new Vector3((minX + maxX) / 2, (minY + maxY) / 2, (minZ + maxZ) / 2);
            position.y += 1.5f;
            return position;
        }
    }

    /// <summary>
    /// Post-multiplying turns the reference brick's rotation 90 degrees about its own up axis. The
    /// inverted variant below turns it -90 degrees.
    /// </summary>
    public Quaternion PutUpOriginRotation
    {
        get
        {
            return m_unactiveRaycastingBricks[1].Transform.rotation * Quaternion.AngleAxis(90.0f, Vector3.up);
        }
    }

    public Quaternion InvertOnUpAsixPutUpOriginRotation
    {
        get
        {
            return m_unactiveRaycastingBricks[1].Transform.rotation * Quaternion.AngleAxis(-90.0f, Vector3.up);
        }
    }

    public Vector3 TowerUp
    {
        get { return m_unactiveRaycastingBricks[1].Transform.up; }
    }

    /// <summary>
    /// The reference brick's forward turned -90 degrees about world Y, while TowerRight uses that
    /// forward unchanged.
    /// </summary>
    public Vector3 TowerForward
    {
        get { return Quaternion.Euler(0.0f, -90, 0.0f) * m_unactiveRaycastingBricks[1].Transform.forward; }
    }

    public Vector3 TowerRight
    {
        get { return m_unactiveRaycastingBricks[1].Transform.forward; }
    }

    public Vector3 UpperPosition
    {
        get { return m_unactiveRaycastingBricks[1].Transform.position; }
    }

    public Vector3 CenterPosition
    {
        get { return m_centerPosition; }
    }

    /// <summary>
    /// Measures the horizontal diagonal of the last bounds computed by CalculateCenterPosition
    /// against 6 units; height is ignored by zeroing y on both corners. With min (-3, y, -3) and
    /// max (3, y, 3) the diagonal is about 8.49, so it returns true.
    /// </summary>
    public bool IsOutBounds
    {
        get
        {
            Vector3 min = m_minBound;
            Vector3 max = m_maxBound;

            min.y = max.y = 0;

            var distance = Vector3.Distance(min, max);
            return distance > 6.0f;
        }
    }

    /// <summary>
    /// Gives three slot centers one layer up. It averages the top layer if that holds exactly three
    /// bricks, otherwise the layer below. It raises that average by 1.05 brick heights and steps
    /// one brick width either way along TowerRight. With fewer than two layers and a top that is
    /// not full, the index -1 lookup throws.
    /// </summary>
    public Vector3[] CalculateUpperBrickPositions
    {
        get
        {
            var positions = new Vector3[3];
            var average = Vector3.zero;

            var layer = this.UpperLayer;
            if (layer.BrickCount != 3)
            {
                layer = m_layers[m_layers.Count - 2];
            }

            average = layer.AveragePosition;
            average.y += (m_brickHeight * 1.05f);

            positions[0] = average - (TowerRight * m_brickWidth);
            positions[1] = average;
            positions[2] = average + (TowerRight * m_brickWidth);
            return positions;
        }
    }

    /// <summary>
    /// Axis-aligned boxes at those slot centers, sized width, width and length scaled by 0.92. The
    /// tower rotation is not applied to them.
    /// </summary>
    public Bounds[] CalculateUpperBoundsOfPlaces
    {
        get
        {
            Vector3[] positions = this.CalculateUpperBrickPositions;

            Bounds[] bounds = new Bounds[3];
            for (int i = 0; i < positions.Length; i++)
            {
                bounds[i] = new Bounds(positions[i], new Vector3(m_brickWidth, m_brickWidth, m_brickLength) * 0.92f);
            }

            return bounds;
        }
    }

    public bool IsStable
    {
        get { return m_isTowerStable; }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Rebuilds all state from the JengaTowerBuilder's children, so each child must carry a
    /// JengaBrick and there must be at least three.
    /// </summary>
    public void InitStartState()
    {
        var parent = Singleton<JengaTowerBuilder>.Instance.transform;
        var itemCount = Singleton<JengaTowerBuilder>.Instance.m_columnCount;

        m_bricks.Clear();
        m_focusedBricks.Clear();
        m_layers.Clear();

        TowerBrickLayer layer = null;

        // Children are taken in sibling order, and every column-count children open a new layer.
        // With 3 columns, children 0 to 2 form layer 0, 3 to 5 form layer 1, and so on. Index is
        // set to the child index, which is also the brick's position in m_bricks that the data
        // setters rely on.
        for (int i = 0; i < parent.childCount; i++)
        {
            if (i % itemCount == 0)
            {
                layer = new TowerBrickLayer(itemCount, Vector3.zero);
                m_layers.Add(layer);
            }

            var brick = parent.GetChild(i).GetComponent<JengaBrick>();
            brick.SetReachedOrientation(brick.Transform.position, brick.Transform.rotation);
            brick.Index = i;

            m_bricks.Add(brick);

            brick.TowerLayer = layer;
            brick.SetupStableOrientation();
            layer.AddBrick(brick);
        }

        m_focusedBricks.AddRange(m_bricks);
        m_upperLayer = layer;

        // Sizes come from the local BoxCollider size of the first brick, so all bricks are taken
        // to share it. A non-box collider gives null here.
        BoxCollider collider = m_bricks[0].Collider as BoxCollider;
        m_brickHeight = collider.size.y;
        m_brickWidth = collider.size.x;
        m_brickLength = collider.size.z;

        //Setup unactive brick
        m_unactiveRaycastingBricks.Clear();
        // Walks the last three children in reverse, so list entries 0, 1 and 2 are children
        // count-1, count-2 and count-3. Entry 1 is the reference brick for the geometry
        // properties.
        for (int i = parent.childCount - 1; i >= parent.childCount - 3; i--)
        {
            var brick = parent.GetChild(i).GetComponent<JengaBrick>();
            this.AddUnactiveRaycastBrick(brick);
        }

        //Start Check condition fall tower
        m_isFalled = false;
        m_isTowerStable = false;

        // Stops earlier loops first so a repeated call does not leave two copies running.
        StopAllCoroutines();

        // Both loops are started by name so they can later be stopped by name, as
        // StopCheckConditionTower does. Unity allows stopping by name only for string-started
        // coroutines.
        StartCoroutine("CalculateCenterPosition", false);
        StartCoroutine("CheckConditionTower");
    }

    public void StopCheckConditionTower()
    {
        StopCoroutine("CheckConditionTower");
    }

    /// <summary>
    /// Moves the brick to the Ignore Raycast layer and appends it. When the list reaches six, the
    /// three oldest go back to the Brick layer and are removed, so the list keeps the three most
    /// recent.
    /// </summary>
    public void AddUnactiveRaycastBrick(JengaBrick brick)
    {
        brick.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

        m_unactiveRaycastingBricks.Add(brick);
        if (m_unactiveRaycastingBricks.Count >= 6)
        {
            for (int i = 0; i < 3; i++)
            {
                this.RemoveUnactiveRaycastBrick(m_unactiveRaycastingBricks[0]);
            }
        }
    }

    public void RemoveUnactiveRaycastBrick(JengaBrick brick)
    {
        brick.gameObject.layer = LayerMask.NameToLayer("Brick");
        m_unactiveRaycastingBricks.Remove(brick);
    }

    public void AddFocusedBrick(JengaBrick brick)
    {
        if (!m_focusedBricks.Contains(brick))
        {
            m_focusedBricks.Add(brick);
        }
    }

    public void RemoveFocusedBrick(JengaBrick brick)
    {
        m_focusedBricks.Remove(brick);
    }

    /// <summary>
    /// Only the tower-side TowerLayer link is cleared. The Layer reference set by AddBrick stays on
    /// the brick.
    /// </summary>
    public void RemoveFromLayer(JengaBrick brick)
    {
        if (brick.TowerLayer != null)
        {
            brick.TowerLayer.RemoveBrick(brick);
            brick.TowerLayer = null;
        }
        else
        {
            Debug.LogWarning("Brick not contains layer!");
        }
    }

    /// <summary>
    /// A layer counts as full at three bricks here. The new layer is sized by the builder's column
    /// count and seeded with the incoming brick's position.
    /// </summary>
    public void AddToUpperLayer(JengaBrick brick)
    {
        if (m_upperLayer.BrickCount >= 3)
        {
            m_upperLayer = new TowerBrickLayer(Singleton<JengaTowerBuilder>.Instance.m_columnCount, brick.Transform.position);
            m_layers.Add(m_upperLayer);
        }

        m_upperLayer.AddBrick(brick);
        brick.TowerLayer = m_upperLayer;
    }

    /// <summary>
    /// Runs one extra pass without fixed-update pauses alongside the continuous loop. It is started
    /// from an enumerator, so it cannot be stopped by name.
    /// </summary>
    public void PerformCalculateCenterPosition()
    {
        StartCoroutine(this.CalculateCenterPosition(true));
    }

    #endregion

    #region Private Vars

    /// <summary>
    /// The layer that AddToUpperLayer appends to. InitStartState and SetLayersFromData set it to
    /// the last layer they build.
    /// </summary>
    JengaTower.TowerBrickLayer m_upperLayer;

    List<JengaBrick> m_bricks = new List<JengaBrick>();
    /// <summary>
    /// Bricks whose bounds feed CalculateCenterPosition. Each rebuild resets it to every brick.
    /// </summary>
    List<JengaBrick> m_focusedBricks = new List<JengaBrick>();
    /// <summary>
    /// Bricks switched to the Ignore Raycast layer, oldest first. Entry 1 serves as the reference
    /// for the tower axes and top height.
    /// </summary>
    List<JengaBrick> m_unactiveRaycastingBricks = new List<JengaBrick>();
    List<JengaTower.TowerBrickLayer> m_layers = new List<JengaTower.TowerBrickLayer>();

    float m_brickHeight;
    float m_brickWidth;
    float m_brickLength;

    /// <summary>
    /// Latch that lets NotifyTowerFall raise its event once, until InitStartState resets it.
    /// </summary>
    bool m_isFalled;

    Vector3 m_minBound = Vector3.zero;
    Vector3 m_maxBound = Vector3.zero;
    Vector3 m_centerPosition;

    bool m_isTowerStable;

    #endregion

    #region Coroutines

    /// <summary>
    /// Repeats forever unless immediately is true, in which case it ends after one completed pass.
    /// With no focused bricks it waits half a second and retries, even in immediate mode.
    /// </summary>
    private IEnumerator CalculateCenterPosition(bool immediately = false)
    {
        bool calculate = true;
        while (calculate)
        {
            if (m_focusedBricks.Count <= 0)
            {
                yield return new WaitForSeconds(0.5f);
                continue;
            }

            Bounds bounds = m_focusedBricks[0].Collider.bounds;
            float minX = bounds.min.x;
            float maxX = bounds.max.x;

            float minY = bounds.min.y;
            float maxY = bounds.max.y;

            float minZ = bounds.min.z;
            float maxZ = bounds.max.z;
            for (int i = 0; i < m_focusedBricks.Count; i++)
            {
                // Pauses until the next physics step before bricks 0, 4, 8 and so on, spreading a
                // pass over several frames. The list can change during these pauses.
                if (i % 4 == 0 && !immediately)
                {
                    yield return new WaitForFixedUpdate();
                }

                bounds = m_focusedBricks[i].Collider.bounds;
                if (bounds.min.x < minX)
                {
                    minX = bounds.min.x;
                }

                if (bounds.max.x > maxX)
                {
                    maxX = bounds.max.x;
                }

                if (bounds.min.y < minY)
                {
                    minY = bounds.min.y;
                }

                if (bounds.max.y > maxY)
                {
                    maxY = bounds.max.y;
                }

                if (bounds.min.z < minZ)
                {
                    minZ = bounds.min.z;
                }

                if (bounds.max.z > maxZ)
                {
                    maxZ = bounds.max.z;
                }
            }

            // The stored bounds feed IsOutBounds, and the center is both cached and raised through
            // the event.
            m_minBound.x = minX;
            m_minBound.y = minY;
            m_minBound.z = minZ;

            m_maxBound.x = maxX;
            m_maxBound.y = maxY;
            m_maxBound.z = maxZ;

            Vector3 position = new Vector3((minX + maxX) / 2, (minY + maxY) / 2, (minZ + maxZ) / 2);
            m_centerPosition = position;

            OnCenterPositionCalculated(position);

            if (immediately)
            {
                calculate = false;
            }
        }
    }

    /// <summary>
    /// Polls all bricks in passes until one reports IsFall. Stability for a pass is the AND of
    /// IsStable over the non-selected bricks, and querying stops after the first unstable one.
    /// </summary>
    private IEnumerator CheckConditionTower()
    {
        bool isFall = false;
        bool isStable = true;

        var fallBricks = new List<JengaBrick>();

        while (!isFall)
        {
            isStable = true;
            fallBricks.Clear();

            for (int i = 0; i < m_bricks.Count; i++)
            {
                // Waits for a physics step before bricks 0, 5, 10 and so on.
                if (i % 5 == 0)
                {
                    yield return new WaitForFixedUpdate();
                }

                var brick = m_bricks[i];
                // The brick currently held by the input handler is left out of both checks.
                if (Singleton<GameInputHandler>.Instance.SelectedBrick == brick)
                {
                    continue;
                }

                // Only the first fallen brick found is collected, since the pass breaks here and
                // the outer loop then ends.
                if (brick.IsFall)
                {
                    isFall = true;
                    fallBricks.Add(brick);
                    break;
                }
                else if (isStable)
                {
                    isStable = brick.IsStable;
                }
            }

            // The value is published even for the pass that found the fall.
            m_isTowerStable = isStable;
            OnTowerBalancedCalculated(isStable);
        }

        if (isFall)
        {
            this.NotifyTowerFall(fallBricks.ToArray());
        }
    }

    #endregion

    /// <summary>
    /// Guarded by m_isFalled, so the event fires once whether this is called from the check loop or
    /// from outside.
    /// </summary>
    public void NotifyTowerFall(JengaBrick[] bricks)
    {
        if (!m_isFalled)
        {
            m_isFalled = true;
            OnTowerFallStarted(bricks);
        }
    }

    /// <summary>
    /// True when the brick's y lies strictly between 0.6 and 1.1 of its width above the reference
    /// brick. With the reference at y 10 and a width of 1, any y from 10.6 to 11.1 counts.
    /// </summary>
    public bool IsBrickOnTopTower(JengaBrick brick)
    {
        bool result = false;

        if (brick.Transform.position.y > m_unactiveRaycastingBricks[1].Transform.position.y + (brick.Width * 0.6f))
        {
            if (brick.Transform.position.y < m_unactiveRaycastingBricks[1].Transform.position.y + (brick.Width * 1.1f))
            {
                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Looser test: true when the brick is above any of the first three unactive bricks by more
    /// than 0.6 widths, with no upper limit.
    /// </summary>
    public bool IsBrickOnTopTowerCollided(JengaBrick brick)
    {
        bool result = false;
        for (int i = 0; i < 3; i++)
        {
            if (brick.Transform.position.y > m_unactiveRaycastingBricks[i].Transform.position.y + (brick.Width * 0.6f))
            {
                result = true;
                break;
            }
        }

        return result;
    }

    public void SetSlaveState(bool state)
    {
        foreach (var brick in m_bricks)
        {
            brick.IsSlave = state;
        }
    }

    /// <summary>
    /// Fills three parallel arrays in m_bricks order. The prefab number is parsed from each brick's
    /// name.
    /// </summary>
    public void GetBricksData(out int[] prefabNumbers, out Vector3[] positions, out Quaternion[] rotations)
    {
        int count = this.Bricks.Count;
        prefabNumbers = new int[count];
        positions = new Vector3[count];
        rotations = new Quaternion[count];

        for (int i = 0; i < count; i++)
        {
            var brick = m_bricks[i];
            prefabNumbers[i] = JengaTower.GetBrickPrefabNumber(brick);
            positions[i] = brick.Transform.position;
            rotations[i] = brick.Transform.rotation;
        }
    }

    /// <summary>
    /// The arrays must hold at least as many entries as m_bricks, matched by index. The reached
    /// orientation is updated to the restored pose.
    /// </summary>
    public void SetBricksOrientationFromData(Vector3[] positions, Quaternion[] rotations)
    {
        int count = this.Bricks.Count;
        for (int i = 0; i < count; i++)
        {
            var brick = m_bricks[i];
            brick.Transform.position = positions[i];
            brick.Transform.rotation = rotations[i];
            brick.SetReachedOrientation(brick.Transform.position, brick.Transform.rotation);
        }
    }

    /// <summary>
    /// Flattens the layers row by row, column-count ids per layer, writing -1 for empty slots. Two
    /// layers holding bricks 0,1,2 and 3,empty,5 give 0,1,2,3,-1,5. The unactive list is written in
    /// its current order.
    /// </summary>
    public void GetLayersData(out int[] birckIds, out int[] bricksUnactivePickIds)
    {
        int itemCount = Singleton<JengaTowerBuilder>.Instance.m_columnCount;
        birckIds = new int[m_layers.Count * itemCount];
        
        int countLayers = m_layers.Count;
        int curr = 0;
        JengaBrick[] layerBricks = null;
        for (int i = 0; i < countLayers; i++)
        {
            layerBricks = m_layers[i].m_bricks;
            for (int j = 0; j < itemCount; j++)
            {
                int brickId = -1;
                if (layerBricks[j] != null)
                {
                    brickId = layerBricks[j].Index;
                }

                birckIds[curr] = brickId;
                curr++;
            }
        }

        bricksUnactivePickIds = new int[m_unactiveRaycastingBricks.Count];
        for (int i = 0; i < bricksUnactivePickIds.Length; i++)
        {
            bricksUnactivePickIds[i] = m_unactiveRaycastingBricks[i].Index;
        }
    }

    /// <summary>
    /// Inverse of GetLayersData, applied to the existing m_bricks, which must still be ordered by
    /// Index. Ids are regrouped three per layer, and -1 leaves a slot empty.
    /// </summary>
    public void SetLayersFromData(int[] birckIds, int[] bricksUnactivePickIds)
    {
        m_focusedBricks.Clear();
        m_layers.Clear();

        TowerBrickLayer layer = null;

        int countBricks = birckIds.Length;
        int itemCount = 3;
        for (int i = 0; i < countBricks; i++)
        {
            if (i % itemCount == 0)
            {
                layer = new TowerBrickLayer(itemCount, Vector3.zero);
                m_layers.Add(layer);
            }

            int index = birckIds[i];
            if (index != -1)
            {
                var brick = m_bricks[index];
                brick.TowerLayer = layer;
                brick.SetupStableOrientation();
                layer.AddBrick(brick);
            }
        }

        m_focusedBricks.AddRange(m_bricks);
        m_upperLayer = layer;

        // Iterates a copy because RemoveUnactiveRaycastBrick edits the list. Each removal returns
        // the brick to the Brick layer before the saved bricks are re-added in order.
        var bricks = m_unactiveRaycastingBricks.ToArray();
        for (int i = 0; i < bricks.Length; i++)
        {
            this.RemoveUnactiveRaycastBrick(bricks[i]);
        }

        m_unactiveRaycastingBricks.Clear();
        for (int i = 0; i < bricksUnactivePickIds.Length; i++)
        {
            JengaBrick brick = m_bricks[bricksUnactivePickIds[i]];
            this.AddUnactiveRaycastBrick(brick);
        }
    }

    /// <summary>
    /// Parses the last character of the brick's name, so a name ending in 4 yields 4. A non-digit
    /// last character makes Convert.ToInt32 throw.
    /// </summary>
    public static int GetBrickPrefabNumber(JengaBrick brick)
    {
        var name = brick.name;
        var lastChar = name.Substring(name.Length - 1);
        return Convert.ToInt32(lastChar);
    }

    /// <summary>
    /// Returns the layer depth steps below the brick's Layer. It returns null when there are not
    /// that many layers below, or when the layer is not in the list.
    /// </summary>
    public TowerBrickLayer GetUnderLayer(JengaBrick brick, int depth = 1)
    {
        var indexLayer = m_layers.IndexOf(brick.Layer);
        TowerBrickLayer layerUnder = null;
        if (indexLayer >= depth)
        {
            layerUnder = m_layers[indexLayer - depth];
        }

        return layerUnder;
    }

    public bool IsFirstLayer(JengaTower.TowerBrickLayer layer)
    {
        var indexLayer = m_layers.IndexOf(layer);
        return indexLayer == 0;
    }

    /// <summary>
    /// Checks up to layerCount layers starting offsetUp above startLayer. It returns true when
    /// every examined layer reports IsWasOffsetPosition. When the start lies past the top, nothing
    /// is examined and the result is true.
    /// </summary>
    public bool IsLayerGroupOffset(JengaTower.TowerBrickLayer startLayer, int offsetUp, int layerCount)
    {
        var layerIndex = m_layers.IndexOf(startLayer);
        int curr = 0;
        int count = 0;
        for (int i = layerIndex + offsetUp; i < m_layers.Count; i++)
        {
            if (curr == layerCount)
            {
                break;
            }

            count = m_layers[i].IsWasOffsetPosition ? ++count : count;
            curr += 1;
        }

        return count == curr;
    }

    /// <summary>
    /// Re-records the reference positions of every layer from startLayer up to the top.
    /// </summary>
    public void CalculateCurrPositionLayers(JengaTower.TowerBrickLayer startLayer)
    {
        var layerIndex = m_layers.IndexOf(startLayer);
        for (int i = layerIndex; i < m_layers.Count; i++)
        {
            m_layers[i].CalculateCurrPosition();
        }
    }

    /// <summary>
    /// Stops both loops, destroys every brick GameObject, then empties the brick lists.
    /// </summary>
    public void Destroy()
    {
        StopAllCoroutines();

        for (int i = 0; i < m_bricks.Count; i++)
        {
            Object.Destroy(m_bricks[i].gameObject);
        }

        m_bricks.Clear();
        m_focusedBricks.Clear();
        m_unactiveRaycastingBricks.Clear();
    }

    /// <summary>
    /// Returns the next layer up, or null at the top. A layer not in the list yields index -1,
    /// which passes the check and returns layer 0.
    /// </summary>
    public TowerBrickLayer GetAboveLayer(JengaBrick brick)
    {
        TowerBrickLayer layer = null;

        var indexLayer = m_layers.IndexOf(brick.Layer);
        if (indexLayer < m_layers.Count - 1)
        {
            layer = m_layers[indexLayer + 1];
        }

        return layer;
    }

    public TowerBrickLayer GetBelowLayer(JengaBrick brick)
    {
        TowerBrickLayer layer = null;

        var indexLayer = m_layers.IndexOf(brick.Layer);
        if (indexLayer > 0)
        {
            layer = m_layers[indexLayer - 1];
        }

        return layer;
    }

    /// <summary>
    /// Tests each slot from CalculateUpperBrickPositions with a box at 90 percent of brick size
    /// (half extents of 0.45), in the put-up rotation. The test checks against the layer found by
    /// shifting 1 by the GameManager's ignore-raycast value, and the first slot with no overlap is
    /// returned. The tests do not depend on which brick is being placed, and i counts every test
    /// across both loops.
    /// </summary>
    public bool FindFreePlacePutupPosition(JengaBrick[] bricks, ref Vector3 freePosition, ref int indexPosition)
    {
        bool result = false;

        Vector3[] positions = this.CalculateUpperBrickPositions;
        Quaternion rotaion = this.PutUpOriginRotation;

        Vector3 boxSize = new Vector3(m_brickWidth, m_brickHeight, m_brickLength) * 0.45f;

        int i = 0;
        // indexPosition stays -1 and freePosition stays unchanged when no slot is free.
        indexPosition = -1;
        foreach (var brick in bricks)
        {
            foreach (var position in positions)
            {
                var isNotFree = Physics.CheckBox(position, boxSize, rotaion, (1 << Singleton<GameManager>.Instance.IgnoreRaycastLayerMask.value));
                if (!isNotFree)
                {
                    freePosition = position;
                    indexPosition = i;
                    result = true;
                    break;
                }

                ++i;
            }

            if (result)
            {
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Wakes the rigidbodies in the layer directly above the brick's Layer, if there is one.
    /// </summary>
    public void StartWakeUpNeighborBricks(JengaBrick brick)
    {
        int layerIndexUp = m_layers.IndexOf(brick.Layer) + 1;
        if (layerIndexUp < m_layers.Count)
        {
            var layer = m_layers[layerIndexUp];
            StartCoroutine(this.WakeUpBricks(layer.ContainedBricks, 3.2f));
        }
    }

    /// <summary>
    /// Calls WakeUp on each brick every 0.08 seconds until duration is reached, so 3.2 seconds
    /// gives about 40 rounds. The brick array is fixed when the coroutine starts.
    /// </summary>
    private IEnumerator WakeUpBricks(JengaBrick[] bricks, float duration)
    {
        float period = 0.08f;
        float time = 0.0f;

        while (time < duration)
        {
            yield return new WaitForSeconds(period);
            time += period;

            foreach (var brick in bricks)
            {
                brick.Rigidbody.WakeUp();
            }
        }
    }

    /// <summary>
    /// Each event starts with an empty handler so it can be raised with no subscribers.
    /// </summary>
    public event Action<Vector3> OnCenterPositionCalculated = delegate { };
    public event Action<JengaBrick[]> OnTowerFallStarted = delegate { };
    public event Action<bool> OnTowerBalancedCalculated = delegate { };
}
