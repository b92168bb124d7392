// Stand-in for Unity's 2D physics: Collider2D and its box, circle and polygon shapes, Rigidbody2D,
// WheelJoint2D and JointMotor2D (plain data), Physics2D queries, RaycastHit2D and LayerMask.
// No solver: each shape is a world polygon built from its transform; a body moves by its velocity
// each fixed step (no gravity, no contacts); trigger enter/stay/exit come from overlapping shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Impulse }
    [Flags]
    public enum RigidbodyConstraints2D { FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    /// <summary>A set of layers. Layer names: Unity's built-in ones, and those the host's part registers.</summary>
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI",
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
            null, null, null, null, null, null, null, null };
        int mask;

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int value) { return new LayerMask { mask = value }; }

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }

        /// <summary>The host's part names a layer the project settings would define (the first free user layer, from 8, unless given).</summary>
        public static int Register(string layerName, int layer = -1)
        {
            int found = NameToLayer(layerName);
            if (found >= 0) return found;
            if (layer < 0) layer = Array.FindIndex(names, 8, n => n == null);
            names[layer] = layerName;
            return layer;
        }
    }

    public partial class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        /// <summary>The Rigidbody2D on this object or the nearest parent.</summary>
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

        /// <summary>The world box around the shape; z is the object's, with no depth.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 pos = transform.position;
                var b = new Bounds(pos, Vector3.zero);
                bool first = true;
                foreach (Vector2[] path in WorldPaths())
                    foreach (Vector2 p in path)
                    {
                        var v = new Vector3(p.x, p.y, pos.z);
                        if (first) { b = new Bounds(v, Vector3.zero); first = false; }
                        else b.Encapsulate(v);
                    }
                return b;
            }
        }

        /// <summary>The shape as closed world polygons (a plain Collider2D has none).</summary>
        internal virtual List<Vector2[]> WorldPaths() { return new List<Vector2[]>(); }

        internal Vector2 World(Vector2 local) { return transform.TransformPoint(new Vector3(local.x + offset.x, local.y + offset.y, 0f)); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override List<Vector2[]> WorldPaths()
        {
            float x = size.x * 0.5f, y = size.y * 0.5f;
            return new List<Vector2[]> { new[] { World(new Vector2(-x, -y)), World(new Vector2(x, -y)), World(new Vector2(x, y)), World(new Vector2(-x, y)) } };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        // A 24-sided polygon around the centre, with the radius scaled by the larger of x and y.
        internal override List<Vector2[]> WorldPaths()
        {
            Vector2 centre = World(Vector2.zero);
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            var path = new Vector2[24];
            for (int i = 0; i < path.Length; i++)
            {
                float a = i * Mathf.PI * 2f / path.Length;
                path[i] = centre + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            }
            return new List<Vector2[]> { path };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };

        public int pathCount
        {
            get { return paths.Count; }
            set
            {
                while (paths.Count < value) paths.Add(new Vector2[0]);
                if (paths.Count > value) paths.RemoveRange(value, paths.Count - value);
            }
        }
        public Vector2[] points { get { return paths.Count > 0 ? (Vector2[])paths[0].Clone() : new Vector2[0]; } set { SetPath(0, value); } }
        public void SetPath(int index, Vector2[] points)
        {
            if (index >= paths.Count) pathCount = index + 1;
            paths[index] = (Vector2[])points.Clone();
        }

        internal override List<Vector2[]> WorldPaths() { return paths.Select(p => p.Select(World).ToArray()).ToList(); }
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }
        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set { constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
        }
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }

        // One fixed step: the velocity (less the frozen axes) moves the body; nothing pulls or stops it.
        internal void Step(float dt)
        {
            if (!simulated || bodyType == RigidbodyType2D.Static) return;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) velocity.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) velocity.y = 0f;
            if (freezeRotation) angularVelocity = 0f;
            if (velocity != Vector2.zero) transform.position += (Vector3)(velocity * dt);
            if (angularVelocity != 0f) transform.rotation = Quaternion.Euler(0f, 0f, angularVelocity * dt) * transform.rotation;
        }
    }

    public struct JointMotor2D
    {
        public float motorSpeed { get; set; }
        public float maxMotorTorque { get; set; }
    }

    /// <summary>Joints are plain data here: nothing drives or holds the bodies.</summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class Joint2D : Behaviour
    {
        public Rigidbody2D attachedRigidbody { get { return GetComponent<Rigidbody2D>(); } }
        public Vector2 reactionForce { get { return Vector2.zero; } }
    }

    public class WheelJoint2D : Joint2D
    {
        public bool useMotor;
        public JointMotor2D motor;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        /// <summary>The hit body's transform, or the collider's when it has no body.</summary>
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody2D rb = rigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }

    public static partial class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers = true;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        }

        /// <summary>The colliders along the segment, nearest first; one the origin is inside is hit at the origin.
        /// A zero direction finds the colliders at the origin.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            float length = Mathf.Min(distance, 1e6f);
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Queried(layerMask))
            {
                if (!Shape2D.Cast(c.WorldPaths(), origin, dir * length, out float t)) continue;
                hits.Add(new RaycastHit2D { collider = c, point = origin + dir * (t * length), distance = t * length, fraction = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return GetRayIntersectionAll(ray, distance, layerMask).FirstOrDefault();
        }

        /// <summary>The 2D colliders a 3D ray meets, each lying in the plane z of its object, nearest first.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            if (Mathf.Abs(ray.direction.z) < 1e-6f) return hits.ToArray();
            foreach (Collider2D c in Queried(layerMask))
            {
                float t = (c.transform.position.z - ray.origin.z) / ray.direction.z;
                if (t < 0f || t > distance) continue;
                Vector3 p = ray.GetPoint(t);
                if (Shape2D.Inside(c.WorldPaths(), p)) hits.Add(new RaycastHit2D { collider = c, point = p, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static IEnumerable<Collider2D> Queried(int layerMask)
        {
            return LiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger));
        }

        internal static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (GameObject go in GameObject.sceneObjects)
                if (!go.isAsset && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider2D col && !col.destroyed && col.enabled) list.Add(col);
            return list;
        }

        // Fixed step ------------------------------------------------------------------------

        static List<(Collider2D a, Collider2D b)> contacts = new List<(Collider2D, Collider2D)>();

        internal static void ResetContacts() { contacts.Clear(); }

        /// <summary>Moves the bodies, then sends trigger enter/stay/exit as Unity does: a pair needs a body on
        /// one side (not the same body) and a trigger on one side. A pair that ends because a collider was
        /// disabled or destroyed still gets its exit.</summary>
        internal static void Simulate(float dt)
        {
            foreach (GameObject go in GameObject.sceneObjects.ToList())
                if (!go.isAsset && go.activeInHierarchy)
                    foreach (Rigidbody2D rb in go.components.OfType<Rigidbody2D>().ToList()) rb.Step(dt);

            var shapes = LiveColliders().Select(c => new Shape2D(c)).ToList();
            var now = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < shapes.Count; i++)
                for (int j = i + 1; j < shapes.Count; j++)
                {
                    Shape2D a = shapes[i], b = shapes[j];
                    if (!a.collider.isTrigger && !b.collider.isTrigger) continue;
                    if (a.body == null && b.body == null || a.body == b.body) continue;
                    if (a.collider.gameObject == b.collider.gameObject) continue;
                    if (Shape2D.Overlap(a, b)) now.Add(Ordered(a.collider, b.collider));
                }
            var before = contacts;
            contacts = now;
            foreach (var pair in now) SendPair(pair, before.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var pair in before) if (!now.Contains(pair)) SendPair(pair, "OnTriggerExit2D");
        }

        static (Collider2D, Collider2D) Ordered(Collider2D a, Collider2D b)
        {
            return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        }

        static void SendPair((Collider2D a, Collider2D b) pair, string message)
        {
            Send(pair.a, pair.b, message);
            Send(pair.b, pair.a, message);
        }

        // To every script (enabled or not, as Unity does) on the collider's object and its body's object.
        internal static void Send(Component self, Component other, string message)
        {
            GameObject go = self.gameObject;
            GameObject bodyGo = self is Collider2D c2 ? c2.attachedRigidbody?.gameObject : (self as Collider)?.attachedRigidbody?.gameObject;
            SendTo(go, other, message);
            if (bodyGo != null && bodyGo != go) SendTo(bodyGo, other, message);
        }

        static void SendTo(GameObject go, Component other, string message)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour && !c.destroyed) EngineLoop.CallMethod(c, message, other);
        }
    }

    // A collider's shape in world space for one query or step, and the polygon tests.
    internal sealed class Shape2D
    {
        internal readonly Collider2D collider;
        internal readonly Rigidbody2D body;
        internal readonly List<Vector2[]> paths;
        internal readonly Vector2 min, max;

        internal Shape2D(Collider2D c)
        {
            collider = c; body = c.attachedRigidbody; paths = c.WorldPaths();
            min = new Vector2(float.MaxValue, float.MaxValue); max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector2[] path in paths)
                foreach (Vector2 p in path)
                {
                    min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
                    max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
                }
        }

        // Even-odd over all paths, so a path inside another is a hole.
        internal static bool Inside(List<Vector2[]> paths, Vector2 p)
        {
            bool inside = false;
            foreach (Vector2[] path in paths)
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[i], b = path[j];
                    if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
                }
            return inside;
        }

        // Where the segment p..p+r first meets the shape, as a fraction of r (0 when p is inside).
        internal static bool Cast(List<Vector2[]> paths, Vector2 p, Vector2 r, out float fraction)
        {
            fraction = 0f;
            if (Inside(paths, p)) return true;
            bool hit = false;
            fraction = float.MaxValue;
            foreach (Vector2[] path in paths)
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                    if (Cross(p, r, path[j], path[i], out float t) && t < fraction) { fraction = t; hit = true; }
            return hit;
        }

        static bool Cross(Vector2 p, Vector2 r, Vector2 a, Vector2 b, out float t)
        {
            Vector2 s = b - a;
            float d = r.x * s.y - r.y * s.x;
            t = 0f;
            if (Math.Abs(d) < 1e-12f) return false;
            Vector2 ap = a - p;
            t = (ap.x * s.y - ap.y * s.x) / d;
            float u = (ap.x * r.y - ap.y * r.x) / d;
            return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
        }

        internal static bool Overlap(Shape2D a, Shape2D b)
        {
            if (a.max.x < b.min.x || b.max.x < a.min.x || a.max.y < b.min.y || b.max.y < a.min.y) return false;
            foreach (Vector2[] path in a.paths) if (path.Length > 0 && Inside(b.paths, path[0])) return true;
            foreach (Vector2[] path in b.paths) if (path.Length > 0 && Inside(a.paths, path[0])) return true;
            foreach (Vector2[] pa in a.paths)
                for (int i = 0, j = pa.Length - 1; i < pa.Length; j = i++)
                    foreach (Vector2[] pb in b.paths)
                        for (int k = 0, l = pb.Length - 1; k < pb.Length; l = k++)
                            if (Cross(pa[j], pa[i] - pa[j], pb[l], pb[k], out float t)) return true;
            return false;
        }
    }
}
