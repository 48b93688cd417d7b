using HarmonyLib;
using UnityEngine;

namespace WeaponFramework
{
    /// <summary>
    /// The outcome of a dash: where it started and ended, its direction and distance,
    /// and whether it ran into a wall.
    /// </summary>
    public struct DashResult
    {
        /// <summary>
        /// From and To are the start and end points of the dash; Distance is the length covered
        /// between them.
        /// </summary>
        public Vector3 From;
        public Vector3 To;
        public Vector3 Direction;
        public float Distance;
        public bool HitWall;
    }

    /// <summary>
    /// The game's materials, by the name the game gave them.
    /// </summary>
    public static class GameMaterials
    {
        /// <summary>
        /// These strings must match the names the game gave its materials exactly; a change in
        /// spelling means the material is not found.
        /// </summary>
        public const string Weapon = "WeaponMaterial";
        public const string Blink = "Blink";
        public const string Explosive = "Explosive";
        public const string Gray = "gray";
    }

    /// <summary>
    /// One fighter struck by something: who he is, which of him was struck, and where.
    /// In a struct rather than separate parameters, so `OnHitPlayer` keeps one signature.
    /// </summary>
    public struct PlayerHit
    {
        /// <summary>
        /// The controller of the fighter struck, which is what damage and hit tracking key on.
        /// </summary>
        public Controller Victim;
        public BodyPart Part;
        /// <summary>
        /// Projectiles fall back to the struck body's position when the cast reports the zero
        /// vector as the point.
        /// </summary>
        public Vector3 Point;
    }

    public enum SoundKind
    {
        /// <summary>
        /// Shoot, Draw and Drop name the moments a weapon can play a sound for.
        /// </summary>
        Shoot, Draw, Drop
    }

    /// <summary>One of the game's vanilla weapons.</summary>
    public enum VanillaWeapon
    {
        /// <summary>
        /// Names of the vanilla weapons; any code that relies on their numeric values breaks if one
        /// is inserted or reordered.
        /// </summary>
        Pistol, AK47, Sword, GrenadeLauncher, BlinkDagger, Sniper, Revolver, IceGun, Shield, Fan,
        MilitaryShotgun, BallLauncher, Thruster, Bow, Laser, Lightsaber, Uzi, OldMinigun, TinyMinigun,
        Minigun, Bouncer, TimeBubble, RPG, FlameThrower, SnakeGun, SnakeGrenade, SnakeLauncher, GlueGun,
        LaserPlanter, HolySword, GodMinigun, GodPistol, M1, SnakeMinigun, LavaWhip, LavaStream, LavaSpray,
        SnakeShotgun, LavaSpikeBall, LavaBeam, LavaSpikeGun, BlackHole, HalloweenShotgun, HalloweenSaw,
        HalloweenLaser, HalloweenAK, HalloweenRing, HalloweenPew, HalloweenPewPew, HalloweenBlocker,
        HalloweenPew2, HalloweenRevolver, HalloweenBlocker2, HalloweenPistol, HalloweenWaves, HalloweenInverse,
        HalloweenPewRainbow, HalloweenSniper, HalloweenBouncePew, PumpkinGun, M16, Deagle, SawedOff, Spear, FlyingSnake
    }
}
