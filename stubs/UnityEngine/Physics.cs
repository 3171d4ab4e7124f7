// Stand-in for Unity's physics, plain (no solver): every collider answers with its world axis-aligned
// box (a box's or mesh's rotated box; a sphere's centre ± radius; a capsule's end points ± radius).
// Queries, trigger events and a simple integration step for non-kinematic bodies; joints hold their
// settings only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    /// <summary>
    /// Only the Force mode exists here. Unity also offers Acceleration, Impulse and VelocityChange.
    /// </summary>
    public enum ForceMode { Force }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        // The collider's box in its own space, before the transform.
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);

        internal virtual Bounds WorldBox(Vector3 position, Quaternion rotation)
        {
            var lb = LocalBox;
            var scale = transform.lossyScale;
            var b = new Bounds(position + rotation * Vector3.Scale(scale, lb.center), Vector3.zero);
            var mn = lb.min; var mx = lb.max;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(position + rotation * Vector3.Scale(scale,
                    new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z)));
            return b;
        }
        public Bounds bounds => WorldBox(transform.position, transform.rotation);
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        internal bool Live => m_Enabled && !m_Destroyed && gameObject.inScene && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds WorldBox(Vector3 position, Quaternion rotation)
        {
            var s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(position + rotation * Vector3.Scale(s, center), Vector3.one * r * 2f);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        // The segment between the two end spheres, grown by the radius (scaled by the wider cross axis).
        internal override Bounds WorldBox(Vector3 position, Quaternion rotation)
        {
            var s = transform.lossyScale;
            int d = Mathf.Clamp(direction, 0, 2);
            float r = radius * Mathf.Max(Mathf.Abs(s[(d + 1) % 3]), Mathf.Abs(s[(d + 2) % 3]));
            var half = Vector3.zero;
            half[d] = Mathf.Max(0f, height * Mathf.Abs(s[d]) * 0.5f - r);
            var c = position + rotation * Vector3.Scale(s, center);
            return Physics.CapsuleBox(c - rotation * half, c + rotation * half, r);
        }
    }

    // Plain: a mesh answers with the unit box around its transform.
    public class MeshCollider : Collider
    {
        public bool convex;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        internal Vector3? movePosition;
        internal Vector3 force;

        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 p) => movePosition = p;
        /// <summary>
        /// The mode is ignored and every call adds to the force that Integrate divides by mass.
        /// Unity treats Impulse and VelocityChange as instant velocity changes, and treats
        /// Acceleration without dividing by mass.
        /// </summary>
        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) => force += f;

        internal void Integrate(float dt)
        {
            if (movePosition is Vector3 p) { transform.position = p; movePosition = null; }
            if (isKinematic) { force = Vector3.zero; return; }
            var v = linearVelocity + force / Mathf.Max(1e-6f, mass) * dt;
            if (useGravity) v += Physics.gravity * dt;
            v *= 1f / (1f + dt * linearDamping);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            linearVelocity = v;
            force = Vector3.zero;
            transform.position += v * dt;
            var w = angularVelocity * (1f / (1f + dt * angularDamping));
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            angularVelocity = w;
            if (w.sqrMagnitude > 1e-12f) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor, axis = Vector3.right;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class HingeJoint : Joint { }

    public class SpringJoint : Joint
    {
        public float spring = 10f, damper = 0.2f, minDistance, maxDistance;
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            ignored.Clear();
            touching.Clear();
        }

        static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q)
        {
            // UseGlobal always counts triggers here. This matches Unity only under its default
            // queriesHitTriggers setting, which this stub does not provide.
            bool triggers = q != QueryTriggerInteraction.Ignore;
            return Engine.allComponents.OfType<Collider>()
                .Where(c => c.Live && (mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)).ToList();
        }

        static bool RayAgainst(Bounds b, Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (!b.IntersectRay(ray, out float t) || t > maxDistance) return false;
            var p = ray.GetPoint(t);
            hit = new RaycastHit { point = p, distance = t, normal = FaceNormal(b, p, ray.direction), collider = c };
            return true;
        }

        static Vector3 FaceNormal(Bounds b, Vector3 p, Vector3 dir)
        {
            var mn = b.min; var mx = b.max;
            float best = float.PositiveInfinity; Vector3 n = -dir;
            for (int i = 0; i < 3; i++)
            {
                float dMin = Mathf.Abs(p[i] - mn[i]), dMax = Mathf.Abs(p[i] - mx[i]);
                if (dMin < best) { best = dMin; n = Vector3.zero; n[i] = -1f; }
                if (dMax < best) { best = dMax; n = Vector3.zero; n[i] = 1f; }
            }
            return n;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, q);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var list = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, q))
                if (RayAgainst(c.bounds, c, ray, maxDistance, out var h)) list.Add(h);
            return list.ToArray();
        }

        static int Fill(IEnumerable<Collider> found, Collider[] results)
        {
            int n = 0;
            foreach (var c in found) { if (n >= results.Length) break; results[n++] = c; }
            return n;
        }

        static Bounds OrientedBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            var b = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(center + orientation * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x,
                    (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
            return b;
        }

        internal static Bounds CapsuleBox(Vector3 p0, Vector3 p1, float radius)
        {
            var b = new Bounds(p0, Vector3.zero);
            b.Encapsulate(p1);
            b.size += Vector3.one * radius * 2f;
            return b;
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int mask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = OrientedBox(center, halfExtents, orientation);
            return Fill(Colliders(mask, q).Where(c => c.bounds.Intersects(box)), results);
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results,
            int mask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = CapsuleBox(point0, point1, radius);
            return Fill(Colliders(mask, q).Where(c => c.bounds.Intersects(box)), results);
        }

        // The capsule's box swept along the direction: a ray from its centre against each collider's box
        // grown by the capsule's half size. A collider already overlapping reports distance 0.
        public static int CapsuleCastNonAlloc(Vector3 point0, Vector3 point1, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int mask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = CapsuleBox(point0, point1, radius);
            var ray = new Ray(box.center, direction);
            int n = 0;
            foreach (var c in Colliders(mask, q))
            {
                if (n >= results.Length) break;
                var cb = c.bounds;
                if (cb.Intersects(box)) { results[n++] = new RaycastHit { point = Vector3.zero, normal = -ray.direction, distance = 0f, collider = c }; continue; }
                var grown = new Bounds(cb.center, cb.size + box.size);
                if (RayAgainst(grown, c, ray, maxDistance, out var h))
                {
                    h.point = cb.ClosestPoint(h.point);
                    results[n++] = h;
                }
            }
            return n;
        }

        // Smallest-axis overlap of the two boxes at the given poses; direction moves A out of B.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero; distance = 0f;
            var a = colliderA.WorldBox(positionA, rotationA);
            var b = colliderB.WorldBox(positionB, rotationB);
            float best = float.PositiveInfinity; int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float overlap = Mathf.Min(a.max[i], b.max[i]) - Mathf.Max(a.min[i], b.min[i]);
                if (overlap <= 0f) return false;
                if (overlap < best) { best = overlap; axis = i; }
            }
            direction[axis] = a.center[axis] >= b.center[axis] ? 1f : -1f;
            distance = best;
            return true;
        }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        /// <summary>
        /// The body is empty because every query here reads the transforms as they stand. Unity
        /// instead pushes pending transform changes into its physics scene at this call.
        /// </summary>
        public static void SyncTransforms() { }

        internal static void Step(float dt)
        {
            foreach (var rb in Engine.allComponents.OfType<Rigidbody>().ToList())
                if (!rb.m_Destroyed && rb.gameObject.inScene && rb.gameObject.activeInHierarchy) rb.Integrate(dt);
            // Only trigger enter events are raised. Solid colliders that meet get no contact
            // response and no OnCollision messages, unlike Unity.
            Triggers();
        }

        static void Triggers()
        {
            var cols = Colliders(AllLayers, QueryTriggerInteraction.Collide);
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < cols.Count(); i++)
            {
                var a = cols.ElementAt(i);
                for (int j = i + 1; j < cols.Count(); j++)
                {
                    var b = cols.ElementAt(j);
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
                    if (ignored.Contains((a, b)) || !a.bounds.Intersects(b.bounds)) continue;
                    now.Add((a, b));
                    // A pair already touching is skipped, and a pair that stops touching is simply
                    // dropped from the set. As a result, no OnTriggerStay or OnTriggerExit is
                    // sent, whereas Unity sends both.
                    if (touching.Contains((a, b)) || touching.Contains((b, a))) continue;
                    Notify(a, b);
                    if (a && b) Notify(b, a);
                }
            }
            touching = now;
        }

        static void Notify(Collider self, Collider other)
        {
            Engine.SendAll(self.gameObject, "OnTriggerEnter", other);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject && self && other) Engine.SendAll(rb.gameObject, "OnTriggerEnter", other);
        }
    }
}
