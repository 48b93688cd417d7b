/*
 * Keeps a registry of weapon categories and weapons, and merges the game's own weapons with
 * weapons registered by mods. Game weapons are found by matching menu toggle labels to the
 * children of the player prefab's Weapons object. AddCategory, AddWeapon and the Set* overrides
 * can be called at any time: overrides are stored by id, applied at once to any entry already
 * found, and applied again on every Build. Build assigns each weapon a game index, fills byIndex
 * and writes the merged lists into the game's selection handler. RebuildBag then fills the game's
 * spawn bag. Pickups for mod weapons are copied from game pickups into an inactive holder that
 * survives scene loads, and are cached by weapon id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WeaponFramework
{
    internal static class Core
    {
        /// <summary>
        /// Category ids are compared without regard to case, so "Gadgets" and "gadgets" are the
        /// same category.
        /// </summary>
        private static readonly Dictionary<string, WeaponCategory> categories = new Dictionary<string, WeaponCategory>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Weapons registered through AddWeapon, kept across builds; Weapons below is cleared and
        /// refilled from the game menu plus these on each Build.
        /// </summary>
        private static readonly List<WeaponInfo> modded = new List<WeaponInfo>();

        internal static readonly List<WeaponInfo> Weapons = new List<WeaponInfo>();
        /// <summary>
        /// Maps a game weapon index to its entry; it stays empty until Build, so ByIndex returns
        /// null before then.
        /// </summary>
        private static WeaponInfo[] byIndex = new WeaponInfo[0];

        /// <summary>
        /// Name, category and ticket overrides use the default string comparer, so unlike
        /// categories they are matched by exact, case-sensitive id when Build reapplies them.
        /// </summary>
        private static readonly Dictionary<string, string> renames = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> moves = new Dictionary<string, string>();
        private static readonly Dictionary<string, int> tickets = new Dictionary<string, int>();

        private static WeaponSelectionHandler handler;
        private static Transform prefabWeapons;
        private static GameObject templates;
        private static GameObject basePickup;
        private static bool bagOnline;
        /// <summary>
        /// Running counter stamped on each new category; SortedCategories uses it to break ties
        /// between equal Order values.
        /// </summary>
        private static int categoriesAdded;
        private static readonly Dictionary<string, GameObject> pickups = new Dictionary<string, GameObject>();

        internal static WeaponSelectionHandler Handler
        {
            get { return handler; }
        }

        /// <summary>
        /// Runs on first use of Core, so built-in categories exist before any mod category or
        /// weapon refers to them.
        /// </summary>
        static Core() { Catalog.AddBuiltInCategories(); }

        /// <summary>
        /// A repeated id returns the category already stored and ignores the new name and order. An
        /// empty name becomes the upper-cased id, and an order of zero or less becomes 2000.
        /// </summary>
        internal static WeaponCategory AddCategory(string id, string name, int order, string description, string mod)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("A category needs an id.");
            WeaponCategory existing;
            if (categories.TryGetValue(id, out existing)) return existing;
            WeaponCategory c = new WeaponCategory(id, string.IsNullOrEmpty(name) ? id.ToUpperInvariant() : name,
                                                  order > 0 ? order : 2000, description, mod);
            c.Added = categoriesAdded++;
            categories[id] = c;
            MenuChanged();
            return c;
        }

        /// <summary>
        /// The weapon gets no game index here; Build assigns one later. Ids are compared
        /// case-insensitively, and the first registration wins. Rarity is clamped to 0..1000 to
        /// form the default ticket count, so a rarity of 5000 gives 1000.
        /// </summary>
        internal static WeaponInfo AddWeapon(WeaponDefinition d)
        {
            if (string.IsNullOrEmpty(d.Id)) throw new ArgumentException("A weapon needs an id.");
            if (string.IsNullOrEmpty(d.Name)) d.Name = d.Id.ToUpperInvariant();
            foreach (WeaponInfo w in modded)
                if (string.Equals(w.Id, d.Id, StringComparison.OrdinalIgnoreCase))
                {
                    Plugin.Log.LogWarning("Weapon id '" + d.Id + "' was added twice; the second one is ignored.");
                    return w;
                }
            // A Behaviour type that does not derive from WeaponBehaviour is dropped, and the
            // weapon is kept without one.
            if (d.Behaviour != null && !typeof(WeaponBehaviour).IsAssignableFrom(d.Behaviour))
            {
                Plugin.Log.LogError(d.Id + ": Behaviour " + d.Behaviour.Name + " isn't a WeaponBehaviour; ignored.");
                d.Behaviour = null;
            }
            WeaponInfo info = new WeaponInfo(d.Id, d.Name, d.Category, false, null, d);
            info.Description = d.Description;
            info.Mod = d.Mod;
            info.DefaultTickets = Mathf.Clamp(d.Rarity, 0, 1000);
            info.OnByDefault = d.OnByDefault;
            modded.Add(info);
            // The entry is stored but stays out of Weapons until the next Build.
            if (Built) Plugin.Log.LogWarning(d.Id + " was added after the weapon list was built; it appears after the lobby reloads.");
            return info;
        }

        /// <summary>
        /// Stored for later builds and applied at once to any entry Find returns, including a mod
        /// entry that is not built yet.
        /// </summary>
        internal static void SetName(string id, string name)
        {
            renames[id] = name;
            WeaponInfo w = Find(id);
            if (w != null) w.Name = name;
            MenuChanged();
        }

        /// <summary>
        /// A known category is resolved to its stored id spelling. An unknown one is still stored
        /// and applied at once, but Build ignores moves to categories it cannot find. The bag is
        /// rebuilt because whether a weapon spawns depends on its category being switched on.
        /// </summary>
        internal static void SetCategory(string id, string cat)
        {
            WeaponCategory c = FindCategory(cat);
            if (c != null) cat = c.Id;
            moves[id] = cat;
            WeaponInfo w = Find(id);
            if (w != null) w.Category = cat;
            MenuChanged();
            RebuildBag();
        }

        /// <summary>
        /// The value is not clamped here. The game's menu copy is clamped to 0..255 in
        /// FillGameLists, while FillBag uses the raw count, so a negative value adds no bag
        /// entries.
        /// </summary>
        internal static void SetDefaultTickets(string id, int n)
        {
            tickets[id] = n;
            WeaponInfo w = Find(id);
            if (w != null) w.DefaultTickets = n;
            MenuChanged();
            RebuildBag();
        }

        /// <summary>
        /// Built entries are searched first and then registered mod entries. A result may therefore
        /// be a mod weapon that Build skipped or has not placed yet.
        /// </summary>
        internal static WeaponInfo Find(string id)
        {
            if (id == null) return null;
            foreach (WeaponInfo w in Weapons) if (string.Equals(w.Id, id, StringComparison.OrdinalIgnoreCase)) return w;
            foreach (WeaponInfo w in modded) if (string.Equals(w.Id, id, StringComparison.OrdinalIgnoreCase)) return w;
            return null;
        }

        internal static WeaponCategory FindCategory(string id)
        {
            WeaponCategory c;
            return id != null && categories.TryGetValue(id, out c) ? c : null;
        }

        internal static WeaponInfo ByIndex(int i)
        {
            return i >= 0 && i < byIndex.Length ? byIndex[i] : null;
        }

        /// <summary>
        /// Only weapons parented under an object carrying a Weapons component count, and their
        /// sibling position is taken as the game weapon index.
        /// </summary>
        internal static WeaponInfo Of(Weapon w)
        {
            if (w == null || w.transform.parent == null || w.transform.parent.GetComponent<Weapons>() == null) return null;
            return ByIndex(w.transform.GetSiblingIndex());
        }

        internal static Weapon PrefabWeapon(int index)
        {
            Transform holder = PrefabHolder();
            return holder != null && index >= 0 && index < holder.childCount ? holder.GetChild(index).GetComponent<Weapon>() : null;
        }

        /// <summary>
        /// Cached lookup of the player prefab's Weapons child; Build clears the cache so a replaced
        /// character object is found again.
        /// </summary>
        private static Transform PrefabHolder()
        {
            if (prefabWeapons == null && LevelEditor.ResourcesManager.Instance != null && LevelEditor.ResourcesManager.Instance.CharacterObject != null)
                prefabWeapons = LevelEditor.ResourcesManager.Instance.CharacterObject.transform.Find("Weapons");
            return prefabWeapons;
        }

        /// <summary>
        /// Sorts by Order, then by registration order; for example, two categories with order 2000
        /// stay in the order they were added.
        /// </summary>
        internal static List<WeaponCategory> SortedCategories()
        {
            List<WeaponCategory> list = new List<WeaponCategory>(categories.Values);
            list.Sort(delegate(WeaponCategory a, WeaponCategory b) { return a.Order == b.Order ? a.Added.CompareTo(b.Added) : a.Order.CompareTo(b.Order); });
            return list;
        }

        /// <summary>
        /// Only built entries are returned; mod weapons waiting for the next Build are not.
        /// </summary>
        internal static List<WeaponInfo> InCategory(string id)
        {
            List<WeaponInfo> list = new List<WeaponInfo>();
            foreach (WeaponInfo w in Weapons) if (string.Equals(w.Category, id, StringComparison.OrdinalIgnoreCase)) list.Add(w);
            return list;
        }

        /// <summary>
        /// An Index of -1 marks a mod weapon that Build skipped, so such a weapon is never enabled.
        /// </summary>
        internal static bool IsEnabled(WeaponInfo w)
        {
            return w != null && w.Index >= 0 && Settings.CategoryOn(w.Category) && Settings.WeaponOn(w);
        }

        /// <summary>
        /// Disabled weapons and weapons without a pickup get nothing. Online, a weapon uses the
        /// game's own rarity, and only if AllowedOnline is set. Offline, a spawn-weight override of
        /// zero or more wins over DefaultTickets, so an override of 0 stops a weapon spawning while
        /// it stays enabled.
        /// </summary>
        internal static int TicketsFor(WeaponInfo w, bool online)
        {
            if (!IsEnabled(w) || w.Pickup == null) return 0;
            if (online) return w.AllowedOnline ? w.VanillaTickets : 0;
            int spawnWeight = SpawnWeights.Override(w);
            return spawnWeight >= 0 ? spawnWeight : w.DefaultTickets;
        }

        /// <summary>
        /// Offline share of all tickets: a weapon with 10 tickets out of 40 in total gives 0.25;
        /// with no tickets anywhere the result is 0.
        /// </summary>
        internal static float ChanceOf(WeaponInfo w)
        {
            int total = 0;
            foreach (WeaponInfo x in Weapons) total += TicketsFor(x, false);
            return total <= 0 ? 0f : (float)TicketsFor(w, false) / total;
        }

        internal static void MenuChanged()
        {
            if (WeaponPage.Instance != null) WeaponPage.Instance.MarkDirty();
        }

        internal static bool Built;
        internal static int VanillaCount;

        /// <summary>
        /// Built is false while this runs, so RebuildBag calls made by overrides during the build
        /// do nothing. Throws if the player prefab has no Weapons object.
        /// </summary>
        internal static void Build(WeaponSelectionHandler h)
        {
            Built = false;
            handler = h;
            prefabWeapons = null;

            Transform holder = PrefabHolder();
            if (holder == null) throw new Exception("the player prefab has no Weapons object");
            Access.PlayerObject.Invoke(h) = LevelEditor.ResourcesManager.Instance.CharacterObject;
            // Mod weapons that add new slots are numbered upward from this count.
            VanillaCount = holder.childCount;
            VanillaLook.Note(holder);
            Weapons.Clear();
            Settings.Load();

            // Prefab indices already placed in the menu; this stops two toggles claiming the same
            // weapon and keeps mod weapons from reusing a slot the menu already shows.
            HashSet<int> taken = new HashSet<int>();
            WeaponCategoryTAG[] tags = h.GetComponentsInChildren<WeaponCategoryTAG>(true);
            for (int t = 0; t < tags.Length; t++)
            {
                if (tags[t].name == "Special") continue;
                Transform grid = tags[t].transform.Find("Grid");
                if (grid == null) continue;
                Toggle[] toggles = grid.GetComponentsInChildren<Toggle>(true);
                foreach (Toggle toggle in toggles)
                {
                    TextMeshProUGUI label = toggle.GetComponentInChildren<TextMeshProUGUI>(true);
                    if (label == null) continue;
                    // The label is matched against prefab child names; a label with no match, or
                    // one whose index was already taken, is skipped.
                    int index = IndexOfName(holder, label.text);
                    if (index < 0 || !taken.Add(index)) continue;

                    Catalog.Entry e = Catalog.For(index, label.text, tags[t].name);
                    Weapon prefab = holder.GetChild(index).GetComponent<Weapon>();
                    WeaponInfo info = new WeaponInfo(e.Id, e.Name ?? label.text.Trim().ToUpperInvariant(),
                                                     e.Category, true, label.text, null);
                    info.Mod = "Stick Fight";
                    info.Index = index;
                    // Both counts start from the prefab's rarity; a tickets override later changes
                    // only DefaultTickets, so online play keeps the game's value.
                    info.DefaultTickets = prefab.Rarity;
                    info.VanillaTickets = prefab.Rarity;
                    info.OnByDefault = toggle.isOn;
                    info.VanillaRow = t;
                    info.Pickup = prefab.weaponDrop;
                    info.Description = e.Description;
                    Weapons.Add(info);
                    // The first game pickup that has a WeaponPickUp is kept as a fallback source
                    // for mod pickups, which are built after this loop.
                    if (basePickup == null && prefab.weaponDrop != null && prefab.weaponDrop.GetComponent<WeaponPickUp>() != null)
                        basePickup = prefab.weaponDrop;
                }
            }

            int next = VanillaCount;
            foreach (WeaponInfo info in modded)
            {
                WeaponDefinition d = info.Definition;
                // Reset on every build so that a weapon skipped below stays out of IsEnabled and
                // FillBag.
                info.Index = -1;
                int baseIndex = d.BaseIndex;
                if (baseIndex < 0 || baseIndex >= VanillaCount)
                {
                    Plugin.Log.LogError(info.Id + ": no game weapon #" + baseIndex + "; skipped.");
                    continue;
                }
                // Weapons with Existing take over a game slot that no menu toggle claimed, instead
                // of getting a new index.
                if (d.Existing.HasValue)
                {
                    if (!taken.Add(baseIndex))
                    {
                        Plugin.Log.LogError(info.Id + ": game weapon #" + baseIndex + " is already in the menu; skipped.");
                        continue;
                    }
                    info.Index = baseIndex;
                }
                else
                {
                    // Indices are sent as bytes, so new slots stop at 254; with 100 game weapons,
                    // at most 155 copies get indices 100 to 254.
                    if (next > 254)
                    {
                        Plugin.Log.LogError(info.Id + ": too many weapons (the game counts them in a byte); skipped.");
                        continue;
                    }
                    info.Index = next++;
                }
                WeaponCategory cat = FindCategory(info.Category);
                // A weapon whose category is unknown is placed in gadgets instead of being
                // dropped.
                if (cat == null)
                {
                    Plugin.Log.LogWarning(info.Id + ": no category '" + info.Category + "' (add it with WeaponRegistry.AddCategory); put in Gadgets.");
                    info.Category = "gadgets";
                }
                else info.Category = cat.Id;

                info.Pickup = PickupFor(info, holder);
                Weapons.Add(info);
            }

            // Overrides are applied after all entries exist, so overrides set before Build also
            // reach weapons found for the first time in this pass.
            foreach (WeaponInfo info in Weapons)
            {
                string s;
                if (renames.TryGetValue(info.Id, out s)) info.Name = s;
                if (moves.TryGetValue(info.Id, out s))
                {
                    WeaponCategory c = FindCategory(s);
                    if (c != null) info.Category = c.Id;
                }
                int t;
                if (tickets.TryGetValue(info.Id, out t)) info.DefaultTickets = t;
            }

            // Game slots that no menu entry claimed stay null here.
            byIndex = new WeaponInfo[Math.Max(next, VanillaCount)];
            foreach (WeaponInfo info in Weapons) byIndex[info.Index] = info;

            Settings.ImportIfNew(Weapons, VanillaCount);
            FillGameLists(h);
            Sounds.ScanPacks(Weapons);

            // Built must be true before RebuildBag, which returns early otherwise; listeners of
            // the ready event see a full list and a filled bag.
            Built = true;
            RebuildBag();
            Plugin.Log.LogInfo("Weapon list: " + Weapons.Count + " weapons (" + Weapons.FindAll(w => w.IsVanilla).Count +
                               " from the game) in " + categories.Count + " categories.");
            WeaponRegistry.RaiseReady();
        }

        /// <summary>
        /// Writes the merged list into the handler's fields. Objects are stored at their weapon
        /// index, menu entries carry byte-sized index and ticket values, only game weapons go into
        /// SelectableWeapons, and categories are numbered in sorted order.
        /// </summary>
        private static void FillGameLists(WeaponSelectionHandler h)
        {
            GameObject[] objects = new GameObject[byIndex.Length];
            List<WeaponSelectionHandler.SingleWeaponUI> menu = new List<WeaponSelectionHandler.SingleWeaponUI>();
            List<SelectableWeapon> select = new List<SelectableWeapon>();
            foreach (WeaponInfo info in Weapons)
            {
                objects[info.Index] = info.Pickup;
                WeaponSelectionHandler.SingleWeaponUI ui = new WeaponSelectionHandler.SingleWeaponUI(
                    info.Name, info.Category, (byte)info.Index, (byte)Mathf.Clamp(info.DefaultTickets, 0, 255));
                ui.IsLocallyActive = Settings.WeaponOn(info);
                menu.Add(ui);
                if (info.IsVanilla) select.Add(new SelectableWeapon(info.Index, info.MenuLabel, info.Pickup));
            }
            List<WeaponSelectionHandler.WeaponCategoryUI> cats = new List<WeaponSelectionHandler.WeaponCategoryUI>();
            byte order = 0;
            foreach (WeaponCategory c in SortedCategories())
            {
                WeaponSelectionHandler.WeaponCategoryUI ui = new WeaponSelectionHandler.WeaponCategoryUI(c.Id, order++);
                ui.IsActive = Settings.CategoryOn(c.Id);
                cats.Add(ui);
            }
            Access.WeaponObjects.Invoke(h) = objects;
            Access.MenuWeapons.Invoke(h) = menu;
            Access.MenuCategories.Invoke(h) = cats;
            Access.NumberOfWeapons.Invoke(h) = objects.Length;
            Access.NumberOfCategories.Invoke(h) = cats.Count;
            // SelectableWeapons is a static property, so it is set with a null target.
            AccessTools.Property(typeof(WeaponSelectionHandler), "SelectableWeapons").SetValue(null, select, null);
        }

        /// <summary>
        /// Refreshes only the on/off flags in the handler's existing lists from Settings, without
        /// rebuilding them; this does nothing before the first Build.
        /// </summary>
        internal static void SyncGameLists()
        {
            if (handler == null) return;
            List<WeaponSelectionHandler.SingleWeaponUI> menu = Access.MenuWeapons.Invoke(handler);
            if (menu != null) foreach (WeaponSelectionHandler.SingleWeaponUI w in menu)
            {
                WeaponInfo i = ByIndex(w.WeaponIndex);
                if (i != null) w.IsLocallyActive = Settings.WeaponOn(i);
            }
            List<WeaponSelectionHandler.WeaponCategoryUI> cats = Access.MenuCategories.Invoke(handler);
            if (cats != null) foreach (WeaponSelectionHandler.WeaponCategoryUI c in cats)
                c.IsActive = Settings.CategoryOn(c.Category);
        }

        /// <summary>
        /// Does nothing until a Build has finished. If the handler has no bag list yet, one is
        /// created and stored in it.
        /// </summary>
        internal static void RebuildBag()
        {
            if (!Built || handler == null) return;
            List<byte> bag = Access.Bag.Invoke(handler);
            if (bag == null) Access.Bag.Invoke(handler) = bag = new List<byte>();
            FillBag(bag);
        }

        /// <summary>
        /// Each weapon adds its index once per ticket, so weapon 3 with 2 tickets and weapon 7 with
        /// 1 gives [3, 3, 7]. Drawing from the bag is then weighted by count. The online state used
        /// is recorded so that BagIsStale can notice a switch.
        /// </summary>
        internal static void FillBag(List<byte> bag)
        {
            bagOnline = MatchmakingHandler.IsNetworkMatch;
            bag.Clear();
            foreach (WeaponInfo w in Weapons)
            {
                int n = TicketsFor(w, bagOnline);
                for (int i = 0; i < n; i++) bag.Add((byte)w.Index);
            }
        }

        internal static bool BagIsStale
        {
            // True when the match has switched between online and offline since the bag was last
            // filled, because online and offline counts differ.
            get { return Built && bagOnline != MatchmakingHandler.IsNetworkMatch; }
        }

        /// <summary>
        /// The holder is inactive, so pickup copies parented under it stay dormant, and
        /// DontDestroyOnLoad keeps them alive across scene loads.
        /// </summary>
        private static GameObject Templates()
        {
            if (templates == null)
            {
                templates = new GameObject("WeaponFramework Templates");
                templates.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(templates);
            }
            return templates;
        }

        private static GameObject PickupFor(WeaponInfo w, Transform holder)
        {
            GameObject cached;
            // The cache is checked against Unity's null as well, so a destroyed pickup is rebuilt.
            if (pickups.TryGetValue(w.Id, out cached) && cached != null) return cached;

            WeaponDefinition d = w.Definition;
            Weapon prefab = holder.GetChild(d.BaseIndex).GetComponent<Weapon>();
            GameObject sourceDrop = prefab != null ? prefab.weaponDrop : null;
            WeaponPickUp existing = sourceDrop != null ? sourceDrop.GetComponent<WeaponPickUp>() : null;

            // The game pickup is reused only when it already carries this weapon's index and
            // nothing about it would be changed.
            if (d.Existing.HasValue && existing != null && existing.id == w.Index &&
                !d.GiftBox && d.ConfigurePickup == null && !d.Tint.HasValue)
            {
                // Untouched vanilla weapon: use the game's own pickup.
                pickups[w.Id] = sourceDrop;
                return sourceDrop;
            }

            bool replaceModel = d.Model != null && !d.Existing.HasValue;
            // A gift box is used when asked for, or when no new model applies and the base has no
            // pickup component or carries another weapon's index.
            bool present = d.GiftBox || (!replaceModel && (existing == null || (d.Existing.HasValue && existing.id != w.Index)));
            GameObject source = existing != null ? sourceDrop : basePickup;
            if (source == null) { Plugin.Log.LogError(w.Id + ": no pickup to copy."); return null; }

            GameObject p = UnityEngine.Object.Instantiate(source, Templates().transform, false);
            p.name = "Pickup " + w.Id;
            // The copy reports this weapon's index when picked up.
            p.GetComponent<WeaponPickUp>().id = w.Index;
            if (present) MakePresent(p);
            else if (replaceModel) ModelBuilder.ApplyPickup(p, d.Model);
            // Tint is skipped for gift boxes, because their original children were replaced.
            if (d.Tint.HasValue && !present) Looks.Tint(p, d.Tint.Value, 0.75f);
            if (d.ConfigurePickup != null)
            {
                // An exception from a mod's callback is logged, and the pickup is still cached and
                // used.
                try { d.ConfigurePickup(p); }
                catch (Exception e) { Plugin.Log.LogError(w.Id + ": ConfigurePickup failed: " + e); }
            }
            pickups[w.Id] = p;
            return p;
        }

        /// <summary>
        /// Children are destroyed from last to first so that the remaining indices stay valid.
        /// Position X and rotation Y and Z are frozen, the packet graphic is added if the resource
        /// loads, and a disabled ConstantForce is added when none exists.
        /// </summary>
        private static void MakePresent(GameObject p)
        {
            for (int c = p.transform.childCount - 1; c >= 0; c--) UnityEngine.Object.DestroyImmediate(p.transform.GetChild(c).gameObject);
            ConstantForce spin = p.GetComponent<ConstantForce>();
            p.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
            GameObject packet = Resources.Load<GameObject>("PacketGFX");
            if (packet != null) UnityEngine.Object.Instantiate(packet, p.transform, false);
            if (spin == null) p.AddComponent<ConstantForce>().enabled = false;
        }

        /// <summary>
        /// Only the part of each child name from its first space on is compared after squashing. A
        /// name with no space, or one that starts with a space, never matches, and the first
        /// matching child wins.
        /// </summary>
        private static int IndexOfName(Transform holder, string label)
        {
            string wanted = Catalog.Squash(label);
            for (int c = 0; c < holder.childCount; c++)
            {
                string name = holder.GetChild(c).name;
                int space = name.IndexOf(' ');
                if (space > 0 && Catalog.Squash(name.Substring(space)) == wanted) return c;
            }
            return -1;
        }

        /// <summary>
        /// Lists only mod weapons that occupy new slots, skipping those that take over an existing
        /// game weapon.
        /// </summary>
        internal static IEnumerable<WeaponInfo> ModdedCopies()
        {
            foreach (WeaponInfo w in Weapons)
                if (!w.IsVanilla && w.Definition != null && !w.Definition.Existing.HasValue && w.Index >= VanillaCount)
                    yield return w;
        }
    }
}
