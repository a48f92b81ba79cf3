// Stands in for the Unity engine's math types, so the scripts in src/ build and run outside it.
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator *(float d, Vector2 v) => new(d * v.x, d * v.y);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);

        public float this[int i]
        {
            get => i == 0 ? x : i == 1 ? y : z;
            set
            {
                if (i == 0) x = value;
                else if (i == 1) y = value;
                else z = value;
            }
        }

        public float magnitude => MathF.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => a * (1 / d);
        // Equal within 1e-5, as the engine documents.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Project(Vector3 vector, Vector3 onNormal) =>
            Dot(onNormal, onNormal) < 1e-15f ? zero : onNormal * (Dot(vector, onNormal) / Dot(onNormal, onNormal));
        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) => vector - Project(vector, planeNormal);

        /// <summary>
        /// The angle between two directions in degrees, 0 when either is zero.
        /// </summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float lengths = from.magnitude * to.magnitude;
            return lengths < 1e-15f ? 0 : MathF.Acos(Mathf.Clamp(Dot(from, to) / lengths, -1, 1)) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Closes deltaTime / smoothTime of the gap each call, at no more than maxSpeed, so it
        /// comes within the 1e-5 of == of the target.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            Vector3 step = (target - current) * Mathf.Min(1, deltaTime / smoothTime);
            if (step.magnitude > maxSpeed * deltaTime) step = step.normalized * maxSpeed * deltaTime;
            currentVelocity = step / deltaTime;
            return current + step;
        }
    }

    public struct Quaternion
    {
        N.Quaternion q;

        Quaternion(N.Quaternion q)
        {
            this.q = q;
        }

        public static Quaternion identity => new(N.Quaternion.Identity);

        /// <summary>
        /// Turns z degrees about z, then x about x, then y about y.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) =>
            new(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));

        public static Quaternion Inverse(Quaternion rotation) => new(N.Quaternion.Inverse(rotation.q));

        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            // The cross product is the axis; adding the lengths to the dot product halves the angle.
            Vector3 axis = Vector3.Cross(from, to);
            return new(N.Quaternion.Normalize(new N.Quaternion(axis.x, axis.y, axis.z, from.magnitude * to.magnitude + Vector3.Dot(from, to))));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            N.Vector3 turned = N.Vector3.Transform(new N.Vector3(point.x, point.y, point.z), rotation.q);
            return new(turned.X, turned.Y, turned.Z);
        }

        /// <summary>
        /// The angles of Euler, each in 0..360, read back from where the rotation takes the axes.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 forward = this * new Vector3(0, 0, 1), right = this * new Vector3(1, 0, 0), up = this * Vector3.up;
                return new(Degrees(MathF.Asin(Mathf.Clamp(-forward.y, -1, 1))), Degrees(MathF.Atan2(forward.x, forward.z)), Degrees(MathF.Atan2(right.y, up.y)));
            }
        }

        static float Degrees(float radians) => (radians * Mathf.Rad2Deg + 360) % 360;
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;

        // Sign(0) is 1, as in the engine.
        public static float Sign(float f) => f >= 0 ? 1 : -1;
        public static float Abs(float f) => MathF.Abs(f);
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }
}
