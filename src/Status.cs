using UnityEngine;

namespace WeaponFramework
{
    /// <summary>
    /// Statuses that aren't a projectile or a weapon: stun, damage over time,
    /// reversed movement and pinned limbs.
    /// </summary>
    public static class Status
    {
        /// <summary>Ragdoll for a while. It is the vanilla knockdown, held open.</summary>
        public static void Stun(Controller c, float seconds)
        {
            if (c == null || seconds <= 0f || Players.IsDead(c)) return;
            CharacterInformation ci = c.GetComponent<CharacterInformation>();
            // A negative sinceFallen keeps the knockdown going; the minimum means a shorter stun
            // never shortens a longer one.
            if (ci != null) ci.sinceFallen = Mathf.Min(ci.sinceFallen, -seconds);
            RigidbodySettings rs = c.GetComponent<RigidbodySettings>();
            if (rs != null && rs.dragHandlers != null)
                foreach (DragHandler h in rs.dragHandlers)
                    if (h != null) h.setDragNow(2f);
        }

        public static bool IsStunned(Controller c)
        {
            CharacterInformation ci = c != null ? c.GetComponent<CharacterInformation>() : null;
            // A player counts as stunned exactly while sinceFallen is below zero, which Stun sets.
            return ci != null && ci.sinceFallen < 0f;
        }

        // ---------------------------------------------------------------- damage over time

        public static void Burn(Controller victim, Controller by, float damagePerSecond, float seconds)
        { Dot(victim, by, damagePerSecond, seconds, "burn", new Color(1f, 0.55f, 0.15f)); }

        public static void Poison(Controller victim, Controller by, float damagePerSecond, float seconds)
        { Dot(victim, by, damagePerSecond, seconds, "poison", new Color(0.4f, 1f, 0.3f)); }

        /// <summary>Applies or refreshes a damage-over-time effect of the given kind.</summary>
        public static void Dot(Controller victim, Controller by, float damagePerSecond, float seconds,
                               string kind, Color color)
        {
            if (victim == null || Players.IsDead(victim)) return;
            DamageOverTime d = null;
            // At most one effect per kind: an existing one of the same kind is refreshed rather
            // than stacked.
            foreach (DamageOverTime existing in victim.GetComponents<DamageOverTime>())
                if (existing.Kind == kind) d = existing;
            if (d == null) d = victim.gameObject.AddComponent<DamageOverTime>();
            d.Set(victim, by, damagePerSecond, seconds, kind, color);
        }

        /// <summary>Removes any burn.</summary>
        public static void Extinguish(Controller c)
        {
            if (c == null) return;
            foreach (DamageOverTime d in c.GetComponents<DamageOverTime>())
                if (d.Kind == "burn") Object.Destroy(d);
        }

        public static bool IsBurning(Controller c)
        {
            if (c == null) return false;
            foreach (DamageOverTime d in c.GetComponents<DamageOverTime>())
                if (d.Kind == "burn") return true;
            return false;
        }
        // ---------------------------------------------------------------- scramble

        /// <summary>
        /// Movement the other way round for a while: Left() and Right() are swapped.
        /// </summary>
        public static void Scramble(Controller c, float seconds)
        {
            if (c == null || Players.IsDead(c)) return;
            // One Scrambled per player; a second call only pushes the end time later.
            Scrambled s = c.GetComponent<Scrambled>() ?? c.gameObject.AddComponent<Scrambled>();
            s.Until = Mathf.Max(s.Until, Time.time + seconds);
        }

        public static bool IsScrambled(Controller c)
        {
            Scrambled s = c != null ? c.GetComponent<Scrambled>() : null;
            return s != null && s.Until > Time.time;
        }

        // ---------------------------------------------------------------- pin a limb

        /// <summary>
        /// Hold one limb where it is, for a moment. Only that limb is held; the rest of
        /// the ragdoll keeps moving.
        /// </summary>
        public static void Pin(BodyPart part, float seconds)
        {
            if (part == null) return;
            Rigidbody rb = part.GetComponent<Rigidbody>();
            if (rb == null || rb.isKinematic) return;
            Pinned p = part.GetComponent<Pinned>() ?? part.gameObject.AddComponent<Pinned>();
            p.Hold(rb, seconds);
            if (Plugin.DebugKeys.Value)
                Plugin.Log.LogInfo("[Training] Pinned " + part.name + " for " + seconds + " s");
        }
    }

    /// <summary>
    /// Damage over time as a component: a tick of damage to the torso every quarter second,
    /// credited to whoever caused it. It stops at death, when the level changes or when
    /// the fight is over.
    /// </summary>
    internal sealed class DamageOverTime : MonoBehaviour
    {
        public string Kind;
        private Controller victim, by;
        private float dps;        // the larger of what is already burning and what is landing now
        private float until;      // likewise: a reapplication only ever extends
        private float next;
        private Color color;
        private BodyPart torso;

        public void Set(Controller v, Controller b, float damagePerSecond, float seconds, string kind, Color c)
        {
            victim = v; by = b; Kind = kind; color = c;
            // Reapplying never lowers damage or shortens time: 10 dps for 3 s onto 20 dps with 1 s
            // left gives 20 dps for 3 s.
            dps = Mathf.Max(dps, damagePerSecond);
            until = Mathf.Max(until, Time.time + seconds);
            Torso t = v.GetComponentInChildren<Torso>();
            // The torso is looked up on every Set; without one the ticks do no damage but still
            // show effects.
            torso = t != null ? t.GetComponent<BodyPart>() : null;
        }

