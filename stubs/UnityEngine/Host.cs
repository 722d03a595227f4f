// The stand-in's host surface and player loop. Not Unity API: Unity itself plays this part. A host
// (example/ or a test) registers prefab and scene builders, loads a scene, sets input and steps
// frames; the loop runs the scripts' messages in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static List<string> pendingScenes = new List<string>();
        static List<(MonoBehaviour mb, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Object> toDestroy = new List<Object>();
        static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();
        static int suspended, building;

        /// <summary>Error lines logged since the last Reset (exceptions in messages included).</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>Application.Quit was called.</summary>
        public static bool QuitRequested;

        public static void RegisterPrefab(string path, Func<GameObject> build) => prefabBuilders[path] = build;
        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>Clears the scene, time, input and saved prefs, for a fresh start.</summary>
        public static void Reset()
        {
            toDestroy = objects.Where(go => go.transform.parent == null).Cast<Object>().ToList();
            FlushDestroyed();
            objects = new List<GameObject>();
            pendingScenes = new List<string>();
            invokes = new List<(MonoBehaviour, string, float)>();
            coroutines = new List<Coroutine>();
            toDestroy = new List<Object>();
            touching = new HashSet<(BoxCollider, BoxCollider)>();
            Errors.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Clear();
            PlayerPrefs.DeleteAll();
            Random.rng = new System.Random(0);
        }

        /// <summary>
        /// Builds a scene: all its objects are created first, then the active ones awake in the
        /// order they were created.
        /// </summary>
        public static void LoadScene(string name)
        {
            // Objects already in the scene stay, unlike Unity's single-mode
            // SceneManager.LoadScene, which destroys every object not kept with DontDestroyOnLoad
            // before the new scene's objects awake.
            int first = objects.Count;
            suspended++;
            try { sceneBuilders[name](); }
            finally { suspended--; }
            Time.timeSinceLevelLoad = 0;
            foreach (GameObject go in objects.Skip(first).ToList())
                if (go.activeInHierarchy && !go.destroyed) Activate(go, false);
        }

        internal static void RequestScene(string name) => pendingScenes.Add(name);

        /// <summary>Runs one frame of the given real length.</summary>
        public static void Step(float seconds)
        {
            Time.Advance(seconds);
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour mb in live)
                if (!mb.started && IsRunning(mb)) { mb.started = true; Send(mb, "Start"); }
            foreach (MonoBehaviour mb in live)
                if (mb.started && IsRunning(mb)) Send(mb, "Update");
            RunInvokes();
            RunCoroutines();
            LeanTween.Update(Time.deltaTime);
            CheckTriggers();
            foreach (MonoBehaviour mb in live)
                if (mb.started && IsRunning(mb)) Send(mb, "LateUpdate");
            FlushDestroyed();
            Input.Clear();
            List<string> scenes = pendingScenes;
            pendingScenes = new List<string>();
            foreach (string scene in scenes) LoadScene(scene);
        }

        static bool IsRunning(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        internal static void Register(GameObject go)
        {
            if (building > 0) go.isAsset = true;
            else objects.Add(go);
        }

        internal static Camera MainCamera()
        {
            foreach (GameObject go in objects)
                if (go.tag == "MainCamera" && !go.destroyed && go.activeInHierarchy)
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
            return null;
        }

        /// <summary>
        /// Only a whole name matches here, while Unity's GameObject.Find also takes a hierarchy
        /// path such as "parent/child".
        /// </summary>
        internal static GameObject Find(string name) =>
            objects.FirstOrDefault(go => go.name == name && !go.destroyed && go.activeInHierarchy);

        internal static Object LoadPrefab(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject go)) return go;
            if (!prefabBuilders.TryGetValue(path, out Func<GameObject> build)) return null;
            building++;
            try { go = build(); }
            finally { building--; }
            prefabs[path] = go;
            return go;
        }

        // ---------------------------------------------------------------- lifecycle

        static bool Quiet(GameObject go) => go.isAsset || suspended > 0;

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour && !Quiet(c.gameObject) && c.gameObject.activeInHierarchy)
                Wake(c.gameObject, c);
        }

        static void Wake(GameObject go, Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed || !go.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
            if (mb.enabled && !mb.onEnableSent && go.activeInHierarchy && !mb.destroyed)
            {
                mb.onEnableSent = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Activate(GameObject go, bool children)
        {
            if (Quiet(go)) return;
            foreach (Component c in go.components.ToList()) Wake(go, c);
            if (!children) return;
            foreach (Transform t in go.transform.children.ToList())
                if (t.gameObject.activeSelf && go.activeInHierarchy) Activate(t.gameObject, true);
        }

        internal static void Deactivate(GameObject go)
        {
            if (Quiet(go)) return;
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour mb) Disable(mb);
            foreach (Transform t in go.transform.children.ToList())
                if (t.gameObject.activeSelf) Deactivate(t.gameObject);
        }

        static void Disable(MonoBehaviour mb)
        {
            // Coroutines stop here even when only the script's enabled flag turns off; Unity keeps
            // a disabled script's coroutines running and stops them only when its GameObject is
            // deactivated or it is destroyed.
            coroutines.RemoveAll(co => co.owner == mb);
            if (!mb.onEnableSent) return;
            mb.onEnableSent = false;
            Send(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (Quiet(mb.gameObject) || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb.gameObject, mb);
            else Disable(mb);
        }

        internal static void MarkDestroyed(Object obj)
        {
            if (obj == null) return;
            toDestroy.Add(obj);
        }

        static void FlushDestroyed()
        {
            List<Object> list = toDestroy;
            toDestroy = new List<Object>();
            foreach (Object obj in list)
            {
                if (obj.destroyed) continue;
                if (obj is GameObject go)
                {
                    if (go.activeInHierarchy) Deactivate(go);
                    go.transform.parent?.children.Remove(go.transform);
                    DestroyTree(go);
                }
                else if (obj is Component c)
                {
                    if (c is MonoBehaviour mb) { Disable(mb); Send(mb, "OnDestroy"); }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else obj.destroyed = true;
            }
            if (list.Count > 0)
            {
                objects.RemoveAll(o => o.destroyed);
                invokes.RemoveAll(i => i.mb.destroyed);
                coroutines.RemoveAll(co => co.owner.destroyed);
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
            foreach (Transform t in go.transform.children.ToList()) DestroyTree(t.gameObject);
        }

        // ---------------------------------------------------------------- messages

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name, argCount), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
            return methods[(type, name, argCount)] = m;
        }

        /// <summary>Calls a message if the script has it; an exception is logged and play goes on.</summary>
        static bool Send(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return false;
            Call(mb, m, args);
            return true;
        }

        internal static object Call(MonoBehaviour mb, string name, object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) { Debug.LogError("Method " + name + " not found on " + mb.GetType().Name); return null; }
            return Call(mb, m, args);
        }

        static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            return null;
        }

        /// <summary>This frame's touches (the first is also the mouse position).</summary>
        public static void SetTouches(params Touch[] touches) => Input.SetTouches(touches);

        /// <summary>A key down in this frame, such as "escape".</summary>
        public static void SetKey(string name) => Input.SetKey(name);

        /// <summary>The user presses that button of the open native alert.</summary>
        public static void Answer(string button) => NPBinding.UI.Answer(button);

        /// <summary>Runs a host-side action (a click, a dialog answer) as Unity runs an event.</summary>
        public static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { LogException(e); }
        }

        static void LogException(Exception e) => Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);

        internal static int Broadcast(GameObject go, string name)
        {
            int count = 0;
            if (!go.activeInHierarchy) return 0;
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour mb && Send(mb, name)) count++;
            foreach (Transform t in go.transform.children.ToList()) count += Broadcast(t.gameObject, name);
            return count;
        }

        // ---------------------------------------------------------------- invoke and coroutines

        internal static void AddInvoke(MonoBehaviour mb, string method, float time) => invokes.Add((mb, method, Time.time + time));
        internal static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.mb == mb && i.method == method);

        static void RunInvokes()
        {
            var due = invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList();
            foreach (var i in due)
            {
                if (!invokes.Remove(i) || i.mb.destroyed) continue;
                Call(i.mb, i.method, new object[0]);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = mb, routine = routine, startFrame = Time.frameCount };
            if (routine != null && Resume(co)) coroutines.Add(co);
            return co;
        }

        static bool Resume(Coroutine co)
        {
            try { return co.routine.MoveNext(); }
            catch (Exception e) { LogException(e); return false; }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.startFrame == Time.frameCount || !coroutines.Contains(co)) continue;
                // Only a WWW that is still loading holds a coroutine back. Any other yielded
                // value, such as WaitForSeconds or another Coroutine, resumes it on the next
                // frame, whereas Unity waits for those to finish.
                if (co.routine.Current is WWW www && !www.isDone) continue;
                if (!Resume(co)) coroutines.Remove(co);
            }
        }

        // ---------------------------------------------------------------- cloning

        internal static GameObject Clone(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            suspended++;
            GameObject copy;
            try
            {
                copy = CloneTree(original, null, map);
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            }
            finally { suspended--; }
            copy.name = original.name + "(Clone)";
            if (copy.activeSelf) Activate(copy, true);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(original.name) { tag = original.tag, layer = original.layer, isStatic = original.isStatic };
            map[original] = go;
            map[original.transform] = go.transform;
            if (parent != null)
            {
                go.transform.parent = parent;
            }
            go.transform.localPosition = original.transform.localPosition;
            go.transform.localRotation = original.transform.localRotation;
            go.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform t in original.transform.children) CloneTree(t.gameObject, go.transform, map);
            go.SetActive(original.activeSelf);
            return go;
        }

        static readonly Assembly stubs = typeof(Host).Assembly;

        // Unity copies serialized fields: the scripts' public ones, and the engine's own state of
        // its components.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // Every public field is copied whatever its attributes, and no private script
                    // field is. Unity skips public fields marked NonSerialized or of types it
                    // cannot serialize, and it also copies private fields marked SerializeField.
                    if (!f.IsPublic && t.Assembly != stubs) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array a:
                    Array na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                    return na;
                case IList list when value.GetType().IsGenericType:
                    IList nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) nl.Add(CopyValue(item, map));
                    return nl;
                default:
                    // Other reference values, such as instances of Serializable classes or a
                    // dictionary, are shared between the original and the copy here. Unity's
                    // Instantiate gives the copy its own serialized instances and leaves
                    // unserializable fields at their defaults.
                    return value;
            }
        }

        // ---------------------------------------------------------------- triggers

        static void CheckTriggers()
        {
            // Overlap is tested on the bounds of every enabled BoxCollider, with no Rigidbody or
            // trigger flag required, and only OnTriggerEnter is sent, after Update and coroutines.
            // Unity needs a trigger collider with a Rigidbody on one side, also sends
            // OnTriggerStay and OnTriggerExit, and runs these in the physics step before Update.
            List<BoxCollider> all = new List<BoxCollider>();
            foreach (GameObject go in objects)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is BoxCollider bc && bc.enabled) all.Add(bc);
            List<BoxCollider> receivers = all.Where(c => c.gameObject.components.Any(
                m => m is MonoBehaviour && FindMethod(m.GetType(), "OnTriggerEnter", 1) != null)).ToList();
            HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
            List<(BoxCollider, BoxCollider)> entered = new List<(BoxCollider, BoxCollider)>();
            foreach (BoxCollider a in receivers)
            {
                a.GetBounds(out Vector3 aMin, out Vector3 aMax);
                foreach (BoxCollider b in all)
                {
                    if (a.gameObject == b.gameObject) continue;
                    var key = a.GetHashCode() < b.GetHashCode() ? (a, b) : (b, a);
                    if (now.Contains(key)) continue;
                    b.GetBounds(out Vector3 bMin, out Vector3 bMax);
                    if (aMin.x > bMax.x || bMin.x > aMax.x || aMin.y > bMax.y || bMin.y > aMax.y || aMin.z > bMax.z || bMin.z > aMax.z)
                        continue;
                    now.Add(key);
                    if (!touching.Contains(key)) entered.Add(key);
                }
            }
            touching = now;
            foreach ((BoxCollider a, BoxCollider b) in entered)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        static void SendTrigger(BoxCollider self, BoxCollider other)
        {
            if (self.destroyed || other.destroyed) return;
            foreach (Component c in self.gameObject.components.ToList())
                if (c is MonoBehaviour mb && IsRunning(mb)) Send(mb, "OnTriggerEnter", other);
        }
    }
}
