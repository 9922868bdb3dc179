/*
 * Stand-in for the Unity engine (Unity cannot run here): objects, components, the transform
 * hierarchy and the frame loop. The host drives it through EngineLoop: Awake when a component
 * starts life on an active object (after the whole scene is built while a scene loads), Start
 * before the first Update, Update every frame, Destroy at the end of the frame, then the
 * coroutines waiting for the end of the frame, then a requested scene load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (!a && !b) || ((bool)a && ReferenceEquals(a, b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object o) { if (o) EngineLoop.toDestroy.Add(o); }
        public static void DontDestroyOnLoad(Object o) => EngineLoop.GameObjectOf(o).transform.root.gameObject.keep = true;
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>Copies the whole tree of the original; its local values stay, under the new parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject copy = CloneTree(EngineLoop.GameObjectOf(original), parent, map, pairs);
            copy.name += "(Clone)";
            foreach (var (source, target) in pairs) CopyFields(source, target, map);
            EngineLoop.AwakeTree(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name) { active = source.active };
            copy.transform.SetParent(parent, false);
            map[source] = copy;
            foreach (Component c in source.components)
            {
                Component d = c is Transform ? copy.transform : copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (Transform child in source.transform.children.ToList()) CloneTree(child.gameObject, copy.transform, map, pairs);
            return copy;
        }

        /// <summary>Serialized fields are copied (the engine's own, and a script's public or
        /// [SerializeField] ones); references into the copied tree point at the copies, and events
        /// are fresh.</summary>
        static void CopyFields(Component source, Component target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != typeof(Object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                // A UnityEvent becomes a new, empty one, so listeners set on the original are
                // lost, unlike Unity, whose copy keeps the serialized persistent listeners.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case Array a:
                    Array array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map));
                    return copy;
                // A field holding any other class instance keeps the very same object in the copy,
                // unlike Unity, which gives the copy its own copy of a [Serializable] class.
                default: return value;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            EngineLoop.AllObjects(includeInactive).SelectMany(go => go.components).OfType<T>().ToArray();
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true, keep;
        [NonSerialized] string objectName;
        public override string name { get => objectName; set => objectName = value; }
        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            objectName = name;
            // Every GameObject gets a RectTransform here, while Unity gives a plain Transform to
            // objects made outside a UI.
            Attach(new RectTransform());
            EngineLoop.roots.Add(this);
        }

        internal Component Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            return c;
        }

        public void SetActive(bool value)
        {
            // Turning an object on or off here sends no OnEnable or OnDisable, which Unity calls.
            active = value;
            if (value) EngineLoop.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
            EngineLoop.AwakeTree(this);
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        /// <summary>Calls the named method on every script of this object that has it.</summary>
        public void SendMessage(string methodName, object value)
        {
            // A method that no script has is skipped in silence, while Unity's SendMessage by
            // default logs an error when nothing receives it.
            foreach (MonoBehaviour m in components.OfType<MonoBehaviour>().ToList()) EngineLoop.Send(m, methodName, value);
        }

        /// <summary>
        /// A name with '/' is compared whole, while Unity's GameObject.Find reads it as a path.
        /// </summary>
        public static GameObject Find(string name) => EngineLoop.AllObjects(false).FirstOrDefault(go => go.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform == null ? this : parentTransform.root;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (parentTransform == null) EngineLoop.roots.Remove(gameObject); else parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent == null) EngineLoop.roots.Add(gameObject); else newParent.children.Add(this);
            if (!worldPositionStays) return;
            rotation = rot;
            position = pos;
            Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
            localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(localRotation) * ((parentTransform == null ? p : parentTransform.InverseTransformPoint(p)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>A child by name, inactive ones too; a path "a/b" walks down.</summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.children.FirstOrDefault(c => c.name == part);
                if (found == null) return null;
            }
            return found;
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        /// <summary>
        /// Inactive objects are searched too, while Unity's GetComponentInChildren without an
        /// argument returns only components on active objects.
        /// </summary>
        public new T GetComponentInChildren<T>()
        {
            T own = gameObject.GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in children)
            {
                T found = child.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta, offsetMin, offsetMax;
        /// <summary>
        /// This assumes a centred pivot and anchors that meet, so sizeDelta is the whole size;
        /// Unity's rect also depends on the anchors and the pivot.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class MonoBehaviour : Component
    {
        [NonSerialized] internal bool awoken, started;
        public static void print(object message) => Debug.Log(message);
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The first step runs at once, as in Unity, but every later step runs at the end of a
            // frame whatever was yielded, so null, WaitForSeconds or a nested coroutine all just
            // wait one frame; the routine also keeps running after its script is destroyed, unlike
            // Unity.
            if (routine.MoveNext()) EngineLoop.coroutines.Add(routine);
            return new Coroutine();
        }
    }

    public class Coroutine { }
    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>The host's side of the stand-in: it runs the frames.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
        internal static bool loadingScene;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static GameObject GameObjectOf(Object o) => o as GameObject ?? ((Component)o).gameObject;

        internal static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            foreach (GameObject root in roots.ToList())
                foreach (GameObject go in Tree(root, includeInactive)) yield return go;
        }
        static IEnumerable<GameObject> Tree(GameObject go, bool includeInactive)
        {
            if (go.destroyed || (!includeInactive && !go.active)) yield break;
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject below in Tree(child.gameObject, includeInactive)) yield return below;
        }

        /// <summary>Awake for each script below go that is active and not yet awake.</summary>
        internal static void AwakeTree(GameObject go)
        {
            if (loadingScene || !go.activeInHierarchy) return;
            foreach (GameObject o in Tree(go, false))
                foreach (MonoBehaviour m in o.components.OfType<MonoBehaviour>().ToList())
                {
                    if (m.awoken || m.destroyed) continue;
                    m.awoken = true;
                    Send(m, "Awake");
                }
        }

        internal static void Send(MonoBehaviour m, string method, params object[] args)
        {
            Type type = m.GetType();
            if (!messages.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; info == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                messages[(type, method)] = info;
            }
            if (info == null) return;
            try { info.Invoke(m, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>One frame: the Starts due, then Update, then destruction, end-of-frame coroutines and a scene load.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] scripts = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour m in scripts)
            {
                if (m.started || !m || !m.gameObject.activeInHierarchy) continue;
                m.started = true;
                Send(m, "Start");
            }
            // Frames here send no LateUpdate or FixedUpdate, and Destroy sends no OnDestroy, all
            // of which Unity calls.
            foreach (MonoBehaviour m in scripts)
                if (m.started && m && m.gameObject.activeInHierarchy) Send(m, "Update");
            DestroyQueued();
            foreach (IEnumerator routine in coroutines.ToList())
            {
                coroutines.Remove(routine);
                try { if (routine.MoveNext()) coroutines.Add(routine); }
                catch (Exception e) { Debug.LogException(e); }
            }
            DestroyQueued();
            SceneManagement.SceneManager.LoadPending();
        }

        static void DestroyQueued()
        {
            foreach (Object o in toDestroy.ToList()) DestroyNow(o);
            toDestroy.Clear();
        }

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject go)
            {
                if (go.transform.parent == null) roots.Remove(go); else go.transform.parent.children.Remove(go.transform);
                foreach (GameObject below in Tree(go, true).ToList())
                {
                    below.destroyed = true;
                    below.components.ForEach(c => c.destroyed = true);
                }
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        /// <summary>Empties the world, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToList()) DestroyNow(root);
            toDestroy.Clear();
            coroutines.Clear();
            Time.time = 0;
            Application.targetFrameRate = -1;
            SceneManagement.SceneManager.Reset();
        }
    }
}
