/*
 * Replaces the game's weapon rows with a two-pane page that adds a model preview and stat lines
 * for the highlighted weapon. Create hides the game's tagged rows and cursor and adds the page
 * under their parent; Remove reverses this. Refresh copies the non-empty categories and their
 * weapons from Core into two parallel lists, and each per-row override indexes those lists by the
 * same category number. Toggles go to Settings and then resync Core's lists and bag. Ticket
 * changes go to SpawnWeights. With SpawnFromMenu on, RT closes the menu and a coroutine hands over
 * the previewed weapon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using MenuOverhaul;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace WeaponFramework
{
    // The weapon menu page: the categories on one side, the weapons of the chosen category
    // on the other, with a preview of the highlighted weapon.
    internal sealed class WeaponPage : TwoPanePage
    {
        /// <summary>
        /// cats[k] and items[k] describe the same category; only Refresh changes them, and it
        /// changes both together.
        /// </summary>
        private readonly List<WeaponCategory> cats = new List<WeaponCategory>();
        private readonly List<List<WeaponInfo>> items = new List<List<WeaponInfo>>();
        /// <summary>
        /// The weapon whose model and stats are on show. previewedSet tells a deliberate null
        /// preview apart from nothing drawn yet, so an empty category still draws once.
        /// </summary>
        private WeaponInfo previewed;
        private bool previewedSet;
        /// <summary>
        /// The row index given to the last DrawExtra. A negative value means no weapon row is
        /// highlighted, which blocks RT spawning.
        /// </summary>
        private int shownItem = -1;
        /// <summary>
        /// Override finds the end of a stat line's label by searching for this exact text.
        /// </summary>
        private const string ValueStart = "<pos=44%><color=#FFFFFF>";
        private static readonly Color Gold = new Color(1f, 0.84f, 0.35f);
        /// <summary>
        /// Static, so preview copies keyed by weapon id outlive rebuilds of the page.
        /// </summary>
        private static readonly Dictionary<string, GameObject> previewCopies = new Dictionary<string, GameObject>();
        /// <summary>
        /// The holder is an ordinary scene object. When a scene change destroys it, its child
        /// copies go with it, which is why PreviewCopy clears the dictionary on making a new
        /// holder.
        /// </summary>
        private static Transform previewHolder;

        /// <summary>
        /// Set by Create and cleared by OnDestroy; the Harmony patches reach the page through it.
        /// </summary>
        internal static WeaponPage Instance;

        public static void Create(WeaponSelectionHandler handler)
        {
            // Inactive rows are included, so the rows are found even while the menu is hidden.
            var tags = handler.GetComponentsInChildren<WeaponCategoryTAG>(true);
            if (tags.Length == 0)
                throw new Exception("the game's weapon rows weren't found");
            var parent = tags[0].transform.parent;

            // Any page from an earlier Create is removed first, so repeated calls don't stack
            // pages.
            Remove(handler); // is there one to replace

            var host = new GameObject("WeaponFrameworkPage", typeof(RectTransform));
            // The page takes the layer of the game's rows, so whatever draws those rows draws the
            // page too.
            host.layer = parent.gameObject.layer;
            host.transform.SetParent(parent, false);
            var page = host.AddComponent<WeaponPage>();
            // The button may be missing, in which case Init receives null.
            var plate = parent.Find("Button");
            page.UsePreview();
            page.Init((RectTransform)host.transform,
                      plate != null ? plate.GetComponent<Button>() : null,
                      handler.transform.root.GetComponent<PauseManager>());
            // The game's rows and cursor are hidden only after Build succeeds. If Build throws,
            // they stay visible, and the Start patch's call to Remove takes away the half-made
            // page.
            page.Build();
            foreach (var tag in tags) tag.gameObject.SetActive(false);
            var cursor = parent.Find("Selector");
            if (cursor != null) cursor.gameObject.SetActive(false);
            // Instance is set only after a successful build.
            Instance = page;
        }

        public static void Remove(WeaponSelectionHandler handler)
        {
            var tags = handler.GetComponentsInChildren<WeaponCategoryTAG>(true);
            if (tags.Length == 0) return;
            var parent = tags[0].transform.parent;
            var host = parent.Find("WeaponFrameworkPage");
            if (host == null) return;
            var page = host.GetComponent<WeaponPage>();
            // The page undoes its own back handling before it is destroyed.
            if (page != null) page.RestoreBack();
            // Destroyed immediately, so a Create that follows in the same frame no longer finds
            // the old host by name.
            Object.DestroyImmediate(host.gameObject);
            foreach (var tag in tags) tag.gameObject.SetActive(true);
            var cursor = parent.Find("Selector");
            if (cursor != null) cursor.gameObject.SetActive(true);
        }

        protected override bool IsOpen
        {
            get
            {
                // Open only while the game is paused and the pause manager's weapon animator has
                // state1 false; ExtraInput sets state1 true when it closes the menu.
                if (pause == null || !PauseManager.isPaused) return false;
                var weapon = Access.WeaponAnim(pause);
                return weapon != null && !weapon.state1;
            }
        }

        protected override void Refresh()
        {
            cats.Clear();
            items.Clear();
            // Forces the next DrawExtra to redraw the preview even when the same weapon stays
            // highlighted.
            previewedSet = false;

            foreach (var c in Core.SortedCategories())
            {
                var list = Core.InCategory(c.Id);
                // Categories without weapons are left out, so the page never lists an empty
                // category.
                if (list.Count == 0) continue;
                cats.Add(c);
                items.Add(list);
            }
        }

        private WeaponInfo Item(int c, int i)
        {
            // An index out of range gives null, which callers turn into an empty cell or no
            // action.
            if (c < 0 || c >= items.Count || i < 0 || i >= items[c].Count) return null;
            return items[c][i];
        }

        // ---- the two lists ---------------------------------------------------

        protected override int CategoryCount => cats.Count;
        protected override string CategoryName(int c) => cats[c].Name;

        protected override bool CategoryOn(int c) => Settings.CategoryOn(cats[c].Id);

        protected override int ItemCount(int c) => c >= 0 && c < items.Count ? items[c].Count : 0;

        protected override bool ItemOn(int c, int i)
        {
            var w = Item(c, i);
            return w != null && Settings.WeaponOn(w);
        }

        // The chance, shown only when a spawn weight provider runs the odds
        protected override string ItemRight(int c, int i)
        {
            var w = Item(c, i);
            return w != null && SpawnWeights.HasProvider ? Percent(w.Chance) : "";
        }

        protected override string ItemName(int c, int i)
        {
            var w = Item(c, i);
            if (w == null) return "";
            // A weapon that isn't from the game gets a small, faded MOD tag after its name.
            return w.Name + (w.IsVanilla ? "" : "  <size=60%><alpha=#88>MOD</size>");
        }

        protected override void ToggleCategory(int c)
        {
            // Any change made by hand first drops the preset back to CUSTOM, so the LT label
            // doesn't name a preset that has been edited.
            Presets.ByHand();
            Settings.SetCategory(cats[c].Id, !Settings.CategoryOn(cats[c].Id));
            Changed();
        }

        protected override void ToggleItem(int c, int i)
        {
            var w = Item(c, i);
            if (w == null) return;
            Presets.ByHand();
            Settings.SetWeapon(w.Id, !Settings.WeaponOn(w));
            Changed();
        }

        protected override void SetItems(int c, bool on)
        {
            Presets.ByHand();
            // Sets each weapon of the category directly and leaves the category's own switch as it
            // is.
            foreach (var w in items[c]) Settings.SetWeapon(w.Id, on);
            Changed();
        }

        // ---- spawn weights ----------------------------------------------------

        internal static void Changed()
        {
            // The game lists are synced before the bag is rebuilt. Presets also calls this after
            // applying a preset.
            Core.SyncGameLists();
            Core.RebuildBag();
        }

        protected override bool HasValueColumn => SpawnWeights.HasProvider;

        protected override string ItemValue(int c, int i)
        {
            var w = Item(c, i);
            if (w == null) return "";
            var o = SpawnWeights.Override(w);
            // A negative override means none, so the default shows; an override of 0 shows 0.
            return (o >= 0 ? o : w.DefaultTickets).ToString();
        }

        protected override Color ItemValueColor(int c, int i, bool live)
        {
            var w = Item(c, i);
            // Gold marks a weapon with an override; otherwise the value is white while live and
            // dim when not.
            return w != null && SpawnWeights.Override(w) >= 0 ? Gold : (live ? Color.white : Dim);
        }

        protected override void StepItemValue(int c, int i, int dir)
        {
            var w = Item(c, i);
            if (w == null) return;
            var cur = Core.TicketsFor(w, false);
            // For a weapon that is switched off, or sits in a category that is switched off, the
            // step starts from its override, or from the default when there is none, instead of
            // from Core's figure.
            if (!Settings.WeaponOn(w) || !Settings.CategoryOn(w.Category))
            {
                var o = SpawnWeights.Override(w);
                cur = o >= 0 ? o : w.DefaultTickets;
            }
            var set = SpawnWeights.Step(cur, dir);
            // Step returned the same value, so nothing is written.
            if (set == cur) return;
            SpawnWeights.Set(w, set == w.DefaultTickets ? -1 : set); // back to default = no override
        }

        protected override void ResetItemValue(int c, int i)
        {
            var w = Item(c, i);
            // -1 clears the override, the same marker StepItemValue writes on reaching the
            // default.
            if (w != null) SpawnWeights.Set(w, -1);
        }

        protected override void Describe(int c, int item, out string title, out string line)
        {
            var framework = SpawnWeights.HasProvider;
            var online = MatchmakingHandler.IsNetworkMatch;

            var cat = cats[c];
            // A negative item means the category row itself is highlighted.
            if (item < 0)
            {
                title = cat.Name;
                float sum = 0f;
                int count = 0;
                // Chances are summed over every weapon in the category, on or off, while count
                // takes only the weapons switched on.
                foreach (var w in items[c]) { sum += w.Chance; if (Settings.WeaponOn(w)) count++; }
                // A switched-off category shows SWITCHED OFF first of all. Otherwise, with a
                // provider, the summed share is shown; without one, a count such as 3 OF 5 ON.
                string state = !Settings.CategoryOn(cat.Id) ? "SWITCHED OFF"
                    : framework ? Percent(sum) + " OF DROPS"
                    : count + " OF " + items[c].Count + " ON";

                // The mod note is only for a category added by another mod
                line = Join((cat.Description ?? "").ToUpperInvariant(),
                    cat.Mod != "Stick Fight" && cat.Mod != "Weapon Framework" ? "ADDED BY " + cat.Mod.ToUpperInvariant() : "",
                    state);
            }
            else
            {
                var w = items[c][item];
                title = w.Name + "  <size=70%><color=#999999>" + cat.Name + "</color></size>";

                var origin = w.IsVanilla ? "" : "ADDED BY " + w.Mod.ToUpperInvariant();

                // A weapon with Enabled false reads OFF; otherwise it shows its share with a
                // provider, or just ON without one.
                string on = !w.Enabled ? "OFF"
                          : framework ? Percent(w.Chance) + " OF DROPS"
                          : "ON"; // the game's generator has no shares to show
                if (framework) on += "  -  " + Core.TicketsFor(w, false) + " TICKETS (DEFAULT " + w.DefaultTickets + ")";
                // For a weapon not allowed online, this replaces the whole state text, ticket
                // figures included.
                if (online && !w.AllowedOnline) on = "NOT USED ONLINE";

                line = Join(origin, on);
            }
            if (online && framework) line += "     ONLINE: GAME ODDS";
        }

        /// <summary>
        /// Spawning from the menu needs both the setting on and a local match.
        /// </summary>
        private static bool CanSpawn => Plugin.SpawnFromMenu.Value && !MatchmakingHandler.IsNetworkMatch;

        protected override string Hints(bool inList)
        {
            // The preset name is read again on every call, so an LT change shows at once.
            return "LT PRESET: " + Presets.Current + "     " + BaseHints(inList);
        }

        private string BaseHints(bool inList)
        {
            bool framework = SpawnWeights.HasProvider;
            if (inList) return (CanSpawn ? "RT SPAWN     " : "") + (framework
                ? "A ON/OFF     < > TICKETS     Y DEFAULT     X ALL ON/OFF     LB/RB CATEGORY     B BACK"
                : "A ON/OFF     X ALL ON/OFF     LB/RB CATEGORY     B BACK");
            return framework
                ? "A CATEGORY ON/OFF     X ALL ON/OFF     Y DEFAULT TICKETS     > WEAPONS     LB/RB CATEGORY     B CLOSE"
                : "A CATEGORY ON/OFF     X ALL ON/OFF     > WEAPONS     LB/RB CATEGORY     B CLOSE";
        }

        // ---- spawn from the menu, for testing weapons -------------------------

        // RT on the highlighted weapon closes the menu and hands that weapon to the player
        // whose controller pressed it (or the player with the lowest id).
        protected override void ExtraInput(InputDevice d)
        {
            // The keyboard has no trigger: P stands in for LT
            if ((d != null && d.LeftTrigger.WasPressed) || (d == null && Input.GetKeyDown(KeyCode.P))) Presets.Next();

            // RT does nothing unless a weapon row is highlighted and a weapon is being previewed.
            if (!CanSpawn || shownItem < 0 || previewed == null) return;

            // The device the page passed in is checked first; if it didn't press RT, every
            // player's device is scanned, so any player's RT works.
            InputDevice pressed = d != null && d.RightTrigger.WasPressed ? d : null;
            if (pressed == null)
                foreach (var s in Players.All)
                {
                    var sd = s != null && s.PlayerActions != null ? s.PlayerActions.Device : null;
                    if (sd != null && sd.RightTrigger.WasPressed) { pressed = sd; break; }
                }
            if (pressed == null) return;
            d = pressed;

            // The player whose controller it is; failing that, the one with the lowest id
            Controller who = null;
            Controller whoFirst = null;
            foreach (var p in Players.All)
            {
                if (p == null) continue;
                // Keeps the lowest playerID as the fallback. With players 2 and 0 and no match on
                // the device, player 0 receives the weapon.
                if (whoFirst == null || p.playerID < whoFirst.playerID) whoFirst = p;
                if (p.PlayerActions != null && p.PlayerActions.Device == d) who = p;
            }
            who = who ?? whoFirst;

            var w = previewed;

            // Close the menu and resume the game
            var anim = pause != null ? Access.WeaponAnim(pause) : null;
            // Setting state1 makes IsOpen report the menu as closed, and Resume unpauses the game.
            if (anim != null) anim.state1 = true;
            if (pause != null) pause.Resume();

            // Runs on the persistent runner when it is found, because Unity stops coroutines on an
            // object that is deactivated, and the page itself is the fallback.
            var runner = Object.FindObjectOfType<DebugKeysRunner>() as MonoBehaviour;
            (runner ?? this).StartCoroutine(Hand(who, w, d));
        }

        // Waits (at most a second) for the trigger to be let go, then gives the weapon to a living
        // player or drops its pickup above their spawn point.
        private static IEnumerator Hand(Controller who, WeaponInfo w, InputDevice d)
        {
            // Uses real time, which time scale doesn't slow; the wait ends after one second even
            // if the trigger is still held.
            var until = Time.realtimeSinceStartup + 1f;
            while (d.RightTrigger.IsPressed && Time.realtimeSinceStartup < until) yield return null;

            // A weapon goes straight into the hands only of a living player, and only when the
            // weapon has a game index.
            if (who != null && !Players.IsDead(who) && w.Index >= 0)
            {
                who.GetComponent<Fighting>().PickUpWeapon(w.Index, null);
                Plugin.Log.LogInfo("Spawn from menu: gave P" + (who.playerID + 1) + " " + w.Name + ".");
                yield break;
            }

            // Dead or not spawned: the weapon's pickup falls by their spawn point
            var pickup = w.Pickup;
            // A weapon without its own pickup uses the weaponDrop of the weapon prefab at its
            // index.
            if (pickup == null && w.Index >= 0 && WeaponStats.PrefabWeapon(w.Index) != null)
                pickup = WeaponStats.PrefabWeapon(w.Index).GetComponent<Weapon>().weaponDrop;
            if (pickup == null)
            {
                Plugin.Log.LogInfo("Spawn from menu: nothing to drop for " + w.Name);
                yield break;
            }

            Vector3 at = Vector3.zero;
            var map = GameManager.Instance != null ? GameManager.Instance.currentMapInfo : null;
            int id = who != null ? who.playerID : 0;
            // The player id picks the spawn point, clamped to the map's range: id 5 on a map with
            // 4 points uses the last one, index 3.
            if (map != null && map.spawnPoints != null && map.spawnPoints.Length != 0)
                at = map.spawnPoints[Mathf.Clamp(id, 0, map.spawnPoints.Length - 1)].position;
            else if (who != null)
                at = Players.Center(who);

            // Spawned two units above the point, so the pickup falls into place.
            Object.Instantiate<GameObject>(pickup, at + Vector3.up * 2f, Quaternion.identity);
            Plugin.Log.LogInfo("Spawn from menu: " + w.Name + " pickup at P" + (id + 1) + "'s spawn point.");
        }

        protected override void DrawExtra(int c, int item)
        {
            shownItem = item;
            // With no weapon row highlighted (a negative item), the first weapon is previewed, and
            // an item past the end shows the last one. An empty category gives null.
            var w = Item(c, Mathf.Clamp(item, 0, Mathf.Max(0, ItemCount(c) - 1)));
            if (previewedSet && w == previewed) return; // same model: nothing to redraw
            previewed = w;
            previewedSet = true;

            var source = w != null ? Source(w) : null;
            ShowModel(source);

            // The weapon's measured figures, with the definition's own stats taking precedence
            var weapon = source != null ? source.GetComponent<Weapon>() : null;
            // Only game weapons pass their index to WeaponStats; others pass -1 and rely on the
            // Weapon component's figures.
            int vanilla = w != null && w.Index < Core.VanillaCount ? w.Index : -1;
            // A description in the weapon's info takes precedence over the note WeaponStats
            // generates.
            string why = w != null && !string.IsNullOrEmpty(w.Description)
                ? w.Description
                : WeaponStats.Note(vanilla, weapon);
            string stats = WeaponStats.Lines(weapon, vanilla);
            if (w != null && w.Definition != null && w.Definition.Stats != null && w.Definition.Stats.Count > 0)
                stats = Override(stats, w.Definition.Stats);
            PreviewText.text = PreviewBlock(stats, why);
        }

        // The weapon's own measured lines, with any the definition set taking precedence: a line with that name is replaced, one
        // without is appended, and an empty value takes the line away entirely
        private static string Override(string stats, Dictionary<string, string> set)
        {
            // An empty stats string gives no lines, so the definition's entries are only appended.
            var lines = new List<string>(string.IsNullOrEmpty(stats) ? new string[0] : stats.Split('\n'));
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Walks backwards, so RemoveAt doesn't shift lines that are still to be checked.
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                int at = lines[i].IndexOf(ValueStart, StringComparison.Ordinal);
                // The label is the text before the value tag; a line without the tag is its own
                // label.
                string label = at > 0 ? lines[i].Substring(0, at) : lines[i];
                string value = null;
                foreach (var kv in set)
                    if (string.Equals(kv.Key, label, StringComparison.OrdinalIgnoreCase)) { value = kv.Value; break; }
                if (value == null) continue;
                // The label is recorded as it appears in the line. Because the set ignores case,
                // the append loop still recognises the definition's key.
                used.Add(label);

                if (value.Length == 0) lines.RemoveAt(i);
                else lines[i] = label + ValueStart + value.ToUpperInvariant() + "</color>";
            }
            // Example: with lines DAMAGE and RANGE and the set {damage: "50", speed: "fast",
            // range: ""}, DAMAGE now shows 50, RANGE is removed, and SPEED FAST is appended.
            foreach (var kv in set)
                if (!used.Contains(kv.Key) && !string.IsNullOrEmpty(kv.Value))
                    lines.Add(kv.Key.ToUpperInvariant() + ValueStart + kv.Value.ToUpperInvariant() + "</color>");

            return string.Join("\n", lines.ToArray());
        }

        // The model to show for a weapon
        private static GameObject Source(WeaponInfo w)
        {
            // A player's carried copy is preferred over the prefab
            var carried = Carried(Players.All, w);
            GameObject prefab;
            // The look check runs only for game weapons, on the carried copy when one exists. A
            // failure is only logged, so the preview still shows.
            if (w.Index >= 0 && w.Index < Core.VanillaCount)
            {
                try { VanillaLook.CheckWithPrefab(carried ?? WeaponStats.PrefabWeapon(w.Index), w.Index); }
                catch (Exception e) { Plugin.Log.LogWarning("Game weapon look check failed: " + e.Message); }
            }
            if (carried != null) return carried;
            if (w.Index >= 0 && w.Index < Core.VanillaCount) return WeaponStats.PrefabWeapon(w.Index);
            // A weapon that isn't from the game and has no definition has no model to show.
            if (w.Definition == null) return null;
            // A new weapon with its own model gets a preview copy; otherwise its base prefab is shown
            if (w.Definition.Model != null && w.Definition.Existing == null)
            {
                prefab = PreviewCopy(w);
                if (prefab != null) return prefab;
            }
            // Definitions that reuse an existing model, and new models whose preview copy couldn't
            // be made, show the base prefab.
            return WeaponStats.PrefabWeapon(w.Definition.BaseIndex);
        }

        private static GameObject Carried(List<Controller> players, WeaponInfo w)
        {
            // Takes the child at the weapon's index under a player's Weapons object, from the
            // first player who has that many children.
            if (players == null || w.Index < 0) return null;
            foreach (var p in players)
            {
                var weapons = p != null ? p.GetComponentInChildren<Weapons>(true) : null;
                if (weapons != null && w.Index < weapons.transform.childCount)
                    return weapons.transform.GetChild(w.Index).gameObject;
            }
            return null;
        }

        // A copy of the base prefab with the weapon's own model applied, kept for the session
        private static GameObject PreviewCopy(WeaponInfo w)
        {
            // A cached copy destroyed along with its holder compares equal to null in Unity, so a
            // new one is made.
            if (previewCopies.TryGetValue(w.Id, out var copy) && copy != null) return copy;

            var prefab = WeaponStats.PrefabWeapon(w.Definition.BaseIndex);
            if (prefab == null) return null;

            if (previewHolder == null)
            {
                var holder = new GameObject("WeaponFrameworkPreviews"); // inactive, so the copies wait unrendered
                holder.SetActive(false);
                previewHolder = holder.transform;
                // Copies cached under the previous holder were destroyed with it, so the cache is
                // emptied.
                previewCopies.Clear();
            }

            var c = Object.Instantiate(prefab, previewHolder, false);
            // The copy's name carries the weapon's index and original name.
            c.name = w.Index + " " + w.OriginalName + " (preview)";
            // If applying the model fails, the error is logged and the copy is still cached and
            // returned, so the failure is logged once per session rather than on every highlight.
            try
            {
                ModelBuilder.ApplyHeld(c, w.Definition.Model, w.Definition.Base.ToString());
                if (w.Definition.Tint != null) Looks.Tint(c, w.Definition.Tint.Value, 0.75f);
                if (w.Definition.ConfigureModel != null) w.Definition.ConfigureModel(c);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning(w.Id + ": preview model failed: " + e.Message);
            }
            previewCopies[w.Id] = c;
            return c;
        }
        private void OnDestroy()
        {
            // Clears Instance only if it still points at this page, so destroying an old page
            // leaves a newer one registered.
            if (Instance == this) Instance = null;
        }
    }
}
