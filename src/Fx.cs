/*
 * Spawns short-lived cosmetic objects for weapon moves. Each effect creates a GameObject and marks
 * it with LevelBound so it cannot outlive the level. It then attaches FxLine or FxFlash, which
 * animate a LineRenderer each frame and destroy themselves once their normalized age reaches 1.
 * Points are flattened onto the front plane by Front, and materials come from the Glow cache.
 * Ghosts instead clones the player's renderers, fades them with FadeSprite and destroys them after
 * a fixed delay.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WeaponFramework
{
    /// Self-cleaning line-rendered cosmetics for weapon special moves. Everything
    /// is drawn on the front plane at local x = -0.6, and every effect here is
    /// short-lived on purpose.
    public static class Fx
    {
        /// <summary>The player's front plane, local x.</summary>
        internal const float FrontX = -0.6f;

        /// <summary>
        /// Keyed by glow level times ten, rounded; an entry whose material has been destroyed is
        /// rebuilt on the next Glow call.
        /// </summary>
        private static readonly Dictionary<int, Material> glowMats = new Dictionary<int, Material>();

        /// <summary>A fading energy streak from point to point, on the front plane.</summary>
        public static void Streak(Vector3 from, Vector3 to, Color color, float width = 0.55f, float life = 0.32f)
        {
            Line("WF Streak", from, to, color, width, life, 1.8f, true);
            // The core is drawn second, white, at 32% of the width, with 85% of the lifetime and a
            // higher glow, so it fades out inside the coloured streak.
            Line("WF StreakCore", from, to, Color.white, width * 0.32f, life * 0.85f, 3f, true);
        }

        /// <summary>A thrown-out slash: a tiny X of energy kicking out of a contact point.</summary>
        public static void Slash(Vector3 at, Vector3 direction, Color color, float size = 1.3f, float life = 0.3f)
        {
            // The effect lives in the y-z plane, so x is dropped; a zero direction falls back to
            // forward instead of normalizing a zero vector.
            direction.x = 0f;
            if (direction.sqrMagnitude < 1e-6f) direction = Vector3.forward;
            direction.Normalize();
            for (int sign = -1; sign <= 1; sign += 2)
            {
                // Rotating the direction ±32° about the x axis gives the two arms of the X, each
                // centred on the contact point; for size 1.3 each arm reaches 0.65 to either side.
                Vector3 offset = Quaternion.AngleAxis(sign * 32f, Vector3.right) * direction * (size * 0.5f);
                Line("WF Slash", at - offset, at + offset, sign < 0 ? color : Color.white, 0.14f * size, life, 2.4f, false);
            }
        }

        /// <summary>A brief expanding flash at a point.</summary>
        public static void Flash(Vector3 at, Color color, float size = 1.5f, float life = 0.25f)
        {
            GameObject flash = new GameObject("WF Flash");
            LevelBound.Mark(flash);
            flash.AddComponent<FxFlash>().Init(Front(at), color, size, life, Glow(2f));
        }

        /// <summary>
        /// Fading copies of the player along a travel offset: the vanish step,
        /// the charge ride's trail. Cosmetic only - scripts are disabled and the
        /// game's fade components bring them down.
        /// </summary>
        public static void Ghosts(Controller c, Vector3 offset, int count, Color? tint = null)
        {
            Renderers renderers = c != null ? c.GetComponentInChildren<Renderers>() : null;
            if (renderers == null || count <= 0) return;
            for (int i = 0; i < count; i++)
            {
                // Spreads the copies from 0 to 85% of the offset; count 4 gives k = 0, 0.283,
                // 0.567, 0.85, and count 1 avoids dividing by zero.
                float k = count == 1 ? 0f : (float)i / (count - 1) * 0.85f;
                Vector3 ride = offset * k;
                GameObject copy = Object.Instantiate(renderers.gameObject,
                    renderers.transform.position + ride, renderers.transform.rotation);
                // Disabling every script keeps the clones as inert pictures of the player.
                foreach (MonoBehaviour script in copy.GetComponentsInChildren<MonoBehaviour>()) script.enabled = false;
                foreach (SpriteRenderer sr in copy.GetComponentsInChildren<SpriteRenderer>())
                {
                    Color ghost = tint.HasValue ? Color.Lerp(sr.color, tint.Value, 0.85f) : sr.color;
                    // Copies further along the offset are more opaque: alpha is scaled from 35% at
                    // k = 0 up to 80% at k = 0.85.
                    ghost.a = sr.color.a * Mathf.Lerp(0.35f, 0.8f, k);
                    sr.color = ghost;
                    sr.gameObject.AddComponent<FadeSprite>();
                }
                foreach (LineRenderer lr in copy.GetComponentsInChildren<LineRenderer>())
                {
                    // World-space line points are not moved by the clone's transform, so they are
                    // shifted by the same ride offset by hand.
                    if (lr.useWorldSpace)
                        for (int j = 0; j < lr.positionCount; j++) lr.SetPosition(j, lr.GetPosition(j) + ride);
                    if (tint.HasValue)
                    {
                        // Reading material gives this renderer its own instance, so tinting it
                        // leaves the shared material alone.
                        Material mat = lr.material;
                        Color ghost = Color.Lerp(mat.color, tint.Value, 0.85f);
                        ghost.a = mat.color.a * Mathf.Lerp(0.35f, 0.8f, k);
                        mat.color = ghost;
                        Object.Destroy(mat, 1.5f); // goes with the copy
                    }
                    lr.gameObject.AddComponent<FadeSprite>();
                }
                LevelBound.Mark(copy);
                // The clone is removed after 1.5 seconds whether or not the fade has finished.
                Object.Destroy(copy, 1.5f);
            }
        }

        /// <summary>The game's camera shake.</summary>
        public static void Shake(Vector3 amount)
        {
            // Does nothing when the game has no shake handler instance.
            if (ScreenshakeHandler.Instance != null) ScreenshakeHandler.Instance.AddShake(amount);
        }

        /// <summary>A fading on-plane segment.
        /// wipe animates the segment shrinking from start toward end (a blade swing edge).</summary>
        public static void Line(string name, Vector3 from, Vector3 to, Color color,
            float width, float life, float glow = 1f, bool wipe = false)
        {
            GameObject go = new GameObject(name);
            LevelBound.Mark(go);
            go.AddComponent<FxLine>().Init(Front(from), Front(to), color, width, life, Glow(glow), wipe);
        }

        /// <summary>World points onto the front plane.</summary>
        public static Vector3 Front(Vector3 p) { p.x = FrontX; return p; }

        /// <summary>The brightness-boosted sprite material, cached per level.</summary>
        public static Material Glow(float level)
        {
            // Levels are quantized to tenths, so 1.8 and 1.84 both map to key 18 and share one
            // material.
            int key = Mathf.RoundToInt(level * 10f);
            Material mat;
            if (glowMats.TryGetValue(key, out mat) && mat != null) return mat;
            mat = new Material(Shader.Find("Sprites/Default"));
            mat.name = "WeaponFramework glow " + (key / 10f);
            // All three colour channels are set to the level, for example 1.8, so the colour
            // multiplied into the sprite shader brightens the line.
            mat.color = new Color(key / 10f, key / 10f, key / 10f, 1f);
            glowMats[key] = mat;
            return mat;
        }
    }

    internal sealed class FxLine : MonoBehaviour
    {
        private LineRenderer lr;
        private Vector3 a, b;
        private Color color;
        private float width;
        private float life;
        private float t;
        private bool wipe;

        public void Init(Vector3 from, Vector3 to, Color c, float w, float l, Material mat, bool wipeIn)
        {
            // The lifetime is clamped to at least 0.05 seconds, which keeps the per-frame step of
            // t finite.
            a = from; b = to; color = c; width = w; life = Mathf.Max(0.05f, l); wipe = wipeIn;
            lr = gameObject.AddComponent<LineRenderer>();
            lr.sharedMaterial = mat;
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.numCapVertices = 4;
            Apply(0f);
        }

        void Update()
        {
            // t is the normalized age from 0 to 1; once it reaches 1 the object is destroyed.
            t += Time.deltaTime / life;
            if (t >= 1f) { Destroy(gameObject); return; }
            Apply(t);
        }

        private void Apply(float k)
        {
            // Ease-out curve: at k = 0.5, squash is 0.75.
            float squash = 1f - (1f - k) * (1f - k); // ease-out
            // When wiping, the start point slides toward the end point but stops at 92% of the
            // way, so the segment never collapses.
            Vector3 start = wipe ? Vector3.Lerp(a, b, squash * 0.92f) : a;
            lr.SetPosition(0, start);
            lr.SetPosition(1, b);
            float fade = 1f - k;
            // The width shrinks to 15% of the original by the end; at k = 0.5 it is 1 − 0.75 ×
            // 0.85 = 0.3625 of the width.
            float w = width * (1f - squash * 0.85f);
            // A wipe tapers its trailing end to 35% of the current width.
            lr.startWidth = w * (wipe ? 0.35f : 1f);
            lr.endWidth = w;
            Color c = color;
            c.a = color.a * fade;
            lr.startColor = c;
            lr.endColor = c;
        }
    }

    internal sealed class FxFlash : MonoBehaviour
    {
        private LineRenderer lr;
        private Color color;
        private float size;
        private float life;
        private float t;

        public void Init(Vector3 at, Color c, float s, float l, Material mat)
        {
            color = c; size = s; life = Mathf.Max(0.05f, l);
            lr = gameObject.AddComponent<LineRenderer>();
            lr.sharedMaterial = mat;
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            // A nearly zero-length segment with ten cap vertices draws as a round dot whose
            // diameter equals the line width.
            lr.numCapVertices = 10;
            lr.SetPosition(0, at);
            lr.SetPosition(1, at + Vector3.up * 0.001f);
            // Running Update here sets the width and colour before the first rendered frame.
            Update();
        }

        void Update()
        {
            t += Time.deltaTime / life;
            if (t >= 1f) { Destroy(gameObject); return; }
            // The dot grows from 40% to 100% of size with an ease-out; at t = 0.5 it is 0.85 ×
            // size.
            float expand = size * (0.4f + 0.6f * (1f - (1f - t) * (1f - t)));
            lr.startWidth = lr.endWidth = expand;
            Color c = color;
            c.a *= 1f - t;
            lr.startColor = lr.endColor = c;
        }
    }
}
