/*
 * Checks that weapons registered through WeaponRegistry are built into every joined player's
 * weapon list, and that the HookProbe behaviour on them receives the framework's hooks in the
 * expected order. The constructor registers four definitions once per process and reloads the menu
 * so later tests can find them by registry index. The static armed and configured lists collect
 * the PlayerArmed event and the definitions' callbacks. Each test arms a player, drives input with
 * Press and the EngineHost frame clock, then compares HookProbe.Calls, shot counts, bullets or
 * health with expected values.
 */
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    /// <summary>Notes every hook the framework calls on a player's copy; seconds as frames.</summary>
    public sealed class HookProbe : WeaponBehaviour
    {
        /// <summary>
        /// Take is what OnAttack returns, Free turns CountsAsShot off, and Fail makes every hook
        /// throw after noting itself, so failure logging can be tested while Calls still shows the
        /// hook ran.
        /// </summary>
        public bool Take, Free, Fail;
        /// <summary>
        /// Added by ModifyDamage to whatever damage the framework passes in.
        /// </summary>
        public float Extra;
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// Records the call before any throw, so a failing hook still leaves its name in Calls.
        /// </summary>
        private void Note(string s)
        {
            Calls.Add(s);
            if (Fail) throw new InvalidOperationException(s);
        }

        /// <summary>
        /// Turns seconds into whole frames at 60 per second with a leading space: 1/60 s gives "
        /// 1", 32/60 s gives " 32".
        /// </summary>
        private static string F(float s) { return " " + Mathf.RoundToInt(s * 60f); }

        public override bool OnAttack() { Note("attack"); return Take; }
        public override bool CountsAsShot => !Free;
        public override void AfterAttack() { Note("after"); }
        public override void OnAttackHeld(float s) { Note("held" + F(s)); }
        public override void OnAttackReleased(float s) { Note("released" + F(s)); }
        public override void OnAltPressed() { Note("alt"); }
        public override void OnAltHeld(float s) { Note("alt held" + F(s)); }
        public override void OnAltReleased(float s) { Note("alt released" + F(s)); }
        public override void OnShot(GameObject shot) { Note("shot " + shot.name); }
        public override void OnEquip() { Note("equip"); }
        /// <summary>
        /// Records whether the component was still enabled when the hook ran, which separates a
        /// plain drop from other ways of losing the weapon.
        /// </summary>
        public override void OnUnequip() { Note("unequip " + enabled); }
        public override float ModifyDamage(Controller victim, float damage) { Note("modify"); return damage + Extra; }
        /// <summary>
        /// Records the victim's playerID, the final damage after ModifyDamage, and whether the hit
        /// killed.
        /// </summary>
        public override void OnDamageDealt(Controller v, float damage, bool killed) { Note("dealt " + v.playerID + " " + damage + " " + killed); }
    }

    public sealed class FightTests : GameTest
    {
        /// <summary>
        /// Static because the PlayerArmed subscription is made once, while xUnit creates a new
        /// FightTests instance for every test.
        /// </summary>
        private static readonly List<Controller> armed = new List<Controller>();
        private static readonly List<string> configured = new List<string>();
        /// <summary>
        /// hook doubles as the once-only guard for registration, so definitions and the event
        /// handler are not added twice.
        /// </summary>
        private static WeaponInfo hook, charger, bow;

        public FightTests(GameFixture f) : base(f)
        {
            if (hook != null) return;
            WeaponRegistry.PlayerArmed += armed.Add;
            hook = WeaponRegistry.Add(new WeaponDefinition("t3.hook", "Hook Gun", VanillaWeapon.Pistol)
            {
                Category = "testarms", Rarity = 0, Ammo = 5, Cooldown = 0.3f, SoundsFrom = VanillaWeapon.Sniper,
                DrawSounds = new AudioClip[0], Pitch = 1.5f, Tint = Color.red, Behaviour = typeof(HookProbe),
                Model = new WeaponModel { Muzzle = new Vector3(0f, 0.1f, 0.6f) }.Box(Vector3.zero, Vector3.one * 0.1f),
                ConfigureModel = go => configured.Add("model " + go.name),
                Configure = w => configured.Add("weapon " + w.name),
            });
            // Built from an existing game weapon, so it changes that game slot in place instead of
            // adding one, and its Configure throws to test failure logging.
            WeaponDefinition ring = WeaponDefinition.FromExisting("t3.ring", "Ring", VanillaWeapon.HalloweenRing);
            ring.Rarity = 0;
            ring.Ammo = 3;
            ring.Behaviour = typeof(HookProbe);
            ring.Configure = w => throw new InvalidOperationException("no");
            WeaponRegistry.Add(ring);
            // A weapon with its own ChargeTime and a behaviour, so tests can read
            // HookProbe.Charge.
            charger = WeaponRegistry.Add(new WeaponDefinition("t3.charge", "Charger", VanillaWeapon.Pistol)
                { Category = "testarms", Rarity = 0, ChargeTime = 0.5f, Behaviour = typeof(HookProbe) });
            // A game charged weapon whose ChargePower scales the charge the game computes.
            bow = WeaponRegistry.Add(new WeaponDefinition("t3.bow", "Long Bow", VanillaWeapon.Bow)
                { Category = "testarms", Rarity = 0, ChargePower = 0.5f });
            // Rebuilding the menu and running two frames makes the new definitions take part;
            // clearing the log keeps build messages out of later log assertions.
            World.ReloadMenu();
            EngineHost.Frames(2);
            Log.Clear();
        }

        /// <summary>
        /// Joins player 0, picks up the weapon by its registry Index and runs half a second of
        /// frames before returning the Fighting component.
        /// </summary>
        private static Fighting Armed(WeaponInfo w)
        {
            Fighting f = Join(0)[0].GetComponent<Fighting>();
            f.PickUpWeapon(w.Index);
            EngineHost.Seconds(0.5f);
            return f;
        }

        // Held for n frames, then let go (one more frame).
        private static void Press(PlayerAction a, int n)
        {
            a.SetState(true);
            EngineHost.Frames(n);
            a.SetState(false);
            // The frame after release lets the release be seen, so with n = 1 the probe notes
            // "held 1" and then "released 1".
            EngineHost.Frame();
        }

        /// <summary>
        /// Reads the behaviour on the weapon currently held, so it must follow PickUpWeapon.
        /// </summary>
        private static HookProbe Probe(Fighting f) { return f.weapon.GetComponent<HookProbe>(); }

        private static CharacterActions Pad(Fighting f) { return f.GetComponent<Controller>().PlayerActions; }

        [Fact]
        public void JoiningArmsThePlayerWithAddedWeapons()
        {
            // The static lists gather across tests and must be emptied before this join.
            armed.Clear();
            configured.Clear();
            Controller p = Join(0)[0];
            Transform weapons = p.GetComponentInChildren<Weapons>(true).transform;
            Weapon w = weapons.GetChild(hook.Index).GetComponent<Weapon>();
            // Child 5 is read as the SoundsFrom source: clips and volumeFix must match it, while
            // drawSounds and pitch come from the definition.
            Weapon sniper = weapons.GetChild(5).GetComponent<Weapon>();

            Assert.Equal(hook.Index + " Hook Gun", w.name);
            // One join raises PlayerArmed exactly once, with that controller.
            Assert.Equal(new[] { p }, armed);
            Assert.Equal(5, w.startBullets);
            Assert.Equal(0.3f, w.cd);
            Assert.Equal(sniper.clips, w.clips); // SoundsFrom first, then its own
            Assert.Equal(sniper.volumeFix, w.volumeFix);
            Assert.Empty(w.drawSounds);
            Assert.Equal(1.5f, w.pitchFix);
            Assert.Equal(new Vector3(0f, 0.1f, 0.6f), w.GetComponentInChildren<Shoot>(true).transform.localPosition);
            Assert.True(w.GetComponentInChildren<MeshRenderer>(true).sharedMaterial.color.r > 0.5f);
            // ConfigureModel runs before Configure, and both receive the built weapon.
            Assert.Equal(new[] { "model " + w.name, "weapon " + w.name }, configured);
            Assert.Same(hook, w.GetComponent<HookProbe>().Info);
        }

        [Fact]
        public void ExistingSlotsChangeInPlaceAFailingConfigureIsOneLineAndNetworkGetsNothing()
        {
            Transform weapons = Join(0)[0].GetComponentInChildren<Weapons>(true).transform;
            Weapon ring = weapons.GetChild(46).GetComponent<Weapon>();
            Assert.Equal("46 Halloween Ring", ring.name);
            Assert.Equal(3, ring.startBullets);
            Assert.NotNull(ring.GetComponent<HookProbe>());
            // The log was cleared before this test, so the line comes from this join, and a
            // failing Configure leaves exactly one line.
            Assert.Single(Log.Lines, l => l.Contains("t3.ring: Configure failed"));

            armed.Clear();
            // In a network match the join gets only the game's weapons, the ring slot keeps the
            // game's ammo, and PlayerArmed is not raised.
            MatchmakingHandler.IsNetworkMatch = true;
            weapons = Join(1)[0].GetComponentInChildren<Weapons>(true).transform;
            Assert.Equal(Core.VanillaCount, weapons.childCount);
            Assert.Equal(6, weapons.GetChild(46).GetComponent<Weapon>().startBullets);
            Assert.Empty(armed);
        }

        [Fact]
        public void FiringAWeaponWithABehaviourRunsItsHooks()
        {
            Controller[] p = Join(0, 1);
            // inFight true with stillInMenu false makes a local fight, where hooks run.
            GameManager.inFight = true;
            GameManager.stillInMenu = false;
            Fighting f = p[0].GetComponent<Fighting>();
            f.PickUpWeapon(hook.Index);
            HookProbe b = Probe(f);
            // With Extra 80 the hit reaches the framework as 100 in the dealt note and leaves
            // player 1 at 0 health.
            b.Extra = 80f;
            EngineHost.Seconds(0.5f);
            Press(Pad(f).PunchOrFire, 1);
            EngineHost.Seconds(0.5f);
            // Switching to slot 0 unequips the hook gun and produces the final "unequip True".
            f.PickUpWeapon(0);

            string calls = string.Join(",", b.Calls);
            Assert.StartsWith("equip,attack,shot Bullet(Clone),after,held 1,released 1,", calls);
            Assert.EndsWith(",modify,dealt 1 100 True,unequip True", calls);
            Assert.Equal(0f, p[1].GetComponent<HealthHandler>().health);
        }

        [Fact]
        public void OnAttackTakesOrLeavesTheAttackAndAltHooksCountTheHold()
        {
            Fighting f = Armed(hook);
            HookProbe b = Probe(f);
            CharacterActions pad = Pad(f);
            // When OnAttack takes the attack no shot is fired, yet a bullet is spent (5 to 4) and
            // the cooldown counter restarts.
            b.Take = true;
            Press(pad.PunchOrFire, 1);
            Assert.Equal(0, f.weapon.shotsFired);
            Assert.Equal(4, Access.BulletsLeft.Invoke(f));
            Assert.True(f.counter < 0.05f);
            // Pressed during the cooldown, so OnAttack must not run.
            Press(pad.PunchOrFire, 1); // cooling down
            // Block drives the alt hooks: 30 frames of waiting plus the two frames of Press give
            // "alt released 32".
            pad.Block.SetState(true);
            EngineHost.Seconds(0.5f);
            Press(pad.PunchOrFire, 1); // blocking
            pad.Block.SetState(false);
            EngineHost.Frame();
            // A single "attack" shows that neither the cooldown press nor the press while blocking
            // reached OnAttack.
            Assert.Single(b.Calls, "attack");
            Assert.Contains(",alt,alt held 1,alt held 2,", string.Join(",", b.Calls));
            Assert.Equal("alt released 32", b.Calls[b.Calls.Count - 1]);

            // Free makes CountsAsShot false, so a taken attack costs no bullet and the count stays
            // at 4.
            b.Free = true;
            Press(pad.PunchOrFire, 1);
            Assert.Equal(4, Access.BulletsLeft.Invoke(f));
            // With Take false the game fires itself: one shot, one more bullet spent, and the only
            // AfterAttack call.
            b.Take = false;
            EngineHost.Seconds(0.5f);
            Press(pad.PunchOrFire, 1);
            Assert.Equal(1, f.weapon.shotsFired);
            Assert.Equal(3, Access.BulletsLeft.Invoke(f));
            Assert.Single(b.Calls, "after");
            EngineHost.Seconds(0.3f);
        }

        [Fact]
        public void FailingHooksAreLoggedOnceAndTheGameAttacks()
        {
            Fighting f = Armed(hook);
            HookProbe b = Probe(f);
            GameObject round = f.weapon.projectile;
            // Every hook throws and OnAttack would take the attack, yet both presses still fire
            // and the projectile stays the weapon's own.
            b.Fail = b.Take = true;
            Press(Pad(f).PunchOrFire, 1);
            EngineHost.Seconds(0.5f);
            Press(Pad(f).PunchOrFire, 1);
            EngineHost.Seconds(0.3f);

            Assert.Equal(2, f.weapon.shotsFired);
            Assert.Same(round, f.weapon.projectile);
            Assert.Equal(2, b.Calls.FindAll(c => c == "shot Bullet(Clone)").Count);
            // Each failing hook is logged once over two attacks; held and released share one
            // entry.
            foreach (string m in new[] { "OnAttack", "OnShot", "AfterAttack", "OnAttackHeld/Released" })
                Assert.Single(Log.Lines, l => l.Contains("HookProbe." + m + " failed"));
        }

        [Fact]
        public void DropsAndDisarmsUnequipAndAPlainDropSwitchesScriptsOff()
        {
            Fighting f = Armed(hook);
            HookProbe b = Probe(f);
            // The same HookProbe is reused on each pickup, so b collects all three equips: the
            // unequip note is False for ThrowWeapon(true), but the component is enabled again
            // afterwards.
            f.ThrowWeapon(true);
            Assert.True(b.enabled);
            f.PickUpWeapon(hook.Index);
            f.ThrowWeapon(false);
            f.PickUpWeapon(hook.Index);
            f.Dissarm();
            Assert.Equal("equip,unequip False,equip,unequip True,equip,unequip True", string.Join(",", b.Calls));
        }

        [Fact]
        public void OutsideALocalMatchNoHooksRun()
        {
            Fighting f = Armed(hook);
            HookProbe b = Probe(f);
            // With inFight still false from the base constructor, Block gives no alt hooks.
            GameManager.stillInMenu = false; // neither in the menu nor in a fight: no input hooks
            Press(Pad(f).Block, 2);
            b.Take = true;
            b.Extra = 50f;
            // In a network match neither input hooks nor ModifyDamage run: only "equip" is noted,
            // and player 1 loses only the game's own damage.
            MatchmakingHandler.IsNetworkMatch = true;
            Controller p1 = Join(1)[0];
            Press(Pad(f).PunchOrFire, 2);
            Press(Pad(f).Block, 2);
            EngineHost.Seconds(0.5f);
            f.Dissarm();
            Assert.Equal(new[] { "equip" }, b.Calls);
            Assert.Equal(80f, p1.GetComponent<HealthHandler>().health);
        }

        [Fact]
        public void HoldingFireChargesAndReleaseAttacks()
        {
            Fighting f = Armed(charger);
            HookProbe b = Probe(f);
            PlayerAction fire = Pad(f).PunchOrFire;
            fire.SetState(true);
            // Half of the 0.5 s ChargeTime gives Charge 0.5 while nothing has fired yet.
            EngineHost.Seconds(0.25f);
            Assert.Equal(0.5f, b.Charge, 3);
            Assert.Equal(0, f.weapon.shotsFired);
            // Releasing fires once and resets Charge to 0.
            fire.SetState(false);
            EngineHost.Frame();
            Assert.Equal(1, f.weapon.shotsFired);
            Assert.Equal(0f, b.Charge);
            EngineHost.Seconds(0.5f);
            Press(fire, 2); // no least charge for an added weapon
            Assert.Equal(2, f.weapon.shotsFired);
            EngineHost.Seconds(0.3f);
        }

        [Fact]
        public void GameChargedWeaponsScaleTheirChargeAndNeedFifteenHundredths()
        {
            Fighting f = Armed(bow);
            Weapon w = f.weapon;
            PlayerAction fire = Pad(f).PunchOrFire;
            fire.SetState(true);
            EngineHost.Seconds(0.3f); // half of the 0.6 s a game weapon takes
            // After another second the charge stops at ChargePower 0.5.
            Assert.Equal(0.25f, w.currentCharge, 3); // 0.5 x maxChargeTime 1 x ChargePower 0.5
            EngineHost.Seconds(1f);
            Assert.Equal(0.5f, w.currentCharge, 3);
            fire.SetState(false);
            EngineHost.Frame();
            Assert.Equal(1, w.shotsFired);
            Assert.Equal(0f, w.currentCharge);

            EngineHost.Seconds(0.6f);
            // 36 frames is the 0.6 s full charge, so 5 frames (about 0.139) stays under 0.15 and
            // does not fire, while 6 frames (about 0.167) fires.
            Press(fire, 5); // 5 / 36 of a charge
            Assert.Equal(1, w.shotsFired);
            Press(fire, 6);
            Assert.Equal(2, w.shotsFired);
            EngineHost.Seconds(0.3f);
        }
    }
}