        /// <summary>
        /// Captured at creation, so a level change makes the generation differ and the effect
        /// removes itself.
        /// </summary>
        private readonly int born = LevelBound.Generation;

        private void Update()
        {
            if (born != LevelBound.Generation || Time.time >= until
                || victim == null || Players.IsDead(victim)
                || !GameManager.inFight && !GameManager.stillInMenu)
            { Destroy(this); return; }
            if (Time.time < next) return;
            // Ticks are a quarter second apart, each dealing a quarter of dps: 20 dps gives 5 per
            // tick.
            next = Time.time + 0.25f;

            if (torso != null) torso.TakeDamage(dps * 0.25f, by);

            Vector3 at = Players.Center(victim) + Random.insideUnitSphere * 0.35f;
            Fx.Flash(at, color, 0.45f, 0.3f);
            if (Kind == "burn")
                for (int i = 0; i < 2; i++)
                {
                    Vector3 p = at + new Vector3(0f, 0f, Random.Range(-0.3f, 0.3f));
                    Fx.Line("WF Ember", p, p + new Vector3(0f, Random.Range(0.4f, 0.8f), Random.Range(-0.15f, 0.15f)),
                            color, 0.07f, 0.3f, 2.2f, false);
                }
        }
    }

    /// <summary>
    /// Movement reversed. A component because the swap has to outlive the hit that caused it;
    /// it removes itself when the time is up.
    /// </summary>
    internal sealed class Scrambled : MonoBehaviour
    {
        public float Until;
        private float nextMark;
        private readonly int born = LevelBound.Generation;

        private void Update()
        {
            Controller c = GetComponent<Controller>();
            if (born != LevelBound.Generation || Time.time >= Until || Players.IsDead(c))
            {
                Destroy(this);
                return;
            }
            // A swirl over the head marks a scrambled player.
            if (Time.time < nextMark) return;
            nextMark = Time.time + 0.18f;
            Head h = GetComponentInChildren<Head>();
            if (h == null) return;
            float a = Time.time * 9f;
            Vector3 p = h.transform.position + Vector3.up * 0.7f;
            Vector3 o = new Vector3(0f, Mathf.Sin(a) * 0.12f, Mathf.Cos(a) * 0.35f);
            Fx.Line("WF Swirl", p - o, p + o, new Color(0.85f, 0.45f, 1f), 0.09f, 0.22f, 2f, false);
        }
    }

    [HarmonyLib.HarmonyPatch]
    internal static class ScramblePatch
    {
        // Set while the swapped call runs, so it is not swapped back.
        private static bool flipping;

        [HarmonyLib.HarmonyPrefix]
        [HarmonyLib.HarmonyPatch(typeof(Controller), "Left")]
        private static bool Left(Controller __instance)
        {
            // The flag lets the swapped call reach the original method; without it Left and Right
            // would call each other forever.
            if (flipping || !Status.IsScrambled(__instance)) return true;
            flipping = true;
            // finally clears the flag even if the call throws, so later input is not left
            // unswapped.
            try { __instance.Right(); } finally { flipping = false; }
            return false;
        }

        [HarmonyLib.HarmonyPrefix]
        [HarmonyLib.HarmonyPatch(typeof(Controller), "Right")]
        private static bool Right(Controller __instance)
        {
            if (flipping || !Status.IsScrambled(__instance)) return true;
            flipping = true;
            try { __instance.Left(); } finally { flipping = false; }
            return false;
        }
    }

    /// <summary>
    /// Held still by velocity rather than by position: the limb is steered back toward
    /// the point where it was pinned every physics step until the time is up.
    /// </summary>
    internal sealed class Pinned : MonoBehaviour
    {
        private Rigidbody rb;
        private Vector3 at;
        private float until;
        public void Hold(Rigidbody body, float seconds)
        {
            until = Mathf.Max(until, Time.time + seconds);
            // A second pin only extends the time; the first pinned point is kept.
            if (rb != null) return; // already holding, now for longer
            rb = body;
            at = rb.position;
            rb.velocity = Vector3.zero;
        }

        private readonly int born = LevelBound.Generation;

        private void FixedUpdate()
        {
            if (born != LevelBound.Generation || rb == null || Time.time >= until
                || Players.IsDead(transform.root.GetComponent<Controller>()))
            {
                if (Plugin.DebugKeys.Value && rb != null)
                    Plugin.Log.LogInfo("[Training] Unpinned " + name + ", " + (rb.position - at).magnitude.ToString("F2") + " from the pin");
                Destroy(this);
                return;
            }
            Vector3 gap = at - rb.position;

            // Only on the play plane.
            gap.x = 0f;

            // Each step keeps 40 % of the current velocity and adds 60 % of the speed that would
            // close the gap in one step, so the limb eases back rather than snapping.
            rb.velocity = rb.velocity * 0.4f + gap / Time.fixedDeltaTime * 0.6f;
        }
    }
}
