/*
 * xUnit tests of the framework's debug keys, Give setting, training mode, debug log file and look
 * guard, run against the engine through EngineHost. Each test joins players, presses keys or sets
 * values, steps frames or seconds, and then checks held weapons, log lines, time values and object
 * state. Static state a test changes (Give, slowdown, training, network match, material colour,
 * added parts) is put back in finally, so later tests begin from the defaults.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using MenuOverhaul;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class DebugTests : GameTest
    {
        public DebugTests(GameFixture f) : base(f) { }

        /// <summary>
        /// Presses the key and then runs one frame, so whatever reads the key has acted before the
        /// caller asserts.
        /// </summary>
        private static void Key(KeyCode k)
        {
            EngineHost.PressKey(k);
            EngineHost.Frame();
        }

        /// <summary>
        /// Null when the registry reports no weapon for the controller; the tests use that for an
        /// empty hand.
        /// </summary>
        private static string Held(Controller c) => WeaponRegistry.Held(c)?.Name;

        /// <summary>
        /// A cube with the given name, placed under the weapon at its local origin as a part the
        /// game's own model lacks; worldPositionStays false keeps the cube's local pose rather than
        /// its world one.
        /// </summary>
        private static GameObject Part(Transform weapon, string name)
        {
            GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.name = name;
            part.transform.SetParent(weapon, false);
            return part;
        }

        // An added weapon claiming the game's #55 (in no menu row); its first word pairs it with BOUNCER.
        private static void AddRing()
        {
            // Returns when t6.ring is already registered, so several tests may call this.
            // Otherwise the menu is rebuilt and two frames run before the caller goes on.
            if (WeaponRegistry.Get("t6.ring") != null) return;
            WeaponDefinition ring = WeaponDefinition.FromExisting("t6.ring", "Bouncer Ring", VanillaWeapon.HalloweenInverse);
            ring.Rarity = 0;
            WeaponRegistry.Add(ring);
            World.ReloadMenu();
            EngineHost.Frames(2);
        }

        [Fact]
        public void DebugKeysGiveDropListAndSlowDown()
        {
            Controller p1 = Join(0)[0];
            // Kept so finally can write it back, since the slowdown key rewrites it.
            float step = Time.fixedDeltaTime;
            GameObject drop = null;
            try
            {
                Plugin.Give.Value = "vanilla.sniper";
                Assert.Equal("SNIPER", Held(p1));
                p1.GetComponent<Fighting>().Dissarm();
                Plugin.Give.Value = "vanilla.sniper"; // every assignment hands it again
                Assert.Equal("SNIPER", Held(p1));
                // A bare name works too: the list below prints it as vanilla.revolver, #6.
                Plugin.Give.Value = "revolver";
                Assert.Equal("REVOLVER", Held(p1));

                // Single also checks that exactly one pickup with id 6 exists, placed 3 ahead and
                // 2 up from P1's centre.
                Key(KeyCode.Backslash);
                drop = Object.FindObjectsOfType<WeaponPickUp>().Single(p => p.id == 6).gameObject;
                Vector3 front = Players.Center(p1) + Vector3.forward * 3f + Vector3.up * 2f;
                Assert.True((drop.transform.position - front).magnitude < 0.01f);

                Key(KeyCode.BackQuote);
                Assert.True(Log.Has("  REVOLVER (vanilla.revolver, #6) pistols"));
                Assert.True(Log.Has("#0 0 Pistol [pistols]: tickets 10, gun, cd 0.25, ammo 12"));
                Assert.True(Log.Has("P1 holds 6 Revolver: positionForce 1000"));
                Assert.True(Log.Has("its pickup Revolver Pickup:"));
                // The wobble report is not written at the keypress but only after time has passed,
                // and Single shows it is written once in those 3 seconds.
                Assert.False(Log.Has("Wobble"));
                EngineHost.Seconds(3f);
                Assert.Single(Log.Lines, l => l.Contains("Wobble 6 Revolver: mean"));

                // Quote toggles slowdown: 0.15 scales the 0.0166 step to about 0.00249, and a
                // second press brings back 1 and 0.0166, compared to 5 decimals.
                Key(KeyCode.Quote);
                Assert.Equal(0.15f, TimeHandler.managerTime);
                Assert.Equal(0.0166f * 0.15f, Time.fixedDeltaTime, 5);
                Key(KeyCode.Quote);
                Assert.Equal(1f, TimeHandler.managerTime);
                Assert.Equal(0.0166f, Time.fixedDeltaTime, 5);

                // Two steps forward in the debug order and one back land on the first of the two.
                Key(KeyCode.RightBracket);
                string first = Held(p1);
                Key(KeyCode.RightBracket);
                Assert.NotEqual(first, Held(p1));
                Key(KeyCode.LeftBracket);
                Assert.Equal(first, Held(p1));
            }
            finally
            {
                // Quote toggles, so it is pressed only when a failed assert left the slowdown on;
                // the saved step is then written back in any case.
                if (TimeHandler.managerTime != 1f) Key(KeyCode.Quote);
                Time.fixedDeltaTime = step;
                Plugin.Give.Value = "";
                if (drop != null) Object.DestroyImmediate(drop);
            }
        }

        [Fact]
        public void DebugOrderStartsAtGiveOrFirstAddedPairsAndWraps()
        {
            AddRing();
            Controller p1 = Join(0)[0];
            // The order's position is a private field; writing -1 into it makes the next bracket
            // press start the order over.
            FieldInfo cursor = typeof(DebugKeysRunner).GetField("cursor", BindingFlags.NonPublic | BindingFlags.Instance);
            DebugKeysRunner runner = Object.FindObjectOfType<DebugKeysRunner>();
            try
            {
                cursor.SetValue(runner, -1);
                Key(KeyCode.LeftBracket); // the first press lands on the start: the first added weapon
                Assert.Equal("Blaster", Held(p1));
                Key(KeyCode.LeftBracket); // paired by base, so right after PISTOL, the first
                Assert.Equal("PISTOL", Held(p1));
                Key(KeyCode.LeftBracket);
                Assert.NotEqual("PISTOL", Held(p1));
                Key(KeyCode.RightBracket);
                Assert.Equal("PISTOL", Held(p1));

                // Give now names the start, so after the reset the first right press lands on
                // BOUNCER instead of the first added weapon.
                Plugin.Give.Value = "vanilla.bouncer";
                cursor.SetValue(runner, -1);
                Key(KeyCode.RightBracket);
                Assert.Equal("BOUNCER", Held(p1));
                Key(KeyCode.RightBracket); // paired by first word, not by its base
                Assert.Equal("Bouncer Ring", Held(p1));
            }
            finally
            {
                Plugin.Give.Value = "";
            }
        }

        [Fact]
        public void GiveWarnsOnceAndNetworkMatchIgnoresEveryKey()
        {
            // Only controller 1 joins, so there is no player 1 and the Give below can only warn;
            // Single shows the warning is written once.
            Join(1);
            try
            {
                Plugin.Give.Value = "vanilla.sniper";
                Assert.Single(Log.Lines, l => l.Contains("Give: no weapon 'vanilla.sniper' or no player 1."));
                Controller p1 = Join(0)[0];
                Plugin.Give.Value = "no.such";
                Assert.Single(Log.Lines, l => l.Contains("Give: no weapon 'no.such'"));
                Assert.Null(Held(p1));

                MatchmakingHandler.IsNetworkMatch = true;
                // Emptied so the Empty check covers only what happens during the network match.
                Log.Clear();
                Plugin.Give.Value = "vanilla.sniper";
                // Every debug key these tests use is pressed, each followed by a frame; while the
                // match counts as networked, none may give, slow down, start training or log.
                foreach (KeyCode k in new[] { KeyCode.RightBracket, KeyCode.Backslash, KeyCode.BackQuote, KeyCode.Quote,
                    KeyCode.Minus, KeyCode.Period })
                    Key(k);
                Assert.Null(Held(p1));
                Assert.Equal(1f, TimeHandler.managerTime);
                Assert.False(Training.On);
                Assert.Empty(Log.Lines);
            }
            finally
            {
                // Reset first, so the Quote press below is handled and can undo a slowdown.
                MatchmakingHandler.IsNetworkMatch = false;
                Training.On = false;
                if (TimeHandler.managerTime != 1f) Key(KeyCode.Quote);
                Plugin.Give.Value = "";
            }
        }

        [Fact]
        public void TrainingLogsHitsLinesUpShootsAndPulls()
        {
            Controller[] p = Join(0, 1, 2);
            // Out of the menu, the line-up starts from P1, unlike the fixed menu spot checked in
            // the next test.
            GameManager.stillInMenu = false;
            try
            {
                Key(KeyCode.Minus);
                Assert.True(Training.On);
                // After Slash and 30 frames the log shows P1 taking 20 from P2, yet P1's health
                // stays 100.
                Key(KeyCode.Slash);
                EngineHost.Frames(30);
                Assert.True(Log.Has("[Training] P1 took 20 from P2 (fists/other)"));
                Assert.Equal(100f, p[0].GetComponent<HealthHandler>().health);

                // Lowered to 40 so the check after the line-up shows that it refills health.
                p[1].GetComponent<HealthHandler>().health = 40f;
                Key(KeyCode.Equals);
                // The row runs along z from P1 in steps of 3: P2 at z + 3, P3 at z + 6.
                float z = Players.Center(p[0]).z;
                Assert.Equal(z + 3f, Players.Center(p[1]).z, 3);
                Assert.Equal(z + 6f, Players.Center(p[2]).z, 3);
                Assert.Equal(100f, p[1].GetComponent<HealthHandler>().health);

                // Period pulls P2 from z + 3 to z + 1.1.
                Key(KeyCode.Period);
                Assert.Equal(z + 1.1f, Players.Center(p[1]).z, 3);
                Key(KeyCode.Minus);
                Assert.False(Training.On);
            }
            finally
            {
                Training.On = false;
            }
        }

        [Fact]
        public void TrainingLinesUpTowardRoomAndOnlyLocalHitsAreKept()
        {
            Controller[] p = Join(0, 1, 2);
            GameManager.stillInMenu = false;
            p[2].GetComponent<CharacterInformation>().isDead = true;
            // The wall's centre is 2.5 ahead of P1 on z, inside the first row step of 3.
            GameObject wall = World.AddWall(Players.Center(p[0]) + new Vector3(0f, 0f, 2.5f), new Vector3(2f, 4f, 0.5f));
            try
            {
                Key(KeyCode.Minus);
                Key(KeyCode.Equals); // a wall ahead: the row goes behind
                Assert.Equal(Players.Center(p[0]).z - 3f, Players.Center(p[1]).z, 3);
                Assert.Equal(2f, Players.Center(p[2]).z, 3); // the dead one stays
                // One target only, because the dead P3 is left out.
                Assert.True(Log.Has("[Training] Lined up 1 targets."));

                // Back in the menu, the row starts from a fixed spot at z 4 and runs backwards, so
                // P2 lands at 4 − 3 = 1.
                GameManager.stillInMenu = true;
                Key(KeyCode.Equals); // in the menu: from a fixed spot, backwards
                Assert.True((Players.Center(p[0]) - new Vector3(0f, -7.4f, 4f)).magnitude < 0.01f);
                Assert.Equal(1f, Players.Center(p[1]).z, 3);

                HealthHandler h = p[1].GetComponent<HealthHandler>();
                // P1 holds #0, so the log line names PISTOL as the source.
                p[0].GetComponent<Fighting>().PickUpWeapon(0);
                // TakeDamage still returns true, but training only logs the 150 and flags it as
                // lethal, leaving health at 100 and P2 alive.
                Assert.True(h.TakeDamage(150f, p[0], DamageType.Blunt, false, Vector3.zero, Vector3.zero));
                Assert.Equal(100f, h.health);
                Assert.False(Players.IsDead(p[1]));
                Assert.True(Log.Has("[Training] P2 took 150 from P1 (PISTOL)  << would kill"));
                // In a network match the hit lands even with training on: 100 − 30 = 70.
                MatchmakingHandler.IsNetworkMatch = true;
                h.TakeDamage(30f, p[0], DamageType.Blunt, false, Vector3.zero, Vector3.zero);
                Assert.Equal(70f, h.health);
                MatchmakingHandler.IsNetworkMatch = false;
                // With training off the hit lands too: 70 − 30 = 40.
                Key(KeyCode.Minus);
                h.TakeDamage(30f, p[0], DamageType.Blunt, false, Vector3.zero, Vector3.zero);
                Assert.Equal(40f, h.health);
            }
            finally
            {
                Training.On = false;
                Object.DestroyImmediate(wall);
            }
        }

        [Fact]
        public void DebugLogWritesEveryLineButSteamworks()
        {
            Plugin.Log.LogWarning("t6 probe line");
            Plugin.Log.LogInfo("Steamworks t6 noise");
            string[] lines;
            // FileShare.ReadWrite lets the file open while another handle may still have it open
            // for writing; without it the open can fail with a sharing error.
            using (var s = new FileStream(Path.Combine(Paths.BepInExRootPath, "WeaponFramework-debug.log"),
                FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var r = new StreamReader(s))
                lines = r.ReadToEnd().Split('\n');
            // Each line starts with two-digit hours, minutes and seconds and three-digit
            // milliseconds, then the level and source in brackets.
            Assert.Contains(lines, l => Regex.IsMatch(l, @"^\d\d:\d\d:\d\d\.\d{3} \[Warning:Weapon Framework\] t6 probe line"));
            Assert.Contains(lines, l => l.Contains("[Info:BepInEx] Loading [Test Mod 1.0.0]"));
            // Any line mentioning Steamworks is left out, including the info line written above.
            Assert.DoesNotContain(lines, l => l.Contains("Steamworks"));
        }

        [Fact]
        public void LookGuardRestoresGameWeaponOnTakeOut()
        {
            Controller p1 = Join(0)[0];
            Transform glue = p1.GetComponentInChildren<Weapons>(true).transform.GetChild(27);
            MeshRenderer mesh = glue.Find("Mesh").GetComponent<MeshRenderer>();
            Material game = mesh.sharedMaterial; // shared with the prefab
            Color colour = game.color;
            try
            {
                // Two rounds, so the Single checks below show that each change is reported once
                // and not at every take-out.
                for (int i = 0; i < 2; i++)
                {
                    Part(glue, "Sticker");
                    // The part gets a copy named Paint, and the game material itself turns
                    // magenta, so the guard has to restore both the material and its colour.
                    mesh.sharedMaterial = new Material(game) { name = "Paint" };
                    game.color = Color.magenta;
                    p1.GetComponent<Fighting>().PickUpWeapon(27);
                    EngineHost.Frame();
                    Assert.Null(glue.Find("Sticker"));
                    Assert.Same(game, mesh.sharedMaterial);
                    Assert.Equal(colour, game.color);
                    p1.GetComponent<Fighting>().Dissarm();
                }
                Assert.Single(Log.Lines, l => l.Contains("#27 (27 Glue Gun): removed foreign part 'Sticker'"));
                Assert.Single(Log.Lines, l => l.Contains("part 'Mesh' had material 'Paint"));
                Assert.Single(Log.Lines, l => l.Contains("Game material 'WeaponMaterial'") && l.Contains("colour"));
            }
            finally
            {
                // The material is shared with the prefab, so its colour is put back even when an
                // assert fails.
                game.color = colour;
            }
        }

        [Fact]
        public void LookGuardKeepsArsenalAndClaimedSlotsAndChecksPreviews()
        {
            AddRing();
            Controller p1 = Join(0)[0];
            Transform weapons = p1.GetComponentInChildren<Weapons>(true).transform;
            PauseManager pause = World.PauseMenu.GetComponent<PauseManager>();
            try
            {
                // Parts go on #13, #14, #55 (claimed by t6.ring) and #1; every one of them except
                // #1 is then picked up.
                Part(weapons.GetChild(13), "Arsenal Quiver");
                Part(weapons.GetChild(14), "Arsenal Quiver");
                Part(weapons.GetChild(55), "Gem");
                Part(weapons.GetChild(1), "Tape");
                foreach (int i in new[] { 13, 14, 55 }) p1.GetComponent<Fighting>().PickUpWeapon(i);
                pause.OpenWeaponSelect();
                EngineHost.Frame();
                Key(KeyCode.DownArrow); // RIFLES: previews AK47, the carried copy
                EngineHost.Frame();
                // Expected: #13 and #55 keep their parts, while #14 and #1 lose theirs.
                Assert.NotNull(weapons.GetChild(13).Find("Arsenal Quiver"));
                Assert.Null(weapons.GetChild(14).Find("Arsenal Quiver"));
                Assert.NotNull(weapons.GetChild(55).Find("Gem"));
                Assert.Null(weapons.GetChild(1).Find("Tape"));
            }
            finally
            {
                pause.Resume();
            }
        }

        [Fact]
        public void LookGuardSwitchesHiddenPartsOffAgain()
        {
            // The hidden lamp goes on the game's prefab for #9, so the player who joins after the
            // menu reload carries a copy with a Lamp.
            GameObject lamp = Part(WeaponStats.PrefabWeapon(9).transform, "Lamp");
            lamp.GetComponent<MeshRenderer>().enabled = false;
            try
            {
                // The game's weapons are noted once; note them again, now with the hidden lamp.
                typeof(VanillaLook).GetField("noted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                World.ReloadMenu();
                EngineHost.Frames(2);
                Controller p1 = Join(0)[0];
                MeshRenderer copy = p1.GetComponentInChildren<Weapons>(true).transform.GetChild(9).Find("Lamp").GetComponent<MeshRenderer>();
                copy.enabled = true;
                p1.GetComponent<Fighting>().PickUpWeapon(9);
                // Taking #9 out switches it off at once. Switched on again, the watcher turns it
                // off within 0.6 s, and Single shows that the report is written once.
                Assert.False(copy.enabled);
                copy.enabled = true;
                EngineHost.Seconds(0.6f); // the watcher
                Assert.False(copy.enabled);
                Assert.Single(Log.Lines, l => l.Contains("#9 (9 Fan): part 'Lamp' is hidden in the game but was switched on"));
            }
            finally
            {
                // Removed from the prefab so later tests see #9 without it.
                Object.DestroyImmediate(lamp);
            }
        }
    }
}
