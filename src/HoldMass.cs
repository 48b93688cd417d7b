using System;
using System.Collections.Generic;
using UnityEngine;

namespace WeaponFramework
{
    // Gives a weapon's held body the mass properties of its own solid colliders.
    //
    // The weapon's non-trigger colliders are cloned into a scratch rigid body
    // that carries none of the weapon's scripts. That body's centre of mass,
    // inertia and inertia rotation are measured once per key and cached. They
    // are then copied onto the held body.
    //
    // The parts are cloned as direct children of the probe, in the weapon's
    // local frame.
    internal sealed class HoldMass : MonoBehaviour
    {
        /// <summary>
        /// The layout measured for this weapon and applied to the held body on enable and on start;
        /// the inertia in it is taken per unit mass.
        /// </summary>
        public Layout Base;

        /// <summary>
        /// Keyed by the caller's key, so every weapon sharing a key gets the first measurement made
        /// for it, and a weapon with no copyable collider is measured again on each call.
        /// </summary>
        private static readonly Dictionary<string, Layout> measured = new Dictionary<string, Layout>();

        // The mass of a weapon's own colliders treated as one rigid body: its
        // centre of mass, and its inertia and the axes of that inertia.
        // Returns null when the weapon has no collider that can be copied.
        internal static Layout? Measure(GameObject weapon, string key)
        {
            Layout cached;
            if (measured.TryGetValue(key, out cached))
            {
                return cached;
            }

            GameObject probe = new GameObject("WF mass probe");
            try
            {
                // Placed far below the scene so the cloned colliders don't overlap and push
                // anything while they exist.
                probe.transform.position = new Vector3(0f, -5000f, 0f);
                Rigidbody body = probe.AddComponent<Rigidbody>();
                // The probe only has to exist long enough to be measured, so it is kept from
                // falling.
                body.useGravity = false;

                Transform weaponRoot = weapon.transform;
                int copied = 0;
                // Inactive children are included, so colliders on hidden parts still count towards
                // the mass.
                foreach (Collider c in weapon.GetComponentsInChildren<Collider>(true))
                {
                    if (!c.isTrigger)
                    {
                        GameObject holder = new GameObject("part");
                        Transform t = holder.transform;
                        t.SetParent(probe.transform, false);  // false: the source's scale is set relative to the weapon below, not copied
                        // Each part is placed relative to the weapon root, so the measured centre
                        // lies in the weapon's own local frame and doesn't depend on where the
                        // weapon stands.
                        t.localPosition = weaponRoot.InverseTransformPoint(c.transform.position);
                        t.localRotation = Quaternion.Inverse(weaponRoot.rotation) * c.transform.rotation;
                        Vector3 parentScale = weaponRoot.lossyScale;
                        Vector3 ownScale = c.transform.lossyScale;
                        // The collider's scale is divided by the root's scale per axis. For
                        // example, a root of scale 2 and a child of world scale 4 gives a part of
                        // scale 2. A root axis of zero scale divides by zero.
                        t.localScale = new Vector3(ownScale.x / parentScale.x, ownScale.y / parentScale.y, ownScale.z / parentScale.z);
                        if (Copy(c, holder))
                        {
                            copied++;
                        }
                        else
                        {
                            // A holder without a collider would add nothing, so it is removed at
                            // once and not counted.
                            UnityEngine.Object.DestroyImmediate(holder);
                        }
                    }
                }

                // With nothing copied, the probe's default mass properties would be measured, so
                // no layout is returned and nothing is cached.
                if (copied == 0)
                {
                    return null;
                }

                // The body recomputes its centre and tensor from the colliders now attached under
                // it.
                body.ResetCenterOfMass();
                body.ResetInertiaTensor();
                Layout l = new Layout
                {
                    Centre = body.centerOfMass,
                    Inertia = body.inertiaTensor,
                    Rotation = body.inertiaTensorRotation,
                };
                measured[key] = l;
                if (Plugin.DebugKeys.Value)
                {
                    Plugin.Log.LogInfo("Hold mass of " + key + ": centre " + l.Centre.ToString("F3") + ", inertia " + l.Inertia.ToString("F4") + " from " + copied + " parts");
                }
                return l;
            }
            finally
            {
                // Destroyed immediately, on every path, so the probe never lasts into the next
                // physics step.
                UnityEngine.Object.DestroyImmediate(probe);
            }
        }

        // The measured centre of mass, inertia and inertia rotation.
        [Serializable]
        internal struct Layout
        {
            public Vector3 Centre;
            public Vector3 Inertia;
            public Quaternion Rotation;
        }

        private static bool Copy(Collider c, GameObject to)
        {
            BoxCollider box = c as BoxCollider;
            if (box != null)
            {
                BoxCollider n = to.AddComponent<BoxCollider>();
                n.center = box.center;
                n.size = box.size;
                return true;
            }
            SphereCollider sphere = c as SphereCollider;
            if (sphere != null)
            {
                SphereCollider n = to.AddComponent<SphereCollider>();
                n.center = sphere.center;
                n.radius = sphere.radius;
                return true;
            }
            CapsuleCollider capsule = c as CapsuleCollider;
            if (capsule != null)
            {
                CapsuleCollider n = to.AddComponent<CapsuleCollider>();
                n.center = capsule.center;
                n.radius = capsule.radius;
                n.height = capsule.height;
                n.direction = capsule.direction;
                return true;
            }
            MeshCollider mesh = c as MeshCollider;
            if (mesh != null && mesh.sharedMesh != null)
            {
                MeshCollider n = to.AddComponent<MeshCollider>();
                n.sharedMesh = mesh.sharedMesh;
                // Set to convex because a rigid body can't carry a non-convex mesh collider.
                n.convex = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applied both here and in Start, so the layout also takes effect when a body is present
        /// only by the time Start runs.
        /// </summary>
        private void OnEnable()
        {
            Apply();
        }

        private void Start()
        {
            Apply();
        }

        private void Apply()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body == null)
            {
                return;
            }

            // The centre is set even when the inertia is skipped below.
            body.centerOfMass = Base.Centre;
            // A body with any rotation axis frozen keeps its own inertia.
            if ((body.constraints & (RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ)) != 0)
            {
                return;
            }
            // A zero or negative inertia axis or mass would give an invalid tensor, so the body's
            // own values are kept.
            if (Base.Inertia.x <= 0f || Base.Inertia.y <= 0f || Base.Inertia.z <= 0f || body.mass <= 0f)
            {
                return;
            }

            // The measured inertia is per unit mass, so it is scaled by the
            // body's own mass.
            body.inertiaTensor = Base.Inertia * body.mass;
            // The rotation is copied as measured; it doesn't depend on mass.
            body.inertiaTensorRotation = Base.Rotation;
        }
    }
}
