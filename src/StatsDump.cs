using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using LevelEditor;
using UnityEngine;

namespace WeaponFramework;

/// <summary>
/// Reads each game weapon's specification off its prefab and logs it, then logs the physics of
/// the weapon P1 holds.
/// </summary>
internal static class StatsDump
{
    public static void Run()
    {
        var resources = ResourcesManager.Instance;
        var weapons = resources != null && resources.CharacterObject != null
            ? resources.CharacterObject.transform.Find("Weapons") : null;
        if (weapons == null) return;

        var sb = new StringBuilder("Game weapon stats:\n");
        for (var i = 0; i < weapons.childCount; i++)
        {
            var weapon = weapons.GetChild(i).GetComponent<Weapon>();
            if (weapon == null) continue;
            // The weapon's child position under "Weapons" doubles as its slot number, so
            // reordering the children would pair stats with the wrong category.
            var info = Core.ByIndex(i);
            sb.AppendFormat("#{0} {1}{2}: tickets {3}, {4}, cd {5}, ammo {6}",
                i, weapons.GetChild(i).name,
                info != null ? " [" + info.Category + "]" : "",
                weapon.Rarity, weapon.isGun ? "gun" : "melee", weapon.cd, weapon.startBullets);
            if (weapon.fullAuto) sb.Append(", auto");
            if (weapon.isEnergyBased) sb.Append(", energy " + weapon.secondsOfUse + "s");
            if (weapon.isCharged) sb.Append(", charged " + weapon.maxChargeTime);
            if (weapon.shootAllBullets) sb.Append(", spams");
            // Zero means the weapon has no reload cycle, so nothing is logged.
            if (weapon.shotsBeforeReload > 0)
                sb.Append(", reload " + weapon.shotsBeforeReload + "/" + weapon.reloadTime + "s");
            if (weapon.spread != 0f) sb.Append(", spread " + weapon.spread);
            if (weapon.recoil != 0f || weapon.torsoRecoil != 0f)
                sb.Append(", recoil " + weapon.recoil + "/" + weapon.torsoRecoil);
            // A multiplier of exactly 1 leaves movement unchanged and is skipped.
            if (weapon.movementMultiplier != 1f) sb.Append(", move x" + weapon.movementMultiplier);
            if (!weapon.isGun) sb.Append(", swing x" + weapon.swingForceMultiplier + " " + weapon.swingTime + "s");
            var punch = weapon.GetComponent<PunchForce>();
            if (punch != null) sb.Append(", punch dmg x" + punch.damageMultiplier + " force x" + punch.forceMultiplier);
            if (weapon.projectile != null)
            {
                sb.Append(", fires " + weapon.projectile.name);
                // Only the first RayCastForward's speed is logged; the loop breaks after one.
                foreach (var ray in weapon.projectile.GetComponentsInChildren<RayCastForward>(true))
                {
                    sb.Append(" speed " + ray.speed);
                    break;
                }
                // All collision components are counted, but only the first one's figures are
                // printed. For example, three collisions each dealing 20 log as "dmg 20 ... x3".
                var hits = weapon.projectile.GetComponentsInChildren<ProjectileCollision>(true).Length;
                // Every path through this loop ends in a break, so only the first collision and
                // its spawn are described.
                foreach (var collision in weapon.projectile.GetComponentsInChildren<ProjectileCollision>(true))
                {
                    sb.Append(" dmg " + collision.damage + " force " + collision.force
                        + (hits > 1 ? " x" + hits : ""));
                    if (collision.spawnObject == null) break;

                    // A weapon carries its payload as a prefab; the ledger must count what the
                    // spawn actually does, not a guess at it.
                    sb.Append(" -> " + collision.spawnObject.name);
                    var blast = collision.spawnObject.GetComponentInChildren<Explosion>(true);
                    if (blast == null) break;
                    sb.Append(" (blast r " + blast.radius + " dmg " + blast.damage
                        + " force " + blast.force + ")");
                    break;
                }
            }
            sb.Append('\n');
        }
        Plugin.Log.LogInfo(sb.ToString());
        HeldPhysics();
    }

