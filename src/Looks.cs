using UnityEngine;

namespace WeaponFramework
{
    /// <summary>Visual make-up applied to a character model: tinting materials and
    /// scaling pieces.</summary>
    public static class Looks
    {
        /// <summary>Blends every renderer's materials toward a tint (alpha kept).
        /// Skips particles, trails and lines so only body art changes.</summary>
        public static void Tint(GameObject go, Color tint, float amount = 0.75f)
        {
            if (go == null) return;
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                if (r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer) continue;
                SpriteRenderer sr = r as SpriteRenderer;
                if (sr != null)
                {
                    sr.color = Mix(sr.color, tint, amount);
                    continue;
                }
                // sharedMaterials is copied and new instances swapped in, so other objects using
                // the same material keep their colour.
                Material[] mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (mats[i] == null || !mats[i].HasProperty("_Color")) continue;
                    Material instance = new Material(mats[i]);
                    instance.color = Mix(instance.color, tint, amount);
                    mats[i] = instance;
                }
                r.sharedMaterials = mats;
            }
        }

        /// <summary>Scales a named child (or the whole instance when null).</summary>
        public static void Scale(GameObject go, Vector3 factor, string child = null)
        {
            if (go == null) return;
            // Transform.Find only looks for a path below go; when nothing is found the call does
            // nothing.
            Transform target = child == null ? go.transform : go.transform.Find(child);
            if (target != null) target.localScale = Vector3.Scale(target.localScale, factor);
        }

        private static Color Mix(Color a, Color tint, float k)
        {
            // Amount is clamped to 0..1 and the original alpha is kept.
            Color c = Color.Lerp(a, tint, Mathf.Clamp01(k));
            c.a = a.a;
            return c;
        }
    }
}
