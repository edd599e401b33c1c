// Stand-in for Unity's UnityEngine object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform, coroutines, Invoke and the frame loop (EngineLoop).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    public class Object
    {
        internal bool destroyed;
        private string objectName;

        /// <summary>A component's name is its object's.</summary>
        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : objectName;
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else objectName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Clone(original, null, false, (position, rotation));

        /// <summary>
        /// Destruction happens at once, not at the end of the frame as in Unity, and any object
        /// that is neither a GameObject nor a Texture, a component included, is left untouched,
        /// whereas Unity destroys a passed component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Texture) obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneData = SceneManager.DontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineLoop.objects.Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<T>().Where(c => !c.destroyed).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        internal bool active = true;
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag that is not defined in the
        /// project is set.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject(string name)
        {
            this.name = name;
            sceneData = SceneManager.SceneForNewObjects;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            EngineLoop.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject.sceneData);

        /// <summary>
        /// Deactivating runs OnDisable but leaves the object's coroutines running, whereas Unity
        /// stops all coroutines on a GameObject when it is deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            if (!value) foreach (var mb in Behaviours().Where(b => b.enabled && b.awoken)) mb.Disable();
            active = value;
            if (!was && activeInHierarchy) Activate();
        }

        internal void Activate()
        {
            foreach (var mb in Behaviours().ToList())
            {
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) mb.Awaken();
            }
        }

        internal IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToList()) yield return c;
            foreach (var child in transform.children.ToList())
                if (child.gameObject.active) foreach (var c in child.gameObject.Behaviours()) yield return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                var rect = new RectTransform();
                rect.CopyFrom(transform);
                rect.gameObject = this;
                components[0] = rect;
                transform = rect;
                return rect;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour mb && activeInHierarchy) mb.Awaken();
            return component;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.objects.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
            foreach (var mb in components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.enabled && mb.awoken && activeInHierarchy) mb.Disable();
                if (mb.awoken) EngineLoop.Call(mb, "OnDestroy");
                EngineLoop.StopAll(mb);
            }
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
            transform.parent?.children.Remove(transform);
            EngineLoop.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        internal bool awoken;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && awoken && gameObject.activeInHierarchy)
                {
                    if (value) EngineLoop.Call(mb, "OnEnable");
                    else EngineLoop.Call(mb, "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Disable() => EngineLoop.Call(this, "OnDisable");

        /// <summary>Awake once, then OnEnable when enabled: what a component gets when its object becomes active.</summary>
        internal void Awaken()
        {
            if (!awoken)
            {
                awoken = true;
                EngineLoop.Call(this, "Awake");
            }
            if (enabled && !destroyed) EngineLoop.Call(this, "OnEnable");
        }

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, routine);
        public void StopAllCoroutines() => EngineLoop.StopAll(this, invokes: false);
        /// <summary>
        /// A method name that is not found is skipped silently when it falls due, whereas Unity
        /// logs that the method could not be called.
        /// </summary>
        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 local;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 scale = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal void CopyFrom(Transform other)
        {
            local = other.local;
            localRot = other.localRot;
            scale = other.scale;
            parentTransform = other.parentTransform;
            children.AddRange(other.children);
            foreach (var child in children) child.parentTransform = this;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(other)] = this;
        }

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 localPosition { get => local; set => local = value; }
        /// <summary>
        /// World position here is the parent's position plus the local offset, ignoring the
        /// parent's rotation and scale, which Unity applies.
        /// </summary>
        public Vector3 position
        {
            get => parentTransform == null ? local : parentTransform.position + local;
            set => local = parentTransform == null ? value : value - parentTransform.position;
        }

        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localScale { get => scale; set => scale = value; }

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRot = localRot * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// Only position and rotation are kept when worldPositionStays is true; Unity also adjusts
        /// localScale so that the world scale stays the same.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            var worldRot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
                rotation = worldRot;
            }
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition { get => new Vector2(local.x, local.y); set => local = new Vector3(value.x, value.y, local.z); }
        /// <summary>
        /// rect always assumes a centred pivot and anchors that meet, so its size is sizeDelta and
        /// anchoredPosition is just the local position; in Unity both also depend on the pivot and
        /// anchors.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> ready;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting => false;
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool finished;
        public bool isDone { get => finished; internal set => finished = value; }
    }

    /// <summary>
    /// The frame loop that Unity runs: the player and the tests call Step with the time that has passed.
    /// Order in a frame: pending Starts, Updates, due Invokes, coroutines, tweens, queued main-loop callbacks.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        internal static readonly ConcurrentQueue<(int, Action)> mainThread = new ConcurrentQueue<(int, Action)>();
        private static int generation;
        internal static int frame;
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }

        public static bool QuitRequested { get; internal set; }

        /// <summary>Queues an action for the main loop; safe from any thread.</summary>
        public static void Post(Action action) => mainThread.Enqueue((generation, action));

        /// <summary>A callback for the main loop that is dropped if the loop is Reset before it runs.</summary>
        internal static Action<Action> Poster()
        {
            int current = generation;
            return action => mainThread.Enqueue((current, action));
        }

        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();

            var live = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in live.Where(m => !m.started))
            {
                if (mb.destroyed || !mb.isActiveAndEnabled || !mb.awoken || mb.started) continue;
                mb.started = true;
                if (Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
            }
            // Start and Update are the only per-frame messages sent; LateUpdate and FixedUpdate,
            // which Unity calls each frame or physics step, are never called here.
            foreach (var mb in live)
            {
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Call(mb, "Update");
            }

            foreach (var entry in invokes.Where(i => i.due <= Time.time).ToList())
            {
                if (!invokes.Contains(entry)) continue;
                if (entry.repeat > 0) entry.due += entry.repeat;
                else invokes.Remove(entry);
                if (!entry.owner.destroyed) Call(entry.owner, entry.method);
            }

            foreach (var co in coroutines.ToList())
            {
                if (!co.done && co.ready()) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);

            DG.Tweening.DOTween.Update(deltaTime);

            while (mainThread.TryDequeue(out var queued))
            {
                try { if (queued.Item1 == generation) queued.Item2(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        /// <summary>Destroys every object and forgets all scenes, time and pending work (for a fresh start).</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) go.DestroyTree();
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            generation++;
            DG.Tweening.DOTween.KillAll();
            SceneManager.ResetScenes();
            Time.time = 0;
            QuitRequested = false;
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            var method = Find(mb.GetType(), name);
            if (method == null) return null;
            try { return method.Invoke(mb, null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            return methods[(type, name)] = found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && ReferenceEquals(c.root, routine))) co.done = true;
        }

        internal static void StopAll(MonoBehaviour owner, bool invokes = true)
        {
            foreach (var co in coroutines.Where(c => ReferenceEquals(c.owner, owner))) co.done = true;
            if (invokes) EngineLoop.invokes.RemoveAll(i => ReferenceEquals(i.owner, owner));
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }

                int resumeFrame = frame + 1;
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        float until = Time.time + wait.seconds;
                        co.ready = () => Time.time >= until;
                        return;
                    case Coroutine other:
                        co.ready = () => other.done;
                        return;
                    case AsyncOperation op:
                        co.ready = () => op.isDone;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default:
                        co.ready = () => frame >= resumeFrame;
                        return;
                }
            }
        }
    }

    internal static class Cloner
    {
        public static T Clone<T>(T original, Transform parent, bool stays, (Vector3, Quaternion)? pose) where T : Object
        {
            var sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(sourceObject, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            }
            copy.transform.parentTransform = null;
            if (parent != null)
            {
                copy.transform.SetParent(parent, stays);
                copy.sceneData = parent.root.gameObject.sceneData;
            }
            if (pose.HasValue)
            {
                copy.transform.position = pose.Value.Item1;
                copy.transform.rotation = pose.Value.Item2;
            }
            if (copy.activeInHierarchy) copy.Activate();
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name + (map.Count == 0 ? "(Clone)" : "")) { tag = source.tag, active = source.active };
            map[source] = copy;
            if (source.transform is RectTransform rect)
            {
                copy.AddComponent<RectTransform>();
                ((RectTransform)copy.transform).sizeDelta = rect.sizeDelta;
            }
            copy.transform.local = source.transform.local;
            copy.transform.localRot = source.transform.localRot;
            copy.transform.scale = source.transform.scale;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (var type = from.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = engineType || (field.IsPublic && !field.IsInitOnly) || field.IsDefined(typeof(SerializeField));
                    if (serialized && !field.IsDefined(typeof(NonSerializedAttribute))) field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        /// <summary>
        /// A null field of a [Serializable] class stays null in the copy, whereas Unity's
        /// serializer gives such a field a new instance.
        /// </summary>
        private static object Remap(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Remap(array.GetValue(i), map), i);
                    return newArray;
                // Only arrays and generic lists are copied element by element; other collections
                // such as dictionaries fall through and are handed back as the same object, so the
                // clone shares them with the original, while Unity does not serialize dictionaries
                // and a clone keeps its own initial value.
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
            }
            var valueType = value.GetType();
            if (valueType.IsClass && valueType.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(valueType))
            {
                var copy = Activator.CreateInstance(valueType, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
