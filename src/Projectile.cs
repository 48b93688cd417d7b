using System;
using System.Collections.Generic;
using UnityEngine;

namespace WeaponFramework
{
    /// <summary>
    /// A projectile built in code.
    ///
    /// Plain transform motion with sphere casts rather than a rigidbody. Each physics step
    /// the path is swept, and everything on it is handled nearest first: deflectors, players,
    /// loose objects and walls.
    ///
    /// The model is a child of the carrier.
    /// </summary>
    public class Projectile : MonoBehaviour
    {
        public float Radius = 0.12f;
        public float Life = 4f;
        // How long the shooter cannot be hit by his own projectile.
        public float OwnerGrace = 0.25f;

        public Controller Owner;
        public float Damage = 30f;
        public float Push = 10f;
        public Vector3 Velocity;
        public float Gravity;
        public float Drag;
        public bool Pierce;
        public bool Blockable = true;
        public bool FaceVelocity = true;

        public float Age { get; private set; }
        public bool Dead { get; private set; }
        public bool Stuck { get; private set; }

        private Transform look;
        // Players already struck, so a sweep through several of one player's limbs hits him once.
        private readonly HashSet<Controller> hit = new HashSet<Controller>();
        private readonly HashSet<Rigidbody> broken = new HashSet<Rigidbody>();
        /// <summary>
        /// One buffer shared by every projectile; a sweep finding more than 64 colliders keeps only
        /// 64 of them.
        /// </summary>
        private static readonly RaycastHit[] sweep = new RaycastHit[64];

        private sealed class ByDistance : IComparer<RaycastHit>
        {
            public static readonly ByDistance Instance = new ByDistance();
            /// <summary>
            /// SphereCastNonAlloc returns hits in no set order, so they are sorted to handle the
            /// nearest first.
            /// </summary>
            public int Compare(RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); }
        }

        public static T Fire<T>(Controller owner, Vector3 from, Vector3 velocity, WeaponModel model = null,
                                Color? trail = null, float trailWidth = 0.12f, float trailTime = 0.15f)
            where T : Projectile
        {
            GameObject go = new GameObject(typeof(T).Name);
            LevelBound.Mark(go);
            // Everything plays on the x = 0 plane.
            from.x = 0f;
            velocity.x = 0f;
            go.transform.position = from;
            T p = go.AddComponent<T>();
            p.Owner = owner;
            p.Velocity = velocity;
            if (model != null)
            {
                GameObject v = new GameObject("Look");
                v.transform.SetParent(go.transform, false);
                ModelBuilder.BuildVisual(v.transform, model);
                p.look = v.transform;
            }
            if (trail != null)
            {
                TrailRenderer t = go.AddComponent<TrailRenderer>();
                t.sharedMaterial = Fx.Glow(2f);
                t.time = trailTime;
                t.startWidth = trailWidth; t.endWidth = 0f;
                t.startColor = trail.Value;
                Color c = trail.Value; c.a = 0f; t.endColor = c;
                t.minVertexDistance = 0.05f;
            }
            // LookRotation needs a non-zero vector; a still shot keeps the identity rotation.
            if (velocity.sqrMagnitude > 0.0001f) go.transform.rotation = Quaternion.LookRotation(velocity);
            p.Spawned();
            return p;
        }

        protected virtual void Spawned() { }
        protected virtual void Tick(float dt) { }
        protected virtual void OnHitPlayer(PlayerHit h) { Hits.Damage(Owner, h, Damage, Velocity, Push, false); if (!Pierce) Die(); }
        protected virtual void OnHitWall(RaycastHit h) { Die(); }
        protected virtual void OnHitObject(Rigidbody rb, RaycastHit h) { rb.AddForceAtPosition(Velocity.normalized * Push * 30f, h.point, ForceMode.Impulse); Die(); }
        /// <summary>
        /// A blocked shot turns back with the blocker as owner and its age reset, so it lives a
        /// full Life again and the blocker has a fresh grace period.
        /// </summary>
        protected virtual void OnBlocked(Controller by) { BlockHandler b = by.GetComponent<BlockHandler>(); if (b != null) b.DoBlock(); Velocity = -Velocity; Owner = by; Age = 0f; hit.Clear(); }
        protected virtual void OnExpire() { Die(); }

