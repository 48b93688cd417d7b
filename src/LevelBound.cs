using UnityEngine;

namespace WeaponFramework
{
    /// <summary>
    /// Keeps fragments, cosmetics and other spawned objects from outliving the
    /// level they were spawned in: a per-level generation counter, RemoveOnLevelChange
    /// on everything marked, and marked objects carrying ShrinkOverTime destroyed outright.
    /// </summary>
    public sealed class LevelBound : MonoBehaviour
    {
        private int born;

        /// <summary>Increases on every scene load and level clearing.</summary>
        public static int Generation { get; private set; }

        private static bool hooked;

        /// <summary>Stamps a generated object with its birth generation and the vanilla
        /// RemoveOnLevelChange behavior. Returns the object for chaining.</summary>
        public static GameObject Mark(GameObject go)
        {
            if (go == null) return null;
            Hook();
            if (go.GetComponent<RemoveOnLevelChange>() == null) go.AddComponent<RemoveOnLevelChange>();
            (go.GetComponent<LevelBound>() ?? go.AddComponent<LevelBound>()).born = Changing ? -1 : Generation;
            return go;
        }

        /// <summary>True while the game manager is loading a level.</summary>
        public static bool Changing {
            get {
                GameManager g = GameManager.Instance;
                return g != null && g.isLoading;
            }
        }

        /// <summary>True when a remembered generation is still the live level's.</summary>
        public static bool Current(int generation)
        {
            return generation == Generation && !Changing;
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            // The handler is added on the first Mark and never removed, so it fires once per load.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (s, m) => Generation++;
        }

        internal static void MapClearing()
        {
            Generation++;
        }

        void Update()
        {
            // Marked objects that carry ShrinkOverTime are also removed on their next update, not
            // just ones from an older generation.
            if (born != Generation || GetComponent<ShrinkOverTime>() != null)
                Destroy(gameObject);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(ShrinkOverTime), "Start")]
    internal static class LevelClearingPatch
    {
        private static int frame = -1;

        private static void Postfix()
        {
            // ShrinkOverTime starts on many objects in the same frame when a level clears; the
            // generation goes up only once per frame.
            if (frame == Time.frameCount) return;
            frame = Time.frameCount;
            LevelBound.MapClearing();
        }
    }
}
