// Stand-in for Unity's 3D physics: Collider, BoxCollider, Rigidbody (plain data: it only marks the
// body that trigger callbacks need), Physics.Raycast(All) and RaycastHit. No solver: rays meet
// boxes in their own (rotated, scaled) space; trigger enter/stay/exit come from overlapping bounds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>The Rigidbody on this object or the nearest parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>The world box around the collider.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        internal virtual bool Cast(Ray ray, float maxDistance, out float distance) { distance = 0f; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;

        public override Bounds bounds
        {
            get
            {
                Vector3 h = size * 0.5f;
                var b = new Bounds(transform.TransformPoint(center - h), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z)));
                return b;
            }
        }

        // The ray taken into the box's own space (an affine map keeps the distance parameter);
        // a ray starting inside does not hit, as in Unity.
        internal override bool Cast(Ray ray, float maxDistance, out float distance)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            Vector3 h = size * 0.5f;
            float near = float.MinValue, far = float.MaxValue;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < -h[axis] || o[axis] > h[axis]) return false;
                    continue;
                }
                float t1 = (-h[axis] - o[axis]) / d[axis], t2 = (h[axis] - o[axis]) / d[axis];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            if (near > far || near < 0f || near > maxDistance) return false;
            distance = near;
            return true;
        }
    }

    /// <summary>Plain data: a collider with a Rigidbody on it or a parent can get trigger callbacks.</summary>
    public class Rigidbody : Component
    {
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        /// <summary>The hit body's transform, or the collider's when it has no body.</summary>
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody rb = rigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers = true;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>The colliders along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !queriesHitTriggers && c.isTrigger) continue;
                if (c.Cast(ray, maxDistance, out float t)) hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(t), distance = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in GameObject.sceneObjects)
                if (!go.isAsset && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider col && !col.destroyed && col.enabled) list.Add(col);
            return list;
        }

        // Fixed step ------------------------------------------------------------------------

        static List<(Collider a, Collider b)> contacts = new List<(Collider, Collider)>();

        internal static void ResetContacts() { contacts.Clear(); }

        /// <summary>Trigger enter/stay/exit as Unity does: a pair needs a Rigidbody on one side (not the same
        /// one) and a trigger on one side. A pair that ends because a collider was disabled, deactivated or
        /// destroyed gets no exit, as in Unity's 3D physics.</summary>
        internal static void Simulate()
        {
            List<Collider> live = LiveColliders();
            var bounds = live.Select(c => c.bounds).ToList();
            var bodies = live.Select(c => c.attachedRigidbody).ToList();
            var now = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    if (!live[i].isTrigger && !live[j].isTrigger) continue;
                    if (bodies[i] == null && bodies[j] == null || bodies[i] == bodies[j]) continue;
                    if (live[i].gameObject == live[j].gameObject || !bounds[i].Intersects(bounds[j])) continue;
                    now.Add(live[i].GetInstanceID() < live[j].GetInstanceID() ? (live[i], live[j]) : (live[j], live[i]));
                }
            var before = contacts;
            contacts = now;
            foreach (var pair in now) SendPair(pair, before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in before)
                if (!now.Contains(pair) && live.Contains(pair.a) && live.Contains(pair.b)) SendPair(pair, "OnTriggerExit");
        }

        static void SendPair((Collider a, Collider b) pair, string message)
        {
            Physics2D.Send(pair.a, pair.b, message);
            Physics2D.Send(pair.b, pair.a, message);
        }
    }
}
