// Stand-in for the Unity engine (not the engine itself): the scene and the frame loop that the host
// calls: Awake where due, then 2D physics with its messages, then Update, then coroutines, then the
// destroys of the frame. What the engine calls and throws is logged, and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The scene's root objects, in hierarchy order.</summary>
        public static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool started;
        static int frame;
        internal static float realtime;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resumeAt;
            public int resumeFrame;
        }

        /// <summary>Empties the scene and the engine's state, for a new start in the same process.</summary>
        public static void Reset()
        {
            roots.Clear();
            destroyQueue.Clear();
            routines.Clear();
            contacts.Clear();
            Resources.assets.Clear();
            Input.axes.Clear();
            Input.mouseDown = false;
            started = false;
            frame = 0;
            realtime = Time.time = Time.deltaTime = 0;
            Time.timeScale = 1f;
            AudioListener.pause = false;
        }

        /// <summary>Every object of the scene, active or not, in hierarchy order.</summary>
        public static IEnumerable<GameObject> Objects()
        {
            foreach (var root in roots.ToList())
                foreach (var go in Tree(root))
                    yield return go;
        }

        static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                foreach (var d in Tree(child.gameObject))
                    yield return d;
        }

        static IEnumerable<T> Active<T>(IEnumerable<GameObject> objects) =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        /// <summary>One frame of the given length in seconds.</summary>
        public static void Frame(float step)
        {
            started = true;
            frame++;
            realtime += step;
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var root in roots.ToList()) Awake(root);
            Physics();
            foreach (var b in Active<MonoBehaviour>(Objects()))
                if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
            RunCoroutines();
            foreach (var o in destroyQueue.ToList())
                if (o) Object.DestroyImmediate(o);
            destroyQueue.Clear();
        }

        /// <summary>Awake, once, on each behaviour under go that is active in the scene, once the first frame has begun.</summary>
        internal static void Awake(GameObject go)
        {
            if (!started) return;
            foreach (var b in Active<MonoBehaviour>(Tree(go)))
                if (!b.awoken && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
        }

        /// <summary>Calls a behaviour's message method, if it has one; what it throws is logged.</summary>
        static void Call(MonoBehaviour b, string message, object arg = null)
        {
            var key = (b.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) return;
            try
            {
                method.Invoke(b, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        static void Send(GameObject go, string message, object arg)
        {
            if (!go.activeInHierarchy) return;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                Call(b, message, arg);
        }

        /// <summary>Bodies move by their velocity, then each pair of overlapping colliders gets its messages.</summary>
        static void Physics()
        {
            foreach (var body in Active<Rigidbody2D>(Objects()))
                body.transform.position += (Vector3)body.velocity * Time.deltaTime;
            var colliders = Active<Collider2D>(Objects()).Where(c => c.enabled).ToList();
            var touching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || ra == rb) continue;
                    var d = (Vector2)(a.transform.position - b.transform.position);
                    if (d.magnitude > a.Radius + b.Radius) continue;
                    touching.Add((a, b));
                    bool isNew = contacts.Add((a, b));
                    if (a.isTrigger || b.isTrigger)
                        Deliver(a, b, isNew ? "OnTriggerEnter2D" : "OnTriggerStay2D", false);
                    else
                        Deliver(a, b, isNew ? "OnCollisionEnter2D" : "OnCollisionStay2D", true);
                }
            foreach (var (a, b) in contacts.Where(p => !touching.Contains(p)).ToList())
            {
                contacts.Remove((a, b));
                if ((a.isTrigger || b.isTrigger) && a && b)
                    Deliver(a, b, "OnTriggerExit2D", false);
            }
        }

        /// <summary>Each collider's object, and its body's object, gets the message with the other collider.</summary>
        static void Deliver(Collider2D a, Collider2D b, string message, bool collision)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                if (!self.gameObject.activeInHierarchy || !other.gameObject.activeInHierarchy) continue;
                object arg = collision ? new Collision2D { collider = other } : other;
                var bodyObject = self.attachedRigidbody?.gameObject;
                Send(self.gameObject, message, arg);
                if (bodyObject != null && bodyObject != self.gameObject) Send(bodyObject, message, arg);
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { owner = owner, body = body };
            if (Advance(r)) routines.Add(r);
        }

        static bool Advance(Routine r)
        {
            try
            {
                if (!r.body.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return false;
            }
            r.resumeAt = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            r.resumeFrame = frame + 1;
            return true;
        }

        static void RunCoroutines()
        {
            foreach (var r in routines.ToList())
            {
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
                else if (frame >= r.resumeFrame && Time.time >= r.resumeAt && !Advance(r)) routines.Remove(r);
            }
        }
    }
}
