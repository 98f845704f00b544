using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>
    /// Logging by channel, through the engine's log.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Logs one warning: the channel in brackets, then the parts joined.
        /// </summary>
        public static void WarnCh(string channel, params object[] message)
        {
            Debug.LogWarning("[" + channel + "] " + string.Concat(message));
        }
    }
}
