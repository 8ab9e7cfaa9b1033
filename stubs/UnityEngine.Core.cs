// Stand-in for the Unity engine (not the engine itself): objects, game objects, components and
// transforms, with the members that the game's scripts call and the engine's behaviour they rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        /// <summary>False when null or destroyed, as in the engine.</summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        /// <summary>Clones a game object, or a component's game object, with its children and components.</summary>
        public static Object Instantiate(Object original)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component c)
                    foreach (var field in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                        if (!field.IsInitOnly)
                            field.SetValue(pair.Value, CloneValue(field.GetValue(c), map));
            clone.name = source.name + "(Clone)";
            Engine.Awake(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.active = source.active;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1))
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out var clone) ? clone : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.destroyQueue.Add(obj);

        /// <summary>
        /// Casts to GameObject, so passing a component throws InvalidCastException in this stub,
        /// whereas Unity destroys just that component.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            var go = (GameObject)obj;
            go.transform.SetParent(null, false);
            Engine.roots.Remove(go);
            go.MarkDestroyed();
        }
    }

    public class ScriptableObject : Object { }

    public class Sprite : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public Transform transform { get; }

        /// <summary>A new object is a root of the scene; typeof(RectTransform) among the types makes its transform one.</summary>
        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            // Of the given types, only RectTransform is honoured and the others are ignored,
            // whereas Unity adds a component of each listed type.
            transform = (Transform)Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.roots.Add(this);
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
            foreach (var child in transform.children) child.gameObject.MarkDestroyed();
        }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Awake runs on behaviours that this makes active for the first time.</summary>
        public void SetActive(bool value)
        {
            active = value;
            if (value) Engine.Awake(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var c = (T)Attach(new T());
            Engine.Awake(this);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // The engine's old shortcuts.
        public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
        public Renderer renderer => GetComponent<Renderer>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;

        /// <summary>Runs to the first yield at once, then frame by frame while the object is active.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForFixedUpdate { }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition);
            set
            {
                if (_parent is null) { localPosition = value; return; }
                var p = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                var s = _parent.lossyScale;
                localPosition = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public void Rotate(Vector3 axis, float degrees) => localRotation = localRotation * Quaternion.AngleAxis(degrees, axis);

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            if (_parent is null) Engine.roots.Remove(gameObject);
            else _parent.children.Remove(this);
            _parent = parent;
            if (parent is null) Engine.roots.Add(gameObject);
            else parent.children.Add(this);
            if (!worldPositionStays) return;
            position = p;
            rotation = r;
            var ps = parent is null ? Vector3.one : parent.lossyScale;
            localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
        }

        public void SetSiblingIndex(int index)
        {
            var list = _parent is null ? Engine.roots.Select(g => g.transform).ToList() : _parent.children;
            list.Remove(this);
            list.Insert(Math.Min(index, list.Count), this);
            if (_parent is null)
            {
                Engine.roots.Clear();
                Engine.roots.AddRange(list.Select(t => t.gameObject));
            }
        }
    }

    public class RectTransform : Transform { }
}
