/*
 * Checks how the pause menu's start merges the framework's weapons into the game's handler, and
 * how the spawn bag and sound packs follow from it. Rebuild reloads the pause menu and waits two
 * frames for WeaponSelectionHandler.Start. Bag reads the handler's private ticket list through
 * Access, and Count tallies one index in it. Wav writes a small mono PCM file in memory and Pack
 * makes a sound-pack folder under the config path, so the sound tests can feed the rebuild real
 * files. Changed names, tickets, weights and files are undone in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class WeaponListTests : GameTest
    {
        public WeaponListTests(GameFixture f) : base(f) { }

        /// <summary>A fresh pause menu: its WeaponSelectionHandler.Start builds the list.</summary>
        private static void Rebuild()
        {
            World.ReloadMenu();
            EngineHost.Frames(2);
        }

        private static List<byte> Bag => Access.Bag.Invoke(Core.Handler);

        private static int Count(int index) => Bag.Count(b => b == index);

        [Fact]
        public void MenuStartBuildsTheWeaponList()
        {
            // Ready is counted to check that one rebuild raises it once; the three changes made
            // before it must show up in the rebuilt list.
            int ready = 0;
            Action onReady = () => ready++;
            WeaponRegistry.Ready += onReady;
            WeaponRegistry.SetName("vanilla.pistol", "PEASHOOTER");
            WeaponRegistry.SetCategory("vanilla.uzi", "testarms");
            WeaponRegistry.SetDefaultTickets("vanilla.ak47", 3);
            try
            {
                Rebuild();
                Assert.Equal(1, ready);
                WeaponInfo pistol = WeaponRegistry.GetByIndex(0), snake = WeaponRegistry.GetByIndex(24);
                Assert.Equal(("vanilla.pistol", "PEASHOOTER", "pistols"), (pistol.Id, pistol.Name, pistol.Category));
                Assert.Equal(("vanilla.snakegun", "SNAKE GUN", "snake"), (snake.Id, snake.Name, snake.Category));
                Assert.Null(WeaponRegistry.GetByIndex(54)); // the Special row isn't read (no test claims #54)
                Assert.Equal("testarms", WeaponRegistry.Get("vanilla.uzi").Category);
                Assert.Equal(3, WeaponRegistry.Get("vanilla.ak47").DefaultTickets);

                // test.blaster gets index 65. test.nobase names game weapon #200, which isn't
                // there, so it gets -1 and a log line. test.lost lands at 66 in gadgets.
                Assert.Equal(65, WeaponRegistry.Get("test.blaster").Index);
                Assert.Equal(-1, WeaponRegistry.Get("test.nobase").Index);
                Assert.True(Log.Has("test.nobase: no game weapon #200; skipped."));
                WeaponInfo lost = WeaponRegistry.Get("test.lost");
                Assert.Equal((66, "gadgets"), (lost.Index, lost.Category));

                WeaponSelectionHandler h = World.PauseMenu.GetComponentInChildren<WeaponSelectionHandler>(true);
                Assert.Same(h, Core.Handler);
                // The handler's object array holds 67 entries, the game's plus 65 and 66, and
                // entry 65's pickup carries its own index.
                GameObject[] objects = Access.WeaponObjects.Invoke(h);
                Assert.Equal(67, objects.Length);
                Assert.Equal(65, objects[65].GetComponent<WeaponPickUp>().id);
                Assert.Equal(WeaponRegistry.All.Count, Access.MenuWeapons.Invoke(h).Count);
                Assert.Equal(WeaponRegistry.Categories.Count, Access.MenuCategories.Invoke(h).Count);
                // The selectable list holds 61 entries, none of them framework weapons.
                Assert.Equal(61, WeaponSelectionHandler.SelectableWeapons.Count);
                Assert.DoesNotContain(WeaponSelectionHandler.SelectableWeapons, s => s.Index >= 65);
                // Four entries come from the blaster's default tickets, and three for index 1 from
                // the change made to vanilla.ak47.
                Assert.Equal(4, Count(65));
                Assert.Equal(3, Count(1));
                Assert.True(WeaponPage.Instance.transform.IsChildOf(World.PauseMenu.transform));
            }
            finally
            {
                WeaponRegistry.Ready -= onReady;
                WeaponRegistry.SetName("vanilla.pistol", "PISTOL");
                WeaponRegistry.SetCategory("vanilla.uzi", "pistols");
                WeaponRegistry.SetDefaultTickets("vanilla.ak47", 8);
            }
        }

        [Fact]
        public void BagHoldsTicketsOfflineAndGameRarityOnline()
        {
            WeaponInfo blaster = WeaponRegistry.Get("test.blaster"), pistol = WeaponRegistry.GetByIndex(0);
            // A weight of 9 overrides the blaster's default of 4; finally sets -1 back.
            SpawnWeights.Set(blaster, 9);
            WeaponRegistry.SetEnabled("test.lost", false);
            try
            {
                // The bag is emptied first so the counts come only from this generation.
                Bag.Clear();
                Core.Handler.GenerateWeaponRarityArray();
                Assert.Equal(9, Count(65));  // override
                Assert.Equal(10, Count(0));  // default
                Assert.Equal(0, Count(66));  // switched off

                SpawnWeights.Set(pistol, 2);
                // In a network match the pistol's weight of 2 is ignored, the pistol gets 10, and
                // no index from 65 up enters the bag.
                MatchmakingHandler.IsNetworkMatch = true;
                Core.Handler.GenerateWeaponRarityArray();
                Assert.Equal(10, Count(0));
                Assert.DoesNotContain(Bag, b => b >= 65);
            }
            finally
            {
                MatchmakingHandler.IsNetworkMatch = false;
                SpawnWeights.Set(blaster, -1);
                SpawnWeights.Set(pistol, -1);
                WeaponRegistry.SetEnabled("test.lost", true);
                Settings.ForgetWeapon("test.lost");
            }
        }

        [Fact]
        public void DrawRefillsABagFilledOffline()
        {
            try
            {
                // Filled offline, the bag holds the blaster's 4 tickets.
                Core.Handler.GenerateWeaponRarityArray();
                Assert.Equal(4, Count(65));
                MatchmakingHandler.IsNetworkMatch = true;
                // Drawing in a network match refills the bag: a game index comes back, the
                // blaster's tickets are gone and the pistol has 10.
                Assert.InRange(Core.Handler.GetRandomWeaponIndex(), 0, 64);
                Assert.Equal(0, Count(65));
                Assert.Equal(10, Count(0));
            }
            finally
            {
                MatchmakingHandler.IsNetworkMatch = false;
                Core.RebuildBag();
            }
        }

        /// <summary>A mono PCM WAV file with the given samples and bits per sample.</summary>
        private static byte[] Wav(short[] samples, short bits = 16)
        {
            // The RIFF size is 36 plus the data size, and the fmt chunk is 16 bytes: format 1
            // (PCM), one channel, 22050 Hz, byte rate, block align and bits. The data chunk
            // follows. bits is a short, so it is written as the two bytes the format needs.
            var s = new MemoryStream();
            var b = new BinaryWriter(s);
            int size = samples.Length * bits / 8;
            b.Write(Encoding.ASCII.GetBytes("RIFF"));
            b.Write(36 + size);
            b.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            b.Write(16);
            b.Write((short)1);
            b.Write((short)1);
            b.Write(22050);
            b.Write(22050 * bits / 8);
            b.Write((short)(bits / 8));
            b.Write(bits);
            b.Write(Encoding.ASCII.GetBytes("data"));
            b.Write(size);
            // 8-bit samples are written as their low byte, 16-bit ones as little-endian shorts.
            foreach (short x in samples) if (bits == 16) b.Write(x); else b.Write((byte)x);
            return s.ToArray();
        }

        private static string Pack(string id)
        {
            string dir = Path.Combine(Paths.ConfigPath, "WeaponFramework.sounds", id);
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SoundPackReplacesClipsOnEveryPlayersCopy()
        {
            string dir = Pack("test.blaster");
            // Four 16-bit samples that read back as 0, 0.5, -0.5 and -1 once divided by 32768.
            File.WriteAllBytes(Path.Combine(dir, "shoot1.wav"), Wav(new short[] { 0, 16384, -16384, -32768 }));
            File.WriteAllText(Path.Combine(dir, "pack.txt"), "volume = 0.5\n");
            try
            {
                Rebuild();
                foreach (Controller c in Join(0, 1))
                {
                    // Child 65 of each player's weapons object is the blaster, and each copy gets
                    // the pack's single clip and its 0.5 volume.
                    Weapon w = c.GetComponentInChildren<Weapons>(true).transform.GetChild(65).GetComponent<Weapon>();
                    AudioClip clip = Assert.Single(w.clips);
                    Assert.Equal((4, 1, 22050), (clip.samples, clip.channels, clip.frequency));
                    float[] data = new float[4];
                    clip.GetData(data, 0);
                    Assert.Equal(new[] { 0f, 0.5f, -0.5f, -1f }, data);
                    Assert.Equal(0.5f, w.volumeFix);
                }
            }
            finally
            {
                // Deletes the whole sounds folder, not just this pack, and removes the players so
                // the next rebuild runs without them.
                Directory.Delete(Path.GetDirectoryName(dir), true);
                World.RemovePlayers();
                Rebuild();
            }
        }

        [Fact]
        public void SoundPackSkipsBadFilesAndUnknownWeapons()
        {
            string dir = Pack("test.blaster");
            // An 8-bit shoot1.wav and a 16-bit file named boom.wav are both refused, and a folder
            // for an unknown id is skipped.
            File.WriteAllBytes(Path.Combine(dir, "shoot1.wav"), Wav(new short[] { 1, 2 }, 8));
            File.WriteAllBytes(Path.Combine(dir, "boom.wav"), Wav(new short[] { 1, 2 }));
            Pack("no.such");
            try
            {
                Rebuild();
                Assert.True(Log.Has("Sound pack test.blaster: shoot1.wav isn't"));
                Assert.True(Log.Has("Sound pack test.blaster: boom.wav isn't"));
                Assert.True(Log.Has("Sound pack 'no.such' names no weapon; skipped."));
                // No shoot sound is left in the blaster's pack.
                Assert.Null(Sounds.PackFor(WeaponRegistry.Get("test.blaster")).Shoot);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(dir), true);
                Rebuild();
            }
        }
    }
}
