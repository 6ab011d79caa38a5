// Stand-in for the Unity engine (not Unity's code): the frame loop, messages, coroutines,
// Instantiate, Destroy and scene loading, as the game's scripts rely on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float Seconds; public WaitForSeconds(float seconds) { Seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction { public virtual bool isDone => true; }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string Name;
        internal bool Done;
        internal object Waiting;
        internal int Frame, FixedStep;
        internal float Until;
    }

    internal static class Runtime
    {
        internal static int PrefabDepth, BuildDepth, FrameCount, FixedSteps;
        internal static bool QuitRequested, InFixedStep;
        internal static float FixedTime;
        internal static string PendingScene, ActiveScene = "";
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        internal static readonly HashSet<GameObject> Live = new HashSet<GameObject>();
        internal static readonly SortedDictionary<int, MonoBehaviour> Behaviours = new SortedDictionary<int, MonoBehaviour>();
        internal static readonly SortedDictionary<int, Collider2D> Colliders = new SortedDictionary<int, Collider2D>();
        internal static readonly SortedDictionary<int, Camera> Cameras = new SortedDictionary<int, Camera>();
        internal static readonly SortedDictionary<int, MonoBehaviour> PendingStart = new SortedDictionary<int, MonoBehaviour>();
        internal static readonly List<MonoBehaviour> DeferredAwake = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly HashSet<Rigidbody2D> Moving = new HashSet<Rigidbody2D>();

        internal static void Reset()
        {
            foreach (var go in new List<GameObject>(Live)) if (go.transform.parent == null) DestroyNow(go);
            Live.Clear(); Behaviours.Clear(); Colliders.Clear(); Cameras.Clear(); PendingStart.Clear();
            DeferredAwake.Clear(); Routines.Clear(); DestroyQueue.Clear(); Moving.Clear(); Scenes.Clear();
            Resources.Registered.Clear();
            Debug.Errors.Clear();
            PrefabDepth = BuildDepth = FrameCount = FixedSteps = 0;
            QuitRequested = false; PendingScene = null; ActiveScene = "";
            FixedTime = 0;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Open(null);
            Physics2D.Ignored.Clear();
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo[]> Methods = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>The most derived method of that name, private ones and base classes' too.</summary>
        static MethodInfo[] Find(Type type, string name)
        {
            if (Methods.TryGetValue((type, name), out var found)) return found;
            found = Array.Empty<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var list = new List<MethodInfo>();
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name) list.Add(m);
                if (list.Count > 0) { found = list.ToArray(); break; }
            }
            return Methods[(type, name)] = found;
        }

        internal static bool Has(MonoBehaviour b, string name) => Find(b.GetType(), name).Length > 0;

        internal static object Call(MonoBehaviour b, string name, object[] args)
        {
            foreach (var m in Find(b.GetType(), name))
            {
                var ps = m.GetParameters();
                if (ps.Length != args.Length && !(ps.Length > 0 && args.Length == 0)) continue;
                try { return m.Invoke(b, ps.Length == args.Length ? args : new object[ps.Length]); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            }
            return null;
        }

        // ---- activation ----
        internal static void Refresh(GameObject go)
        {
            var changed = new List<GameObject>();
            Mark(go, changed);
            foreach (var g in changed)
                foreach (var c in g.Components.ToArray())
                    if (g.ActiveInHierarchy) Activate(c); else Deactivate(c);
        }

        static void Mark(GameObject go, List<GameObject> changed)
        {
            var parent = go.transform.parent;
            bool active = !go.IsPrefab && !go.Destroyed && go.activeSelf && (parent == null || parent.gameObject.ActiveInHierarchy);
            if (active == go.ActiveInHierarchy) return;
            go.ActiveInHierarchy = active;
            changed.Add(go);
            foreach (var child in go.transform.Children) Mark(child.gameObject, changed);
        }

        /// <summary>
        /// Unlike Unity, no OnEnable message is sent when a behaviour becomes active, and
        /// Deactivate sends no OnDisable.
        /// </summary>
        internal static void Activate(Component c)
        {
            if (c.Destroyed) return;
            if (c is Collider2D col && col.enabled) Colliders[c.Id] = col;
            if (c is Camera cam && cam.enabled) Cameras[c.Id] = cam;
            if (c is MonoBehaviour b)
            {
                Behaviours[b.Id] = b;
                if (!b.Started) PendingStart[b.Id] = b;
                if (!b.Awoken)
                {
                    b.Awoken = true;
                    if (BuildDepth > 0) DeferredAwake.Add(b); else Call(b, "Awake", Array.Empty<object>());
                }
            }
        }

        internal static void Deactivate(Component c)
        {
            Colliders.Remove(c.Id);
            Cameras.Remove(c.Id);
            if (c is MonoBehaviour b)
            {
                Behaviours.Remove(b.Id);
                PendingStart.Remove(b.Id);
                if (b.Routines.Count > 0) foreach (var r in b.Routines.ToArray()) Stop(r);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is Collider2D col) { if (col.enabled) Colliders[col.Id] = col; else Colliders.Remove(col.Id); }
            if (b is Camera cam) { if (cam.enabled) Cameras[cam.Id] = cam; else Cameras.Remove(cam.Id); }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.ActiveInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { Owner = owner, Routine = routine, Name = name };
            owner.Routines.Add(c);
            Routines.Add(c);
            Step(c);
            return c;
        }

        internal static IEnumerator Invoking(MonoBehaviour owner, string name, float time)
        {
            yield return new WaitForSeconds(time);
            Call(owner, name, Array.Empty<object>());
        }

        internal static void Stop(Coroutine c)
        {
            c.Done = true;
            c.Owner.Routines.Remove(c);
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.Done) return;
            if (!more) { Stop(c); return; }
            c.Waiting = c.Routine.Current;
            c.Frame = FrameCount;
            c.FixedStep = FixedSteps;
            if (c.Waiting is WaitForSeconds w) c.Until = Time.time + w.Seconds;
        }

        static bool Ready(Coroutine c, string phase)
        {
            switch (c.Waiting)
            {
                case WaitForFixedUpdate _: return phase == "fixed" && FixedSteps > c.FixedStep;
                case WaitForEndOfFrame _: return phase == "end";
                case WaitForSeconds _: return phase == "update" && FrameCount > c.Frame && Time.time >= c.Until;
                case AsyncOperation op: return phase == "update" && op.isDone;
                // A yielded Coroutine or IEnumerator lands here and resumes after one frame; Unity
                // instead waits until that nested routine has finished.
                default: return phase == "update" && FrameCount > c.Frame;
            }
        }

        static void Resume(string phase)
        {
            int count = Routines.Count;
            for (int i = 0; i < count; i++)
            {
                var c = Routines[i];
                if (!c.Done && Ready(c, phase)) Step(c);
            }
            Routines.RemoveAll(c => c.Done);
        }

        // ---- the frame ----
        internal static void Frame()
        {
            LoadPendingScene();
            FrameCount++;
            RunStarts();
            // Every frame is exactly 1/60 s scaled by timeScale, whatever real time passes; Unity
            // measures the real frame time. At timeScale 0.5 each frame adds 1/120 s.
            float dt = 1f / 60f * Time.timeScale;
            Time.Advance(dt);
            // The fixed step moves rigidbodies and resumes WaitForFixedUpdate routines but never
            // sends FixedUpdate to scripts, unlike Unity.
            while (Time.FixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                Time.FixedAccumulator -= Time.fixedDeltaTime;
                FixedTime += Time.fixedDeltaTime;
                FixedSteps++;
                InFixedStep = true;
                foreach (var rb in new List<Rigidbody2D>(Moving)) rb.ApplyMove();
                Moving.Clear();
                Resume("fixed");
                InFixedStep = false;
            }
            RunStarts();
            foreach (var b in new List<MonoBehaviour>(Behaviours.Values))
                if (!b.Destroyed && b.enabled && b.Started && b.gameObject.ActiveInHierarchy && Has(b, "Update"))
                    Call(b, "Update", Array.Empty<object>());
            Resume("update");
            foreach (var cam in new List<Camera>(Cameras.Values))
                foreach (var c in cam.gameObject.Components.ToArray())
                    if (c is MonoBehaviour b && b.enabled && Has(b, "OnRenderImage"))
                        Call(b, "OnRenderImage", new object[] { RenderTexture.Screen, RenderTexture.Screen });
            Resume("end");
            FlushDestroys();
            Input.EndFrame();
            LoadPendingScene();
        }

        // A scene asked for between frames is loaded before the next frame runs any script.
        static void LoadPendingScene()
        {
            if (PendingScene == null) return;
            string scene = PendingScene;
            PendingScene = null;
            foreach (var go in new List<GameObject>(Live))
                if (go.transform.parent == null && !go.KeptOnLoad) DestroyNow(go);
            BuildScene(scene);
        }

        static void RunStarts()
        {
            while (true)
            {
                var ready = new List<MonoBehaviour>();
                foreach (var b in PendingStart.Values) if (b.enabled) ready.Add(b);
                if (ready.Count == 0) return;
                foreach (var b in ready)
                {
                    PendingStart.Remove(b.Id);
                    if (b.Destroyed || b.Started || !b.gameObject.ActiveInHierarchy) continue;
                    b.Started = true;
                    Call(b, "Start", Array.Empty<object>());
                }
            }
        }

        internal static void BuildScene(string name)
        {
            if (!Scenes.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' is not registered"); return; }
            ActiveScene = name;
            BuildDepth++;
            try { build(); }
            finally { BuildDepth--; }
            var awake = new List<MonoBehaviour>(DeferredAwake);
            DeferredAwake.Clear();
            foreach (var b in awake) if (!b.Destroyed) Call(b, "Awake", Array.Empty<object>());
        }

        // ---- destroying ----
        internal static void FlushDestroys()
        {
            while (DestroyQueue.Count > 0)
            {
                var batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.Destroyed) return;
            // A Transform falls through every branch and is silently left alone; Unity also
            // refuses to destroy a Transform, but it logs an error.
            if (o is GameObject go)
            {
                go.transform.Parent?.Children.Remove(go.transform);
                go.transform.Parent = null;
                DestroyTree(go);
            }
            else if (o is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject.Components.Remove(c);
            }
            else if (!(o is Component)) o.Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.Children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.Components.ToArray()) DestroyComponent(c);
            go.Destroyed = true;
            go.ActiveInHierarchy = false;
            Live.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            Deactivate(c);
            c.Destroyed = true;
            if (c is MonoBehaviour b)
            {
                if (b.Awoken) Call(b, "OnDestroy", Array.Empty<object>());
            }
            if (c is Rigidbody2D rb) Moving.Remove(rb);
        }

        // ---- Instantiate ----
        internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (!(original is GameObject) && !(original is Component)) return original.CopyAsset();
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject copy = CloneTree(source, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (placed) { copy.transform.position = position; copy.transform.rotation = rotation; }
            Refresh(copy);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, false) { layer = source.layer, tag = source.tag };
            if (!source.activeSelf) go.SetActive(false);
            Live.Add(go);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.Components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                go.Components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in source.transform.Children)
            {
                var cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.Parent = go.transform;
                go.transform.Children.Add(cc.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> Plans = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Scripts: public and [SerializeField] fields Unity would serialize. Engine
        /// components: their own state.</summary>
        static FieldInfo[] Plan(Type type)
        {
            if (Plans.TryGetValue(type, out var plan)) return plan;
            var list = new List<FieldInfo>();
            for (Type t = type; t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Runtime).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engine && !Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return Plans[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Reference types other than Object, string, AnimationCurve, arrays and List are
            // rejected, so Instantiate does not copy a script field whose type is a [Serializable]
            // class, and the clone keeps whatever its own initializer set; Unity serializes such
            // fields and gives the clone its own copy.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t == typeof(AnimationCurve)
                || t.IsValueType && (t.Assembly == typeof(Runtime).Assembly || t.IsDefined(typeof(SerializableAttribute), false));
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in Plan(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case AnimationCurve curve: return new AnimationCurve(curve.keys);
                case Array array:
                    var copy = (Array)array.Clone();
                    if (!array.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
                default: return value;
            }
        }
    }
}
