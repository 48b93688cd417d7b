/*
 * Builds per-weapon sound packs from folders on disk, and looks them up later by weapon. ScanPacks
 * empties the shared packs table, matches each folder to a weapon by id, and walks its files in
 * sorted order. pack.txt goes to ReadSettings, and every other file goes through KindOf and then
 * ReadWav, grouped by kind. PackFor only reads that table, so it returns nothing until ScanPacks
 * has run, and each rescan discards all earlier packs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace WeaponFramework
{
    // Sound packs: a folder per weapon id under WeaponFramework.sounds in the config folder.
    // Files named after a SoundKind (shoot*.wav, draw*.wav, drop*.wav) become that kind's clips in
    // name order; an optional pack.txt sets `volume = x` and `pitch = y`.
    internal static class Sounds
    {
        /// <summary>
        /// A clip array stays null when the folder has no usable file of that kind, and Volume or
        /// Pitch stays null unless pack.txt sets it.
        /// </summary>
        internal sealed class Pack
        {
            public AudioClip[] Shoot, Draw, Drop;
            public float? Volume, Pitch;
        }

        /// <summary>
        /// Keys are the matched weapon's own Id, compared ignoring case, so PackFor finds a pack
        /// whatever case the folder name used.
        /// </summary>
        private static readonly Dictionary<string, Pack> packs =
            new Dictionary<string, Pack>(StringComparer.OrdinalIgnoreCase);

        private static string Root =>
            Path.Combine(BepInEx.Paths.ConfigPath, "WeaponFramework.sounds");

        public static void ScanPacks(IList<WeaponInfo> weapons)
        {
            packs.Clear();
            string root = Root;
            if (!Directory.Exists(root)) return;

            foreach (string dir in Directory.GetDirectories(root))
            {
                string id = Path.GetFileName(dir);
                WeaponInfo weapon = null;
                foreach (WeaponInfo w in weapons)
                    if (string.Equals(w.Id, id, StringComparison.OrdinalIgnoreCase)) weapon = w;
                if (weapon == null)
                {
                    Plugin.Log.LogWarning("Sound pack '" + id + "' names no weapon; skipped.");
                    continue;
                }

                var clips = new Dictionary<SoundKind, List<AudioClip>>();
                var pack = new Pack();
                string[] files = Directory.GetFiles(dir);
                // Sorting fixes the clip order within each kind, for example draw1.wav before
                // draw2.wav, whatever order the file system lists them in.
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    if (string.Equals(name, "pack.txt", StringComparison.OrdinalIgnoreCase))
                    {
                        ReadSettings(file, pack);
                        continue;
                    }
                    SoundKind kind;
                    // A name that matches no kind and a file that won't decode both end up in the
                    // same warning.
                    AudioClip clip = KindOf(name, out kind) ? ReadWav(file) : null;
                    if (clip == null)
                    {
                        Plugin.Log.LogWarning("Sound pack " + id + ": " + name + " isn't a shoot, draw or drop 16-bit WAV file; skipped.");
                        continue;
                    }
                    if (!clips.ContainsKey(kind)) clips[kind] = new List<AudioClip>();
                    clips[kind].Add(clip);
                }

                List<AudioClip> list;
                if (clips.TryGetValue(SoundKind.Shoot, out list)) pack.Shoot = list.ToArray();
                if (clips.TryGetValue(SoundKind.Draw, out list)) pack.Draw = list.ToArray();
                if (clips.TryGetValue(SoundKind.Drop, out list)) pack.Drop = list.ToArray();
                // A folder with no usable clips still stores a pack, and the logged count includes
                // skipped files and pack.txt.
                packs[weapon.Id] = pack;
                Plugin.Log.LogInfo("Sound pack for " + weapon.Id + ": " + files.Length + " files.");
            }
        }

        public static Pack PackFor(WeaponInfo w)
        {
            Pack p;
            // A null weapon gives null instead of throwing.
            return w != null && packs.TryGetValue(w.Id, out p) ? p : null;
        }

        // The kind a file's name starts with, for .wav files only.
        private static bool KindOf(string name, out SoundKind kind)
        {
            // This value is only a placeholder, and callers must ignore it when the method returns
            // false.
            kind = SoundKind.Shoot;
            if (!name.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) return false;
            // The first enum value whose name prefixes the file name wins, so shoot_02.wav becomes
            // Shoot.
            foreach (SoundKind k in Enum.GetValues(typeof(SoundKind)))
                if (name.StartsWith(k.ToString(), StringComparison.OrdinalIgnoreCase)) { kind = k; return true; }
            return false;
        }

        private static void ReadSettings(string path, Pack pack)
        {
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                // Skips comments, lines without '=', and lines with an empty key; "volume = 0.8"
                // gives key "volume" and 0.8.
                if (line.StartsWith("#") || equals <= 0) continue;
                string key = line.Substring(0, equals).Trim();
                float v;
                // Values that don't parse are ignored, and a later line for the same key
                // overwrites an earlier one.
                if (!float.TryParse(line.Substring(equals + 1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v)) continue;
                if (key.Equals("volume", StringComparison.OrdinalIgnoreCase)) pack.Volume = v;
                else if (key.Equals("pitch", StringComparison.OrdinalIgnoreCase)) pack.Pitch = v;
            }
        }

        // A 16-bit PCM WAV file as a clip, or null for anything else.
        private static AudioClip ReadWav(string path)
        {
            try
            {
                byte[] b = File.ReadAllBytes(path);
                // The 12-byte RIFF header must be present before any chunk is read.
                if (b.Length < 12 || Tag(b, 0) != "RIFF" || Tag(b, 8) != "WAVE") return null;
                int channels = 0, rate = 0, bits = 0;
                // The fmt chunk must come before data, or bits is still 0 and the data chunk is
                // rejected.
                for (int at = 12; at + 8 <= b.Length;)
                {
                    string tag = Tag(b, at);
                    int size = BitConverter.ToInt32(b, at + 4);
                    int body = at + 8;
                    if (tag == "fmt ")
                    {
                        if (BitConverter.ToInt16(b, body) != 1) return null; // PCM only
                        channels = BitConverter.ToInt16(b, body + 2);
                        rate = BitConverter.ToInt32(b, body + 4);
                        bits = BitConverter.ToInt16(b, body + 14);
                    }
                    else if (tag == "data")
                    {
                        if (bits != 16 || channels <= 0) return null;
                        // The declared size is clamped to the bytes actually present, then halved;
                        // 600 bytes left gives 300 samples, which is 150 frames in stereo.
                        int count = Math.Min(size, b.Length - body) / 2;
                        float[] data = new float[count];
                        // Dividing by 32768 maps -32768 to exactly -1 and 32767 to just under 1.
                        for (int i = 0; i < count; i++) data[i] = BitConverter.ToInt16(b, body + i * 2) / 32768f;
                        AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), count / channels, channels, rate, false);
                        clip.SetData(data, 0);
                        return clip;
                    }
                    // Chunks are padded to an even size.
                    at = body + size + (size & 1);
                }
            }
            catch (Exception e)
            {
                // Reads past the end of a truncated chunk and I/O errors both end here as a
                // warning and a null clip.
                Plugin.Log.LogWarning("Couldn't read " + path + ": " + e.Message);
            }
            return null;
        }

        private static string Tag(byte[] b, int at)
        {
            // The empty result makes tag comparisons fail instead of throwing near the end of the
            // buffer.
            return at + 4 <= b.Length ? System.Text.Encoding.ASCII.GetString(b, at, 4) : "";
        }
    }
}
