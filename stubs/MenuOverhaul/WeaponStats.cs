// Stand-in for the MenuOverhaul mod: the weapon figures its menu shows, measured off the prefabs.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace MenuOverhaul
{
    public static class WeaponStats
    {
        private const string ValueStart = "<pos=44%><color=#FFFFFF>";
        private const string ValueEnd = "</color>";

        // The player prefab's weapon at index i (child i of its "Weapons"), or null.
        public static GameObject PrefabWeapon(int i)
        {
            var resources = LevelEditor.ResourcesManager.Instance;
            if (resources == null || resources.CharacterObject == null) return null;
            var weapons = resources.CharacterObject.transform.Find("Weapons");
            if (weapons == null || i < 0 || i >= weapons.childCount) return null;
            return weapons.GetChild(i).gameObject;
        }

        // The weapon's measured figures, one "LABEL<pos=44%><color=#FFFFFF>VALUE</color>" line each.
        public static string Lines(Weapon weapon, int vanillaIndex)
        {
            if (weapon == null) return "";
            var f = Measure(weapon);
            var lines = new List<string>();
            if (f.IsGun)
            {
                if (f.Hits > 0 && f.Damage > 0f)
                    lines.Add(Line("DAMAGE", Num(f.Damage) + (f.Hits > 1 ? " X" + f.Hits : "")));
                if (f.HasBlast)
                    lines.Add(Line("BLAST", Num(f.BlastDamage) + " IN " + Num(f.BlastRadius) + "M"));
                if (f.Speed > 0f) lines.Add(Line("SPEED", Num(f.Speed)));
                lines.Add(Line("COOLDOWN", Num(f.Cooldown) + "S" + (f.FullAuto ? " AUTO" : "")));
                lines.Add(Line("AMMO", f.Ammo.ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                if (f.PunchDamage > 0f) lines.Add(Line("DAMAGE", "X" + Num(f.PunchDamage)));
                lines.Add(Line("SWING", "X" + Num(f.SwingForce) + (f.SwingTime > 0f ? " IN " + Num(f.SwingTime) + "S" : "")));
                lines.Add(Line("COOLDOWN", Num(f.Cooldown) + "S"));
            }
            return string.Join("\n", lines.ToArray());
        }

        // One sentence about the weapon, from the same figures.
        public static string Note(int vanillaIndex, Weapon weapon)
        {
            if (weapon == null) return "";
            var f = Measure(weapon);
            if (!f.IsGun)
            {
                string pace = f.Cooldown <= 0.3f ? "Quick" : f.Cooldown >= 0.8f ? "Slow" : "Steady";
                string weight = f.SwingForce >= 1.5f ? "heavy" : f.SwingForce <= 0.75f ? "light" : "solid";
                return pace + ", " + weight + " swings.";
            }
            if (f.HasBlast)
                return f.BlastRadius >= 5f ? "Big blasts: keep your distance." : "Explosive rounds.";

            bool fast = f.FullAuto || f.Cooldown <= 0.15f;
            bool slow = !fast && f.Cooldown >= 0.6f;
            float perShot = f.Damage * Mathf.Max(1, f.Hits);
            bool hard = perShot >= 40f;
            bool light = perShot <= 12f;
            string few = f.Ammo > 0 && f.Ammo <= 3 ? ", and only " + f.Ammo + " of them" : "";
            if (fast && light && few.Length == 0) return "Fast and light.";
            if (f.Hits > 1 || f.SpraysAll) return "Several rounds a shot" + few + ".";
            string rate = fast ? "Fast" : slow ? "Slow" : "Steady";
            string hit = hard ? "hard hitting" : light ? "light" : "solid";
            return rate + ", " + hit + " rounds" + few + ".";
        }

        private struct Figures
        {
            public bool IsGun, FullAuto, SpraysAll, HasBlast;
            public float Cooldown, Damage, Speed, BlastDamage, BlastRadius, PunchDamage, SwingForce, SwingTime;
            public int Ammo, Hits;
        }

        private static Figures Measure(Weapon weapon)
        {
            var f = new Figures
            {
                IsGun = weapon.isGun,
                FullAuto = weapon.fullAuto,
                SpraysAll = weapon.shootAllBullets,
                Cooldown = weapon.cd,
                Ammo = weapon.startBullets,
                SwingForce = weapon.swingForceMultiplier,
                SwingTime = weapon.swingTime
            };
            var punch = weapon.GetComponent<PunchForce>();
            if (punch != null) f.PunchDamage = punch.damageMultiplier;

            var round = weapon.projectile;
            if (round != null)
            {
                foreach (var ray in round.GetComponentsInChildren<RayCastForward>(true))
                {
                    f.Speed = ray.speed;
                    break;
                }
                var hits = round.GetComponentsInChildren<ProjectileCollision>(true);
                f.Hits = hits.Length;
                Explosion blast = null;
                if (hits.Length > 0)
                {
                    f.Damage = hits[0].damage;
                    if (hits[0].spawnObject != null) blast = hits[0].spawnObject.GetComponentInChildren<Explosion>(true);
                }
                // A round that spawns its payload later (a grenade) carries it on a timer.
                if (blast == null)
                {
                    var timer = round.GetComponentInChildren<SpawnObjectAfterDelay>(true);
                    if (timer != null && timer.objectToSpawn != null)
                        blast = timer.objectToSpawn.GetComponentInChildren<Explosion>(true);
                }
                if (blast != null)
                {
                    f.HasBlast = true;
                    f.BlastDamage = blast.damage;
                    f.BlastRadius = blast.radius;
                }
            }
            return f;
        }

        private static string Line(string label, string value)
        {
            return label + ValueStart + value + ValueEnd;
        }

        private static string Num(float v)
        {
            return v.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
