/*
 * Holds a fixed, ordered list of weapon presets and cycles through them from the menu. Each preset
 * is a name plus a rule over WeaponInfo. CUSTOM has no rule and stands for the player's own
 * switches, which Settings keeps aside when leaving CUSTOM and restores on the way back. The
 * chosen name lives in the Preset config entry, and Current turns any unknown stored name back
 * into CUSTOM. Applying a preset changes Settings, saves the name, and then resyncs the game lists
 * and the bag through WeaponPage.Changed.
 */
using System;
using System.Collections.Generic;

namespace WeaponFramework
{
    internal static class Presets
    {
        private const string Custom = "CUSTOM";
        private const string All = "ALL";

        /// <summary>
        /// True when the weapon's category equals any of the given names, ignoring case.
        /// </summary>
        private static bool In(WeaponInfo w, params string[] cats)
        {
            foreach (var c in cats) if (string.Equals(w.Category, c, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Matches either the id or the display name, so one rule can list vanilla.sniper next to
        /// names such as MARKSMAN.
        /// </summary>
        private static bool Named(WeaponInfo w, params string[] names)
        {
            foreach (var n in names)
                if (string.Equals(w.Id, n, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(w.Name, n, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        public static string Current
        {
            get
            {
                // The value is trimmed and upper-cased before matching, so a hand-edited " melee "
                // in the config still selects MELEE. Before the config entry is bound, CUSTOM is
                // used.
                var cur = Plugin.Preset != null ? (Plugin.Preset.Value ?? "").Trim().ToUpperInvariant() : Custom;
                foreach (var p in list) if (p.Name == cur) return cur;
                return Custom;
            }
        }

        // What the player did by hand leaves the preset
        public static void ByHand()
        {
            // Writes only on a real change, so toggling while already in CUSTOM doesn't rewrite
            // the setting each time.
            if (Current != Custom) Plugin.Preset.Value = Custom;
        }

        // The LT key: the next preset that has any weapon in it, applied
        public static void Next()
        {
            // Presets are never switched during an online match.
            if (MatchmakingHandler.IsNetworkMatch) return;

            int idx = 0;
            // Finds where the current preset sits; an unknown name already reads as CUSTOM, which
            // is at index 0.
            for (int k = 0; k < list.Length; k++)
                if (list[k].Name == Current) idx = k;
            var weapons = Core.Weapons;
            // Tries the following presets in order and skips any whose rule matches no weapon.
            // Example: from PISTOLS (index 3) with no shotgun loaded, step 1 reaches SHOTGUNS,
            // which is skipped, and step 2 applies SNIPERS. Because CUSTOM has no rule, it is
            // accepted whenever the loop reaches it.
            for (int step = 1; step <= list.Length; step++)
            {
                var nxt = list[(idx + step) % list.Length];
                if (nxt.Rule == null || weapons.Exists(w => nxt.Rule(w)))
                {
                    Apply(nxt, weapons);
                    return;
                }
            }
        }

        private static void Apply(Preset p, List<WeaponInfo> weapons)
        {
            // The player's own choices are saved only when leaving CUSTOM, before a rule
            // overwrites them. A run from ALL to MELEE therefore keeps the choices saved earlier.
            if (Current == Custom) Settings.KeepCustom();
            if (p.Name == Custom) Settings.RestoreCustom();
            else Settings.ApplyRule(weapons, p.Rule);

            Plugin.Preset.Value = p.Name;
            WeaponPage.Changed();

            // Counted after the change, so the log shows the result.
            int on = weapons.FindAll(Settings.WeaponOn).Count;
            Plugin.Log.LogInfo("Weapon preset: " + p.Name + " (" + on + " of " + weapons.Count + " weapons on).");
        }

        /// <summary>
        /// This order is the LT cycle order. CUSTOM sits at index 0, the index Next falls back to.
        /// </summary>
        private static readonly Preset[] list = new Preset[]
        {
            new Preset(Custom, null),
            new Preset(All, w => true),
            new Preset("MELEE", w => In(w, "melee") || Named(w, "CHAINSAW")),
            new Preset("PISTOLS", w => In(w, "pistols")),
            new Preset("SHOTGUNS", w => In(w, "shotguns")),
            new Preset("SNIPERS", w => Named(w, "vanilla.sniper", "MARKSMAN", "RAILGUN",
                "LEVER-ACTION", "ENCHANTED BOW", "BOW")),
            new Preset("EXPLOSIVES", w => In(w, "explosives") || Named(w, "LAND MINES", "MAGMA GRENADE")),
            new Preset("CRAZY", w => In(w, "godlike", "party", "control", "lava", "snake")
                || Named(w, "PORTAL GUN"))
        };

        private sealed class Preset
        {
            public readonly string Name;
            public readonly Func<WeaponInfo, bool> Rule; // null = the player's own choices
            public Preset(string name, Func<WeaponInfo, bool> rule) { Name = name; Rule = rule; }
        }
    }
}
