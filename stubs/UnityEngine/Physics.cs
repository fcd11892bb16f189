// Stand-in for the Unity engine's physics: bodies move by their velocity with no gravity and no
// collision response; spheres and axis-aligned boxes answer ray casts, overlap queries and trigger events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        internal abstract Vector3 ClosestPoint(Vector3 point);
        internal abstract bool Cast(Vector3 origin, Vector3 direction, out float distance);
        internal bool Contains(Vector3 point) => Vector3.Distance(ClosestPoint(point), point) < 1e-5f;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 offset = point - transform.position;
            return offset.magnitude <= radius ? point : transform.position + offset.normalized * radius;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, out float distance)
        {
            Vector3 offset = origin - transform.position;
            float b = Vector3.Dot(offset, direction), disc = b * b - Vector3.Dot(offset, offset) + radius * radius;
            distance = -b - MathF.Sqrt(Math.Max(disc, 0));
            return disc >= 0 && distance >= 0;
        }
    }

    // Axis-aligned, centred on its position.
    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 c = transform.position;
            return new Vector3(Math.Clamp(point.x, c.x - size.x / 2, c.x + size.x / 2),
                Math.Clamp(point.y, c.y - size.y / 2, c.y + size.y / 2),
                Math.Clamp(point.z, c.z - size.z / 2, c.z + size.z / 2));
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, out float distance)
        {
            Vector3 c = transform.position;
            float near = 0, far = float.PositiveInfinity;
            bool Slab(float o, float d, float centre, float half)
            {
                if (MathF.Abs(d) < 1e-8f)
                {
                    return MathF.Abs(o - centre) <= half;
                }
                float t1 = (centre - half - o) / d, t2 = (centre + half - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                return near <= far;
            }
            bool hit = Slab(origin.x, direction.x, c.x, size.x / 2) && Slab(origin.y, direction.y, c.y, size.y / 2)
                && Slab(origin.z, direction.z, c.z, size.z / 2);
            distance = near;
            return hit;
        }
    }

    public static class Physics
    {
        internal static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders(int layerMask) =>
            Engine.Active<Collider>().Where(c => (layerMask >> c.gameObject.layer & 1) != 0);

        // The nearest hit; a collider that holds the ray's start is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1)
        {
            hitInfo = default;
            direction = direction.normalized;
            // The default mask of -1 takes all layers here, while Unity's default mask leaves out
            // the Ignore Raycast layer.
            foreach (Collider c in Colliders(layerMask))
            {
                if (!c.Contains(origin) && c.Cast(origin, direction, out float distance) && distance <= maxDistance
                    && (hitInfo.collider == null || distance < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = c, point = origin + direction * distance, distance = distance };
                }
            }
            return hitInfo.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => Vector3.Distance(c.ClosestPoint(position), position) <= radius).ToArray();

        /// <summary>
        /// Two boxes never touch here, since a sphere is always the shape tested against the other
        /// collider. Unity detects every pair of shapes.
        /// </summary>
        static bool Touch(Collider a, Collider b) =>
            a is SphereCollider s ? Vector3.Distance(b.ClosestPoint(s.transform.position), s.transform.position) <= s.radius
            : b is SphereCollider && Touch(b, a);

        // Moves the bodies, then tells both sides of each trigger and non-trigger pair that begins to overlap.
        internal static void Simulate()
        {
            foreach (Rigidbody body in Engine.Active<Rigidbody>())
            {
                body.transform.position += body.velocity * Time.deltaTime;
            }
            List<Collider> all = Engine.Active<Collider>();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Here no Rigidbody is needed on either side, two solid colliders get no
                    // OnCollisionEnter, and only OnTriggerEnter is sent, never Unity's
                    // OnTriggerStay or OnTriggerExit.
                    if (a.isTrigger != b.isTrigger && Touch(a, b) && now.Add((a, b)) && !contacts.Contains((a, b)))
                    {
                        Send(a, b);
                        Send(b, a);
                    }
                }
            }
            contacts = now;
        }

        static void Send(Collider to, Collider other)
        {
            foreach (MonoBehaviour script in to.gameObject.components.OfType<MonoBehaviour>())
            {
                Engine.Call(script, "OnTriggerEnter", other);
            }
        }
    }
}
