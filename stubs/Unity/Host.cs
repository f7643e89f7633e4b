// Stand-in for the Unity engine's player and editor: loads a "scene" (a component with its serialized references
// filled as a scene would hold them), keeps the ScriptableObject assets, runs frames, and reads the user's
// console commands (open, close, call, set, key, show, wait) as the screen's input and output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        public static TextReader Input = Console.In;
        public static TextWriter Output = Console.Out;
        internal static bool quit;

        static readonly Dictionary<(Type, string), ScriptableObject> assets = new Dictionary<(Type, string), ScriptableObject>();
        static readonly List<Component> scene = new List<Component>();
        static readonly Dictionary<Type, Component> templates = new Dictionary<Type, Component>();
        static readonly Assembly engine = typeof(Host).Assembly;
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static string ReadLine() => Input.ReadLine();

        public static T Asset<T>(string name) where T : ScriptableObject => (T)Asset(typeof(T), name);

        public static ScriptableObject Asset(Type type, string name)
        {
            // Unlike a Unity project, where an asset's values come from its saved file, an asset
            // here is made empty by ScriptableObject.CreateInstance on first request (or again
            // once destroyed). Its fields start at their defaults and keep whatever the scripts
            // set until Reset clears the table.
            if (!assets.TryGetValue((type, name), out ScriptableObject so) || !so)
            {
                so = assets[(type, name)] = ScriptableObject.CreateInstance(type);
                so.name = name;
            }
            return so;
        }

        public static T Load<T>(bool active = true) where T : Component => (T)Load(typeof(T), active);

        public static Component Load(Type type, bool active = true)
        {
            var go = new GameObject(type.Name) { active = false };
            Component c = go.Add(type);
            scene.Add(c);
            // Unity deserializes a scene's references from the scene file before the object wakes.
            // Here the object is built inactive and Fill invents those references instead: a
            // Component field that the inspector would leave as None gets a generated child
            // widget, a scene object already loaded, or a shared template.
            Fill(c, new HashSet<Type> { type });
            // earlier parts of the scene that wait for this one (null, or a stand-in template until now)
            foreach (Component other in Engine.Scene(true).Concat(Engine.assets.SelectMany(a => Engine.Tree(a, true))).SelectMany(g => g.components).ToList())
                foreach (FieldInfo f in Engine.Fields(other.GetType()).Where(f => Engine.Serialized(f) && f.FieldType.Assembly != engine && f.FieldType.IsInstanceOfType(c)))
                {
                    object v = f.GetValue(other);
                    if (v is Component w && w.gameObject.widget && !w.gameObject.asset) Engine.DestroyNow(w.gameObject);
                    else if (v != null && !(v is Component t && templates.Values.Contains(t) && !Row(t.GetType(), f.Name))) continue;
                    f.SetValue(other, c);
                }
            go.SetActive(active);
            return c;
        }

        // The scene's serialized references: what Unity's inspector held for a field still null.
        static void Fill(Component c, HashSet<Type> building)
        {
            foreach (FieldInfo f in Engine.Fields(c.GetType()).Where(f => Engine.Serialized(f) && f.DeclaringType.Assembly != engine))
                if (f.GetValue(c) == null) f.SetValue(c, Make(f.FieldType, f.Name, c.gameObject, building));
        }

        static object Make(Type t, string name, GameObject owner, HashSet<Type> building)
        {
            if (t == typeof(string)) return "";
            if (t == typeof(GameObject)) return Child(owner, name).gameObject;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsAbstract && t != typeof(TMP_Text) && t != typeof(Graphic)) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return Asset(t, name);
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)) return null;
                if (t.Assembly == engine) return Widget(Child(owner, name), t);
                Component there = scene.FirstOrDefault(s => s && t.IsInstanceOfType(s));
                if (there) return there;
                // Row prefabs, types already being built (which would otherwise recurse), and
                // scene-wide managers get a shared inactive template instead of a child widget. A
                // later Load of that type then replaces the template in the fields that hold it.
                if (Row(t, name) || building.Contains(t) || Manager(t)) return Template(t);
                Component w = Widget(Child(owner, name), t);
                w.gameObject.widget = true;
                building.Add(t);
                Fill(w, building);
                building.Remove(t);
                return w;
            }
            bool plain = t.IsClass && t.IsSerializable && t.Assembly != typeof(object).Assembly && t.GetConstructor(Type.EmptyTypes) != null;
            bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            return typeof(UnityEventBase).IsAssignableFrom(t) || plain || list ? Activator.CreateInstance(t) : null;
        }

        // A row prefab (instantiated by its screen), not a part of the screen.
        static bool Row(Type t, string field) => t.Name.StartsWith("Fila") || t.Name.StartsWith("Filla") || Regex.IsMatch(field, "fila|prefab|template", RegexOptions.IgnoreCase);

        // A scene-wide object (a handler, manager or singleton) that a later Load provides.
        static bool Manager(Type t) => Regex.IsMatch(t.Name, "(Handler|Manager|Controller)$")
            || t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Any(f => f.FieldType == t);

        static Transform Child(GameObject owner, string name)
        {
            var g = new GameObject(name, false);
            g.transform.parentT = owner.transform;
            owner.transform.children.Add(g.transform);
            return g.transform;
        }

        static Component Widget(Transform at, Type t)
        {
            if (t == typeof(Transform) || t == typeof(RectTransform)) return at;
            Component w = at.gameObject.Add(t == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : t == typeof(Graphic) ? typeof(Image) : t);
            if (w is Button) Child(at.gameObject, "Text").gameObject.Add(typeof(TextMeshProUGUI));
            return w;
        }

        static Component Template(Type t) => templates.TryGetValue(t, out Component c) && c ? c : Prefab(t, true);

        // A prefab of its own for a row type (a scene may hold two, each with its own references).
        public static T Prefab<T>() where T : Component => (T)Prefab(typeof(T), false);

        static Component Prefab(Type t, bool template)
        {
            var g = new GameObject(t.Name, false) { asset = true };
            Engine.assets.Add(g);
            Component c = g.Add(t);
            if (template) templates[t] = c;
            Fill(c, new HashSet<Type> { t });
            return c;
        }

        public static void Frame() => Engine.Frame();

        // Frames until no web request or coroutine is pending (coroutines that only poll stop after a while).
        public static void Wait()
        {
            var clock = Stopwatch.StartNew();
            // Unity advances frames on its own clock, but here frames run only while a command or
            // Wait runs. Wait stops after 10000 frames or 60 seconds, after 500 frames in a row
            // with no web request pending, or as soon as every coroutine waits on a WaitUntil that
            // is not ready. That last condition holds at once when no coroutine is running.
            for (int n = 0, quiet = 0; n < 10000 && clock.Elapsed.TotalSeconds < 60 && !quit; n++)
            {
                Frame();
                if (UnityWebRequest.pending > 0) { quiet = 0; Thread.Sleep(1); continue; }
                if (Engine.coroutines.All(c => c.waitFor is WaitUntil && !c.Ready) || ++quiet > 500) return;
            }
        }

        public static void Run()
        {
            quit = false;
            Frame();
            string line;
            while (!quit && (line = ReadLine()) != null)
            {
                Execute(line);
                Wait();
            }
        }

        public static void Reset()
        {
            // Every object is marked destroyed at once and all host state is dropped, including
            // the cached PlayerPrefs, which are read from the file again on next use. The next
            // Load therefore starts as a fresh run.
            foreach (GameObject g in Engine.roots.Concat(Engine.assets).ToList())
                foreach (GameObject d in Engine.Tree(g, true))
                {
                    d.destroyed = true;
                    d.components.ForEach(c => c.destroyed = true);
                }
            Engine.roots.Clear();
            Engine.assets.Clear();
            Engine.coroutines.Clear();
            Engine.doomed.Clear();
            UnityEngine.Input.down.Clear();
            EventSystems.EventSystem.current.SetSelectedGameObject(null);
            assets.Clear();
            scene.Clear();
            templates.Clear();
            PlayerPrefs.Forget();
            quit = false;
        }

        public static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (command)
                {
                    case "open": case "close": Find(rest)?.SetActive(command == "open"); break;
                    case "call": Call(rest); break;
                    case "set": Set(rest); break;
                    case "key":
                        if (Enum.TryParse(rest, true, out KeyCode key)) UnityEngine.Input.down.Add(key);
                        else Debug.LogError("Unknown key " + rest);
                        break;
                    case "show": Show(rest); break;
                    case "wait": Wait(); return;
                    default: Debug.LogError("Unknown command " + command + " (open, close, call, set, key, show, wait)"); break;
                }
            }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
            Frame();
        }

        // NAME, NAME/CHILD/…, NAME#2 (the second of that name); scene objects before templates.
        static GameObject Find(string path)
        {
            Match m = Regex.Match(path, @"^(.*?)(?:#(\d+))?$");
            string[] parts = m.Groups[1].Value.Split('/');
            IEnumerable<GameObject> found = Engine.Scene(true).Concat(Engine.assets.SelectMany(a => Engine.Tree(a, true))).Where(g => g.objName == parts[0]);
            foreach (string part in parts.Skip(1))
                found = found.SelectMany(g => Engine.Tree(g, true).Skip(1)).Where(g => g.objName == part);
            GameObject go = found.Distinct().Skip(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) - 1 : 0).FirstOrDefault();
            if (go == null) Debug.LogError("No object named " + path);
            return go;
        }

        // Follows NAME.field.field…: a field of a component (or of the object reached), else a child object by name.
        static object Resolve(string path, out object owner, out MemberInfo member)
        {
            string[] segments = path.Split('.');
            object target = Find(segments[0]);
            owner = null;
            member = null;
            foreach (string seg in segments.Skip(1))
            {
                if (target == null) return null;
                owner = null;
                member = null;
                foreach (object h in target is GameObject g ? g.components.Cast<object>() : new[] { target })
                    if ((member = (MemberInfo)Field(h.GetType(), seg) ?? h.GetType().GetProperty(seg)) != null) { owner = h; break; }
                if (member != null) target = member is FieldInfo f ? f.GetValue(owner) : ((PropertyInfo)member).GetValue(owner);
                else
                {
                    GameObject root = target as GameObject ?? (target as Component)?.gameObject;
                    target = root == null ? null : Engine.Tree(root, true).Skip(1).FirstOrDefault(c => c.objName == seg);
                    if (target == null) Debug.LogError($"No field or child {seg} in {path}");
                }
            }
            return target;
        }

        static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return text == "on" || text == "1" || bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        // call NAME[.field…].Method [args]: what a button wired to that public method does.
        static void Call(string text)
        {
            int space = text.IndexOf(' ');
            string target = space < 0 ? text : text.Substring(0, space), args = space < 0 ? "" : text.Substring(space + 1).Trim();
            int dot = target.LastIndexOf('.');
            if (dot < 0) { Debug.LogError("call NAME.Method [args]"); return; }
            string name = target.Substring(dot + 1);
            object on = Resolve(target.Substring(0, dot), out _, out _);
            if (on == null) return;
            GameObject go = on as GameObject ?? (on as Component)?.gameObject;
            IEnumerable<object> holders = new[] { on }.Concat(go == null ? new object[0] : go.components.Cast<object>().Append(go)).Distinct();
            foreach (object h in holders)
            {
                MethodInfo[] methods = h.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(x => x.Name == name).ToArray();
                MethodInfo m = methods.FirstOrDefault(x => x.GetParameters().Length == (args == "" ? 0 : 1))
                    ?? methods.FirstOrDefault(x => x.GetParameters().Length == args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length);
                if (m != null)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    string[] parts = ps.Length == 1 ? new[] { args } : args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    m.Invoke(h, ps.Select((p, i) => Convert(parts[i], p.ParameterType)).ToArray());
                    return;
                }
                if ((Field(h.GetType(), name)?.GetValue(h) ?? h.GetType().GetProperty(name)?.GetValue(h)) is UnityEvent e) { e.Invoke(); return; }
            }
            Debug.LogError($"No public method {name} on {target.Substring(0, dot)} taking {(args == "" ? "no arguments" : "'" + args + "'")}");
        }

        // set NAME.field… VALUE: types into the input field there, picks a dropdown option, sets a toggle (or a plain field).
        static void Set(string text)
        {
            int space = text.IndexOf(' ');
            string path = space < 0 ? text : text.Substring(0, space), value = space < 0 ? "" : text.Substring(space + 1);
            object target = Resolve(path, out object owner, out MemberInfo member);
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            Component widget = target as TMP_InputField ?? target as TMP_Dropdown ?? (Component)(target as Toggle);
            if (widget == null && go != null)
                widget = Engine.Tree(go, true).SelectMany(g => g.components).FirstOrDefault(c => c is TMP_InputField || c is TMP_Dropdown || c is Toggle);
            switch (widget)
            {
                case TMP_InputField input: input.Type(value); return;
                case Toggle toggle: toggle.isOn = (bool)Convert(value, typeof(bool)); return;
                case TMP_Dropdown dropdown:
                    int index = dropdown.options.FindIndex(o => o.text == value);
                    if (index < 0) index = dropdown.options.FindIndex(o => string.Equals(o.text?.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (index < 0) Debug.LogError($"No option {value} in {path}: " + string.Join(" | ", dropdown.options.Select(o => o.text)));
                    else dropdown.value = index;
                    return;
            }
            if (member is FieldInfo f && !typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(owner, Convert(value, f.FieldType));
            else if (member != null || go != null) Debug.LogError($"Nothing to type into at {path}");
        }

        // show [NAME]: what is on screen, indented, with texts, input values, dropdown choices and toggles.
        static void Show(string name)
        {
            var text = new StringBuilder();
            if (name == "") foreach (GameObject root in Engine.roots.ToList()) Show(root, 0, text);
            else
            {
                GameObject go = Find(name);
                if (go == null) return;
                if (!go.InHierarchy) text.AppendLine(go.objName + " (inactive)");
                else if (!Show(go, 0, text)) text.AppendLine(go.objName);
            }
            Output.Write(text.ToString());
        }

        static bool Show(GameObject g, int depth, StringBuilder text)
        {
            if (!g.InHierarchy) return false;
            string indent = new string(' ', depth * 2);
            var parts = new List<string>();
            foreach (Component c in g.components.Where(Object.Alive))
                switch (c)
                {
                    case TMP_Text t when t.text.Trim() != "": parts.Add("\"" + t.text.Replace("\n", "\n" + indent + "  ") + "\""); break;
                    case TMP_InputField i: parts.Add("[" + i.text + "]"); break;
                    case TMP_Dropdown d: parts.Add("<" + d.Caption + "> {" + string.Join(" | ", d.options.Select(o => o.text)) + "}"); break;
                    case Toggle t: parts.Add(t.isOn ? "[x]" : "[ ]"); break;
                }
            var inner = new StringBuilder();
            if (!g.components.Any(c => c is TMP_InputField || c is TMP_Dropdown))
                foreach (Transform child in g.transform.children.ToList()) Show(child.gameObject, depth + 1, inner);
            if (parts.Count == 0 && inner.Length == 0) return false;
            text.Append(indent).Append(g.objName).AppendLine(parts.Count == 0 ? "" : ": " + string.Join(" ", parts));
            text.Append(inner);
            return true;
        }
    }
}
