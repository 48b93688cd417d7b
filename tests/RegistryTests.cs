/*
 * Checks the weapon registry's public calls: lookups by id, index and category, renames and moves,
 * ticket counts, and on/off switches with their effect on the spawn bag. It also checks how the
 * switches are saved to the menu file and read back. Each test restores what it changes in a
 * finally block, since the registry, the bag and the settings are shared across tests. NextStart
 * imitates a fresh game start: it clears Settings' private state through reflection, then rebuilds
 * the pause menu, which rebuilds the list and reloads the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class RegistryTests : GameTest
    {
        public RegistryTests(GameFixture f) : base(f) { }

        [Fact]
        public void ModAddsAndAdjustsWeapons()
        {
            WeaponInfo blaster = WeaponRegistry.Get("test.blaster");
            Assert.Equal("Test Mod", WeaponRegistry.GetCategory("testarms").Mod);
            Assert.Equal("Test Mod", blaster.Mod);
            // The mod's weapon takes index 65 and shows up in All, and its category appears in
            // Categories.
            Assert.Same(blaster, WeaponRegistry.GetByIndex(65));
            Assert.Contains(blaster, WeaponRegistry.All);
            Assert.Contains(WeaponRegistry.Categories, c => c.Id == "testarms");

            var armed = new List<Controller>();
            // Kept in a variable so exactly this handler is removed in finally.
            Action<Controller> onArmed = armed.Add;
            WeaponRegistry.PlayerArmed += onArmed;
            try
            {
                Controller p = Join(0)[0];
                // Joining one player raises PlayerArmed once, with that player.
                Assert.Equal(new[] { p }, armed);
                p.GetComponent<Fighting>().PickUpWeapon(65);
                Assert.Same(blaster, WeaponRegistry.Held(p));

                // Each setter changes the shared WeaponInfo in place; the tuple check reads it
                // back from the object fetched before the changes.
                WeaponRegistry.SetName("test.blaster", "Zapper");
                WeaponRegistry.SetCategoryName("testarms", "ZAP ARMS");
                WeaponRegistry.SetCategory("test.blaster", "pistols");
                WeaponRegistry.SetDefaultTickets("test.blaster", 6);
                Assert.True(WeaponRegistry.IsEnabled("test.blaster"));
                WeaponRegistry.SetEnabled("test.blaster", false);
                Assert.Equal(("Zapper", "pistols", 6), (blaster.Name, blaster.Category, blaster.DefaultTickets));
                Assert.Equal("ZAP ARMS", WeaponRegistry.GetCategory("testarms").Name);
                Assert.False(WeaponRegistry.IsEnabled("test.blaster"));
                // A switched-off weapon leaves no entries of its index in the spawn bag.
                Assert.DoesNotContain((byte)65, Access.Bag.Invoke(Core.Handler));
            }
            finally
            {
                WeaponRegistry.PlayerArmed -= onArmed;
                WeaponRegistry.SetName("test.blaster", "Blaster");
                WeaponRegistry.SetCategoryName("testarms", "TEST ARMS");
                WeaponRegistry.SetCategory("test.blaster", "testarms");
                WeaponRegistry.SetDefaultTickets("test.blaster", 4);
                WeaponRegistry.SetEnabled("test.blaster", true);
                Settings.ForgetWeapon("test.blaster");
            }
        }

        [Fact]
        public void RegistryIgnoresUnknownTargetsAndBadTickets()
        {
            WeaponInfo blaster = WeaponRegistry.Get("test.blaster");
            try
            {
                // Adding an id that exists returns the first registration unchanged and logs the
                // duplicate.
                Assert.Same(blaster, WeaponRegistry.Add(new WeaponDefinition("test.blaster", "Again", VanillaWeapon.Sword)));
                Assert.True(Log.Has("Weapon id 'test.blaster' was added twice"));
                // An unknown category and a negative ticket count are both ignored, leaving
                // Blaster, testarms and 4.
                WeaponRegistry.SetCategory("test.blaster", "nowhere");
                WeaponRegistry.SetDefaultTickets("test.blaster", -3);
                Assert.Equal(("Blaster", "testarms", 4), (blaster.Name, blaster.Category, blaster.DefaultTickets));
                // Ticket counts above 1000 are clamped to 1000, and the bag then holds 1000
                // entries of index 65.
                WeaponRegistry.SetDefaultTickets("test.blaster", 5000);
                Assert.Equal(1000, blaster.DefaultTickets);
                Assert.Equal(1000, Access.Bag.Invoke(Core.Handler).Count(b => b == 65));
            }
            finally
            {
                WeaponRegistry.SetDefaultTickets("test.blaster", 4);
            }
        }

        private static string MenuFile => Path.Combine(Paths.ConfigPath, "WeaponFramework.menu.txt");

        /// <summary>
        /// The next start of the game: Settings' loaded state dropped, then a fresh menu builds the
        /// list and loads the settings again. beforeMenu runs as a mod's Awake, before the menu.
        /// </summary>
        private static void NextStart(Action beforeMenu = null)
        {
            // The names must match Settings' private static fields; for a renamed field GetField
            // returns null and the call on it throws.
            const BindingFlags all = BindingFlags.NonPublic | BindingFlags.Static;
            foreach (string f in new[] { "weapons", "categories", "customWeapons", "customCategories" })
                ((Dictionary<string, bool>)typeof(Settings).GetField(f, all).GetValue(null)).Clear();
            foreach (string f in new[] { "loaded", "exists", "hasCustom" })
                typeof(Settings).GetField(f, all).SetValue(null, false);
            // Runs after the state is cleared but before the menu, so it acts like a mod's Awake
            // that switches a weapon before the file is read.
            beforeMenu?.Invoke();
            World.ReloadMenu();
            // Two frames let the new menu's Start run and build the list.
            EngineHost.Frames(2);
        }

        [Fact]
        public void SwitchIsSavedAndReadBackOnNextStart()
        {
            // The menu file is kept as text and written back in finally, then read again through
            // NextStart so later tests see the old switches.
            string before = File.ReadAllText(MenuFile);
            try
            {
                WeaponRegistry.SetEnabled("vanilla.sniper", false);
                // SetEnabled writes the file at once, as a line of the form shown.
                Assert.Contains("weapon vanilla.sniper = off", File.ReadAllLines(MenuFile));
                NextStart(() => WeaponRegistry.SetEnabled("test.blaster", true)); // the file is read before a mod's switch
                Assert.False(WeaponRegistry.IsEnabled("vanilla.sniper"));
                // A weapon the file doesn't switch off stays on.
                Assert.True(WeaponRegistry.IsEnabled("vanilla.m1"));
            }
            finally
            {
                File.WriteAllText(MenuFile, before);
                NextStart();
            }
        }

        [Fact]
        public void FirstStartImportsTheGamesSavedTogglesOnce()
        {
            string before = File.ReadAllText(MenuFile);
            // One entry per weapon index, then one per row: the pistol (#0) and the Rifles row off.
            bool[] actives = Enumerable.Repeat(true, 65 + 8).ToArray();
            // The list holds 65 weapon entries plus 8 rows; index 0 is the pistol and 65 + 1 is
            // the second row.
            actives[0] = actives[65 + 1] = false;
            // Stored as the JSON object the import reads, with the flags written as lowercase true
            // and false.
            PlayerPrefs.SetString("SavedWeapons", "{\"Actives\":[" + string.Join(",", actives.Select(a => a ? "true" : "false")) + "]}");
            try
            {
                // Without the menu file the next start counts as a first run and imports the
                // flags.
                File.Delete(MenuFile);
                NextStart();
                Assert.True(Log.Has("First run: took"));
                Assert.False(WeaponRegistry.IsEnabled("vanilla.pistol"));
                // The AK47 is off through its row, while the revolver keeps its own flag.
                Assert.False(WeaponRegistry.IsEnabled("vanilla.ak47"));
                Assert.True(WeaponRegistry.IsEnabled("vanilla.revolver"));
                Assert.Contains("weapon vanilla.pistol = off", File.ReadAllLines(MenuFile));

                // Once the file exists the game's flags aren't imported again: the pistol switched
                // on here stays on though the saved flags still say off.
                WeaponRegistry.SetEnabled("vanilla.pistol", true);
                NextStart();
                Assert.True(WeaponRegistry.IsEnabled("vanilla.pistol"));
            }
            finally
            {
                // Emptied so no later start imports these flags.
                PlayerPrefs.SetString("SavedWeapons", "");
                File.WriteAllText(MenuFile, before);
                NextStart();
            }
        }
    }
}
