// The engine's stand-in, not Unity: the scene's objects and components that src/ calls, with the
// activation and messages that ../shared/UNITY_STANDIN.md describes. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Only a GameObject can be passed in this stub, since a component fails the cast. Unity's
        /// Destroy also removes a single component.
        /// </summary>
        public static void Destroy(Object obj) => Player.destroying.Add((GameObject)obj);
        public static void DontDestroyOnLoad(Object target) { }
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Player.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>()
                .Where(c => c is not Behaviour b || b.enabled).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Player.scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            // Deactivation sends no OnDisable here, unlike Unity.
            if (!was) Player.Activate(this);
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (activeInHierarchy && component is Behaviour b) b.Awaken();
            return component;
        }

        public T GetComponentInChildren<T>(bool includeInactive) where T : Component =>
            !includeInactive && !activeInHierarchy ? null
            : GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c is not null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        internal bool awake, started;
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                bool was = isEnabled;
                isEnabled = value;
                if (value && !was && awake && gameObject.activeInHierarchy) Send("OnEnable");
            }
        }

        internal void Awaken()
        {
            if (!awake) { awake = true; Send("Awake"); }
            if (isEnabled) Send("OnEnable");
        }

        // Calls a message by name, private or public; an exception is logged and the frame goes on.
        internal void Send(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => new Coroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Player.coroutines.Remove(routine);
        public void Invoke(string methodName, float time) => Player.invokes.Add((this, methodName, Time.time + time));
        public void CancelInvoke(string methodName) => Player.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles;
        /// <summary>
        /// rotation and localRotation are separate fields here that are not kept in step, unlike
        /// Unity, which derives one from the other.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            // Position only adds up the parents' offsets and ignores their rotation and scale,
            // which Unity applies.
            get => parent is null ? localPosition : parent.position + localPosition;
            set => localPosition = parent is null ? value : value - parent.position;
        }

        /// <summary>
        /// This only adds the offset. Unity's TransformPoint also applies rotation and scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 position) => this.position + position;
        /// <summary>
        /// This only matches a direct child's name, while Unity's Find also takes a slash-separated
        /// path.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public void SetParent(Transform p)
        {
            bool was = gameObject.activeInHierarchy;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (!was) Player.Activate(gameObject);
        }
    }

    public class RectTransform : Transform { }
}
