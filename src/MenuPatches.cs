using System;
using HarmonyLib;

namespace WeaponFramework
{
    [HarmonyPatch]
    internal static class MenuPatches
    {
        // The framework's weapon list and page stand in for the game's own menu setup; when the
        // list can't be built, the game's own menu runs as before
        [HarmonyPrefix]
        [HarmonyPatch(typeof(WeaponSelectionHandler), "Start")]
        private static bool BeforeStart(WeaponSelectionHandler __instance)
        {
            // A failed build leaves the framework switched off and falls back to the game's own
            // Start, so the game's menu and rarity array are still set up.
            try
            {
                Core.Build(__instance);
            }
            catch (Exception e)
            {
                Core.Built = false;
                Plugin.Log.LogError("Couldn't build the weapon list; the game's own weapon menu is used instead. " + e);
                return true;
            }
            // The list is built by now, so a failed page returns false anyway: spawning follows
            // the framework's saved choices without its page, and Remove brings back the game's
            // rows.
            try
            {
                WeaponPage.Create(__instance);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Couldn't build the weapon page (weapons still spawn as saved): " + e);
                WeaponPage.Remove(__instance);
            }
            return false;
        }

        // The framework's bag replaces the game's rarity array
        [HarmonyPrefix]
        [HarmonyPatch(typeof(WeaponSelectionHandler), "GenerateWeaponRarityArray")]
        private static bool BeforeGenerate(WeaponSelectionHandler __instance)
        {
            // Only the handler Core was built from is taken over; any other instance, or a failed
            // build, keeps the game's generator.
            if (!Core.Built || Core.Handler != __instance) return true;
            Core.RebuildBag();
            return false;
        }

        // A draw from a bag that is out of date refills it first
        [HarmonyPrefix]
        [HarmonyPatch(typeof(WeaponSelectionHandler), "GetRandomWeaponIndex")]
        private static void BeforeDraw(WeaponSelectionHandler __instance)
        {
            if (Core.Handler == __instance && Core.BagIsStale) Core.RebuildBag();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(PauseManager), "OpenWeaponSelect")]
        private static void AfterOpen()
        {
            if (WeaponPage.Instance != null) WeaponPage.Instance.Opened();
        }

        // Backing out of a weapon list returns to the categories instead of closing the menu
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PauseManager), "CloseWeaponSelect")]
        private static bool BeforeClose()
        {
            // Returning false skips the game's close; the menu only closes when the page is absent
            // or already showing the categories.
            return WeaponPage.Instance == null || !WeaponPage.Instance.BackToCategories();
        }
    }
}
