using System.Collections.Generic;
namespace Velralix.Common
{
    /// <summary>
    /// Pooling game objects manager
    /// </summary>
    public class PoolManager : Singleton<PoolManager>
    {
        bool m_initialised;

        Dictionary<string, Pool> m_pools = new Dictionary<string, Pool>();

        void Awake()
        {
            Init();
        }
        /// <summary>
        /// Initialise manager.
        /// </summary>
        void Init()
        {
            if (!m_initialised)
            {
                m_initialised = true;
                // Only pools present when the manager first wakes are registered; two with the
                // same m_poolName make Add throw.
                var pools = FindObjectsOfType(typeof(Pool)) as Pool[];
                foreach (var item in pools)
                {
                    // A pool with an empty m_poolName is keyed by the empty string; PoolName's
                    // fallback to the object name is not used here.
                    m_pools.Add(item.m_poolName, item);
                }
            }
        }

        /// <summary>
        /// Creates the new pool.
        /// </summary>
        /// <returns>The pool.</returns>
        /// <param name="poolName">Pool name.</param>
        public Pool CreatePool(string poolName)
        {
            // Adding the Pool component runs its Awake at once with an empty prefab list, so
            // generation does nothing until prefabs are set.
            var go = new UnityEngine.GameObject(poolName);
            var pool = go.AddComponent<Pool>();
            pool.m_poolName = poolName;
            AddPool(pool);
            return pool;
        }

        /// <summary>
        /// Add the specified pool in manager.
        /// </summary>
        /// <param name="pool">Pool.</param>
        void AddPool(Pool pool)
        {
            pool.transform.parent = transform;
            // Throws when a pool of this name is already registered.
            m_pools.Add(pool.m_poolName, pool);
        }

        /// <summary>
        /// Removes the pool.
        /// </summary>
        /// <param name="pool">Pool.</param>
        public void RemovePool(Pool pool)
        {
            // Clear runs first so the pooled objects are destroyed even if they have moved to
            // other parents.
            pool.Clear();
            m_pools.Remove(pool.m_poolName);
            Destroy(pool.gameObject);
        }

        /// <summary>
        /// Gets the pool by name.
        /// </summary>
        /// <returns>The pool.</returns>
        /// <param name="name">Name.</param>
        public Pool GetPool(string name)
        {
            Pool pool= null;
            // Unknown names give null rather than throwing.
            m_pools.TryGetValue(name, out pool);
            return pool;
        }

        /// <summary>
        /// Push all active objects in all pools.
        /// </summary>
        public void PushAllObjects()
        {
            foreach (var item in m_pools.Values)
            {
                item.PushAllObjects();
            }   
        }
    }  
}