        public virtual void Die()
        {
            // Die can be reached from several paths in one step; the flag keeps the destroy from
            // running twice.
            if (Dead) return;
            Dead = true;
            TrailRenderer t = GetComponent<TrailRenderer>();
            if (t != null)
            {
                // The trail is on the projectile itself, so the object is kept until the trail has
                // faded, the model removed and updates stopped, the extra 0.05 s covering the last
                // fade.
                t.transform.SetParent(null, true);
                t.autodestruct = true;
                if (look != null) UnityEngine.Object.Destroy(look.gameObject);
                enabled = false;
                UnityEngine.Object.Destroy(gameObject, t.time + 0.05f);
            }
            else
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Sends the projectile along a new direction on the play plane, keeping its speed.
        /// The new owner is the one credited with its hits.
        /// </summary>
        public void Redirect(Controller newOwner, Vector3 direction)
        {
            direction.x = 0f;
            // A direction with nothing left on the play plane is ignored, leaving owner and
            // velocity as they were.
            if (direction.sqrMagnitude < 0.000001f) return;
            Owner = newOwner;
            // Speed is kept: a shot at 20 sent in any direction still moves at 20.
            Velocity = direction.normalized * Velocity.magnitude;
            hit.Clear(); // what was sent back can hit again, including its old owner
        }

        protected void ResetHits() { hit.Clear(); }

        protected void Stick()
        {
            Velocity = Vector3.zero;
            Stuck = true;
        }

        protected virtual void FixedUpdate()
        {
            if (Dead || Stuck) return;
            float dt = Time.fixedDeltaTime;
            Age += dt;
            // An override of OnExpire may keep the shot alive, so the flags are checked again
            // rather than returning unconditionally.
            if (Age >= Life) { OnExpire(); if (Dead || Stuck) return; }
            Tick(dt);
            if (Dead || Stuck) return;

            Velocity += Physics.gravity * Gravity * dt;
            // The factor is clamped so a large Drag times dt stops the shot instead of reversing
            // it; Drag 5 at dt 0.02 keeps 90 % per step.
            if (Drag > 0f) Velocity *= Mathf.Clamp01(1f - Drag * dt);
            // Stay on the x = 0 plane.
            Velocity.x = 0f;

            // Every collider along the step, nearest first; triggers are ignored.
            Vector3 delta = Velocity * dt;
            float mag = delta.magnitude;
            Vector3 p0 = transform.position;

            // A near-zero step is not swept, which also avoids dividing by mag below.
            if (mag > 0.00001f)
            {
                int n = Physics.SphereCastNonAlloc(p0, Radius, delta / mag, sweep, mag, -1,
                                                   QueryTriggerInteraction.Ignore);
                Array.Sort(sweep, 0, n, ByDistance.Instance);
                for (int i = 0; i < n; i++)
                {
                    RaycastHit h = sweep[i];
                    if (h.collider == null || h.collider.transform.IsChildOf(transform)) continue; // its own model and trail
                    Rigidbody rb = h.collider.attachedRigidbody;

                    // A deflector turns the shot back, unless it belongs to the shot's owner.
                    // Checked before the player test.
                    Deflector d = Deflect.Of(h.collider);
                    if (d != null)
                    {
                        Controller by = null;
                        // An owner lookup that throws counts as no owner, so the shot is still
                        // turned back.
                        try { if (d.Owner != null) by = d.Owner(); } catch { }
                        if (by != Owner)
                        {
                            Vector3 normal = h.normal; normal.x = 0f;
                            // The deflector's own direction, or else a reflection off the surface.
                            Vector3? rdir = d.Direction(h.point, by);
                            Vector3 rv = rdir.HasValue ? rdir.Value
                                       : (normal.sqrMagnitude > 0.0001f ? Vector3.Reflect(Velocity, normal.normalized) : -Velocity);

                            Redirect(by, rv);
                            // A hit at distance zero means the sphere already overlapped at the
                            // start, so the shot stays where it was.
                            transform.position = h.distance > 0f ? p0 + delta / mag * h.distance : p0;
                            // After the shot has been turned, so the deflector has the last word on it.
                            d.Deflected(h.point);
                            return;
                        }
                        // Its owner's: carry on as with any other collider.
                    }

                    BodyPart part = rb != null ? rb.GetComponent<BodyPart>() : null;
                    if (part != null)
                    {
                        Controller victim = rb.transform.root.GetComponent<Controller>();
                        // Players already hit, dead ones and limbs without a controller on the
                        // root are passed over without stopping the sweep.
                        if (victim == null || Players.IsDead(victim) || hit.Contains(victim)) continue;
                        // The shooter only once the grace has run out.
                        if (victim == Owner && Age < OwnerGrace) continue;

                        // A gun part takes the damage and always ends the shot, whatever Pierce
                        // says.
                        if (part.isGun)
                        {
                            part.TakeDamage(Damage, Owner);
                            Die();
                            return;
                        }
                        if (Blockable && Hits.Blocks(victim, Velocity))
                        { OnBlocked(victim); return; }

                        hit.Add(victim);
                        OnHitPlayer(new PlayerHit { Victim = victim, Part = part, Point = h.point == Vector3.zero ? rb.position : h.point });
                        // An override may kill or stick the shot; later hits in this step must
                        // then be ignored.
                        if (Dead || Stuck) return;
                        continue; // every other limb of the same player is skipped
                    }
                    if (rb != null && rb.GetComponent<WeaponPickUp>() != null) continue; // leave the pickup in place
                    // A destructible piece is broken once.
                    if (rb != null && Damage > 0f && rb.GetComponent<DestructiblePiece>() != null && broken.Add(rb))
                        Hits.Break(h.collider, Velocity, Damage, Owner);

                    if (rb != null && !rb.isKinematic)
                    {
                        // Loose objects that are not part of a player.
                        if (rb.transform.root.GetComponent<Controller>() == null) OnHitObject(rb, h);
                        if (Dead || Stuck) return;
                    }
                    else
                    {
                        // Only walls stop the shot.
                        if (!Moves.IsWall(h.collider)) continue;
                        transform.position = h.distance > 0f ? p0 + delta / mag * h.distance : p0;
                        OnHitWall(h);
                        return;
                    }
                }
            }

            // Only reached when nothing stopped the shot, so it advances the full step.
            p0 += delta;
            p0.x = 0f;
            transform.position = p0;
            if (FaceVelocity && Velocity.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.LookRotation(Velocity);
        }

        /// <summary>
        /// Reflects the velocity off the surface normal on the play plane, scaled by keep,
        /// and nudges the projectile out along the normal.
        /// </summary>
        protected void Bounce(RaycastHit h, float keep = 0.7f)
        {
            Vector3 n = h.normal;
            n.x = 0f;
            // A normal with nothing left on the plane falls back to the reverse of the velocity,
            // which sends the shot straight back.
            if (n.sqrMagnitude < 0.0001f) n = -Velocity.normalized; else n.Normalize();

            Velocity = Vector3.Reflect(Velocity, n) * keep;
            // The 0.02 nudge keeps the next sweep from starting inside the surface just bounced
            // off.
            transform.position += n * 0.02f;
        }
    }
}