    /// <summary>
    /// Logs the physics setup of the weapon P1 holds and of its ground pickup, then starts
    /// measuring how much the held body wobbles.
    /// </summary>
    private static void HeldPhysics()
    {
        foreach (var controller in Players.All)
        {
            // Only P1, player ID 0, is inspected.
            if (controller.playerID != 0) continue;
            var fighting = controller.GetComponent<Fighting>();
            // This returns rather than continuing, so once P1 is found without a weapon, no
            // further controller is looked at.
            if (fighting == null || fighting.weapon == null) return;

            var body = fighting.weapon.GetComponent<Rigidbody>();
            var sb = new StringBuilder("P1 holds " + fighting.weapon.name
                + ": positionForce " + fighting.weapon.positionForce
                + ", rotationForce " + fighting.weapon.rotationForce);
            if (body != null)
                sb.AppendFormat(", mass {0}, centre {1}, inertia {2} rot {3}, drag {4}/{5}, colliders {6}",
                    body.mass, V(body.centerOfMass), V(body.inertiaTensor),
                    body.inertiaTensorRotation.eulerAngles, body.drag, body.angularDrag,
                    fighting.weapon.GetComponentsInChildren<Collider>().Length);
            foreach (var joint in fighting.weapon.GetComponents<Joint>())
                sb.Append(", joint " + joint.GetType().Name + " to "
                    + (joint.connectedBody != null ? joint.connectedBody.name : "-")
                    + " anchor " + joint.anchor.ToString("F3"));
            // Whether the weapon's layer collides with itself.
            var layer = fighting.weapon.gameObject.layer;
            // A true result means the layer ignores itself, which is the opposite of what the name
            // of the call might suggest.
            sb.Append(", layer " + layer + (Physics.GetIgnoreLayerCollision(layer, layer)
                ? " (ignores own layer)" : " (HITS own layer)"));
            Plugin.Log.LogInfo(sb.ToString());

            // The pickup's body and every collider it rests on.
            var pickup = fighting.weapon.weaponDrop;
            if (pickup != null)
            {
                var sb2 = new StringBuilder("  its pickup " + pickup.name + ":");
                var pickupBody = pickup.GetComponent<Rigidbody>();
                if (pickupBody != null) sb2.Append(" mass " + pickupBody.mass + ", drag " + pickupBody.drag
                    + "/" + pickupBody.angularDrag + ", interp " + pickupBody.interpolation
                    + ", detect " + pickupBody.collisionDetectionMode);
                var constant = pickup.GetComponent<ConstantForce>();
                if (constant != null) sb2.Append(", constant force " + V(constant.force)
                    + " torque " + V(constant.torque));
                foreach (var collider in pickup.GetComponentsInChildren<Collider>(true))
                {
                    sb2.Append("\n    " + collider.GetType().Name + " '" + collider.name + "'"
                        + " trigger " + collider.isTrigger
                        + " scale " + V(collider.transform.lossyScale)
                        + " at " + V(pickup.transform.InverseTransformPoint(collider.transform.position)));
                    var box = collider as BoxCollider;
                    if (box != null) sb2.Append(" size " + V(box.size));
                    var material = collider.sharedMaterial;
                    sb2.Append(material != null
                        ? " material " + material.name + " bounce " + material.bounciness
                            + " (" + material.bounceCombine + ") friction " + material.dynamicFriction
                            + "/" + material.staticFriction
                        : " no material");
                }
                Plugin.Log.LogInfo(sb2.ToString());
            }

            if (body != null)
            {
                // The sums are reset together with the body, so figures from an earlier dump never
                // leak into this one.
                Wobble.Rb = body;
                Wobble.Name = fighting.weapon.name;
                // The measurement window is 1.5 seconds from the time of the dump.
                Wobble.Until = Time.time + 1.5f;
                Wobble.Sum = 0f;
                Wobble.Max = 0f;
                Wobble.N = 0;
            }
        }
    }

