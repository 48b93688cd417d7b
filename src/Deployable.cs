/*
 * Places and runs owner-bound objects in the world. Place builds the object with its visual and
 * optional lamp, trims the owner's older objects of the same type, then calls the Placed hook.
 * Each frame Update advances Age, expires at Life through OnExpire, arms once at ArmTime and calls
 * OnArmed, animates the lamp, runs Tick, and then calls OnPlayerNear for each living player close
 * enough. A static list of live instances is shared by Place, Remove and OnDestroy, and the
 * per-owner cap counts from it. Subclasses change behaviour through the virtual hooks; by default
 * OnExpire just removes the object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeaponFramework
{
    // A world object an owner has put down (mines, healing tiles, barriers). It arms
    // after ArmTime, expires after Life, and reacts to players within TriggerRadius.
    public class Deployable : MonoBehaviour
    {
        public float ArmTime = 0.8f;
        public float Life = 20f;
        public float TriggerRadius = 1f;
        /// <summary>
        /// Place reads this from the new instance before Placed runs, so a subclass has to set it
        /// in a field initializer or Awake for the cap to use it.
        /// </summary>
        public int MaxPerOwner = 3;

        public Controller Owner;
        public bool Armed { get; private set; }
        public float Age { get; private set; }
        /// <summary>
        /// When false, the owner is skipped in the trigger check and never sets the object off.
        /// </summary>
        public bool TriggeredByOwner;

        private Renderer lamp;
        private Color lampColor;
        private MaterialPropertyBlock lampBlock;

        /// <summary>
        /// Entries can be destroyed objects, which Place skips through its null check.
        /// </summary>
        private static readonly List<Deployable> all = new List<Deployable>();

        private const float BodyReach = 3f;

        // Puts a T down at 'at' (on the ground below it when onGround), with its
        // visual and an optional glowing lamp at 'lampAt' in its local space.
        public static T Place<T>(Controller owner, Vector3 at, WeaponModel model,
            bool onGround = true, Vector3? lampAt = null) where T : Deployable
        {
            // The point is put on the play plane before the ground probe.
            at.x = 0f;
            RaycastHit ground;
            // The probe starts 0.3 above the point, so a point lying on the floor still finds it,
            // and searches 6 units down; with no hit the object stays at 'at'.
            if (onGround && Ground(at + Vector3.up * 0.3f, 6f, out ground))
                at = ground.point;
            GameObject go = new GameObject(typeof(T).Name);
            LevelBound.Mark(go);
            go.transform.position = at;

            T d = go.AddComponent<T>();
            d.Owner = owner;

            if (model != null)
            {
                GameObject look = new GameObject("Look");
                look.transform.SetParent(go.transform, false);
                ModelBuilder.BuildVisual(look.transform, model);
            }

            if (lampAt != null)
            {
                GameObject lampGo = GameObject.CreatePrimitive(PrimitiveType.Cube);
                Object.Destroy(lampGo.GetComponent<Collider>());
                lampGo.transform.SetParent(go.transform, false);
                lampGo.transform.localPosition = lampAt.Value;
                lampGo.transform.localScale = new Vector3(0.1f, 0.08f, 0.08f);
                d.lamp = lampGo.GetComponent<Renderer>();
                d.lampColor = Players.ColorOf(owner);
                d.lamp.sharedMaterial = Fx.Glow(2.5f);
                d.SetLamp(0.3f);
            }

            // Replacing your oldest one keeps a camper in place from piling up mines.
            List<Deployable> mine = new List<Deployable>();
            foreach (Deployable e in all)
                if (e != null && e.Owner == owner && e.GetType() == typeof(T)) mine.Add(e);
            // Older ones come first because the list is only appended to. With MaxPerOwner 3 and
            // three existing, the oldest is removed, leaving two before the new one joins. A cap
            // of 0 or less removes all of them. Only the exact type T is counted, not its
            // subclasses.
            while (mine.Count >= d.MaxPerOwner && mine.Count > 0)
            {
                mine[0].Remove();
                mine.RemoveAt(0);
            }

            // Added after the trimming, so the new object is never among those removed.
            all.Add(d);
            d.Placed();
            return d;
        }

        // The nearest wall-layer collider straight below 'from', triggers ignored.
        public static bool Ground(Vector3 from, float maxDown, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            float best = float.MaxValue;
            bool found = false;
            // RaycastAll returns hits in no set order, so the closest wall hit is chosen by
            // distance.
            foreach (RaycastHit h in Physics.RaycastAll(from, Vector3.down, maxDown,
                -1, QueryTriggerInteraction.Ignore))
            {
                if (Moves.IsWall(h.collider) && h.distance < best) { best = h.distance; hit = h; found = true; }
            }
            return found;
        }

        protected virtual void Placed() { }
        protected virtual void OnArmed() { }
        protected virtual void OnPlayerNear(Controller c) { }
        protected virtual void Tick() { }
        protected virtual void OnExpire() { Remove(); }

        public virtual void Remove()
        {
            all.Remove(this);
            // The Unity null check skips Destroy for an object that is already destroyed.
            if (this != null) Destroy(gameObject);
        }

        protected void SetLamp(float k)
        {
            if (lamp == null) return;
            // k is clamped to 0..1, so the owner's colour is scaled between 0.15 and 2.55 times.
            // The property block tints this lamp without changing the shared glow material.
            Color c = lampColor * (0.15f + 2.4f * Mathf.Clamp01(k));
            c.a = 1f;
            if (lampBlock == null) lampBlock = new MaterialPropertyBlock();
            lampBlock.SetColor("_Color", c);
            lamp.SetPropertyBlock(lampBlock);
        }

        protected virtual void Update()
        {
            Age += Time.deltaTime;
            // Expiry is checked first and returns, so an expiring object does nothing else that
            // frame.
            if (Age >= Life) { OnExpire(); return; }
            if (!Armed && Age >= ArmTime)
            {
                Armed = true;
                OnArmed();
            }
            if (lamp != null)
                SetLamp(Armed
                    ? 0.55f + 0.45f * Mathf.Sin(Age * 6f)
                    : Mathf.Repeat(Age * 4f, 1f) < 0.5f ? 0.2f : 0.6f);
            Tick();
            if (!Armed || this == null) return;
            ControllerHandler ch = ControllerHandler.Instance;
            List<Controller> players = ch != null ? ch.players : null;
            if (players == null) return;
            for (int i = 0; i < players.Count; i++)
            {
                Controller c = players[i];
                if (c == null || Players.IsDead(c)) continue;
                if (c == Owner && !TriggeredByOwner) continue;
                float near = Vector3.Distance(Players.Center(c), transform.position);
                // With TriggerRadius 1, a player whose centre is 1.5 away triggers it. At 3.0 they
                // trigger it only if a body part is within 1. At 4.5 they never do.
                if (near > TriggerRadius + 0.6f && (near > TriggerRadius + 3f || !TouchesBody(c)))
                    continue;
                OnPlayerNear(c);
                if (this == null) return; // OnPlayerNear (e.g. a pickup) may destroy this
            }
        }

        // Whether any of the player's body parts is within the trigger radius.
        private bool TouchesBody(Controller c)
        {
            foreach (Rigidbody b in Players.Bodies(c))
            {
                if (b.GetComponent<BodyPart>() != null
                    && Vector3.Distance(b.position, transform.position) <= TriggerRadius)
                    return true;
            }
            return false;
        }

        protected virtual void OnDestroy()
        {
            // Also drops the entry when the object is destroyed by something other than Remove.
            all.Remove(this);
        }
    }
}
