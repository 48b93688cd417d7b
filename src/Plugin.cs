/*
 * Starts the mod under BepInEx. It binds the settings that the rest of the code reads through
 * these static fields, then applies the Harmony patches in this assembly. Last, it creates a
 * hidden object that outlives scene loads and carries the debug-key component, which the menu page
 * also borrows to run its coroutines. The Give setting is wired so that each later change to it
 * hands the named weapon to player 1.
 */
using System;
using System.Linq;
using System.Reflection;

using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace WeaponFramework
{
	/// <summary>
	/// The hard dependency makes BepInEx load this plugin only after the plugin with that id, and
	/// refuse to load it without that plugin.
	/// </summary>
	[BepInPlugin(Guid, Name, Version)]
	[BepInDependency("stickfight.menuoverhaul", BepInDependency.DependencyFlags.HardDependency)]
	public class Plugin : BaseUnityPlugin
	{
		public const string Guid = "stickfight.weaponframework";
		public const string Name = "Weapon Framework";
		public const string Version = "1.0.7";

		/// <summary>
		/// Static so that patches and pages without a plugin reference can log; it is set first
		/// thing in Awake.
		/// </summary>
		internal static ManualLogSource Log;
		internal static ConfigEntry<bool> DebugKeys;
		internal static ConfigEntry<string> Give;
		internal static ConfigEntry<bool> SpawnFromMenu;
		internal static ConfigEntry<string> Preset;

		private void Awake()
		{
			Log = Logger;

			DebugKeys = Config.Bind("Debug", "DebugKeys", false,
				"For making weapons: ] / [ give player 1 the next / previous weapon in the list, \\ drops the held weapon's pickup above player 1, ` lists every weapon in the log, ' toggles slow motion, - toggles training (nobody can die from damage and every hit is logged), = lines the other players up in front of player 1, / fires a pistol bullet at player 1, . pulls the nearest target in front of player 1. Local play only.");
			Give = Config.Bind("Debug", "Give", "",
				"With DebugKeys on: set to a weapon id or name (e.g. vanilla.sniper or SNIPER) to hand it to player 1 at once. Set it again to hand it again.");
			// The handler is attached after Bind, so the value loaded from the config file at
			// startup hands out nothing; only later changes call GiveP1.
			Give.SettingChanged += (s, e) => DebugKeysRunner.GiveP1(Give.Value);
			SpawnFromMenu = Config.Bind("Debug", "SpawnFromMenu", false,
				"On the WEAPONS screen, RT closes the menu and puts the highlighted weapon straight into the hands of the player who pressed it (dead or not spawned: its pickup falls by their spawn point). Local play only.");
			Preset = Config.Bind("Menu", "Preset", "CUSTOM",
				"The weapon preset last picked on the WEAPONS screen (LT changes it): CUSTOM (your own choices), ALL, MELEE, PISTOLS, SHOTGUNS, SNIPERS, EXPLOSIVES or CRAZY. Switching weapons on or off by hand makes it CUSTOM again.");

			// Read once at startup, so switching DebugKeys on later starts no log until the next
			// launch.
			if (DebugKeys.Value) DebugLog.Start();

			// Applies every class marked [HarmonyPatch] in this assembly, the menu patches among
			// them.
			new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

			// Carries the debug keys and the coroutines started from the menu.
			var runner = new GameObject("WeaponFramework");
			// The object survives scene loads, so the debug keys and any coroutine started on it
			// keep running from map to map.
			UnityEngine.Object.DontDestroyOnLoad(runner);
			// The object is hidden from the hierarchy and is never saved with a scene.
			runner.hideFlags = HideFlags.HideAndDontSave;
			runner.AddComponent<DebugKeysRunner>();

			Log.LogInfo(Name + " " + Version + " loaded.");
		}
	}
}
