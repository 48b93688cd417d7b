// Stand-in for the game (Stick Fight): rounds and what they do - the ray that carries a round,
// its collision, delayed spawns, explosions, armour, breakable pieces and level clean-up.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

// Hands a spawned object's damage-carrying parts to an owner.
internal static class Owners
{
    internal static void Give(GameObject go, Controller owner)
    {
        if (go == null || owner == null) return;
        foreach (ProjectileCollision pc in go.GetComponentsInChildren<ProjectileCollision>(true)) pc.damager = owner;
        foreach (SpawnObjectAfterDelay s in go.GetComponentsInChildren<SpawnObjectAfterDelay>(true)) s.damager = owner;
        foreach (Explosion e in go.GetComponentsInChildren<Explosion>(true)) e.damager = owner;
        foreach (DamagerHolder d in go.GetComponentsInChildren<DamagerHolder>(true)) d.damager = owner;
    }
}

// What a round does to what it hits.
public class ProjectileCollision : MonoBehaviour
{
    public float damage = 20f;
    public float force = 5f;
    public GameObject spawnObject;
    public Controller damager;
    public DamageType damageType = DamageType.Blunt;
    // Hits the round turns off instead of ending.
    public int bounces;

    [NonSerialized]
    private bool done;

    // An Armor with bounce sends the round back; a body part takes the damage through its root's
    // health; a breakable piece takes it too; spawnObject is spawned at the point; then the round
    // turns off the surface while it has bounces left, else it is destroyed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HitObject(RaycastHit hit)
    {
        if (done) return;
        Collider col = hit.collider;
        Vector3 along = transform.forward;
        if (col == null)
        {
            End();
            return;
        }
        Rigidbody rb = col.attachedRigidbody;
        Armor armor = col.GetComponent<Armor>();
        if (armor == null && rb != null) armor = rb.GetComponent<Armor>();
        if (armor != null && armor.bounce)
        {
            // Turned round, just off the surface.
            transform.rotation = Quaternion.LookRotation(-along, transform.up);
            transform.position = hit.point - along * 0.05f;
            return;
        }

        float protection = armor != null ? Mathf.Clamp01(armor.healthProt) : 0f;
        BodyPart part = rb != null ? rb.GetComponent<BodyPart>() : col.GetComponentInParent<BodyPart>();
        if (part != null)
        {
            float dealt = damage * (1f - protection);
            if (dealt > 0f) part.TakeDamageWithParticle(dealt, hit.point, along, damager, damageType);
        }
        if (rb != null && !rb.isKinematic && force != 0f)
        {
            float push = armor != null ? force * (1f - Mathf.Clamp01(armor.knockBackProt)) : force;
            rb.AddForceAtPosition(along * push, hit.point, ForceMode.Impulse);
        }
        DestructiblePiece piece = rb != null ? rb.GetComponent<DestructiblePiece>() : col.GetComponentInParent<DestructiblePiece>();
        if (piece != null && damage > 0f)
        {
            if (damager != null) piece.damager = damager;
            piece.Collide(along * damage, 1f, false);
        }
        if (spawnObject != null)
        {
            GameObject spawned = Instantiate(spawnObject, hit.point, Quaternion.identity);
            if (!spawned.activeSelf) spawned.SetActive(true);
            Owners.Give(spawned, damager);
        }
        if (bounces > 0)
        {
            bounces--;
            Vector3 n = hit.normal.sqrMagnitude > 1e-6f ? hit.normal.normalized : -along;
            Vector3 turned = Vector3.Reflect(along, n);
            if (turned.sqrMagnitude < 1e-6f) turned = -along;
            transform.rotation = Quaternion.LookRotation(turned);
            transform.position = hit.point + n * 0.05f;
            return;
        }
        End();
    }

    private void End()
    {
        done = true;
        Destroy(gameObject);
    }

    internal bool Done
    {
        get { return done; }
    }
}

// Carries a round: each frame it looks ahead along its forward, speed * deltaTime far, with its
// mask; the nearest hit goes to the ProjectileCollision, else the round moves on.
public class RayCastForward : MonoBehaviour
{
    public float speed = 40f;
    public int mask = ~0;
    public bool dontChangeMask;
    public float lifeTime = 3f;

    [NonSerialized]
    private float age;
    [NonSerialized]
    private Collider justHit;

    private void Update()
    {
        age += Time.deltaTime;
        if (age >= lifeTime)
        {
            Destroy(gameObject);
            return;
        }
        float step = speed * Time.deltaTime;
        if (step <= 0f) return;
        ProjectileCollision pc = GetComponent<ProjectileCollision>();
        if (pc != null && pc.Done) return;

        Vector3 from = transform.position;
        Vector3 along = transform.forward;
        RaycastHit[] hits = Physics.RaycastAll(from, along, step, mask, QueryTriggerInteraction.Ignore);
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (RaycastHit h in hits)
        {
            if (h.collider == null || h.collider.transform.IsChildOf(transform)) continue;
            // What the round has just turned off is not hit again from its surface.
            if (h.collider == justHit && h.distance <= 0.001f) continue;
            justHit = h.collider;
            if (pc != null) pc.HitObject(h);
            else Destroy(gameObject);
            return;
        }
        justHit = null;
        transform.position = from + along * step;
    }
}

// Spawns objectToSpawn where it is after delay seconds, handing it its damager.
public class SpawnObjectAfterDelay : MonoBehaviour
{
    public GameObject objectToSpawn;
    public float delay = 1f;
    public Controller damager;
    public bool destroyAfterSpawn = true;

    [NonSerialized]
    private float time;
    [NonSerialized]
    private bool spawned;

