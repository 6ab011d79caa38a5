// Stand-in for the Unity engine (not Unity's code): objects, game objects, components and
// transforms. A destroyed object compares equal to null, as the game expects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int NextId;
        internal int Id = ++NextId;
        internal bool Destroyed;
        string Name = "";

        public virtual string name { get => Name; set => Name = value; }
        public int GetInstanceID() => Id;

        static bool Same(Object a, Object b)
        {
            bool aNull = a is null, bNull = b is null;
            if (aNull && bNull) return true;
            if (bNull) return a.Destroyed;
            if (aNull) return b.Destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) => Same(a, b);
        public static bool operator !=(Object a, Object b) => !Same(a, b);
        public static implicit operator bool(Object o) => !Same(o, null);
        public override bool Equals(object o) => (o is null || o is Object) && Same(this, o as Object);
        public override int GetHashCode() => Id;
        public override string ToString() => name;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object o)
        {
            if (!Same(o, null)) Runtime.DestroyQueue.Add(o);
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else
                go.KeptOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Runtime.Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Runtime.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Runtime.Instantiate(original, parent, false, default, default);

        /// <summary>Every T on an active object.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Runtime.Live)
                if (go.ActiveInHierarchy) foreach (var c in go.Components) if (c is T t) found.Add(t);
            return found.ToArray();
        }

        /// <summary>The copy Instantiate makes of an asset (material, mesh, texture).</summary>
        internal virtual Object CopyAsset() { var copy = (Object)MemberwiseClone(); copy.Id = ++NextId; return copy; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool IsPrefab, KeptOnLoad, ActiveInHierarchy;
        bool ActiveSelf = true;

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => ActiveSelf;
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Runtime.PrefabDepth > 0)
        {
            if (!IsPrefab) Runtime.Live.Add(this);
            ActiveInHierarchy = !IsPrefab;
        }
        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            IsPrefab = prefab;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Components.Add(c);
            if (ActiveInHierarchy) Runtime.Activate(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in Components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in Components) if (c is T t) found.Add(t);
            return found.ToArray();
        }

        /// <summary>This object's components first, then those of its active descendants.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found, true);
            return found.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> found, bool self)
        {
            if (!self && !go.activeSelf) return;
            foreach (var c in go.Components) if (c is T t) found.Add(t);
            foreach (var child in go.transform.Children) Collect(child.gameObject, found, false);
        }

        public void SetActive(bool value)
        {
            if (ActiveSelf == value) return;
            ActiveSelf = value;
            Runtime.Refresh(this);
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null);
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in Components.ToArray())
                if (c is MonoBehaviour b) Runtime.Call(b, methodName, value == null ? Array.Empty<object>() : new[] { value });
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        bool Enabled = true;
        public bool enabled
        {
            get => Enabled;
            set { if (Enabled == value) return; Enabled = value; if (gameObject.ActiveInHierarchy) Runtime.EnabledChanged(this); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool Awoken, Started;
        internal readonly List<Coroutine> Routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => Runtime.StartCoroutine(this, (IEnumerator)Runtime.Call(this, methodName, Array.Empty<object>()), methodName);
        public void StopCoroutine(string methodName) { foreach (var c in Routines.ToArray()) if (c.Name == methodName) Runtime.Stop(c); }
        public void StopAllCoroutines() { foreach (var c in Routines.ToArray()) Runtime.Stop(c); }
        public void Invoke(string methodName, float time) => Runtime.StartCoroutine(this, Runtime.Invoking(this, methodName, time), null);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform Parent;
        internal readonly List<Transform> Children = new List<Transform>();
        Vector3 LocalPosition;
        Quaternion LocalRotation = Quaternion.identity;
        Vector3 LocalScale = Vector3.one;

        public Vector3 localPosition { get => LocalPosition; set => LocalPosition = value; }
        public Quaternion localRotation { get => LocalRotation; set => LocalRotation = value; }
        public Vector3 localScale { get => LocalScale; set => LocalScale = value; }
        public Transform parent { get => Parent; set => SetParent(value); }
        public int childCount => Children.Count;

        public Vector3 position
        {
            get => Parent == null ? LocalPosition : Parent.TransformPoint(LocalPosition);
            set => LocalPosition = Parent == null ? value : Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => Parent == null ? LocalRotation : Parent.rotation * LocalRotation;
            set => LocalRotation = Parent == null ? value : Quaternion.Inverse(Parent.rotation) * value;
        }
        /// <summary>
        /// Internal here; Unity's Transform.lossyScale is public.
        /// </summary>
        internal Vector3 lossyScale => Parent == null ? LocalScale : Vector3.Scale(Parent.lossyScale, LocalScale);
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = LocalPosition + LocalRotation * Vector3.Scale(LocalScale, point);
            return Parent == null ? p : Parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = Quaternion.Inverse(LocalRotation) * ((Parent == null ? point : Parent.InverseTransformPoint(point)) - LocalPosition);
            return new Vector3(Divide(p.x, LocalScale.x), Divide(p.y, LocalScale.y), Divide(p.z, LocalScale.z));
        }
        static float Divide(float a, float b) => b == 0 ? 0 : a / b;

        /// <summary>Moves in the object's own space.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // Only parenting to itself is refused; parenting to one of its own descendants goes
            // through and leaves a loop in the hierarchy, whereas Unity refuses any parent that
            // would create a cycle.
            if (ReferenceEquals(newParent, this) || ReferenceEquals(Parent, newParent)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Parent?.Children.Remove(this);
            Parent = newParent;
            Parent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = Parent == null ? Vector3.one : Parent.lossyScale;
                LocalScale = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
            }
            Runtime.Refresh(gameObject);
        }

        public void DetachChildren() { foreach (var child in Children.ToArray()) child.SetParent(null); }

        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();
    }

    /// <summary>
    /// The bounds are dropped, unlike Unity's RangeAttribute, which keeps them in its min and max
    /// fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// The required type is dropped and AddComponent never reads this attribute, so nothing extra
    /// is added, unlike Unity, which adds the required component alongside.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
