using System.Collections.Generic;
using UnityEngine;

namespace WeaponFramework
{
    /// <summary>
    /// The game's own projectile and shockwave prefabs. Unowned (owner null) they
    /// would hit nobody; GameShots fires them with masks, owner ids, damage
    /// anchors and team set, and keeps tuned copies per key.
    /// </summary>
    public static class GameShots
    {
        private static readonly Dictionary<string, GameObject> copies = new Dictionary<string, GameObject>();
        private static GameObject holder;

        /// <summary>A weapon's projectile prefab as stock spawns it, or null.</summary>
        public static GameObject Of(VanillaWeapon weapon)
        {
            Weapon prefab = Core.PrefabWeapon((int)weapon);
            return prefab != null ? prefab.projectile : null;
        }

        /// <summary>
        /// A persistent, unowned copy of a weapon's projectile for owner-specific
        /// tuning, created once per key and shared by every later caller. Copies
        /// live under an inactive holder so they never run; `tweak` receives each
        /// projectile collision (and its ray) to tune the copy.
        /// </summary>
        public static GameObject Copy(VanillaWeapon weapon, string key, System.Action<ProjectileCollision, RayCastForward> tweak)
        {
            GameObject cached;
            // The first call for a key decides the tuning; later calls with the same key get that
            // copy back and their tweak is ignored.
            if (copies.TryGetValue(key, out cached) && cached != null) return cached;
            GameObject baseObject = Of(weapon);
            if (baseObject == null) return null;
            if (holder == null)
            {
                holder = new GameObject("WeaponFramework Shot Copies");
                // The holder is inactive, so copies under it never run; it survives scene loads so
                // the cache stays valid.
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
            }
            cached = Object.Instantiate(baseObject, holder.transform, false);
            cached.name = baseObject.name;
            foreach (ProjectileCollision pc in cached.GetComponentsInChildren<ProjectileCollision>(true))
                tweak(pc, pc.GetComponent<RayCastForward>());
            copies[key] = cached;
            return cached;
        }

        /// <summary>
        /// Spawns any projectile prefab for an owner: team, owner on every
        /// damage-carrying component, and raycast masks that skip the owner.
        /// The copy faces the given direction.
        /// </summary>
        public static GameObject Fire(GameObject projectile, Controller owner, Vector3 from, Vector3 direction)
        {
            if (projectile == null) return null;
            // Spawned on the x = 0 plane, facing within that plane; a zero direction falls back to
            // forward.
            from.x = 0f;
            direction.x = 0f;
            if (direction.sqrMagnitude < 1e-6f) direction = Vector3.forward;
            GameObject copy = Object.Instantiate(projectile, from, Quaternion.LookRotation(direction));
            copy.transform.SetParent(null, true);
            // Copies taken from the inactive holder arrive inactive and must be switched on here.
            if (!copy.activeSelf) copy.SetActive(true);
            // Player layers start at 8, so player 0 uses layer 8; the ray mask leaves out only the
            // owner's layer. With no owner the masks stay unchanged.
            int ownerMask = owner != null ? owner.playerID + 8 : -1;
            foreach (RayCastForward ray in copy.GetComponentsInChildren<RayCastForward>())
                if (!ray.dontChangeMask && ownerMask >= 0) ray.mask = ~(1 << ownerMask);
            foreach (ProjectileCollision pc in copy.GetComponentsInChildren<ProjectileCollision>())
                pc.damager = owner;
            foreach (SpawnObjectAfterDelay spawner in copy.GetComponentsInChildren<SpawnObjectAfterDelay>())
                spawner.damager = owner;
            foreach (DamagerHolder holder in copy.GetComponentsInChildren<DamagerHolder>())
                holder.damager = owner;
            if (owner != null)
                (copy.GetComponent<TeamHolder>() ?? copy.AddComponent<TeamHolder>()).team = owner.playerID;
            return copy;
        }

        public static GameObject Fire(VanillaWeapon weapon, Controller owner, Vector3 from, Vector3 direction)
        {
            return Fire(Of(weapon), owner, from, direction);
        }
    }
}
