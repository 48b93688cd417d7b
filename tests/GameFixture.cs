using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;
using WeaponFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeaponFramework.Tests
{
    /// <summary>
    /// Loads the plug-in and the test mod once (Harmony patches once per process) into the
    /// stand-in game, with BepInEx's folders in a fresh temporary folder and DebugKeys switched on
    /// in the .cfg file before start, the way a user does it.
    /// </summary>
    public sealed class GameFixture
    {
        public static string Root { get; private set; }
        public static readonly LogCapture Log = new LogCapture();
        /// <summary>What was logged while loading and building, before any test ran.</summary>
        public static List<string> StartLines { get; private set; }

        public GameFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "wf-tests-" + Guid.NewGuid().ToString("N"));
            Paths.SetRoot(Root);
            File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"), "[Debug]\nDebugKeys = true\n");
            BepInEx.Logging.Logger.Listeners.Add(Log);
            Chainloader.Load(typeof(Plugin), typeof(TestMod));
            World.Build();
            EngineHost.Frames(2);
            StartLines = new List<string>(Log.Lines);
        }
    }

    [CollectionDefinition("Game")]
    public sealed class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>
    /// Every test class derives from this: a local match with no players, nothing paused, the
    /// log emptied.
    /// </summary>
    [Collection("Game")]
    public abstract class GameTest
    {
        protected GameTest(GameFixture fixture)
        {
            MatchmakingHandler.IsNetworkMatch = false;
            GameManager.inFight = false;
            GameManager.stillInMenu = true;
            TimeHandler.managerTime = 1f;
            World.RemovePlayers();
            PauseManager.isPaused = false;
            EngineHost.Frame();
            Log.Clear();
        }

        protected static LogCapture Log => GameFixture.Log;

        /// <summary>Joins players and runs the frame their Start needs.</summary>
        protected static Controller[] Join(params int[] ids)
        {
            var list = new List<Controller>();
            foreach (int id in ids) list.Add(World.Join(id));
            EngineHost.Frames(2);
            return list.ToArray();
        }
    }

    /// <summary>Keeps every log line for the assertions.</summary>
    public sealed class LogCapture : ILogListener
    {
        public readonly List<string> Lines = new List<string>();

        public void LogEvent(object sender, LogEventArgs e) { Lines.Add(e.Level + ": " + e.Data); }

        public bool Has(string part) => Lines.Exists(l => l.Contains(part));

        public void Clear() { Lines.Clear(); }

        public void Dispose() { }
    }

    /// <summary>
    /// A small mod as another plug-in: a category of its own and weapons, registered in Awake.
    /// </summary>
    [BepInPlugin("tests.testmod", "Test Mod", "1.0.0")]
    public sealed class TestMod : BaseUnityPlugin
    {
        private void Awake()
        {
            WeaponRegistry.AddCategory("testarms", "TEST ARMS", 850, "Test weapons.");
            WeaponRegistry.Add(new WeaponDefinition("test.blaster", "Blaster", VanillaWeapon.Pistol)
            {
                Category = "testarms",
                Rarity = 4,
                Ammo = 7,
                Model = new WeaponModel().Box(new Vector3(0f, 0.05f, 0.1f), new Vector3(0.1f, 0.15f, 0.4f)),
            });
            // A base outside the game's weapons is skipped at Build; an unknown category goes to
            // gadgets.
            WeaponRegistry.Add(new WeaponDefinition("test.nobase", "No Base", (VanillaWeapon)200));
            WeaponRegistry.Add(new WeaponDefinition("test.lost", "Lost", VanillaWeapon.Sword) { Category = "nowhere" });
        }
    }
}
