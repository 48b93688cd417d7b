/*
 * Arms each player in local matches as its Fighting starts, through a Harmony prefix. Arm acts
 * only once the Core is built and only on a weapons list that still has exactly the game's
 * children. It first appends a copy of the base weapon for every modded slot, in index order, and
 * checks that each copy lands on its index. Setup then applies each definition to those copies and
 * to the overridden game slots. Sound packs are applied per index last, and then the armed event
 * is raised. Each failure is caught, once for the whole of Arm and once per user callback.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace WeaponFramework
{
    // Gives every player the modded weapons when its Fighting starts: copies of their base
    // weapons for the modded slots, overrides on the game's own slots, and the sound packs.
    [HarmonyPatch(typeof(Fighting), "Start")]
    internal static class PlayerWeapons
    {
        private static void Prefix(Fighting __instance)
        {
            // Catching here keeps any failure from escaping into the game's Start.
            try { Arm(__instance); }
            catch (Exception e) { Plugin.Log.LogError("Couldn't give a player the modded weapons: " + e); }
        }

        private static void Arm(Fighting f)
        {
            if (!Core.Built || MatchmakingHandler.IsNetworkMatch) return;

            var weapons = f.GetComponentInChildren<Weapons>(true);
            if (weapons == null) return;
            Transform parent = weapons.transform;

            // A list that still matches the game's own count and starts with "0 " is unarmed; a
            // second Start on the same player finds extra children and returns, so copies are not
            // added twice.
            if (parent.childCount != Core.VanillaCount || parent.childCount == 0
                || !parent.GetChild(0).name.StartsWith("0 ")) return;

            foreach (WeaponInfo w in Core.ModdedCopies())
            {
                // Instantiate with a parent appends the copy as the last child, so ModdedCopies
                // must come in Index order starting at VanillaCount.
                GameObject go = UnityEngine.Object.Instantiate(parent.GetChild(w.Definition.BaseIndex).gameObject, parent, false);
                go.name = w.Index + " " + w.OriginalName;

                // The game finds a weapon by its sibling position; a copy that lands anywhere
                // else would be read as the wrong weapon, so it is removed and the rest skipped.
                if (go.transform.GetSiblingIndex() != w.Index)
                {
                    Plugin.Log.LogError("Weapon order is off (" + w.Id + " landed at #" + go.transform.GetSiblingIndex()
                        + ", expected #" + w.Index + "); modded weapons skipped for this player.");
                    UnityEngine.Object.Destroy(go);
                    // Returning also skips the overrides, the sound packs and the armed event for
                    // this player.
                    return;
                }

                Setup(go, w);
            }

            // Overrides on the game's own slots.
            foreach (WeaponInfo w in Core.Weapons)
            {
                // Only game slots that exist in this list are touched.
                if (w.Definition == null || !w.Definition.Existing.HasValue
                    || w.Index >= parent.childCount) continue;
                Setup(parent.GetChild(w.Index).gameObject, w);
            }

            // Runs after Setup, so a sound pack's values win over a definition's own sounds.
            for (int i = 0; i < parent.childCount; i++)
            {
                Sounds.Pack pk = Sounds.PackFor(Core.ByIndex(i));
                if (pk == null) continue;

                Weapon weapon = parent.GetChild(i).GetComponent<Weapon>();
                if (weapon == null) continue;

                if (pk.Shoot != null) weapon.clips = pk.Shoot;
                if (pk.Draw != null) weapon.drawSounds = pk.Draw;
                if (pk.Drop != null) weapon.dropSound = pk.Drop;
                if (pk.Volume.HasValue) weapon.volumeFix = pk.Volume.Value;
                if (pk.Pitch.HasValue) weapon.pitchFix = pk.Pitch.Value;
            }

            // Raised only when all three passes have completed.
            WeaponRegistry.RaisePlayerArmed(f.GetComponent<Controller>());
        }

        // Everything a definition asks of its weapon's components; a failure in one user's code
        // is one log line, never a player who arrives without a weapon.
        private static void Setup(GameObject go, WeaponInfo w)
        {
            WeaponDefinition d = w.Definition;

            var weapon = go.GetComponent<Weapon>();
            if (weapon == null) return;

            if (w.Pickup != null) weapon.weaponDrop = w.Pickup;

            // An Ammo of zero or less keeps the base weapon's count; a negative Cooldown is
            // clamped to 0.
            if (d.Ammo > 0) weapon.startBullets = d.Ammo;

            if (d.Cooldown.HasValue) weapon.cd = Mathf.Max(0f, d.Cooldown.Value);

            // The stock weapon the sounds come from, before the mod's own sounds replace them.
            if (d.SoundsFrom.HasValue)
            {
                var s = Core.PrefabWeapon((int)d.SoundsFrom.Value);
                if (s != null)
                {
                    weapon.clips = s.clips;
                    weapon.drawSounds = s.drawSounds;
                    weapon.dropSound = s.dropSound;
                    weapon.volumeFix = s.volumeFix;
                    weapon.pitchFix = s.pitchFix;
                }
            }

            // These come after the SoundsFrom copy, so a definition can take most sounds from a
            // stock weapon and replace only some.
            if (d.ShootSounds != null) weapon.clips = d.ShootSounds;
            if (d.DrawSounds != null) weapon.drawSounds = d.DrawSounds;
            if (d.DropSounds != null) weapon.dropSound = d.DropSounds;
            if (d.Volume.HasValue) weapon.volumeFix = d.Volume.Value;
            if (d.Pitch.HasValue) weapon.pitchFix = d.Pitch.Value;

            // Game slots keep their stock model; only copies are rebuilt, and a failure is logged
            // and leaves the copy with its base geometry.
            if (d.Model != null && !d.Existing.HasValue) Run(w, "Model", () =>
                ModelBuilder.ApplyHeld(go, d.Model, d.Base.ToString()));

            if (d.Tint.HasValue) Looks.Tint(go, d.Tint.Value, 0.75f);

            Run(w, "ConfigureModel", () => d.ConfigureModel?.Invoke(go));
            Run(w, "Configure", () => d.Configure?.Invoke(weapon));

            // Added at most once; Info is set only on the component added here.
            if (d.Behaviour != null && go.GetComponent(d.Behaviour) == null)
                ((WeaponBehaviour)go.AddComponent(d.Behaviour)).Info = w;
        }

        private static void Run(WeaponInfo w, string what, Action a)
        {
            try { a(); }
            catch (Exception e) { Plugin.Log.LogError(w.Id + ": " + what + " failed: " + e); }
        }
    }
}
