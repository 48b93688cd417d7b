/*
 * Checks that loading bound the plug-in's config entries from the .cfg the fixture wrote, patched
 * each listed game method with Harmony, started the DebugKeys runner and logged its load line.
 */
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class LoadTests : GameTest
    {
        public LoadTests(GameFixture f) : base(f) { }

        [Fact]
        public void LoadBindsEntriesPatchesAndLogs()
        {
            Plugin plugin = (Plugin)Chainloader.PluginInfos[Plugin.Guid].Instance;
            Assert.True(Plugin.DebugKeys.Value); // read from the .cfg written before start
            Assert.Equal("", Plugin.Give.Value);
            Assert.False(Plugin.SpawnFromMenu.Value);
            Assert.Equal("CUSTOM", Plugin.Preset.Value);
            // Entries left at their defaults are still written to the file.
            Assert.Contains("SpawnFromMenu = false", System.IO.File.ReadAllText(plugin.Config.ConfigFilePath));

            // Only presence is checked, so extra patches pass, and overloads collapse into one
            // "Type.Method" name.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            foreach (string target in new[] { "Controller.Left", "Controller.Right", "Controller.Attack", "Controller.Update",
                "Fighting.Start", "Fighting.Attack", "Fighting.SetWeapon", "Fighting.Dissarm", "Fighting.ThrowWeapon",
                "Weapon.ActuallyShoot", "Weapon.OnEnable", "HealthHandler.TakeDamage", "ProjectileCollision.HitObject",
                "ShrinkOverTime.Start", "WeaponSelectionHandler.Start", "WeaponSelectionHandler.GenerateWeaponRarityArray",
                "WeaponSelectionHandler.GetRandomWeaponIndex", "PauseManager.OpenWeaponSelect", "PauseManager.CloseWeaponSelect" })
                Assert.Contains(target, patched);

            Assert.NotNull(Object.FindObjectOfType<DebugKeysRunner>());
            // StartLines is used because each test's base constructor empties the log.
            Assert.Contains("Weapon Framework 1.0.7 loaded.", string.Join("\n", GameFixture.StartLines));
        }
    }
}
