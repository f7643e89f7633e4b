// Stand-in for the Unity engine (UnityEngine core): objects, GameObjects, components and their lifecycle,
// the frame loop, coroutines, Destroy and Instantiate. Plain C#, no rendering; only what the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }

    public class Object
    {
        internal string objName = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.objName : objName;
            set { if (this is Component c) c.gameObject.objName = value; else objName = value; }
        }

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || ((object)a == null && !Alive(b)) || ((object)b == null && !Alive(a));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent);
        public static void Destroy(Object obj) { if (Alive(obj) && !Engine.doomed.Contains(obj)) Engine.doomed.Add(obj); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, asset, widget;
        public Transform transform { get; }

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool root)
        {
            objName = name;
            // Every GameObject gets a RectTransform here. In Unity a new GameObject has a plain
            // Transform, so GetComponent<RectTransform>() would give null there.
            transform = new RectTransform();
            transform.go = this;
            components.Add(transform);
            if (root) Engine.roots.Add(this);
        }

        public bool activeSelf => active;
        internal bool InHierarchy => active && (transform.parent == null ? !asset : transform.parent.gameObject.InHierarchy);

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = InHierarchy;
            active = value;
            bool now = InHierarchy;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }

        public T GetComponent<T>() => components.Where(Alive).OfType<T>().FirstOrDefault();

        internal Component Add(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            Component c = Add(type);
            if (c is MonoBehaviour mb && InHierarchy) Engine.Enable(mb);
            return c;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => Engine.Tree(go, false).SelectMany(g => g.components.Where(Alive).OfType<T>()).ToArray();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledNow;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.InHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        internal static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentT;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Children are enumerated from a copy taken when enumeration starts, so reparenting during
        /// the loop does not change what is visited. Unity's enumerator reads the live child list
        /// by index.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public void SetAsLastSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Add(this); } }
        /// <summary>
        /// Empty body, so nothing turns; Unity rotates the transform by the given Euler angles.
        /// </summary>
        public void Rotate(Vector3 eulers) { }

        public void SetParent(Transform p)
        {
            bool was = go.InHierarchy;
            if (parentT != null) parentT.children.Remove(this); else Engine.roots.Remove(go);
            parentT = p;
            if (p != null) p.children.Add(this); else Engine.roots.Add(go);
            bool now = go.InHierarchy;
            if (!was && now) Engine.Activate(go);
            else if (was && !now) Engine.Deactivate(go);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta;
        /// <summary>
        /// Sets sizeDelta directly and ignores anchors. Unity works the size out against the
        /// current anchors, which gives the same sizeDelta only when the anchors on that axis
        /// coincide.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size) { if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int lastFrame;
        internal bool done;

        internal bool Ready
        {
            get
            {
                switch (waitFor)
                {
                    case Coroutine c: return c.done;
                    case Networking.UnityWebRequestAsyncOperation op: return op.isDone;
                    case WaitUntil w: try { return w.predicate(); } catch (Exception e) { Debug.LogException(e); done = true; return false; }
                    // Any other yielded value, null included, resumes on the next frame. In Unity,
                    // yield instructions such as WaitForSeconds or WaitForEndOfFrame keep their
                    // own timing, but not here.
                    default: return Engine.frame > lastFrame;
                }
            }
        }

        internal void Step()
        {
            lastFrame = Engine.frame;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more) { stack.Pop(); done = stack.Count == 0; continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                waitFor = top.Current;
                return;
            }
        }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    // The player: scene roots, the frame loop, lifecycle calls, destroy queue, Instantiate.
    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>(), assets = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static int frame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(object target, string method)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, method)] = m;
            }
            if (m == null) return;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static IEnumerable<GameObject> Tree(GameObject g, bool inactiveToo)
        {
            if (!inactiveToo && !g.InHierarchy) yield break;
            yield return g;
            foreach (Transform c in g.transform.children.ToList())
                foreach (GameObject d in Tree(c.gameObject, inactiveToo)) yield return d;
        }

        internal static IEnumerable<GameObject> Scene(bool inactiveToo) => roots.ToList().SelectMany(r => Tree(r, inactiveToo));

        internal static void Enable(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (Object.Alive(mb) && mb.go.InHierarchy && !mb.enabledNow) { mb.enabledNow = true; Call(mb, "OnEnable"); }
        }

        internal static void Activate(GameObject g)
        {
            foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                if (Object.Alive(mb) && g.InHierarchy) Enable(mb);
            foreach (Transform c in g.transform.children.ToList())
                if (c.gameObject.active && g.InHierarchy) Activate(c.gameObject);
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList()) Disable(mb);
            foreach (Transform c in g.transform.children.ToList())
                if (c.gameObject.active) Deactivate(c.gameObject);
        }

        static void Disable(MonoBehaviour mb)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)mb)) co.done = true;
            if (!mb.enabledNow) return;
            mb.enabledNow = false;
            Call(mb, "OnDisable");
        }

        internal static void Frame()
        {
            frame++;
            Time.time += Time.deltaTime;
            List<MonoBehaviour> live = Scene(false).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.enabledNow).ToList();
            foreach (MonoBehaviour mb in live.Where(m => !m.started))
                if (Object.Alive(mb) && mb.enabledNow) { mb.started = true; Call(mb, "Start"); }
            foreach (MonoBehaviour mb in live)
                if (Object.Alive(mb) && mb.enabledNow && mb.started) Call(mb, "Update");
            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && co.lastFrame < frame && co.Ready && !co.done) co.Step();
            coroutines.RemoveAll(c => c.done);
            Input.down.Clear();
            foreach (Object o in doomed.ToList()) DestroyNow(o);
            doomed.Clear();
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            // A destroyed GameObject's behaviours get OnDisable but never OnDestroy, which Unity
            // would call. Destroying a Transform on its own is silently ignored here, where Unity
            // refuses it with an error.
            if (o is GameObject g)
            {
                if (g.InHierarchy) Deactivate(g);
                if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
                roots.Remove(g);
                assets.Remove(g);
                foreach (GameObject d in Tree(g, true).ToList())
                {
                    d.destroyed = true;
                    foreach (Component c in d.components) { c.destroyed = true; if (c is MonoBehaviour mb) Disable(mb); }
                }
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb) Disable(mb);
                c.go.components.Remove(c);
                c.destroyed = true;
            }
        }

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject src = original is Component oc ? oc.gameObject : original as GameObject;
            // Unity leaves the original passed to Instantiate where it is. Here a widget still in
            // the scene is taken out of it for good and kept as a parentless asset, which never
            // counts as in the hierarchy.
            if (src.widget && !src.asset)
            {   // a row prefab that the scene loader left as a child: it becomes a template now
                if (src.InHierarchy) Deactivate(src);
                src.transform.parentT?.children.Remove(src.transform);
                src.transform.parentT = null;
                src.asset = true;
                assets.Add(src);
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(src, map);
            if (copy.objName == src.objName) copy.objName += "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            copy.transform.parentT = parent;
            if (parent != null) parent.children.Add(copy.transform); else roots.Add(copy);
            if (copy.InHierarchy) Activate(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.objName, false) { active = src.active };
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (Component c in src.components.Where(c => !(c is Transform))) map[c] = g.Add(c.GetType());
            foreach (Transform child in src.transform.children)
            {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.parentT = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        internal static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.DeclaringType.Assembly == typeof(Engine).Assembly);

        // Fields of the component's own classes (not the engine's bookkeeping), base classes included.
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Transform) && t != typeof(Object) && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()).Where(Serialized))
                f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case Events.UnityEventBase e: return e.Copy(x => Remap(x, map));
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object x in l) list.Add(Remap(x, map));
                    return list;
                default:
                    Type t = v.GetType();
                    // Serializable classes are copied shallowly, so their nested lists or objects
                    // stay shared with the original, whereas Unity's serialization gives the clone
                    // its own copies. Non-serializable classes such as a Dictionary are shared by
                    // reference, where Unity would leave the clone's field at its initializer
                    // value.
                    return t.IsClass && t.IsSerializable && t.Assembly != typeof(object).Assembly
                        ? typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null) : v;
            }
        }
    }
}
