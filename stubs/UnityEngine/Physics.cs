// Stand-in for the Unity engine: physics, geometric only. Colliders are world-space boxes,
// spheres and capsules for the queries (overlap, ray cast, sphere cast); rigid bodies hold their
// values and forces change their velocity. There is no simulation: nothing moves on its own.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Collide, which makes a query hit triggers whatever the global setting; this
    /// stub has no such value, so a query here can reach triggers only through UseGlobal.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
    }

    /// <summary>
    /// Unity also has Acceleration, which ignores the mass; this stub has no such mode.
    /// </summary>
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeAll = 126,
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
    }

    public enum PhysicMaterialCombine
    {
        Average = 0,
    }

    // Surface values, held only.
    public class PhysicMaterial : Object
    {
        /// <summary>
        /// Unity lets every one of these properties be set; here they have getters only, so they
        /// keep the defaults below.
        /// </summary>
        private float m_Bounciness;
        private float m_DynamicFriction = 0.6f;
        private float m_StaticFriction = 0.6f;
        private PhysicMaterialCombine m_BounceCombine = PhysicMaterialCombine.Average;

        public float bounciness
        {
            get { return m_Bounciness; }
        }

        public float dynamicFriction
        {
            get { return m_DynamicFriction; }
        }

        public float staticFriction
        {
            get { return m_StaticFriction; }
        }

        public PhysicMaterialCombine bounceCombine
        {
            get { return m_BounceCombine; }
        }
    }

    // What a query found: collider, point, normal and distance.
    public struct RaycastHit
    {
        private Collider m_Collider;
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Vector3 point
        {
            get { return m_Point; }
        }

        public Vector3 normal
        {
            get { return m_Normal; }
        }

        public float distance
        {
            get { return m_Distance; }
        }
    }

    // ---------------------------------------------------------------- colliders

    public class Collider : Component
    {
        private bool m_IsTrigger;
        private PhysicMaterial m_Material;

        // Colliders have their own enabled flag (they are not Behaviours).
        public bool enabled { get; set; } = true;

        /// <summary>
        /// Unity lets isTrigger and sharedMaterial be set; this stub gives neither a setter.
        /// </summary>
        public bool isTrigger
        {
            get { return m_IsTrigger; }
        }

        public PhysicMaterial sharedMaterial
        {
            get { return m_Material; }
        }

        // The Rigidbody on this object or the nearest parent that has one.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        // True while the collider takes part in queries.
        internal bool IsLive
        {
            get { return enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        // The collider's world-space shape (whatever its activity).
        internal virtual bool GetShape(out PhysicsShape shape)
        {
            shape = default(PhysicsShape);
            return false;
        }

        // A box in this collider's local space, as a world-space oriented box.
        internal bool LocalBox(Vector3 center, Vector3 size, out PhysicsShape shape)
        {
            Transform t = transform;
            Vector3 c = t.TransformPoint(center);
            Vector3 u0, u1, u2;
            float h0 = Edge(t, center, new Vector3(size.x * 0.5f, 0f, 0f), c, Vector3.right, out u0);
            float h1 = Edge(t, center, new Vector3(0f, size.y * 0.5f, 0f), c, Vector3.up, out u1);
            float h2 = Edge(t, center, new Vector3(0f, 0f, size.z * 0.5f), c, Vector3.forward, out u2);
            shape = PhysicsShape.Box(c, u0, h0, u1, h1, u2, h2);
            return true;
        }

        // One half edge of a local box carried to world space: its direction and length. A flat
        // axis keeps the transform's own direction.
        private static float Edge(Transform t, Vector3 center, Vector3 half, Vector3 worldCenter, Vector3 localAxis, out Vector3 axis)
        {
            Vector3 v = t.TransformPoint(center + half) - worldCenter;
            float length = v.magnitude;
            axis = length > 1e-12f ? v / length : (t.rotation * localAxis).normalized;
            return length > 1e-12f ? length : 0f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool GetShape(out PhysicsShape shape)
        {
            return LocalBox(center, size, out shape);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        // Centre through the transform, radius times the largest absolute scale.
        internal override bool GetShape(out PhysicsShape shape)
        {
            Vector3 s = transform.lossyScale;
            float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            shape = PhysicsShape.Sphere(transform.TransformPoint(center), Math.Abs(radius) * scale);
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        // 0 = x, 1 = y, 2 = z: the local axis the capsule runs along.
        public int direction { get; set; } = 1;

        // Radius scaled by the larger of the two cross scales, height by the axis scale.
        internal override bool GetShape(out PhysicsShape shape)
        {
            Transform t = transform;
            Vector3 s = transform.lossyScale;
            float sx = Math.Abs(s.x), sy = Math.Abs(s.y), sz = Math.Abs(s.z);
            Vector3 axis;
            float along, across;
            if (direction == 0)
            {
                axis = Vector3.right; along = sx; across = Math.Max(sy, sz);
            }
            else if (direction == 2)
            {
                axis = Vector3.forward; along = sz; across = Math.Max(sx, sy);
            }
            else
            {
                axis = Vector3.up; along = sy; across = Math.Max(sx, sz);
            }
            float r = Math.Abs(radius) * across;
            float half = Math.Max(0f, Math.Abs(height) * along * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            Vector3 a = (t.rotation * axis).normalized;
            shape = PhysicsShape.Capsule(c - a * half, c + a * half, r);
            return true;
        }
    }

    // A mesh collider is its mesh's bounds box.
    public class MeshCollider : Collider
    {
        private Mesh m_Mesh;
        private bool m_MeshSet;

        // Until set, the mesh of the object's MeshFilter (the engine assigns it when added).
        public Mesh sharedMesh
        {
            get
            {
                if (m_MeshSet) return m_Mesh;
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
            set
            {
                m_Mesh = value;
                m_MeshSet = true;
            }
        }

        /// <summary>
        /// Unity uses a convex hull of the mesh when this is set and the triangles otherwise; this
        /// stub ignores it, and the shape is the bounds box either way.
        /// </summary>
        public bool convex { get; set; }

        internal override bool GetShape(out PhysicsShape shape)
        {
            Mesh mesh = sharedMesh;
            if (mesh == null)
            {
                shape = default(PhysicsShape);
                return false;
            }
            Bounds b = mesh.bounds;
            return LocalBox(b.center, b.size, out shape);
        }
    }

    // ---------------------------------------------------------------- bodies

    public class Rigidbody : Component
    {
        private bool m_IsKinematic;

        // Runtime state, not copied to clones (as in the engine).
        [NonSerialized] private Vector3 m_Velocity;
        [NonSerialized] private Vector3 m_AngularVelocity;
        [NonSerialized] private bool m_CustomCenter;
        [NonSerialized] private Vector3 m_Center;
        [NonSerialized] private bool m_CustomTensor;
        [NonSerialized] private Vector3 m_Tensor;
        [NonSerialized] private bool m_CustomTensorRotation;
        [NonSerialized] private Quaternion m_TensorRotation;

        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;

        /// <summary>
        /// Unity's isKinematic can be set; this stub gives it no setter.
        /// </summary>
        public bool isKinematic
        {
            get { return m_IsKinematic; }
        }

        public RigidbodyConstraints constraints { get; set; } = RigidbodyConstraints.None;
        public RigidbodyInterpolation interpolation { get; set; } = RigidbodyInterpolation.None;
        public CollisionDetectionMode collisionDetectionMode { get; set; } = CollisionDetectionMode.Discrete;

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; }
        }

        // Computed from the colliders until set; ResetCenterOfMass goes back to computing.
        public Vector3 centerOfMass
        {
            get
            {
                if (m_CustomCenter) return m_Center;
                Vector3 c, i;
                ComputeMassLayout(out c, out i);
                return c;
            }
            set
            {
                m_Center = value;
                m_CustomCenter = true;
            }
        }

        // Diagonal inertia about the centre of mass; computed until set.
        public Vector3 inertiaTensor
        {
            get
            {
                if (m_CustomTensor) return m_Tensor;
                Vector3 c, i;
                ComputeMassLayout(out c, out i);
                return i;
            }
            set
            {
                m_Tensor = value;
                m_CustomTensor = true;
            }
        }

        public Quaternion inertiaTensorRotation
        {
            get { return m_CustomTensorRotation ? m_TensorRotation : Quaternion.identity; }
            set
            {
                m_TensorRotation = value;
                m_CustomTensorRotation = true;
            }
        }

        public Vector3 worldCenterOfMass
        {
            get { return transform.TransformPoint(centerOfMass); }
        }

        // The body's world position; setting it moves the transform but not the bodies below it.
        public Vector3 position
        {
            get { return transform.position; }
            set { MoveKeepingChildBodies(value, transform.rotation, true, false); }
        }

        public void ResetCenterOfMass()
        {
            m_CustomCenter = false;
        }

        public void ResetInertiaTensor()
        {
            m_CustomTensor = false;
            m_CustomTensorRotation = false;
        }

        // Force and Impulse are divided by the mass, Force also acts over one physics step
        // (fixedDeltaTime); VelocityChange is taken as is. Every mode acts as one immediate change
        // of velocity. Kinematic bodies ignore forces.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            m_Velocity += LinearChange(force, mode);
        }

        // The force at the centre of mass plus the torque of its arm from there.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            m_Velocity += LinearChange(force, mode);
            m_AngularVelocity += AngularChange(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        // Pushes away from the blast point (moved down by upwardsModifier for the direction only);
        // the size falls off linearly with the distance of the centre of mass, zero beyond the
        // radius (a radius of 0 means the full force at any distance).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius,
            float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            Vector3 centre = worldCenterOfMass;
            float distance = Vector3.Distance(centre, explosionPosition);
            float scale = 1f;
            if (explosionRadius > 0f)
            {
                if (distance >= explosionRadius) return;
                scale = 1f - distance / explosionRadius;
            }
            Vector3 away = centre - (explosionPosition - Vector3.up * upwardsModifier);
            if (away.sqrMagnitude < 1e-12f) return;
            m_Velocity += LinearChange(away.normalized * (explosionForce * scale), mode);
        }

        private Vector3 LinearChange(Vector3 force, ForceMode mode)
        {
            if (mode == ForceMode.Force) force *= Time.fixedDeltaTime;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
                return force / Math.Max(mass, 1e-7f);
            return force;
        }

        // Through the inverse of the inertia for Force and Impulse, as is otherwise.
        private Vector3 AngularChange(Vector3 torque, ForceMode mode)
        {
            if (mode != ForceMode.Force && mode != ForceMode.Impulse) return torque;
            if (mode == ForceMode.Force) torque *= Time.fixedDeltaTime;
            Quaternion frame = transform.rotation * inertiaTensorRotation;
            Vector3 local = Quaternion.Inverse(frame) * torque;
            Vector3 i = inertiaTensor;
            local = new Vector3(Div(local.x, i.x), Div(local.y, i.y), Div(local.z, i.z));
            return frame * local;
        }

        private static float Div(float a, float b)
        {
            return Math.Abs(b) > 1e-12f ? a / b : 0f;
        }

        // Sets this body's pose while the rigid bodies below it keep their world pose, as separate
        // physics bodies do.
        private void MoveKeepingChildBodies(Vector3 pos, Quaternion rot, bool setPosition, bool setRotation)
        {
            Transform t = transform;
            List<Rigidbody> below = new List<Rigidbody>();
            CollectChildBodies(t, below);
            Vector3[] positions = new Vector3[below.Count];
            Quaternion[] rotations = new Quaternion[below.Count];
            for (int i = 0; i < below.Count; i++)
            {
                positions[i] = below[i].transform.position;
                rotations[i] = below[i].transform.rotation;
            }
            if (setPosition) t.position = pos;
            if (setRotation) t.rotation = rot;
            // Parents first, so each restore is final.
            for (int i = 0; i < below.Count; i++)
            {
                below[i].transform.position = positions[i];
                below[i].transform.rotation = rotations[i];
            }
        }

        private static void CollectChildBodies(Transform t, List<Rigidbody> into)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                Rigidbody body = child.GetComponent<Rigidbody>();
                if (body != null) into.Add(body);
                CollectChildBodies(child, into);
            }
        }

        // ---- mass layout from the colliders ----

        // Centre of mass (in the body's local space) and the diagonal inertia about it (in the
        // body's rotation frame), for the body's mass spread evenly over the volume of its solid
        // colliders: enabled, not triggers, on its object and on active children that have no
        // Rigidbody of their own between them and the body.
        private void ComputeMassLayout(out Vector3 centre, out Vector3 tensor)
        {
            List<PhysicsShape> parts = new List<PhysicsShape>();
            CollectParts(transform, true, parts);
            double total = 0;
            foreach (PhysicsShape p in parts) total += p.Volume();
            if (parts.Count == 0 || total <= 1e-18)
            {
                centre = Vector3.zero;
                tensor = Vector3.one;
                return;
            }
            double mass = this.mass;
            double cx = 0, cy = 0, cz = 0;
            foreach (PhysicsShape p in parts)
            {
                double w = p.Volume() / total;
                cx += w * p.Center.x;
                cy += w * p.Center.y;
                cz += w * p.Center.z;
            }
            Vector3 worldCentre = new Vector3((float)cx, (float)cy, (float)cz);
            Quaternion toBody = Quaternion.Inverse(transform.rotation);
            double[,] sum = new double[3, 3];
            foreach (PhysicsShape p in parts)
            {
                double m = mass * p.Volume() / total;
                p.AddInertia(sum, m, toBody);
                // Parallel axis: m (|d|^2 E - d d^T).
                Vector3 d = toBody * (p.Center - worldCentre);
                double[] dv = { d.x, d.y, d.z };
                double dd = dv[0] * dv[0] + dv[1] * dv[1] + dv[2] * dv[2];
                for (int r = 0; r < 3; r++)
                {
                    for (int c = 0; c < 3; c++)
                        sum[r, c] += m * ((r == c ? dd : 0) - dv[r] * dv[c]);
                }
            }
            centre = transform.InverseTransformPoint(worldCentre);
            tensor = new Vector3((float)sum[0, 0], (float)sum[1, 1], (float)sum[2, 2]);
        }

        private static void CollectParts(Transform t, bool isBody, List<PhysicsShape> into)
        {
            if (!isBody)
            {
                if (!t.gameObject.activeSelf || t.GetComponent<Rigidbody>() != null) return;
            }
            foreach (Collider c in t.GetComponents<Collider>())
            {
                PhysicsShape s;
                if (c.enabled && !c.isTrigger && c.GetShape(out s)) into.Add(s);
            }
            for (int i = 0; i < t.childCount; i++) CollectParts(t.GetChild(i), false, into);
        }
    }

    // A steady force and torque, held only (no simulation applies them).
    public class ConstantForce : Behaviour
    {
        /// <summary>
        /// Unity's ConstantForce lets force and torque be set; here they have getters only.
        /// </summary>
        private Vector3 m_Force;
        private Vector3 m_Torque;

        public Vector3 force
        {
            get { return m_Force; }
        }

        public Vector3 torque
        {
            get { return m_Torque; }
        }
    }

    // Joints hold their values only.
    public class Joint : Component
    {
        /// <summary>
        /// Unity lets connectedBody and anchor be set; this stub gives them getters only.
        /// </summary>
        private Rigidbody m_ConnectedBody;
        private Vector3 m_Anchor;

        public Rigidbody connectedBody
        {
            get { return m_ConnectedBody; }
        }

        public Vector3 anchor
        {
            get { return m_Anchor; }
        }
    }

    // ---------------------------------------------------------------- queries

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>
        /// Unity's Physics.gravity can be set; this stub only reads it.
        /// </summary>
        private static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        /// <summary>
        /// Unity exposes this as Physics.queriesHitTriggers, which can be set; here it has no
        /// accessor, so UseGlobal queries always take triggers.
        /// </summary>
        private static bool s_QueriesHitTriggers = true;
        /// <summary>
        /// This stub has no IgnoreLayerCollision and nothing in this class writes the table, so
        /// GetIgnoreLayerCollision gives false for every valid pair; Unity lets layer pairs be
        /// ignored.
        /// </summary>
        private static readonly bool[,] s_IgnoredLayers = new bool[32, 32];
        private static readonly HashSet<long> s_IgnoredPairs = new HashSet<long>();

        public static Vector3 gravity
        {
            get { return s_Gravity; }
        }

        // Recorded only (queries do not look at it, as in the engine).
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            long key = PairKey(collider1, collider2);
            if (ignore) s_IgnoredPairs.Add(key);
            else s_IgnoredPairs.Remove(key);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            CheckLayer(layer1);
            CheckLayer(layer2);
            return s_IgnoredLayers[layer1, layer2];
        }

        private static void CheckLayer(int layer)
        {
            if (layer < 0 || layer > 31)
                throw new ArgumentException("Layer numbers must be between 0 and 31");
        }

        private static long PairKey(Collider a, Collider b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y)
            {
                long s = x;
                x = y;
                y = s;
            }
            return (x << 32) ^ (y & 0xffffffffL);
        }

        // Colliders that take part: enabled, on an active object, in the mask, triggers by choice.
        private static List<KeyValuePair<Collider, PhysicsShape>> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.UseGlobal && s_QueriesHitTriggers;
            List<KeyValuePair<Collider, PhysicsShape>> found = new List<KeyValuePair<Collider, PhysicsShape>>();
            foreach (Collider c in Object.AllLive<Collider>())
            {
                if (c == null || !c.IsLive) continue;
                int layer = c.gameObject.layer;
                if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) continue;
                if (c.isTrigger && !triggers) continue;
                PhysicsShape s;
                if (!c.GetShape(out s)) continue;
                found.Add(new KeyValuePair<Collider, PhysicsShape>(c, s));
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> found = new List<Collider>();
            foreach (KeyValuePair<Collider, PhysicsShape> c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (c.Value.Distance(position) <= radius) found.Add(c.Key);
            }
            return found.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, Math.Max(0f, radius), direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        // Fills results (nearest first) up to its length; returns how many were stored.
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (results == null) throw new ArgumentNullException("results");
            List<RaycastHit> hits = Cast(origin, Math.Max(0f, radius), direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        private const float Touch = 0.0001f;

        // A ray (radius 0) or a swept sphere against every candidate, nearest first. A ray that
        // starts inside a shape does not see it; a sphere that overlaps a shape at the start
        // reports it at distance 0 with point zero and the normal against the sweep. A sphere
        // that only touches a shape (within Touch) is not inside it: it is swept a hair smaller,
        // so that it leaves the surface freely.
        private static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-12f || maxDistance < 0f || float.IsNaN(maxDistance)) return hits;
            Vector3 dir = direction / len;
            foreach (KeyValuePair<Collider, PhysicsShape> c in Candidates(layerMask, q))
            {
                PhysicsShape s = c.Value;
                float gap = s.Distance(origin) - radius;
                bool touches = radius > 0f && gap > -Touch && gap < Touch;
                if (gap <= 0f && !touches)
                {
                    if (radius > 0f) hits.Add(new RaycastHit(c.Key, Vector3.zero, -dir, 0f));
                    continue;
                }
                float t;
                Vector3 normal;
                float swept = touches ? Math.Max(0f, radius + gap - Touch) : radius;
                if (!s.Sweep(origin, dir, swept, out t, out normal) || t > maxDistance) continue;
                Vector3 at = origin + dir * t - normal * radius;
                hits.Add(new RaycastHit(c.Key, at, normal, t));
            }
            // Results here come nearest first, ties broken by instance id; Unity does not promise
            // any order for RaycastAll, SphereCastAll or SphereCastNonAlloc, nor which hits a
            // too-short results array keeps.
            hits.Sort(delegate(RaycastHit a, RaycastHit b)
            {
                int d = a.distance.CompareTo(b.distance);
                return d != 0 ? d : a.collider.GetInstanceID().CompareTo(b.collider.GetInstanceID());
            });
            return hits;
        }
    }

    // ---------------------------------------------------------------- geometry

    internal enum PhysicsShapeKind
    {
        Box,
        Sphere,
        Capsule,
    }

    // A world-space shape: an oriented box (centre, three half edges), a sphere, or a capsule
    // (segment A-B and radius).
    internal struct PhysicsShape
    {
        public PhysicsShapeKind Kind;
        public Vector3 Center;
        public Vector3 U0, U1, U2;   // box unit axes
        public float H0, H1, H2;     // box half extents along them
        public Vector3 A, B;         // capsule segment
        public float Radius;         // sphere, capsule

        public static PhysicsShape Box(Vector3 center, Vector3 u0, float h0, Vector3 u1, float h1, Vector3 u2, float h2)
        {
            PhysicsShape s = new PhysicsShape();
            s.Kind = PhysicsShapeKind.Box;
            s.Center = center;
            s.U0 = u0;
            s.U1 = u1;
            s.U2 = u2;
            s.H0 = h0;
            s.H1 = h1;
            s.H2 = h2;
            return s;
        }

        public static PhysicsShape Sphere(Vector3 center, float radius)
        {
            PhysicsShape s = new PhysicsShape();
            s.Kind = PhysicsShapeKind.Sphere;
            s.Center = center;
            s.Radius = radius;
            return s;
        }

        public static PhysicsShape Capsule(Vector3 a, Vector3 b, float radius)
        {
            PhysicsShape s = new PhysicsShape();
            s.Kind = PhysicsShapeKind.Capsule;
            s.A = a;
            s.B = b;
            s.Center = (a + b) * 0.5f;
            s.Radius = radius;
            return s;
        }

        private Vector3 Axis(int i)
        {
            return i == 0 ? U0 : i == 1 ? U1 : U2;
        }

        private float Half(int i)
        {
            return i == 0 ? H0 : i == 1 ? H1 : H2;
        }

        public double Volume()
        {
            switch (Kind)
            {
                case PhysicsShapeKind.Sphere:
                    return 4.0 / 3.0 * Math.PI * Cube(Radius);
                case PhysicsShapeKind.Capsule:
                    double r = Radius, l = (B - A).magnitude;
                    return Math.PI * r * r * l + 4.0 / 3.0 * Math.PI * r * r * r;
                default:
                    return 8.0 * H0 * H1 * H2;
            }
        }

        private static double Cube(double v)
        {
            return v * v * v;
        }

        // Adds this solid's own inertia about its centre, for mass m, turned into the body frame,
        // to the 3x3 sum.
        public void AddInertia(double[,] sum, double m, Quaternion toBody)
        {
            switch (Kind)
            {
                case PhysicsShapeKind.Sphere:
                {
                    double i = 0.4 * m * Radius * Radius;
                    for (int k = 0; k < 3; k++) sum[k, k] += i;
                    return;
                }
                case PhysicsShapeKind.Capsule:
                {
                    // Cylinder of length l plus two hemispheres, by volume share.
                    double r = Radius, l = (B - A).magnitude;
                    double vc = Math.PI * r * r * l, vs = 4.0 / 3.0 * Math.PI * r * r * r;
                    double mc = m * vc / (vc + vs), ms = m * vs / (vc + vs);
                    double along = mc * r * r / 2.0 + ms * 0.4 * r * r;
                    double off = l / 2.0 + 3.0 * r / 8.0;
                    double across = mc * (l * l / 12.0 + r * r / 4.0) + ms * (83.0 / 320.0 * r * r + off * off);
                    Vector3 a = l > 1e-12 ? toBody * ((B - A) / (float)l) : Vector3.up;
                    AddAxis(sum, a, along - across);
                    for (int k = 0; k < 3; k++) sum[k, k] += across;
                    return;
                }
                default:
                {
                    double x = 2.0 * H0, y = 2.0 * H1, z = 2.0 * H2;
                    AddAxis(sum, toBody * U0, m * (y * y + z * z) / 12.0);
                    AddAxis(sum, toBody * U1, m * (x * x + z * z) / 12.0);
                    AddAxis(sum, toBody * U2, m * (x * x + y * y) / 12.0);
                    return;
                }
            }
        }

        // sum += i * a a^T.
        private static void AddAxis(double[,] sum, Vector3 a, double i)
        {
            double[] v = { a.x, a.y, a.z };
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++) sum[r, c] += i * v[r] * v[c];
            }
        }

        // Distance from a point to the solid, 0 inside.
        public float Distance(Vector3 p)
        {
            switch (Kind)
            {
                case PhysicsShapeKind.Sphere:
                    return Math.Max(0f, (p - Center).magnitude - Radius);
                case PhysicsShapeKind.Capsule:
                    return Math.Max(0f, (p - ClosestOnSegment(A, B, p)).magnitude - Radius);
                default:
                    Vector3 d = p - Center;
                    float sq = 0f;
                    for (int i = 0; i < 3; i++)
                    {
                        float v = Vector3.Dot(d, Axis(i));
                        float over = Math.Abs(v) - Half(i);
                        if (over > 0f) sq += over * over;
                    }
                    return (float)Math.Sqrt(sq);
            }
        }

        private static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude;
            if (l2 < 1e-20f) return a;
            float t = Vector3.Dot(p - a, ab) / l2;
            t = t < 0f ? 0f : t > 1f ? 1f : t;
            return a + ab * t;
        }

        // Entry of the ray o + t d (d unit, o outside) into the shape grown by r. The normal is
        // the grown surface's outward normal at the entry point.
        public bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal)
        {
            switch (Kind)
            {
                case PhysicsShapeKind.Sphere:
                    return RaySphere(o, d, Center, Radius + r, out t, out normal);
                case PhysicsShapeKind.Capsule:
                    return RayCapsule(o, d, A, B, Radius + r, out t, out normal);
                default:
                    if (r <= 0f) return RayBox(o, d, Center, U0, U1, U2, H0, H1, H2, out t, out normal);
                    return RayRoundedBox(o, d, r, out t, out normal);
            }
        }

        // The box grown by r: three boxes each grown along one axis, and a capsule on each edge.
        private bool RayRoundedBox(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            bool found = false;
            float ht;
            Vector3 hn;
            for (int i = 0; i < 3; i++)
            {
                float g0 = H0 + (i == 0 ? r : 0f), g1 = H1 + (i == 1 ? r : 0f), g2 = H2 + (i == 2 ? r : 0f);
                if (RayBox(o, d, Center, U0, U1, U2, g0, g1, g2, out ht, out hn) && ht < t)
                {
                    t = ht;
                    normal = hn;
                    found = true;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                Vector3 ai = Axis(i);
                Vector3 aj = Axis((i + 1) % 3), ak = Axis((i + 2) % 3);
                float hi = Half(i), hj = Half((i + 1) % 3), hk = Half((i + 2) % 3);
                for (int sj = -1; sj <= 1; sj += 2)
                {
                    for (int sk = -1; sk <= 1; sk += 2)
                    {
                        Vector3 mid = Center + aj * (sj * hj) + ak * (sk * hk);
                        if (RayCapsule(o, d, mid - ai * hi, mid + ai * hi, r, out ht, out hn) && ht < t)
                        {
                            t = ht;
                            normal = hn;
                            found = true;
                        }
                    }
                }
            }
            return found;
        }

        private static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float radius, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - radius * radius;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            Vector3 n = o + d * t - c;
            normal = n.sqrMagnitude > 1e-20f ? n.normalized : -d;
            return true;
        }

        private static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float radius, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            bool found = false;
            float ht;
            Vector3 hn;
            if (RaySphere(o, d, a, radius, out ht, out hn) && ht < t)
            {
                t = ht;
                normal = hn;
                found = true;
            }
            if (RaySphere(o, d, b, radius, out ht, out hn) && ht < t)
            {
                t = ht;
                normal = hn;
                found = true;
            }
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-12f)
            {
                Vector3 axis = ab / len;
                Vector3 m = o - a;
                Vector3 dp = d - axis * Vector3.Dot(d, axis);
                Vector3 mp = m - axis * Vector3.Dot(m, axis);
                float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - radius * radius;
                if (qa > 1e-12f)
                {
                    float disc = qb * qb - qa * qc;
                    if (disc >= 0f)
                    {
                        float tc = (-qb - (float)Math.Sqrt(disc)) / qa;
                        if (tc >= 0f && tc < t)
                        {
                            float s = Vector3.Dot(m + d * tc, axis);
                            if (s >= 0f && s <= len)
                            {
                                t = tc;
                                normal = (mp + dp * tc) / radius;
                                found = true;
                            }
                        }
                    }
                }
            }
            return found;
        }

        private static bool RayBox(Vector3 o, Vector3 d, Vector3 c, Vector3 u0, Vector3 u1, Vector3 u2,
            float h0, float h1, float h2, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 m = o - c;
            for (int i = 0; i < 3; i++)
            {
                Vector3 u = i == 0 ? u0 : i == 1 ? u1 : u2;
                float h = i == 0 ? h0 : i == 1 ? h1 : h2;
                float p = Vector3.Dot(m, u);
                float f = Vector3.Dot(d, u);
                if (Math.Abs(f) < 1e-12f)
                {
                    if (Math.Abs(p) > h) return false;
                    continue;
                }
                float t1 = (-h - p) / f, t2 = (h - p) / f;
                // The face entered is the one facing against the ray.
                Vector3 n = f > 0f ? -u : u;
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                if (t1 > tmin)
                {
                    tmin = t1;
                    normal = n;
                }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            t = Math.Max(0f, tmin);
            if (normal == Vector3.zero) normal = -d;
            return true;
        }
    }
}
