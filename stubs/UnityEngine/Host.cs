// Stands in for the Unity engine's player loop: the host calls (scenes, frames, pointer, keys, prefabs) and the lifecycle behind them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives the stubbed engine at 60 frames per simulated second. Each Step advances the clock
    /// and applies queued pointer and key input. It then runs Start, FixedUpdate, mouse messages,
    /// Update, coroutines, Invoke and LateUpdate, and finally performs due destroys and any pending
    /// scene load. Behaviours and colliders sit in shared lists that Step clears of dead entries.
    /// Instantiate copies serialized fields through Clone, and Reset clears every list and static
    /// so a run can start over.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal class Pending { public MonoBehaviour owner; public string method; public double due; }
        internal static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        static readonly List<GameObject> prefabs = new List<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Queue<Vector3> pointer = new Queue<Vector3>(); // z: 0 move, 1 down, 2 up
        static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static GameObject pressed;
        static string current = "";
        internal static string pendingScene;
        internal static int frame;
        static int fixedDone;
        internal static double now;
        internal static long stamps;

        public static bool Quitting { get; internal set; }
        public static string CurrentScene => current;
        public static IEnumerable<GameObject> Objects => scene.Where(g => !g.dead).ToArray();
        public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }
        public static void LoadScene(string name) { pendingScene = null; DoLoad(name); Step(); }
        public static void Run(float seconds) { for (int i = (int)Math.Round(seconds * 60f); i > 0; i--) Step(); }
        public static void PointerDown(float x, float y) => pointer.Enqueue(new Vector3(x, y, 1));
        public static void PointerMove(float x, float y) => pointer.Enqueue(new Vector3(x, y, 0));
        public static void PointerUp() => pointer.Enqueue(new Vector3(0, 0, 2));
        public static void PressKey(KeyCode key) => pendingKeys.Add(key);

        public static void Prefab(GameObject go)
        {
            if (go.tr.par != null) { go.tr.par.kids.Remove(go.tr); go.tr.par = null; }
            foreach (GameObject g in Tree(go)) { g.inScene = false; g.wasActive = false; scene.Remove(g); }
            go.selfActive = true;
            prefabs.Add(go);
        }

        public static void Reset()
        {
            foreach (GameObject g in scene.Concat(prefabs).ToArray()) Kill(g, false);
            foreach (List<GameObject> l in new[] { scene, prefabs }) l.Clear();
            behaviours.Clear(); Physics2D.colliders.Clear(); routines.Clear(); invokes.Clear(); destroys.Clear(); scenes.Clear();
            current = ""; pendingScene = null; frame = 0; fixedDone = 0; now = 0;
            PlayerPrefs.Forget(); Camera.ResetMain();
            pointer.Clear(); pendingKeys.Clear(); Input.keys.Clear(); pressed = null;
            Input.held = Input.down = Input.up = false; Input.mouse = Vector3.zero;
            Quitting = false;
        }

        public static void Step()
        {
            frame++; now = frame / 60.0;
            behaviours.RemoveAll(b => b.dead);
            Physics2D.colliders.RemoveAll(c => c.dead);
            BeginInput();
            RunStarts();
            // Fixed steps follow the frame count, not fixedDeltaTime: target = frame*5/6, so by
            // frame 6 five FixedUpdate calls have run, which is 50 per simulated second whatever
            // fixedDeltaTime holds.
            for (int target = frame * 5 / 6; fixedDone < target; fixedDone++)
            {
                Time.inFixed = true;
                RunStarts();
                foreach (MonoBehaviour b in Ready()) if (b.started && Runs(b)) Guard(b.fupd);
                Time.inFixed = false;
            }
            MouseEvents();
            RunStarts();
            foreach (MonoBehaviour b in Ready()) if (b.started && Runs(b)) Guard(b.upd);
            RunRoutines();
            RunInvokes();
            foreach (MonoBehaviour b in Ready()) if (b.started && Runs(b)) Guard(b.lupd);
            EndFrame();
        }

        // ---- lifecycle ----
        static MonoBehaviour[] Ready() => behaviours.ToArray();
        static bool Runs(MonoBehaviour b) => !b.dead && b.enabled && b.go.activeInHierarchy;
        static void RunStarts()
        {
            foreach (MonoBehaviour b in Ready())
                if (!b.started && b.awoken && Runs(b))
                {
                    b.started = true;
                    b.upd = Del(b, "Update"); b.fupd = Del(b, "FixedUpdate"); b.lupd = Del(b, "LateUpdate");
                    Call(b, "Start");
                }
        }
        internal static void Attached(Component c)
        {
            if (c is MonoBehaviour m) behaviours.Add(m);
            if (c is Collider2D col) Physics2D.colliders.Add(col);
        }
        internal static void Wake(Component c)
        {
            c.awoken = true;
            Call(c, "Awake");
            if (c is Behaviour b && b.enabled && !c.dead && c.go.activeInHierarchy) Call(c, "OnEnable");
        }
        internal static void Sync(GameObject g)
        {
            bool act = g.activeInHierarchy;
            if (act == g.wasActive) return;
            g.wasActive = act;
            foreach (Component c in g.comps.ToArray())
            {
                if (c.dead) continue;
                if (act)
                {
                    if (!g.activeInHierarchy) break;
                    if (!c.awoken) Wake(c);
                    else if (c is Behaviour b && b.enabled) Call(c, "OnEnable");
                }
                else
                {
                    if (c is MonoBehaviour m) StopRoutines(m);
                    if (c.awoken && c is Behaviour b && b.enabled) Call(c, "OnDisable");
                }
            }
            foreach (Transform k in g.tr.kids.ToArray()) Sync(k.gameObject);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo mi)) return mi;
            for (Type t = type; mi == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = mi;
        }
        static Action Del(MonoBehaviour b, string name)
        {
            MethodInfo mi = Find(b.GetType(), name);
            return mi != null && mi.ReturnType == typeof(void) ? (Action)mi.CreateDelegate(typeof(Action), b) : null;
        }
        internal static void Call(Component c, string name)
        {
            MethodInfo mi = Find(c.GetType(), name);
            if (mi == null) return;
            try
            {
                if (mi.Invoke(c, null) is IEnumerator e && c is MonoBehaviour m) m.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }
        static void Guard(Action a)
        {
            if (a == null) return;
            try { a(); } catch (Exception e) { LogException(e); }
        }
        static void LogException(Exception e) => Console.Out.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);

        // ---- coroutines and Invoke ----
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            routines.Add(co);
            Advance(co);
            return co;
        }
        internal static void StopRoutines(MonoBehaviour owner) { foreach (Coroutine c in routines) if (c.owner == (object)owner) c.done = true; }
        static void Advance(Coroutine co)
        {
            co.waitFor = null; co.resumeTime = 0;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); } catch (Exception e) { LogException(e); co.done = true; return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                // Any yield other than WaitForSeconds or a Coroutine, null included, resumes in
                // the next frame's pass after Update.
                co.resumeFrame = frame + 1;
                if (y is WaitForSeconds w) co.resumeTime = now + w.seconds;
                else if (y is Coroutine c) co.waitFor = c;
                return;
            }
        }
        static void RunRoutines()
        {
            foreach (Coroutine co in routines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.dead || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                if (frame >= co.resumeFrame && (co.waitFor != null ? co.waitFor.done : now >= co.resumeTime - 1e-6)) Advance(co);
            }
            routines.RemoveAll(c => c.done);
        }
        static void RunInvokes()
        {
            foreach (Pending p in invokes.Where(p => p.due <= now + 1e-6).OrderBy(p => p.due).ToList())
            {
                if (!invokes.Remove(p) || p.owner.dead) continue;
                if (Find(p.owner.GetType(), p.method) == null) Debug.LogError("Trying to Invoke method: " + p.owner.GetType().Name + "." + p.method + " couldn't be called.");
                else Call(p.owner, p.method);
            }
        }

        // ---- input ----
        static void BeginInput()
        {
            Input.down = Input.up = false;
            Input.keys = pendingKeys; pendingKeys = new HashSet<KeyCode>();
            bool moved = false;
            // At most one press or release is applied per frame, and a release queued behind moves
            // waits for the next Step, so a tap takes at least two frames.
            while (pointer.Count > 0)
            {
                Vector3 e = pointer.Peek();
                if (e.z == 2f && moved) break;
                pointer.Dequeue();
                if (e.z == 2f) { Input.held = false; Input.up = true; break; }
                // Maps world units to pixels at 120 per unit with the origin at screen centre:
                // world (0,0) gives (540,960), half of 1080 by 1920.
                Input.mouse = new Vector3((e.x + 4.5f) * 120f, (e.y + 8f) * 120f, 0f);
                if (e.z == 1f) { Input.held = Input.down = true; break; }
                moved = true;
            }
        }
        /// <summary>
        /// Only OnMouseDown, OnMouseDrag and OnMouseUp reach the pressed object; Unity's
        /// OnMouseEnter, OnMouseExit, OnMouseOver and OnMouseUpAsButton are never sent.
        /// </summary>
        static void MouseEvents()
        {
            if (Input.down)
            {
                pressed = HitTest(Camera.main.ScreenToWorldPoint(Input.mouse));
                if (pressed != null) Send(pressed, "OnMouseDown");
            }
            else if (Input.up)
            {
                if (pressed != null) Send(pressed, "OnMouseUp");
                pressed = null;
            }
            else if (Input.held && pressed != null) Send(pressed, "OnMouseDrag");
        }
        static GameObject HitTest(Vector2 p)
        {
            Collider2D best = null;
            foreach (Collider2D c in Physics2D.colliders)
                if (c.Live && c.gameObject.layer != 2 && c.OverlapPoint(p) && (best == null || c.transform.position.z < best.transform.position.z)) best = c;
            return best != null ? best.gameObject : null;
        }
        static void Send(GameObject g, string method)
        {
            if (!g.activeInHierarchy) return;
            foreach (Component c in g.comps.ToArray()) if (c is MonoBehaviour && !c.dead) Call(c, method);
        }

        // ---- destruction and scenes ----
        internal static void ScheduleDestroy(Object o, float t)
        {
            if (o != null) destroys.Add(new KeyValuePair<Object, double>(o, now + t));
        }
        static void EndFrame()
        {
            // Repeats so that destroys scheduled with no delay during OnDestroy still happen in
            // this frame, before any pending scene load.
            while (true)
            {
                var due = destroys.Where(d => d.Value <= now + 1e-6).ToList();
                if (due.Count == 0) break;
                destroys.RemoveAll(d => d.Value <= now + 1e-6);
                foreach (var d in due) DestroyNow(d.Key, true);
            }
            if (pendingScene != null) { string s = pendingScene; pendingScene = null; DoLoad(s); }
        }
        internal static void DestroyNow(Object o, bool notify)
        {
            if (ReferenceEquals(o, null) || o.dead) return;
            if (o is GameObject g) { Kill(g, notify); g.tr.par?.kids.Remove(g.tr); }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c) { KillComponents(new[] { c }, notify); c.go.comps.Remove(c); }
            else o.dead = true;
        }
        static List<GameObject> Tree(GameObject g)
        {
            var list = new List<GameObject> { g };
            for (int i = 0; i < list.Count; i++) foreach (Transform k in list[i].tr.kids) list.Add(k.gameObject);
            return list;
        }
        static void Kill(GameObject root, bool notify)
        {
            List<GameObject> tree = Tree(root);
            KillComponents(tree.SelectMany(g => g.comps).ToArray(), notify);
            foreach (GameObject g in tree) { g.dead = true; g.inScene = false; scene.Remove(g); }
        }
        static void KillComponents(Component[] comps, bool notify)
        {
            if (notify)
                foreach (Component c in comps)
                    if (c is MonoBehaviour m && c.awoken && !c.dead)
                    {
                        if (m.enabled && c.go.wasActive) Call(c, "OnDisable");
                        Call(c, "OnDestroy");
                    }
            foreach (Component c in comps)
            {
                if (c is MonoBehaviour m) { StopRoutines(m); invokes.RemoveAll(p => p.owner == (object)m); }
                c.dead = true;
            }
        }
        static void DoLoad(string name)
        {
            // Only roots are destroyed here; their children go with them through Kill, and roots
            // flagged keep survive.
            foreach (GameObject g in scene.ToArray()) if (!g.dead && g.tr.par == null && !g.keep) DestroyNow(g, true);
            current = name;
            if (scenes.TryGetValue(name, out Action build)) build();
            else Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
        }

        // ---- Instantiate ----
        internal static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var sources = new List<Component>();
            GameObject root = CopyTree(src, map, sources);
            foreach (Component s in sources) CopyFields(s, map[s], map, true);
            root.name = src.name + "(Clone)";
            Transform rt = root.tr;
            if (parent != null) rt.SetParent(parent, false);
            if (parent == null || worldStays) { rt.position = src.tr.position; rt.rotation = src.tr.rotation; }
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            foreach (GameObject g in Tree(root)) { g.inScene = true; scene.Add(g); }
            foreach (Component c in map.Values.OfType<Component>()) Attached(c);
            Sync(root);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }
        static GameObject CopyTree(GameObject s, Dictionary<Object, Object> map, List<Component> sources)
        {
            var g = new GameObject(s.name, false) { layer = s.layer, selfActive = s.selfActive };
            if (s.tr is RectTransform) g.AddComponent(typeof(RectTransform));
            map[s] = g;
            foreach (Component c in s.comps)
            {
                if (c.dead) continue;
                Component n = c is Transform ? g.tr : (Component)Activator.CreateInstance(c.GetType(), true);
                if (n != g.tr) { n.go = g; g.comps.Add(n); }
                map[c] = n; sources.Add(c);
            }
            foreach (Transform k in s.tr.kids)
            {
                GameObject kg = CopyTree(k.gameObject, map, sources);
                kg.tr.par = g.tr; g.tr.kids.Add(kg.tr);
            }
            return g;
        }
        // Copies what Unity serializes: public and [SerializeField] fields (every field of engine types), references into the copy remapped.
        static void CopyFields(object s, object d, Dictionary<Object, Object> map, bool component)
        {
            for (Type t = s.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = component && (t.Namespace ?? "").StartsWith("UnityEngine");
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || !Serialized(f.FieldType)) continue;
                    if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) f.SetValue(d, CopyValue(f.GetValue(s), map));
                }
            }
        }
        static bool Serialized(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return false;
            return t.IsValueType || t.IsSerializable;
        }
        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (v is Array a)
            {
                Array b = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) b.SetValue(CopyValue(a.GetValue(i), map), i);
                return b;
            }
            if (v is IList l && t.IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object x in l) n.Add(CopyValue(x, map));
                return n;
            }
            if (t.IsClass && !(v is string))
            {
                object n = Activator.CreateInstance(t, true);
                CopyFields(v, n, map, false);
                return n;
            }
            return v;
        }
    }
}