    private static string V(Vector3 v) => "(" + v.x.ToString("0.####") + ", " + v.y.ToString("0.####")
        + ", " + v.z.ToString("0.####") + ")";
}

/// <summary>Measures the held body's angular velocity for a second and a half after the dump, since
/// a rest position says nothing about whether the motion between ticks is smooth.</summary>
internal static class Wobble
{
    public static Rigidbody Rb;
    public static string Name;
    public static float Until, Sum, Max;
    public static int N;

    public static void Tick()
    {
        // A null body means no measurement is running. Unity's null check also catches a body that
        // has been destroyed in the meantime.
        if (Rb == null) return;
        var angular = Rb.angularVelocity.magnitude;
        Sum += angular;
        N++;
        if (angular > Max) Max = angular;
        // The sample is added before the deadline check, so the final tick counts and N is at
        // least 1 by the time of the report. For example, a sum of 3.0 over 60 steps gives a mean
        // of 0.05 rad/s.
        if (Time.time < Until) return;
        Plugin.Log.LogInfo("Wobble " + Name + ": mean " + (Sum / Mathf.Max(1, N)).ToString("F2")
            + " rad/s, max " + Max.ToString("F2") + " over " + N + " steps");
        // Clearing the body ends the measurement, so each dump is reported only once.
        Rb = null;
    }
}

/// <summary>
/// TRAINING (debug only): for each hit a fighter takes, puts a 100000 health pool on him and logs
/// what was dealt, then restores the real value, so weapon tuning can be done from actual damage
/// figures instead of guesses. Only while switched on with the debug keys enabled, and never in a
/// network match.
/// </summary>
[HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.TakeDamage),
    new[] { typeof(float), typeof(Controller), typeof(DamageType), typeof(bool), typeof(Vector3), typeof(Vector3) })]
internal static class Training
{
    internal static bool On;
    private const float Pool = 100000f;

    // Only hits on objects whose root carries a Controller are measured; other damageable things
    // are left untouched.
    private static bool Applies(HealthHandler health)
        => On && Plugin.DebugKeys != null && Plugin.DebugKeys.Value && !MatchmakingHandler.IsNetworkMatch
            && health.transform.root.GetComponent<Controller>() != null;

    private static void Prefix(HealthHandler __instance, out float __state)
    {
        // Starting at NaN tells Postfix that this hit was left alone; health itself may be negative.
        __state = float.NaN;
        if (!Applies(__instance)) return;
        __state = __instance.health;
        // The large pool keeps the hit from killing, so the whole amount shows up as the drop. For
        // example, a fall from 100000 to 99955 means 45 was dealt.
        __instance.health = Pool;
    }

    private static void Postfix(HealthHandler __instance, float __state, Controller damager, bool __result)
    {
        if (float.IsNaN(__state)) return;
        var dealt = Pool - __instance.health;
        // Real health is put back before the early return, so it is restored even when the hit was
        // refused or did nothing.
        __instance.health = __state;
        if (!__result || dealt <= 0f) return;
        var target = __instance.transform.root.GetComponent<Controller>();
        var weapon = damager != null ? WeaponRegistry.Held(damager) : null;
        Plugin.Log.LogInfo("[Training] P" + (target.playerID + 1) + " took " + dealt.ToString("0.#")
            + " from " + (damager != null ? "P" + (damager.playerID + 1) : "?")
            + " (" + (weapon != null ? weapon.Name : "fists/other") + ")"
            + (dealt >= 100f ? "  << would kill" : ""));
    }

    /// <summary>Fires a pistol shot at P1 from a point above and behind him, on behalf of the first
    /// other fighter, so hits can be tested without a second player.</summary>
    internal static void ShootAtP1()
    {
        // With P1 alone, the shooter stays null and the shot is still fired.
        Controller target = null, shooter = null;
        foreach (var other in Players.All)
            if (other.playerID == 0) target = other;
            else if (shooter == null) shooter = other;
        if (target == null) return;
        var at = Players.Center(target);
        // The shot starts 4 units above P1 and 8 units back along z, aimed straight at his centre.
        var from = at + new Vector3(0f, 4f, -8f);
        GameShots.Fire(VanillaWeapon.Pistol, shooter, from, at - from);
        Plugin.Log.LogInfo("[Training] Shot at P1.");
    }

