// Stands in for the Unity engine's core and frame loop, so the scripts in src/ build and run
// outside it.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of the engine's objects. A set reference tests true, as in <c>if (box)</c>.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => o is not null;
    }

    /// <summary>
    /// An object of the level, holding its components.
    /// </summary>
    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public int layer;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// A part of a GameObject; its name is the object's.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name => gameObject.name;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    /// <summary>
    /// Position and rotation, held relative to the parent when there is one.
    /// </summary>
    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }

        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
    }

    /// <summary>
    /// Base of the scripts. The engine calls their Start, FixedUpdate, Update and trigger methods
    /// by name.
    /// </summary>
    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            // Runs to its first yield at once; the frame loop resumes it from then on.
            if (routine.MoveNext()) Engine.coroutines.Add(routine);
        }
    }

    public class ScriptableObject : Object
    {
    }

    /// <summary>
    /// The newest camera is the main one.
    /// </summary>
    public class Camera : Component
    {
        public static Camera main;

        public Camera()
        {
            main = this;
        }
    }

    public enum CursorLockMode { Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class Material : Object
    {
        public Color color;

        public Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
        }
    }

    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    public class SerializeField : Attribute
    {
    }

    public class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr) { }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }

    /// <summary>
    /// Plays the engine's frame loop over its one static world.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new();
        internal static List<IEnumerator> coroutines = new();
        static HashSet<MonoBehaviour> started = new();

        /// <summary>
        /// Starts an empty world, as loading an empty scene does.
        /// </summary>
        public static void NewWorld()
        {
            objects = new();
            coroutines = new();
            started = new();
            Physics.overlaps.Clear();
        }

        /// <summary>
        /// One frame: Start on new behaviours, FixedUpdate, the physics step, Update, then each
        /// running coroutine resumed once.
        /// </summary>
        public static void RunFrame()
        {
            foreach (var behaviour in All<MonoBehaviour>().Where(started.Add)) Call(behaviour, "Start");
            foreach (var behaviour in All<MonoBehaviour>()) Call(behaviour, "FixedUpdate");
            Physics.Step();
            foreach (var behaviour in All<MonoBehaviour>()) Call(behaviour, "Update");
            foreach (var routine in coroutines.ToList())
            {
                if (!routine.MoveNext()) coroutines.Remove(routine);
            }
        }

        internal static List<T> All<T>() => objects.SelectMany(o => o.components).OfType<T>().ToList();

        internal static void Send(GameObject target, string message, Collider other)
        {
            foreach (var behaviour in target.components.OfType<MonoBehaviour>().ToList()) Call(behaviour, message, other);
        }

        // The scripts' methods are private, so they are found by name.
        static void Call(MonoBehaviour behaviour, string message, params object[] args) =>
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);
    }
}
