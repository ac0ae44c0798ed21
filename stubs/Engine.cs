// Stand-in for the Unity engine core (UnityEngine): objects, components, the scene, Instantiate /
// Destroy, the message loop (Awake, Start, Update, LateUpdate, OnDestroy, triggers), coroutines, time, logging.
// Only the members that src/ and play/ call; the host drives it through Stubs.Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Engine.Clone(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Engine.Clone(original, parent, position, rotation);

        public static void Destroy(Object obj)
        {
            // Destroying any component other than a Material does nothing in this stub, unlike
            // Unity, which removes that component from its object.
            if (obj is GameObject go) Engine.DestroyTree(go);
            else if (obj is Material) obj.destroyed = true;
        }

        // Destroy here is already at once.
        public static void DestroyImmediate(Object obj) => Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            // Given a child, this stub makes the child's root persist; Unity applies
            // DontDestroyOnLoad only to root objects and logs a warning for others.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            go.transform.root.gameObject.persistent = true;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Engine.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static T FindAnyObjectByType<T>() where T : Object =>
            FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset, persistent;
        bool active = true;

        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Engine.Attach(this, transformType);
            Engine.scene.Add(this);
            foreach (Type t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is sent on activation, and only to behaviours that have not had it; this stub
        /// never sends OnEnable or OnDisable, which Unity sends when an object is activated or
        /// deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (value) Engine.Awaken(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = Engine.Attach(this, type);
            Engine.Awaken(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
    }

    public class Transform : Component
    {
        [SerializeField] Vector3 localPos;
        [SerializeField] Vector3 scale = Vector3.one;
        [SerializeField] Quaternion rot = Quaternion.identity;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Quaternion rotation { get => rot; set => rot = value; }

        public Vector3 position
        {
            // World position here is the parent's world position plus the local one, and rotation
            // is only the object's own; Unity also applies the parents' rotation and scale.
            get => parentTransform == null ? localPos : parentTransform.position + localPos;
            set => localPos = parentTransform == null ? value : value - parentTransform.position;
        }

        internal Transform root => parentTransform == null ? this : parentTransform.root;

        // Unity's parent setter keeps the world position; a child of a prefab is part of that asset.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
                if (value != null && value.gameObject.asset) Engine.MakeAsset(gameObject);
            }
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }
    }

    public class ScriptableObject : Object { }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeTime;
        int resumeFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal void Step()
        {
            while (!done)
            {
                if (owner == null || !owner.gameObject.activeInHierarchy) { done = true; return; }
                if (waitingOn is Coroutine other) { if (!other.done) return; }
                else if (waitingOn is WaitForSeconds) { if (Time.time < resumeTime - 1e-5f) return; }
                else if (Engine.frame < resumeFrame) return;
                waitingOn = null;

                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Engine.LogException(e); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = current;
                if (current is WaitForSeconds w) resumeTime = Time.time + w.seconds;
                resumeFrame = Engine.frame + 1;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Time here advances a fixed 0.02 s per frame, so 50 frames make one second; in Unity,
        /// time and deltaTime follow the real length of each frame.
        /// </summary>
        public static float time => Engine.frame * Engine.Step;
        public static float deltaTime => Engine.Step;
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static bool isPlaying { get; internal set; }
        public static int targetFrameRate { get; set; }

        internal static void Raise(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }

    public static class Debug
    {
        static readonly Regex RichText = new Regex("</?(color|b|i|size)(=[^>]*)?>");

        public static void Log(object message) => Write(message, LogType.Log, "");
        public static void LogWarning(object message) => Write(message, LogType.Warning, "Warning: ");
        public static void LogError(object message) => Write(message, LogType.Error, "Error: ");

        /// <summary>
        /// Unlike Unity's Debug, which writes to its console and log file, this stub prints to
        /// standard output with color, b, i and size tags removed, while logMessageReceived still
        /// gets the unstripped text.
        /// </summary>
        internal static void Write(object message, LogType type, string prefix)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(prefix + RichText.Replace(text, ""));
            Application.Raise(text, type);
        }
    }

    public static class Gizmos
    {
        // Drawn only by Unity's editor: accepted and not drawn.
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        internal virtual Vector3 Offset => Vector3.zero;
        internal virtual Vector3 Size => Vector3.zero;
        /// <summary>
        /// Bounds use the position plus offset and the raw size, so scale and rotation are ignored,
        /// unlike Unity's collider bounds.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position + Offset, Size);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;
        internal override Vector3 Offset => offset;
        internal override Vector3 Size => size;
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    static class Engine
    {
        internal const float Step = 0.02f;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;
        internal static bool building;
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static Component Attach(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = go;
            go.components.Add(c);
            Serialization.FillNulls(c);
            return c;
        }

        internal static void MakeAsset(GameObject go)
        {
            go.asset = true;
            scene.Remove(go);
            foreach (Transform child in go.transform.children) MakeAsset(child.gameObject);
        }

        // Awake for each behaviour of an active scene object that has not had it (children too).
        internal static void Awaken(GameObject go)
        {
            if (building || go.asset || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.awoken || b.destroyed) continue;
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (Transform child in go.transform.children.ToList()) Awaken(child.gameObject);
        }

        internal static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject);
            go.transform.parent?.children.Remove(go.transform);
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>()) if (b.awoken) Send(b, "OnDestroy");
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            scene.Remove(go);
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            bool wasBuilding = building;
            building = true;
            GameObject copy = CloneTree(source, map);
            building = wasBuilding;
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                Serialization.CopyFields(pair.Key, pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (parent != null)
            {
                Vector3 local = copy.transform.localPosition;
                copy.transform.parent = parent;
                copy.transform.localPosition = local;
            }
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            Awaken(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType());
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
                map[c] = Attach(copy, c.GetType());
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.parent = copy.transform;
            return copy;
        }

        internal static void LoadScene(string name, Action build)
        {
            foreach (GameObject go in scene.ToList())
                if (go.transform.parent == null && !go.persistent) DestroyTree(go);
            touching.Clear();
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (GameObject go in scene.ToList())
                if (go.transform.parent == null) Awaken(go);
        }

        internal static void RunFrame()
        {
            Application.isPlaying = true;
            frame++;
            List<MonoBehaviour> pending;
            while ((pending = Behaviours().Where(b => !b.started).ToList()).Count > 0)
                foreach (MonoBehaviour b in pending)
                {
                    if (!IsLive(b) || b.started) continue;
                    b.started = true;
                    Send(b, "Start");
                }

            Triggers();
            foreach (MonoBehaviour b in Behaviours()) if (IsLive(b) && b.started) Send(b, "Update");
            foreach (Coroutine co in coroutines.ToList()) co.Step();
            coroutines.RemoveAll(co => co.done);
            DG.Tweening.DOTween.Step(Step);
            foreach (MonoBehaviour b in Behaviours()) if (IsLive(b) && b.started) Send(b, "LateUpdate");
        }

        internal static bool Busy => coroutines.Any(co => !co.done);

        static bool IsLive(MonoBehaviour b) => !b.destroyed && b.awoken && b.gameObject.activeInHierarchy;

        static List<MonoBehaviour> Behaviours() =>
            scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.awoken).ToList();

        // 2D trigger messages: colliders whose areas overlap (touching edges do not), one of them a trigger.
        static void Triggers()
        {
            // Unlike Unity, no Rigidbody2D is needed for trigger messages here, and
            // OnTriggerStay2D is never sent; pairs are checked once per frame rather than once per
            // physics step.
            Collider2D[] colliders = Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None);
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && Overlap(a.bounds, b.bounds)) now.Add((a, b));
                }
            foreach (var pair in now.Where(p => !touching.Contains(p))) Contact(pair, "OnTriggerEnter2D");
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList()) Contact(pair, "OnTriggerExit2D");
            touching.Clear();
            touching.UnionWith(now);
        }

        static bool Overlap(Bounds a, Bounds b) =>
            Math.Abs(a.center.x - b.center.x) < (a.size.x + b.size.x) / 2 - 1e-4f &&
            Math.Abs(a.center.y - b.center.y) < (a.size.y + b.size.y) / 2 - 1e-4f;

        static void Contact((Collider2D a, Collider2D b) pair, string message)
        {
            foreach (var (self, other) in new[] { (pair.a, pair.b), (pair.b, pair.a) })
                if (self != null && self.gameObject.activeInHierarchy)
                    foreach (MonoBehaviour b in self.gameObject.components.OfType<MonoBehaviour>().ToList())
                        Send(b, message, other);
        }

        // Messages by name, any visibility, the most derived declaration first.
        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = target.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        internal static void LogException(Exception e) =>
            Debug.Write($"{e.GetType().Name}: {e.Message}\n{e.StackTrace}", LogType.Exception, "Error: ");
    }

    // What Unity serializes: public or [SerializeField] fields of serializable types.
    static class Serialization
    {
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        yield return f;
        }

        static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (t.IsValueType && t.Namespace == "UnityEngine") || Container(t);

        static bool Container(Type t) =>
            t.IsArray ? Serializable(t.GetElementType()) :
            t.IsGenericType ? t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]) :
            t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);

        internal static void FillNulls(object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (f.GetValue(target) == null && Container(f.FieldType))
                    f.SetValue(target, Copy(null, f.FieldType, null));
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), f.FieldType, map));
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return value is Object o && map != null && map.TryGetValue(o, out Object mapped) ? mapped : value;
            if (type.IsArray)
            {
                var source = (Array)value ?? Array.CreateInstance(type.GetElementType(), 0);
                var array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++) array.SetValue(Copy(source.GetValue(i), type.GetElementType(), map), i);
                return array;
            }
            if (type.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(type);
                Type element = type.GetGenericArguments()[0];
                if (value != null) foreach (object item in (IList)value) list.Add(Copy(item, element, map));
                return list;
            }
            if (Container(type))
            {
                object copy = Activator.CreateInstance(type, true);
                if (value != null) CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