    /// <summary>Moves the first other fighter just in front of P1, on the side P1 aims at.</summary>
    internal static void PullNearest()
    {
        Controller p1 = null, other = null;
        foreach (var controller in Players.All)
            if (controller.playerID == 0) p1 = controller;
            else if (other == null) other = controller;
        if (p1 == null || other == null) return;
        var centre = Players.Center(p1);
        // An aim with z of exactly zero counts as forward.
        var sign = Players.Aim(p1).z >= 0f ? 1f : -1f;
        // Teleport takes an offset, so the fighter's own centre is subtracted. This puts his
        // centre 1.1 units from P1's along z.
        Moves.Teleport(other, (centre + new Vector3(0f, 0f, sign * 1.1f)) - Players.Center(other), visual: true);
        Plugin.Log.LogInfo("[Training] Pulled P" + (other.playerID + 1) + " in front of P1.");
    }

    /// <summary>Lines up every other living fighter in a row in front of P1 and resets their health,
    /// for target practice against the one in hand.</summary>
    internal static void LineUp()
    {
        Controller p1 = null;
        foreach (var controller in Players.All)
            if (controller.playerID == 0) p1 = controller;
        if (p1 == null) return;
        var centre = Players.Center(p1);
        float sign;
        if (GameManager.stillInMenu)
        {
            // In the menu, P1 is moved to a fixed spot and the row runs back from it.
            var front = new Vector3(0f, -7.4f, 4f);
            Moves.Teleport(p1, front - centre, visual: true);
            centre = front;
            sign = -1f;
        }
        else
        {
            bool hit;
            // The free distance ahead and behind is measured up to 30 units, and the row goes
            // toward the roomier side, with ties going forward. The hit flag is not used.
            var ahead = Moves.Clearance(p1, Vector3.forward, 30f, out hit, 0.35f, 0.6f);
            var behind = Moves.Clearance(p1, Vector3.back, 30f, out hit, 0.35f, 0.6f);
            sign = ahead >= behind ? 1f : -1f;
        }
        var n = 0;
        foreach (var controller in Players.All)
        {
            if (controller == p1 || Players.IsDead(controller)) continue;
            n++;
            // The nth target is placed 3n units along z from P1, giving 3, 6, 9 and so on.
            Moves.Teleport(controller, (centre + new Vector3(0f, 0f, sign * 3f * n)) - Players.Center(controller),
                visual: true);
            var target = controller.GetComponent<HealthHandler>();
            // Health is set to 100 so each target starts from full health.
            if (target != null) target.health = 100f;
        }
        Plugin.Log.LogInfo("[Training] Lined up " + n + " targets.");
    }
}

/// <summary>
/// Keeps the game's own weapon pieces as they were when the prefabs were first noted: parts the
/// prefab did not have are removed, materials that were swapped or changed are put back, and parts
/// the prefab kept switched off are switched off again. Each finding is reported once.
/// </summary>
internal static class VanillaLook
{
    // Per vanilla slot: the materials of every renderer under the prefab, keyed by its path from
    // its own root.
    private static readonly Dictionary<int, Dictionary<string, Material[]>> parts
        = new Dictionary<int, Dictionary<string, Material[]>>();
    private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
    private static bool noted;
    private static readonly HashSet<string> reported = new HashSet<string>();

