// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// ScriptableObject, coroutines and the attributes the game's fields carry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";
        internal bool destroyed;

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Prefabs.Clone(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Prefabs.Clone(original, t => { t.position = position; t.rotation = rotation; });
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) Engine.DestroyObject(go);
            else if (obj is Component component) component.gameObject.RemoveComponent(component);
            else if (obj != null) obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        internal bool isPrefab;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
            Engine.AddRoot(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        internal bool InScene => !destroyed && !transform.root.gameObject.isPrefab;
        internal IReadOnlyList<Component> Components => components;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.Attach(this);
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        internal void AddExisting(Component component) => components.Add(component);

        internal void RemoveComponent(Component component)
        {
            components.Remove(component);
            component.destroyed = true;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.Children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>This object's components of type T and those of all its descendants, active or not.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            return components.OfType<T>().Concat(transform.Children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public bool CompareTag(string tagName) => tag == tagName;

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (value) Engine.Activated(this);
        }

        /// <summary>Calls the method of that name, public or not, on every component of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in components.ToList()) Engine.Invoke(component, methodName, value);
        }

        public static GameObject Find(string name)
        {
            return Engine.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        /// <summary>Host hook: makes this object and its children a prefab, kept out of the scene.</summary>
        public GameObject AsPrefab()
        {
            isPrefab = true;
            Engine.RemoveRoot(this);
            return this;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        internal void Attach(GameObject owner)
        {
            gameObject = owner;
            name = owner.name;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string tagName) => gameObject.CompareTag(tagName);
        internal virtual void Tick(float deltaTime) { }
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine.Done = true;
            coroutines.Remove(coroutine);
        }

        public void StopAllCoroutines()
        {
            coroutines.ForEach(c => c.Done = true);
            coroutines.Clear();
        }
    }

    /// <summary>
    /// Position and rotation are kept local to the parent; world values are worked out through
    /// the parent chain. Scale is kept but does not enter the position chain.
    /// </summary>
    public sealed class Transform : Component
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal IReadOnlyList<Transform> Children => children;
        internal void RemoveChild(Transform child) => children.Remove(child);

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                if (parentTransform != null) parentTransform.children.Remove(this);
                else Engine.RemoveRoot(gameObject);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                else Engine.AddRoot(gameObject);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 right => rotation * Vector3.right;

        /// <summary>Rotates about the object's own axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private float resumeAt;
        private Coroutine waitingFor;

        internal Coroutine(IEnumerator routine) { stack.Push(routine); }

        internal bool Done { get; set; }

        internal void Step()
        {
            if (Done || Time.unscaledTime < resumeAt || (waitingFor != null && !waitingFor.Done)) return;
            waitingFor = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }

                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSecondsRealtime wait:
                        resumeAt = Time.unscaledTime + wait.Seconds;
                        return;
                    case Coroutine other:
                        waitingFor = other;
                        return;
                    default:
                        return;
                }
            }
            Done = true;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time) { Seconds = time; }
        internal float Seconds { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    /// <summary>
    /// Instantiate: clones an object with its children and components. Public and [SerializeField]
    /// fields are copied, as Unity's serializer does (the stand-in's own components copy all their
    /// fields); references that point inside the original are pointed at the clones.
    /// </summary>
    internal static class Prefabs
    {
        internal static T Clone<T>(T original, Action<Transform> place) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("Instantiate needs a GameObject or a Component");

            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            place?.Invoke(copy.transform);
            foreach (Component component in map.Values.OfType<Component>()) Engine.ComponentAdded(component);
            return (T)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null) copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;

            foreach (Component component in source.Components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)Activator.CreateInstance(component.GetType());
                clone.Attach(copy);
                copy.AddExisting(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.Children.ToList()) CopyHierarchy(child.gameObject, copy.transform, map);
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engineType && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
            if (from is Behaviour behaviour) ((Behaviour)to).enabled = behaviour.enabled;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj && map.TryGetValue(obj, out Object mapped)) return mapped;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }
    }
}
