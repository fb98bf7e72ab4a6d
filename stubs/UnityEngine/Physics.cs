// Stand-in for Unity's physics (UnityEngine.dll) as plain data on axis-aligned bounds, written from
// what the plug-in calls: colliders, rigid bodies, ray casts and box overlaps. Nothing is simulated:
// nothing moves by itself.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The world-space box that encloses the collider, turned and scaled with its transform.</summary>
        public abstract Bounds bounds { get; }

        private protected Bounds WorldBounds(Vector3 center, Vector3 size) =>
            Bounds.Enclosing(Enumerable.Range(0, 8).Select(i => transform.TransformPoint(center + Vector3.Scale(size,
                new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)))));
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new(1f, 1f, 1f);
        public override Bounds bounds => WorldBounds(center, size);
    }

    public sealed class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => WorldBounds(Vector3.zero, new Vector3(1f, 1f, 1f) * (radius * 2f));
    }

    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public bool useGravity { get; set; } = true;
        public Vector3 linearVelocity { get; set; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        // Nothing is simulated, so no body ever sleeps.
        public void WakeUp() { }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> ignoredPairs = new();

        /// <summary>
        /// UseGlobal counts as Ignore in this stub, so triggers are left out; Unity instead follows
        /// Physics.queriesHitTriggers, which is true by default, so there triggers are hit.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            direction /= direction.magnitude;
            var hits = new List<RaycastHit>();
            foreach (Collider collider in Colliders(layerMask, queryTriggerInteraction))
                if (Entry(collider.bounds, origin, direction) is float distance && distance <= maxDistance)
                    hits.Add(new RaycastHit { collider = collider, distance = distance });
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }

        // The box stays axis-aligned here, whatever its orientation.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Colliders(layerMask, queryTriggerInteraction).Where(c => Enumerable.Range(0, 3).All(axis =>
                c.bounds.min[axis] <= center[axis] + halfExtents[axis] && c.bounds.max[axis] >= center[axis] - halfExtents[axis])).ToArray();

        /// <summary>
        /// Pairs are stored in the order given, so IgnoreCollision(b, a, false) does not undo
        /// IgnoreCollision(a, b, true) here, unlike Unity, where the pair has no order; nothing in
        /// this stub reads the set.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ignore)
                ignoredPairs.Add((collider1, collider2));
            else
                ignoredPairs.Remove((collider1, collider2));
        }

        // Enabled colliders of active objects in the mask; triggers only when asked to collide with them.
        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query) =>
            Object.FindObjectsByType<Collider>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 &&
                (!c.isTrigger || query == QueryTriggerInteraction.Collide));

        // How far along the ray it enters the box; a ray that starts inside does not hit it, as in Unity.
        private static float? Entry(Bounds box, Vector3 origin, Vector3 direction)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float a = (box.min[axis] - origin[axis]) / direction[axis], b = (box.max[axis] - origin[axis]) / direction[axis];
                if (float.IsNaN(a) || float.IsNaN(b))
                    return null;
                enter = Mathf.Max(enter, Mathf.Min(a, b));
                exit = Mathf.Min(exit, Mathf.Max(a, b));
            }
            return enter >= 0f && enter <= exit ? enter : null;
        }
    }
}
