using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>
    /// This script customizes the pooling settings for the specified
    /// prefab. Attach to the prefab to customize GameObject pool usage.
    /// </summary>
    public class PoolingSettings : MonoBehaviour
    {
        #region Settings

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
        #endregion
    }
}