    internal static void Note(Transform prefabHolder)
    {
        // The snapshot is taken only on the first call. Later holders are ignored even if their
        // contents differ.
        if (noted || prefabHolder == null) return;
        noted = true;
        for (var i = 0; i < prefabHolder.childCount; i++)
        {
            var child = prefabHolder.GetChild(i);
            var look = new Dictionary<string, Material[]>();
            var hidden = new HashSet<string>();
            foreach (var renderer in child.GetComponentsInChildren<Renderer>(true))
            {
                // Only mesh geometry counts as a part.
                if (!IsPart(renderer)) continue;
                var path = Path(child, renderer.transform);
                // When two renderers share a path, the first one found sets what that path should
                // look like.
                if (look.ContainsKey(path)) continue;
                var materials = renderer.sharedMaterials;
                look[path] = materials;
                // Remembered so that a part the prefab keeps switched off stays off.
                if (!renderer.enabled) hidden.Add(path);
                foreach (var material in materials)
                    if (material != null && !states.ContainsKey(material)) states[material] = Snap(material);
            }
            parts[i] = look;
            hide[i] = hidden;
            names[i] = child.name;
        }
        // A watcher keeps the hidden parts of held weapons switched off.
        var guard = new GameObject("WeaponFramework look guard");
        // The watcher survives scene loads and is hidden from the hierarchy and never saved.
        Object.DontDestroyOnLoad(guard);
        guard.hideFlags = HideFlags.HideAndDontSave;
        guard.AddComponent<Watcher>();
    }

    /// <summary>Every mesh in a game weapon, renderer disabled or not.</summary>
    private static bool IsPart(Renderer r) => r is MeshRenderer || r is SkinnedMeshRenderer;

    /// <summary>What a material is: its shader, colours and pictures.</summary>
    private sealed class MatState
    {
        public Shader Shader;
        public Color? Color, Emission;
        public Texture Main, EmissionMap;
    }

    // Per vanilla slot: the renderers (by path) the prefab had switched off.
    private static readonly Dictionary<int, HashSet<string>> hide
        = new Dictionary<int, HashSet<string>>();
    private static readonly Dictionary<Material, MatState> states = new Dictionary<Material, MatState>();

    private static MatState Snap(Material m)
        => new MatState { Shader = m.shader, Color = m.HasProperty("_Color") ? m.color : (Color?)null,
            Emission = m.HasProperty("_EmissionColor") ? m.GetColor("_EmissionColor") : (Color?)null,
            Main = m.HasProperty("_MainTex") ? m.mainTexture : null,
            EmissionMap = m.HasProperty("_EmissionMap") ? m.GetTexture("_EmissionMap") : null };

    private static void Report(string key, string text)
    {
        if (reported.Add(key)) Plugin.Log.LogWarning(text);
    }

    private static string Path(Transform root, Transform t)
    {
        // Paths leave out the root's own name, so a copy whose root is named differently from the
        // prefab still matches. For example, a renderer at root/Barrel/Tip gives "Barrel/Tip".
        if (t == root) return ".";
        var path = t.name;
        for (var p = t.parent; p != null && p != root; p = p.parent) path = p.name + "/" + path;
        return path;
    }

    /// <summary>Parts that may be added to a game weapon: anything under an "Arsenal " object on
    /// weapons 8 and 13.</summary>
    private static bool Allowed(int index, Transform part)
    {
        // Only slots 8 and 13 accept extra parts at all.
        if (index != 13 && index != 8) return false;
        for (var p = part; p != null; p = p.parent)
            if (p.name.StartsWith("Arsenal ")) return true;
        return false;
    }

    /// <summary>True when a framework weapon is defined on top of this existing slot: its pieces and
    /// materials are deliberately changed there.</summary>
    private static bool Claimed(int index)
    {
        foreach (var info in Core.Weapons)
            if (info.Definition != null && info.Definition.Existing.HasValue && info.Index == index)
                return true;
        return false;
    }

