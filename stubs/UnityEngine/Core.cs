// Stand-in for Unity's object model and Transform, written for these scripts; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable 660, 661

namespace UnityEngine
{
    public class Object
    {
        static int ids;
        internal readonly int id = ++ids;
        internal bool destroyed, dying;
        string n = "";

        public string name { get { return (this as Component)?.go?.name ?? n; } set { n = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            return an || bn ? an && bn : (object)a == b;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static void Destroy(Object o) => Engine.doomed.Add(o);

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            var c = original as Component;
            var f = (c != null ? c.go : original as GameObject)?.factory;
            // Only an object that carries a factory can be copied, and anything else throws,
            // whereas Unity's Instantiate clones any object.
            if (f == null)
                throw new NotSupportedException("not a registered prefab");
            var g = f();
            g.factory = f;
            if (parent != null)
                g.transform.SetParent(parent, false);
            // The copy is always made active here, whereas a Unity clone keeps the active state of
            // its original.
            g.SetActive(true);
            return (T)(c != null ? g.GetComponent(c.GetType()) : (Object)g);
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool active = true;
        internal Func<GameObject> factory;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && ((object)transform.p == null || transform.p.go.activeInHierarchy);

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.go = this;
            comps.Add(transform);
            foreach (var t in components)
                AddComponent(t);
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
                Engine.Activate(this, !was);
        }

        /// <summary>
        /// A tag that is not defined simply compares false here, unlike Unity, which reports an
        /// error for an undefined tag.
        /// </summary>
        public bool CompareTag(string t) => tag == t;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
                return transform;
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            comps.Add(c);
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in r.types)
                    if (GetComponent(need) == null)
                        AddComponent(need);
            if (activeInHierarchy)
                Engine.Wake(c);
            return c;
        }

        public Component GetComponent(Type t) => comps.Find(t.IsInstanceOfType);
        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();

        public void SendMessage(string method, object value = null)
        {
            // A method that no component defines is passed over silently, whereas Unity's
            // SendMessage by default requires a receiver and logs an error when none is found.
            foreach (var c in comps.OfType<Behaviour>().ToArray())
                Engine.Send(c, method, value);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        bool on = true;
        internal bool awoken, live, started;
        public bool isActiveAndEnabled => live;

        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                if (awoken && go.activeInHierarchy)
                {
                    if (value)
                        Engine.Wake(this);
                    else
                        Engine.Sleep(this, false);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCo(this, routine);
        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Call { mb = this, name = methodName, at = Time.t + time });
        public void CancelInvoke() => CancelInvoke(null);

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(i => (object)i.mb == this && (methodName == null || i.name == methodName) && (i.dead = true));
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator e;
        internal MonoBehaviour mb;
        internal object wait;
        internal int frame;
        internal double at;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type[] types;
        public RequireComponent(params Type[] types) { this.types = types; }
    }

    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped here, while Unity's RangeAttribute keeps them in public fields
        /// for the Inspector slider.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    public sealed class SerializeField : Attribute { }

    public enum Space { World, Self }

    public class Transform : Component
    {
        internal Transform p;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;
        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Transform parent { get { return p; } set { SetParent(value); } }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        /// <summary>
        /// A root object always gets 0 here, while Unity gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => p == null ? 0 : p.kids.IndexOf(this);
        public Vector3 position { get { return p == null ? lp : p.TransformPoint(lp); } set { lp = p == null ? value : p.InverseTransformPoint(value); } }
        public Quaternion rotation { get { return p == null ? lr : p.rotation * lr; } set { lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; } }
        public Vector3 lossyScale => p == null ? ls : Vector3.Scale(p.lossyScale, ls);
        public Vector3 TransformPoint(Vector3 v) => p == null ? Local(v) : p.TransformPoint(Local(v));
        public Vector3 InverseTransformPoint(Vector3 v) => Div(Quaternion.Inverse(lr) * ((p == null ? v : p.InverseTransformPoint(v)) - lp), ls);
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);
        public void Translate(Vector3 translation, Space relativeTo = Space.Self) => position += relativeTo == Space.World ? translation : rotation * translation;
        Vector3 Local(Vector3 v) => lp + lr * Vector3.Scale(ls, v);
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            p?.kids.Remove(this);
            p = parent;
            p?.kids.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = Div(ws, p == null ? Vector3.one : p.lossyScale);
            }
            if (was != go.activeInHierarchy)
                Engine.Activate(go, !was);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.kids.Find(k => k.name == part)) == null)
                    return null;
            return t;
        }

        void Turn(Quaternion q, Space s)
        {
            if (s == Space.Self)
                lr = lr * q;
            else
                rotation = q * rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// anchoredPosition is just the x and y of localPosition, ignoring the anchors, the pivot
        /// and the parent's size, which Unity's value depends on. sizeDelta, the anchors and the
        /// pivot are only stored and drive no layout.
        /// </summary>
        public Vector2 anchoredPosition { get { return lp; } set { lp = new Vector3(value.x, value.y, lp.z); } }
    }
}
