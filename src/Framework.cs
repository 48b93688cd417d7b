/*
 * Gives by-reference access to private fields of the game's fighting, controller, weapon-menu and
 * pause classes, and holds a catalogue of vanilla weapons. The catalogue maps a weapon index to a
 * framework id, a category and an optional description. Catalog.For tries the index table first.
 * Failing that, it derives a category from the game's sheet row through byRow, defaulting to
 * "gadgets", and builds the id from the squashed label. AddBuiltInCategories registers the twelve
 * category ids that the catalogue's entries and byRow point at. The static constructor fills both
 * tables before any Catalog member runs.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace WeaponFramework
{
    // ------------------------------------------------------------
    //  reflection, and what the game's sheet is read into
    // ------------------------------------------------------------
    internal static class Access
    {
        /// <summary>
        /// Each FieldRefAccess call resolves its field by name once, during Access's type
        /// initializer. The delegate it returns reads and writes that field by reference on
        /// whatever instance it is given.
        /// </summary>
        public static readonly AccessTools.FieldRef<Fighting, int> BulletsLeft = AccessTools.FieldRefAccess<Fighting, int>("bulletsLeft");
        public static readonly AccessTools.FieldRef<Fighting, bool> JustAttacked = AccessTools.FieldRefAccess<Fighting, bool>("mJustAttacked");
        public static readonly AccessTools.FieldRef<Fighting, BlockHandler> FightingBlock = AccessTools.FieldRefAccess<Fighting, BlockHandler>("blockHandler");

        public static readonly AccessTools.FieldRef<Controller, CharacterActions> Actions = AccessTools.FieldRefAccess<Controller, CharacterActions>("mPlayerActions");
        public static readonly AccessTools.FieldRef<Controller, bool> HasControl = AccessTools.FieldRefAccess<Controller, bool>("mHasControl");
        public static readonly AccessTools.FieldRef<Controller, CharacterInformation> Info = AccessTools.FieldRefAccess<Controller, CharacterInformation>("info");
        public static readonly AccessTools.FieldRef<Controller, Fighting> ControllerFighting = AccessTools.FieldRefAccess<Controller, Fighting>("fighting");

        /// <summary>
        /// The game's list is handed out as is, so adding to or removing from it through Bag
        /// changes the handler's own state.
        /// </summary>
        public static readonly AccessTools.FieldRef<WeaponSelectionHandler, List<byte>> Bag = AccessTools.FieldRefAccess<WeaponSelectionHandler, List<byte>>("m_WeaponRaritiesArray");
        public static readonly AccessTools.FieldRef<WeaponSelectionHandler, GameObject[]> WeaponObjects = AccessTools.FieldRefAccess<WeaponSelectionHandler, GameObject[]>("m_WeaponObjects");
        public static readonly AccessTools.FieldRef<WeaponSelectionHandler, GameObject> PlayerObject = AccessTools.FieldRefAccess<WeaponSelectionHandler, GameObject>("m_PlayerObject");
        public static readonly AccessTools.FieldRef<WeaponSelectionHandler, List<WeaponSelectionHandler.SingleWeaponUI>> MenuWeapons = AccessTools.FieldRefAccess<WeaponSelectionHandler, List<WeaponSelectionHandler.SingleWeaponUI>>("m_Weapons");
        public static readonly AccessTools.FieldRef<WeaponSelectionHandler, List<WeaponSelectionHandler.WeaponCategoryUI>> MenuCategories = AccessTools.FieldRefAccess<WeaponSelectionHandler, List<WeaponSelectionHandler.WeaponCategoryUI>>("m_Categories");
        public static readonly AccessTools.FieldRef<WeaponSelectionHandler, int> NumberOfWeapons = AccessTools.FieldRefAccess<WeaponSelectionHandler, int>("m_NumberOfWeapons");
        public static readonly AccessTools.FieldRef<WeaponSelectionHandler, int> NumberOfCategories = AccessTools.FieldRefAccess<WeaponSelectionHandler, int>("m_NumberOfCategories");


        /// <summary>
        /// Every other accessor targets fighting, controller or menu state; this one reaches an
        /// animation held by the pause screen.
        /// </summary>
        public static readonly AccessTools.FieldRef<PauseManager, CodeStateAnimation> WeaponAnim = AccessTools.FieldRefAccess<PauseManager, CodeStateAnimation>("weaponAnim");
    }

    // ------------------------------------------------------------
    //  the catalogue of the vanilla weapons
    //  one entry per weapon, under its category, with a description
    // ------------------------------------------------------------
    internal static class Catalog
    {
        /// <summary>
        /// Name and Description may be null. Only the four snake entries set a Name, and an Entry
        /// built by the fallback in For leaves both null.
        /// </summary>
        internal struct Entry { public string Id, Name, Category, Description;
            public Entry(string id, string name, string category, string description = null)
            { Id = id; Name = name; Category = category; Description = description; } }

        /// <summary>
        /// byIndex is keyed by the game's weapon index. byRow maps a lower-cased sheet row name to
        /// a category id.
        /// </summary>
        static readonly Dictionary<int, Entry> byIndex;
        static readonly Dictionary<string, string> byRow;

        /// <summary>
        /// The index wins over everything else: For(0, anything, anything) returns the pistol entry
        /// and ignores label and row. With an unlisted index, label " Big Gun " and row "Other",
        /// the row lowers to "other", byRow gives "control", and the id becomes "vanilla.biggun". A
        /// null or unlisted row falls to "gadgets".
        /// </summary>
        public static Entry For(int index, string label, string row)
        {
            Entry e;
            if (byIndex.TryGetValue(index, out e)) return e;
            string cat;
            if (row == null || !byRow.TryGetValue(row.ToLowerInvariant(), out cat)) cat = "gadgets";
            return new Entry("vanilla." + Squash(label), null, cat);
        }

        /// <summary>
        /// Every built-in category is owned by the same mod name. Their orders step by 100, which
        /// leaves room for another category's order between any two neighbours. These ids must
        /// match the category strings used in byIndex, byRow and For's "gadgets" fallback.
        /// </summary>
        public static void AddBuiltInCategories()
        {
            Core.AddCategory("pistols", "PISTOLS", 100, "Sidearms. Quick, light and common.", "Stick Fight");
            Core.AddCategory("rifles", "RIFLES", 200, "Long guns and precision.", "Stick Fight");
            Core.AddCategory("shotguns", "SHOTGUNS", 300, "Close range, big push.", "Stick Fight");
            Core.AddCategory("heavy", "HEAVY", 400, "Sustained fire and beams.", "Stick Fight");
            Core.AddCategory("explosives", "EXPLOSIVES", 500, "Area damage.", "Stick Fight");
            Core.AddCategory("melee", "MELEE", 600, "Blades and close fights.", "Stick Fight");
            Core.AddCategory("control", "CONTROL", 700, "Freeze, stick, pull and push.", "Stick Fight");
            Core.AddCategory("gadgets", "GADGETS", 800, "Mobility, traps and tools.", "Stick Fight");
            Core.AddCategory("party", "PARTY", 900, "Silly ones.", "Stick Fight");
            Core.AddCategory("lava", "LAVA", 1000, "The lava set.", "Stick Fight");
            Core.AddCategory("snake", "SNAKE", 1100, "The snake set.", "Stick Fight");
            Core.AddCategory("godlike", "GODLIKE", 1200, "Overpowered. One press turns them all off.", "Stick Fight");
        }

        /// <summary>
        /// Squash removes ordinary spaces only, then lower-cases: " Sawed Off " becomes "sawedoff".
        /// Tabs and other whitespace inside the string are kept, and null gives an empty string
        /// instead of throwing.
        /// </summary>
        public static string Squash(string s) { return s == null ? "" : s.Trim().Replace(" ", string.Empty).ToLowerInvariant(); }

        /// <summary>
        /// Because the tables are filled here, For can be called without any setup step.
        /// AddBuiltInCategories still has to be called separately for the category ids to exist in
        /// Core.
        /// </summary>
        static Catalog()
        {
            // Row names map to themselves except "other", which lands in "control". "shotguns" and
            // "heavy" entries can therefore come only from byIndex.
            byRow = new Dictionary<string, string>() {
                {"pistols", "pistols"}, {"rifles", "rifles"}, {"explosives", "explosives"},
                {"snake", "snake"}, {"lava", "lava"}, {"melee", "melee"}, {"other", "control"} };
            // Entries without a Description pass null to the optional parameter. The category of
            // each entry has to be one of the ids registered in AddBuiltInCategories.
            byIndex = new Dictionary<int, Entry>() {
                {0,  new Entry("vanilla.pistol",          null,            "pistols",    "The classic.")},
                {6,  new Entry("vanilla.revolver",        null,            "pistols",    "Six heavy rounds.")},
                {61, new Entry("vanilla.deagle",          null,            "pistols",    "Hits hard, kicks hard.")},
                {16, new Entry("vanilla.uzi",             null,            "pistols",    "Full auto.")},
                {31, new Entry("vanilla.godpistol",       null,            "godlike",    "Never runs out. Shots burst.")},
                {1,  new Entry("vanilla.ak47",            null,            "rifles",     "Full auto.")},
                {60, new Entry("vanilla.m16",             null,            "rifles",     "Three-round bursts.")},
                {32, new Entry("vanilla.m1",              null,            "rifles",     "Fast semi-auto.")},
                {5,  new Entry("vanilla.sniper",          null,            "rifles",     "Laser sight. Headshots kill.")},
                {62, new Entry("vanilla.sawedoff",        null,            "shotguns",   "Brutal up close.")},
                {10, new Entry("vanilla.militaryshotgun", null,            "shotguns",   "Full-auto shotgun.")},
                {20, new Entry("vanilla.bouncer",         null,            "rifles",     "Bullets bounce off walls.")},
                {3,  new Entry("vanilla.grenadelauncher", null,            "explosives", "Bounces, then blows up.")},
                {12, new Entry("vanilla.thruster",        null,            "explosives", "Sticks a rocket onto whatever it hits.")},
                {22, new Entry("vanilla.rpg",             null,            "explosives", "Rockets blow up on impact.")},
                {24, new Entry("vanilla.snakegun",        "SNAKE GUN",      "snake")},
                {37, new Entry("vanilla.snakeshotgun",    "SNAKE SHOTGUN",  "snake")},
                {25, new Entry("vanilla.snakegrenade",    "SNAKE GRENADE",  "snake")},
                {26, new Entry("vanilla.snakelauncher",   "SNAKE LAUNCHER", "snake")},
                {33, new Entry("vanilla.snakeminigun",    null,            "snake")},
                {64, new Entry("vanilla.flyingsnake",     null,            "snake")},
                {38, new Entry("vanilla.spikeball",       null,            "lava",       "Bursts into spikes.")},
                {39, new Entry("vanilla.beam",            null,            "lava",       "A lava laser.")},
                {35, new Entry("vanilla.stream",          null,            "lava",       "Lava for as long as you hold it.")},
                {36, new Entry("vanilla.spray",           null,            "lava",       "Sprays lava.")},
                {40, new Entry("vanilla.spikegun",        null,            "lava",       "Spikes burst into needles.")},
                {2,  new Entry("vanilla.sword",           null,            "melee",      "It's a sword.")},
                {4,  new Entry("vanilla.blinkdagger",     null,            "melee",      "Every swing blinks you forward.")},
                {63, new Entry("vanilla.spear",           null,            "melee",      "Long reach.")},
                {21, new Entry("vanilla.timebubble",      null,            "control",    "A stasis field that bursts, hurting anyone caught.")},
                {14, new Entry("vanilla.laser",           null,            "heavy",      "Rapid laser bolts.")},
                {7,  new Entry("vanilla.icegun",          null,            "control",    "Slows down whatever it hits.")},
                {41, new Entry("vanilla.blackhole",       null,            "control",    "Pulls everyone in.")},
                {27, new Entry("vanilla.gluegun",         null,            "control",    "Players stick to whatever they touch.")},
                {19, new Entry("vanilla.minigun",         null,            "heavy",      "Slows you down and pushes you back.")},
                {23, new Entry("vanilla.flamethrower",    null,            "heavy",      "Sets things on fire.")},
            };
        }
    }
}
