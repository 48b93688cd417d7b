using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WeaponFramework
{
    // Ticket overrides set on the WEAPONS screen, by weapon id. A weapon without one draws with
    // its default tickets. Kept in our own file, one `id = n` line each.
    internal static class SpawnWeights
    {
        private const int Max = 1000;

        private static readonly Dictionary<string, int> overrides =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        private static bool loaded;

        private static string FilePath =>
            Path.Combine(BepInEx.Paths.ConfigPath, "WeaponFramework.tickets.txt");

        // The framework fills the spawn bag once its weapon list is built.
        public static bool HasProvider => Core.Built;

        // The stored override, or -1 when the weapon has none.
        public static int Override(WeaponInfo w)
        {
            Load();
            return w != null && overrides.TryGetValue(w.Id, out int n) ? n : -1;
        }

        // A negative count clears the override; larger ones are capped at 1000.
        public static void Set(WeaponInfo w, int n)
        {
            if (w == null) return;
            Load();
            if (n < 0) overrides.Remove(w.Id);
            else overrides[w.Id] = Math.Min(n, Max);
            Save();
            Core.MenuChanged();
            Core.RebuildBag();
        }

        public static int Step(int cur, int dir) => Mathf.Clamp(cur + dir, 0, Max);

        public static void Refresh() => Core.RebuildBag();

        private static void Load()
        {
            if (loaded) return;
            loaded = true;

            string path = FilePath;
            if (!File.Exists(path)) return;
            try
            {
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;

                    int equals = line.LastIndexOf('=');
                    if (equals <= 0) continue;
                    string key = line.Substring(0, equals).Trim();
                    if (key.Length > 0 && int.TryParse(line.Substring(equals + 1).Trim(), out int n) && n >= 0)
                        overrides[key] = Math.Min(n, Max);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Couldn't read " + path + ": " + e.Message);
            }
        }

        private static void Save()
        {
            try
            {
                var lines = new List<string>
                {
                    "# Weapon Framework: ticket overrides set on the WEAPONS screen (< > changes them, Y resets).",
                };
                var ids = new List<string>(overrides.Keys);
                ids.Sort(StringComparer.Ordinal);
                foreach (string k in ids) lines.Add(k + " = " + overrides[k]);
                File.WriteAllText(FilePath, string.Join(Environment.NewLine, lines.ToArray()) + Environment.NewLine);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Couldn't save the ticket overrides: " + e.Message);
            }
        }
    }
}
