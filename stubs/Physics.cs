// Stands in for the Unity engine's physics, so the scripts in src/ build and run outside it.
namespace UnityEngine
{
    public enum ForceMode { Acceleration, VelocityChange }

    /// <summary>
    /// A body that the physics step moves. Its position and rotation are its transform's.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        internal Vector3 acceleration, velocityChange;
        internal Vector3? moveTarget;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation => transform.rotation;

        // Forces are gathered here and applied at the physics step.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (mode == ForceMode.Acceleration) acceleration += force;
            else velocityChange += force;
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(rotation * force, mode);

        public void MovePosition(Vector3 position) => moveTarget = position;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    /// <summary>
    /// A box turned with its transform, its size in world units.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        // How deep a sphere sinks into the box, and the world normal that pushes it out. A
        // negative depth is the gap between them.
        internal float Sink(Vector3 sphere, float radius, out Vector3 normal)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (sphere - transform.position) - center, closest = local;
            for (int i = 0; i < 3; i++) closest[i] = Mathf.Clamp(local[i], -size[i] / 2, size[i] / 2);
            normal = (local - closest).normalized;
            float depth = radius - (local - closest).magnitude;
            if (normal == Vector3.zero)
            {
                // A centre inside the box leaves through the nearest face.
                int axis = 0;
                for (int i = 1; i < 3; i++)
                {
                    if (size[i] / 2 - Mathf.Abs(local[i]) < size[axis] / 2 - Mathf.Abs(local[axis])) axis = i;
                }
                normal[axis] = Mathf.Sign(local[axis]);
                depth = radius + size[axis] / 2 - Mathf.Abs(local[axis]);
            }
            normal = transform.rotation * normal;
            return depth;
        }
    }

    /// <summary>
    /// Upright along its transform's up, centred on it.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2;
    }

    public struct RaycastHit
    {
        public Vector3 normal;
        public Transform transform;
    }

    public static class Physics
    {
        public static Vector3 gravity = new(0, -9.81f, 0);
        internal static readonly HashSet<(Rigidbody, BoxCollider)> overlaps = new();

        static IEnumerable<BoxCollider> Solids => Engine.All<BoxCollider>().Where(box => !box.isTrigger);

        /// <summary>
        /// Moves the sphere along in steps of 0.01 until it sinks into a solid box that it moves
        /// into, so a cast that starts touching a box hits it at distance 0.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var solids = Solids.ToList();
            for (float distance = 0; distance <= maxDistance; distance += 0.01f)
            {
                foreach (var box in solids)
                {
                    if (box.Sink(origin + direction.normalized * distance, radius, out Vector3 normal) > 0 && Vector3.Dot(normal, direction) < 0)
                    {
                        hitInfo = new RaycastHit { normal = normal, transform = box.transform };
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the bodies, then tells the behaviours of a body and of a trigger box when the
        /// body's centre comes into or leaves the box.
        /// </summary>
        internal static void Step()
        {
            float deltaTime = Time.deltaTime;
            // Kinematic bodies move first, so a body standing on one is lifted in the same step.
            foreach (var body in Engine.All<Rigidbody>().OrderBy(body => !body.isKinematic))
            {
                if (body.isKinematic)
                {
                    Vector3 target = body.moveTarget ?? body.position;
                    body.velocity = (target - body.position) / deltaTime;
                    body.position = target;
                }
                else
                {
                    body.velocity += (gravity + body.acceleration) * deltaTime + body.velocityChange;
                    body.position += body.velocity * deltaTime;
                    if (body.GetComponent<CapsuleCollider>() is CapsuleCollider capsule) PushOut(body, capsule);
                }
                body.moveTarget = null;
                body.acceleration = body.velocityChange = Vector3.zero;
            }
            foreach (var body in Engine.All<Rigidbody>())
            {
                foreach (var box in Engine.All<BoxCollider>().Where(box => box.isTrigger))
                {
                    bool inside = box.Sink(body.position, 0, out _) >= 0;
                    if (inside ? !overlaps.Add((body, box)) : !overlaps.Remove((body, box))) continue;
                    string message = inside ? "OnTriggerEnter" : "OnTriggerExit";
                    Engine.Send(body.gameObject, message, box);
                    Engine.Send(box.gameObject, message, body.GetComponent<Collider>());
                }
            }
        }

        // Pushes the capsule, as three spheres along its axis, out of the solid boxes it sinks
        // into, and takes away its velocity into them.
        static void PushOut(Rigidbody body, CapsuleCollider capsule)
        {
            float reach = Mathf.Max(0, capsule.height / 2 - capsule.radius);
            for (int sphere = -1; sphere <= 1; sphere++)
            {
                foreach (var box in Solids)
                {
                    float depth = box.Sink(body.position + body.transform.up * (reach * sphere), capsule.radius, out Vector3 normal);
                    if (depth <= 0) continue;
                    body.position += normal * depth;
                    body.velocity -= normal * Mathf.Min(0, Vector3.Dot(body.velocity, normal));
                }
            }
        }
    }
}
