// Stand-in for the Unity engine (UnityEngine): plain 2D physics with circles and axis-aligned boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public sealed class Rigidbody2D : Component
    {
        [NonSerialized] internal Vector2 force;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0f, 0f, value); }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
                velocity += force / mass;
            else
                this.force += force;
        }

        internal override void OnAttached() => Physics2D.bodies.Add(this);
        internal override void OnDetached() => Physics2D.bodies.Remove(this);
    }

    public abstract class Collider2D : Behaviour
    {
        private static int lastId;
        [NonSerialized] internal readonly int id = ++lastId;

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal Vector2 Center => (Vector2)transform.position + offset;
        /// <summary>
        /// Extents ignore the transform's rotation and scale here; Unity's colliders turn and grow
        /// with their transform.
        /// </summary>
        internal abstract Vector2 Extents { get; }

        internal override void OnAttached() => Physics2D.colliders.Add(this);
        internal override void OnDetached() => Physics2D.colliders.Remove(this);
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Vector2 Extents => new Vector2(radius, radius);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2 Extents => size * 0.5f;
    }

    /// <summary>
    /// Carries only the other collider here; Unity's Collision2D also gives contact points,
    /// relative velocity and the other body.
    /// </summary>
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float fraction { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public static class Physics2D
    {
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        private static readonly bool[,] ignoredLayers = new bool[32, 32];
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        private const float CellSize = 2f;

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) =>
            ignoredLayers[layer1, layer2] = ignoredLayers[layer2, layer1] = ignore;

        /// <summary>
        /// The default mask -1 takes every layer here; Unity's default, DefaultRaycastLayers,
        /// leaves out the Ignore Raycast layer.
        /// </summary>
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = -1) =>
            LinecastAll(start, end, layerMask).FirstOrDefault();

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = -1)
        {
            var hits = new List<RaycastHit2D>();
            foreach (var collider in Active(layerMask))
                if (Intersect(collider, start, end, out var fraction))
                    hits.Add(new RaycastHit2D
                    {
                        collider = collider,
                        fraction = fraction,
                        point = Vector2.Lerp(start, end, fraction),
                    });
            return hits.OrderBy(h => h.fraction).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask = -1) =>
            Linecast(origin, origin + direction.normalized * distance, layerMask);

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = -1)
        {
            var count = 0;
            foreach (var collider in Active(layerMask))
            {
                if (count == results.Length)
                    break;
                var nearest = Vector2.Max(collider.Center - collider.Extents, Vector2.Min(collider.Center + collider.Extents, point));
                var touches = collider is CircleCollider2D circle ?
                    (collider.Center - point).sqrMagnitude <= (circle.radius + radius) * (circle.radius + radius) :
                    (nearest - point).sqrMagnitude <= radius * radius;
                if (touches)
                    results[count++] = collider;
            }
            return count;
        }

        // One fixed step: bodies move by their velocities, then overlaps are pushed apart and reported.
        internal static void Simulate(float deltaTime)
        {
            foreach (var body in bodies.ToArray())
            {
                if (!body.gameObject.activeInHierarchy)
                    continue;
                // No gravity or drag is applied here; Unity's bodies fall under Physics2D.gravity,
                // (0, -9.81) by default, scaled by each body's gravityScale.
                body.velocity += body.force / body.mass * deltaTime;
                body.force = Vector2.zero;
                body.position += body.velocity * deltaTime;
                if (body.angularVelocity != 0f)
                    body.rotation += body.angularVelocity * deltaTime;
            }

            var active = Active(-1).ToArray();
            var bodyOf = active.ToDictionary(c => c, c => c.attachedRigidbody);
            var cells = new Dictionary<(int, int), List<Collider2D>>();
            var large = new List<Collider2D>();
            foreach (var collider in active)
            {
                if (collider.Extents.x > CellSize / 2 || collider.Extents.y > CellSize / 2)
                    large.Add(collider);
                else
                {
                    var cell = Cell(collider.Center);
                    if (!cells.TryGetValue(cell, out var list))
                        cells[cell] = list = new List<Collider2D>();
                    list.Add(collider);
                }
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D, bool)>();
            void Check(Collider2D a, Collider2D b)
            {
                var bodyA = bodyOf[a];
                var bodyB = bodyOf[b];
                if ((bodyA == null && bodyB == null) || bodyA == bodyB || ignoredLayers[a.gameObject.layer, b.gameObject.layer] ||
                    !Overlap(a, b, out var normal, out var depth))
                    return;
                var pair = a.id < b.id ? (a, b) : (b, a);
                now.Add(pair);
                var trigger = a.isTrigger || b.isTrigger;
                if (!touching.Contains(pair) || trigger)
                    entered.Add((a, b, !touching.Contains(pair)));
                if (!trigger)
                    Separate(bodyA, bodyB, normal, depth);
            }
            foreach (var collider in active)
            {
                if (large.Contains(collider))
                    continue;
                var (x, y) = Cell(collider.Center);
                for (var i = x - 1; i <= x + 1; i++)
                    for (var j = y - 1; j <= y + 1; j++)
                        if (cells.TryGetValue((i, j), out var list))
                            foreach (var other in list)
                                if (collider.id < other.id)
                                    Check(collider, other);
            }
            foreach (var collider in large)
                foreach (var other in active)
                    if (other != collider && (!large.Contains(other) || collider.id < other.id))
                        Check(collider, other);
            touching = now;

            // Only Enter messages and, for triggers, Stay messages are sent here; Unity also sends
            // OnCollisionStay2D, OnCollisionExit2D and OnTriggerExit2D.
            foreach (var (a, b, first) in entered)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    if (first)
                    {
                        Notify(a, "OnTriggerEnter2D", b);
                        Notify(b, "OnTriggerEnter2D", a);
                    }
                    Notify(a, "OnTriggerStay2D", b);
                    Notify(b, "OnTriggerStay2D", a);
                }
                else
                {
                    Notify(a, "OnCollisionEnter2D", new Collision2D { collider = b });
                    Notify(b, "OnCollisionEnter2D", new Collision2D { collider = a });
                }
            }
        }

        private static (int, int) Cell(Vector2 point) => (Mathf.FloorToInt(point.x / CellSize), Mathf.FloorToInt(point.y / CellSize));

        private static IEnumerable<Collider2D> Active(int layerMask) =>
            colliders.Where(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0);

        // Collision messages reach every script of the object, enabled or not, as in Unity.
        private static void Notify(Collider2D collider, string message, object other)
        {
            if (!collider)
                return;
            foreach (var behaviour in collider.gameObject.GetComponents<MonoBehaviour>())
                if (behaviour)
                    PlayerLoop.Send(behaviour, message, other);
        }

        // The normal points from a to b.
        private static bool Overlap(Collider2D a, Collider2D b, out Vector2 normal, out float depth)
        {
            if (a is CircleCollider2D circleA && b is CircleCollider2D circleB)
            {
                var between = b.Center - a.Center;
                var distance = between.magnitude;
                depth = circleA.radius + circleB.radius - distance;
                normal = distance > 1e-6f ? between / distance : Vector2.right;
                return depth > 0f;
            }
            if (a is CircleCollider2D)
            {
                var overlaps = Overlap(b, a, out normal, out depth);
                normal = -normal;
                return overlaps;
            }
            if (b is CircleCollider2D circle)
            {
                var center = b.Center;
                var nearest = Vector2.Max(a.Center - a.Extents, Vector2.Min(a.Center + a.Extents, center));
                var outward = center - nearest;
                if (outward.sqrMagnitude > 1e-12f)
                {
                    depth = circle.radius - outward.magnitude;
                    normal = outward.normalized;
                    return depth > 0f;
                }
            }
            // Boxes, or a circle whose centre is inside the box: out along the axis of least penetration.
            var gap = b.Center - a.Center;
            var extents = b is CircleCollider2D ? Vector2.zero : b.Extents;
            var x = a.Extents.x + extents.x - Mathf.Abs(gap.x);
            var y = a.Extents.y + extents.y - Mathf.Abs(gap.y);
            depth = Mathf.Min(x, y) + (b is CircleCollider2D round ? round.radius : 0f);
            normal = x < y ? new Vector2(Mathf.Sign(gap.x), 0f) : new Vector2(0f, Mathf.Sign(gap.y));
            return x > 0f && y > 0f;
        }

        private static void Separate(Rigidbody2D a, Rigidbody2D b, Vector2 normal, float depth)
        {
            var share = a != null && b != null ? 0.5f : 1f;
            if (a != null)
            {
                a.position -= normal * (depth * share);
                a.velocity -= normal * Mathf.Max(0f, Vector2.Dot(a.velocity, normal)) * share;
            }
            if (b != null)
            {
                b.position += normal * (depth * share);
                b.velocity -= normal * Mathf.Min(0f, Vector2.Dot(b.velocity, normal)) * share;
            }
        }

        private static bool Intersect(Collider2D collider, Vector2 start, Vector2 end, out float fraction)
        {
            var direction = end - start;
            fraction = 0f;
            if (collider is CircleCollider2D circle)
            {
                var from = start - collider.Center;
                var a = Vector2.Dot(direction, direction);
                var b = Vector2.Dot(from, direction);
                var c = Vector2.Dot(from, from) - circle.radius * circle.radius;
                if (c <= 0f)
                    return true;
                var discriminant = b * b - a * c;
                if (a < 1e-12f || discriminant < 0f)
                    return false;
                fraction = (-b - Mathf.Sqrt(discriminant)) / a;
                return fraction >= 0f && fraction <= 1f;
            }
            var min = collider.Center - collider.Extents;
            var max = collider.Center + collider.Extents;
            float enter = 0f, exit = 1f;
            for (var axis = 0; axis < 2; axis++)
            {
                var origin = axis == 0 ? start.x : start.y;
                var step = axis == 0 ? direction.x : direction.y;
                var low = axis == 0 ? min.x : min.y;
                var high = axis == 0 ? max.x : max.y;
                if (Mathf.Abs(step) < 1e-9f)
                {
                    if (origin < low || origin > high)
                        return false;
                    continue;
                }
                var t1 = (low - origin) / step;
                var t2 = (high - origin) / step;
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            fraction = enter;
            return enter <= exit;
        }
    }
}
