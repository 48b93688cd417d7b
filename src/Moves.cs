using UnityEngine;

namespace WeaponFramework
{
    /// <summary>
    /// Movement building blocks for special moves: moving all body parts together
    /// (keeps joints intact), sphere-cast clearance before any travel, ghost
    /// copies for the step's after-image, pushes, and hanging in midair.
    /// </summary>
    public static class Moves
    {
        /// <summary>Longest unblocked run in a direction, scanned as a sphere cast from
        /// the body's center to maxDistance + padding; hitWall reports whether the run
        /// stopped against a wall rather than open air.</summary>
        public static float Clearance(Controller c, Vector3 direction, float maxDistance,
            out bool hitWall, float radius = 0.35f, float padding = 0.6f)
        {
            hitWall = false;
            direction.x = 0f;
            if (direction.sqrMagnitude < 1e-6f || maxDistance <= 0f) return 0f;
            direction.Normalize();
            Vector3 start = Players.Center(c);
            float run = maxDistance;
            // Cast reaches padding past the max so walls just beyond still shorten the run; the
            // run stops padding short of the wall.
            foreach (RaycastHit hit in Physics.SphereCastAll(start, radius, direction, maxDistance + padding, ~0, QueryTriggerInteraction.Ignore))
            {
                // Hits at distance zero are already overlapping at start and are ignored.
                if (hit.distance <= 0f || !IsWall(hit.collider)) continue;
                float wall = hit.distance - padding;
                if (wall < run) { run = wall; hitWall = true; }
            }
            return Mathf.Max(0f, run);
        }

        /// <summary>Moves every body part by the same offset (joints stay intact) and
        /// optionally ends the old velocity. With visual, the player's world-space lines move
        /// along, so the drawn body arrives with the bodies.</summary>
        public static void Teleport(Controller c, Vector3 offset, bool stop = true, bool visual = false)
        {
            offset.x = 0f;
            foreach (Rigidbody body in Players.Bodies(c))
            {
                body.position += offset;
                if (stop && !body.isKinematic)
                {
                    body.velocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }
            }
            Renderers renderers = visual && c != null ? c.GetComponentInChildren<Renderers>() : null;
            if (renderers == null) return;
            // World-space lines keep their points where they were drawn, so they are shifted by
            // the same offset, as Fx.Ghosts does for its copies.
            foreach (LineRenderer lr in renderers.GetComponentsInChildren<LineRenderer>())
                if (lr.useWorldSpace)
                    for (int j = 0; j < lr.positionCount; j++) lr.SetPosition(j, lr.GetPosition(j) + offset);
        }

        /// <summary>
        /// The vanish step's travel: clearance-limited move plus ghost copies of
        /// the player between the ends when the run is long enough.
        /// </summary>
        public static DashResult Dash(Controller c, Vector3 direction, float distance,
            int ghosts = 4, Color? ghostTint = null)
        {
            direction.x = 0f;
            direction = direction.sqrMagnitude > 1e-6f ? direction.normalized : Vector3.forward;
            bool wall;
            float run = Clearance(c, direction, distance, out wall);
            DashResult r = new DashResult
            {
                From = Players.Center(c), Direction = direction,
                Distance = run, HitWall = wall
            };
            r.To = r.From + direction * run;
            // Ghosts are spawned before the teleport so they copy the body from its starting
            // position.
            if (ghosts > 0 && run > 0.5f) Fx.Ghosts(c, direction * run, ghosts, ghostTint);
            Teleport(c, direction * run);
            return r;
        }

        /// <summary>Starts hanging in midair for the given time.</summary>
        public static void Hang(Controller c, float seconds)
        {
            if (c == null || seconds <= 0f) return;
            Hanging handler = c.GetComponent<Hanging>();
            if (handler == null) handler = c.gameObject.AddComponent<Hanging>();
            handler.Begin(c, seconds);
        }

        public static bool IsHanging(Controller c)
        {
            Hanging handler = c != null ? c.GetComponent<Hanging>() : null;
            return handler != null && handler.Active;
        }

        public static void Release(Controller c)
        {
            Hanging handler = c != null ? c.GetComponent<Hanging>() : null;
            if (handler != null) handler.End();
        }

        /// <summary>Pushes a player the way an impact does: drag is lowered for the
        /// moment and, above the knockdown threshold, the body goes down like a
        /// hard landing.</summary>
        public static void Push(Controller c, Vector3 velocityChange)
        {
            velocityChange.x = 0f;
            if (c == null) return;
            float speed = velocityChange.magnitude;
            RigidbodySettings settings = c.GetComponent<RigidbodySettings>();
            // Above 2 drag is lowered to 0.6; above 11 it drops to zero and the player is knocked
            // down for 0.15 + 0.012 per speed unit seconds, e.g. about 0.39 s at speed 20.
            if (settings != null && settings.dragHandlers != null && speed > 2f)
                foreach (DragHandler handler in settings.dragHandlers)
                    if (handler != null) handler.setDragNow(speed > 11f ? 0f : 0.6f);
            if (speed > 11f)
            {
                CharacterInformation info = c.GetComponent<CharacterInformation>();
                if (info != null && !info.isDead)
                    info.sinceFallen = Mathf.Min(info.sinceFallen, -(0.15f + speed * 0.012f));
            }
            foreach (Rigidbody body in Players.Bodies(c))
                if (!body.isKinematic && body.GetComponent<BodyPart>() != null)
                    body.AddForce(velocityChange, ForceMode.VelocityChange);
        }

        /// <summary>Just the torso.</summary>
        public static void PushTorso(Controller c, Vector3 velocityChange)
        {
            Rigidbody torso = Players.Torso(c);
            velocityChange.x = 0f;
            if (torso != null && !torso.isKinematic)
                torso.AddForce(velocityChange, ForceMode.VelocityChange);
        }

        /// <summary>True when a ray from one point to another is not stopped by level
        /// geometry - targeted moves must not reach through walls. Triggers and
        /// player bodies never block.</summary>
        public static bool LineOfSight(Vector3 a, Vector3 b)
        {
            Vector3 d = b - a;
            if (d.sqrMagnitude < 1e-6f) return true;
            foreach (RaycastHit hit in Physics.RaycastAll(a, d.normalized, d.magnitude, ~0, QueryTriggerInteraction.Ignore))
                if (IsWall(hit.collider)) return false;
            return true;
        }

        /// <summary>Level geometry: not a trigger, not part of a player, not a moving
        /// rigidbody and not a weapon pickup.</summary>
        public static bool IsWall(Collider col)
        {
            if (col == null || col.isTrigger) return false;
            // Anything under a player's root counts as not a wall.
            if (col.transform.root.GetComponent<Controller>() != null) return false;
            Rigidbody body = col.attachedRigidbody;
            // Moving rigidbodies and kinematic weapon pickups are not walls; other kinematic
            // bodies are.
            if (body != null && (!body.isKinematic || body.GetComponent<WeaponPickUp>() != null)) return false;
            return true;
        }
    }
}
