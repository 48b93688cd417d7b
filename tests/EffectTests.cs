/*
 * xUnit tests of the framework's effects: blasts, line, streak, slash and ghost effects, ropes,
 * level-bound objects, and the tint and scale helpers. Each test builds players or objects, calls
 * the effect directly and checks its immediate result. It then steps frames or seconds with
 * EngineHost to check that the temporary objects are gone. The expected numbers are written out in
 * the asserts as the falloff formulas the effects must follow.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class EffectTests : GameTest
    {
        public EffectTests(GameFixture f) : base(f) { }

        private static LineRenderer[] Lines(string name) =>
            Object.FindObjectsOfType<LineRenderer>().Where(l => l.name == name).ToArray();

        [Fact]
        public void CustomBlastHurtsPushesStunsBreaksAndDraws()
        {
            Controller[] p = Join(0, 1, 2);
            GameObject piece = new GameObject("Piece", typeof(Rigidbody), typeof(DestructiblePiece), typeof(BoxCollider)), crate = GameObject.CreatePrimitive(PrimitiveType.Cube);
            piece.transform.position = new Vector3(0f, 1f, -1f);
            crate.AddComponent<Rigidbody>().mass = 2f;
            crate.transform.position = new Vector3(0f, 1f, -1.5f);
            new GameObject("Lid", typeof(BoxCollider)).transform.SetParent(crate.transform, false); // a second collider, one push
            // Counted before the blast, so the asserts check only what the blast added.
            int shakes = ScreenshakeHandler.Instance.shakeCount, flashes = Object.FindObjectsOfType<FxFlash>().Length;
            try
            {
                // 1 from p1's centre, 3 from p2's (radius 3): closeness 1 - d / 3.5.
                Blast.Custom(new Vector3(0f, 1f, -1f), p[0], 3f, 20f, 10f, Color.red, false, 1f);
                // P1 owns the blast and keeps 100. P2, at 1 from the centre, has closeness 2.5 /
                // 3.5 ≈ 0.714 and loses 20 × (0.4 + 0.6 × 0.714) ≈ 16.57. P3, at 3, has 0.5 / 3.5
                // ≈ 0.143 and loses about 9.71.
                float[] health = p.Select(c => c.GetComponent<HealthHandler>().health).ToArray();
                Assert.Equal(100f, health[0]);
                Assert.Equal(100f - 20f * (0.4f + 0.6f * 2.5f / 3.5f), health[1], 3);
                Assert.Equal(100f - 20f * (0.4f + 0.6f * 0.5f / 3.5f), health[2], 3);
                // P2's torso is pushed along (0, 0.35, −1) normalized with 10 × (0.5 + 0.5 ×
                // 0.714) ≈ 8.57, and the same 0.857 becomes a negative sinceFallen.
                Vector3 away = new Vector3(0f, 0.35f, -1f).normalized * 10f * (0.5f + 0.5f * 2.5f / 3.5f);
                Assert.True((away - Players.Torso(p[1]).velocity).magnitude < 1e-3f);
                Assert.Equal(-(0.5f + 0.5f * 2.5f / 3.5f), p[1].GetComponent<CharacterInformation>().sinceFallen, 3);
                // The crate falls off over 3 instead of 3.5: 400 × (1 − 0.5 / 3) / 2 ≈ 166.7 for
                // mass 2, times the z share −0.5 / √0.41 ≈ −0.781, gives about −130.2.
                Assert.Equal(-400f * (1f - 0.5f / 3f) / 2f * 0.5f / Mathf.Sqrt(0.41f), crate.GetComponent<Rigidbody>().velocity.z, 2);
                Assert.Equal(shakes + 1, ScreenshakeHandler.Instance.shakeCount);
                Assert.Equal(flashes + 2, Object.FindObjectsOfType<FxFlash>().Length);
                LineRenderer ring = Lines("WF Ring").Last();
                // The ring's x is fixed at −0.6, the front plane the next test checks.
                Assert.Equal(-0.6f, ring.GetPosition(7).x);
                EngineHost.Frame();
                Assert.True(piece == null); // 20 * 5
                EngineHost.Seconds(0.3f);
                Assert.Empty(Lines("WF Ring"));
                Assert.Empty(Object.FindObjectsOfType<FxFlash>());
            }
            finally { Object.DestroyImmediate(piece); Object.DestroyImmediate(crate); }
        }

        [Fact]
        public void EffectsDrawOnTheFrontPlaneAndGoAway()
        {
            Controller p = Join(0)[0];
            Fx.Streak(Vector3.zero, Vector3.forward, Color.red);
            Fx.Slash(Vector3.up, Vector3.forward, Color.red);
            Fx.Line("T4 Line", Vector3.right, Vector3.up, Color.red, 0.2f, 0.5f);
            LineRenderer line = Assert.Single(Lines("T4 Line"));
            // Drawing pins x to −0.6: right (1, 0, 0) becomes (−0.6, 0, 0), while up keeps its y
            // of 1.
            Assert.Equal(new Vector3(-0.6f, 0f, 0f), line.GetPosition(0));
            Assert.Equal(new Vector3(-0.6f, 1f, 0f), line.GetPosition(1));
            // 0.55 × 0.32 = 0.176.
            Assert.Equal(0.55f * 0.32f, Assert.Single(Lines("WF StreakCore")).endWidth, 4);
            Assert.Equal(2, Lines("WF Slash").Length);
            // At 0.4 s the streak and slashes are gone, while the line, given 0.5 as its last
            // argument, is still fading; after 0.15 s more, 0.55 in all, it is destroyed.
            EngineHost.Seconds(0.4f);
            Assert.Empty(Lines("WF Streak").Concat(Lines("WF Slash")));
            Assert.True(line.startColor.a < 0.3f); // fading
            EngineHost.Seconds(0.15f);
            Assert.True(line == null);

            // Glow values 0.04 apart return the same instance.
            Assert.Same(Fx.Glow(1.8f), Fx.Glow(1.84f));
            Vector3 shake = ScreenshakeHandler.Instance.totalShake;
            Fx.Shake(Vector3.up);
            Assert.Equal(shake + Vector3.up, ScreenshakeHandler.Instance.totalShake);

            Renderers body = p.GetComponentInChildren<Renderers>();
            Material skin = body.lines[0].sharedMaterial;
            var old = Object.FindObjectsOfType<FadeSprite>().Select(s => s.transform.root).ToList();
            Fx.Ghosts(p, Vector3.forward * 2f, 2, Color.white);
            Renderers[] ghosts = Object.FindObjectsOfType<FadeSprite>().Select(s => s.transform.root).Except(old)
                .Select(t => t.GetComponent<Renderers>()).ToArray();
            Assert.Equal(2, ghosts.Length);
            // The far ghost sits at 0.85 of the way: 2 × 0.85 = 1.7 ahead of the body, with alpha
            // 0.35 + 0.45 × 0.85 = 0.7325.
            Renderers far = ghosts.Single(g => g.transform.position.z > -5f);
            Assert.Equal(body.lines[0].GetPosition(0) + Vector3.forward * 1.7f, far.lines[0].GetPosition(0));
            Assert.Equal(0.7325f * body.sprites[0].color.a, far.sprites[0].color.a, 3); // 35 % to 80 % over 0..0.85
            Assert.Equal(0.7325f, far.lines[0].sharedMaterial.color.a, 3);
            // The ghosts get their own materials; the body's line material stays the same object,
            // at full alpha.
            Assert.Same(skin, body.lines[0].sharedMaterial);
            Assert.Equal(1f, skin.color.a);
            EngineHost.Seconds(1.5f);
            Assert.Empty(Object.FindObjectsOfType<FadeSprite>());
        }

        [Fact]
        public void RopeFollowsItsEndsAndLevelBoundObjectsGo()
        {
            Controller[] p = Join(0, 1);
            Transform a = Players.Torso(p[0]).transform;
            GameObject end = new GameObject("End");
            end.transform.position = new Vector3(3f, 2f, 1f);
            // Rope points take x −0.5: the torso gives (−0.5, 1, −6), and once the end moves to
            // (0, 3, 0) and a frame runs, the far point is (−0.5, 3, 0).
            Rope rope = Rope.Between(a, end.transform, Vector3.zero, Color.red);
            LineRenderer lr = rope.GetComponent<LineRenderer>();
            Assert.Equal(new Vector3(-0.5f, 1f, -6f), lr.GetPosition(0));
            end.transform.position = new Vector3(0f, 3f, 0f);
            EngineHost.Frame();
            Assert.Equal(new Vector3(-0.5f, 3f, 0f), lr.GetPosition(1));
            Object.Destroy(end);
            Rope other = Rope.Between(a, new GameObject("End").transform, Vector3.zero, Color.red);
            // A fixed end (0, 1, 0) is drawn as (−0.5, 1, 0).
            other.SetEnd(Vector3.up);
            EngineHost.Frames(2);
            Assert.True(rope == null); // its end went
            Assert.Equal(new Vector3(-0.5f, 1f, 0f), other.GetComponent<LineRenderer>().GetPosition(1));
            // Removing the players takes away the other rope's start, and two frames later the
            // rope is gone.
            World.RemovePlayers();
            EngineHost.Frames(2);
            Assert.True(other == null);

            // A level load destroys marked objects and raises Generation by one.
            int gen = LevelBound.Generation;
            GameObject marked = LevelBound.Mark(new GameObject("Marked"));
            World.LoadLevel();
            EngineHost.Frame();
            Assert.True(marked == null);
            Assert.Equal(gen + 1, LevelBound.Generation);
            marked = LevelBound.Mark(new GameObject("Marked"));
            // With two pieces shrinking at speed 100, two frames later the marked object is gone
            // and Generation is one higher again.
            new GameObject("Piece 1").AddComponent<ShrinkOverTime>().speed = 100f;
            new GameObject("Piece 2").AddComponent<ShrinkOverTime>().speed = 100f;
            EngineHost.Frames(2);
            Assert.True(marked == null);
            Assert.Equal(gen + 2, LevelBound.Generation);
        }

        [Fact]
        public void LooksTintCopiesAndScales()
        {
            Controller p = Join(0)[0];
            Transform w = p.GetComponentInChildren<Weapons>(true).transform.GetChild(0);
            MeshRenderer mesh = w.Find("Mesh").GetComponent<MeshRenderer>();
            Material shared = mesh.sharedMaterial;
            SpriteRenderer head = p.GetComponentInChildren<SpriteRenderer>();
            Material line = p.GetComponentInChildren<LineRenderer>().sharedMaterial;
            head.color = new Color(0f, 0f, 0f, 0.5f);
            Looks.Tint(p.gameObject, Color.white, 2f); // inactive parts too, amount clamped
            // Black at alpha 0.5, tinted white with the amount clamped to 1, turns white and keeps
            // alpha 0.5.
            Assert.Equal(new Color(1f, 1f, 1f, 0.5f), head.color);
            Assert.Same(line, p.GetComponentInChildren<LineRenderer>().sharedMaterial); // lines left alone
            // The mesh gets a new white material, while the shared one keeps its red of 0.15.
            Assert.NotSame(shared, mesh.sharedMaterial);
            Assert.Equal(Color.white, mesh.sharedMaterial.color);
            Assert.Equal(0.15f, shared.color.r, 3);

            // The expected (0.16, 0.45, 0.5) is the mesh's own local scale multiplied by (2, 3,
            // 1).
            Looks.Scale(p.gameObject, new Vector3(2f, 3f, 1f), "Weapons/0 Pistol/Mesh");
            Assert.True((new Vector3(0.16f, 0.45f, 0.5f) - mesh.transform.localScale).magnitude < 1e-5f);
            // A path that matches nothing leaves the scale alone.
            Looks.Scale(p.gameObject, Vector3.one * 2f, "Nothing");
            Assert.Equal(Vector3.one, p.transform.localScale);
        }
    }
}
