// Stand-in for the Unity engine (UnityEngine), which can't run here: objects, components, the
// transform tree and behaviours, with Unity's Instantiate copy and null check of destroyed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        static int lastId;
        int id = ++lastId;
        internal bool destroyed;

        public string name { get; set; }

        public int GetInstanceID() => id;

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction here is immediate and calls no OnDestroy, so the object equals null on the
        /// very next line; Unity calls OnDestroy and finishes a Destroy only after the current
        /// frame's Update.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Component c in go.GetComponentsInChildren<Component>())
                {
                    c.destroyed = c.gameObject.destroyed = true;
                    Engine.components.Remove(c);
                }
            }
            else if (obj is Component component)
            {
                component.destroyed = true;
                Engine.components.Remove(component);
            }
        }

        public static GameObject Instantiate(GameObject original) => Instantiate<GameObject>(original);

        /// <summary>
        /// Copies the whole object with its children and components. References that point inside
        /// the original point at the copy's own part. For a component, the copy's one comes back.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, copies);
            copy.transform.localPosition = source.transform.position;
            copy.transform.localRotation = source.transform.rotation;
            foreach (Object part in copies.Values)
            {
                for (Type type = part.GetType(); part is Component && type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(part);
                        if (value is Object o && copies.TryGetValue(o, out Object mapped))
                            field.SetValue(part, mapped);
                        else if (value is Object[] array)
                        {
                            Array mappedArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                            for (int i = 0; i < array.Length; i++)
                                mappedArray.SetValue(array[i] != null && copies.TryGetValue(array[i], out Object m) ? m : array[i], i);
                            field.SetValue(part, mappedArray);
                        }
                    }
                }
            }
            return (T)copies[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name) { layer = source.layer, isStatic = source.isStatic, active = source.active };
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                // MemberwiseClone copies every field, private unserialized ones included, and
                // leaves lists and other reference fields shared with the original; Unity copies
                // through serialization, so its copies get their own serialized lists and do not
                // keep unserialized values.
                Component part = (Component)c.MemberwiseClone();
                ((Object)part).id = ++lastId;
                part.gameObject = copy;
                // Awake waits for the next Engine.Frame here, while Unity runs Awake on an active
                // copy inside Instantiate itself.
                if (part is MonoBehaviour behaviour)
                    behaviour.seen = false;
                copy.Add(part);
                copies[c] = part;
            }
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, copies).transform.Attach(copy.transform);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool active { get; internal set; } = true;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            if (component is Transform t)
            {
                components[0] = transform = t;
                return component;
            }
            Add(component);
            return component;
        }

        internal void Add(Component component)
        {
            components.Add(component);
            Engine.components.Add(component);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found)
                    return found;
            return default;
        }

        /// <summary>
        /// Inactive children are searched here and by GetComponentsInChildren, while Unity's calls
        /// without includeInactive skip inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        /// <summary>Its own components first, then its children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (c is T t)
                    found.Add(t);
            foreach (Transform child in transform.children)
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    /// <summary>A place in the tree: its pose is kept relative to its parent. Nothing is scaled.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;

        /// <summary>Turns in its own space.</summary>
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

        /// <summary>Moves under a new parent and keeps its place in the world.</summary>
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Attach(newParent);
            position = worldPosition;
            rotation = worldRotation;
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// StartCoroutine returns nothing here and starts on an inactive object too, where Unity
    /// returns a Coroutine and refuses to start one on an inactive object.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool seen;

        /// <summary>Runs the routine at once up to its first yield; the engine resumes it later.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(new Engine.Routine { owner = this, steps = routine });
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
