// Stand-in for Unity's player loop and trigger physics, written for these scripts; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Pair = System.Tuple<UnityEngine.SphereCollider, UnityEngine.SphereCollider>;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Call { public MonoBehaviour mb; public string name; public double at; public bool dead; }
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<Call> invokes = new List<Call>();
        static readonly List<Coroutine> cos = new List<Coroutine>();
        static readonly List<Action> later = new List<Action>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static HashSet<Pair> touching = new HashSet<Pair>();

        public static void Run(float seconds)
        {
            var clock = Stopwatch.StartNew();
            for (int i = 1; i <= Math.Round(seconds * 60); i++)
            {
                Step(1f / 60);
                Thread.Sleep((int)Math.Max(0, i * 1000 / 60 - clock.ElapsedMilliseconds));
            }
        }

        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.t += Time.deltaTime = dt * Time.timeScale;
            foreach (var a in Take(later))
                a();
            var bs = Live<Behaviour>().ToArray();
            foreach (var b in bs.Where(b => b.live && !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            // Triggers are tested once per frame, before Update, with no FixedUpdate and no
            // Rigidbody needed, whereas Unity reports them from its fixed-timestep physics step
            // and needs a Rigidbody on one side.
            Triggers();
            Each(bs, "Update");
            foreach (var c in cos.ToArray())
                if (!c.done && !(c.wait is WaitForEndOfFrame) && Ready(c))
                    Advance(c);
            foreach (var i in invokes.ToArray())
                if (!i.dead && Time.t >= i.at && invokes.Remove(i))
                    Send(i.mb, i.name);
            Each(bs, "LateUpdate");
            // OnGUI gets a single call per frame with no GUI events, while Unity may call it
            // several times a frame, at least once for layout and once for repaint.
            Each(bs, "OnGUI");
            foreach (var c in cos.ToArray())
                if (!c.done && c.wait is WaitForEndOfFrame)
                    Advance(c);
            cos.RemoveAll(c => c.done);
            while (doomed.Count > 0)
                foreach (var o in Take(doomed))
                    Kill(o);
        }

        public static void Reset()
        {
            foreach (var o in objects.SelectMany(g => g.comps.Concat<Object>(new[] { g })))
                o.destroyed = true;
            objects.Clear();
            doomed.Clear();
            invokes.Clear();
            cos.Clear();
            later.Clear();
            touching.Clear();
            Time.t = Time.deltaTime = Time.unscaledDeltaTime = Time.frameCount = 0;
            Time.timeScale = 1;
        }

        internal static void Later(Action a) => later.Add(a);
        internal static IEnumerable<T> Live<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<T>());

        static T[] Take<T>(List<T> list)
        {
            var a = list.ToArray();
            list.Clear();
            return a;
        }

        static void Each(Behaviour[] bs, string message)
        {
            foreach (var b in bs)
                if (b.live && b.started)
                    Send(b, message);
        }

        internal static void Send(Component c, string name, object arg = null)
        {
            MethodInfo m;
            var key = c.GetType() + "." + name;
            if (!methods.TryGetValue(key, out m))
                for (var t = c.GetType(); m == null && t != typeof(Component); t = t.BaseType)
                    methods[key] = m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(i => i.Name == name);
            if (m == null || c.destroyed)
                return;
            try
            {
                var r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }) as IEnumerator;
                if (r != null)
                    StartCo((MonoBehaviour)c, r);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void Activate(GameObject g, bool on)
        {
            foreach (var c in g.comps.ToArray())
                if (g.activeInHierarchy == on)
                {
                    if (on)
                        Wake(c);
                    else
                        Sleep(c, true);
                }
            foreach (var k in g.transform.kids.ToArray())
                if (k.go.active && g.activeInHierarchy == on)
                    Activate(k.go, on);
        }

        internal static void Wake(Component c)
        {
            var b = c as Behaviour;
            if (b == null || b.destroyed)
                return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.live && b.go.activeInHierarchy)
            {
                b.live = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Sleep(Component c, bool stop)
        {
            var b = c as Behaviour;
            if (stop)
                StopCos(c);
            if (b != null && b.live)
            {
                b.live = false;
                Send(b, "OnDisable");
            }
        }

        static void Kill(Object o)
        {
            if (o == null || o.dying)
                return;
            o.dying = true;
            var g = o as GameObject;
            var c = o as Component;
            if (g != null)
            {
                if (g.activeInHierarchy)
                {
                    g.active = false;
                    Activate(g, false);
                }
                foreach (var x in g.transform.kids.Select(k => k.go).Concat<Object>(g.comps).ToArray())
                    Kill(x);
                g.transform.p?.kids.Remove(g.transform);
                objects.Remove(g);
            }
            else if (c?.go?.dying == false)
                c.go.comps.Remove(c);
            Sleep(c, true);
            if ((c as Behaviour)?.awoken == true)
                Send(c, "OnDestroy");
            invokes.RemoveAll(i => (object)i.mb == o);
            o.destroyed = true;
        }

        internal static Coroutine StartCo(MonoBehaviour mb, IEnumerator e)
        {
            if (!mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started: " + mb.name + " is inactive");
                return null;
            }
            var c = new Coroutine { e = e, mb = mb };
            cos.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCos(Component c) => cos.ForEach(x => x.done |= (object)x.mb == c);

        static void Advance(Coroutine c)
        {
            try
            {
                c.done = !c.e.MoveNext();
            }
            catch (Exception ex)
            {
                c.done = true;
                Debug.LogError(ex);
            }
            object w = c.done ? null : c.e.Current;
            if (w is IEnumerator && !(w is CustomYieldInstruction))
                w = StartCo(c.mb, (IEnumerator)w);
            c.at = Time.t + ((w as WaitForSeconds)?.seconds ?? 0);
            c.wait = w;
            c.frame = Time.frameCount;
        }

        static bool Ready(Coroutine c)
        {
            object w = c.wait;
            if (w is Coroutine)
                return ((Coroutine)w).done;
            if (w is AsyncOperation)
                return ((AsyncOperation)w).isDone;
            if (w is CustomYieldInstruction)
                return !((CustomYieldInstruction)w).keepWaiting;
            return c.frame < Time.frameCount && Time.t >= c.at;
        }

        static void Triggers()
        {
            // Only sphere colliders take part, and each is centred on its transform's position,
            // since SphereCollider here has no center offset as Unity's does.
            var cs = Live<SphereCollider>().Where(s => s.enabled).OrderBy(s => s.id).ToList();
            var now = new HashSet<Pair>();
            for (int i = 0; i < cs.Count; i++)
                foreach (var b in cs.Skip(i + 1))
                    if ((object)cs[i].go != b.go && (cs[i].isTrigger || b.isTrigger) && Vector3.Distance(cs[i].transform.position, b.transform.position) < cs[i].worldRadius + b.worldRadius)
                        now.Add(Tuple.Create(cs[i], b));
            var was = touching;
            touching = now;
            foreach (var p in was.Where(p => !now.Contains(p)))
                Fire(p, "OnTriggerExit");
            foreach (var p in now)
                Fire(p, was.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
        }

        static void Fire(Pair p, string message)
        {
            foreach (var c in p.Item1.go.comps.OfType<MonoBehaviour>().ToArray())
                Send(c, message, p.Item2);
            foreach (var c in p.Item2.go.comps.OfType<MonoBehaviour>().ToArray())
                Send(c, message, p.Item1);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        internal float worldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }
}
