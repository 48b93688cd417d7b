using System.Collections.Generic;
using UnityEngine;

namespace WeaponFramework
{
    /// <summary>Primitives for hitting players and breaking level pieces at whatever spot a
    /// special move reaches. Everything here is side-neutral - "behind" is expressed through
    /// the direction callers pass, never through world left/right.</summary>
    public static class Hits
    {
        /// <summary>Player bodies touching a line from `from` to `to` with `radius`. Points count
        /// too (from == to), so positions along a just-moved path collect whatever they overlap.</summary>
        public static List<PlayerHit> AlongLine(Controller attacker, Vector3 from, Vector3 to, float radius,
            bool includeAttacker = false)
        {
            Dictionary<Controller, KeyValuePair<PlayerHit, float>> best = new Dictionary<Controller, KeyValuePair<PlayerHit, float>>();
            Vector3 delta = to - from;
            float length = delta.magnitude;
            // For a zero-length segment the direction is never used; only the two overlap spheres
            // collect hits.
            Vector3 normal = length > 0.0001f ? delta / length : Vector3.forward;
            List<Collider> candidates = new List<Collider>(Physics.OverlapSphere(from, radius, ~0, QueryTriggerInteraction.Ignore));
            candidates.AddRange(Physics.OverlapSphere(to, radius, ~0, QueryTriggerInteraction.Ignore));
            if (length > 0.0001f)
                foreach (RaycastHit hit in Physics.SphereCastAll(from, radius, normal, length, ~0, QueryTriggerInteraction.Ignore))
                    candidates.Add(hit.collider);
            foreach (Collider col in candidates)
                Consider(col, attacker, includeAttacker, from, to, best);
            List<PlayerHit> result = new List<PlayerHit>();
            foreach (var entry in best.Values)
            {
                PlayerHit value = entry.Key;
                Torso torso = value.Victim.GetComponentInChildren<Torso>();
                BodyPart tp = torso != null ? torso.GetComponent<BodyPart>() : null;
                // The hit moves to the torso when it is within radius plus 0.6 of the path, so
                // hits prefer the torso over a limb.
                if (tp != null && tp != value.Part && DistanceToSegment(torso.transform.position, from, to) <= radius + 0.6f)
                    value.Part = tp;
                result.Add(value);
            }
            return result;
        }

        /// <summary>
        /// Damages the breakable piece under a collider with the game's own collide call.
        /// Below 15 the damage is doubled; from 15 up it is spent as is.
        /// Returns true when a piece took the hit.
        /// </summary>
        public static bool Break(Collider c, Vector3 direction, float damage, Controller by)
        {
            if (c == null || damage <= 0f) return false;
            Rigidbody body = c.attachedRigidbody;
            DestructiblePiece piece = body != null ? body.GetComponent<DestructiblePiece>() : c.GetComponentInParent<DestructiblePiece>();
            if (piece == null) return false;
            if (by != null) piece.damager = by;
            direction.x = 0f;
            if (direction.sqrMagnitude < 1e-6f) direction = Vector3.down;
            // Damage under 15 is doubled: 10 lands as 20, while 15 stays 15.
            piece.Collide(direction.normalized * damage * (damage < 15f ? 2f : 1f), 1f, false);
            return true;
        }

        /// <summary>Break every breakable piece touching a line - the rolling body's path,
        /// cutting vertical struts and ceiling beams too.</summary>
        public static void BreakAlong(Vector3 from, Vector3 to, float radius, float damage, Controller by)
        {
            if (damage <= 0f) return;
            Vector3 delta = to - from;
            float length = delta.magnitude;
            HashSet<DestructiblePiece> done = new HashSet<DestructiblePiece>();
            List<Collider> candidates = new List<Collider>(Physics.OverlapSphere(from, radius, ~0, QueryTriggerInteraction.Ignore));
            if (length > 0.0001f)
                foreach (RaycastHit hit in Physics.SphereCastAll(from, radius, delta / length, length, ~0, QueryTriggerInteraction.Ignore))
                    candidates.Add(hit.collider);
            foreach (Collider col in candidates)
            {
                Rigidbody body = col.attachedRigidbody;
                DestructiblePiece piece = body != null ? body.GetComponent<DestructiblePiece>() : null;
                // Each piece is hit once even when several of its colliders or casts touch the
                // path.
                if (piece == null || !done.Add(piece)) continue;
                Break(col, length > 0.0001f ? delta : Vector3.down, damage, by);
            }
        }

        /// <summary>Player bodies within a radius of a spot, nearest distance per player.</summary>
        public static List<PlayerHit> InRadius(Controller attacker, Vector3 center, float radius,
            bool includeAttacker = false)
        {
            return AlongLine(attacker, center, center, radius, includeAttacker);
        }

        /// <summary>True when a victim's guard went up less than 0.3 seconds ago and faces the
        /// incoming direction: the angle between -blockAngle and the direction is under
        /// blockForce*40.</summary>
        public static bool Blocks(Controller victim, Vector3 direction)
        {
            BlockHandler guard = victim != null ? victim.GetComponent<BlockHandler>() : null;
            // Only a guard raised within the last 0.3 seconds counts.
            if (guard == null || !guard.isBlocking || guard.sinceBlockStart >= 0.3f) return false;
            return Vector3.Angle(-guard.blockAngle, direction) < guard.blockForce * 40f;
        }

        /// <summary>Hurts a player hit the game's way. Guards absorb when blockable
        /// (the vanilla block is played); the extra push lands after the hit.</summary>
        public static bool Damage(Controller attacker, PlayerHit hit, float damage, Vector3 direction,
            float push = 0f, bool blockable = true)
        {
            // Returns false for dead, missing or blocked victims; true means damage landed.
            if (hit.Victim == null || hit.Part == null || Players.IsDead(hit.Victim)) return false;
            direction.x = 0f;
            if (direction.sqrMagnitude > 1e-6f) direction.Normalize();
            if (blockable && Blocks(hit.Victim, direction))
            {
                hit.Victim.GetComponent<BlockHandler>().DoBlock();
                return false;
            }
            hit.Part.TakeDamageWithParticle(damage, hit.Point, direction, attacker, DamageType.Blunt);
            if (push != 0f) Moves.Push(hit.Victim, direction * push);
            return true;
        }

        private static void Consider(Collider col, Controller attacker, bool includeAttacker,
            Vector3 from, Vector3 to, Dictionary<Controller, KeyValuePair<PlayerHit, float>> best)
        {
            if (col == null) return;
            Rigidbody body = col.attachedRigidbody;
            if (body == null) return;
            BodyPart part = body.GetComponent<BodyPart>();
            if (part == null || part.isGun) return;
            Controller victim = body.transform.root.GetComponent<Controller>();
            if (victim == null || (victim == attacker && !includeAttacker) || Players.IsDead(victim)) return;
            Vector3 point = body.worldCenterOfMass;
            float distance = DistanceToSegment(point, from, to);
            KeyValuePair<PlayerHit, float> existing;
            // Keeps one entry per player, the body part whose centre of mass lies nearest the
            // segment.
            if (best.TryGetValue(victim, out existing) && existing.Value <= distance) return;
            best[victim] = new KeyValuePair<PlayerHit, float>(
                new PlayerHit { Victim = victim, Part = part, Point = point }, distance);
        }

        private static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            // t clamped to 0..1 gives the nearest point on the segment itself, not the whole line.
            float t = ab.sqrMagnitude > 1e-6f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            return Vector3.Distance(p, a + ab * t);
        }
    }
}
