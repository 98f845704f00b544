/*
 * Keeps the sleeping instances of one prefab in a FIFO queue, reusing them in TryGet and
 * instantiating new ones only when the queue is empty and the create limit allows. GameObjectPool
 * makes one per prefab instance id, copies the limits into it and forwards TryGet and PrePool.
 * PooledGameObject.Release sends instances back to Release, which either queues them or destroys
 * them when the pool is full. Each instance's OnDestroy calls OnInstanceDestroyed, so CreatedCount
 * tracks instances that still exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>
    /// The an instance pool per prefab. We use the instance Id of the
    /// prefab to lookup its pool.
    /// </summary>
    public class PrefabPool
    {
        /// <summary>
        /// The instanceId of the prefab.
        /// </summary>
        public readonly int PrefabId;

        /// <summary>
        /// The parent GameObject pool responsible for creating this pool.
        /// </summary>
        public readonly GameObjectPool Parent;

        /// <summary>
        /// Sets the maximum amount of instances to create with Instantiate.
        /// </summary>
        public int MaxCreateSize;

        /// <summary>
        /// The maximum number of instances held in the pool.
        /// </summary>
        public int MaxPoolSize;

        /// <summary>
        /// True to simulate Awake/Start method calls on the item.
        /// </summary>
        public bool SimulateAwakeStart;

        /// <summary>
        /// True when this instance has components that implement IPoolableGameObject.
        /// </summary>
        public bool HasPoolInterface;

        /// <summary>
        /// FIFO of inactive instances; entries destroyed while asleep are discarded on dequeue.
        /// </summary>
        private readonly Queue<PooledGameObject> asleepPool = new Queue<PooledGameObject>();
        /// <summary>
        /// Static, so Uids count up across every PrefabPool rather than per prefab.
        /// </summary>
        private static uint _prevUid = 0;

        public PrefabPool(int instanceId, GameObjectPool parentPool)
        {
            this.PrefabId = instanceId;
            this.Parent = parentPool;
        }

        /// <summary>
        /// The total number of instances created in this pool.
        /// </summary>
        public int CreatedCount { get; private set; }

        /// <summary>
        /// The total number of instances sleping in this pool.
        /// </summary>
        public int AsleepCount { get { return asleepPool.Count; } }

        #region Instance Management

        internal PooledGameObject TryGet(GameObject prefab, Transform instanceParent,
            Vector3 worldPos, Quaternion worldRotation, bool worldPositionStays)
        {
            // GameObjectPool is a Unity object, so this comparison is also true once it has been
            // destroyed.
            if (Parent == null)
            {
                throw new System.Exception("Game Object Pool already destroyed");
            }

            // Guards against asking this pool for a different prefab, which would mix its
            // instances into this queue.
            if (this.PrefabId != prefab.GetInstanceID())
            {
                throw new System.Exception("Instance ids do not match: " + PrefabId + " vs " +
                    prefab.GetInstanceID() + " to TryGet " + prefab);
            }

            // Without an explicit parent, a reused instance is moved out of the inactive slept
            // container under the pool's own transform.
            if (!instanceParent && Parent.ReparentInPool)
            {
                instanceParent = Parent.transform;
            }

            var newInstance = DequeueFromPool();
            if (newInstance)
            {
                var transform = newInstance.transform;
                if (transform.parent != instanceParent)
                {
                    transform.SetParent(instanceParent, worldPositionStays);
                }

                // The world pose is written after reparenting, so worldPositionStays only affects
                // the resulting scale.
                transform.position = worldPos;
                transform.rotation = worldRotation;

                // simulate the Start/Awake call
                newInstance.gameObject.SetActive(true);
                // Unity does not rerun Awake and Start on reactivation, so these messages are
                // broadcast after the object is active.
                if (SimulateAwakeStart)
                {
                    newInstance.BroadcastMessage("Awake", SendMessageOptions.DontRequireReceiver);
                    newInstance.BroadcastMessage("Start", SendMessageOptions.DontRequireReceiver);
                }

                // Only reused instances fire InstanceReused; new ones fire InstanceCreated inside
                // Create.
                Parent.InstanceReused.Dispatch(newInstance);
            }
            else if (MaxCreateSize <= 0 || CreatedCount < MaxCreateSize)
            {
                // A MaxCreateSize of zero or less means unlimited; with a limit of 3 and 3 live
                // instances, nothing is created and null is returned.
                newInstance = Create(prefab, worldPos, worldRotation, instanceParent);
                if (newInstance)
                {
                    // An instance copies the prefab's active state, so it is activated explicitly.
                    newInstance.gameObject.SetActive(true);
                }
            }

            if (newInstance)
            {
                // Runs for both reused and new instances, giving each a fresh Uid.
                OnObjectAwake(newInstance);
            }

            return newInstance;
        }

        /// <summary>
        /// Creates count instances and puts them to sleep right away, ignoring MaxCreateSize and
        /// MaxPoolSize; a count of zero or less creates nothing.
        /// </summary>
        public void PrePool(GameObject prefab, int count)
        {
            if (Parent == null)
            {
                throw new System.Exception("Game Object Pool already destroyed");
            }

            if (this.PrefabId != prefab.GetInstanceID())
            {
                throw new System.Exception("Instance ids do not match: " + PrefabId + " vs " +
                    prefab.GetInstanceID() + " to PrePool " + prefab);
            }

            while (count > 0)
            {
                --count;

                var obj = Create(prefab, Vector3.zero, Quaternion.identity,
                    Parent.ReparentInPool ? Parent.SleptContainer : null);

                if (obj)
                {
                    // OnObjectSleep is not called here, so pre-pooled instances get no OnPoolSleep
                    // and keep Alive false.
                    EnqueueToPool(obj);
                }
            }
        }

        private PooledGameObject Create(GameObject prefab, Vector3 worldPos, Quaternion worldRotation, Transform parent)
        {
            GameObject go = (GameObject)GameObject.Instantiate(prefab, worldPos, worldRotation, parent);

            // Remove 'PoolingSettings' to signify pooling has been setup.
            var poolSettings = go.GetComponent<PoolingSettings>();
            // Removing PoolingSettings from the copy marks it as set up; Destroy takes effect at
            // the end of the frame.
            if (poolSettings != null)
            {
                GameObject.Destroy(poolSettings);
            }

            var poolableObject = go.AddMissingComponent<PooledGameObject>();
            poolableObject.Pool = this;
            // Decrements CreatedCount when the instance is destroyed, freeing a create slot.
            poolableObject.Destroyed = this.OnInstanceDestroyed;
            // Counts existing instances, both awake and asleep.
            ++CreatedCount;

            // Dispatched before TryGet activates the object, and also for pre-pooled instances.
            Parent.InstanceCreated.Dispatch(poolableObject);

            return poolableObject;
        }

        private PooledGameObject DequeueFromPool()
        {
            // Unity's bool conversion is false for destroyed objects, so those entries are dropped
            // until a live one or an empty queue is reached.
            while (asleepPool.Count > 0)
            {
                var obj = asleepPool.Dequeue();
                if (obj)
                {
                    return obj;
                }
            }
            return null;
        }

        private void EnqueueToPool(PooledGameObject obj)
        {
            if (Parent.ReparentInPool)
            {
                var objT = obj.transform;
                if (objT.parent != Parent.SleptContainer)
                {
                    objT.SetParent(Parent.SleptContainer);
                }
            }

            obj.gameObject.SetActive(false);
            Parent.InstanceSlept.Dispatch(obj);

            // Queued only if the object still exists after the InstanceSlept listeners have run.
            if (obj)
            {
                asleepPool.Enqueue(obj);
            }
        }

        /// <summary>
        /// With MaxPoolSize 2 and AsleepCount 2, a released object is destroyed instead of queued,
        /// and its OnDestroy then lowers CreatedCount.
        /// </summary>
        public void Release(PooledGameObject obj)
        {
            if (obj)
            {
                // Once the owning GameObjectPool is gone, released instances are simply destroyed.
                if (Parent == null)
                {
                    GameObject.Destroy(obj.gameObject);
                }
                else
                {
                    // Ignores a second release of an already sleeping instance, so it cannot be
                    // queued twice or slept again.
                    if (!asleepPool.Contains(obj))
                    {
                        // Hooks run before deactivation, while the object is still active, and may
                        // destroy it.
                        OnObjectSleep(obj);

                        // we verif that the resource hasnt been destroyed due to a forced
                        // release of resources before being released.
                        if (!obj) return;

                        // A MaxPoolSize of zero or less means unlimited.
                        if (MaxPoolSize <= 0 || AsleepCount < MaxPoolSize)
                        {
                            EnqueueToPool(obj);
                        }
                        else
                        {
                            GameObject.Destroy(obj.gameObject);
                        }
                    }
                }
            }
        }

        private void OnInstanceDestroyed()
        {
            --CreatedCount;
        }

        #endregion

        #region Object Pool Interface

        /// <summary>
        /// Hooks are only called on components of the instance's root object, and only when
        /// HasPoolInterface was set from the prefab's root or by TryGetParticle.
        /// </summary>
        private void OnObjectAwake(PooledGameObject obj)
        {
            obj.Alive = true;
            obj.Uid = GetNextUid();
            if (HasPoolInterface)
            {
                // Lists are reused from a static queue to avoid allocating per call, and each is
                // returned cleared.
                var list = GetTempList(); // grab list from cache
                obj.GetComponents<IPoolableGameObject>(list);
                for (int i = 0, n = list.Count; i < n; ++i)
                {
                    list[i].OnPoolAwake();
                }
                ReturnTempList(list);
            }
        }

        private void OnObjectSleep(PooledGameObject obj)
        {
            obj.Alive = false;

            if (HasPoolInterface)
            {
                var list = GetTempList(); // grab list from cache
                obj.GetComponents<IPoolableGameObject>(list);
                for (int i = 0, n = list.Count; i < n; ++i)
                {
                    list[i].OnPoolSleep();
                }
                ReturnTempList(list);
            }
        }

        /// <summary>
        /// Shared by all pools; a hook that triggers another awake or sleep dequeues or allocates a
        /// separate list, so the outer list is not overwritten.
        /// </summary>
        private static Queue<List<IPoolableGameObject>> _temp_IPoolableGameObjects = new Queue<List<IPoolableGameObject>>();
        private static List<IPoolableGameObject> GetTempList()
        {
            if (_temp_IPoolableGameObjects.Count > 0)
                return _temp_IPoolableGameObjects.Dequeue();
            return new List<IPoolableGameObject>();
        }

        private static void ReturnTempList(List<IPoolableGameObject> listToReturn)
        {
            listToReturn.Clear();
            _temp_IPoolableGameObjects.Enqueue(listToReturn);
        }

        private static uint GetNextUid()
        {
            // Pre-increment, so the first Uid handed out is 1.
            return ++_prevUid;
        }

        #endregion
    }

}
