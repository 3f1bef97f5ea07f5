// Stand-in for the Unity engine: plain axis-aligned physics (box bounds, ray casts, trigger and collision messages).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
        /// <summary>
        /// Every name but Ground gives 0 in this stub, unlike Unity, which gives -1 for a name with
        /// no layer.
        /// </summary>
        public static int NameToLayer(string name) { return name == "Ground" ? 8 : 0; }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get { return extents * 2f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public bool Contains(Vector3 p) { Vector3 a = min, b = max; return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z; }
        public bool Intersects(Bounds o)
        {
            Vector3 a = min, b = max, c = o.min, d = o.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, size)); }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        static List<Collider> Active()
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();
        }

        /// <summary>Nearest box hit along the ray, on the layers of the mask.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Active())
            {
                // Triggers are always skipped here, unlike Unity, where ray casts hit triggers by
                // default.
                if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (Slab(c.bounds, origin, dir, out float t, out Vector3 normal) && t <= best)
                {
                    best = t; found = true;
                    hitInfo = new RaycastHit { point = origin + dir * t, normal = normal, distance = t, collider = c };
                }
            }
            return found;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, ~0);
        }

        static bool Slab(Bounds b, Vector3 o, Vector3 d, out float tHit, out Vector3 normal)
        {
            float tMin = 0f, tMax = float.MaxValue;
            normal = Vector3.up; tHit = 0f;
            Vector3 min = b.min, max = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z, da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z, hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Mathf.Abs(da) < 1e-8f) { if (oa < lo || oa > hi) return false; continue; }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                float sign = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            // A ray that starts inside the box hits it at distance 0 here. Unity reports no hit on
            // a collider the ray starts inside.
            tHit = tMin;
            return true;
        }

        /// <summary>Each frame: overlapping boxes raise OnTriggerEnter/Exit (either is a trigger) or OnCollisionEnter.</summary>
        internal static void Step()
        {
            List<Collider> all = Active();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (a.transform.root == b.transform.root) continue;
                    if (a.GetComponentInParent<Rigidbody>() == null && b.GetComponentInParent<Rigidbody>() == null) continue;
                    if (!a.bounds.Intersects(b.bounds)) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b))) Enter(a, b);
                }
            // Only trigger pairs get an exit message. This stub never sends OnCollisionExit or any
            // Stay message, though Unity does.
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
                if ((pair.Item1.isTrigger || pair.Item2.isTrigger) && pair.Item1 && pair.Item2)
                {
                    Send(pair.Item1, "OnTriggerExit", pair.Item2);
                    Send(pair.Item2, "OnTriggerExit", pair.Item1);
                }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Enter(Collider a, Collider b)
        {
            if (a.isTrigger || b.isTrigger)
            {
                Send(a, "OnTriggerEnter", b);
                Send(b, "OnTriggerEnter", a);
            }
            else
            {
                Send(a, "OnCollisionEnter", new Collision { collider = b });
                Send(b, "OnCollisionEnter", new Collision { collider = a });
            }
        }

        // The message goes to the collider's object and, for a body, to the body's object.
        static void Send(Collider target, string message, object arg)
        {
            HashSet<GameObject> receivers = new HashSet<GameObject> { target.gameObject };
            Rigidbody body = target.GetComponentInParent<Rigidbody>();
            if (body != null) receivers.Add(body.gameObject);
            foreach (GameObject g in receivers)
                foreach (MonoBehaviour m in g.GetComponents<MonoBehaviour>())
                    if (m.isActiveAndEnabled) m.CallMessage(message, arg);
        }
    }
}
