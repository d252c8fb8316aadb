// Stand-in for the Unity engine (UnityEngine), which can't run here: box colliders and linecasts,
// bodies that fall, and a perspective camera's projections. There is no collision response.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Cast(start, end, ~(1 << 2), out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Cast(start, end, layerMask, out _);

        /// <summary>The nearest enabled box, on the mask's layers, that the segment enters, among active objects.</summary>
        static bool Cast(Vector3 start, Vector3 end, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = default;
            double nearest = 2;
            foreach (Collider c in Engine.components.OfType<Collider>())
            {
                if ((layerMask & 1 << c.gameObject.layer) == 0 || !c.enabled || !c.gameObject.activeInHierarchy)
                    continue;
                double t = c.Enter(start, end);
                if (t >= 0 && t < nearest)
                {
                    nearest = t;
                    hitInfo.collider = c;
                }
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>A box: a center and a size in its object's space, turned with the object.</summary>
    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
        public bool enabled { get; set; } = true;

        /// <summary>
        /// Where the segment enters the box, 0 at start and 1 at end, or -1 when it misses it or
        /// starts inside it. The box is the bounds of its turned corners.
        /// </summary>
        internal double Enter(Vector3 start, Vector3 end)
        {
            Quaternion r = transform.rotation;
            Vector3 c = transform.TransformPoint(center);
            Vector3 half = Vector3.Abs(r * new Vector3(size.x / 2, 0, 0)) + Vector3.Abs(r * new Vector3(0, size.y / 2, 0)) + Vector3.Abs(r * new Vector3(0, 0, size.z / 2));
            double[] s = { start.x, start.y, start.z }, d = { end.x - (double)start.x, end.y - (double)start.y, end.z - (double)start.z };
            double[] lo = { c.x - half.x, c.y - half.y, c.z - half.z }, hi = { c.x + half.x, c.y + half.y, c.z + half.z };
            double enter = 0, exit = 1;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                inside &= s[i] > lo[i] && s[i] < hi[i];
                if (d[i] == 0)
                {
                    if (s[i] < lo[i] || s[i] > hi[i])
                        return -1;
                    continue;
                }
                double t1 = (lo[i] - s[i]) / d[i], t2 = (hi[i] - s[i]) / d[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return inside || enter > exit ? -1 : enter;
        }
    }

    /// <summary>Falls under gravity while it is not kinematic.</summary>
    public class Rigidbody : Component
    {
        bool kinematic;
        Vector3 velocity;

        public bool isKinematic
        {
            get => kinematic;
            set
            {
                kinematic = value;
                if (value)
                    velocity = Vector3.zero;
            }
        }

        internal void Fall()
        {
            velocity += new Vector3(0, -9.81f, 0) * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
        }
    }

    /// <summary>A perspective camera; the screen is Screen's, in pixels from the bottom left.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        /// <summary>The first camera made.</summary>
        public static Camera main => Engine.components.OfType<Camera>().FirstOrDefault();

        float HalfHeight(float depth) => depth * MathF.Tan(fieldOfView * MathF.PI / 360f);

        /// <summary>z is the depth along the camera's forward.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(p.z), w = h * Screen.width / Screen.height;
            return new Vector3((p.x / w + 1) * Screen.width / 2, (p.y / h + 1) * Screen.height / 2, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z), w = h * Screen.width / Screen.height;
            return transform.TransformPoint(new Vector3((position.x * 2 / Screen.width - 1) * w, (position.y * 2 / Screen.height - 1) * h, position.z));
        }
    }
}
