using System.Collections.Generic;
using UnityEngine;

namespace Velralix.Common
{
    /// <summary>
    /// Helper methods for game objects, transforms and math
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Finds a child game object by name.
        /// </summary>
        public static GameObject GetChildByName(GameObject root, string name, bool isRecursively = true, bool isFullCompliance = true)
        {
            // Depth-first search in child order; the first match at any depth wins, so sibling
            // order decides ties.
            GameObject found = null;
            for (int i = 0; i < root.transform.childCount; i++)
            {
                GameObject child = root.transform.GetChild(i).gameObject;
                // With isFullCompliance false a substring match is enough, so "Door" also matches
                // "DoorFrame".
                if (!isFullCompliance)
                {
                    if (child.name.Contains(name))
                    {
                        found = child;
                        break;
                    }
                }
                else if (child.name == name)
                {
                    found = child;
                    break;
                }
                // Recursion happens only when this child did not match, and stops the loop as soon
                // as a descendant matches.
                if (isRecursively)
                {
                    found = GetChildByName(child, name, isRecursively, isFullCompliance);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Finds a child transform by name.
        /// </summary>
        public static Transform GetChildByName(Transform root, string name, bool isRecursively = true, bool isFullCompliance = true)
        {
            // Null when nothing is found, as with the GameObject overload.
            GameObject found = GetChildByName(root.gameObject, name, isRecursively, isFullCompliance);
            return found != null ? found.transform : null;
        }

        /// <summary>
        /// Sets the static flag on the root and all its children.
        /// </summary>
        public static void SetStatic(GameObject root, bool state)
        {
            // Setting the flag on each child before recursing is repeated inside the call, so each
            // child is set twice.
            root.isStatic = state;
            for (int i = 0; i < root.transform.childCount; i++)
            {
                GameObject child = root.transform.GetChild(i).gameObject;
                child.isStatic = state;
                SetStatic(child, state);
            }
        }

        /// <summary>
        /// Gets the streaming assets path for the current platform.
        /// </summary>
        public static string GetStreamingAssets()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return Application.dataPath + "/StreamingAssets/";
                case RuntimePlatform.IPhonePlayer:
                    return Application.dataPath + "/Raw/";
                case RuntimePlatform.Android:
                    // On Android the assets sit inside the package, so this path needs a jar URL
                    // reader, not plain file IO.
                    return "jar:file://" + Application.dataPath + "!/assets/";
                default:
                    return Application.dataPath + "/StreamingAssets/";
            }
        }

        /// <summary>
        /// Rotates the vector in the XY plane.
        /// </summary>
        public static Vector3 RotateVectorXY(Vector3 vec, float radians)
        {
            // Counterclockwise rotation: (1,0) by pi/2 gives (0,1). The z component is kept.
            float cos = Mathf.Cos(radians);
            float sin = Mathf.Sin(radians);
            Vector3 rotated = vec;
            rotated.x = vec.x * cos - vec.y * sin;
            rotated.y = vec.x * sin + vec.y * cos;
            return rotated;
        }

        /// <summary>
        /// Rotates the vector in the XZ plane.
        /// </summary>
        public static Vector3 RotateVectorXZ(Vector3 vec, float radians)
        {
            float cos = Mathf.Cos(radians);
            float sin = Mathf.Sin(radians);
            Vector3 rotated = vec;
            rotated.x = vec.x * cos - vec.z * sin;
            rotated.z = vec.x * sin + vec.z * cos;
            return rotated;
        }

        /// <summary>
        /// Angle between two vectors projected on the XZ plane.
        /// </summary>
        public static float BetweenVectorXZ(Vector3 from, Vector3 to)
        {
            // Y is zeroed on local copies, so the caller's vectors are unchanged; the result is 0
            // to 180 degrees, unsigned.
            from.y = 0f;
            to.y = 0f;
            return Vector3.Angle(from, to);
        }

        /// <summary>
        /// Gets the given percent of the number.
        /// </summary>
        public static float PercentNumber(float number, float percent)
        {
            // Example: 200 and 15 give 30.
            return number * percent / 100f;
        }

        /// <summary>
        /// Destroys all components of the type in the game object and its children.
        /// </summary>
        public static void DestroyComponents(GameObject go, System.Type type)
        {
            Component[] components = go.GetComponentsInChildren(type);
            for (int i = 0; i < components.Length; i++)
            {
                // Destroy is deferred to the end of the frame, so the components still exist just
                // after this call.
                Object.Destroy(components[i]);
            }
        }

        /// <summary>
        /// Enables or disables all components of the type in the game object and its children.
        /// </summary>
        public static void SetStateComponents(GameObject go, System.Type type, bool state)
        {
            Component[] components = go.GetComponentsInChildren(type);
            for (int i = 0; i < components.Length; i++)
            {
                ((MonoBehaviour)components[i]).enabled = state;
            }
        }

        /// <summary>
        /// Enables or disables the behaviours.
        /// </summary>
        public static void SetStateComponents(MonoBehaviour[] array, bool state)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i].enabled = state;
            }
        }

        /// <summary>
        /// Activates or deactivates the game objects of the behaviours.
        /// </summary>
        public static void SetActiveGameObjects(MonoBehaviour[] array, bool state)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i].gameObject.SetActive(state);
            }
        }

        /// <summary>
        /// Activates or deactivates the direct children.
        /// </summary>
        public static void SetActiveChildren(GameObject root, bool state)
        {
            Transform tr = root.transform;
            for (int i = 0; i < tr.childCount; i++)
            {
                tr.GetChild(i).gameObject.SetActive(state);
            }
        }

        /// <summary>
        /// Adds the direct children to the list.
        /// </summary>
        public static void FillChildren(GameObject root, List<GameObject> list)
        {
            Transform tr = root.transform;
            for (int i = 0; i < tr.childCount; i++)
            {
                list.Add(tr.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Rounds the value, halves go up.
        /// </summary>
        public static float RoundUp(float valueToRound)
        {
            // Halves go toward plus infinity: 2.5 gives 3, -2.5 gives -2.
            return Mathf.Floor(valueToRound + 0.5f);
        }

        /// <summary>
        /// Rounds the value, halves go down.
        /// </summary>
        public static float RoundDown(float valueToRound)
        {
            float floor = Mathf.Floor(valueToRound);
            // Exact halves stay at the floor: 2.5 gives 2, 2.6 gives 3, -2.5 gives -3.
            if (valueToRound - floor > 0.5f)
            {
                return floor + 1f;
            }
            return floor;
        }

        /// <summary>
        /// Sets the position of the transform.
        /// </summary>
        public static void SetPosition(Transform tr, float x, float y, float z, Space relativeTo = Space.Self)
        {
            Vector3 position = new Vector3(x, y, z);
            SetPosition(tr, position, relativeTo);
        }

        /// <summary>
        /// Sets the position of the transform.
        /// </summary>
        public static void SetPosition(Transform tr, Vector3 position, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
            {
                tr.localPosition = position;
            }
            else
            {
                tr.position = position;
            }
        }

        /// <summary>
        /// Sets the X coordinate of the transform.
        /// </summary>
        public static void SetX(Transform tr, float x, Space relativeTo)
        {
            // Reads and writes in the same space, so the other two coordinates keep their values
            // in that space.
            Vector3 position = relativeTo == Space.Self ? tr.localPosition : tr.position;
            position.x = x;
            SetPosition(tr, position, relativeTo);
        }

        /// <summary>
        /// Sets the Y coordinate of the transform.
        /// </summary>
        public static void SetY(this Transform tr, float y, Space relativeTo)
        {
            Vector3 position = relativeTo == Space.Self ? tr.localPosition : tr.position;
            position.y = y;
            SetPosition(tr, position, relativeTo);
        }

        /// <summary>
        /// Sets the Z coordinate of the transform.
        /// </summary>
        public static void SetZ(Transform tr, float z, Space relativeTo)
        {
            Vector3 position = relativeTo == Space.Self ? tr.localPosition : tr.position;
            position.z = z;
            SetPosition(tr, position, relativeTo);
        }

        /// <summary>
        /// Sets the rotation of the transform by euler angles.
        /// </summary>
        public static void SetRotation(Transform tr, Vector3 euler, Space relativeTo = Space.Self)
        {
            Quaternion rotation;
            if (relativeTo == Space.Self)
            {
                rotation = tr.localRotation;
                // Only the euler angles are used, so the rotation read first has no effect on the
                // result.
                rotation.eulerAngles = euler;
                tr.localRotation = rotation;
            }
            else
            {
                rotation = tr.rotation;
                rotation.eulerAngles = euler;
                tr.rotation = rotation;
            }
        }

        /// <summary>
        /// Distance between two numbers.
        /// </summary>
        public static float Distantion(float a, float b)
        {
            return Mathf.Abs(a - b);
        }

        /// <summary>
        /// Checks whether the collider is inside the camera frustum.
        /// </summary>
        public static bool IsVisible(Camera camera, Collider _collider)
        {
            // The frustum is rebuilt on every call; visibility is by world AABB, so a box partly
            // inside counts as visible.
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
            return GeometryUtility.TestPlanesAABB(planes, _collider.bounds);
        }

        /// <summary>
        /// Checks whether the renderer is inside the camera frustum.
        /// </summary>
        public static bool IsVisible(Camera camera, Renderer _renderer)
        {
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
            return GeometryUtility.TestPlanesAABB(planes, _renderer.bounds);
        }

        /// <summary>
        /// Picks the object under the screen position.
        /// </summary>
        public static GameObject PickObject(Vector3 _screenPosition, Camera _camera, LayerMask _layerMask, float sphereRadius = 0f, float _distance = float.PositiveInfinity)
        {
            GameObject picked = null;
            Ray ray = _camera.ScreenPointToRay(_screenPosition);
            RaycastHit hit;
            // Radii of 1e-05 or less use a plain raycast, and a zero radius always does.
            if (sphereRadius > 1e-05f)
            {
                if (Physics.SphereCast(ray, sphereRadius, out hit, _distance, _layerMask))
                {
                    picked = hit.collider.gameObject;
                }
            }
            else if (Physics.Raycast(ray, out hit, _distance, _layerMask))
            {
                picked = hit.collider.gameObject;
            }
            return picked;
        }

        /// <summary>
        /// Picks the object under the screen position and returns the hit info.
        /// </summary>
        public static GameObject PickObject(Vector3 _screenPosition, Camera _camera, LayerMask _layerMask, out RaycastHit _hitInfo, float sphereRadius = 0f, float _distance = float.PositiveInfinity)
        {
            GameObject picked = null;
            Ray ray = _camera.ScreenPointToRay(_screenPosition);
            if (sphereRadius > 1e-05f)
            {
                if (Physics.SphereCast(ray, sphereRadius, out _hitInfo, _distance, _layerMask))
                {
                    picked = _hitInfo.collider.gameObject;
                }
            }
            else if (Physics.Raycast(ray, out _hitInfo, _distance, _layerMask))
            {
                picked = _hitInfo.collider.gameObject;
            }
            return picked;
        }

        /// <summary>
        /// Picks all objects under the screen position.
        /// </summary>
        public static RaycastHit[] PickObjects(Vector3 _screenPosition, Camera _camera, LayerMask _layerMask, float sphereRadius = 0f, float _distance = float.PositiveInfinity)
        {
            Ray ray = _camera.ScreenPointToRay(_screenPosition);
            RaycastHit[] hits;
            // This threshold is 1e-07, smaller than the one PickObject uses, so radii between the
            // two pick differently here.
            if (sphereRadius > 1e-07f)
            {
                hits = Physics.SphereCastAll(ray, sphereRadius, _distance, _layerMask);
            }
            else
            {
                // RaycastAll returns hits in no set order; sort by distance if order matters.
                hits = Physics.RaycastAll(ray, _distance, _layerMask);
            }
            return hits;
        }

        /// <summary>
        /// Makes the first letter capital and the rest lower case.
        /// </summary>
        public static string ConvertCapitalWord(string source)
        {
            // Throws on an empty string, since Remove(0, 1) needs at least one character.
            string lower = source.ToLower();
            string rest = lower.Remove(0, 1);
            string first = lower.Substring(0, 1).ToUpper();
            return first + rest;
        }

        /// <summary>
        /// Relative difference of max to min in percent.
        /// </summary>
        public static float RelPrecent(float min, float max)
        {
            // Relative to min: 50 and 75 give 50. A zero min divides by zero and gives infinity or
            // NaN.
            return (max - min) / min * 100f;
        }

        /// <summary>
        /// Sets the layer of all children.
        /// </summary>
        public static void SetLayer(GameObject root, int layer)
        {
            // The root's own layer is left as it is; only its descendants change.
            for (int i = 0; i < root.transform.childCount; i++)
            {
                GameObject child = root.transform.GetChild(i).gameObject;
                child.layer = layer;
                SetLayer(child, layer);
            }
        }

        /// <summary>
        /// Gets the component or adds it when missing.
        /// </summary>
        public static T GetOrAddComponent<T>(GameObject gobj) where T : class
        {
            // Uses typeof(T) and "as", so T can be an interface; a missing component is added only
            // when T is a Component type.
            T component = gobj.GetComponent(typeof(T)) as T;
            if (component == null)
            {
                component = gobj.AddComponent(typeof(T)) as T;
            }
            return component;
        }

        /// <summary>
        /// Collects the colliders of all children.
        /// </summary>
        public static Collider[] GetCollidersInChildren(GameObject gobj)
        {
            List<Collider> colliders = new List<Collider>();
            Transform tr = gobj.transform;
            for (int i = 0; i < tr.childCount; i++)
            {
                Transform child = tr.GetChild(i);
                // Only the first collider of each child is collected, and colliders on gobj itself
                // are left out.
                if (child.GetComponent<Collider>() != null)
                {
                    colliders.Add(child.GetComponent<Collider>());
                }
                Collider[] childColliders = GetCollidersInChildren(child.gameObject);
                if (childColliders.Length > 0)
                {
                    colliders.AddRange(childColliders);
                }
            }
            return colliders.ToArray();
        }

        /// <summary>
        /// Normalized direction from b to a.
        /// </summary>
        public static Vector3 Direction(Vector3 a, Vector3 b)
        {
            return (a - b).normalized;
        }

        /// <summary>
        /// Middle point between min and max.
        /// </summary>
        public static Vector3 GetAveragePosition(Vector3 min, Vector3 max)
        {
            return new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, (min.z + max.z) / 2f);
        }

        /// <summary>
        /// Gets the min and max corners enclosing the colliders of the objects.
        /// </summary>
        public static void GetMinMaxBoundingBoxByColliders(GameObjectBase[] objects, ref Vector3 min, ref Vector3 max)
        {
            // Needs at least one object with a collider; an empty array throws. Index 0 is visited
            // again in the loop with no change in the result.
            Bounds bounds = objects[0].Collider.bounds;
            min = bounds.min;
            max = bounds.max;
            for (int i = 0; i < objects.Length; i++)
            {
                bounds = objects[i].Collider.bounds;
                if (bounds.min.x < min.x) min.x = bounds.min.x;
                if (bounds.max.x > max.x) max.x = bounds.max.x;
                if (bounds.min.y < min.y) min.y = bounds.min.y;
                if (bounds.max.y > max.y) max.y = bounds.max.y;
                if (bounds.min.z < min.z) min.z = bounds.min.z;
                if (bounds.max.z > max.z) max.z = bounds.max.z;
            }
        }

        /// <summary>
        /// Center of the box enclosing the colliders of the objects.
        /// </summary>
        public static Vector3 GetAveragePositionByColliders(GameObjectBase[] objects)
        {
            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;
            GetMinMaxBoundingBoxByColliders(objects, ref min, ref max);
            return GetAveragePosition(min, max);
        }

        /// <summary>
        /// Bounds enclosing the colliders of the objects.
        /// </summary>
        public static Bounds GetBoundsByCollider(GameObjectBase[] objects)
        {
            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;
            GetMinMaxBoundingBoxByColliders(objects, ref min, ref max);
            Vector3 center = GetAveragePosition(min, max);
            // Size is max minus min per axis, so the result encloses exactly the min-max box.
            Vector3 size = new Vector3(max.x - min.x, max.y - min.y, max.z - min.z);
            return new Bounds(center, size);
        }
    }

    /// <summary>
    /// Pool Game Object
    /// </summary>
    public class Pool : MonoBehaviour
    {
        /// <summary>
        /// The name of the pool
        /// </summary>
        public string m_poolName;
        /// <summary>
        /// The number of game objects that will be in the pool.
        /// </summary>
        public int m_numCopies;
        /// <summary>
        /// Prefabs of objects
        /// </summary>
        public GameObject[] m_prefabs = new GameObject[0];
        /// <summary>
        /// Flag set or reset game object generation at the start.
        /// </summary>
        public bool m_isGenerateOnAwake = true;
        /// <summary>
        /// List of free game objects
        /// </summary>
        [HideInInspector]
        public List<PooledObject> m_unusedOjects = new List<PooledObject>();
        /// <summary>
        /// List of activa game objects
        /// </summary>
        [HideInInspector]
        public List<PooledObject> m_activeObjects = new List<PooledObject>();

        /// <summary>
        /// Gets the name of the pool.
        /// </summary>
        /// <value>The name of the pool.</value>
        public string PoolName
        {
            get
            {
                // A null m_poolName is not replaced by the object name; only an empty one is.
                if (m_poolName == string.Empty)
                {
                    m_poolName = name;
                }
                return m_poolName;
            }
        }

        /// <summary>
        /// Gets the number of free .
        /// </summary>
        /// <value>The object in pool count.</value>
        public int ObjectInPoolCount
        {
            get { return m_unusedOjects.Count; }
        }

        void Awake()
        {
            if (m_isGenerateOnAwake)
            {
                // Awake regenerates the pool, so objects already placed under the pool are first
                // destroyed by Clear and then not found again.
                Generate(true);
            }
        }

        /// <summary>
        /// Add GameObject to current pool.
        /// </summary>
        /// <param name="prefab">Prefab.</param>
        public void AddPrefab(GameObject prefab)
        {
            // Grows the array by one each call, copying all of it, so adding n prefabs costs O(n
            // squared).
            GameObject[] objectsTemp = new GameObject[m_prefabs.Length + 1];
            for (var i = 0; i < m_prefabs.Length + 1; i++)
            {
                if (i < m_prefabs.Length)
                {
                    objectsTemp[i] = m_prefabs[i];
                }
                else
                {
                    objectsTemp[i] = prefab;
                }
            }
            m_prefabs = objectsTemp;
        }

        /// <summary>
        /// Gets the pooled object by name, without store grid.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns> PooledObject.</returns>
        public PooledObject Pop(string name)
        {
			PooledObject pooledObject = null;
			// Free objects come first; a matching active object is returned only when no free one
			// exists, and it stays in the active list.
			foreach (var item in m_unusedOjects) {
				if (item.name == name) {
					pooledObject = item;
					break;
				}
			}
			if (pooledObject == null) {
				foreach (var item in m_activeObjects) {
					if (item.name == name) {
						pooledObject = item;
						break;
					}
				}
			}else{
				m_unusedOjects.Remove(pooledObject);
				m_activeObjects.Add(pooledObject);
			}
			// Null when no object has the name.
			if (pooledObject != null) {
				pooledObject.gameObject.SetActive(true);
			}
			return pooledObject;
        }

        /// <summary>
        /// Gets the pooled object.
        /// </summary>
        /// <returns> PooledObject.</returns>
        public PooledObject Pop()
        {
            PooledObject pooledObject = null;
            if (m_unusedOjects.Count == 0)
            {
                // Returns null instead of growing when nothing is free and there are no prefabs;
                // callers must check.
                if (m_prefabs == null || m_prefabs.Length == 0)
                {
                    Debug.LogWarning("Not found prefabs!");
                    return null;
                }
                GameObject go = InstantiateObject(m_prefabs);

                pooledObject = GetPooledObject(go);

                pooledObject.ParentPool = this;
                // A new object takes the pool as parent; it goes into the active list below, not
                // into the free list.
                pooledObject.transform.parent = transform;


            }
            else
            {
                pooledObject = m_unusedOjects[0];
            }
            pooledObject.gameObject.SetActive(true);
            m_unusedOjects.Remove(pooledObject);
            m_activeObjects.Add(pooledObject);
            return pooledObject;
        }
        
        /// <summary>
        /// Pops the pooled object.
        /// </summary>
        /// <returns>The pooled object.</returns>
        /// <param name="index">Index.</param>
        public PooledObject Pop(int index)
        {
            PooledObject pooledObject = null;
            // An index at or past the free count falls back to Pop(), which may create a new
            // object, has already moved it to the active list, and may give null.
            if (m_unusedOjects.Count <= index)
            {
                return Pop();
            }
            else
            {
                pooledObject = m_unusedOjects[index];
            }
            pooledObject.gameObject.SetActive(true);
            m_unusedOjects.Remove(pooledObject);
            m_activeObjects.Add(pooledObject);
            return pooledObject;
        }
           
        /// <summary>
        /// Pops the random.
        /// </summary>
        /// <returns>The random.</returns>
        public PooledObject PopRandom()
        {
            // With an empty free list this is 0, and Pop(0) then grows the pool.
            var random = Random.Range(0, m_unusedOjects.Count);
            return Pop(random);    
        }				
			
        /// <summary>
        /// Sets the pooled object to not active. Just put the pooled object to the end of the list.
        /// </summary>
        /// <param name="go">GameObject.</param>
        /// /// <param name="deactive">Deactivate the gameobject.</param>
        public void Push(GameObject go, bool deactive = true)
        {
            PooledObject pooledObject = GetPooledObject(go);
            Push(pooledObject, deactive);
        }

        /// <summary>
        /// Sets the pooled object to not active. Just put the pooled object to the end of the list.
        /// </summary>
        /// <param name="pooledObject">PooledObject.</param>
        /// /// <param name="deactive">Deactivate the gameobject.</param>
        public void Push(PooledObject pooledObject, bool deactive = true)
        {
            m_activeObjects.Remove(pooledObject);
            // Pushing an object that is already free changes nothing, so it is not added twice and
            // stays as it is.
            if (!m_unusedOjects.Contains(pooledObject))
            {
                m_unusedOjects.Add(pooledObject);
                var tr = pooledObject.transform;
                if (tr.parent != transform)
                {
                    tr.parent = transform;
                }
                pooledObject.ParentPool = this;
                pooledObject.gameObject.SetActive(!deactive);
            }
        }

        /// <summary>
        /// Sets all active pooled objects to not active. 
        /// </summary>
        public void PushAllObjects()
        {
            // Copied first because Push removes from m_activeObjects while the loop runs.
            var activeObjects = m_activeObjects.ToArray();
            foreach (var item in activeObjects)
            {
                Push(item);
            }
        }

        /// <summary>
        /// Generate pooled objects.
        /// </summary>
        /// /// <param name="addPooledObjectsInChildren">If true find and add the pooled objects in children.</param>
        public void Generate(bool addPooledObjectsInChildren = false)
        {
            // Clear destroys all tracked objects first, so Generate always rebuilds the pool from
            // scratch.
            Clear();
            if (addPooledObjectsInChildren)
            {
                FindPooledObjectsInChildren();
            }
            foreach (GameObject item in m_prefabs)
            {
                for (int i = 0; i < m_numCopies; i++)
                {
                    GameObject go = Object.Instantiate<GameObject>(item);
                    go.name = item.name;
                    
                    Push(go);
                }
            }
        }
        /// <summary>
        /// Instantiate object
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="prefabs">Prefab objects.</param>
        private GameObject InstantiateObject(GameObject[] prefabs)
        {
            GameObject prefab = null;

            if (prefabs == null || prefabs.Length == 0)
            {
                Debug.LogWarning("Not found prefabs!");
                return null;
            }

            if (prefabs.Length == 1)
            {
                prefab = prefabs[0];
            }
            else
            {
                int random = Random.Range(0, prefabs.Length);
                prefab = prefabs[random];
            }
            GameObject go = Object.Instantiate<GameObject>(prefab);
            go.name = prefab.name;

            return go;
        }

        /// <summary>
        /// Finds the pooled objects in children.
        /// </summary>
        public void FindPooledObjectsInChildren()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform childTransform = transform.GetChild(i);
                Push(childTransform.gameObject, true);
            }
        }

        /// <summary>
        /// Generate free pooled objects.
        /// </summary>
        /// <param name="numCopies">Number copies.</param>
        public void Generate(int numCopies)
        {
            m_numCopies = numCopies;
            Generate();
        }

        /// <summary>
        /// Remove the specified pooledObject.
        /// </summary>
        /// <param name="pooledObject">Pooled object.</param>
        public void Remove(PooledObject pooledObject)
        {
            m_activeObjects.Remove(pooledObject);
            m_unusedOjects.Remove(pooledObject);
        }

        /// <summary>
        /// Clear pool.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < m_activeObjects.Count; i++)
            {
                // The flag is turned off before Destroy, so the disable during destroy does not
                // push the object back into a list being cleared.
                m_activeObjects[i].m_isPushWhenDisabled = false;
                Destroy(m_activeObjects[i].gameObject);
            }
            m_activeObjects.Clear();

            for (int i = 0; i < m_unusedOjects.Count; i++)
            {
                m_unusedOjects[i].m_isPushWhenDisabled = false;
                Destroy(m_unusedOjects[i].gameObject);
            }
            m_unusedOjects.Clear();
        }

        private PooledObject GetPooledObject(GameObject gobj)
        {
            PooledObject pooledObject = gobj.GetComponent<PooledObject>();

            if (pooledObject == null)
            {
                pooledObject = gobj.AddComponent<PooledObject>();
            }

            return pooledObject;
        }

    }
}
