// Stands in for the Unity engine's physics: a plain world, not a physics engine. The enabled colliders of active objects are
// boxes and spheres in world space from their transforms (a box's rotated corners give its axis-aligned bounds; a capsule is its
// box; a mesh collider, whose mesh is art, is its object's unit box). Rays hit the nearest collider whose layer is in the mask
// (triggers too, never one holding the ray's start); OverlapSphere finds the colliders it touches. Each fixed step moves the
// bodies by their velocity (gravity where useGravity; kinematic bodies stay), then sends OnTriggerEnter/Stay/Exit(Collider) to
// both sides of touching pairs where one is a trigger and one has a Rigidbody, and OnCollisionEnter(Collision) where neither is
// a trigger and one body is not kinematic. A falling body's solid (non-trigger) colliders land on the top of a solid collider
// beneath them (whose bounds they would fall into), and the body stops there; bodies do not otherwise push each other. Every
// layer touches every other unless IgnoreLayerCollision (the project's collision matrix) parts them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.rotation * force, mode); }
        public void WakeUp() { }

        // An enabled NavMeshAgent on the object places it instead, as the agent does in Unity.
        internal void Move(float dt, List<Collider> pWorld)
        {
            NavMeshAgent agent = GetComponent<NavMeshAgent>();
            if (isKinematic || (Object.IsAlive(agent) && agent.isActiveAndEnabled)) return;
            if (useGravity) velocity += Physics.s_Gravity * dt;
            Vector3 step = velocity * dt;
            float fall = step.y < 0f ? Physics.Fall(this, step.y, pWorld) : step.y;
            if (fall > step.y) velocity = Vector3.zero;	// landed: it rests there
            transform.position += new Vector3(step.x, fall, step.z);
        }
    }

    // A collider's shape in world space: an axis-aligned box, or a sphere (with its box).
    internal struct Shape
    {
        public Vector3 min, max, center;
        public float radius;
        public bool sphere;

        internal static Shape Box(Transform t, Vector3 center, Vector3 size)
        {
            Matrix4x4 m = t.localToWorldMatrix;
            Shape s = new Shape();
            for (int i = 0; i < 8; i++)
            {
                Vector3 c = m.MultiplyPoint3x4(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                s.min = i == 0 ? c : new Vector3(Math.Min(s.min.x, c.x), Math.Min(s.min.y, c.y), Math.Min(s.min.z, c.z));
                s.max = i == 0 ? c : new Vector3(Math.Max(s.max.x, c.x), Math.Max(s.max.y, c.y), Math.Max(s.max.z, c.z));
            }
            s.center = (s.min + s.max) * 0.5f;
            return s;
        }
        internal static Shape Sphere(Transform t, Vector3 center, float radius)
        {
            Vector3 scale = t.lossyScale;
            float r = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            Vector3 c = t.TransformPoint(center);
            return new Shape { center = c, radius = r, sphere = true, min = c - new Vector3(r, r, r), max = c + new Vector3(r, r, r) };
        }

        internal Vector3 Closest(Vector3 p)
        {
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }
        internal bool Contains(Vector3 p)
        {
            if (sphere) return (p - center).sqrMagnitude < radius * radius;
            return p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
        }
        // Touching a sphere: surfaces meeting count.
        internal bool TouchesSphere(Vector3 c, float r)
        {
            Vector3 p = sphere ? center : Closest(c);
            float reach = sphere ? radius + r : r;
            return (p - c).sqrMagnitude <= reach * reach;
        }
        // Overlapping another shape: surfaces that only meet do not count (a placeable does not touch the next grid tile).
        internal bool Overlaps(Shape o)
        {
            if (sphere) return o.sphere ? (center - o.center).magnitude < radius + o.radius : (o.Closest(center) - center).magnitude < radius;
            if (o.sphere) return o.Overlaps(this);
            return min.x < o.max.x && o.min.x < max.x && min.y < o.max.y && o.min.y < max.y && min.z < o.max.z && o.min.z < max.z;
        }
        // Distance along a unit direction to where the ray enters the shape; none from inside.
        internal bool Ray(Vector3 origin, Vector3 dir, out float distance)
        {
            distance = 0f;
            if (Contains(origin)) return false;
            if (sphere)
            {
                Vector3 oc = origin - center;
                float b = Vector3.Dot(oc, dir), disc = b * b - (oc.sqrMagnitude - radius * radius);
                if (disc < 0f) return false;
                distance = -b - (float)Math.Sqrt(disc);
                return distance >= 0f;
            }
            float near = 0f, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = i == 0 ? origin.x : i == 1 ? origin.y : origin.z, d = i == 0 ? dir.x : i == 1 ? dir.y : dir.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            return true;
        }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float t;
            if (!InWorld || ray.direction == Vector3.zero || !GetShape().Ray(ray.origin, ray.direction, out t) || t > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), collider = this };
            return true;
        }

        internal bool InWorld { get { return m_Enabled && IsAlive(this) && m_GameObject.activeInHierarchy; } }
        // The body that moves it: a Rigidbody on its object or the nearest parent.
        internal Rigidbody Body
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        internal virtual Shape GetShape() { return Shape.Box(transform, Vector3.zero, Vector3.one); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Shape GetShape() { return Shape.Box(transform, center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Shape GetShape() { return Shape.Sphere(transform, center, radius); }
    }

    // Upright (along y), taken as its box.
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Shape GetShape() { return Shape.Box(transform, center, new Vector3(2f * radius, Math.Max(height, 2f * radius), 2f * radius)); }
    }

    // Its mesh is art: the object's unit box.
    public class MeshCollider : Collider { }

    public class Collision
    {
        public Collider collider { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        internal static readonly Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        // Pairs touching after the last step, by their instance ids: the two colliders and whether it is a trigger pair.
        static readonly Dictionary<(int, int), (Collider a, Collider b, bool trigger)> s_Touching = new Dictionary<(int, int), (Collider, Collider, bool)>();
        static readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = layer1 < layer2 ? (layer1, layer2) : (layer2, layer1);
            if (ignore) s_IgnoredLayers.Add(key); else s_IgnoredLayers.Remove(key);
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return s_IgnoredLayers.Contains(layer1 < layer2 ? (layer1, layer2) : (layer2, layer1));
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            if (ray.direction == Vector3.zero) return false;
            float best = maxDistance;
            bool hit = false;
            foreach (Collider c in Colliders())
            {
                float t;
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.GetShape().Ray(ray.origin, ray.direction, out t) || t > best) continue;
                best = t; hit = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(t), collider = c };
            }
            return hit;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            var found = new List<Collider>();
            foreach (Collider c in Colliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.GetShape().TouchesSphere(position, radius)) found.Add(c);
            return found.ToArray();
        }

        static List<Collider> Colliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in EngineLoop.AllObjects())
                if (Object.IsAlive(go) && go.activeInHierarchy)
                    foreach (Component c in go.m_Components)
                        if (c is Collider col && col.InWorld) list.Add(col);
            return list;
        }

        // One fixed step (EngineLoop, after the scripts' FixedUpdate).
        internal static void Step(float dt)
        {
            var bodies = new List<Rigidbody>();
            foreach (GameObject go in EngineLoop.AllObjects())
                if (Object.IsAlive(go) && go.activeInHierarchy)
                    foreach (Component c in go.m_Components)
                        if (c is Rigidbody rb && Object.IsAlive(rb)) bodies.Add(rb);
            if (bodies.Count == 0 && s_Touching.Count == 0) return;
            List<Collider> colliders = Colliders();
            foreach (Rigidbody rb in bodies) rb.Move(dt, colliders);

            var shapes = new Shape[colliders.Count];
            var owners = new Rigidbody[colliders.Count];
            for (int i = 0; i < colliders.Count; i++) { shapes[i] = colliders[i].GetShape(); owners[i] = colliders[i].Body; }
            var now = new Dictionary<(int, int), (Collider a, Collider b, bool trigger)>();
            // Each pair once, from a side with a body.
            for (int i = 0; i < colliders.Count; i++)
                for (int j = 0; j < colliders.Count && owners[i] != null; j++)
                {
                    Rigidbody ra = owners[i], rb = owners[j];
                    if ((rb != null && j <= i) || ReferenceEquals(ra, rb) || !shapes[i].Overlaps(shapes[j])
                        || GetIgnoreLayerCollision(colliders[i].gameObject.layer, colliders[j].gameObject.layer)) continue;
                    bool trigger = colliders[i].isTrigger || colliders[j].isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    int ia = colliders[i].GetInstanceID(), ib = colliders[j].GetInstanceID();
                    now[ia < ib ? (ia, ib) : (ib, ia)] = (colliders[i], colliders[j], trigger);
                }

            // A pair whose collider left the world (disabled, inactive, destroyed) is dropped without an exit, as in Unity.
            foreach (var pair in s_Touching)
                if (!now.ContainsKey(pair.Key) && pair.Value.trigger && pair.Value.a.InWorld && pair.Value.b.InWorld) Send(pair.Value.a, pair.Value.b, "OnTriggerExit");
            foreach (var pair in now)
            {
                bool was = s_Touching.ContainsKey(pair.Key);
                if (pair.Value.trigger) Send(pair.Value.a, pair.Value.b, was ? "OnTriggerStay" : "OnTriggerEnter");
                else if (!was) Send(pair.Value.a, pair.Value.b, "OnCollisionEnter");
            }
            s_Touching.Clear();
            foreach (var pair in now) s_Touching[pair.Key] = pair.Value;
        }

        // How far the body falls (pFall < 0): no further than onto the highest solid top that its solid colliders stand over.
        internal static float Fall(Rigidbody pBody, float pFall, List<Collider> pWorld)
        {
            foreach (Collider c in pWorld)
            {
                if (c.isTrigger || c.Body != pBody) continue;
                Shape s = c.GetShape();
                foreach (Collider o in pWorld)
                {
                    if (o.isTrigger || o.Body == pBody || GetIgnoreLayerCollision(c.gameObject.layer, o.gameObject.layer)) continue;
                    Shape f = o.GetShape();
                    if (f.max.y <= s.min.y + 1e-4f && f.max.y > s.min.y + pFall
                        && s.min.x < f.max.x && f.min.x < s.max.x && s.min.z < f.max.z && f.min.z < s.max.z) pFall = f.max.y - s.min.y;
                }
            }
            return pFall;
        }

        // Both sides hear of the other: the scripts on each collider's object and on its body's object.
        static void Send(Collider a, Collider b, string message)
        {
            SendTo(a, b, message);
            SendTo(b, a, message);
        }
        static void SendTo(Collider self, Collider other, string message)
        {
            if (!self.InWorld || !other.InWorld) return;
            object arg = message == "OnCollisionEnter" ? new Collision { collider = other } : (object)other;
            Rigidbody body = self.Body;
            foreach (GameObject go in body == null || body.gameObject == self.gameObject ? new[] { self.gameObject } : new[] { self.gameObject, body.gameObject })
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && Object.IsAlive(mb) && go.activeInHierarchy && Messages.Find(mb.GetType(), message, -1) != null)
                        Messages.CallWith(mb, message, arg);
        }

        internal static void Reset() { s_Touching.Clear(); }
    }
}
