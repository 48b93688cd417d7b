/*
 * Drives the weapon menu page through the pause menu with pad buttons and keys, one frame at a
 * time. Each test checks what the page prints and what it writes to the menu, ticket and config
 * files, then how the spawn bag, registry, presets and spawning follow. Each test opens the page
 * with Open and reads the screen text through the Lines, Rows and Hints helpers. In finally it
 * puts back the shared state it changed (overrides, names, stats, categories, settings, network
 * flag) before Close, because the world, registry and files carry over to the next test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using MenuOverhaul;
using TMPro;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class WeaponPageTests : GameTest
    {
        /// <summary>
        /// The fixture only goes to the base class; the world, registry and files it sets up are
        /// shared by every test here.
        /// </summary>
        public WeaponPageTests(GameFixture f) : base(f) { }

        private static PauseManager Pause => World.PauseMenu.GetComponent<PauseManager>();
        private static WeaponPage Page => WeaponPage.Instance;
        /// <summary>
        /// The whole page is one text; tests read Lines[0] as the selected item's name line and
        /// Lines[1] as its info line.
        /// </summary>
        private static string[] Lines => Page.ScreenText().Split('\n');
        /// <summary>
        /// The hint row is read as the next to last line of the screen text.
        /// </summary>
        private static string Hints => Lines[Lines.Length - 2];
        /// <summary>
        /// The tests treat state1 of the pause manager's weapon animation being false as the weapon
        /// menu being open.
        /// </summary>
        private static bool MenuOpen => !Access.WeaponAnim(Pause).state1;
        /// <summary>
        /// The handler's spawn bag holds one byte per ticket, the weapon's index repeated; Blaster
        /// with N tickets gives N entries of 65.
        /// </summary>
        private static List<byte> Bag => Access.Bag(Core.Handler);
        /// <summary>
        /// Read again on every use, so an assert sees what the page saved on the last press.
        /// </summary>
        private static string MenuFile => File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "WeaponFramework.menu.txt"));
        /// <summary>
        /// Splits the screen on the "--\n" separators: part 0 holds the categories after two header
        /// lines, part 1 the weapon list, with empty lines dropped. For "Name\nInfo\n&gt; [x]
        /// PISTOLS\n--\n" part 0 gives just "&gt; [x] PISTOLS".
        /// </summary>
        private static string[] Rows(int part) => Page.ScreenText().Split("--\n")[part].Split('\n').Skip(part == 0 ? 2 : 0).Where(l => l.Length > 0).ToArray();
        /// <summary>
        /// The i-th text under ItemValue colours row i's value; the tests compare it to white, gold
        /// and grey.
        /// </summary>
        private static Color ValueColor(int i) => Page.transform.Find("ItemValue").GetChild(i).GetComponent<TextMeshProUGUI>().color;
        /// <summary>
        /// First throws when no registered weapon has that name, so a renamed weapon fails the test
        /// here.
        /// </summary>
        private static WeaponInfo Named(string name) => WeaponRegistry.All.First(w => w.Name == name);

        private static void Open()
        {
            Pause.OpenWeaponSelect();
            // One frame lets the page build its text before anything reads it.
            EngineHost.Frame();
        }

        private static void Close()
        {
            // The network flag is cleared first, so a test that went online does not leave the
            // next test online.
            MatchmakingHandler.IsNetworkMatch = false;
            Pause.Resume();
            EngineHost.Frame();
        }

        // A pad button pressed for a frame and let go, or (pad control null) a key pressed.
        private static void Press(InputControl c, KeyCode k = KeyCode.None)
        {
            // A key is only pressed and is never released here; only a pad control is set back,
            // which the null-conditional below does.
            if (c == null) EngineHost.PressKey(k);
            else c.SetState(true);
            EngineHost.Frame();
            c?.SetState(false);
            EngineHost.Frame();
        }

        private static void ToCategory(InputDevice pad, string name)
        {
            // Steps down at most 30 times until the cursor row ends in "] " plus the name, and
            // stops without failing if it never gets there. A null pad makes pad?.DPadDown null,
            // so Press falls back to the down arrow.
            for (int i = 0; i < 30 && !Rows(0).Any(l => l.StartsWith("> ") && l.EndsWith("] " + name)); i++)
                Press(pad?.DPadDown, KeyCode.DownArrow);
        }

        [Fact]
        public void BrowseSwitchAndBackWithPad()
        {
            InputDevice pad = Join(0)[0].PlayerActions.Device;
            WeaponInfo blaster = WeaponRegistry.Get("test.blaster");
            Open();
            try
            {
                // Substring(6) cuts the six-character prefix, "> [x] " or "  [ ] ", leaving the
                // category name.
                string cats = string.Join("|", Rows(0).Select(l => l.Substring(6)));
                // Only categories that hold at least one registered weapon are listed, in registry
                // order; PARTY has none, so it must be missing.
                var shown = WeaponRegistry.Categories.Where(c => WeaponRegistry.All.Any(w => w.Category == c.Id)).Select(c => c.Name);
                Assert.Equal(string.Join("|", shown), cats);
                Assert.Contains("|GADGETS|TEST ARMS|LAVA|", cats);
                Assert.DoesNotContain("PARTY", cats);

                ToCategory(pad, "TEST ARMS");
                // The info line already describes the category under the cursor before the list is
                // entered.
                Assert.Contains("ADDED BY TEST MOD  -  ", Lines[1]);
                Press(pad.DPadRight);
                Assert.StartsWith("> [x] Blaster  <size=60%><alpha=#88>MOD</size>  ", Rows(1)[0]);
                Assert.StartsWith("Blaster  ", Lines[0]);
                Assert.StartsWith("ADDED BY TEST MOD  -  ", Lines[1]);
                // The info line also gives the share of drops and the tickets, with the default of
                // 4 in brackets.
                Assert.EndsWith("% OF DROPS  -  " + blaster.Tickets + " TICKETS (DEFAULT 4)", Lines[1]);
                Assert.StartsWith("LT PRESET: CUSTOM     A ON/OFF     < > TICKETS", Hints);

                // A on a weapon turns it off: the menu file is saved, its menu entry goes inactive
                // and all of its index 65 entries leave the bag.
                Press(pad.Action1);
                Assert.StartsWith("> [ ] Blaster", Rows(1)[0]);
                Assert.Contains("weapon test.blaster = off", MenuFile);
                Assert.False(Access.MenuWeapons(Core.Handler).First(u => u.WeaponIndex == 65).IsLocallyActive);
                Assert.DoesNotContain((byte)65, Bag);
                Press(pad.Action1);
                Assert.StartsWith("> [x] Blaster", Rows(1)[0]);
                Assert.Contains("weapon test.blaster = on", MenuFile);
                Assert.True(Access.MenuWeapons(Core.Handler).First(u => u.WeaponIndex == 65).IsLocallyActive);
                // Switched on again, the bag gets back one entry per ticket.
                Assert.Equal(blaster.Tickets, Bag.Count(b => b == 65));

                Press(pad.Action2); // B in the list: back to the categories, the menu stays open
                Assert.False(Page.InList);
                Assert.True(MenuOpen);
                // A second B, now on the categories, closes the weapon menu.
                Press(pad.Action2);
                Assert.False(MenuOpen);
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void CategoriesMoveAndSwitchFromTheKeyboard()
        {
            // The test needs every pistol on at the start, or the X toggle below would go the
            // other way.
            var pistols = WeaponRegistry.All.Where(w => w.Category == "pistols").ToList();
            Assert.All(pistols, w => Assert.True(w.Enabled));
            Open();
            try
            {
                Press(null, KeyCode.Q); // LB wraps round to the last category
                // The cursor lands on the last category row.
                Assert.Equal(Rows(0).Length - 1, Page.CursorCategory);
                // E steps forward and wraps back round to the first category, PISTOLS.
                Press(null, KeyCode.E);
                Assert.StartsWith("> [x] PISTOLS", Rows(0)[0]);

                // Return switches the whole category: the info line says SWITCHED OFF, the menu
                // file is saved and the pistol's byte 0 leaves the bag.
                Press(null, KeyCode.Return);
                Assert.StartsWith("> [ ] PISTOLS", Rows(0)[0]);
                Assert.EndsWith("  -  SWITCHED OFF", Lines[1]);
                Assert.Contains("category pistols = off", MenuFile);
                Assert.False(Access.MenuCategories(Core.Handler).First(c => c.Category == "pistols").IsActive);
                Assert.DoesNotContain((byte)0, Bag);
                Press(null, KeyCode.Return);
                Assert.True(Access.MenuCategories(Core.Handler).First(c => c.Category == "pistols").IsActive);
                Assert.Contains((byte)0, Bag);

                Press(null, KeyCode.X); // every weapon of the category off, then on again
                // Every weapon row shows as unchecked.
                Assert.All(Rows(1), r => Assert.StartsWith("  [ ] ", r));
                Assert.All(pistols, w => Assert.False(w.Enabled));
                Press(null, KeyCode.X);
                Assert.All(pistols, w => Assert.True(w.Enabled));
                Assert.Contains((byte)0, Bag);

                Press(null, KeyCode.Escape); // B on the categories closes the weapon menu
                Assert.False(MenuOpen);
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void PreviewShowsModelStatsAndRegistryChanges()
        {
            WeaponInfo blaster = WeaponRegistry.Get("test.blaster");
            Transform model = null;
            Open();
            try
            {
                // Model holds the preview copy of the selected weapon; child 0 is the one on show.
                model = Page.transform.Find("Model");
                Assert.Equal("0 Pistol(Clone)", model.GetChild(0).name); // the category's first weapon
                // The weapon's description is printed with a blank line before it.
                Assert.Contains("\n\nThe classic.\n", Page.ScreenText());
                ToCategory(null, "TEST ARMS");
                Press(null, KeyCode.RightArrow);
                Assert.Equal("65 Blaster (preview)(Clone)", model.GetChild(0).name);
                // The note is built from the previewed Weapon component, and the page must print
                // the same text right after the stat block.
                string note = WeaponStats.Note(-1, model.GetChild(0).GetComponent<Weapon>());
                Assert.Contains("AMMO<pos=44%><color=#FFFFFF>12</color>\n\n" + note + "\n", Page.ScreenText());

                // Stats are edited live: Damage is replaced, an empty ammo value hides the AMMO
                // row, "far" is printed in capitals, and the rename shows as well; one frame is
                // enough to refresh.
                blaster.Definition.Stats["Damage"] = "99";
                blaster.Definition.Stats["ammo"] = "";
                blaster.Definition.Stats["Range"] = "far";
                WeaponRegistry.SetName("test.blaster", "Zapper");
                EngineHost.Frame();
                string screen = Page.ScreenText();
                Assert.StartsWith("> [x] Zapper", Rows(1)[0]);
                Assert.Contains("DAMAGE<pos=44%><color=#FFFFFF>99</color>", screen);
                Assert.Contains("RANGE<pos=44%><color=#FFFFFF>FAR</color>\n\n" + note, screen);
                Assert.DoesNotContain("AMMO", screen);
                // Restored at once so the next steps see the plain definition; finally does it
                // again in case an assert fails before this point.
                blaster.Definition.Stats.Clear();
                WeaponRegistry.SetName("test.blaster", "Blaster");

                Join(0); // a player's copy (with the definition's ammo) comes before the preview copy
                EngineHost.Frame();
                Assert.Equal("65 Blaster(Clone)", model.GetChild(0).name);
                Assert.Contains("AMMO<pos=44%><color=#FFFFFF>7</color>", Page.ScreenText());
                // The player's copy replaces the preview copy instead of being added next to it.
                Assert.Equal(1, model.childCount);

                MatchmakingHandler.IsNetworkMatch = true;
                EngineHost.Frame();
                // Online, a modded weapon is marked as not used, and odds come from the game.
                Assert.Equal("ADDED BY TEST MOD  -  NOT USED ONLINE     ONLINE: GAME ODDS", Lines[1]);
            }
            finally
            {
                blaster.Definition.Stats.Clear();
                // The name is only set back if it is still changed.
                if (blaster.Name != "Blaster") WeaponRegistry.SetName("test.blaster", "Blaster");
                Close();
            }
        }

        [Fact]
        public void TicketsStepStoreAndResetInTheList()
        {
            WeaponInfo pistol = WeaponRegistry.Get("vanilla.pistol");
            int d = pistol.DefaultTickets;
            string file = Path.Combine(BepInEx.Paths.ConfigPath, "WeaponFramework.tickets.txt");
            // A fresh device belongs to no player, yet the page still reads its buttons.
            var pad = new InputDevice();
            // Gold marks a value that differs from the weapon's default.
            Color gold = new Color(1f, 0.84f, 0.35f);
            Open();
            try
            {
                Press(pad.DPadRight); // into PISTOLS, on PISTOL
                // Each weapon row ends in its share of drops, then "%  " and its tickets.
                Assert.EndsWith("%  " + d, Rows(1)[0]);
                Press(pad.DPadRight);
                // One step right adds a ticket; the share is printed with "0.#" in the invariant
                // culture, so 0.125 shows as "12.5".
                Assert.EndsWith("  " + (pistol.Chance * 100f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "%  " + (d + 1), Rows(1)[0]);
                Assert.Equal(gold, ValueColor(0));
                // The override is saved to the tickets file, shown in the info line and puts one
                // more pistol byte into the bag.
                Assert.Contains("vanilla.pistol = " + (d + 1), File.ReadAllText(file));
                Assert.EndsWith("  -  " + (d + 1) + " TICKETS (DEFAULT " + d + ")", Lines[1]);
                Assert.Equal(d + 1, Bag.Count(b => b == 0));

                Press(pad.DPadLeft); // back onto the default: the override goes
                Assert.EndsWith("%  " + d, Rows(1)[0]);
                Assert.Equal(Color.white, ValueColor(0));
                // Once back on the default, the pistol's line is removed from the file.
                Assert.DoesNotContain("vanilla.pistol", File.ReadAllText(file));
                // Stepping below the default is allowed and gives d - 1.
                Press(pad.DPadLeft);
                Assert.EndsWith("%  " + (d - 1), Rows(1)[0]);
                Press(pad.Action4); // Y: the default again
                Assert.EndsWith("%  " + d, Rows(1)[0]);
                // An override of -1 means none, and the bag is back to d entries.
                Assert.Equal(-1, SpawnWeights.Override(pistol));
                Assert.Equal(d, Bag.Count(b => b == 0));
                // The shares of all enabled weapons add up to 1 to four decimal places.
                Assert.Equal(1f, WeaponRegistry.All.Where(w => w.Enabled).Sum(w => w.Chance), 4);

                MatchmakingHandler.IsNetworkMatch = true;
                EngineHost.Frame();
                // Online, the info line says the game's odds are used.
                Assert.EndsWith("     ONLINE: GAME ODDS", Lines[1]);
            }
            finally
            {
                // Only an override that is still set is cleared.
                if (SpawnWeights.Override(pistol) >= 0) SpawnWeights.Set(pistol, -1);
                Close();
            }
        }

        [Fact]
        public void TicketsOfAnOffWeaponAndResetOfACategory()
        {
            WeaponInfo ak = WeaponRegistry.Get("vanilla.ak47"), old = Named("OLD MINIGUN");
            // The test needs OLD MINIGUN off at the start.
            Assert.False(old.Enabled);
            var pad = new InputDevice();
            Open();
            try
            {
                // RB moves one category on, to the one whose first row is AK47.
                Press(pad.RightBumper);
                Press(pad.DPadRight);
                Press(pad.DPadRight); // AK47 up one
                Press(pad.DPadDown);
                Press(pad.DPadDown);
                // An off weapon shows 0% but still its default tickets, with its value in grey.
                Assert.StartsWith("> [ ] OLD MINIGUN  0%  " + old.DefaultTickets, Rows(1)[2]);
                Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), ValueColor(2));
                Press(pad.DPadRight); // an off weapon steps from its default, not from 0
                Assert.Equal(old.DefaultTickets + 1, SpawnWeights.Override(old));
                // The AK47 override from before stays as it was.
                Assert.Equal(ak.DefaultTickets + 1, SpawnWeights.Override(ak));

                // B leaves the list, so Y below acts on the whole category.
                Press(pad.Action2);
                Press(pad.Action4); // Y on the category: every weapon of it back to its default
                Assert.Equal(-1, SpawnWeights.Override(old));
                Assert.Equal(-1, SpawnWeights.Override(ak));
                Assert.EndsWith("%  " + ak.DefaultTickets, Rows(1)[0]);
            }
            finally
            {
                // Clears only what is still overridden, in case an assert failed before Y.
                foreach (var w in new[] { ak, old }) if (SpawnWeights.Override(w) >= 0) SpawnWeights.Set(w, -1);
                Close();
            }
        }

        [Fact]
        public void PresetsStepWithLtAndPAndBringBackOwnChoices()
        {
            // The player's own on/off choices are saved so they can be compared at the end.
            var own = WeaponRegistry.All.Select(w => w.Enabled).ToList();
            string cfg = Path.Combine(BepInEx.Paths.ConfigPath, Plugin.Guid + ".cfg");
            var pad = new InputDevice();
            var seen = new List<string>();
            Open();
            try
            {
                Assert.Equal("CUSTOM", Plugin.Preset.Value);
                // LT and P take turns; each steps one preset on, and eight steps go through seven
                // presets and back to CUSTOM.
                for (int i = 0; i < 8; i++)
                {
                    if (i % 2 == 0) Press(pad.LeftTrigger);
                    else Press(null, KeyCode.P);
                    seen.Add(Plugin.Preset.Value);
                    Assert.StartsWith("LT PRESET: " + Plugin.Preset.Value + "     ", Hints);
                    // Each step is shown in the hints and saved to the plugin's config file.
                    Assert.Contains("Preset = " + Plugin.Preset.Value, File.ReadAllText(cfg));
                    if (i == 0) Assert.All(WeaponRegistry.All, w => Assert.True(w.Enabled));
                    // MELEE switches on the melee category plus CHAINSAW by name, and nothing
                    // else.
                    if (i == 1) Assert.Equal(WeaponRegistry.All.Where(w => w.Category == "melee" || w.Name == "CHAINSAW").Select(w => w.Id),
                        WeaponRegistry.All.Where(w => w.Enabled).Select(w => w.Id));
                }
                Assert.Equal("ALL MELEE PISTOLS SHOTGUNS SNIPERS EXPLOSIVES CRAZY CUSTOM", string.Join(" ", seen));
                // Back on CUSTOM, every weapon's own choice comes back exactly.
                Assert.Equal(own, WeaponRegistry.All.Select(w => w.Enabled).ToList());
            }
            finally
            {
                Close();
            }
        }

        [Fact]
        public void PresetsSkipEmptyOnesLeaveByHandAndStayOffline()
        {
            var own = WeaponRegistry.All.Select(w => w.Enabled).ToList();
            var shotguns = WeaponRegistry.All.Where(w => w.Category == "shotguns").ToList();
            var pad = new InputDevice();
            Open();
            try
            {
                MatchmakingHandler.IsNetworkMatch = true;
                // Online, LT changes neither the preset nor any weapon.
                Press(pad.LeftTrigger); // nothing online
                Assert.Equal("CUSTOM", Plugin.Preset.Value);
                Assert.Equal(own, WeaponRegistry.All.Select(w => w.Enabled).ToList());
                MatchmakingHandler.IsNetworkMatch = false;

                // Moving every shotgun into rifles empties SHOTGUNS, so four LT presses go ALL,
                // MELEE, PISTOLS, SNIPERS.
                foreach (var w in shotguns) WeaponRegistry.SetCategory(w.Id, "rifles");
                for (int i = 0; i < 4; i++) Press(pad.LeftTrigger);
                Assert.Equal("SNIPERS", Plugin.Preset.Value); // SHOTGUNS had no weapon left
                Press(pad.DPadRight);
                // Switching a weapon by hand moves the preset back to CUSTOM.
                Press(pad.Action1); // a weapon switched by hand: CUSTOM again
                Assert.Equal("CUSTOM", Plugin.Preset.Value);
                Assert.StartsWith("LT PRESET: CUSTOM ", Hints);
            }
            finally
            {
                // Categories, own choices and the preset are put back, and Changed lets the page
                // refresh before it is closed.
                foreach (var w in shotguns) WeaponRegistry.SetCategory(w.Id, "shotguns");
                Settings.RestoreCustom();
                Plugin.Preset.Value = "CUSTOM";
                WeaponPage.Changed();
                Close();
            }
            // Checked after the restore, outside try, so a failed restore fails the test.
            Assert.Equal(own, WeaponRegistry.All.Select(w => w.Enabled).ToList());
        }

        [Fact]
        public void SpawnFromMenuHandsTheWeaponToThePadsPlayer()
        {
            Controller[] ps = Join(0, 1);
            // The pad of the second joined player, P2.
            InputDevice pad = ps[1].PlayerActions.Device;
            bool was = Plugin.SpawnFromMenu.Value;
            Plugin.SpawnFromMenu.Value = true;
            Open();
            try
            {
                ToCategory(pad, "TEST ARMS");
                Press(pad.DPadRight);
                // RT SPAWN is only offered while SpawnFromMenu is on.
                Assert.StartsWith("LT PRESET: CUSTOM     RT SPAWN     A ON/OFF", Hints);
                // While RT is held, the menu and the pause close at once, but the weapon is only
                // given when the trigger is let go.
                pad.RightTrigger.SetState(true);
                EngineHost.Frames(10);
                Assert.False(MenuOpen);
                Assert.False(PauseManager.isPaused);
                Assert.Null(WeaponRegistry.Held(ps[1])); // not before the trigger is let go
                pad.RightTrigger.SetState(false);
                EngineHost.Frames(2);
                // Only the pad's own player gets the weapon, and the log names P2.
                Assert.Equal("test.blaster", WeaponRegistry.Held(ps[1])?.Id);
                Assert.Null(WeaponRegistry.Held(ps[0]));
                Assert.True(Log.Has("Spawn from menu: gave P2 Blaster."));
            }
            finally
            {
                pad.RightTrigger.SetState(false);
                Plugin.SpawnFromMenu.Value = was;
                Close();
            }
        }

        [Fact]
        public void SpawnFallsBackToLowestIdOrAPickupAtTheSpawnPoint()
        {
            bool was = Plugin.SpawnFromMenu.Value;
            Plugin.SpawnFromMenu.Value = true;
            var pad = new InputDevice();
            Transform[] points = GameManager.Instance.currentMapInfo.spawnPoints;
            var drops = new List<GameObject>();
            try
            {
                Controller[] ps = Join(2, 1);
                Open();
                Press(pad.DPadRight);
                // The pad belongs to no player; held, it gives the weapon to ps[1] only after
                // about a second, checked at 0.9 s and again at 1.1 s.
                pad.RightTrigger.SetState(true); // a pad no player has: the lowest id, after a second at most
                EngineHost.Seconds(0.9f);
                Assert.Null(WeaponRegistry.Held(ps[1]));
                EngineHost.Seconds(0.2f);
                Assert.Equal("vanilla.pistol", WeaponRegistry.Held(ps[1])?.Id);
                pad.RightTrigger.SetState(false);

                InputDevice p3 = ps[0].PlayerActions.Device;
                // P3 is killed and P2 disarmed, so that P2 getting nothing below can be checked.
                ps[0].GetComponent<HealthHandler>().TakeDamage(1000f, null, DamageType.Blunt, false, Vector3.zero, Vector3.zero);
                ps[1].GetComponent<Fighting>().Dissarm();
                Open();
                Press(p3.DPadRight);
                Press(p3.RightTrigger); // P3 is dead: the pickup falls above P3's spawn point, P2 gets nothing
                Assert.Null(WeaponRegistry.Held(ps[1]));
                World.RemovePlayers();
                Open();
                Press(pad.DPadRight);
                Press(pad.RightTrigger); // nobody in the game: above the first spawn point
                // One pistol pickup (id 0) must sit two units above spawn points 2 and 0 each;
                // Single fails on none or more than one, and the drops are kept for clean-up.
                foreach (int id in new[] { 2, 0 })
                    drops.Add(Object.FindObjectsOfType<WeaponPickUp>().Single(p => p.id == 0
                        && Vector3.Distance(p.transform.position, points[id].position + Vector3.up * 2f) < 0.001f).gameObject);
                Assert.True(Log.Has("Spawn from menu: PISTOL pickup at P3's spawn point."));

                // Online the hint is gone, and RT does nothing while the menu stays open.
                MatchmakingHandler.IsNetworkMatch = true; // online: no spawning
                Open();
                Press(pad.DPadRight);
                Assert.DoesNotContain("RT SPAWN", Hints);
                Press(pad.RightTrigger);
                Assert.True(MenuOpen);
            }
            finally
            {
                // The pickups made by the test are destroyed so they do not stay in the shared
                // world.
                foreach (var d in drops) Object.Destroy(d);
                Plugin.SpawnFromMenu.Value = was;
                Close();
            }
        }
    }
}
