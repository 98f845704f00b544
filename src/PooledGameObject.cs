using System;
using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>
    /// The extended MonoBehaviour-based class capable of being pooled
    /// via GameObject pool.
    /// </summary>
    public class PooledGameObject : MonoBehaviour
    {
        /// <summary>
        /// The related prefab pool to unpool into.
        /// </summary>
        internal PrefabPool Pool;

        /// <summary>
        /// Callback to the prefab pool invoked when this instance is destroyed.
        /// </summary>
        internal Action Destroyed;

        /// <summary>
        /// Unique instance ID. Un-enforceable, but allows methods to track
        /// instances.
        /// </summary>
        public uint Uid { get; internal set; }

        /// <summary>
        /// True when object has been awakened by appearing from Pool,
        /// false when object is inactive from sleeping by returning to Pool.
        /// </summary>
        public bool Alive { get; internal set; }

        /// <summary>
        /// The pool that created this object.
        /// </summary>
        public PrefabPool Internal_Pool
        {
            get { return Pool; }
        }

        public void Release()
        {
            // Instances without a pool are destroyed instead, so Release always removes the object
            // from play.
            if (Pool != null)
            {
                Pool.Release(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Lets the owning PrefabPool lower its CreatedCount when Unity destroys the instance, so
        /// the create limit frees up.
        /// </summary>
        private void OnDestroy()
        {
            if (Destroyed != null)
            {
                Destroyed();
            }
        }

        /// <summary>
        /// Destroyed objects and null pass the bool check as false and are skipped.
        /// </summary>
        public static void Release(GameObject go)
        {
            if (go)
            {
                var pooled = go.GetComponent<PooledGameObject>();
                if (pooled)
                {
                    pooled.Release();
                }
                else
                {
                    // Objects without PooledGameObject were not made by a pool, so they are logged
                    // and destroyed.
                    Logger.WarnCh(GameObjectPool.LogCh, "Tried to release GameObject not in pool: ",
                        go.GetHierarchicalPath());
                    Destroy(go);
                }
            }
        }
    }
}
