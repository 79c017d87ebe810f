// Stand-in for the Unity engine's object model (UnityEngine.dll): Object, GameObject, Component,
// Transform, Behaviour, MonoBehaviour, ScriptableObject and Resources. Written from the calls that
// TiktokCraft makes; a destroyed object compares equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;

        public Object() => Live.Add(this);

        public virtual string name { get; set; } = "";

        public static implicit operator bool(Object obj) => Alive(obj) != null;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        private static Object Alive(Object obj) => obj is null || obj._destroyed ? null : obj;

        public static void Destroy(Object obj)
        {
            if (!obj) return;
            // The object counts as destroyed at once, while Unity's Destroy waits until the end of
            // the current frame.
            obj._destroyed = true;
            Live.Remove(obj);
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() { }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Live.OfType<T>().Where(obj => obj switch
            {
                Component component => component.gameObject.activeInHierarchy,
                GameObject gameObject => gameObject.activeInHierarchy,
                _ => true
            }).ToArray();

        /// <summary>Copies the root's components onto a new GameObject; children are not copied.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            // The rotation argument is ignored, so the clone keeps the original's facing, while
            // Unity applies the given rotation.
            copy.transform.forward = original.transform.forward;
            foreach (var component in original.components.Where(component => !(component is Transform)))
            {
                // This is a shallow copy, so reference fields still point at the original's
                // objects, and no Awake is sent to cloned behaviours, while Unity copies
                // serialized fields and calls Awake on the clones.
                var clone = (Component)component.MemberwiseClone();
                Live.Add(clone);
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }
    }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        /// <summary>Every live object of the type, in the scene or not.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// This only sets the flag and sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) EngineLoop.Send(behaviour, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => Down(false).OfType<T>().FirstOrDefault();
        public Component GetComponentInChildren(Type type) => Down(false).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Down(includeInactive).OfType<T>().ToArray();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Up(includeInactive).OfType<T>().ToArray();

        private IEnumerable<Component> Down(bool includeInactive) =>
            (includeInactive || activeInHierarchy ? components : Enumerable.Empty<Component>())
                .Concat(transform.children.SelectMany(child => child.gameObject.Down(includeInactive)));

        private IEnumerable<Component> Up(bool includeInactive) =>
            (includeInactive || activeInHierarchy ? components : Enumerable.Empty<Component>())
                .Concat(transform.parent == null ? Enumerable.Empty<Component>() : transform.parent.gameObject.Up(includeInactive));

        internal override void OnDestroyed()
        {
            foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
            foreach (var component in components.ToArray()) Destroy(component);
            transform.parent = null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void OnDestroyed() => gameObject.components.Remove(this);
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Position is stored as given and does not follow the parent, whereas in Unity a child
        /// moves with its parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = Vector3.forward;
        /// <summary>
        /// Derived from forward alone: a forward of (0,0,1) gives (1,0,0), and a straight-up
        /// forward gives zero, while Unity's right comes from the full rotation.
        /// </summary>
        public Vector3 right => Vector3.Cross(Vector3.up, forward).normalized;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            EngineLoop.Coroutines.Add(coroutine);
            coroutine.Tick();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => EngineLoop.Coroutines.Remove(routine);

        internal override void OnDestroyed()
        {
            EngineLoop.Send(this, "OnDestroy");
            EngineLoop.Coroutines.RemoveAll(coroutine => coroutine.Owner == this);
            base.OnDestroyed();
        }
    }
}
