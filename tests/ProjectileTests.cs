/*
 * Drives the framework's own projectiles and deployables through real engine frames and checks
 * where they fly, whom they hurt and when they go away. Shot and Mine subclass the framework types
 * only to count the hooks the engine calls and to record what they saw. Shot's Bouncy flag swaps
 * the wall stop for a half-speed bounce. Each test joins players through the GameTest base, fires
 * or places objects, advances time with EngineHost, then reads health, velocities and counters.
 * Tests that add walls, crates or mines remove them, and kill leftover shots, in finally blocks so
 * nothing leaks into later tests.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class ProjectileTests : GameTest
    {
        public ProjectileTests(GameFixture f) : base(f) { }

        /// <summary>
        /// Counts each hook call before passing it on to the base behavior, so a test can tell a
        /// wall stop from an object hit or a block. At keeps the position at the last wall hit.
        /// With Bouncy set, a wall hit calls Bounce with 0.5 instead of the base wall handling,
        /// which the wall test sees as a z speed of 20 turning into -10.
        /// </summary>
        private sealed class Shot : Projectile
        {
            public int Walls, Objects, Blocks;
            public Vector3 At;
            public bool Bouncy;
            protected override void OnHitWall(RaycastHit h) { Walls++; At = transform.position; if (Bouncy) Bounce(h, 0.5f); else base.OnHitWall(h); }
            protected override void OnHitObject(Rigidbody rb, RaycastHit h) { Objects++; base.OnHitObject(rb, h); }
            protected override void OnBlocked(Controller by) { Blocks++; base.OnBlocked(by); }
        }

        /// <summary>
        /// Records every controller the deployable reports as near, in order and with repeats, so a
        /// test can check who it noticed.
        /// </summary>
        private sealed class Mine : Deployable
        {
            public readonly List<Controller> Near = new List<Controller>();
            protected override void OnPlayerNear(Controller c) { Near.Add(c); }
        }

        private static float Health(Controller c) => c.GetComponent<HealthHandler>().health;

        /// <summary>
        /// Fires along +z at the given speed with no model or color, and a negative speed fires
        /// along -z. Pierce is set right after the spawn, before any frame runs.
        /// </summary>
        private static Shot Fire(Controller owner, Vector3 from, float speed, bool pierce = false)
        {
            Shot s = Projectile.Fire<Shot>(owner, from, Vector3.forward * speed);
            s.Pierce = pierce;
            return s;
        }

        [Fact]
        public void ShotFliesAndHitsAPlayerOnce()
        {
            Controller[] p = Join(0, 1);
            Vector3 from = Players.Center(p[0]);
            Shot s = Projectile.Fire<Shot>(p[0], from + Vector3.right, new Vector3(3f, 0f, 20f),
                new WeaponModel().Ball(Vector3.zero, 0.2f), Color.red);
            s.Gravity = 1f;
            s.Drag = 1f;
            Assert.NotNull(s.transform.Find("Look/collider (wf 0)").GetComponent<MeshRenderer>());
            Assert.Equal(0.15f, s.GetComponent<TrailRenderer>().time);
            EngineHost.Frame();
            // With a 0.02 s step, gravity adds g times 0.02 to the velocity, then drag 1 scales it
            // by 1 - 0.02 = 0.98. The sideways 3 and the one-unit right offset are both left out
            // of the expected position.
            Vector3 v = (Vector3.forward * 20f + Physics.gravity * 0.02f) * 0.98f; // on the plane, a physics step
            Assert.True((from + v * 0.02f - s.transform.position).magnitude < 1e-4f);
            // Twelve more frames carry the shot past its shooter unharmed and into player 1, who
            // loses 30 once.
            EngineHost.Frames(12);
            Assert.Equal(100f, Health(p[0])); // its shooter passed
            Assert.Equal(70f, Health(p[1]));
            Assert.True(Players.Torso(p[1]).velocity.z > 9f); // Push 10 along the flight
            Assert.True(s.Dead);
            // 0.25 s outlasts the 0.15 s trail time checked above; only then is the object gone,
            // as Unity's == null check shows.
            EngineHost.Seconds(0.25f);
            Assert.True(s == null); // after its trail
        }

        [Fact]
        public void ShotsPierceSpareTheShooterStopAtGunsAndTurnOnGuards()
        {
            Controller[] p = Join(0, 1, 2);
            Shot pierce = Fire(p[0], Players.Center(p[0]), 20f, true);
            pierce.Life = 0.5f;
            // 24 steps of 0.02 s make 0.48 s, still under the 0.5 s Life, and each player in line
            // loses 30 once; two more frames reach 0.52 s.
            EngineHost.Frames(24); // a physics step a frame
            Assert.Equal(70f, Health(p[1]));
            Assert.Equal(70f, Health(p[2]));
            Assert.False(pierce.Dead);
            EngineHost.Frames(2);
            Assert.True(pierce.Dead); // its Life is up

            // A slow shot from inside player 1 stays on it: 12 frames (0.24 s) leave it unharmed
            // and 14 frames (0.28 s) cost 30, so the grace ends between the two.
            Shot own = Fire(p[1], Players.Center(p[1]), 1f);
            EngineHost.Frames(12);
            Assert.Equal(70f, Health(p[1]));
            EngineHost.Frames(2);
            Assert.Equal(40f, Health(p[1])); // after OwnerGrace

            // Player 2 stays at the 70 left by the piercing shot, so the held gun stops even a
            // piercing shot before it reaches player 2.
            p[2].GetComponent<Fighting>().PickUpWeapon(0);
            Shot gun = Fire(p[0], new Vector3(0f, 1f, 5f), -20f, true);
            EngineHost.Frames(10);
            Assert.True(gun.Dead);
            Assert.Equal(70f, Health(p[2]));

            // Player 1 faces back toward the shooter and holds Block for a frame before the shot
            // leaves, so the block is up when the shot arrives.
            p[1].GetComponentInChildren<AimTarget>().transform.rotation = Quaternion.LookRotation(Vector3.back);
            p[1].PlayerActions.Block.SetState(true);
            EngineHost.Frame();
            Shot back = Fire(p[0], Players.Center(p[0]), 20f);
            EngineHost.Frames(20);
            Assert.Equal(1, back.Blocks);
            Assert.Equal(40f, Health(p[1]));
            Assert.Equal(70f, Health(p[0])); // sent back by its new owner
        }

        [Fact]
        public void ShotsMeetWallsObjectsAndDeflectors()
        {
            Controller[] p = Join(0, 1);
            GameObject wall = World.AddWall(new Vector3(0f, 1f, 13f), new Vector3(1f, 4f, 1f));
            GameObject crate = GameObject.CreatePrimitive(PrimitiveType.Cube);
            crate.transform.position = new Vector3(0f, 5f, 3f);
            crate.AddComponent<Rigidbody>().mass = 2f;
            GameObject shield = GameObject.CreatePrimitive(PrimitiveType.Cube);
            shield.transform.position = new Vector3(0f, 9f, 3f);
            try
            {
                // Ownerless shots at two heights: the lower one stops at the wall, and the bouncy
                // one loses half its speed and reverses.
                Shot hit = Fire(null, new Vector3(0f, 1f, 8f), 20f);
                Shot bounce = Fire(null, new Vector3(0f, 2f, 8f), 20f);
                bounce.Bouncy = true;
                EngineHost.Frames(20);
                Assert.True(hit.Dead && hit.Walls == 1);
                // At is set in OnHitWall before the base handling, so it is where the shot stood
                // at the hit.
                Assert.Equal(12.38f, hit.At.z, 3); // stopped at the wall
                Assert.False(bounce.Dead);
                Assert.Equal(-10f, bounce.Velocity.z, 3);

                // Fired at the crate's height, so exactly one object hit is counted.
                Shot push = Fire(p[0], new Vector3(0f, 5f, 0f), 20f);
                EngineHost.Frames(10);
                Assert.Equal(1, push.Objects);
                Assert.Equal(10f * 30f / 2f, crate.GetComponent<Rigidbody>().velocity.z, 2); // Push * 30 over its mass

                // With a null second argument the surface still turns shots, as the next asserts
                // show. The shot that meets it takes player 1 as owner and reverses at the same
                // speed.
                Deflect.Add(shield.GetComponent<Collider>(), null, () => p[1]);
                Shot turned = Fire(p[0], new Vector3(0f, 9f, 0f), 20f);
                EngineHost.Frames(10);
                Assert.Same(p[1], turned.Owner);
                Assert.Equal(-20f, turned.Velocity.z, 3);
                Shot passes = Fire(p[1], new Vector3(0f, 9f, 0f), 20f);
                EngineHost.Frames(10);
                Assert.Equal(1, passes.Walls); // its owner's surface is plain wall to it

                turned.Redirect(p[0], new Vector3(1f, 0f, 0f)); // nothing on the plane: ignored
                // Only the y and z parts count and the speed of 20 stays: (5, 3, 4) gives (0, 3,
                // 4) of length 5, so 20 * (0, 0.6, 0.8) = (0, 12, 16). Ownership moves to player
                // 0.
                turned.Redirect(p[0], new Vector3(5f, 3f, 4f));
                Assert.Same(p[0], turned.Owner);
                Assert.True((new Vector3(0f, 12f, 16f) - turned.Velocity).magnitude < 1e-4f);

                // The shield, still owned by player 1, now stands two units ahead of player 0, so
                // player 0's own shot is turned straight back.
                shield.transform.position = Players.Center(p[0]) + Vector3.forward * 2f;
                Fire(p[0], Players.Center(p[0]), 20f);
                EngineHost.Frames(12);
                Assert.Equal(70f, Health(p[0])); // turned by P2's surface, it flies back into P1
            }
            finally
            {
                // Kills leftover shots, the bouncing one included, before the scene objects are
                // destroyed.
                foreach (Shot s in Object.FindObjectsOfType<Shot>()) s.Die();
                Object.DestroyImmediate(wall);
                Object.DestroyImmediate(crate);
                Object.DestroyImmediate(shield);
            }
        }

        [Fact]
        public void DeployablesLandArmTriggerExpireAndKeepACap()
        {
            Controller[] p = Join(0, 1);
            GameObject floor = World.AddWall(new Vector3(0f, -0.5f, 0f), new Vector3(1f, 1f, 40f));
            var all = new List<Mine>();
            try
            {
                // Placed with true and Vector3.up, the mine is moved to x 0 and down onto the
                // floor's top at y 0. The call below without them keeps the given point.
                Mine m = Deployable.Place<Mine>(p[0], new Vector3(2f, 3f, -2f), new WeaponModel().Box(Vector3.zero, Vector3.one), true, Vector3.up);
                all.Add(m);
                Assert.Equal(new Vector3(0f, 0f, -2f), m.transform.position);
                Assert.Equal(new Vector3(0f, 9f, -2f), Deployable.Place<Mine>(p[1], new Vector3(0f, 9f, -2f), null).transform.position);
                var block = new MaterialPropertyBlock();
                // Child 1 of the mine is read as its lamp, and its color is checked through a
                // property block.
                Renderer lamp = m.transform.GetChild(1).GetComponent<Renderer>();
                Moves.Teleport(p[0], new Vector3(0f, 0f, 4f)); // next to p1
                // 0.7 s is too early to arm, so nothing is reported near. By 0.85 s the mine is
                // armed and reports player 1 but not its owner.
                EngineHost.Seconds(0.7f);
                Assert.Empty(m.Near);
                lamp.GetPropertyBlock(block);
                Assert.Equal(Players.ColorOf(p[0]).g * 1.59f, block.GetColor("_Color").g, 3); // unarmed blink, the light half
                EngineHost.Seconds(0.15f);
                Assert.True(m.Armed);
                Assert.NotEmpty(m.Near);
                Assert.All(m.Near, c => Assert.Same(p[1], c));
                // Setting TriggeredByOwner lets the owner count as near within one frame.
                m.TriggeredByOwner = true;
                EngineHost.Frame();
                Assert.Contains(p[0], m.Near);

                // Three more from the same owner make four. One frame later the first is destroyed
                // and the second kept, so the cap here is three per owner.
                for (int i = 0; i < 3; i++) all.Add(Deployable.Place<Mine>(p[0], new Vector3(0f, 1f, 10f + i), null));
                EngineHost.Frame();
                Assert.True(m == null); // the oldest of four
                Assert.NotNull(all[1]);
                // A Life of 1 s removes the newest mine once that second passes.
                all[3].Life = 1f;
                EngineHost.Seconds(1f);
                Assert.True(all[3] == null);
            }
            finally
            {
                Object.DestroyImmediate(floor);
                // Remove is called on every mine still in the scene, not only those in the list.
                foreach (Mine m in Object.FindObjectsOfType<Mine>()) m.Remove();
            }
        }
    }
}
