/*
 * Explosions and their visuals. Blast.Game spawns the game's own explosion prefab, looked up once
 * from the grenade launcher's projectile and cached, and scales it by size. When no prefab is
 * found it falls back to Custom with values derived from the same arguments. Custom damages,
 * pushes and stuns players in range, breaks destructible pieces and pushes loose rigidbodies, then
 * adds flashes, a Ring and screen shake. FxRing draws the ring with a LineRenderer and destroys
 * itself once its life is over.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace WeaponFramework
{
    public static class Blast
    {
        private static GameObject explosion;

        // The game's own explosion.
        public static GameObject Game(Vector3 at, Controller owner, float size = 1f, float damage = 5f, float knockDown = 0.3f)
        {
            GameObject prefab = ExplosionPrefab();
            if (prefab == null)
            {
                // For size 1 and damage 5 this gives radius 3, damage 50 and push 15. It returns
                // null, so callers get no object back in this case.
                Custom(at, owner, 3f * size, damage * 10f, 15f * size, new Color(1f, 0.6f, 0.2f), true, knockDown);
                return null;
            }
            at.x = 0f;
            GameObject gameObject = Object.Instantiate(prefab, at, Quaternion.identity);
            Explosion blast = gameObject.GetComponentInChildren<Explosion>();
            if (blast != null)
            {
                blast.damager = owner;
                blast.radius *= size;
                blast.force *= size;
                blast.nonPlayerForce *= size;
                blast.damage = damage;
                blast.fall = knockDown;
                // Shake grows with the square root of size, so size 4 only doubles it.
                blast.screenShakeForce *= Mathf.Sqrt(size);
            }
            // Its own effects scale with it; the damage stays what was asked for.
            if (!Mathf.Approximately(size, 1f))
            {
                foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                {
                    var main = ps.main;
                    // Hierarchy scaling makes the particles follow the localScale set below.
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }
                gameObject.transform.localScale = Vector3.one * size;
            }
            return gameObject;
        }

        public static void Custom(Vector3 at, Controller owner, float radius, float damage, float push,
            Color color, bool hurtsOwner = true, float knockDown = 0f)
        {
            at.x = 0f;
            foreach (PlayerHit h in Hits.InRadius(owner, at, radius, hurtsOwner))
            {
                // Closeness goes from 1 at the centre to 0 at radius + 0.5. With radius 3 and a
                // victim 1.75 away, closeness is 0.5, so damage is 70% and push and stun are 75%.
                float closeness = 1f - Mathf.Clamp01(Vector3.Distance(Players.Center(h.Victim), at) / (radius + 0.5f));
                Vector3 away = Players.Center(h.Victim) - at;
                away.x = 0f;
                // A victim exactly at the centre is sent straight up rather than normalizing a
                // zero vector.
                if (away.sqrMagnitude < 0.0001f) away = Vector3.up;
                // The upward bias lifts victims as well as pushing them out.
                away = (away.normalized + Vector3.up * 0.35f).normalized;
                if (damage > 0f) Hits.Damage(owner, h, damage * (0.4f + 0.6f * closeness), away);
                Moves.Push(h.Victim, away * push * (0.5f + 0.5f * closeness));
                if (knockDown > 0f) Status.Stun(h.Victim, knockDown * (0.5f + 0.5f * closeness));
            }
            var done = new HashSet<Rigidbody>();
            foreach (Collider col in Physics.OverlapSphere(at, radius, ~0, QueryTriggerInteraction.Ignore))
            {
                Rigidbody r = col.attachedRigidbody;
                // A body with several colliders is broken and pushed once.
                if (r != null && !done.Add(r)) continue;
                if (r != null && damage > 0f && r.GetComponent<DestructiblePiece>() != null)
                    Hits.Break(col, r.position - at, damage * 5f, owner);
                // Player body parts are skipped here because players were already pushed above,
                // and kinematic bodies cannot take force.
                if (r == null || r.isKinematic || r.GetComponent<BodyPart>() != null) continue;
                // Impulse of push × 40, with an upward modifier of 0.4.
                r.AddExplosionForce(push * 40f, at, radius, 0.4f, ForceMode.Impulse);
            }
            Fx.Flash(at, color, radius * 1.1f, 0.25f);
            Fx.Flash(at, Color.white, radius * 0.5f, 0.12f);
            Ring(at, radius, color);
            Fx.Shake((Vector3.up + Random.insideUnitSphere * 0.3f) * Mathf.Min(1.2f, radius * 0.25f));
        }

        // A ring that expands and fades.
        public static void Ring(Vector3 at, float radius, Color color, float life = 0.3f)
        {
            GameObject go = new GameObject("WF Ring");
            LevelBound.Mark(go);
            go.AddComponent<FxRing>().Init(Fx.Front(at), radius, color, life);
        }

        internal static GameObject ExplosionPrefab()
        {
            // If the lookup finds nothing, the field stays null and the lookup runs again on the
            // next call.
            if (explosion != null) return explosion;
            // The explosion is taken from what the grenade launcher's projectile spawns after its
            // delay.
            Weapon launcher = Core.PrefabWeapon((int)VanillaWeapon.GrenadeLauncher);
            SpawnObjectAfterDelay child = launcher != null && launcher.projectile != null
                ? launcher.projectile.GetComponentInChildren<SpawnObjectAfterDelay>(true) : null;
            explosion = child != null ? child.objectToSpawn : null;
            return explosion;
        }
    }

    // A circle on the play plane that expands and fades.
    internal sealed class FxRing : MonoBehaviour
    {
        private const int Points = 28;
        private LineRenderer lr;
        private Vector3 center;
        private float radius, life, t;
        private Color color;

        public void Init(Vector3 at, float r, Color c, float l)
        {
            // The 0.05 floor keeps Update from dividing by zero or by a tiny life.
            center = at; radius = r; color = c; life = Mathf.Max(0.05f, l);
            lr = gameObject.AddComponent<LineRenderer>();
            lr.sharedMaterial = Fx.Glow(2f);
            lr.useWorldSpace = true;
            lr.positionCount = Points + 1;
            // Called once here so the ring has its positions on the first rendered frame.
            Update();
        }

        private void Update()
        {
            t += Time.deltaTime / life;
            if (t >= 1f) { Destroy(gameObject); return; }
            // Ease-out growth. At t = 0.5, grow is 0.75, so the ring is 0.8125 of its full radius.
            float grow = 1f - (1f - t) * (1f - t);
            float r = radius * (0.25f + 0.75f * grow);
            for (int i = 0; i <= Points; i++)
            {
                float a = i / (float)Points * Mathf.PI * 2f;
                // Points + 1 positions close the loop. The circle lies in the y-z plane.
                lr.SetPosition(i, center + new Vector3(0f, Mathf.Sin(a) * r, Mathf.Cos(a) * r));
            }
            // Width and alpha both fall linearly to zero over the ring's life.
            lr.startWidth = lr.endWidth = 0.18f * (1f - t);
            Color c = color; c.a *= 1f - t;
            lr.startColor = lr.endColor = c;
        }
    }
}
