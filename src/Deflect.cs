using HarmonyLib;
using System;
using UnityEngine;

namespace WeaponFramework
{
    // A surface that sends rounds back: a round that hits it is taken over by the
    // surface's owner and, when a direction is known, turned to fly that way.
    public static class Deflect
    {
        // Active is polled each frame, so a shield going down, a blade retracting,
        // or dropping a weapon stops it again.
        public static void Add(Collider surface, Func<bool> active, Func<Controller> owner,
            Action<Vector3> onDeflect = null, bool sendWhereOwnerAims = false)
        {
            if (surface == null) return;
            // A second Add on the same collider reuses its deflector and overwrites every setting.
            Deflector d = surface.GetComponent<Deflector>() ?? surface.gameObject.AddComponent<Deflector>();
            d.Active = active;
            d.Owner = owner;
            d.OnDeflect = onDeflect;
            d.Aimed = sendWhereOwnerAims;
            // This overload clears any redirect left from an earlier call.
            d.Redirect = null;
        }

        // As above, with the sent-back direction chosen by 'redirect' (falling back
        // to where the owner aims).
        public static void Add(Collider surface, Func<bool> active, Func<Controller> owner,
            Action<Vector3> onDeflect, Func<Vector3, Vector3?> redirect)
        {
            Add(surface, active, owner, onDeflect, true);
            Deflector d = surface != null ? surface.GetComponent<Deflector>() : null;
            // The four-argument Add has already forced Aimed on, so a redirect that returns null
            // still falls back to the owner's aim.
            if (d != null) d.Redirect = redirect;
        }

        internal static Deflector Of(Collider c)
        {
            Deflector d = c != null ? c.GetComponent<Deflector>() : null;
            // A deflector that is off counts as no deflector.
            return d != null && d.IsOn ? d : null;
        }
    }

    // Keeps an Armor on the surface bouncing while the deflector is on.
    internal sealed class Deflector : MonoBehaviour
    {
        public Func<bool> Active;
        public Func<Controller> Owner;
        public Action<Vector3> OnDeflect;
        public bool Aimed;
        // 'at' is where the round is now; null leaves the sent-back path as it was.
        public Func<Vector3, Vector3?> Redirect;

        private Armor armor;

        public bool IsOn
        {
            // A failing predicate counts as off: a shield that cannot say whether
            // it should be up is down.
            get { try { return Active == null || Active(); } catch { return false; } }
        }

        private void Awake()
        {
            armor = GetComponent<Armor>() ?? gameObject.AddComponent<Armor>();
            Sync();
        }

        private void Update()
        {
            Sync();
        }

        private void Sync()
        {
            if (armor == null) return;
            // Bouncing is kept off in network matches, matching the patch that skips them.
            bool on = IsOn && !MatchmakingHandler.IsNetworkMatch;
            armor.bounce = on;     // the deflection itself
            // Full protection while the surface exists, whether or not it is deflecting.
            armor.knockBackProt = 1f;
            armor.healthProt = 1f;
            if (armor.rig == null) armor.rig = GetComponentInParent<Rigidbody>();
        }

        // The direction a deflected round should leave in, flattened onto the play
        // plane: the Redirect's answer, else where the owner aims when Aimed, else null.
        internal Vector3? Direction(Vector3 at, Controller owner)
        {
            if (Redirect != null)
            {
                // A user redirect must never crash the round, same as OnDeflect.
                try
                {
                    Vector3? d = Redirect(at);
                    if (d != null)
                    {
                        Vector3 flat = d.Value;
                        flat.x = 0f;
                        // Directions near zero once flattened are treated as no answer, so they
                        // never reach normalize.
                        if (flat.sqrMagnitude > 1e-6f) return flat.normalized;
                    }
                }
                catch (Exception e) { Plugin.Log.LogError("A deflect redirect failed: " + e); Redirect = null; }
            }
            return Aimed && owner != null ? Players.Aim(owner) : (Vector3?)null;
        }

        // A user's OnDeflect is arbitrary code and must never crash the round.
        internal void Deflected(Vector3 at)
        {
            if (OnDeflect == null) return;
            try { OnDeflect(at); }
            catch (Exception e) { Plugin.Log.LogError("A deflect effect failed: " + e); }
        }
    }

    // After a round hits a deflecting surface, it is handed to the surface's owner:
    // it carries the new owner and team, skips the new owner's body layer, and is
    // turned to the deflector's direction when there is one.
    [HarmonyPatch(typeof(ProjectileCollision), "HitObject")]
    internal static class DeflectPatch
    {
        private static void Postfix(ProjectileCollision __instance, RaycastHit hit)
        {
            if (MatchmakingHandler.IsNetworkMatch) return;
            Deflector d = Deflect.Of(hit.collider);
            if (d == null || d.Owner == null) return;

            Controller owner = null;
            // An owner callback that throws leaves the round as it was.
            try { owner = d.Owner(); } catch { }
            if (owner == null) return;

            __instance.damager = owner;
            RayCastForward ray = __instance.GetComponent<RayCastForward>();
            // Layers from 8 up are player body layers, one per player ID, so the round ignores its
            // new owner's body.
            if (ray != null) ray.mask = ~(1 << (owner.playerID + 8));
            TeamHolder team = __instance.GetComponent<TeamHolder>();
            if (team != null) team.team = owner.playerID;

            Vector3? direction = d.Direction(hit.point, owner);
            if (direction != null) __instance.transform.rotation = Quaternion.LookRotation(direction.Value);
            d.Deflected(hit.point);
        }
    }
}
