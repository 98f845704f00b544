using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>
    /// Console-esque Game Object Pool class for caching GameObject instances.
    /// </summary>
    [AddComponentMenu("")]
    public class GameObjectPool : MonoBehaviour
    {
        public const string LogCh = "Pool"; // For logging.

        /// <summary>
        /// The Signal triggered when an instance of a Prefab is created via
        /// Instantiating a Prefab. In many cases, the object might actually
        /// be Active at this time.
        /// </summary>
        public readonly Signal<PooledGameObject> InstanceCreated
            = new Signal<PooledGameObject>();

        /// <summary>
        /// The Signal triggered when an instance of a prefab is reactivated by
        /// TryGet. No new instance is created via Instantiate.
        /// </summary>
        public readonly Signal<PooledGameObject> InstanceReused
            = new Signal<PooledGameObject>();

        /// <summary>
        /// The Signal triggered when an instance of a prefab is disabled via Release.
        /// </summary>
        public readonly Signal<PooledGameObject> InstanceSlept
            = new Signal<PooledGameObject>();

        #region Settings

        /// <summary>
        /// The max number of instances to pool.
        /// </summary>
        public int DefaultMaxPoolSize;

        /// <summary>
        /// The max number of instances to create using Instantiate, where newly
        /// instances are added to the pool.
        /// </summary>
        public int DefaultMaxCreateSize;

        /// <summary>
        /// True to move pooled instances under this pool's transform and its
        /// slept container.
        /// </summary>
        public bool ReparentInPool = true;

        #endregion

        #region Internal variables

        protected Transform _sleptContainer;
        private readonly Dictionary<int, PrefabPool> poolsByInstanceId
            = new Dictionary<int, PrefabPool>();

        /// <summary>
        /// The PrefabPools per instance Id.
        /// </summary>
        public Dictionary<int, PrefabPool>.ValueCollection PrefabPools { get { return poolsByInstanceId.Values; } }

        #endregion

        #region Pooling interface

        /// <summary>
        /// Pre-pools instances of the specified prefab.
        /// </summary>
        public void PrePool(GameObject prefab, int count, int maxCount = -1)
        {
            // Null or destroyed prefabs are ignored; Unity's overloaded bool check also treats a
            // destroyed object as false.
            if (prefab)
            {
                var pool = GetOrCreatePool(prefab);

                int addCount = count;

                // With a positive maxCount, count becomes a target total rather than an amount to
                // add. For example, count 10 with 4 already created adds 6. maxCount's own value
                // is never read beyond being positive.
                if (maxCount > 0)
                {
                    addCount = count - pool.CreatedCount;
                }

                // Zero or negative amounts, such as when the target is already reached, create
                // nothing.
                if (addCount > 0)
                {
                    pool.PrePool(prefab, addCount);
                }
            }
        }

        /// <summary>
        /// Get an instance with control over position/rotation
        /// </summary>
        public virtual PooledGameObject TryGet(GameObject prefab, Vector3 worldPos, Quaternion worldRotation,
            Transform parent = null, bool worldPositionStays = true)
        {
            // Stays null for a null prefab, or when the pool is empty and its create limit has
            // been reached.
            PooledGameObject newObj = null;
            if (prefab != null)
            {
                newObj = GetOrCreatePool(prefab).TryGet(prefab, parent, worldPos, worldRotation, worldPositionStays);
            }
            return newObj;
        }

        public PooledGameObject TryGet(GameObject prefab, Transform parent = null, bool worldPositionStays = true)
        {
            // With a parent, the instance takes the parent's world pose. Without one, it goes to
            // the origin with no rotation.
            if (parent)
            {
                return TryGet(prefab, parent.position, parent.rotation, parent, worldPositionStays);
            }
            else
            {
                return TryGet(prefab, Vector3.zero, Quaternion.identity);
            }
        }

        /// <summary>
        /// Local position and rotation are turned into world values here, so the core TryGet only
        /// ever receives world space.
        /// </summary>
        public PooledGameObject TryGet(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation,
            bool posIsLocal = false, bool rotIsLocal = false, bool worldPositionStays = true)
        {
            if (parent)
            {
                // Conversion happens only when a parent exists; without one, the flags are ignored
                // and the values are used as world values.
                if (posIsLocal) position = parent.TransformPoint(position);
                if (rotIsLocal) rotation = parent.rotation * rotation;
            }

            return TryGet(prefab, position, rotation, parent, worldPositionStays);
        }

        /// <summary>
        /// Gets a ParticleSystem from the specified prefab.
        /// </summary>
        public PooledParticle TryGetParticle(GameObject prefab, Transform parent = null)
        {
            if (parent)
            {
                return TryGetParticle(prefab, parent.position, parent.rotation, parent);
            }
            else
            {
                return TryGetParticle(prefab, Vector3.zero, Quaternion.identity);
            }
        }

        public PooledParticle TryGetParticle(GameObject prefab, Transform parent,
            Vector3 position, Quaternion rotation,
            bool posIsLocal = false, bool rotIsLocal = false, bool worldPositionStays = true)
        {
            if (parent)
            {
                if (posIsLocal) position = parent.TransformPoint(position);
                if (rotIsLocal) rotation = parent.rotation * rotation;
            }

            return TryGetParticle(prefab, position, rotation, parent, worldPositionStays);
        }

        /// <summary>
        /// Gets a Particle System from the specified prefab.
        /// </summary>
        public PooledParticle TryGetParticle(GameObject prefab, Vector3 worldPos, Quaternion worldRotation,
            Transform parent = null, bool worldPositionStays = true)
        {
            // A null result from TryGet means the pool's create limit was hit, and it is passed on
            // as null.
            var obj = TryGet(prefab, worldPos, worldRotation, parent, worldPositionStays);
            if (obj)
            {
                var p = obj.GetComponent<PooledParticle>();
                // Prefabs without a PooledParticle get one added on first use. Its OnPoolAwake is
                // called by hand because the pool's awake pass has already run.
                if (p == null)
                {
                    p = obj.gameObject.AddComponent<PooledParticle>();
                    p.OnPoolAwake();
                    // Marks the whole prefab pool as having the interface, so later awake and
                    // sleep passes reach the added component.
                    obj.Pool.HasPoolInterface = true;
                }

                return p;
            }

            return null;
        }

        #endregion

        #region Pool handling

        /// <summary>
        /// Gets the pool for the specified prefab.
        /// </summary>
        public PrefabPool GetOrCreatePool(GameObject prefab)
        {
            // Pools are keyed by the prefab's instance id, so the same prefab asset always maps to
            // one pool. The prefab must be non-null here.
            PrefabPool pool;
            var id = prefab.GetInstanceID();
            if (!poolsByInstanceId.TryGetValue(id, out pool))
            {
                pool = new PrefabPool(id, this);

                // check whether an interface is implemented
                pool.HasPoolInterface = (prefab.GetComponent<IPoolableGameObject>() != null);

                // check whether an external settings exist
                SetupPoolSettings(pool, prefab);

                // Settings are applied only once, when the pool is first created; later changes to
                // the defaults do not affect existing pools.
                poolsByInstanceId[id] = pool;
            }
            return pool;
        }

        /// <summary>
        /// Per-prefab PoolingSettings override the pool-wide defaults. A value of 0 or less for
        /// either size means no limit in PrefabPool.
        /// </summary>
        protected virtual void SetupPoolSettings(PrefabPool pool, GameObject prefab)
        {
            //
            // setup pool settings for instances
            //
            var settings = prefab.GetComponent<PoolingSettings>();
            if (settings)
            {
                pool.MaxCreateSize = settings.MaxCreateSize;
                pool.MaxPoolSize = settings.MaxPoolSize;
                // SimulateAwakeStart is only set from PoolingSettings; the defaults path leaves it
                // false.
                pool.SimulateAwakeStart = settings.SimulateAwakeStart;
            }
            else
            {
                pool.MaxCreateSize = DefaultMaxCreateSize;
                pool.MaxPoolSize = DefaultMaxPoolSize;
            }
        }

        /// <summary>
        /// Gets/returns the container used for holding inactive instances.
        /// </summary>
        public virtual Transform SleptContainer
        {
            get
            {
                // Created lazily. Keeping the container inactive keeps every child inactive,
                // whatever each child's own active flag says.
                if (_sleptContainer == null)
                {
                    var go = new GameObject("slept");
                    go.transform.SetParent(transform);
                    go.SetActive(false);
                    _sleptContainer = go.transform;
                }
                return _sleptContainer;
            }
        }

        #endregion

        #region Pooled static methods

        /// <summary>
        /// Works on any GameObject; objects the pool does not know are destroyed rather than kept.
        /// </summary>
        public static void Release(GameObject go)
        {
            PooledGameObject.Release(go);
        }

        public static void Release(IPoolableGameObject poolable)
        {
            if (poolable != null)
            {
                PooledGameObject.Release(poolable.gameObject);
            }
        }

        #endregion
    }
}
