// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, the frame loop, time and cameras.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; once destroyed it compares equal to null.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                obj.OnDestroyed();
            }
        }

        /// <summary>
        /// The stand-in loads no scenes, so every object already lives for the whole run.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal virtual void OnDestroyed()
        {
            destroyed = true;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        /// <summary>
        /// Every object not yet destroyed, in the order it was made.
        /// </summary>
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        /// <summary>
        /// Listing typeof(RectTransform) makes the object's transform a RectTransform.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            Live.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public int layer;

        /// <summary>
        /// Every object of the stand-in lives in the one loaded scene.
        /// </summary>
        public SceneManagement.Scene scene => new SceneManagement.Scene(!destroyed);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds the component and runs its Awake at once, as the engine does.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => (c as Object) != null);

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            Behaviour[] disabled = value ? Array.Empty<Behaviour>() : transform.GetComponentsInChildren<Behaviour>();
            activeSelf = value;
            foreach (Behaviour behaviour in disabled)
            {
                Engine.Send(behaviour, "OnDisable");
            }
        }

        /// <summary>
        /// Destroys the children first, then each component: OnDisable for an active one, then
        /// OnDestroy.
        /// </summary>
        internal override void OnDestroyed()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.OnDestroyed();
            }
            foreach (Component component in components.ToArray())
            {
                component.OnDestroyed();
            }
            transform.SetParent(null, false);
            Live.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Looks on this object, then on each parent in turn.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// This object and all below it, depth first; inactive objects only when asked for.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(t.gameObject.components.OfType<T>().Where(c => (c as Object) != null));
            foreach (Transform child in t.children)
            {
                Collect(child, includeInactive, found);
            }
        }

        internal override void OnDestroyed()
        {
            if (gameObject.components.Contains(this))
            {
                if (this is Behaviour && gameObject.activeInHierarchy)
                {
                    Engine.Send(this, "OnDisable");
                }
                Engine.Send(this, "OnDestroy");
                gameObject.components.Remove(this);
            }
            base.OnDestroyed();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        internal bool started;
        public bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The stand-in runs no coroutines, so there is nothing to stop.
        /// </summary>
        public void StopAllCoroutines()
        {
        }
    }

    /// <summary>
    /// Position and scale in a parent's space; rotation only turns the object's own axes.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent => parentTransform;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + Scale(parent.lossyScale, localPosition, false);
            set => localPosition = parent == null ? value : Scale(parent.lossyScale, value - parent.position, true);
        }

        public Vector3 lossyScale => parent == null ? localScale : Scale(parent.lossyScale, localScale, false);

        /// <summary>
        /// The object's up axis, turned about z.
        /// </summary>
        public Vector3 up
        {
            get
            {
                float angle = 2f * (float)Math.Atan2(rotation.z, rotation.w);
                return new Vector3(-(float)Math.Sin(angle), (float)Math.Cos(angle), 0f);
            }
            set
            {
                float half = 0.5f * (float)Math.Atan2(-value.x, value.y);
                rotation = new Quaternion(0f, 0f, (float)Math.Sin(half), (float)Math.Cos(half));
            }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        public bool IsChildOf(Transform ancestor)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        private static Vector3 Scale(Vector3 scale, Vector3 v, bool divide) => divide
            ? new Vector3(scale.x != 0f ? v.x / scale.x : 0f, scale.y != 0f ? v.y / scale.y : 0f, scale.z != 0f ? v.z / scale.z : 0f)
            : new Vector3(scale.x * v.x, scale.y * v.y, scale.z * v.z);
    }

    /// <summary>
    /// A UI rectangle laid out in its parent's rect by anchors, pivot and size.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;

        /// <summary>
        /// The size is the parent's size between the anchors plus sizeDelta; x and y put the pivot
        /// at the origin. With no RectTransform parent the anchors span nothing.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = parent is RectTransform p ? new Vector2(p.rect.width, p.rect.height) : Vector2.zero;
                float width = parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float height = parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        /// <summary>
        /// The lower left corner's distance from the lower left anchor; setting it keeps offsetMax.
        /// </summary>
        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = new Vector2(value.x + sizeDelta.x * pivot.x, value.y + sizeDelta.y * pivot.y);
            }
        }

        /// <summary>
        /// The upper right corner's distance from the upper right anchor; setting it keeps offsetMin.
        /// </summary>
        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }

        internal static void Advance(float step)
        {
            deltaTime = unscaledDeltaTime = step;
            unscaledTime += step;
        }
    }

    /// <summary>
    /// The engine's player loop. Each frame advances the time, runs Start once for each new
    /// behaviour, then Update and LateUpdate for every active one, then rebuilds the dirty UI
    /// graphics.
    /// </summary>
    public static class Engine
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            List<Behaviour> behaviours = GameObject.Live.SelectMany(g => g.components).OfType<Behaviour>().ToList();
            foreach (Behaviour behaviour in behaviours.Where(b => b.isActiveAndEnabled && !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (Behaviour behaviour in behaviours)
                {
                    if (behaviour.isActiveAndEnabled)
                    {
                        Send(behaviour, message);
                    }
                }
            }
            UI.Graphic.RebuildDirty();
        }

        /// <summary>
        /// Calls the component's method of that name, of any access and on any base class, if it
        /// has one; an exception it throws comes out as itself.
        /// </summary>
        internal static void Send(Component component, string message)
        {
            Type type = component.GetType();
            if (!Methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Methods[(type, message)] = method;
            }
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Every live component of that type, active or not.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => GameObject.Live.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    /// <summary>
    /// An orthographic camera: it sees orthographicSize above and below its position, and that
    /// times aspect to each side.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public static Camera main { get; private set; }
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        private void Awake()
        {
            if (main == null)
            {
                main = this;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = position - transform.position;
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return transform.position + new Vector3((position.x - 0.5f) * 2f * orthographicSize * aspect, (position.y - 0.5f) * 2f * orthographicSize, position.z);
        }
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly bool valid;

        internal Scene(bool valid)
        {
            this.valid = valid;
        }

        public bool IsValid() => valid;
    }
}
