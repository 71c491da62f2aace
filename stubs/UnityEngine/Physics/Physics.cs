// Stand-in for the Unity engine (UnityEngine): rigidbodies, colliders, joints and physics queries answered from the active colliders' shapes; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

    /// <summary>Layer masks with a small fixed layer table; other names get free layer numbers as they are asked for.</summary>
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];
        static LayerMask() { s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI"; }
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Names)
            {
                int i = Array.IndexOf(s_Names, layerName);
                if (i >= 0) return i;
                // A name not in the table takes the first empty layer from 8 upward and keeps it,
                // so GetMask sets a bit for it too. Unity returns -1 for a name that has no layer
                // set up in the project.
                for (i = 8; i < 32; i++) if (s_Names[i] == null) { s_Names[i] = layerName; return i; }
                return -1;
            }
        }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicMaterialCombine frictionCombine { get; set; }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        /// <summary>
        /// This stub always gives the collider's transform. Unity gives the attached rigidbody's
        /// transform when there is one, as Collision.transform below does.
        /// </summary>
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal; internal Collider m_This, m_Other; internal float m_Separation;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public Collider thisCollider => m_This;
        public Collider otherCollider => m_Other;
        public float separation => m_Separation;
    }

    /// <summary>What OnCollisionEnter/Stay/Exit receive; the game stand-in makes them with StandIn.Collision.</summary>
    public class Collision
    {
        internal Collider m_Collider; internal Vector3 m_RelativeVelocity, m_Impulse; internal ContactPoint[] m_Contacts = new ContactPoint[0];
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : m_Collider != null ? m_Collider.transform : null;
        public GameObject gameObject => transform != null ? transform.gameObject : null;
        public Vector3 relativeVelocity => m_RelativeVelocity;
        public Vector3 impulse => m_Impulse;
        public int contactCount => m_Contacts.Length;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public ContactPoint GetContact(int index) => m_Contacts[index];
    }

    public static partial class StandIn
    {
        /// <summary>A contact for a Collision (Unity builds them inside the engine).</summary>
        public static ContactPoint Contact(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider, float separation = 0f)
            => new ContactPoint { m_Point = point, m_Normal = normal, m_This = thisCollider, m_Other = otherCollider, m_Separation = separation };
        /// <summary>The Collision that a receiver hit by other gets.</summary>
        public static Collision Collision(Collider other, Vector3 relativeVelocity, Vector3 impulse, params ContactPoint[] contacts)
            => new Collision { m_Collider = other, m_RelativeVelocity = relativeVelocity, m_Impulse = impulse, m_Contacts = contacts ?? new ContactPoint[0] };
    }

    public class Rigidbody : Component
    {
        Vector3 m_Velocity, m_AngularVelocity;
        public Vector3 velocity { get => m_Velocity; set { m_Velocity = Constrain(value, RigidbodyConstraints.FreezePositionX); } }
        public Vector3 angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = Constrain(value, RigidbodyConstraints.FreezeRotationX); } }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        /// <summary>
        /// In this stub it stays as set, zero by default. Unity computes it from the attached
        /// colliders unless it is set.
        /// </summary>
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>Zeroes the frozen axes (world axes for position; rotation axes as given).</summary>
        Vector3 Constrain(Vector3 v, RigidbodyConstraints x)
        {
            int s = (int)x;
            if (((int)constraints & s) != 0) v.x = 0f;
            if (((int)constraints & (s << 1)) != 0) v.y = 0f;
            if (((int)constraints & (s << 2)) != 0) v.z = 0f;
            return v;
        }
        Vector3 Delta(Vector3 f, ForceMode mode, float m)
        {
            switch (mode)
            {
                case ForceMode.Force: return f / m * Time.fixedDeltaTime;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / m;
                default: return f;
            }
        }
        /// <summary>Changes velocity at once by force/mass as the mode says (a Force counts for one fixed step).</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity = m_Velocity + Delta(force, mode, mass); }
        /// <summary>
        /// Here torque is divided by mass and, like AddForce, changes angularVelocity at once.
        /// Unity divides torque by the inertia tensor and applies both at the next physics step.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity = m_AngularVelocity + Delta(torque, mode, mass); }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public void Sleep() { m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        public Collider() { s_All.Add(this); }
        protected internal override void OnStandInDestroy() => s_All.Remove(this);

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        /// <summary>
        /// Once a shared material is set, this gives back that same material, so edits reach every
        /// collider that shares it. Unity clones a shared material on the first access to material.
        /// </summary>
        public PhysicMaterial material { get => sharedMaterial ?? (sharedMaterial = new PhysicMaterial("Default (Instance)")); set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal bool Live => enabled && gameObject != null && gameObject.Running;

        /// <summary>World-space box around the shape.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        /// <summary>The shape's nearest point to position (position itself when inside).</summary>
        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        /// <summary>Ray (normalised direction) against the shape grown by inflate; distance from the ray's origin.</summary>
        internal virtual bool Cast(Ray ray, float inflate, out float dist, out Vector3 normal)
        {
            var b = bounds; b.Expand(inflate * 2f);
            return BoxCast(ray, b.center, b.extents, out dist, out normal);
        }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Live || !Cast(ray, 0f, out float d, out Vector3 n) || d > maxDistance) return false;
            hitInfo = new RaycastHit { m_Collider = this, point = ray.GetPoint(d), normal = n, distance = d };
            return true;
        }
        /// <summary>Slab test against an axis-aligned box.</summary>
        internal static bool BoxCast(Ray ray, Vector3 c, Vector3 e, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0f;
            Vector3 o = ray.origin - c, d = ray.direction;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < -e[i] || o[i] > e[i]) return false; continue; }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax || tmax < 0f) return false;
            }
            // A ray that starts inside the box counts as a hit at distance 0, with the normal
            // pointing back along the ray, and SphereRay does the same. Unity's raycasts do not
            // detect colliders that contain the ray's origin.
            if (tmin < 0f) { dist = 0f; normal = -d; return true; }
            dist = tmin;
            if (axis >= 0) normal[axis] = sign;
            return true;
        }
        internal static bool SphereRay(Ray ray, Vector3 c, float r, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = Vector3.zero;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r;
            if (cc <= 0f) { normal = -ray.direction; return true; }
            float disc = b * b - cc;
            if (disc < 0f || b > 0f) return false;
            dist = -b - Mathf.Sqrt(disc);
            normal = (ray.GetPoint(dist) - c).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                Transform t = transform; Vector3 e = size * 0.5f;
                var b = new Bounds(t.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++) b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 l = transform.InverseTransformPoint(position) - center, e = size * 0.5f;
            l = new Vector3(Mathf.Clamp(l.x, -e.x, e.x), Mathf.Clamp(l.y, -e.y, e.y), Mathf.Clamp(l.z, -e.z, e.z));
            return transform.TransformPoint(l + center);
        }
        /// <summary>Tested in the box's own space, so rotation and scale count.</summary>
        internal override bool Cast(Ray ray, float inflate, out float dist, out Vector3 normal)
        {
            Transform t = transform; Vector3 s = t.lossyScale;
            Vector3 o = t.InverseTransformPoint(ray.origin), d = t.InverseTransformDirection(ray.direction);
            d = new Vector3(d.x / Nz(s.x), d.y / Nz(s.y), d.z / Nz(s.z));
            // Growing the box by the radius on every axis makes a sphere cast near an edge or
            // corner hit sooner than Unity's swept sphere would.
            Vector3 e = size * 0.5f + new Vector3(inflate / Nz(Mathf.Abs(s.x)), inflate / Nz(Mathf.Abs(s.y)), inflate / Nz(Mathf.Abs(s.z)));
            float len = d.magnitude;
            bool hit = BoxCast(new Ray(o, d), center, e, out float ld, out Vector3 ln);
            dist = 0f; normal = Vector3.zero;
            if (!hit) return false;
            Vector3 p = t.TransformPoint(o + d.normalized * ld);
            dist = (p - ray.origin).magnitude;
            normal = t.TransformDirection(ln).normalized;
            return true;
        }
        static float Nz(float v) => Mathf.Abs(v) < 1e-9f ? 1e-9f : v;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * WorldRadius * 2f);
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = transform.TransformPoint(center), d = position - c; float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
        }
        internal override bool Cast(Ray ray, float inflate, out float dist, out Vector3 normal) => SphereRay(ray, transform.TransformPoint(center), WorldRadius + inflate, out dist, out normal);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;
        void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale; Vector3 axis = Vector3.zero; axis[direction] = 1f;
            float along = Mathf.Abs(s[direction]), across = 0f;
            for (int i = 0; i < 3; i++) if (i != direction) across = Mathf.Max(across, Mathf.Abs(s[i]));
            r = radius * across;
            float half = Mathf.Max(0f, height * along * 0.5f - r);
            Vector3 c = transform.TransformPoint(center), dir = transform.TransformDirection(axis).normalized;
            a = c - dir * half; b = c + dir * half;
        }
        static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p) { Vector3 ab = b - a; float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f; return a + ab * t; }
        public override Bounds bounds { get { Segment(out var a, out var b, out float r); var bb = new Bounds(a, Vector3.zero); bb.Encapsulate(b); bb.Expand(r * 2f); return bb; } }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Segment(out var a, out var b, out float r);
            Vector3 q = OnSegment(a, b, position), d = position - q;
            return d.sqrMagnitude <= r * r ? position : q + d.normalized * r;
        }
        /// <summary>Marches the ray against the distance to the capsule's axis.</summary>
        internal override bool Cast(Ray ray, float inflate, out float dist, out Vector3 normal)
        {
            Segment(out var a, out var b, out float r); r += inflate;
            dist = 0f; normal = Vector3.zero;
            var box = bounds; box.Expand(inflate * 2f);
            if (!BoxCast(ray, box.center, box.extents, out float t, out _)) return false;
            float far = t + box.size.magnitude;
            for (int i = 0; i < 256 && t <= far; i++)
            {
                Vector3 p = ray.GetPoint(t), q = OnSegment(a, b, p);
                float sd = (p - q).magnitude - r;
                if (sd < 1e-4f) { dist = t; normal = (p - q).normalized; return true; }
                t += sd;
            }
            return false;
        }
    }

    /// <summary>
    /// Every query uses the mesh's bounding box carried through the transform, not its triangles,
    /// and convex changes nothing. With no sharedMesh the shape is a point at the position. Unity
    /// tests the mesh itself.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null) return base.bounds;
                Bounds lb = sharedMesh.bounds; Vector3 c = lb.center, e = lb.extents; Transform t = transform;
                var b = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++) b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }
    }

    /// <summary>
    /// It has no shape of its own: bounds are a zero-size box at the transform's position, so
    /// queries treat it as a point. In Unity it covers the terrain's heightmap.
    /// </summary>
    public class TerrainCollider : Collider { }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        static readonly HashSet<(Collider, Collider)> s_Ignored = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            Collider.s_All.RemoveAll(c => c is null || c.m_Destroyed);
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in Collider.s_All.ToArray())
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
        }
        static List<RaycastHit> Hits(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var l = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, q))
                if (c.Cast(ray, radius, out float d, out Vector3 n) && d <= maxDistance)
                    l.Add(new RaycastHit { m_Collider = c, point = radius > 0f ? c.ClosestPoint(ray.GetPoint(d)) : ray.GetPoint(d), normal = n, distance = d });
            l.Sort((a, b) => a.distance.CompareTo(b.distance));
            return l;
        }
        static bool First(List<RaycastHit> l, out RaycastHit hit) { hit = l.Count > 0 ? l[0] : default; return l.Count > 0; }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Hits(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        /// <summary>
        /// Hits sorts these nearest first. Unity gives RaycastAll results in no set order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Hits(ray, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Hits(new Ray(origin, direction), radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var l = new List<Collider>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction)) if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) l.Add(c);
            return l.ToArray();
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var a = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(a.Length, results.Length); Array.Copy(a, results, n); return n;
        }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;

        /// <summary>
        /// The pairs are only stored: nothing in this stub reads them, and with no simulation there
        /// are no contacts to suppress.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { s_Ignored.Add((collider1, collider2)); s_Ignored.Add((collider2, collider1)); }
            else { s_Ignored.Remove((collider1, collider2)); s_Ignored.Remove((collider2, collider1)); }
        }
    }

    public class Joint : Component
    {
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public Vector3 axis { get; set; } = Vector3.right;
        public float breakForce { get; set; } = Mathf.Infinity;
    }

    public struct JointDrive
    {
        public float positionSpring { get; set; }
        public float positionDamper { get; set; }
    }

    public class ConfigurableJoint : Joint
    {
        public JointDrive angularXDrive { get; set; }
        public JointDrive angularYZDrive { get; set; }
        public JointDrive slerpDrive { get; set; }
        public Vector3 targetVelocity { get; set; }
    }
}
