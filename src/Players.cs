/*
 * Static lookups over the active players and their bodies. All reads ControllerHandler.Instance
 * and falls back to an empty list, and Alive and Nearest build on it with IsDead. Body parts are
 * found through marker components under the controller and then their Rigidbody. Center, Aim and
 * Bodies return fallbacks when pieces are missing: a position, forward, or an empty array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeaponFramework
{
    /// <summary>
    /// Finding players and their body parts.
    /// </summary>
    public static class Players
    {
        public static List<Controller> All
        {
            get
            {
                ControllerHandler h = ControllerHandler.Instance;
                return h != null ? h.ActivePlayers : new List<Controller>();
            }
        }

        public static List<Controller> Alive
        {
            get
            {
                List<Controller> a = All;
                // IsDead reports null as dead, so null entries are dropped too.
                a.RemoveAll(delegate(Controller c) { return IsDead(c); });
                return a;
            }
        }

        public static bool IsDead(Controller c)
        {
            if (c == null) return true;
            CharacterInformation ci = c.GetComponent<CharacterInformation>();
            // A controller with no CharacterInformation counts as dead.
            return ci == null || ci.isDead;
        }

        public static Rigidbody Torso(Controller c)
        {
            if (c == null) return null;
            Torso t = c.GetComponentInChildren<Torso>();
            return t != null ? t.GetComponent<Rigidbody>() : null;
        }

        public static Rigidbody Hip(Controller c)
        {
            if (c == null) return null;
            Hip h = c.GetComponentInChildren<Hip>();
            return h != null ? h.GetComponent<Rigidbody>() : null;
        }

        public static Vector3 Center(Controller c)
        {
            // The torso, or the controller's own position when there is no torso.
            Rigidbody torso = Torso(c);
            // Falls back to the origin when the controller itself is null.
            return torso != null ? torso.position : (c != null ? c.transform.position : Vector3.zero);
        }

        /// <summary>
        /// The aim direction flattened onto the play plane (x = 0); forward when there is
        /// no aim or it has no direction left.
        /// </summary>
        public static Vector3 Aim(Controller c)
        {
            AimTarget a = c != null ? c.GetComponentInChildren<AimTarget>() : null;
            if (a == null) return Vector3.forward;
            Vector3 f = a.transform.forward;
            // For example, a forward of (0.3, 0.6, 0.8) becomes (0, 0.6, 0.8), which already has
            // length 1, while (1, 0, 0) flattens to zero and yields Vector3.forward.
            f.x = 0f;
            return f.sqrMagnitude > 1e-6f ? f.normalized : Vector3.forward;
        }

        public static Color ColorOf(Controller c)
        {
            return SFQoL.Ui.PlayerColor(c);
        }

        public static Controller Nearest(Vector3 point, Controller except = null, float maxDistance = float.MaxValue)
        {
            Controller best = null;
            // Starting from maxDistance, only players strictly closer than it qualify, and with
            // none the result is null. The strict < keeps the first of several equally near
            // players.
            float bd = maxDistance;
            foreach (Controller c in Alive)
            {
                // Skips the excluded controller, such as the one searching for a target.
                if (c == except) continue;
                float d = Vector3.Distance(Center(c), point);
                if (d < bd) { bd = d; best = c; }
            }
            return best;
        }

        public static Rigidbody[] Bodies(Controller c)
        {
            // An empty array for null, so callers can loop over the result without checking it.
            return c != null ? c.GetComponentsInChildren<Rigidbody>() : new Rigidbody[0];
        }

        // Whether this player is controlled on this machine.
        public static bool IsLocal(Controller c) { return c != null && c.HasControl; }
    }
}