    internal static void Check(GameObject weapon, int index)
    {
        Dictionary<string, Material[]> look;
        if (weapon == null || index < 0 || index >= Core.VanillaCount
            || !parts.TryGetValue(index, out look) || Claimed(index)) return;
        // Only a weapon still carrying the prefab's name is the game's own.
        string original;
        // StartsWith lets a copy whose name extends the prefab's name match it, while a weapon
        // renamed to anything else is skipped.
        if (!names.TryGetValue(index, out original) || !weapon.name.StartsWith(original)) return;
        var here = weapon.transform;
        var found = new List<GameObject>();
        foreach (var renderer in weapon.GetComponentsInChildren<Renderer>(true))
        {
            if (renderer == null || !IsPart(renderer)) continue;
            var path = Path(here, renderer.transform);
            Material[] material;
            if (!look.TryGetValue(path, out material))
            {
                // A mesh the prefab did not have is removed, unless it sits on the weapon's own
                // root or is an allowed part.
                if (renderer.transform != here && !Allowed(index, renderer.transform))
                {
                    var shared = renderer.sharedMaterial;
                    // The key prefixes "+", "/" and "!" keep the different kinds of finding for
                    // the same slot and path apart, so each is warned about once.
                    Report(index + "+" + path, "Game weapon #" + index + " (" + weapon.name + "): removed foreign part '"
                            + path + "' (" + renderer.GetType().Name + ", material '"
                            + (shared != null ? shared.name : "none") + "'"
                            + (shared != null && shared.HasProperty("_Color") ? ", colour "
                                + shared.color : "") + ", components: "
                            + Components(renderer.gameObject) + ").");
                    // Foreign parts are collected here and removed after the loop.
                    found.Add(renderer.gameObject);
                }
                continue;
            }
            HideIfHidden(renderer, path, index, weapon.name);
            var now = renderer.sharedMaterials;
            // The arrays match only if they have the same length and every slot holds the same
            // material object.
            var same = now.Length == material.Length;
            for (var s = 0; s < now.Length && same; s++) same = now[s] == material[s];
            if (!same)
            {
                Report(index + "/" + path, "Game weapon #" + index + " (" + weapon.name + "): part '" + path
                        + "' had material '"
                        + (now.Length > 0 && now[0] != null ? now[0].name
                            + (now[0].HasProperty("_Color") ? " " + now[0].color : "") : "none")
                        + "' instead of '" + (material.Length > 0 && material[0] != null ? material[0].name : "none") + "'; put back.");
                renderer.sharedMaterials = material;
            }
            // The materials themselves are put back as they were too.
            foreach (var m in material) Restore(m, index, weapon.name);
        }
        foreach (var part in found)
            if (part != null) { part.SetActive(false); Object.Destroy(part); }
    }

    /// <summary>Compares the shared material against what it was and puts the differences back,
    /// reporting what it found once.</summary>
    private static void Restore(Material m, int index, string weaponName)
    {
        MatState s;
        if (m == null || !states.TryGetValue(m, out s)) return;
        var did = new List<string>();
        // A snapshot without a shader never overwrites the current one.
        if (m.shader != s.Shader && s.Shader != null)
        {
            did.Add("shader " + m.shader.name);
            m.shader = s.Shader;
        }
        if (s.Color.HasValue && m.HasProperty("_Color") && m.color != s.Color.Value)
        {
            did.Add("colour " + m.color + " (was " + s.Color.Value + ")");
            m.color = s.Color.Value;
        }
        if (s.Emission.HasValue && m.HasProperty("_EmissionColor") && m.GetColor("_EmissionColor") != s.Emission.Value)
        {
            did.Add("emission " + m.GetColor("_EmissionColor"));
            m.SetColor("_EmissionColor", s.Emission.Value);
        }
        // Textures are restored even to null, unlike the colours, which are only restored when the
        // snapshot had a value.
        if (m.HasProperty("_MainTex") && m.mainTexture != s.Main)
        {
            did.Add("picture " + (m.mainTexture != null ? m.mainTexture.name : "none"));
            m.mainTexture = s.Main;
        }
        if (m.HasProperty("_EmissionMap") && m.GetTexture("_EmissionMap") != s.EmissionMap)
        {
            did.Add("emission picture " + (m.GetTexture("_EmissionMap") != null ? m.GetTexture("_EmissionMap").name : "none"));
            m.SetTexture("_EmissionMap", s.EmissionMap);
        }
        if (did.Count == 0) return;
        // The key includes the list of changes, so a different change to the same material is
        // warned about again.
        Report("mat " + m.GetInstanceID() + " " + string.Join(",", did.ToArray()),
            "Game material '" + m.name + "' (seen on game weapon #" + index + " " + weaponName + ") was changed: "
                + string.Join("; ", did.ToArray()) + "; restored.");
    }

