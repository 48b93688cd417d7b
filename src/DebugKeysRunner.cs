using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace WeaponFramework
{
    /// <summary>
    /// Debug-only helper that lives beside the game: it ticks wobbles every fixed frame and, while
    /// debug keys are on and the match is not networked, maps keys to listing, training, slow
    /// motion and giving or dropping weapons for player 1.
    /// </summary>
    internal sealed class DebugKeysRunner : MonoBehaviour
    {
        private bool slow;

        // Weapons to cycle: the vanilla game first, then each new weapon right
        // after the vanilla loadout it is patched over, so the two can be told
        // apart in a comparison. A weapon gets matched to its vanilla partner
        // by name ("Shotgun LURCH" goes with "Shotgun"), then by the loadout
        // slot it was derived from.
        private static List<WeaponInfo> DebugOrder()
        {
            Dictionary<WeaponInfo, WeaponInfo> partner = new Dictionary<WeaponInfo, WeaponInfo>();
            foreach (WeaponInfo w in Core.Weapons)
            {
                // Only added weapons with a definition get a partner; vanilla ones and bare
                // entries are placed later in their own list order.
                if (w.IsVanilla || w.Definition == null) continue;
                WeaponInfo match = null;
                string head = FirstWord(w.Name);
                foreach (WeaponInfo v in Core.Weapons)
                {
                    // Heads of one or two letters are too generic to pair on, so those fall
                    // through to the base loadout slot.
                    if (v.IsVanilla && head.Length > 2 && FirstWord(v.Name) == head) { match = v; break; }
                }
                if (match == null)
                {
                    foreach (WeaponInfo v in Core.Weapons)
                    {
                        if (v.IsVanilla && v.Index == w.Definition.BaseIndex) { match = v; break; }
                    }
                }
                if (match != null) partner[w] = match;
            }

            List<WeaponInfo> order = new List<WeaponInfo>();
            HashSet<WeaponInfo> placed = new HashSet<WeaponInfo>();
            foreach (WeaponInfo vanilla in Core.Weapons)
            {
                if (!vanilla.IsVanilla) continue;
                order.Add(vanilla);
                placed.Add(vanilla);
                // A weapon already placed under an earlier vanilla entry is not repeated; the
                // HashSet add is the guard.
                foreach (KeyValuePair<WeaponInfo, WeaponInfo> p in partner)
                {
                    if (p.Value == vanilla && placed.Add(p.Key)) order.Add(p.Key);
                }
            }
            // Anything left over, such as added weapons with no partner, is appended at the end so
            // every weapon stays reachable.
            foreach (WeaponInfo w in Core.Weapons)
            {
                if (placed.Add(w)) order.Add(w);
            }
            return order;
        }

        private static string FirstWord(string name)
        {
            // Null names become empty, and case is folded so "shotgun lurch" and "Shotgun" share
            // the head "SHOTGUN".
            name = (name ?? "").Trim().ToUpperInvariant();
            int space = name.IndexOf(' ');
            return space < 0 ? name : name.Substring(0, space);
        }

        private int cursor = -1;

        // Gives a weapon to P1. 'what' is the weapon id or its name.
        internal static void GiveP1(string what)
        {
            if (!Plugin.DebugKeys.Value || !Core.Built || MatchmakingHandler.IsNetworkMatch
                || string.IsNullOrEmpty(what)) return;
            WeaponInfo wanted = Core.Find(what.Trim());
            if (wanted == null)
            {
                // The last weapon whose name matches wins if several share it.
                foreach (WeaponInfo w in Core.Weapons)
                    if (string.Equals(w.Name, what.Trim(), System.StringComparison.OrdinalIgnoreCase)) wanted = w;
            }
            Controller human = null;
            // Player 1 is the controller with playerID 0; if several report it, the last one found
            // is used.
            foreach (Controller c in Players.All)
                if (c.playerID == 0) human = c;
            if (wanted == null || human == null)
            {
                Plugin.Log.LogWarning("Give: no weapon '" + what + "' or no player 1.");
                return;
            }
            human.GetComponent<Fighting>().PickUpWeapon(wanted.Index);
            Plugin.Log.LogInfo("Gave P1 " + wanted);
        }

        // Visual wobbles are advanced once per fixed frame.
        private void FixedUpdate()
        {
            Wobble.Tick();
        }

        private void Update()
        {
            if (Plugin.DebugKeys == null || !Plugin.DebugKeys.Value) return;
            if (!Core.Built || MatchmakingHandler.IsNetworkMatch) return;
            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                foreach (WeaponInfo listed in Core.Weapons)
                    Plugin.Log.LogInfo("  " + listed + " " + listed.Category + (listed.Enabled ? "" : " (off)"));
                StatsDump.Run();
            }
            if (Input.GetKeyDown(KeyCode.Minus))
            {
                Training.On = !Training.On;
                Plugin.Log.LogInfo("[Training] " + (Training.On
                    ? "on: nobody can die from damage, hits are logged" : "off"));
            }
            if (Input.GetKeyDown(KeyCode.Equals)) Training.LineUp();
            if (Input.GetKeyDown(KeyCode.Slash)) Training.ShootAtP1();
            if (Input.GetKeyDown(KeyCode.Period)) Training.PullNearest();
            // The fixed timestep has to be dragged down with it, or the physics
            // engine runs the normal number of steps per real second and the
            // world still moves at full speed.
            if (Input.GetKeyDown(KeyCode.Quote))
            {
                slow = !slow;
                TimeHandler.managerTime = slow ? 0.15f : 1f;
                // 0.0166 s is about one 60 Hz step; at 0.15 it becomes about 0.0025 s, so physics
                // keeps pace with the slowed clock.
                Time.fixedDeltaTime = slow ? 0.0166f * 0.15f : 0.0166f;
                Plugin.Log.LogInfo("Slow motion " + (slow ? "on" : "off"));
            }

            int dir = Input.GetKeyDown(KeyCode.RightBracket) ? 1
                : (Input.GetKeyDown(KeyCode.LeftBracket) ? -1 : 0);
            bool drop = Input.GetKeyDown(KeyCode.Backslash);
            // Neither cycling nor dropping was pressed, so player lookup is skipped.
            if (dir == 0 && !drop) return;

            Controller human = null;
            foreach (Controller c in Players.All)
                if (c.playerID == 0) human = c;
            if (human == null || Core.Weapons.Count == 0) return;
            Fighting fighting = human.GetComponent<Fighting>();

            if (drop)
            {
                // Drops back the pickup the player is actually holding, so the
                // shape can be checked from the ground as well as in hand.
                WeaponInfo held = Core.Of(fighting.weapon);
                // Held weapons with no pickup prefab cannot be dropped.
                if (held == null || held.Pickup == null) return;
                Object.Instantiate(held.Pickup,
                    Players.Center(human) + Players.Aim(human) * 3f + Vector3.up * 2f,
                    Quaternion.identity);
                Plugin.Log.LogInfo("Dropped a " + held.Name + " pickup.");
                return;
            }

            List<WeaponInfo> order = DebugOrder();
            // The cursor starts at -1, so the first press picks a start: the configured give
            // entry, else the first added weapon, else the first weapon.
            if (cursor < 0)
            {
                string give = Plugin.Give != null ? Plugin.Give.Value.Trim() : "";
                cursor = give.Length > 0
                    ? order.FindIndex(x => x.Id == give
                        || string.Equals(x.Name, give, System.StringComparison.OrdinalIgnoreCase))
                    : -1;
                if (cursor < 0) cursor = order.FindIndex(x => !x.IsVanilla);
                if (cursor < 0) cursor = 0;
                cursor -= dir; // the first press lands on 'cursor', not one past it
            }
            // Adding Count keeps the sum non-negative before the modulo, so stepping back from 0
            // wraps to the last weapon (0 - 1 + 10 = 9 with ten weapons).
            cursor = (cursor + dir + order.Count) % order.Count;
            WeaponInfo w = order[cursor];
            fighting.PickUpWeapon(w.Index);
            Plugin.Log.LogInfo("Gave P1 " + w);
        }
    }
}
