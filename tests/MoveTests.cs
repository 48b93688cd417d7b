/*
 * Checks the helpers for moves: Hits finds and damages players and destructible pieces, Moves
 * measures clearance and moves, pins or hangs bodies, Status applies stuns and damage over time,
 * and Players looks players up. Tests join players at their default places, so player 1's centre
 * is (0, 1, -2), and time everything with EngineHost frames. Walls and pieces made in a test are
 * destroyed in finally blocks so later tests start empty.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class MoveTests : GameTest
    {
        public MoveTests(GameFixture f) : base(f) { }

        private static float Health(Controller c) => c.GetComponent<HealthHandler>().health;

        [Fact]
        public void HitsFindPlayersPartsGuardsAndPieces()
        {
            Controller[] p = Join(0, 1, 2);
            Vector3 from = Players.Center(p[0]), to = from + Vector3.forward * 5f;
            // A 0.3-wide line five units forward from player 0 hits only player 1, on its torso,
            // while the extra true argument gives two hits.
            var line = Hits.AlongLine(p[0], from, to, 0.3f);
            Assert.Equal(p[1], Assert.Single(line).Victim);
            Assert.Same(Players.Torso(p[1]).GetComponent<BodyPart>(), line[0].Part);
            Assert.Equal(2, Hits.AlongLine(p[0], from, to, 0.3f, true).Count);
            // Nearest part: a leg; the head moves to the torso close by.
            Vector3 leg = p[1].transform.position + new Vector3(0f, 0.2f, -0.15f);
            Assert.Equal("LeftLeg", Assert.Single(Hits.InRadius(p[0], leg, 0.1f)).Part.name);
            Assert.Equal("Torso", Hits.InRadius(p[0], p[1].transform.position + Vector3.up * 1.6f, 0.1f)[0].Part.name);

            // 10 damage takes player 1 from 100 to 90, and the call returns true.
            Assert.True(Hits.Damage(p[0], line[0], 10f, Vector3.forward));
            Assert.Equal(90f, Health(p[1]));
            BlockHandler guard = p[1].GetComponent<BlockHandler>();
            p[1].GetComponentInChildren<AimTarget>().transform.rotation = Quaternion.LookRotation(Vector3.back);
            p[1].PlayerActions.Block.SetState(true); // the guard faces the aim
            EngineHost.Frame();
            Assert.False(Hits.Blocks(p[1], Vector3.back)); // from behind
            // A blocked hit returns false, deals nothing and is counted on the guard.
            Assert.False(Hits.Damage(p[0], line[0], 10f, Vector3.forward));
            Assert.Equal(1, guard.blockCount);
            EngineHost.Seconds(0.35f);
            Assert.True(Hits.Damage(p[0], line[0], 10f, Vector3.forward)); // an old guard
            p[1].PlayerActions.Block.SetState(false);
            p[2].GetComponent<CharacterInformation>().isDead = true;
            // Dead players are left out of radius searches.
            Assert.Empty(Hits.InRadius(p[0], Players.Center(p[2]), 0.5f));

            // b is a copy of a made before the Strut child is added, so only a has a child
            // collider.
            GameObject a = new GameObject("A", typeof(Rigidbody), typeof(DestructiblePiece), typeof(BoxCollider)), b = Object.Instantiate(a);
            new GameObject("Strut", typeof(BoxCollider)).transform.SetParent(a.transform, false);
            a.transform.position = new Vector3(0f, 5f, 0f);
            b.transform.position = new Vector3(0f, 5f, 2f);
            try
            {
                // The line from z -1 to 3 passes both pieces, at z 0 and z 2; b records player 0
                // as its damager.
                Hits.BreakAlong(new Vector3(0f, 5f, -1f), new Vector3(0f, 5f, 3f), 0.3f, 10f, p[0]);
                Assert.Equal(30f, a.GetComponent<DestructiblePiece>().health); // once, doubled
                Assert.Same(p[0], b.GetComponent<DestructiblePiece>().damager);
                // Breaking a directly lowers its health to 15, and breaking through the child
                // collider reaches the parent piece, which is gone after a frame.
                Assert.True(Hits.Break(a.GetComponent<Collider>(), Vector3.up, 15f, null));
                Assert.Equal(15f, a.GetComponent<DestructiblePiece>().health);
                Assert.True(Hits.Break(a.transform.GetChild(0).GetComponent<Collider>(), Vector3.up, 15f, null));
                EngineHost.Frame();
                Assert.True(a == null);
                // A player's collider belongs to no piece, so Break returns false.
                Assert.False(Hits.Break(p[1].GetComponentInChildren<Collider>(), Vector3.up, 15f, null));
            }
            finally { Object.DestroyImmediate(a); Object.DestroyImmediate(b); }
        }

        [Fact]
        public void MovesStopAtWallsCarryBodiesHangAndPush()
        {
            Controller[] p = Join(0, 1);
            GameObject wall = World.AddWall(new Vector3(0f, 1f, 4f), new Vector3(1f, 4f, 1f));
            try
            {
                bool hit;
                // p1 in the way is not a wall, the wall is farther.
                Assert.Equal(4f, Moves.Clearance(p[0], Vector3.forward, 4f, out hit));
                // Player 1 stands in the way, yet Clearance returns the full 4 with no wall hit.
                Assert.False(hit);
                Assert.False(Moves.LineOfSight(Players.Center(p[1]), new Vector3(0f, 1f, 6f)));
                Assert.True(Moves.LineOfSight(Players.Center(p[0]), Players.Center(p[1]) + Vector3.forward));
                Assert.True(Moves.IsWall(wall.GetComponent<Collider>()));
                Assert.False(Moves.IsWall(p[1].GetComponentInChildren<Collider>()));

                Vector3 head = p[1].GetComponentInChildren<Head>().transform.position;
                LineRenderer spine = p[1].GetComponentInChildren<Renderers>().lines[0];
                Vector3 drawn = spine.GetPosition(2);
                // Head and drawn spine both move up by exactly one unit, so body and drawing stay
                // together.
                Moves.Teleport(p[1], new Vector3(5f, 1f, 0f), true, true);
                Assert.Equal(head + Vector3.up, p[1].GetComponentInChildren<Head>().transform.position);
                Assert.Equal(drawn + Vector3.up, spine.GetPosition(2));
                Moves.Teleport(p[1], Vector3.down);

                // Trail sprites are counted by distinct root, so the dash adds four trails.
                int ghosts = Object.FindObjectsOfType<FadeSprite>().Select(f => f.transform.root).Distinct().Count();
                // From z -2 the wall face is 5.5 ahead; the sphere touches at 5.15, padding 0.6 off.
                DashResult d = Moves.Dash(p[1], Vector3.forward, 10f);
                Assert.True(d.HitWall);
                // The dash stops 0.6 short of where the sphere touches: 5.15 - 0.6 = 4.55.
                Assert.Equal(4.55f, d.Distance, 3);
                Assert.Equal(d.To, Players.Center(p[1]));
                Assert.Equal(ghosts + 4, Object.FindObjectsOfType<FadeSprite>().Select(f => f.transform.root).Distinct().Count());
            }
            finally { Object.DestroyImmediate(wall); }

            Rigidbody torso = Players.Torso(p[0]);
            torso.velocity = Vector3.one;
            Moves.Hang(p[0], 0.5f);
            // A hang freezes torso and hip only on the second frame, and Release frees them at
            // once.
            EngineHost.Frame();
            Assert.Equal(RigidbodyConstraints.None, torso.constraints);
            EngineHost.Frame();
            Assert.Equal(RigidbodyConstraints.FreezeAll, torso.constraints);
            Assert.Equal(RigidbodyConstraints.FreezeAll, Players.Hip(p[0]).constraints);
            Moves.Release(p[0]);
            Assert.Equal(RigidbodyConstraints.None, torso.constraints);
            Moves.Hang(p[0], 1f);
            EngineHost.Frame();
            Moves.Release(p[0]); // released while still waiting: the next hang waits its two steps again
            Moves.Hang(p[0], 1f);
            EngineHost.Frame();
            Assert.Equal(RigidbodyConstraints.None, torso.constraints);
            Moves.Release(p[0]);
            // A 0.1 s hang ends by itself within 0.15 s, leaving the hip free.
            Moves.Hang(p[0], 0.1f);
            EngineHost.Seconds(0.15f);
            Assert.False(Moves.IsHanging(p[0]));
            Assert.Equal(RigidbodyConstraints.None, Players.Hip(p[0]).constraints);

            // A sideways push keeps only y and z: (3, 0, 3) gives velocity (0, 0, 3) with drag
            // 0.6, and an upward push of 20 sets drag back to 0.
            Moves.Push(p[0], new Vector3(3f, 0f, 3f));
            Assert.Equal(new Vector3(0f, 0f, 3f), torso.velocity);
            Assert.Equal(0.6f, torso.drag);
            Moves.Push(p[0], Vector3.up * 20f);
            Assert.Equal(0f, torso.drag);
            Assert.Equal(-0.39f, p[0].GetComponent<CharacterInformation>().sinceFallen, 3);
            // PushTorso adds to the torso alone: 21 on the torso against 20 on the hip.
            Moves.PushTorso(p[0], Vector3.up);
            Assert.Equal(21f, torso.velocity.y);
            Assert.Equal(20f, Players.Hip(p[0]).velocity.y);
        }

        [Fact]
        public void StatusStunsBurnsScramblesAndPins()
        {
            Controller[] p = Join(0, 1);
            Status.Stun(p[1], 2f);
            // The shorter stun does not cut the longer one: 2 s minus 1 s elapsed leaves
            // sinceFallen at -1.
            Status.Stun(p[1], 0.5f);
            EngineHost.Seconds(1f);
            Assert.Equal(-1f, p[1].GetComponent<CharacterInformation>().sinceFallen, 2);

            Status.Burn(p[1], p[0], 20f, 0.9f);
            Status.Burn(p[1], p[0], 10f, 0.1f); // refreshed upward: still 20 for 0.9 s
            Status.Poison(p[1], p[0], 4f, 10f);
            // Burn and poison run as two separate DamageOverTime components.
            Assert.Equal(2, p[1].GetComponents<DamageOverTime>().Length);
            EngineHost.Seconds(1f);
            Assert.Equal(100f - 4 * 5f - 4 * 1f, Health(p[1]), 3); // 0.25 a second every 0.25 s
            Status.Burn(p[1], p[0], 20f, 5f);
            EngineHost.Frames(2); // a tick of each
            Status.Extinguish(p[1]);
            EngineHost.Frame();
            Assert.False(Status.IsBurning(p[1]));
            // One more tick of each came before, 100 - 25 - 5 = 70, and loading the level removes
            // both components.
            World.LoadLevel(); // ends the poison
            EngineHost.Seconds(1f);
            Assert.Equal(100f - 5 * 5f - 5 * 1f, Health(p[1]), 3);
            Assert.Empty(p[1].GetComponents<DamageOverTime>());

            Rigidbody torso = Players.Torso(p[1]);
            // While scrambled, holding Left pushes the torso toward +z; after 0.5 s the same input
            // pushes toward -z.
            Status.Scramble(p[1], 0.5f);
            p[1].PlayerActions.Left.SetState(true);
            EngineHost.Frame();
            Assert.True(torso.velocity.z > 0f);
            EngineHost.Seconds(0.5f);
            torso.velocity = Vector3.zero;
            EngineHost.Frame();
            Assert.True(torso.velocity.z < 0f);
            p[1].PlayerActions.Left.SetState(false);

            // The pin pulls the torso back after the one-unit teleport, and after 0.5 s it no
            // longer moves the body.
            Status.Pin(torso.GetComponent<BodyPart>(), 0.5f);
            Moves.Teleport(p[1], Vector3.forward);
            EngineHost.Frame();
            Assert.Equal(-30f, torso.velocity.z, 2); // the gap closed in a physics step, 60 %
            EngineHost.Seconds(0.5f);
            torso.velocity = Vector3.zero;
            EngineHost.Frame();
            Assert.Equal(Vector3.zero, torso.velocity);
        }

        [Fact]
        public void PlayersFoundByStateDistanceAndParts()
        {
            Controller[] p = Join(0, 1, 2);
            p[2].GetComponent<CharacterInformation>().isDead = true;
            Assert.Equal(p, Players.All); // every joined player, the dead among them
            Assert.Equal(new[] { p[0], p[1] }, Players.Alive);
            // Nearest can leave out a player and be limited to a distance, and gives null when no
            // one is within 3.
            Assert.Same(p[1], Players.Nearest(new Vector3(0f, 1f, 5f)));
            Assert.Same(p[0], Players.Nearest(new Vector3(0f, 1f, 5f), p[1]));
            Assert.Null(Players.Nearest(new Vector3(0f, 1f, 5f), null, 3f));
            // Player 1's centre, hip height and seven bodies are those of the default spawn.
            Assert.Equal(new Vector3(0f, 1f, -2f), Players.Center(p[1]));
            Assert.Equal(0.5f, Players.Hip(p[1]).position.y);
            Assert.Equal(7, Players.Bodies(p[1]).Length);
            Assert.Equal(new Color(0.25f, 0.55f, 1f), Players.ColorOf(p[1]));
            p[1].GetComponentInChildren<AimTarget>().transform.rotation = Quaternion.Euler(-45f, 30f, 0f);
            Vector3 aim = Players.Aim(p[1]);
            // The aim is a unit vector read from the AimTarget rotation.
            Assert.True(aim.x == 0f && aim.y > 0f && aim.z > 0f && Mathf.Abs(aim.magnitude - 1f) < 1e-4f);
            Assert.True(Players.IsLocal(p[1]));
        }
    }
}
