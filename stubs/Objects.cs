// Stand-in for the game engine's object model (UnityEngine): objects that compare equal to null
// once destroyed, game objects with components, the transform hierarchy, behaviours and the
// copying Instantiate. The lifecycle calls themselves are made by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public enum Space { World, Self }

    public class Object
    {
        public string name { get; set; }

        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Unity's Equals compares the way == does, so there a destroyed object equals null. Here
        /// Equals is plain reference identity, so destroyedObj.Equals(null) is false.
        /// </summary>
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) EngineHost.toDestroy.Add(obj);
        }

        /// <summary>
        /// Unity also accepts a component and applies this to its GameObject, while here a
        /// component throws InvalidCastException. Here a child marks its root to be kept, whereas
        /// Unity only honours root objects and warns for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            ((GameObject)obj).transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Copy(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, parent, false);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Copy(original, null, true, position, rotation);
        }

        static T Copy<T>(T original, Transform parent, bool place, Vector3 position = default, Quaternion rotation = default) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var clone = (Object)original.MemberwiseClone();
                clone.destroyed = false;
                return (T)clone;
            }

            var map = new Dictionary<Object, Object>();
            var sources = source.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
            EngineHost.deferAwake++;
            foreach (var s in sources)
            {
                var copy = new GameObject(s == source ? s.name + "(Clone)" : s.name) { layer = s.layer, activeSelfField = s.activeSelfField };
                map[s] = copy;
                map[s.transform] = copy.transform;
                foreach (var c in s.components.Where(c => !(c is Transform)))
                {
                    var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.Attach(cc);
                    map[c] = cc;
                }
            }
            foreach (var s in sources)
            {
                var copy = (GameObject)map[s];
                Transform t = copy.transform, st = s.transform;
                t.SetParent(s == source ? parent : (Transform)map[st.parent], false);
                t.localPosition = st.localPosition;
                t.localRotation = st.localRotation;
                t.localScale = st.localScale;
                foreach (var c in s.components.Where(c => !(c is Transform)))
                    CopyFields(c, map[c], map);
            }
            var root = (GameObject)map[source];
            if (place)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            EngineHost.deferAwake--;
            EngineHost.AwakeAll(root);
            return (T)map[original];
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))) || f.IsDefined(typeof(SerializeField));
                    if (serialized) f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Unity copies fields that hold [Serializable] plain class instances by value, so the
            // clone gets its own instance. Here such a reference is shared between the original
            // and the clone.
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool prefab;
        internal bool keep;

        public int layer { get; set; }
        public Transform transform { get; }

        /// <summary>
        /// Unity names a GameObject made without a name "New Game Object".
        /// </summary>
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            EngineHost.objects.Add(this);
        }

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelfField = value;
            if (value) EngineHost.AwakeAll(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            // Unity's Component.name reads and writes the GameObject's name. Here the name is
            // copied once, so renaming either one later leaves the other unchanged.
            c.name = name;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            EngineHost.AwakeAll(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, result);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        /// <summary>
        /// In Unity, setting enabled also calls OnEnable or OnDisable. Here it only stores the
        /// flag.
        /// </summary>
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get; private set; }

        public Transform root => parent == null ? this : parent.root;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent != null) p = parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            // Unity also keeps world scale, adjusting localScale to suit the new parent. Here
            // localScale is left unchanged, so moving from an unscaled parent to one scaled by 2
            // doubles lossyScale.
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public void Rotate(float x, float y, float z) => Rotate(x, y, z, Space.Self);

        public void Rotate(float x, float y, float z, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.Euler(x, y, z);
            else rotation = Quaternion.Euler(x, y, z) * rotation;
        }

        public void LookAt(Vector3 target)
        {
            Vector3 dir = target - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir);
        }
    }
}