    private static string Components(GameObject g)
    {
        var names = new List<string>();
        foreach (var c in g.GetComponents<Component>())
            if (c != null && !(c is Transform)) names.Add(c.GetType().Name);
        return string.Join(", ", names.ToArray());
    }

    /// <summary>Checks the given weapon and, when it is a different object, the prefab copy of the
    /// same slot.</summary>
    internal static void CheckWithPrefab(GameObject weapon, int index)
    {
        if (index < 0 || index >= Core.VanillaCount) return;
        Check(weapon, index);
        var prefab = MenuOverhaul.WeaponStats.PrefabWeapon(index);
        // The prefab copy is audited too, since it carries the same slot's parts and shared
        // materials.
        if (prefab != weapon) Check(prefab, index);
    }

    /// <summary>Switches a part off again when the prefab had it switched off.</summary>
    private static void HideIfHidden(Renderer r, string path, int index, string weaponName)
    {
        HashSet<string> should;
        // Only a renderer that is currently on, and whose path the prefab had off, is switched
        // off.
        if (!r.enabled || !hide.TryGetValue(index, out should) || !should.Contains(path)) return;
        Report(index + "!" + path, "Game weapon #" + index + " (" + weaponName + "): part '" + path
            + "' is hidden in the game but was switched on; switched off.");
        r.enabled = false;
    }

    private static void CheckHidden(GameObject weapon, int index)
    {
        HashSet<string> should;
        if (weapon == null || !hide.TryGetValue(index, out should) || should.Count == 0
            || Claimed(index)) return;
        string original;
        if (!names.TryGetValue(index, out original) || !weapon.name.StartsWith(original)) return;
        // Only MeshRenderers are rechecked here; skinned meshes are handled only by Check.
        foreach (var r in weapon.GetComponentsInChildren<MeshRenderer>(true))
            if (r.enabled) HideIfHidden(r, Path(weapon.transform, r.transform), index, weapon.name);
    }

    private sealed class Watcher : MonoBehaviour
    {
        private float next;
        private void Update()
        {
            // Unscaled time keeps the half-second rhythm even when the game's time scale is slowed
            // or zero.
            if (Time.unscaledTime < next) return;
            next = Time.unscaledTime + 0.5f;
            try
            {
                foreach (var controller in Players.All)
                {
                    var fighting = controller != null ? controller.GetComponent<Fighting>() : null;
                    var weapon = fighting != null ? fighting.weapon : null;
                    if (weapon == null) continue;
                    var holder = weapon.transform.parent;
                    if (holder == null || holder.GetComponent<Weapons>() == null) continue;
                    // The sibling index under the holder is the slot number, the same child index
                    // that Note recorded.
                    var index = weapon.transform.GetSiblingIndex();
                    if (index >= Core.VanillaCount) continue;
                    CheckHidden(weapon.gameObject, index);
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning("Game weapon look watch failed: " + ex.Message);
                // After one failure the watcher switches itself off for good, so the warning
                // appears once instead of every half second.
                enabled = false;
            }
        }
    }

    /// <summary>Audits a game weapon's pieces and materials every time one is enabled under a
    /// weapon holder.</summary>
    [HarmonyPatch(typeof(Weapon), "OnEnable")]
    private static class OnTakeOut
    {
        private static void Postfix(Weapon __instance)
        {
            var holder = __instance.transform.parent;
            // Only weapons sitting directly under a Weapons holder are audited.
            if (holder == null || holder.GetComponent<Weapons>() == null) return;
            var index = __instance.transform.GetSiblingIndex();
            if (index >= Core.VanillaCount) return;
            // Exceptions are caught here so a failed audit is logged and does not escape into the
            // game's OnEnable call.
            try { CheckWithPrefab(__instance.gameObject, index); }
            catch (System.Exception ex) { Plugin.Log.LogWarning("Game weapon look check failed: " + ex.Message); }
        }
    }
}
