/*
 * Hooks that a pooled object's root components receive when taken from or returned to the pool.
 */
using UnityEngine;

namespace com.torvinex.utils
{
    public interface IPoolableGameObject
    {
        GameObject gameObject { get; }
        void OnPoolAwake();
        void OnPoolSleep();
    }
}
