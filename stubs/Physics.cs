// Stand-in for the game engine's physics queries (UnityEngine): box colliders taken as boxes
// aligned to the world axes, on named layers; rays and sphere casts find the nearest box in
// front (one that holds the start point is not hit, as in the engine), and OverlapBox finds boxes
// that touch. Disabled colliders and inactive objects are left out.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal void Bounds(float grow, out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.TransformPoint(center), s = Vector3.Scale(size, transform.lossyScale);
            var half = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f + Vector3.one * grow;
            min = c - half;
            max = c + half;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance { get; set; }
        public Collider collider;
    }

    public static class LayerMask
    {
        static readonly string[] names = { "Default", "", "", "", "", "", "", "", "Player", "Circle", "Enemy", "Item" };

        public static int NameToLayer(string name) => System.Array.IndexOf(names, name);

        /// <summary>
        /// Unity's GetMask skips names that are not layers. Here NameToLayer gives -1, and 1
        /// &lt;&lt; -1 sets bit 31, so an unknown name turns the mask negative.
        /// </summary>
        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
    }

    public static class Physics
    {
        static IEnumerable<BoxCollider> Colliders(int mask) =>
            EngineHost.FindAll<BoxCollider>().Where(c => c.enabled && (mask & 1 << c.gameObject.layer) != 0);

        static bool Cast(Ray ray, float radius, out RaycastHit hit, float maxDistance, int mask)
        {
            hit = default;
            bool found = false;
            foreach (var c in Colliders(mask))
            {
                // Unity sweeps a true sphere. Growing the box by the radius on every axis leaves
                // square corners, so a cast passing diagonally near an edge can hit here where
                // Unity would miss.
                c.Bounds(radius, out var min, out var max);
                if (Enter(ray, min, max, out float t, out Vector3 normal) && t <= maxDistance && (!found || t < hit.distance))
                {
                    found = true;
                    hit = new RaycastHit { point = ray.GetPoint(t), normal = normal, distance = t, collider = c };
                }
            }
            return found;
        }

        /// <summary>Where the ray enters the box; false when it misses or starts inside.</summary>
        static bool Enter(Ray ray, Vector3 min, Vector3 max, out float t, out Vector3 normal)
        {
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = 0;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { t = 0; return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear) { tNear = t1; axis = i; }
                tFar = Mathf.Min(tFar, t2);
            }
            t = tNear;
            if (tNear > tFar || tNear < 0f) return false;
            float[] n = new float[3];
            n[axis] = d[axis] > 0 ? -1f : 1f;
            normal = new Vector3(n[0], n[1], n[2]);
            return true;
        }

        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray, 0f, out _, maxDistance, layerMask);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray, radius, out hitInfo, maxDistance, layerMask);

        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray, radius, out _, maxDistance, layerMask);

        /// <summary>
        /// Unlike Unity, orientation is ignored, and the query box stays aligned to the world axes.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Colliders(layerMask).Where(c =>
            {
                c.Bounds(0f, out var min, out var max);
                return min.x <= center.x + halfExtents.x && max.x >= center.x - halfExtents.x
                    && min.y <= center.y + halfExtents.y && max.y >= center.y - halfExtents.y
                    && min.z <= center.z + halfExtents.z && max.z >= center.z - halfExtents.z;
            }).ToArray<Collider>();
        }
    }
}
