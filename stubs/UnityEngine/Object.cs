// Stands in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool dead;
        [NonSerialized] string objName = "";
        public virtual string name { get => objName; set => objName = value; }
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.dead;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => (o == null || o is Object) && this == (Object)o;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Host.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Host.ScheduleDestroy(obj, t);
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject g = obj as GameObject ?? (obj as Component)?.gameObject;
            // Keeps the whole hierarchy by flagging its root, even when obj sits on a child; Unity
            // accepts only root objects here and warns for a child instead.
            if (!ReferenceEquals(g, null)) g.transform.root.gameObject.keep = true;
        }
        public static T Instantiate<T>(T original) where T : Object => Host.Clone(original, null, true, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Host.Clone(original, null, true, position, rotation);
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool selfActive = true, inScene, keep, wasActive;
        public int layer;

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            tr = new Transform(); tr.go = this; comps.Add(tr);
            if (register) { inScene = true; wasActive = true; Host.scene.Add(this); }
        }
        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => inScene && !dead && selfActive && (tr.par == null || tr.par.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Host.Sync(this);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform)) return tr;
            if (t == typeof(RectTransform))
            {
                if (tr is RectTransform rt0) return rt0;
                var rt = new RectTransform(); rt.go = this; rt.CopyFrom(tr);
                comps[comps.IndexOf(tr)] = rt; tr = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this; comps.Add(c);
            Host.Attached(c);
            if (activeInHierarchy && wasActive) Host.Wake(c);
            return c;
        }
        public T GetComponent<T>()
        {
            foreach (Component c in comps) if (!c.dead && c is T x) return x;
            return default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, List<T> list, bool inactive)
        {
            if (!inactive && !g.activeInHierarchy) return;
            list.AddRange(g.comps.Where(c => !c.dead).OfType<T>());
            foreach (Transform k in g.tr.kids) Collect(k.gameObject, list, inactive);
        }
        public static GameObject Find(string name)
        {
            // Compares the full name only, so a name with '/' never matches; Unity's
            // GameObject.Find reads '/' as a path through the hierarchy.
            foreach (GameObject g in Host.scene) if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken, started;
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (awoken && go.activeInHierarchy) Host.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal Action upd, fupd, lupd;
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartRoutine(this, routine);
        public void StopAllCoroutines() => Host.StopRoutines(this);
        public void Invoke(string methodName, float time) => Host.invokes.Add(new Host.Pending { owner = this, method = methodName, due = Host.now + time });
        public void CancelInvoke() => Host.invokes.RemoveAll(p => p.owner == this);
        public void CancelInvoke(string methodName) => Host.invokes.RemoveAll(p => p.owner == this && p.method == methodName);
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal double resumeTime;
        internal Coroutine waitFor;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction { }

    public class Transform : Component
    {
        [NonSerialized] internal Transform par;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();
        [NonSerialized] internal long stamp;
        Vector3 lp; Quaternion lr = Quaternion.identity; Vector3 ls = Vector3.one;
        internal void CopyFrom(Transform t)
        {
            lp = t.lp; lr = t.lr; ls = t.ls; par = t.par; kids = t.kids;
            if (par != null) par.kids[par.kids.IndexOf(t)] = this;
            foreach (Transform k in kids) k.par = this;
            Touch();
        }
        void Touch() { stamp = ++Host.stamps; }
        internal long WorldStamp() { long s = stamp; for (Transform p = par; p != null; p = p.par) if (p.stamp > s) s = p.stamp; return s; }

        public Vector3 localPosition { get => lp; set { lp = value; Touch(); } }
        public Quaternion localRotation { get => lr; set { lr = value; Touch(); } }
        public Vector3 localScale { get => ls; set { ls = value; Touch(); } }
        public Vector3 position
        {
            get => par == null ? lp : par.TransformPoint(lp);
            set => localPosition = par == null ? value : par.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => par == null ? lr : par.rotation * lr;
            set => localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale { get { Vector3 s = ls; for (Transform p = par; p != null; p = p.par) s = Vector3.Scale(s, p.ls); return s; } }
        public Vector3 up
        {
            get => rotation * Vector3.up;
            // Builds only a rotation about z from the x and y parts, dropping z: (1, 0, 0) gives
            // Atan2(-1, 0) = -90°. Unity turns the up axis onto the full 3D vector.
            set => rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(-value.x, value.y) * Mathf.Rad2Deg);
        }
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lp + lr * Vector3.Scale(ls, p);
            return par == null ? v : par.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (par != null) p = par.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(v.x / ls.x, v.y / ls.y, v.z / ls.z);
        }
        public void Rotate(float x, float y, float z) => localRotation = lr * Quaternion.Euler(x, y, z);

        public Transform parent { get => par; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.par != null) t = t.par; return t; } }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        /// <summary>
        /// Searches direct children by exact name; Unity's Transform.Find also follows a '/' path
        /// to deeper children.
        /// </summary>
        public Transform Find(string n) => kids.Find(k => k.name == n);
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position, wsc = lossyScale; Quaternion wr = rotation;
            par?.kids.Remove(this);
            par = p;
            p?.kids.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(wsc.x / ps.x, wsc.y / ps.y, wsc.z / ps.z);
            }
            Touch();
            Host.Sync(go);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
}
