/*
 * Keeps on/off flags for weapons and categories in case-insensitive dictionaries, reads them once
 * from a text file in the BepInEx config folder and rewrites the whole file after every change.
 * Each line has the form "kind key = on|off". When no file was found, ImportIfNew seeds the weapon
 * flags from the game's PlayerPrefs JSON and then writes the file. A second pair of dictionaries
 * holds a copy of the player's own choices: KeepCustom and RestoreCustom copy between the two
 * pairs, and ApplyRule overwrites only the live pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WeaponFramework
{
    // The game's weapon menu (GAME OPTIONS > WEAPONS): which weapons and categories are switched
    // on. The choices live in our own file; on the first run the game's own saved list (JSON in
    // PlayerPrefs) is read once, so what the player had set in the game's menu stays on.
    internal static class Settings
    {
        /// <summary>
        /// The field name must match the JSON key for JsonUtility. Weapon toggles sit at their
        /// indices below vanillaCount, and row toggles sit after them at vanillaCount + row.
        /// </summary>
        [Serializable] private class GameSaved { public bool[] Actives; }

        /// <summary>
        /// Keys ignore case, so "Sword" and "sword" share one entry, and a later line in the file
        /// overwrites an earlier one.
        /// </summary>
        private static readonly Dictionary<string, bool> weapons =
            new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, bool> categories =
            new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        // Our own choices, kept separately while a preset is in use.
        private static readonly Dictionary<string, bool> customWeapons =
            new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, bool> customCategories =
            new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// loaded stops repeated parsing. exists makes ImportIfNew do nothing once a file was found
        /// or an import ran. hasCustom decides whether the custom sections are written and whether
        /// RestoreCustom acts.
        /// </summary>
        private static bool loaded;
        private static bool exists;
        private static bool hasCustom;

        private static string FilePath =>
            Path.Combine(BepInEx.Paths.ConfigPath, "WeaponFramework.menu.txt");

        public static void Load()
        {
            if (loaded) return;
            // This is set before reading, so a failed read is not retried.
            loaded = true;

            string path = FilePath;
            if (!File.Exists(path)) return;
            exists = true;

            try
            {
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;

                    // Example: in "weapon Big Sword = on", gap is 6 and equals is the last '=', so
                    // the key is "Big Sword". Because the last '=' is used, a key is split at its
                    // final '='.
                    int gap = line.IndexOf(' ');
                    int equals = line.LastIndexOf('=');
                    // This skips lines with no kind before the first space and lines with no '='
                    // after it.
                    if (gap <= 0 || equals <= gap) continue;

                    string kind = line.Substring(0, gap);
                    string key = line.Substring(gap + 1, equals - gap - 1).Trim();
                    // Any value other than "on", in any case, counts as off.
                    bool on = line.Substring(equals + 1).Trim().Equals("on", StringComparison.OrdinalIgnoreCase);

                    // Unknown kinds are ignored.
                    if (kind == "weapon") weapons[key] = on;
                    else if (kind == "category") categories[key] = on;
                    else if (kind == "custom-weapon") { customWeapons[key] = on; hasCustom = true; }
                    else if (kind == "custom-category") { customCategories[key] = on; hasCustom = true; }
                }
            }
            catch (Exception e)
            {
                // Entries parsed before the failure are kept.
                Plugin.Log.LogWarning("Couldn't read " + path + ": " + e.Message);
            }
        }

        // First run only: a weapon stays on when the game's own saved menu has both it and its
        // row switched on.
        public static void ImportIfNew(IList<WeaponInfo> list, int vanillaCount)
        {
            if (exists) return;
            exists = true;

            try
            {
                string json = PlayerPrefs.GetString("SavedWeapons", string.Empty);
                if (json.Length > 0)
                {
                    var saved = JsonUtility.FromJson<GameSaved>(json);
                    if (saved != null && saved.Actives != null)
                    {
                        int took = 0;
                        foreach (WeaponInfo w in list)
                        {
                            // Only weapons whose index lies in the vanilla range and inside the
                            // saved array take part.
                            if (w.Index < 0 || w.Index >= vanillaCount || w.Index >= saved.Actives.Length) continue;

                            // The row's toggle follows the weapon toggles; a row missing from the
                            // saved list counts as on.
                            int row = w.IsVanilla ? w.VanillaRow : 7;
                            // For a vanilla weapon, a row index past the array counts as on. A
                            // non-vanilla weapon is skipped instead. Example: with vanillaCount 40
                            // and 45 saved entries, row 2 reads Actives[42], while row 7 would
                            // need Actives[47].
                            if (row < 0 || (!w.IsVanilla && saved.Actives.Length <= vanillaCount + row))
                                continue;

                            bool inherited = vanillaCount + row >= saved.Actives.Length
                                || saved.Actives[vanillaCount + row];
                            // A weapon is on only when both its own toggle and its row toggle are
                            // on.
                            weapons[w.Id] = saved.Actives[w.Index] && inherited;
                            took++;
                        }

                        Plugin.Log.LogInfo("First run: took " + took + " weapon toggles from the game's own weapon menu.");
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Couldn't read the game's saved weapon toggles: " + e.Message);
            }

            // Runs even when nothing was imported, so the next start finds the file.
            Save();
        }

        /// <summary>
        /// With no entry, the weapon's own default applies.
        /// </summary>
        public static bool WeaponOn(WeaponInfo w) => weapons.TryGetValue(w.Id, out bool on) ? on : w.OnByDefault;

        /// <summary>
        /// A null id or an unknown category counts as on.
        /// </summary>
        public static bool CategoryOn(string id) => id == null || !categories.TryGetValue(id, out bool on) || on;

        /// <summary>
        /// Load runs first so that entries already in the file are in memory before Save rewrites
        /// it.
        /// </summary>
        public static void SetWeapon(string id, bool on) { Load(); weapons[id] = on; Save(); }

        public static void SetCategory(string id, bool on) { categories[id] = on; Save(); }

        // Removes the kept entry, so the weapon falls back to its default.
        public static void ForgetWeapon(string id)
        {
            // The file is written only when an entry was actually removed.
            if (weapons.Remove(id)) Save();
        }

        // Own actives to the custom lists, and back.
        public static void KeepCustom()
        {
            // The previous kept copy is replaced as a whole.
            Copy(weapons, customWeapons);
            Copy(categories, customCategories);
            hasCustom = true;
            Save();
        }

        public static void RestoreCustom()
        {
            // hasCustom also becomes true when the file had custom lines.
            if (!hasCustom) return; // nothing kept yet
            Copy(customWeapons, weapons);
            Copy(customCategories, categories);
            Save();
        }

        // Sets everything to whatever a rule says: categories are cleared and each weapon takes
        // the rule's value. The custom lists are not touched.
        public static void ApplyRule(IList<WeaponInfo> list, Func<WeaponInfo, bool> rule)
        {
            // With categories cleared, CategoryOn returns true for all of them. A null rule leaves
            // weapons empty, so each weapon uses OnByDefault.
            categories.Clear();
            weapons.Clear();
            if (rule != null) foreach (WeaponInfo w in list) weapons[w.Id] = rule(w);
            Save();
        }

        private static void Copy(Dictionary<string, bool> from, Dictionary<string, bool> to)
        {
            // Clearing first makes the target an exact copy, so keys found only in the target
            // disappear.
            to.Clear();
            foreach (KeyValuePair<string, bool> kv in from) to[kv.Key] = kv.Value;
        }

        public static void Save()
        {
            try
            {
                var lines = new List<string>
                {
                    "# Weapon Framework: which weapons and categories are switched on.",
                    "# Changed from the game: GAME OPTIONS > WEAPONS. Missing entries use each weapon's default.",
                };

                var cats = new List<string>(categories.Keys);
                // Ordinal sorting keeps the file order the same regardless of dictionary order.
                cats.Sort(StringComparer.Ordinal);
                foreach (string k in cats) lines.Add("category " + k + " = " + (categories[k] ? "on" : "off"));

                var weps = new List<string>(weapons.Keys);
                weps.Sort(StringComparer.Ordinal);
                foreach (string k in weps) lines.Add("weapon " + k + " = " + (weapons[k] ? "on" : "off"));

                if (hasCustom)
                {
                    lines.Add("# Your own choices, kept while a preset is used (WEAPONS screen: LT changes the preset).");
                    var customCats = new List<string>(customCategories.Keys);
                    customCats.Sort(StringComparer.Ordinal);
                    foreach (string k in customCats) lines.Add("custom-category " + k + " = " + (customCategories[k] ? "on" : "off"));
                    var customWeps = new List<string>(customWeapons.Keys);
                    customWeps.Sort(StringComparer.Ordinal);
                    foreach (string k in customWeps) lines.Add("custom-weapon " + k + " = " + (customWeapons[k] ? "on" : "off"));
                }

                // The whole file is replaced. On failure the in-memory flags stay as they are, and
                // only a warning is logged.
                File.WriteAllText(FilePath, string.Join(Environment.NewLine, lines.ToArray()) + Environment.NewLine);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Couldn't save the weapon menu: " + e.Message);
            }
        }
    }
}
