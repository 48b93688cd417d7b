/*
 * Tests the bridge between the framework and the game's own projectiles: copying and firing a game
 * round for an owner, turning it on a deflecting surface, and the scaled grenade blast with its
 * fallback. Rounds are checked through the game components they carry: ProjectileCollision for
 * damage and damager, TeamHolder for team and RayCastForward for the hit mask. Shield sets up the
 * deflect tests, with player 0 holding the pistol and a thin wall between the players. Fire
 * presses the fire button and releases it one frame later.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class RoundsTests : GameTest
    {
        public RoundsTests(GameFixture f) : base(f) { }

        private static float Health(Controller c) { return c.GetComponent<HealthHandler>().health; }

        [Fact]
        public void AGameRoundFiredForAnOwnerHurtsOthersNotTheOwner()
        {
            Controller[] p = Join(0, 1);
            GameObject prefab = GameShots.Of(VanillaWeapon.Pistol);
            // The pistol's prefab is weapon 0's projectile.
            Assert.Same(Core.PrefabWeapon(0).projectile, prefab);
            int tweaks = 0;
            // Copies are cached by id: the second call returns the same object without running its
            // tweak, so tweaks stays 1. The copy is kept inactive, and the original's damage stays
            // 20.
            GameObject copy = GameShots.Copy(VanillaWeapon.Pistol, "t3.heavy", (pc, ray) => { pc.damage = 35f; tweaks++; });
            Assert.Same(copy, GameShots.Copy(VanillaWeapon.Pistol, "t3.heavy", (pc, ray) => tweaks++));
            Assert.Equal(1, tweaks);
            Assert.False(copy.activeInHierarchy);
            Assert.Equal(20f, prefab.GetComponent<ProjectileCollision>().damage);

            // From behind the owner, through it, at player 1.
            GameObject round = GameShots.Fire(copy, p[0], new Vector3(0f, 1f, -7f), Vector3.forward);
            // The firer becomes the damager, team 0 follows player 0, and the mask clears bit 8;
            // after the deflect below, team 1 clears bit 9.
            Assert.Same(p[0], round.GetComponent<ProjectileCollision>().damager);
            Assert.Equal(0, round.GetComponent<TeamHolder>().team);
            Assert.Equal(~(1 << 8), round.GetComponent<RayCastForward>().mask);
            EngineHost.Seconds(0.5f);
            // The owner isn't hurt by the round passing through it, and player 1 loses the copy's
            // 35.
            Assert.Equal(100f, Health(p[0]));
            Assert.Equal(65f, Health(p[1]));
        }

        // Player 0 fires the pistol at a wall between the players that player 1 owns.
        private static Collider Shield(out Controller[] p)
        {
            p = Join(0, 1);
            p[0].GetComponent<Fighting>().PickUpWeapon(0);
            EngineHost.Seconds(0.5f);
            // The wall is 0.2 deep and centred at z -4, so its near face is at -4.1, where the
            // deflect test records the hit.
            return World.AddWall(new Vector3(0f, 1f, -4f), new Vector3(1f, 3f, 0.2f)).GetComponent<Collider>();
        }

        private static void Fire(Controller c)
        {
            c.PlayerActions.PunchOrFire.SetState(true);
            EngineHost.Frame();
            c.PlayerActions.PunchOrFire.SetState(false);
        }

        [Fact]
        public void ADeflectingSurfaceTakesOverAndTurnsAGameRound()
        {
            Collider wall = Shield(out Controller[] p);
            try
            {
                // Slightly upward and back toward the shooter; the round is checked to face this
                // way after the deflect.
                Vector3 back = new Vector3(0f, 0.12f, -1f).normalized;
                var at = new List<Vector3>();
                // at.Add receives the hit point checked below, and the last function gives the new
                // direction for a hit.
                Deflect.Add(wall, () => true, () => p[1], at.Add, hit => back);
                Fire(p[0]);
                while (at.Count == 0) EngineHost.Frame();
                RayCastForward round = UnityEngine.Object.FindObjectOfType<RayCastForward>();
                Assert.Equal(-4.1f, at[0].z, 2);
                Assert.Equal(0f, Vector3.Angle(back, round.transform.forward), 1);
                // Player 1 takes over as damager and team, and the mask moves to bit 9.
                Assert.Same(p[1], round.GetComponent<ProjectileCollision>().damager);
                Assert.Equal(1, round.GetComponent<TeamHolder>().team);
                Assert.Equal(~(1 << 9), round.mask);
                EngineHost.Seconds(0.5f);
                // The turned round costs player 0 the pistol's 20, credited to player 1.
                Assert.Equal(80f, Health(p[0]));
                Assert.Same(p[1], p[0].GetComponent<HealthHandler>().lastDamager);
            }
            finally { UnityEngine.Object.DestroyImmediate(wall.gameObject); }
        }

        [Fact]
        public void AThrowingOnDeflectKeepsTheRoundAndAnOffSurfaceStopsIt()
        {
            Collider wall = Shield(out Controller[] p);
            try
            {
                bool on = true;
                // The effect throws on every hit, yet the deflect still happens and the failure is
                // logged once.
                Deflect.Add(wall, () => on, () => p[1], hit => throw new InvalidOperationException("boom"),
                    hit => new Vector3(0f, 0.12f, -1f));
                Fire(p[0]);
                EngineHost.Seconds(0.5f);
                Assert.Equal(80f, Health(p[0]));
                Assert.Single(Log.Lines, l => l.Contains("A deflect effect failed"));
                // With the surface off, neither player loses health from the second round.
                on = false;
                Fire(p[0]);
                EngineHost.Seconds(0.5f);
                Assert.Equal(80f, Health(p[0]));
                Assert.Equal(100f, Health(p[1]));
            }
            finally { UnityEngine.Object.DestroyImmediate(wall.gameObject); }
        }

        [Fact]
        public void GameBlastScalesTheGrenadeExplosion()
        {
            Controller[] p = Join(0, 1);
            // Scale 0.5 halves the game's radius of 4 to 2, and the point moves to x 0.
            GameObject blast = Blast.Game(new Vector3(3f, 1f, -2f), p[0], 0.5f, 30f);
            Explosion e = blast.GetComponent<Explosion>();
            Assert.Equal(new Vector3(0f, 1f, -2f), blast.transform.position);
            Assert.Same(p[0], e.damager);
            Assert.Equal(2f, e.radius);
            Assert.Equal(7.5f, e.force);
            EngineHost.Frame();
            // Player 1 loses 30 within a single frame.
            Assert.Equal(70f, Health(p[1]));
            Assert.Equal(100f, Health(p[0])); // 3.55 away: inside the game's 4, outside the asked 2
        }

        [Fact]
        public void GameBlastWithoutTheExplosionFallsBackToACustomBlast()
        {
            Controller[] p = Join(0, 1);
            // The private cache is cleared and the launcher (weapon 3) loses its projectile, so no
            // game explosion can be found.
            FieldInfo cache = typeof(Blast).GetField("explosion", BindingFlags.NonPublic | BindingFlags.Static);
            Weapon launcher = Core.PrefabWeapon(3);
            GameObject grenade = launcher.projectile;
            try
            {
                cache.SetValue(null, null);
                launcher.projectile = null;
                // With no game explosion, Game returns null, but a custom blast still costs player
                // 1 30 and spares the owner.
                Assert.Null(Blast.Game(new Vector3(0f, 1f, -2f), p[0], 0.5f, 3f));
                Assert.Equal(70f, Health(p[1]));
                Assert.Equal(100f, Health(p[0]));
            }
            finally
            {
                launcher.projectile = grenade;
                // Cleared again so the next call looks the explosion up from the restored prefab.
                cache.SetValue(null, null);
            }
        }
    }
}