    private void Update()
    {
        if (spawned) return;
        time += Time.deltaTime;
        if (time < delay) return;
        spawned = true;
        if (objectToSpawn != null)
        {
            GameObject go = Instantiate(objectToSpawn, transform.position, Quaternion.identity);
            if (!go.activeSelf) go.SetActive(true);
            Owners.Give(go, damager);
        }
        if (destroyAfterSpawn) Destroy(gameObject);
    }
}

// A blast, once, on its first frame: damages, pushes and knocks down the living players within
// radius (more the closer their nearest body), pushes loose bodies, hits breakable pieces and
// shakes the screen.
public class Explosion : MonoBehaviour
{
    public float radius = 4f;
    public float force = 15f;
    public float nonPlayerForce = 300f;
    public float damage = 40f;
    // Knock-down time.
    public float fall = 0.3f;
    public float screenShakeForce = 1f;
    public Controller damager;
    public float lifeTime = 1f;

    [NonSerialized]
    private bool exploded;

    private void Start()
    {
        Explode();
    }

    private void Explode()
    {
        if (exploded) return;
        exploded = true;
        Vector3 at = transform.position;

        ControllerHandler handler = ControllerHandler.Instance;
        List<Controller> players = handler != null ? handler.ActivePlayers : new List<Controller>();
        foreach (Controller c in players)
        {
            CharacterInformation info = c.GetComponent<CharacterInformation>();
            if (info != null && info.isDead) continue;
            float nearest = float.MaxValue;
            foreach (BodyPart part in c.GetComponentsInChildren<BodyPart>())
            {
                if (part.isGun) continue;
                nearest = Mathf.Min(nearest, Vector3.Distance(part.transform.position, at));
            }
            if (nearest > radius) continue;
            float closeness = radius > 0f ? 1f - Mathf.Clamp01(nearest / radius) : 1f;
            Torso torso = c.GetComponentInChildren<Torso>();
            Vector3 away = (torso != null ? torso.transform.position : c.transform.position) - at;
            away = away.sqrMagnitude > 1e-6f ? away.normalized : Vector3.up;

            HealthHandler health = c.GetComponent<HealthHandler>();
            if (health != null && damage > 0f)
                health.TakeDamage(damage * closeness, damager, DamageType.Explosion, true, at, away);
            foreach (Rigidbody rb in c.GetComponentsInChildren<Rigidbody>())
            {
                BodyPart part = rb.GetComponent<BodyPart>();
                if (rb.isKinematic || part == null || part.isGun) continue;
                rb.AddForce(away * force * closeness, ForceMode.VelocityChange);
            }
            if (info != null && !info.isDead && fall > 0f) info.sinceFallen = Mathf.Min(info.sinceFallen, -fall);
        }

        HashSet<Rigidbody> pushed = new HashSet<Rigidbody>();
        HashSet<DestructiblePiece> broken = new HashSet<DestructiblePiece>();
        foreach (Collider col in Physics.OverlapSphere(at, radius, ~0, QueryTriggerInteraction.Ignore))
        {
            Rigidbody rb = col.attachedRigidbody;
            DestructiblePiece piece = rb != null ? rb.GetComponent<DestructiblePiece>() : col.GetComponentInParent<DestructiblePiece>();
            if (piece != null && damage > 0f && broken.Add(piece))
            {
                Vector3 away = piece.transform.position - at;
                away = away.sqrMagnitude > 1e-6f ? away.normalized : Vector3.up;
                if (damager != null) piece.damager = damager;
                piece.Collide(away * damage, 1f, false);
            }
            if (rb == null || rb.isKinematic || rb.GetComponent<BodyPart>() != null || !pushed.Add(rb)) continue;
            rb.AddExplosionForce(nonPlayerForce, at, radius, 0f, ForceMode.Impulse);
        }

        if (ScreenshakeHandler.Instance != null && screenShakeForce > 0f)
            ScreenshakeHandler.Instance.AddShake(Vector3.up * screenShakeForce);
        Destroy(gameObject, lifeTime);
    }
}

// Protection on a body or surface; with bounce, rounds are sent back.
public class Armor : MonoBehaviour
{
    public bool bounce;
    public float knockBackProt;
    public float healthProt;
    public Rigidbody rig;
}

// The team (player id) a spawned object belongs to.
public class TeamHolder : MonoBehaviour
{
    public int team;
}

// Who gets the credit for what this object does.
public class DamagerHolder : MonoBehaviour
{
    public Controller damager;
}

// A breakable piece of a level: hits take their force's magnitude off its health; at 0 it breaks.
public class DestructiblePiece : MonoBehaviour
{
    public float health = 50f;
    public Controller damager;
    public bool broken;

    // The stand-in uses only the force: its magnitude is the damage.
    public void Collide(Vector3 force, float hitCooldown, bool fromNetwork)
    {
        if (broken) return;
        health -= force.magnitude;
        if (health > 0f) return;
        broken = true;
        Destroy(gameObject);
    }
}

// Removes its object when a scene (level) is loaded.
public class RemoveOnLevelChange : MonoBehaviour
{
    [NonSerialized]
    private bool hooked;

    private void Awake()
    {
        SceneManager.sceneLoaded += Loaded;
        hooked = true;
    }

    private void Loaded(Scene scene, LoadSceneMode mode)
    {
        if (this != null) Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (hooked) SceneManager.sceneLoaded -= Loaded;
        hooked = false;
    }
}

// Shrinks its object away and removes it (what the game puts on a level's pieces as it clears).
public class ShrinkOverTime : MonoBehaviour
{
    public float speed = 1f;

    [NonSerialized]
    private Vector3 start;
    [NonSerialized]
    private float t;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        start = transform.localScale;
    }

    private void Update()
    {
        t += Time.deltaTime * speed;
        transform.localScale = start * Mathf.Max(0f, 1f - t);
        if (t >= 1f) Destroy(gameObject);
    }
}
