/*
 * Hooks Harmony patches into the game's Fighting, Controller, Weapon and HealthHandler methods so
 * that a WeaponBehaviour on the held weapon gets attack, charge, hold, alt, shot, equip and damage
 * callbacks, and only outside network matches. Per-controller press timers live in held and are
 * advanced each frame by AfterUpdate. For charging weapons the controller's own attack is
 * suppressed, and AfterUpdate calls Fighting.Attack on release, so the Fighting.Attack patches
 * still run. Shots are caught by swapping in a marked projectile copy around ActuallyShoot. Every
 * behaviour call is wrapped so that its exceptions are logged once per behaviour type and
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WeaponFramework
{
    [HarmonyPatch]
    internal static class Hooks
    {
        /// <summary>
        /// Per-controller input state: seconds the attack button has been held, seconds the alt
        /// button has been held, and the charge fraction from 0 to 1.
        /// </summary>
        private sealed class Held
        {
            public float Attack;
            public float Alt;
            public float Charge;
        }

        /// <summary>
        /// Keyed by the Controller's instance ID. An entry is created on the first AfterUpdate and
        /// removed when the weapon changes, so the timers restart at zero.
        /// </summary>
        private static readonly Dictionary<int, Held> held = new Dictionary<int, Held>();

        // Only outside network matches.
        private static bool Local
        {
            get { return !MatchmakingHandler.IsNetworkMatch; }
        }

        private static WeaponBehaviour BehaviourOf(Weapon w)
        {
            // Looks for the behaviour only on the weapon's own object, not on its children; a null
            // weapon gives null.
            return w != null ? w.GetComponent<WeaponBehaviour>() : null;
        }

        // Whether this weapon charges, and if so its draw time and charge power.
        //
        // A weapon charges when its definition sets a charge time, or when the
        // game's weapon is itself a charged one.
        private static bool IsCharged(Weapon w, out float drawTime, out float power)
        {
            // Defaults that callers see when the weapon does not charge.
            drawTime = 0f;
            power = 1f;
            WeaponInfo info = Core.Of(w);
            if (info == null || info.Definition == null)
            {
                return false;
            }
            WeaponDefinition def = info.Definition;
            if (def.ChargeTime <= 0f && !w.isCharged)
            {
                return false;
            }
            // Example: a game-charged weapon whose definition leaves ChargeTime and ChargePower at
            // 0 gets a 0.6 s draw and power 1.
            drawTime = def.ChargeTime > 0f ? def.ChargeTime : 0.6f;
            power = def.ChargePower > 0f ? def.ChargePower : 1f;
            return true;
        }

        /// <summary>
        /// Created lazily by Marked, inactive, and kept across scene loads.
        /// </summary>
        private static GameObject markerHolder;

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Fighting), "Attack")]
        private static bool BeforeAttack(Fighting __instance, out float __state)
        {
            // Records the counter before the original runs, so AfterAttack can tell whether the
            // game's attack actually happened.
            __state = __instance.counter;
            if (!Local)
            {
                return true;
            }
            Weapon weapon = __instance.weapon;
            WeaponBehaviour b = BehaviourOf(weapon);
            // Falls through to the game's attack when there is no behaviour, while blocking, or
            // while the counter has not yet passed the weapon's cd.
            if (b == null || Access.FightingBlock.Invoke(__instance).isBlocking || __instance.counter <= weapon.cd)
            {
                return true;
            }

            bool go;
            try
            {
                // OnAttack returning false, or throwing, leaves the attack to the game.
                go = b.OnAttack();
            }
            catch (Exception e)
            {
                Fail(b, "OnAttack", e);
                return true;
            }
            if (!go)
            {
                return true;
            }

            // The original is skipped, so the counter reset and the just-attacked flag are set
            // here. Ammo is taken only when the behaviour reports that the attack counts as a
            // shot.
            __instance.counter = 0f;
            Access.JustAttacked.Invoke(__instance) = true;
            if (b.CountsAsShot)
            {
                b.UseAmmoInternal(1);
            }
            return false;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Fighting), "Attack")]
        private static void AfterAttack(Fighting __instance, bool __runOriginal, float __state)
        {
            // No AfterAttack follows when a prefix skipped the original, including BeforeAttack
            // after a handled OnAttack.
            if (!Local || !__runOriginal)
            {
                return;
            }
            WeaponBehaviour b = BehaviourOf(__instance.weapon);
            // The attack counts as done only if the counter dropped to exactly 0. Example: __state
            // 1.2 and counter 0 calls AfterAttack; a counter still at 1.2 does not.
            if (b == null || !(__instance.counter < __state) || __instance.counter != 0f)
            {
                return;
            }
            try
            {
                b.AfterAttack();
            }
            catch (Exception e)
            {
                Fail(b, "AfterAttack", e);
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Controller), "Attack")]
        private static bool BeforeControllerAttack(Fighting ___fighting)
        {
            // A charging weapon attacks on release, from AfterUpdate, rather than
            // through the controller's own attack.
            float drawn, power;
            // Returning false skips the controller's attack, and it does so only for charging
            // weapons in local play.
            return !(Local && ___fighting != null && ___fighting.weapon != null && IsCharged(___fighting.weapon, out drawn, out power));
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Controller), "Update")]
        private static void AfterUpdate(Controller __instance)
        {
            // Only human controllers that are active and unpaused, in a fight or still in the
            // menu.
            if (!Local || __instance.inactive || __instance.isAI || PauseManager.isPaused)
            {
                return;
            }
            if (!GameManager.inFight && !GameManager.stillInMenu)
            {
                return;
            }
            CharacterInformation info = Access.Info.Invoke(__instance);
            CharacterActions actions = Access.Actions.Invoke(__instance);
            Fighting f = Access.ControllerFighting.Invoke(__instance);
            if (info == null || info.isDead || actions == null || f == null || !Access.HasControl.Invoke(__instance))
            {
                return;
            }
            Weapon w = f.weapon;

            Held h;
            if (!held.TryGetValue(__instance.GetInstanceID(), out h))
            {
                h = new Held();
                held[__instance.GetInstanceID()] = h;
            }

            if (w == null)
            {
                // With no weapon every timer is cleared, so a later pickup does not carry on an
                // old hold.
                h.Attack = h.Alt = h.Charge = 0f;
                return;
            }

            WeaponBehaviour b = BehaviourOf(w);
            float dt = Time.deltaTime;

            float drawTime, power;
            if (IsCharged(w, out drawTime, out power))
            {
                if (actions.PunchOrFire.IsPressed)
                {
                    // A new press starts from zero, even after a release that was missed.
                    if (actions.PunchOrFire.WasPressed) h.Charge = 0f;
                    // The charge grows by dt / drawTime and is capped at 1. Example: with drawTime
                    // 0.6 and dt 0.016 it gains about 0.027 a frame and is full after about 38
                    // frames.
                    h.Charge = Mathf.Min(1f, h.Charge + dt / drawTime);
                    if (w.isCharged)
                    {
                        // Maps the fraction onto the game's own charge. Example: a charge of 0.5,
                        // maxChargeTime 2 and power 1.5 give a currentCharge of 1.5.
                        w.currentCharge = h.Charge * w.maxChargeTime * power;
                    }
                    if (b != null)
                    {
                        b.Charge = h.Charge;
                    }
                }
                else if (actions.PunchOrFire.WasReleased && h.Charge > 0f)
                {
                    const float minCharge = 0.15f;
                    // A game-charged weapon released below 15% charge is discarded without
                    // attacking; other charging weapons fire at any charge above 0.
                    if (h.Charge >= minCharge || !w.isCharged)
                    {
                        if (w.isCharged)
                        {
                            w.currentCharge = h.Charge * w.maxChargeTime * power;
                        }
                        if (b != null)
                        {
                            b.Charge = h.Charge;
                        }
                        // The charge is written before the attack so that the behaviour and the
                        // game read the released value.
                        f.Attack();
                    }
                    // Cleared after every release, whether it fired or not.
                    h.Charge = 0f;
                    if (w != null && w.isCharged)
                    {
                        w.currentCharge = 0f;
                    }
                    if (b != null)
                    {
                        b.Charge = 0f;
                    }
                }
            }

            // The charge handling above also serves game-charged weapons with no behaviour; the
            // hold and alt callbacks below need one.
            if (b == null)
            {
                return;
            }

            try
            {
                if (actions.PunchOrFire.IsPressed)
                {
                    // OnAttackHeld gets the total seconds held so far, each frame. On release the
                    // timer is zeroed before OnAttackReleased, so a throwing callback leaves no
                    // stale time behind.
                    h.Attack += dt;
                    b.OnAttackHeld(h.Attack);
                }
                else if (h.Attack > 0f)
                {
                    float t = h.Attack;
                    h.Attack = 0f;
                    b.OnAttackReleased(t);
                }
            }
            catch (Exception e)
            {
                Fail(b, "OnAttackHeld/Released", e);
            }

            try
            {
                // On the press frame IsPressed is also true, so OnAltPressed is followed at once
                // by OnAltHeld with that first frame's dt.
                if (actions.Block.WasPressed)
                {
                    h.Alt = 0f;
                    b.OnAltPressed();
                }
                if (actions.Block.IsPressed)
                {
                    h.Alt += dt;
                    b.OnAltHeld(h.Alt);
                }
                else if (h.Alt > 0f)
                {
                    float t = h.Alt;
                    h.Alt = 0f;
                    b.OnAltReleased(t);
                }
            }
            catch (Exception e)
            {
                Fail(b, "OnAlt", e);
            }
        }

        // Calls the behaviour's method and logs its first failure once rather
        // than once a frame.
        private static void Call(WeaponBehaviour b, string what, Action a)
        {
            try
            {
                // Any exception is routed to Fail, so one failing callback does not stop the patch
                // that called it.
                a();
            }
            catch (Exception e)
            {
                Fail(b, what, e);
            }
        }

        private static readonly Dictionary<string, int> failures = new Dictionary<string, int>();

        private static void Fail(WeaponBehaviour b, string what, Exception e)
        {
            // The key joins the behaviour's type name and the callback name, with "?" for a null
            // behaviour. The count keeps rising, but only the first failure is logged.
            string key = (b != null ? b.GetType().Name : "?") + "." + what;
            int n;
            failures.TryGetValue(key, out n);
            failures[key] = ++n;
            if (n == 1)
            {
                Plugin.Log.LogError(key + " failed (later failures of it aren't logged): " + e);
            }
        }

        // Whether the weapon's own class overrides OnShot.
        private static readonly Dictionary<Type, bool> wantsShots = new Dictionary<Type, bool>();

        /// <summary>
        /// Cached per concrete type. It is true only when a subclass declares a public instance
        /// OnShot(GameObject), so weapons that do not override it skip the projectile swap.
        /// </summary>
        private static bool WantsShots(WeaponBehaviour b)
        {
            Type t = b.GetType();
            bool v;
            if (wantsShots.TryGetValue(t, out v))
            {
                return v;
            }
            MethodInfo m = t.GetMethod("OnShot", BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(GameObject) }, null);
            v = m != null && !ReferenceEquals(m.DeclaringType, typeof(WeaponBehaviour));
            wantsShots[t] = v;
            return v;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Weapon), "ActuallyShoot")]
        private static void BeforeShoot(Weapon __instance, out GameObject __state)
        {
            __state = null;
            // Nothing is swapped for weapons without a projectile or without an OnShot override;
            // __state stays null.
            if (!Local || __instance.projectile == null)
            {
                return;
            }
            WeaponBehaviour b = BehaviourOf(__instance);
            if (b == null || !WantsShots(b))
            {
                return;
            }
            // The weapon fires a marked copy of its projectile, so every shot it
            // spawns registers itself and can be handed to the behaviour after.
            __state = __instance.projectile;
            __instance.projectile = Marked(__instance.projectile);
            // Cleared before the original runs, so that Pending collects only the instances this
            // shot spawns.
            ShotMarker.Pending.Clear();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Weapon), "ActuallyShoot")]
        private static void AfterShoot(Weapon __instance, GameObject __state)
        {
            if (__state != null)
            {
                __instance.projectile = __state;
                WeaponBehaviour b = BehaviourOf(__instance);
                // A snapshot is taken and Pending cleared before any OnShot runs, so the handlers
                // work on a fixed list.
                List<GameObject> shots = new List<GameObject>(ShotMarker.Pending);
                ShotMarker.Pending.Clear();
                if (b != null)
                {
                    foreach (GameObject shot in shots)
                    {
                        // Shots already destroyed compare equal to null under Unity's equality and
                        // are skipped.
                        if (shot != null)
                        {
                            Call(b, "OnShot", () => b.OnShot(shot));
                        }
                    }
                }
            }
            // The game's charge is reset after every shot of a framework weapon that is
            // game-charged, whether or not the projectile was swapped.
            if (Local && __instance.isCharged && Core.Of(__instance) != null)
            {
                __instance.currentCharge = 0f;
            }
        }

        // Puts the original projectile back even when the shot threw.
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Weapon), "ActuallyShoot")]
        private static Exception ShootFinalizer(Weapon __instance, GameObject __state, Exception __exception)
        {
            // Runs after the postfix, which has usually restored the projectile already. Returning
            // the exception unchanged lets it propagate as before.
            if (__state != null && __instance.projectile != __state)
            {
                __instance.projectile = __state;
            }
            return __exception;
        }

        // A copy of the projectile carrying a ShotMarker, kept under an inactive
        // holder so the copy itself never wakes; only the instances the weapon
        // spawns from it do.  One copy is made per prefab and reused.
        private static GameObject Marked(GameObject prefab)
        {
            GameObject copy;
            // A cached copy that has been destroyed compares equal to null and is made again.
            if (markedProjectiles.TryGetValue(prefab, out copy) && copy != null)
            {
                return copy;
            }
            if (markerHolder == null)
            {
                markerHolder = new GameObject("WeaponFramework Projectiles");
                markerHolder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(markerHolder);
            }
            copy = UnityEngine.Object.Instantiate(prefab, markerHolder.transform, false);
            // Resets the "(Clone)" suffix Instantiate adds, so instances spawned from the copy are
            // named as if spawned from the prefab.
            copy.name = prefab.name;
            copy.AddComponent<ShotMarker>();
            markedProjectiles[prefab] = copy;
            return copy;
        }

        /// <summary>
        /// Maps each original prefab to its marked copy.
        /// </summary>
        private static readonly Dictionary<GameObject, GameObject> markedProjectiles = new Dictionary<GameObject, GameObject>();

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Fighting), "SetWeapon")]
        private static void BeforeSetWeapon(Fighting __instance)
        {
            // Runs before SetWeapon replaces the weapon, so OnUnequip reaches the outgoing one.
            Unequip(__instance.weapon);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Fighting), "SetWeapon")]
        private static void AfterSetWeapon(Fighting __instance)
        {
            if (!Local)
            {
                return;
            }
            IgnoreHolder(__instance);
            // A new weapon starts with fresh charge and hold timers, even while fire is held.
            Controller c = __instance.transform.root.GetComponent<Controller>();
            // Removing the entry makes AfterUpdate create fresh timers for the new weapon.
            if (c != null) held.Remove(c.GetInstanceID());
            WeaponBehaviour b = BehaviourOf(__instance.weapon);
            if (b == null)
            {
                return;
            }
            // The charge is zeroed before OnEquip, so the behaviour starts from 0.
            b.Charge = 0f;
            Call(b, "OnEquip", b.OnEquip);
        }

        // Stops a framework weapon's solid colliders from colliding with the
        // body of the character holding it.
        private static void IgnoreHolder(Fighting f)
        {
            Weapon w = f.weapon;
            if (w == null)
            {
                return;
            }
            WeaponInfo info = Core.Of(w);
            // Applies only to weapons whose definition has a Model and no Existing value.
            if (info == null || info.Definition == null || info.Definition.Model == null || info.Definition.Existing.HasValue)
            {
                return;
            }

            List<Collider> weaponCols = new List<Collider>();
            // Without the includeInactive flag, colliders on inactive objects are not collected.
            foreach (Collider c in w.GetComponentsInChildren<Collider>())
            {
                if (!c.isTrigger)
                {
                    weaponCols.Add(c);
                }
            }

            // Colliders under the weapon's own holder are left out.
            Transform holder = w.transform.parent;
            List<Collider> bodyCols = new List<Collider>();
            foreach (Collider c in f.transform.root.GetComponentsInChildren<Collider>())
            {
                // Excluding everything under the weapon's parent also excludes the weapon's own
                // colliders when it sits under that holder.
                if (!c.isTrigger && (holder == null || !c.transform.IsChildOf(holder)))
                {
                    bodyCols.Add(c);
                }
            }

            foreach (Collider a in weaponCols)
            {
                foreach (Collider c in bodyCols)
                {
                    // One call for each weapon and body pair. Example: 3 weapon colliders and 20
                    // body colliders make 60 calls.
                    Physics.IgnoreCollision(a, c, true);
                }
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Fighting), "Dissarm")]
        private static void BeforeDisarm(Fighting __instance)
        {
            Unequip(__instance.weapon);
        }

        private static void Unequip(Weapon w)
        {
            if (!Local)
            {
                return;
            }
            WeaponBehaviour b = BehaviourOf(w);
            // Weapons whose object is inactive get no OnUnequip.
            if (b == null || !b.gameObject.activeSelf)
            {
                return;
            }
            b.Charge = 0f;
            Call(b, "OnUnequip", b.OnUnequip);
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(Fighting), "ThrowWeapon")]
        private static void BeforeThrow(Fighting __instance, bool justDrop, out List<MonoBehaviour> __state)
        {
            __state = null;
            // Only a plain drop is handled; a real throw leaves the scripts enabled.
            if (!justDrop || !Local || __instance.weapon == null)
            {
                return;
            }
            // The framework's scripts are disabled while the weapon is dropped
            // and enabled again afterwards.
            foreach (MonoBehaviour m in __instance.weapon.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Only scripts that were enabled are recorded, so scripts that were already
                // disabled stay disabled when the finalizer re-enables the list.
                if (m != null && m.enabled && (m is WeaponBehaviour || m is OffHand || m is Deflector))
                {
                    (__state = __state ?? new List<MonoBehaviour>()).Add(m);
                    m.enabled = false;
                }
            }
        }

        [HarmonyFinalizer]
        [HarmonyPatch(typeof(Fighting), "ThrowWeapon")]
        private static Exception ThrowFinalizer(List<MonoBehaviour> __state, Exception __exception)
        {
            // The finalizer re-enables the scripts even if ThrowWeapon threw; scripts destroyed in
            // the meantime are skipped.
            if (__state != null)
            {
                foreach (MonoBehaviour m in __state)
                {
                    if (m != null)
                    {
                        m.enabled = true;
                    }
                }
            }
            return __exception;
        }

        // Lets the attacker's weapon behaviour change the damage before it is dealt.
        [HarmonyPatch(typeof(HealthHandler), "TakeDamage", new Type[] { typeof(float), typeof(Controller), typeof(DamageType), typeof(bool), typeof(Vector3), typeof(Vector3) })]
        [HarmonyPrefix]
        private static void BeforeDamage(HealthHandler __instance, ref float damage, Controller damager, out WeaponBehaviour __state)
        {
            __state = null;
            if (!Local || damager == null)
            {
                return;
            }
            // The damager's Fighting is looked up on the controller's own object.
            Fighting f = damager.GetComponent<Fighting>();
            WeaponBehaviour b = f != null ? BehaviourOf(f.weapon) : null;
            if (b == null)
            {
                return;
            }
            Controller victim = __instance.transform.root.GetComponent<Controller>();
            try
            {
                // If ModifyDamage throws, the damage passes through unchanged. __state is still
                // set, so OnDamageDealt can follow.
                damage = b.ModifyDamage(victim, damage);
            }
            catch (Exception e)
            {
                Fail(b, "ModifyDamage", e);
            }
            __state = b;
        }

        [HarmonyPatch(typeof(HealthHandler), "TakeDamage", new Type[] { typeof(float), typeof(Controller), typeof(DamageType), typeof(bool), typeof(Vector3), typeof(Vector3) })]
        [HarmonyPostfix]
        private static void AfterDamage(HealthHandler __instance, bool __result, float damage, WeaponBehaviour __state)
        {
            // OnDamageDealt follows only when TakeDamage returned true.
            if (__state == null || !__result)
            {
                return;
            }
            Controller victim = __instance.transform.root.GetComponent<Controller>();
            // The kill is judged from the victim's health after the damage was taken.
            bool killed = __instance.health <= 0f;
            Call(__state, "OnDamageDealt", () => __state.OnDamageDealt(victim, damage, killed));
        }
    }

    // Marks a projectile spawned from a marked copy; each one registers itself
    // in Pending when it wakes.
    internal sealed class ShotMarker : MonoBehaviour
    {
        /// <summary>
        /// Shared, static list: filled by Awake on each spawned marked instance and cleared by
        /// BeforeShoot and AfterShoot.
        /// </summary>
        internal static readonly List<GameObject> Pending = new List<GameObject>();

        private void Awake()
        {
            // The marked copy sits under an inactive holder, so this runs only for the instances
            // the weapon spawns from it.
            Pending.Add(gameObject);
        }
    }
}
