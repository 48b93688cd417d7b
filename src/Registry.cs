/*
 * Forms the public face of the weapon framework. Mods add categories and weapon definitions, look
 * up the resulting WeaponInfo records, and rename, move, re-weight or toggle weapons, while the
 * work itself is done by Core, Settings and SpawnWeights. Registration calls stamp each entry with
 * the calling mod's name, found by ModOf from the calling assembly. WeaponDefinition and
 * WeaponModel are the mutable inputs a mod fills in, and WeaponModel collects primitive parts
 * through chained calls. WeaponCategory and WeaponInfo are the records handed back; their setters
 * are internal, so outside code changes them only through WeaponRegistry. Ready and PlayerArmed
 * are raised through internal methods that run each subscriber in isolation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace WeaponFramework
{
    // ------------------------------------------------------------
    //  public API
    // ------------------------------------------------------------
    public static class WeaponRegistry
    {
        /// <summary>
        /// Raised through RaiseReady. Code that subscribes after that point can check IsReady,
        /// which reads Core.Built.
        /// </summary>
        public static event Action Ready;

        public static event Action<Controller> PlayerArmed;

        public static bool IsReady => Core.Built;

        /// <summary>
        /// GetCallingAssembly reports the assembly of the method that called this one. Blocking
        /// inlining keeps that from being the mod's caller one frame further up, which would
        /// attribute the category to the wrong mod.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WeaponCategory AddCategory(string id, string name, int order = 0, string description = null)
        {
            return Core.AddCategory(id, name, order, description, ModOf(Assembly.GetCallingAssembly()));
        }

        /// <summary>
        /// The definition object itself is changed: Mod is filled in only when empty, so a mod that
        /// sets Mod keeps its own value. A null definition throws before anything is registered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WeaponInfo Add(WeaponDefinition definition)
        {
            if (definition == null) throw new ArgumentNullException(nameof(definition));
            if (string.IsNullOrEmpty(definition.Mod)) definition.Mod = ModOf(Assembly.GetCallingAssembly());
            return Core.AddWeapon(definition);
        }

        /// <summary>
        /// AsReadOnly wraps Core's list without copying it, so weapons added later appear in a list
        /// obtained earlier. Writes through the wrapper throw.
        /// </summary>
        public static IList<WeaponInfo> All => Core.Weapons.AsReadOnly();
        public static IList<WeaponCategory> Categories => Core.SortedCategories().AsReadOnly();

        public static WeaponInfo Get(string id) => Core.Find(id);
        public static WeaponCategory GetCategory(string id) => Core.FindCategory(id);
        public static WeaponInfo GetByIndex(int index) => Core.ByIndex(index);
        public static WeaponInfo Of(Weapon weapon) => Core.Of(weapon);

        /// <summary>The weapon a player is holding right now, whatever its kind (vanilla or custom).</summary>
        public static WeaponInfo Held(Controller player)
        {
            // A null player, or a player without a Fighting component, yields null instead of an
            // exception.
            if (player == null) return null;
            Fighting f = player.GetComponent<Fighting>();
            return f == null ? null : Core.Of(f.weapon);
        }

        // ---- renaming ------------------------------------------------

        public static void SetName(string id, string name)
        {
            // A null or empty id or name makes the call do nothing, with no error reported.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name)) return;
            Core.SetName(id, name);
        }

        /// <summary>Rename a whole category.</summary>
        public static void SetCategoryName(string id, string name)
        {
            // The category object is renamed in place. MenuChanged is called afterwards so the
            // menu picks up the new name, and an unknown id or an empty name leaves everything
            // unchanged.
            WeaponCategory c = Core.FindCategory(id);
            if (c == null || string.IsNullOrEmpty(name)) return;
            c.Name = name;
            Core.MenuChanged();
        }

        /// <summary>Move a weapon into another category.</summary>
        public static void SetCategory(string id, string category)
        {
            // The target category must already exist; if it does not, the weapon stays where it
            // is. Whether the weapon id exists is left to Core.SetCategory.
            if (string.IsNullOrEmpty(id) || Core.FindCategory(category) == null) return;
            Core.SetCategory(id, category);
        }

        public static void SetDefaultTickets(string id, int tickets)
        {
            // Negative counts are ignored and large ones are capped: 5000 is stored as 1000, while
            // 0 is accepted.
            if (string.IsNullOrEmpty(id) || tickets < 0) return;
            Core.SetDefaultTickets(id, Math.Min(tickets, 1000));
        }

        public static bool IsEnabled(string id)
        {
            // An unknown id reads as disabled instead of throwing.
            WeaponInfo w = Core.Find(id);
            return w != null && Core.IsEnabled(w);
        }

        public static void SetEnabled(string id, bool on)
        {
            // The setting is stored under the record's Id, not the string passed in. Game lists,
            // menu and spawn weights are refreshed afterwards, and an unknown id changes nothing.
            WeaponInfo w = Core.Find(id);
            if (w == null) return;
            Settings.SetWeapon(w.Id, on);
            Core.SyncGameLists();
            Core.MenuChanged();
            SpawnWeights.Refresh();
        }

        // ---- internal invocation -------------------------------------

        internal static void RaiseReady()
        {
            // An event with no subscribers is null. Invoking each delegate on its own means one
            // failing handler is logged and the remaining handlers still run.
            if (Ready == null) return;
            foreach (Delegate d in Ready.GetInvocationList())
            {
                try { ((Action)d)(); }
                catch (Exception e) { Plugin.Log.LogError("A WeaponRegistry.Ready handler failed: " + e); }
            }
        }

        /// <summary>
        /// Follows RaiseReady's pattern, passing the armed controller to each handler.
        /// </summary>
        internal static void RaisePlayerArmed(Controller c)
        {
            if (PlayerArmed == null) return;
            foreach (Delegate d in PlayerArmed.GetInvocationList())
            {
                try { ((Action<Controller>)d)(c); }
                catch (Exception e) { Plugin.Log.LogError("A WeaponRegistry.PlayerArmed handler failed: " + e); }
            }
        }

        /// <summary>Which mod a caller's code run from. Works because the API is not inlined.</summary>
        internal static string ModOf(Assembly asm)
        {
            // A null asm fails this comparison, then throws at asm.Location. The empty catch
            // absorbs that, and the method returns "?".
            if (asm == typeof(WeaponRegistry).Assembly) return "Weapon Framework";
            try
            {
                // The location match is skipped when Location is empty, as it is for an assembly
                // loaded from a byte array. In that case only the match on the plugin instance's
                // type can identify the mod.
                string loc = asm.Location;
                foreach (PluginInfo p in Chainloader.PluginInfos.Values)
                {
                    if (p.Instance != null && p.Instance.GetType().Assembly == asm) return p.Metadata.Name;
                    if (!string.IsNullOrEmpty(loc) && string.Equals(p.Location, loc, StringComparison.OrdinalIgnoreCase)) return p.Metadata.Name;
                }
            }
            catch { }
            // Neither match found: the assembly's simple name stands in for the mod name.
            return asm == null ? "?" : asm.GetName().Name;
        }
    }

    // ------------------------------------------------------------
    //  definitions
    // ------------------------------------------------------------
    public sealed class WeaponDefinition
    {
        public string Id;                       // unique, e.g. "grenadelauncher"
        public string Name;                     // shown in the menu
        public string Description;
        public string Category = "gadgets";     // which category it sits under
        public string Mod;                      // filled in by the framework
        /// <summary>
        /// Each definition gets its own dictionary, so Stats can be filled without a null check.
        /// </summary>
        public Dictionary<string, string> Stats = new Dictionary<string, string>();

        public VanillaWeapon Base;              // which engine behaviour it is
        public VanillaWeapon? Existing;         // wrap this game weapon instead of a behaviour
        public int Rarity = 5;
        public int Ammo = 0;
        public float? Cooldown;
        public float ChargeTime = 0f;
        public bool OnByDefault = true;
        public float ChargePower = 1f;

        public Type Behaviour;
        public WeaponModel Model;
        public Color? Tint;
        public bool GiftBox;
        public VanillaWeapon? SoundsFrom;
        public AudioClip[] ShootSounds, DrawSounds, DropSounds;
        public float? Volume;
        public float? Pitch;

        public Action<Weapon> Configure;
        public Action<GameObject> ConfigureModel;
        public Action<GameObject> ConfigurePickup;

        public WeaponDefinition() { }
        public WeaponDefinition(string id, string name, VanillaWeapon baseWeapon)
        {
            Id = id; Name = name; Base = baseWeapon;
        }

        /// <summary>
        /// Existing takes precedence over Base. FromExisting sets both to the same weapon, so
        /// either way its BaseIndex is that weapon's enum value.
        /// </summary>
        internal int BaseIndex => Existing.HasValue ? (int)Existing.Value : (int)Base;

        /// <summary>
        /// Only Id, Name, Existing and Base are set. Category stays "gadgets" unless the caller
        /// changes it.
        /// </summary>
        public static WeaponDefinition FromExisting(string id, string name, VanillaWeapon weapon)
        {
            return new WeaponDefinition { Id = id, Name = name, Existing = weapon, Base = weapon };
        }
    }

    public static class WeaponModels
    {
        /// <summary>Build a model the same way the pickup is built, e.g. to hold one by hand.</summary>
        public static void Build(Transform parent, WeaponModel model)
        {
            // A null parent or model makes this a no-op.
            if (parent != null && model != null) ModelBuilder.BuildVisual(parent, model);
        }
    }

    public sealed class WeaponModel
    {
        /// <summary>
        /// Size holds per-axis dimensions. FaceCamera is set only by Disc, and Glow is non-zero
        /// only when the part was added through Glow.
        /// </summary>
        internal sealed class Part
        {
            public PrimitiveType Shape;
            public Vector3 Position;
            public Vector3 Size;
            public float Pitch;
            public Color? Color;
            public float Glow;
            public bool Solid;
            public string Material;
            public bool FaceCamera;
            public string Name;
        }

        /// <summary>
        /// Parts keep insertion order. Paint and Named act on the last part added, so they belong
        /// right after the shape they modify, and on an empty model they do nothing.
        /// </summary>
        internal readonly List<Part> Parts = new List<Part>();
        public Vector3 Grip = Vector3.zero;
        public Vector3 Muzzle = new Vector3(0f, 0.08f, 0.35f);
        public Vector3 PickupCollider = Vector3.zero;
        public Vector3? OffHandGrip;

        /// <summary>
        /// In Box(...).Paint("m") the material name lands on that box and is returned for further
        /// chaining.
        /// </summary>
        public WeaponModel Paint(string gameMaterial)
        {
            if (Parts.Count > 0) Parts[Parts.Count - 1].Material = gameMaterial;
            return this;
        }

        public WeaponModel Named(string name)
        {
            if (Parts.Count > 0) Parts[Parts.Count - 1].Name = name;
            return this;
        }

        public WeaponModel Box(Vector3 center, Vector3 size, float pitch = 0f, Color? color = null, bool solid = true)
        {
            Parts.Add(new Part { Shape = PrimitiveType.Cube, Position = center, Size = size, Pitch = pitch, Color = color, Solid = solid });
            return this;
        }

        public WeaponModel Cylinder(Vector3 center, float diameter, float length, float pitch = 0f, Color? color = null, bool solid = true)
        {
            // Length goes on the z axis and the diameter on x and y.
            Parts.Add(new Part { Shape = PrimitiveType.Cylinder, Position = center, Size = new Vector3(diameter, diameter, length), Pitch = pitch, Color = color, Solid = solid });
            return this;
        }

        public WeaponModel Disc(Vector3 center, float diameter, float thickness = 0.06f, Color? color = null, bool solid = true)
        {
            // A disc is a cylinder whose thickness goes on z, with pitch forced to 0 and
            // FaceCamera set, which changes how LocalBounds measures it.
            Parts.Add(new Part { Shape = PrimitiveType.Cylinder, Position = center, Size = new Vector3(diameter, diameter, thickness), Pitch = 0f, Color = color, Solid = solid, FaceCamera = true });
            return this;
        }

        public WeaponModel Ball(Vector3 center, float diameter, Color? color = null, bool solid = true)
        {
            Parts.Add(new Part { Shape = PrimitiveType.Sphere, Position = center, Size = Vector3.one * diameter, Color = color, Solid = solid });
            return this;
        }

        public WeaponModel Glow(Vector3 center, Vector3 size, Color color, float brightness = 2f, float pitch = 0f, bool solid = false)
        {
            // Unlike the other shapes, a glow part defaults to not solid.
            Parts.Add(new Part { Shape = PrimitiveType.Cube, Position = center, Size = size, Pitch = pitch, Color = color, Glow = brightness, Solid = solid });
            return this;
        }

        /// <summary>
        /// Each part is measured as a box of its Size, rotated by its pitch about x only; an empty
        /// model yields a 0.3 cube at the origin. Growing from a zero-size box at the first part's
        /// position keeps the origin out of the bounds unless a part reaches it.
        /// </summary>
        internal Bounds LocalBounds()
        {
            if (Parts.Count == 0) return new Bounds(Vector3.zero, Vector3.one * 0.3f);
            Bounds b = new Bounds(Parts[0].Position, Vector3.zero);
            foreach (Part p in Parts)
            {
                Quaternion rot = Quaternion.Euler(p.Pitch, 0f, 0f);
                // A FaceCamera part measures as (thickness, diameter, diameter). A disc of
                // diameter 0.4 and thickness 0.06 gives half = (0.03, 0.2, 0.2).
                Vector3 half = (p.FaceCamera ? new Vector3(p.Size.z, p.Size.x, p.Size.x) : p.Size) * 0.5f;
                for (int i = 0; i < 8; i++)
                {
                    // Bits 0, 1 and 2 of i choose the sign on x, y and z. For i = 5 (binary 101)
                    // the corner is (+x, -y, +z), and 0 to 7 covers all eight corners.
                    Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    b.Encapsulate(p.Position + rot * corner);
                }
            }
            return b;
        }
    }

    public sealed class WeaponCategory
    {
        /// <summary>
        /// Only Name has an internal setter, which SetCategoryName uses. The other properties are
        /// fixed at construction.
        /// </summary>
        public string Id { get; private set; }
        public string Name { get; internal set; }
        public int Order { get; private set; }
        public string Description { get; private set; }
        public string Mod { get; private set; }
        /// <summary>
        /// Insertion counter, the tie breaker when two categories share an order.
        /// </summary>
        internal int Added;

        /// <summary>
        /// The constructor is internal, so categories are created only inside the framework and
        /// outside code cannot make one.
        /// </summary>
        internal WeaponCategory(string id, string name, int order, string description, string mod)
        {
            Id = id; Name = name; Order = order; Description = description; Mod = mod;
        }
    }

    public sealed class WeaponInfo
    {
        public string Id { get; private set; }
        public string Name { get; internal set; }
        /// <summary>
        /// OriginalName is captured from the first name and keeps it after SetName changes Name.
        /// </summary>
        public string OriginalName { get; private set; }
        public string Category { get; internal set; }
        public string Description { get; internal set; }
        public string Mod { get; internal set; }
        public int Index { get; internal set; }
        public int DefaultTickets { get; internal set; }
        public bool IsVanilla { get; private set; }
        public string MenuLabel { get; private set; }
        public WeaponDefinition Definition { get; private set; }
        internal bool OnByDefault;
        internal int VanillaTickets;
        internal GameObject Pickup;
        internal int VanillaRow = -1; // row in the weapon sheet when this one is vanilla

        /// <summary>
        /// Exposes the pickup without letting callers replace it.
        /// </summary>
        public GameObject PickupPrefab { get { return Pickup; } }

        // Only the vanilla weapons are allowed online.
        public bool AllowedOnline { get { return IsVanilla; } }

        internal WeaponInfo(string id, string name, string category, bool vanilla, string menuLabel, WeaponDefinition def)
        {
            Id = id; Name = name; OriginalName = name; Category = category;
            IsVanilla = vanilla; MenuLabel = menuLabel; Definition = def;
            // -1 stands for no index until Core assigns one.
            Index = -1;
        }

        /// <summary>
        /// Enabled, Tickets and Chance are asked of Core on every read and are not stored on the
        /// record.
        /// </summary>
        public bool Enabled { get { return Core.IsEnabled(this); } }
        public int Tickets { get { return Core.TicketsFor(this, false); } }
        public float Chance { get { return Core.ChanceOf(this); } }
        /// <summary>
        /// A record named "Ray" with id "mymod.ray" and no index assigned prints "Ray (mymod.ray,
        /// #-1)".
        /// </summary>
        public override string ToString() { return Name + " (" + Id + ", #" + Index + ")"; }
    }
}
