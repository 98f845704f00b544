// A plain stand-in for the Unity engine, the host of this project's code: only the members that
// this project's code, its example and its tests call, written from those callers. No engine runs
// here: there is no frame loop, scene file, renderer or particle simulation. A frame is played by
// BroadcastMessage("LateUpdate", SendMessageOptions.DontRequireReceiver) on a scene root.
// Destroy is immediate here; the engine defers it to the end of the frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object counts as null under ==, != and the bool
    /// check.
    /// </summary>
    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;
        private bool _destroyed;

        /// <summary>
        /// The object's name.
        /// </summary>
        public virtual string name { get; set; }

        /// <summary>
        /// An id unique to this object.
        /// </summary>
        public int GetInstanceID()
        {
            return _id;
        }

        public override string ToString()
        {
            return name;
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return _id;
        }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj._destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
            {
                return !a && !b;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Destroys the object at once: a GameObject goes with its children and components, and a
        /// component leaves its GameObject. Destroying twice does nothing.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                obj._destroyed = true;
                obj.OnDestroyed();
            }
        }

        internal virtual void OnDestroyed()
        {
        }

        /// <summary>
        /// Copies a GameObject with its children and components, named name + "(Clone)", at the
        /// world pose given, under the parent given.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copy = GameObject.Copy((GameObject)original, original.name + "(Clone)");
            var t = copy.transform;
            t.Link(parent);
            t.position = position;
            t.rotation = rotation;
            t.Wake();
            return copy;
        }
    }

    /// <summary>
    /// An object in the scene: a Transform and a list of components.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
        }

        /// <summary>
        /// The object's place in the hierarchy and its pose.
        /// </summary>
        public Transform transform { get; private set; }

        /// <summary>
        /// The object's own active flag.
        /// </summary>
        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        /// <summary>
        /// True when the object and all its parents are active.
        /// </summary>
        public bool activeInHierarchy
        {
            get
            {
                var parent = transform.parent;
                return _activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// Sets the active flag; components that now first stand active get Awake.
        /// </summary>
        public void SetActive(bool value)
        {
            _activeSelf = value;
            transform.Wake();
        }

        /// <summary>
        /// The first component that is a T, or null.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Adds a new T; it gets Awake at once when the object is active in the hierarchy.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var c = Attach((T)Activator.CreateInstance(typeof(T)));
            if (activeInHierarchy)
            {
                c.Awaken();
            }
            return c;
        }

        private T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>
        /// Copies the object, its components' public, non-readonly instance fields and its
        /// children, keeping activeSelf and local poses. Nothing is woken here.
        /// </summary>
        internal static GameObject Copy(GameObject original, string name)
        {
            var copy = new GameObject(name);
            copy._activeSelf = original._activeSelf;
            foreach (var c in original.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var clone = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
                foreach (var field in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!field.IsInitOnly)
                    {
                        field.SetValue(clone, field.GetValue(c));
                    }
                }
            }
            foreach (var child in original.transform.children)
            {
                var t = Copy(child.gameObject, child.name).transform;
                t.Link(copy.transform);
                t.localPosition = child.localPosition;
                t.localRotation = child.localRotation;
            }
            return copy;
        }

        internal override void OnDestroyed()
        {
            foreach (var child in transform.children.ToArray())
            {
                Destroy(child.gameObject);
            }
            foreach (var c in components.ToArray())
            {
                Destroy(c);
            }
            transform.Link(null);
        }
    }

    /// <summary>
    /// A part of a GameObject.
    /// </summary>
    public class Component : Object
    {
        /// <summary>
        /// The GameObject this component stands on.
        /// </summary>
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// The Transform of the GameObject.
        /// </summary>
        public Transform transform
        {
            get { return gameObject.transform; }
        }

        /// <summary>
        /// The GameObject's name.
        /// </summary>
        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        /// <summary>
        /// The GameObject's first component that is a T, or null.
        /// </summary>
        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Fills results with the GameObject's components that are a T.
        /// </summary>
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in gameObject.components)
            {
                if (c is T)
                {
                    results.Add((T)(object)c);
                }
            }
        }

        /// <summary>
        /// The components that are a T on the GameObject and all its children.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var results = new List<T>();
            foreach (var t in transform.Tree(new List<Transform>()))
            {
                foreach (var c in t.gameObject.components)
                {
                    if (c is T)
                    {
                        results.Add((T)(object)c);
                    }
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// Calls the parameterless method of that name, public or not, on every MonoBehaviour of
        /// the GameObject and its children that is active in the hierarchy. They are collected
        /// first, since a call may move or release objects.
        /// </summary>
        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            var receivers = new List<MonoBehaviour>();
            foreach (var t in transform.Tree(new List<Transform>()))
            {
                if (t.gameObject.activeInHierarchy)
                {
                    foreach (var c in t.gameObject.components)
                    {
                        if (c is MonoBehaviour)
                        {
                            receivers.Add((MonoBehaviour)c);
                        }
                    }
                }
            }
            foreach (var receiver in receivers)
            {
                if (receiver)
                {
                    receiver.Send(methodName);
                }
            }
        }

        internal virtual void Awaken()
        {
        }

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
        }
    }

    /// <summary>
    /// A script component. The engine messages Awake and OnDestroy are found by name.
    /// </summary>
    public class MonoBehaviour : Component
    {
        private bool _awoken;

        /// <summary>
        /// Awake, once, when the component first stands on an object active in the hierarchy.
        /// </summary>
        internal override void Awaken()
        {
            if (!_awoken)
            {
                _awoken = true;
                Send("Awake");
            }
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            Send("OnDestroy");
        }

        /// <summary>
        /// Calls the parameterless method of that name, public or not, where the script has one.
        /// </summary>
        internal void Send(string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.DeclaredOnly;
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The place of a GameObject in the hierarchy, and its pose. Local values are kept; world
    /// values are worked out through the parents (no scale).
    /// </summary>
    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;

        /// <summary>
        /// The parent, or null at a scene root.
        /// </summary>
        public Transform parent { get; private set; }

        /// <summary>
        /// The world position.
        /// </summary>
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                }
                else
                {
                    var p = parent.position;
                    localPosition = parent.rotation.Inverse() * new Vector3(value.x - p.x, value.y - p.y, value.z - p.z);
                }
            }
        }

        /// <summary>
        /// The world rotation.
        /// </summary>
        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : parent.rotation.Inverse() * value; }
        }

        /// <summary>
        /// The local point in world space.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * point;
        }

        /// <summary>
        /// Moves under the parent, keeping the world pose.
        /// </summary>
        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// Moves under the parent, keeping the world pose, or else the local one.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            Link(parent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            Wake();
        }

        internal void Link(Transform newParent)
        {
            if (!ReferenceEquals(parent, null))
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (!ReferenceEquals(newParent, null))
            {
                newParent.children.Add(this);
            }
        }

        /// <summary>
        /// Sends Awake to the components below that now first stand active in the hierarchy.
        /// </summary>
        internal void Wake()
        {
            if (gameObject.activeInHierarchy)
            {
                foreach (var c in gameObject.components.ToArray())
                {
                    c.Awaken();
                }
                foreach (var child in children.ToArray())
                {
                    child.Wake();
                }
            }
        }

        internal List<Transform> Tree(List<Transform> into)
        {
            into.Add(this);
            foreach (var child in children)
            {
                child.Tree(into);
            }
            return into;
        }
    }

    /// <summary>
    /// A particle system, as a plain flag: Play starts it, Stop ends it, and it is alive while
    /// playing. No particles are simulated; withChildren is not read.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// True between Play and Stop.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play(bool withChildren)
        {
            isPlaying = true;
        }

        public void Stop(bool withChildren)
        {
            isPlaying = false;
        }

        public bool IsAlive(bool withChildren)
        {
            return isPlaying;
        }
    }

    /// <summary>
    /// The engine's log.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Writes the message as one line to standard error.
        /// </summary>
        public static void LogWarning(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// Names a script's place in the editor's component menu; "" hides it. No editor runs here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    /// <summary>
    /// Options for BroadcastMessage.
    /// </summary>
    public enum SendMessageOptions
    {
        DontRequireReceiver
    }
}
