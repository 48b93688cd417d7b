using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using WeaponFramework;

namespace Example
{
    /// <summary>
    /// The host's part: loads Weapon Framework and the example mod into the stand-in game, builds
    /// the world, joins two players, opens the WEAPONS screen, fires the mod's weapon and prints
    /// what happened. The log prints as it goes.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Paths.SetRoot(Path.Combine(Path.GetTempPath(), "weaponframework-example-" + Guid.NewGuid().ToString("N")));
            Chainloader.Load(typeof(Plugin), typeof(ExampleMod));

            World.Build();
            EngineHost.Frames(2); // the menu's Start builds the weapon list
            Controller p1 = World.Join(0);
            Controller p2 = World.Join(1);
            EngineHost.Frames(2);

            // The WEAPONS screen, as the game opens it.
            World.PauseMenu.GetComponent<PauseManager>().OpenWeaponSelect();
            EngineHost.Frame();
            Console.WriteLine("---- WEAPONS screen ----");
            foreach (TextMeshProUGUI t in World.PauseMenu.GetComponentsInChildren<TextMeshProUGUI>())
                if (t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)) Console.WriteLine(t.text);
            Console.WriteLine("------------------------");
            World.PauseMenu.GetComponent<PauseManager>().Resume();
            EngineHost.Frame();

            // Player 1 takes the mod's weapon and fires it at player 2.
            GameManager.inFight = true;
            GameManager.stillInMenu = false;
            WeaponInfo spark = WeaponRegistry.Get("spark.pistol");
            p1.GetComponent<Fighting>().PickUpWeapon(spark.Index);
            EngineHost.Seconds(0.5f); // the weapon's cooldown runs from the pick-up
            CharacterActions actions = p1.PlayerActions;
            actions.PunchOrFire.SetState(true);
            EngineHost.Frames(2);
            actions.PunchOrFire.SetState(false);
            EngineHost.Seconds(1f);
            Console.WriteLine("P1 holds " + WeaponRegistry.Held(p1) + "; P2 health " + p2.GetComponent<HealthHandler>().health);
        }
    }
}
