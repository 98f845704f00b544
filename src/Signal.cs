using System;
using System.Collections.Generic;

namespace com.torvinex.utils
{
    /// <summary>
    /// An event that callers listen to; Dispatch calls each listener in the order added.
    /// </summary>
    public class Signal<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        /// <summary>
        /// Adds a listener, called on every Dispatch.
        /// </summary>
        public void AddListener(Action<T> listener)
        {
            listeners.Add(listener);
        }

        /// <summary>
        /// Removes a listener added before.
        /// </summary>
        public void RemoveListener(Action<T> listener)
        {
            listeners.Remove(listener);
        }

        /// <summary>
        /// Calls each listener with the value, in the order added.
        /// </summary>
        public void Dispatch(T value)
        {
            // A copy, so a listener may add or remove listeners while it runs.
            foreach (var listener in listeners.ToArray())
            {
                listener(value);
            }
        }
    }
}
