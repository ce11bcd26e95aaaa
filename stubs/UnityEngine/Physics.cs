// Stand-in for Unity's physics module (colliders, CharacterController, Rigidbody, raycasts, layers,
// trigger/collision messages): axis-aligned world bounds, ray casts against the shapes, per-axis blocking.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    // A plain Collider (added for a [RequireComponent(typeof(Collider))]) has the shape of a unit box.
    public class Collider : Component
    {
        private static int nextId;
        internal readonly int id = ++nextId;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public Bounds bounds { get { return WorldBounds(); } }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = WorldBounds();
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }

        internal bool Live { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

        internal virtual Bounds WorldBounds() { return BoxBounds(Vector3.zero, Vector3.one); }
        internal virtual bool CastRay(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            return CastBox(Vector3.zero, Vector3.one, origin, dir, out distance, out normal);
        }

        internal Bounds BoxBounds(Vector3 center, Vector3 size)
        {
            Vector3 h = size * 0.5f, lo = Vector3.one * float.MaxValue, hi = Vector3.one * float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p);
            }
            var b = new Bounds(); b.SetMinMax(lo, hi);
            return b;
        }

        // Ray against the box in the transform's local space; distances agree because the map is affine.
        internal bool CastBox(Vector3 center, Vector3 size, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            Vector3 p = transform.InverseTransformPoint(origin), d = transform.InverseTransformVector(dir);
            var local = new Bounds(center, new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)));
            if (!CastAabb(local, p, d, out distance, out normal)) return false;
            Vector3 scale = transform.lossyScale;
            for (int i = 0; i < 3; i++) if (normal[i] != 0f) normal[i] /= Math.Abs(scale[i]) < 1e-12f ? 1f : scale[i];
            normal = (transform.rotation * normal).normalized;
            return true;
        }

        // Ray against an axis-aligned world box (shapes that stay upright).
        internal static bool CastAabb(Bounds b, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f; normal = Vector3.zero;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-12f) { if (origin[i] < lo[i] || origin[i] > hi[i]) return false; continue; }
                float t1 = (lo[i] - origin[i]) / dir[i], t2 = (hi[i] - origin[i]) / dir[i];
                float s = -1f;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; s = 1f; }
                if (t1 > tNear) { tNear = t1; axis = i; sign = s; }
                if (t2 < tFar) tFar = t2;
                if (tNear > tFar) return false;
            }
            if (axis < 0 || tNear < 0f) return false;
            distance = tNear;
            normal[axis] = sign;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds WorldBounds() { return BoxBounds(center, size); }
        internal override bool CastRay(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            return CastBox(center, size, origin, dir, out distance, out normal);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        private float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
        internal override Bounds WorldBounds() { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius())); }
        internal override bool CastRay(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f; normal = Vector3.zero;
            Vector3 c = transform.TransformPoint(center), oc = origin - c;
            float r = WorldRadius(), b = Vector3.Dot(oc, dir), k = Vector3.Dot(oc, oc) - r * r;
            if (k <= 0f) return false;
            float disc = b * b - k;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            distance = t;
            normal = (origin + dir * t - c).normalized;
            return true;
        }
    }

    // An upright capsule (height along world y) treated as its bounding box; it moves only through Move.
    public class CharacterController : Collider
    {
        private const float Epsilon = 1e-4f, StandingSkin = 0.01f;

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; } = Vector3.zero;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float h = Math.Max(Math.Abs(height * s.y), 2f * r);
            return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, h, 2f * r));
        }
        internal override bool CastRay(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            return CastAabb(WorldBounds(), origin, dir, out distance, out normal);
        }

        private bool Blocks(Collider c)
        {
            if (c == this || !c.Live || c.isTrigger) return false;
            return !c.transform.IsChildOf(transform) && !transform.IsChildOf(c.transform);
        }

        private static bool OverlapOn(Bounds a, Bounds b, int axis)
        {
            return a.min[axis] < b.max[axis] - Epsilon && a.max[axis] > b.min[axis] + Epsilon;
        }

        /// <summary>
        /// Motion is resolved one axis at a time (y, then x, then z) against boxes, with no
        /// climbing of steps and no sliding up slopes. Unity's controller uses stepOffset and
        /// slopeLimit, and it also sends OnControllerColliderHit, which this stub never does.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            List<Bounds> solids = Engine.Objects().SelectMany(g => g.components.OfType<Collider>())
                .Where(Blocks).Select(c => c.WorldBounds()).ToList();
            Bounds me = WorldBounds();
            Vector3 moved = Vector3.zero;
            CollisionFlags flags = CollisionFlags.None;
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float d = motion[axis];
                if (d == 0f) continue;
                bool blocked = false;
                int j = (axis + 1) % 3, k = (axis + 2) % 3;
                foreach (Bounds o in solids)
                {
                    if (!OverlapOn(me, o, j) || !OverlapOn(me, o, k)) continue;
                    if (d > 0f && me.max[axis] <= o.min[axis] + Epsilon && me.max[axis] + d > o.min[axis])
                    { d = Math.Max(0f, o.min[axis] - me.max[axis]); blocked = true; }
                    else if (d < 0f && me.min[axis] >= o.max[axis] - Epsilon && me.min[axis] + d < o.max[axis])
                    { d = Math.Min(0f, o.max[axis] - me.min[axis]); blocked = true; }
                }
                Vector3 c = me.center; c[axis] += d; me.center = c;
                moved[axis] = d;
                if (blocked) flags |= axis != 1 ? CollisionFlags.Sides : motion.y > 0f ? CollisionFlags.Above : CollisionFlags.Below;
            }
            transform.position = start + moved;
            bool standing = motion.y <= 0f && solids.Any(o => OverlapOn(me, o, 0) && OverlapOn(me, o, 2)
                && Math.Abs(me.min.y - o.max.y) <= StandingSkin);
            isGrounded = (flags & CollisionFlags.Below) != 0 || standing;
            velocity = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
            return flags;
        }
    }

    // Keeps the state the scripts set; bodies are not integrated (nothing here moves them).
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public class ConstantForce : Behaviour
    {
        /// <summary>
        /// The force is only stored in this stub, unlike Unity, which applies it to the object's
        /// Rigidbody on every physics step.
        /// </summary>
        public Vector3 force { get; set; }
    }

    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component { }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
    }

    public class Collision
    {
        internal Collision(Collider other) { collider = other; }
        /// <summary>
        /// Only the other collider is carried, unlike Unity's Collision, which also gives contact
        /// points, relative velocity and impulse.
        /// </summary>
        public Collider collider { get; private set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public struct LayerMask
    {
        internal static readonly string[] names = new string[32];
        static LayerMask() { ResetNames(); }

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }

        internal static void ResetNames()
        {
            Array.Clear(names, 0, names.Length);
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
        }
    }

    public static class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity { get; set; } = defaultGravity;

        // Like Unity's default query settings, triggers are hit and a collider containing the origin is not.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            float best = maxDistance;
            foreach (GameObject go in Engine.Objects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider c in go.components.OfType<Collider>())
                {
                    float t; Vector3 n;
                    if (!c.Live || !c.CastRay(origin, dir, out t, out n) || t > best) continue;
                    best = t; found = true;
                    hitInfo = new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c };
                }
            }
            return found;
        }
    }

    internal static class PhysicsWorld
    {
        private const float ContactOffset = 1e-3f;

        private class Pair { public Collider a, b; public bool trigger; }
        private static readonly Dictionary<string, Pair> touching = new Dictionary<string, Pair>();

        internal static void Clear() { touching.Clear(); }

        private static bool Related(Collider a, Collider b, Rigidbody ra, Rigidbody rb)
        {
            if (a.gameObject == b.gameObject || (ra != null && ra == rb)) return true;
            return a.transform.IsChildOf(b.transform) || b.transform.IsChildOf(a.transform);
        }

        private static bool Near(Bounds a, Bounds b, float margin)
        {
            for (int i = 0; i < 3; i++)
                if (a.min[i] > b.max[i] + margin || a.max[i] < b.min[i] - margin) return false;
            return true;
        }

        // Messages go to the collider's object, and to its Rigidbody's object when that is another one.
        private static void Send(Collider to, string message, object arg)
        {
            GameObject go = to.gameObject;
            Engine.SendTo(go, message, arg);
            Rigidbody body = to.destroyed ? null : to.attachedRigidbody;
            if (body != null && body.gameObject != go) Engine.SendTo(body.gameObject, message, arg);
        }

        internal static void Step()
        {
            var live = new List<KeyValuePair<Collider, Bounds>>();
            var bodies = new Dictionary<Collider, Rigidbody>();
            foreach (GameObject go in Engine.Objects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Collider c in go.components.OfType<Collider>())
                {
                    if (!c.Live) continue;
                    live.Add(new KeyValuePair<Collider, Bounds>(c, c.WorldBounds()));
                    bodies[c] = c.attachedRigidbody;
                }
            }
            live.Sort((p, q) => p.Value.min.x.CompareTo(q.Value.min.x));

            var now = new Dictionary<string, Pair>();
            for (int i = 0; i < live.Count; i++)
            {
                Collider a = live[i].Key; Bounds ba = live[i].Value;
                for (int j = i + 1; j < live.Count && live[j].Value.min.x <= ba.max.x + ContactOffset; j++)
                {
                    Collider b = live[j].Key; Bounds bb = live[j].Value;
                    Rigidbody ra = bodies[a], rb = bodies[b];
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Trigger pairs are reported here even when neither collider has a Rigidbody,
                    // unlike Unity, which sends trigger messages only when at least one side has
                    // one.
                    if (!trigger && ra == null && rb == null) continue;
                    if (!Near(ba, bb, trigger ? 0f : ContactOffset) || Related(a, b, ra, rb)) continue;
                    Collider first = a.id < b.id ? a : b, second = a.id < b.id ? b : a;
                    now[first.id + ":" + second.id + (trigger ? "T" : "C")] = new Pair { a = first, b = second, trigger = trigger };
                }
            }

            // Only the enter messages and OnTriggerExit are sent. Unlike Unity, there is no
            // OnCollisionStay, OnTriggerStay or OnCollisionExit, so a collision contact that ends
            // is dropped without any message.
            foreach (var entry in touching.ToArray())
            {
                if (now.ContainsKey(entry.Key)) continue;
                touching.Remove(entry.Key);
                Pair p = entry.Value;
                if (!p.trigger) continue;
                Send(p.a, "OnTriggerExit", p.b);
                Send(p.b, "OnTriggerExit", p.a);
            }
            foreach (var entry in now)
            {
                if (touching.ContainsKey(entry.Key)) continue;
                touching[entry.Key] = entry.Value;
                Pair p = entry.Value;
                if (p.trigger)
                {
                    Send(p.a, "OnTriggerEnter", p.b);
                    Send(p.b, "OnTriggerEnter", p.a);
                }
                else
                {
                    Send(p.a, "OnCollisionEnter", new Collision(p.b));
                    Send(p.b, "OnCollisionEnter", new Collision(p.a));
                }
            }
        }
    }

    public static partial class Host
    {
        public static void SetLayer(string name, int index)
        {
            if (index < 0 || index >= 32) throw new ArgumentOutOfRangeException("index");
            int old = LayerMask.NameToLayer(name);
            if (old >= 0) LayerMask.names[old] = null;
            LayerMask.names[index] = name;
        }

        static partial void PhysicsStep() { PhysicsWorld.Step(); }

        static partial void ResetPhysics()
        {
            Physics.gravity = Physics.defaultGravity;
            LayerMask.ResetNames();
            PhysicsWorld.Clear();
        }
    }
}
