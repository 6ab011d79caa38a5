// Stand-in for the Unity engine (not Unity's code): 2D physics without simulation. Bodies keep
// their state and take forces, masses come from their polygons, and the queries test the
// enabled polygon colliders of active objects in world space. Nothing moves by itself and no
// contact is detected.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }
    /// <summary>
    /// Only Discrete is offered; Unity's enum also has Continuous.
    /// </summary>
    public enum CollisionDetectionMode2D { Discrete }
    public class PhysicsMaterial2D : Object { }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;
        internal Vector2[] LocalPoints = new Vector2[0];
        [NonSerialized] Vector2[] World;
        [NonSerialized] Vector2 Min, Max;
        [NonSerialized] Vector3 CachedPosition, CachedScale;
        [NonSerialized] Quaternion CachedRotation;

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>The outline in world space, recomputed only when the transform has moved.</summary>
        internal Vector2[] WorldPoints()
        {
            Vector3 p = transform.position, s = transform.lossyScale;
            Quaternion r = transform.rotation;
            if (World != null && p.Equals(CachedPosition) && s.Equals(CachedScale) && r.x == CachedRotation.x && r.y == CachedRotation.y && r.z == CachedRotation.z && r.w == CachedRotation.w)
                return World;
            CachedPosition = p; CachedScale = s; CachedRotation = r;
            World = new Vector2[LocalPoints.Length];
            Min = new Vector2(float.MaxValue, float.MaxValue);
            Max = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < World.Length; i++)
            {
                Vector2 w = transform.TransformPoint(LocalPoints[i]);
                World[i] = w;
                Min = new Vector2(Math.Min(Min.x, w.x), Math.Min(Min.y, w.y));
                Max = new Vector2(Math.Max(Max.x, w.x), Math.Max(Max.y, w.y));
            }
            return World;
        }
        internal void Invalidate() => World = null;

        public bool OverlapPoint(Vector2 point)
        {
            var w = WorldPoints();
            if (w.Length < 3 || point.x < Min.x || point.x > Max.x || point.y < Min.y || point.y > Max.y) return false;
            bool inside = false;
            for (int i = 0, j = w.Length - 1; i < w.Length; j = i++)
                if ((w[i].y > point.y) != (w[j].y > point.y) && point.x < (w[j].x - w[i].x) * (point.y - w[i].y) / (w[j].y - w[i].y) + w[i].x)
                    inside = !inside;
            return inside;
        }

        internal bool OverlapCircle(Vector2 center, float radius)
        {
            var w = WorldPoints();
            if (w.Length < 3 || center.x + radius < Min.x || center.x - radius > Max.x || center.y + radius < Min.y || center.y - radius > Max.y) return false;
            if (OverlapPoint(center)) return true;
            for (int i = 0, j = w.Length - 1; i < w.Length; j = i++)
                if (Physics2D.SegmentDistance(center, w[j], w[i]) <= radius) return true;
            return false;
        }

        /// <summary>The fraction along the segment where it first touches the outline, or -1.</summary>
        internal float SegmentHit(Vector2 a, Vector2 b)
        {
            var w = WorldPoints();
            if (w.Length < 3 || Math.Max(a.x, b.x) < Min.x || Math.Min(a.x, b.x) > Max.x || Math.Max(a.y, b.y) < Min.y || Math.Min(a.y, b.y) > Max.y) return -1;
            if (OverlapPoint(a)) return 0;
            float best = -1;
            Vector2 d = b - a;
            for (int i = 0, j = w.Length - 1; i < w.Length; j = i++)
            {
                Vector2 e = w[i] - w[j];
                float den = d.x * e.y - d.y * e.x;
                if (den == 0) continue;
                Vector2 f = w[j] - a;
                float t = (f.x * e.y - f.y * e.x) / den, u = (f.x * d.y - f.y * d.x) / den;
                if (t >= 0 && t <= 1 && u >= 0 && u <= 1 && (best < 0 || t < best)) best = t;
            }
            return best;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        /// <summary>In the object's local space; copied in and out.</summary>
        public Vector2[] points
        {
            get => (Vector2[])LocalPoints.Clone();
            set { LocalPoints = (Vector2[])value.Clone(); Invalidate(); }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1;
        public float drag;
        public bool isKinematic;
        public CollisionDetectionMode2D collisionDetectionMode;
        float Mass = 1;
        bool AutoMass;
        [NonSerialized] internal Vector2? MoveTarget;

        public bool useAutoMass
        {
            get => AutoMass;
            set { if (AutoMass && !value) Mass = Shape(out _, out _); AutoMass = value; }
        }

        /// <summary>With useAutoMass, the area of the body's polygons at density 1.</summary>
        public float mass
        {
            get => AutoMass ? Shape(out _, out _) : Mass;
            set => Mass = value;
        }

        /// <summary>The centroid of the body's polygons, in its local space.</summary>
        public Vector2 centerOfMass { get { Shape(out var c, out _); return c; } }
        internal Vector2 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        /// <summary>Area, centroid and second moment (about the centroid, per unit density) of
        /// the polygon colliders on this body's object.</summary>
        float Shape(out Vector2 centroid, out float moment)
        {
            float area = 0, cx = 0, cy = 0, i0 = 0;
            // Only colliders on this same object count; Unity also counts colliders on child
            // objects that attach to the body.
            foreach (var c in gameObject.GetComponents<Collider2D>())
            {
                var p = c.LocalPoints;
                for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
                {
                    float cross = p[j].x * p[i].y - p[i].x * p[j].y;
                    area += cross;
                    cx += (p[j].x + p[i].x) * cross;
                    cy += (p[j].y + p[i].y) * cross;
                    i0 += cross * (p[j].x * p[j].x + p[j].x * p[i].x + p[i].x * p[i].x + p[j].y * p[j].y + p[j].y * p[i].y + p[i].y * p[i].y);
                }
            }
            area *= 0.5f;
            if (Math.Abs(area) < 1e-9f) { centroid = Vector2.zero; moment = 1; return 0; }
            centroid = new Vector2(cx / (6 * area), cy / (6 * area));
            moment = Math.Abs(i0 / 12f) - Math.Abs(area) * centroid.sqrMagnitude;
            return Math.Abs(area);
        }

        float Inertia()
        {
            float area = Shape(out _, out float moment);
            return area > 0 ? moment * mass / area : mass;
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic) return;
            // The velocity changes at once, while in Unity a force takes effect during the next
            // physics step, so velocity read right after the call is still the old value. Example:
            // force (10, 0) on mass 2 with fixedDeltaTime 0.02 adds 0.1 to x.
            velocity += force / mass * (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1);
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic) return;
            float k = mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1;
            velocity += force / mass * k;
            Vector2 r = position - worldCenterOfMass;
            // The torque is divided by the moment of inertia, giving radians, then turned into
            // degrees to match angularVelocity; as with velocity, this changes at once rather than
            // at the next physics step as in Unity.
            angularVelocity += (r.x * force.y - r.y * force.x) / Inertia() * k * Mathf.Rad2Deg;
        }

        public Vector2 GetPointVelocity(Vector2 point)
        {
            Vector2 r = point - worldCenterOfMass;
            float w = angularVelocity * Mathf.Deg2Rad;
            return velocity + new Vector2(-w * r.y, w * r.x);
        }

        /// <summary>Applied at the next fixed step.</summary>
        public void MovePosition(Vector2 position)
        {
            MoveTarget = position;
            Runtime.Moving.Add(this);
        }

        internal void ApplyMove()
        {
            if (Destroyed || MoveTarget == null) return;
            transform.position = new Vector3(MoveTarget.Value.x, MoveTarget.Value.y, transform.position.z);
            MoveTarget = null;
        }
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    /// <summary>Joints hold their settings; no constraint is solved.</summary>
    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool enableCollision;
    }
    public class AnchoredJoint2D : Joint2D { public Vector2 anchor; }
    public class FixedJoint2D : AnchoredJoint2D { }
    public class HingeJoint2D : AnchoredJoint2D
    {
        public bool useMotor;
        public JointMotor2D motor;
    }

    public struct ContactPoint2D { public Vector2 point; }

    public class Collision2D
    {
        internal Collision2D(Collider2D other, Vector2 point)
        {
            collider = other;
            contacts = new[] { new ContactPoint2D { point = point } };
        }
        public Collider2D collider { get; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => collider.gameObject;
        public ContactPoint2D[] contacts { get; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public Rigidbody2D rigidbody => collider == null ? null : collider.attachedRigidbody;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly HashSet<(int, int)> Ignored = new HashSet<(int, int)>();

        static IEnumerable<Collider2D> Candidates(int layerMask)
        {
            foreach (var c in Runtime.Colliders.Values)
                if ((layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            foreach (var c in Candidates(layerMask)) if (c.OverlapPoint(point)) return c;
            return null;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (var c in Candidates(layerMask)) if (c.OverlapCircle(point, radius)) return c;
            return null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var found = new List<Collider2D>();
            foreach (var c in Candidates(layerMask)) if (c.OverlapCircle(point, radius)) found.Add(c);
            return found.ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default;
        }

        /// <summary>Every collider the segment touches, nearest first; a zero direction tests the
        /// origin alone.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            if (direction.sqrMagnitude == 0)
            {
                foreach (var c in Candidates(layerMask))
                    if (c.OverlapPoint(origin)) hits.Add(new RaycastHit2D { collider = c, point = origin });
                return hits.ToArray();
            }
            float length = float.IsInfinity(distance) ? 100000f : distance;
            Vector2 end = origin + direction.normalized * length;
            foreach (var c in Candidates(layerMask))
            {
                float t = c.SegmentHit(origin, end);
                if (t >= 0) hits.Add(new RaycastHit2D { collider = c, point = origin + (end - origin) * t, distance = t * length });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            var key = a.Id < b.Id ? (a.Id, b.Id) : (b.Id, a.Id);
            if (ignore) Ignored.Add(key); else Ignored.Remove(key);
        }

        internal static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = ab.sqrMagnitude == 0 ? 0 : Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
            return (p - (a + ab * t)).magnitude;
        }
    }
}
