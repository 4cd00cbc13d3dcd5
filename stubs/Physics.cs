// Plain stand-in for Unity's physics, with no solver: forces change velocity, a free body moves
// by its velocity, a jointed body keeps its place on its connected body turned to its joint's
// target rotation, and raycasts, triggers and collisions are found from sphere and box colliders.
using System.Collections.Generic;
using static System.MathF;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collision
    {
        public Vector3 relativeVelocity;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public float sleepThreshold, drag;
        internal Vector3 velocityChange;

        /// <summary>On a mass of 1: a force acts over the step, an impulse at once.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocityChange += force * (mode == ForceMode.Force ? Time.deltaTime : 1);
    }

    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 axis = Vector3.right, secondaryAxis = Vector3.up;
        public Quaternion targetRotation = Quaternion.identity;
        internal Vector3 anchor;
        internal Quaternion restRotation;
        internal bool anchored;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public Vector3 center;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal abstract bool Raycast(Vector3 origin, Vector3 direction, out float distance);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance)
        {
            Vector3 offset = origin - WorldCenter;
            float b = Vector3.Dot(offset, direction), c = Vector3.Dot(offset, offset) - radius * radius;
            distance = -b - Sqrt(Max(0, b * b - c));
            // A ray that starts inside a collider doesn't hit it, as in Unity.
            return c > 0 && b * b - c >= 0 && distance >= 0;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point) - center, half = size / 2;
            local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return transform.TransformPoint(local + center);
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance)
        {
            Vector3 o = transform.InverseTransformPoint(origin) - center;
            Vector3 d = transform.InverseTransformPoint(origin + direction) - center - o;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
            // Along an axis the ray doesn't move on, the infinities keep it between the slabs or miss.
            for (int i = 0; i < 3; i++)
            {
                float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                near = Max(near, Min(t1, t2));
                far = Min(far, Max(t1, t2));
            }
            distance = near;
            return near <= far && near >= 0;
        }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        /// <summary>The nearest hit on an active collider of the mask's layers, triggers included.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            direction = direction.normalized;
            hitInfo = new RaycastHit { distance = maxDistance };
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) != 0 && collider.Raycast(origin, direction, out float distance) && distance <= hitInfo.distance)
                    hitInfo = new RaycastHit { collider = collider, distance = distance, point = origin + direction * distance };
            }
            return hitInfo.collider != null;
        }

        internal static void Step(float deltaTime)
        {
            var bodies = Object.FindObjectsOfType<Rigidbody>();
            var before = bodies.Select(b => b.transform.position).ToArray();
            var joints = bodies.Select(b => b.GetComponent<ConfigurableJoint>()).Select(j => j?.connectedBody != null ? j : null).ToArray();
            for (int i = 0; i < bodies.Length; i++)
            {
                var body = bodies[i];
                if (!body.isKinematic)
                {
                    body.velocity = (body.velocity + body.velocityChange) / (1 + body.drag * deltaTime);
                    if (joints[i] != null) Follow(body.transform, joints[i]);
                    else body.transform.position += body.velocity * deltaTime;
                }
                body.velocityChange = Vector3.zero;
            }
            // A jointed body moves with its connected body, so its velocity is what it moved.
            for (int i = 0; i < bodies.Length; i++)
            {
                if (!bodies[i].isKinematic && joints[i] != null) bodies[i].velocity = (bodies[i].transform.position - before[i]) / deltaTime;
            }
            FindContacts();
        }

        /// <summary>Keeps the body's place on its connected body, turned about the joint's axis as far
        /// as the target rotation turns about joint space's X; like Unity's drive, the turn is inverse.</summary>
        static void Follow(Transform own, ConfigurableJoint joint)
        {
            Transform connected = joint.connectedBody.transform;
            if (!joint.anchored)
            {
                joint.anchored = true;
                joint.anchor = Quaternion.Inverse(connected.rotation) * (own.position - connected.position);
                joint.restRotation = Quaternion.Inverse(connected.rotation) * own.rotation;
            }
            Quaternion target = joint.targetRotation;
            float angle = 2 * Atan2(target.x, target.w) * Mathf.Rad2Deg;
            own.position = connected.position + connected.rotation * joint.anchor;
            own.rotation = connected.rotation * joint.restRotation * Quaternion.AngleAxis(-angle, joint.axis);
        }

        static void FindContacts()
        {
            var colliders = Object.FindObjectsOfType<Collider>();
            var attached = colliders.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody bodyA = attached[i], bodyB = attached[j];
                    // An object deactivated by an earlier message of this step gets no more.
                    if (!a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
                    if (bodyA == bodyB || (a.isTrigger && b.isTrigger) || !Touch(a, b) || Connected(bodyA, bodyB) || Connected(bodyB, bodyA)) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    if (a.isTrigger) a.gameObject.SendMessage("OnTriggerEnter", b);
                    else if (b.isTrigger) b.gameObject.SendMessage("OnTriggerEnter", a);
                    else
                    {
                        Vector3 relative = (bodyA?.velocity ?? Vector3.zero) - (bodyB?.velocity ?? Vector3.zero);
                        a.gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = relative });
                        b.gameObject.SendMessage("OnCollisionEnter", new Collision { relativeVelocity = -relative });
                    }
                }
            }
            touching = now;
        }

        /// <summary>Unity lets no collision happen between the two bodies of a joint.</summary>
        static bool Connected(Rigidbody body, Rigidbody other) => body != null && body.GetComponent<ConfigurableJoint>()?.connectedBody == other;

        static bool Touch(Collider a, Collider b)
        {
            if (a is BoxCollider) (a, b) = (b, a);
            if (a is not SphereCollider sphere) return false;
            Vector3 c = sphere.WorldCenter;
            if (b is SphereCollider other) return (other.WorldCenter - c).magnitude < sphere.radius + other.radius;
            return b is BoxCollider box && (box.ClosestPoint(c) - c).magnitude < sphere.radius;
        }
    }
}
