// Stand-in for the game (Stick Fight): fighting and weapons - the held weapon, its cooldown and
// rounds, firing, picking up, throwing and dropping, and the weapon pickups.
using System.Runtime.CompilerServices;
using UnityEngine;

// The fighter's hands: which weapon is held, the cooldown counter and the rounds left.
public class Fighting : MonoBehaviour
{
    public Weapon weapon;
    // Seconds since the last attack.
    public float counter;
    // Cooldown of a punch, when no weapon is held.
    public float punchCd = 0.3f;
    public float throwSpeed = 12f;

    private int bulletsLeft;
    private bool mJustAttacked;
    private BlockHandler blockHandler;
    private Controller controller;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        Find();
    }

    private void Find()
    {
        if (blockHandler == null) blockHandler = GetComponent<BlockHandler>();
        if (controller == null) controller = GetComponent<Controller>();
    }

    // The attack flag lasts from the attack to the next physics step.
    private void FixedUpdate()
    {
        mJustAttacked = false;
    }

    private void Update()
    {
        counter += Time.deltaTime;
    }

    // Nothing while blocking or cooling down; else counter = 0, flagged, and a gun with rounds
    // left fires one.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Attack()
    {
        Find();
        if (blockHandler != null && blockHandler.isBlocking) return;
        float cd = weapon != null ? weapon.cd : punchCd;
        if (counter <= cd) return;
        counter = 0f;
        mJustAttacked = true;
        if (weapon != null && weapon.isGun && bulletsLeft > 0)
        {
            weapon.ActuallyShoot();
            bulletsLeft--;
        }
    }

    // Equips the own weapon child at index (of the "Weapons" holder) and fills its rounds.
    public void PickUpWeapon(int index, GameObject pickup = null)
    {
        Weapons holder = GetComponentInChildren<Weapons>(true);
        if (holder == null || index < 0 || index >= holder.transform.childCount) return;
        SetWeapon(index);
        if (weapon != null) bulletsLeft = weapon.startBullets;
        if (pickup != null) Destroy(pickup);
    }

    // Puts the held weapon away and takes out the one at index.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetWeapon(int index)
    {
        Weapons holder = GetComponentInChildren<Weapons>(true);
        if (holder == null || index < 0 || index >= holder.transform.childCount) return;
        if (weapon != null) weapon.gameObject.SetActive(false);
        GameObject next = holder.transform.GetChild(index).gameObject;
        weapon = next.GetComponent<Weapon>();
        next.SetActive(true);
    }

    // Drops the held weapon's pickup where it is (thrown along the aim unless justDrop) and
    // unequips it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ThrowWeapon(bool justDrop)
    {
        if (weapon == null) return;
        Weapon held = weapon;
        if (held.weaponDrop != null)
        {
            GameObject drop = Instantiate(held.weaponDrop, held.transform.position, held.transform.rotation);
            if (!drop.activeSelf) drop.SetActive(true);
            Rigidbody rb = drop.GetComponent<Rigidbody>();
            if (rb != null && !justDrop)
            {
                AimTarget aim = GetComponentInChildren<AimTarget>(true);
                Vector3 along = aim != null ? aim.transform.forward : transform.forward;
                rb.velocity = along * throwSpeed;
            }
        }
        Dissarm();
    }

    // Puts the held weapon away: bare hands.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dissarm()
    {
        if (weapon != null) weapon.gameObject.SetActive(false);
        weapon = null;
        bulletsLeft = 0;
    }
}

// The holder of a fighter's weapons; its children, in order, are the weapon indices.
public class Weapons : MonoBehaviour { }

// A muzzle: rounds leave here, along its forward.
public class Shoot : MonoBehaviour { }

// A melee weapon's punch multipliers.
public class PunchForce : MonoBehaviour
{
    public float damageMultiplier = 1f;
    public float forceMultiplier = 1f;
}

// A weapon pickup lying in the level.
public class WeaponPickUp : MonoBehaviour
{
    public int id;
}

// One of a fighter's weapons (a child of its Weapons holder).
public class Weapon : MonoBehaviour
{
    public bool isGun;
    public float cd = 0.3f;
    public int startBullets;
    // Tickets in the game's spawn bag.
    public byte Rarity = 5;
    public bool fullAuto;
    public bool isEnergyBased;
    public float secondsOfUse;
    public bool isCharged;
    public float maxChargeTime;
    public float currentCharge;
    public bool shootAllBullets;
    public int shotsBeforeReload;
    public float reloadTime;
    // Degrees a round may stray from the muzzle's forward.
    public float spread;
    public float recoil;
    public float torsoRecoil;
    public float movementMultiplier = 1f;
    public float swingForceMultiplier = 1f;
    public float swingTime;
    public float positionForce = 1000f;
    public float rotationForce = 500f;
    public GameObject projectile;
    public GameObject weaponDrop;
    public AudioClip[] clips;
    public AudioClip[] drawSounds;
    public AudioClip[] dropSound;
    public float volumeFix = 1f;
    public float pitchFix = 1f;
    public int shotsFired;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable()
    {
        currentCharge = 0f;
    }

    // Spawns the projectile at each Shoot muzzle, owned by the holder: damager set, the holder's
    // layer (8 + playerID) left out of the ray mask, the team set.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActuallyShoot()
    {
        if (projectile == null) return;
        Controller holder = transform.root.GetComponent<Controller>();
        Shoot[] muzzles = GetComponentsInChildren<Shoot>();
        if (muzzles.Length == 0) Fire(transform, holder);
        foreach (Shoot muzzle in muzzles) Fire(muzzle.transform, holder);
        shotsFired++;
    }

    private void Fire(Transform muzzle, Controller holder)
    {
        Quaternion rotation = muzzle.rotation;
        if (spread > 0f) rotation = rotation * Quaternion.Euler(Random.Range(-spread, spread), 0f, 0f);
        GameObject round = Instantiate(projectile, muzzle.position, rotation);
        if (!round.activeSelf) round.SetActive(true);
        if (holder == null) return;
        int layer = 8 + holder.playerID;
        foreach (RayCastForward ray in round.GetComponentsInChildren<RayCastForward>())
            if (!ray.dontChangeMask) ray.mask &= ~(1 << layer);
        foreach (ProjectileCollision pc in round.GetComponentsInChildren<ProjectileCollision>())
            pc.damager = holder;
        foreach (SpawnObjectAfterDelay spawner in round.GetComponentsInChildren<SpawnObjectAfterDelay>())
            spawner.damager = holder;
        foreach (DamagerHolder d in round.GetComponentsInChildren<DamagerHolder>())
            d.damager = holder;
        TeamHolder team = round.GetComponent<TeamHolder>();
        if (team == null) team = round.AddComponent<TeamHolder>();
        team.team = holder.playerID;
    }
}
