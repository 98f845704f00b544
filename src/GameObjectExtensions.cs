using UnityEngine;

namespace com.torvinex.utils
{
    /// <summary>
    /// Extension methods for GameObject.
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// The names from the scene root down to the object, joined with '/'.
        /// </summary>
        public static string GetHierarchicalPath(this GameObject go)
        {
            var path = go.name;
            for (var t = go.transform.parent; t != null; t = t.parent)
            {
                path = t.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// The object's T where it has one, else a new one added.
        /// </summary>
        public static T AddMissingComponent<T>(this GameObject go) where T : Component
        {
            var component = go.GetComponent<T>();
            if (component == null)
            {
                component = go.AddComponent<T>();
            }
            return component;
        }
    }
}
