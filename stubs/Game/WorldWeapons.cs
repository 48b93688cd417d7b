// Stand-in for the game (Stick Fight): the sheet of the game's 65 weapons (host's part: what the
// world builder makes each weapon, its round and its pickup from).
using System.Collections.Generic;

public static partial class World
{
    // One weapon of the sheet. Row: the weapon menu row it is listed in.
    internal sealed class Spec
    {
        public string Name;
        public string Row;
        public bool Gun;
        public float Cd;
        public int Ammo;
        public byte Rarity;
        public bool On = true;
        // Guns: the round.
        public string Round = "Bullet";
        public float Damage;
        public float Speed;
        public float Force = 5f;
        public DamageType Kind = DamageType.Blunt;
        public int Bounces;
        public int Pellets = 1;
        public float Spread;
        public bool Auto;
        public float Energy;
        public float Charge;
        public bool Blast;          // spawns the explosion where it hits
        public float Fuse;          // spawns the explosion after this delay
        public bool Heavy;          // a long, thick body
        public int Burst;
        public float Move = 1f;
        public float Recoil;
        // Melee.
        public float Swing = 1f;
        public float SwingTime;
        public float Punch;

        public Spec Auto_() { Auto = true; return this; }
        public Spec Off() { On = false; return this; }
        public Spec Of(string round) { Round = round; return this; }
        public Spec Spray(float degrees) { Spread = degrees; return this; }
        public Spec Shots(int n) { Pellets = n; return this; }
        public Spec Bounce(int n) { Bounces = n; return this; }
        public Spec Fire() { Kind = DamageType.Fire; return this; }
        public Spec Drain(float seconds) { Energy = seconds; return this; }
        public Spec Charged(float seconds) { Charge = seconds; return this; }
        public Spec Boom() { Blast = true; return this; }
        public Spec Timed(float fuse) { Fuse = fuse; return this; }
        public Spec Big() { Heavy = true; return this; }
        public Spec Slows(float move) { Move = move; return this; }
        public Spec Kicks(float recoil) { Recoil = recoil; return this; }
        public Spec Bursts(int n) { Burst = n; return this; }
        public Spec Push(float force) { Force = force; return this; }
    }

    private static Spec G(string name, string row, float cd, int ammo, byte rarity, float damage, float speed)
    {
        return new Spec { Name = name, Row = row, Gun = true, Cd = cd, Ammo = ammo, Rarity = rarity, Damage = damage, Speed = speed };
    }

    private static Spec M(string name, string row, float cd, byte rarity, float swing, float swingTime, float punch)
    {
        return new Spec { Name = name, Row = row, Gun = false, Cd = cd, Rarity = rarity, Swing = swing, SwingTime = swingTime, Punch = punch };
    }

    // The menu rows, in order.
    internal static readonly string[] Rows = { "Pistols", "Rifles", "Explosives", "Snake", "Lava", "Melee", "Other", "Special" };

    // In weapon index order (the order of the plug-in's VanillaWeapon).
    internal static List<Spec> Sheet()
    {
        return new List<Spec>
        {
            G("Pistol", "Pistols", 0.25f, 12, 10, 20f, 45f),                                   // 0
            G("AK47", "Rifles", 0.1f, 30, 8, 12f, 50f).Auto_().Spray(3f),                       // 1
            M("Sword", "Melee", 0.4f, 8, 1.5f, 0.3f, 2f),                                       // 2
            G("Grenade Launcher", "Explosives", 0.8f, 4, 6, 5f, 15f).Of("Grenade").Bounce(10).Timed(1f).Big(), // 3
            M("Blink Dagger", "Melee", 0.3f, 5, 0.75f, 0.2f, 1.5f),                             // 4
            G("Sniper", "Rifles", 1f, 3, 6, 80f, 120f).Big(),                                   // 5
            G("Revolver", "Pistols", 0.4f, 6, 8, 35f, 50f),                                     // 6
            G("Ice Gun", "Other", 0.3f, 10, 4, 5f, 30f).Of("Ice"),                              // 7
            M("Shield", "Other", 0.5f, 4, 0.5f, 0.2f, 0.5f),                                    // 8
            G("Fan", "Other", 0.05f, 100, 3, 0f, 25f).Of("Wind").Auto_().Drain(4f).Push(30f),   // 9
            G("Military Shotgun", "Rifles", 0.3f, 8, 5, 10f, 40f).Auto_().Shots(3).Spray(6f).Big(), // 10
            G("Ball Launcher", "Other", 0.6f, 5, 4, 15f, 20f).Of("Ball").Bounce(3),              // 11
            G("Thruster", "Explosives", 0.8f, 3, 4, 10f, 25f).Of("Thruster").Big(),              // 12
            G("Bow", "Other", 0.5f, 10, 5, 40f, 35f).Of("Arrow").Charged(1f),                    // 13
            G("Laser", "Other", 0.08f, 40, 4, 8f, 80f).Of("Laser").Auto_(),                      // 14
            M("Lightsaber", "Melee", 0.25f, 4, 1.2f, 0.2f, 3f),                                 // 15
            G("Uzi", "Pistols", 0.07f, 30, 7, 8f, 45f).Auto_().Spray(5f),                        // 16
            G("Old Minigun", "Rifles", 0.05f, 100, 2, 6f, 45f).Auto_().Spray(6f).Slows(0.6f).Big().Off(), // 17
            G("Tiny Minigun", "Rifles", 0.06f, 60, 3, 6f, 45f).Auto_().Spray(5f).Slows(0.8f),     // 18
            G("Minigun", "Rifles", 0.04f, 150, 4, 7f, 50f).Auto_().Spray(6f).Slows(0.5f).Kicks(2f).Big(), // 19
            G("Bouncer", "Rifles", 0.3f, 10, 5, 20f, 40f).Bounce(3),                            // 20
            G("Time Bubble", "Other", 1f, 2, 3, 0f, 15f).Of("Bubble"),                          // 21
            G("RPG", "Explosives", 1.2f, 2, 4, 10f, 25f).Of("Rocket").Boom().Big(),              // 22
            G("Flame Thrower", "Other", 0.03f, 200, 4, 2f, 15f).Of("Flame").Auto_().Drain(3f).Fire().Big(), // 23
            G("Snake Gun", "Snake", 0.3f, 8, 5, 15f, 30f).Of("Snake"),                          // 24
            G("Snake Grenade", "Snake", 0.8f, 3, 4, 5f, 15f).Of("Snake Grenade").Bounce(10).Timed(1f), // 25
            G("Snake Launcher", "Snake", 0.8f, 4, 4, 10f, 20f).Of("Snake Bomb").Big(),           // 26
            G("Glue Gun", "Other", 0.3f, 10, 4, 2f, 25f).Of("Glue"),                            // 27
            G("Laser Planter", "Other", 0.8f, 4, 2, 0f, 10f).Of("Planter").Off(),                // 28
            M("Holy Sword", "Melee", 0.5f, 3, 2f, 0.35f, 4f),                                   // 29
            G("God Minigun", "Rifles", 0.02f, 999, 1, 10f, 60f).Auto_().Big().Off(),             // 30
            G("God Pistol", "Pistols", 0.15f, 999, 1, 50f, 60f).Off(),                          // 31
            G("M1", "Rifles", 0.2f, 8, 6, 30f, 60f),                                            // 32
            G("Snake Minigun", "Snake", 0.06f, 60, 3, 6f, 30f).Of("Snake").Auto_().Spray(6f).Big(), // 33
            M("Lava Whip", "Lava", 0.4f, 3, 1.3f, 0.3f, 2f),                                    // 34
            G("Lava Stream", "Lava", 0.03f, 150, 3, 3f, 20f).Of("Lava").Auto_().Drain(3f).Fire(), // 35
            G("Lava Spray", "Lava", 0.1f, 40, 3, 4f, 25f).Of("Lava").Auto_().Shots(3).Spray(10f).Fire(), // 36
            G("Snake Shotgun", "Snake", 0.6f, 5, 4, 10f, 30f).Of("Snake").Shots(3).Spray(6f),     // 37
            G("Lava Spike Ball", "Lava", 0.8f, 3, 3, 15f, 20f).Of("Spike Ball").Bounce(2).Fire(), // 38
            G("Lava Beam", "Lava", 0.03f, 100, 3, 4f, 100f).Of("Lava Beam").Auto_().Drain(2.5f).Fire(), // 39
            G("Lava Spike Gun", "Lava", 0.3f, 10, 3, 15f, 35f).Of("Spike").Fire(),              // 40
            G("Black Hole", "Other", 1f, 1, 2, 0f, 8f).Of("Black Hole"),                        // 41
            G("Halloween Shotgun", "Other", 0.6f, 5, 2, 10f, 35f).Shots(3).Spray(6f),            // 42
            M("Halloween Saw", "Other", 0.3f, 2, 1.4f, 0.25f, 2.5f),                            // 43
            G("Halloween Laser", "Other", 0.1f, 30, 2, 8f, 70f).Of("Laser").Auto_(),             // 44
            G("Halloween AK", "Other", 0.1f, 30, 2, 12f, 50f).Auto_().Spray(3f),                 // 45
            G("Halloween Ring", "Special", 0.5f, 6, 2, 15f, 20f).Of("Ring"),                    // 46
            G("Halloween Pew", "Other", 0.25f, 12, 2, 15f, 40f),                                // 47
            G("Halloween Pew Pew", "Other", 0.12f, 24, 2, 10f, 40f).Auto_(),                     // 48
            M("Halloween Blocker", "Other", 0.5f, 2, 0.5f, 0.2f, 0.5f).Off(),                   // 49
            G("Halloween Pew2", "Other", 0.25f, 12, 2, 18f, 45f),                               // 50
            G("Halloween Revolver", "Other", 0.4f, 6, 2, 35f, 50f),                             // 51
            M("Halloween Blocker2", "Other", 0.5f, 2, 0.5f, 0.2f, 0.5f).Off(),                  // 52
            G("Halloween Pistol", "Other", 0.25f, 12, 2, 20f, 45f),                             // 53
            G("Halloween Waves", "Special", 0.4f, 8, 2, 12f, 25f).Of("Wave"),                   // 54
            G("Halloween Inverse", "Special", 0.4f, 8, 2, 12f, 35f),                            // 55
            G("Halloween Pew Rainbow", "Special", 0.15f, 20, 2, 10f, 40f).Auto_(),               // 56
            G("Halloween Sniper", "Other", 1f, 3, 2, 80f, 120f).Big(),                          // 57
            G("Halloween Bounce Pew", "Other", 0.3f, 10, 2, 15f, 40f).Bounce(3),                // 58
            G("Pumpkin Gun", "Other", 0.8f, 4, 2, 10f, 20f).Of("Pumpkin").Boom(),               // 59
            G("M16", "Rifles", 0.15f, 24, 6, 15f, 55f).Bursts(3),                               // 60
            G("Deagle", "Pistols", 0.5f, 7, 6, 45f, 55f).Kicks(3f),                             // 61
            G("Sawed Off", "Rifles", 0.5f, 2, 5, 15f, 35f).Shots(3).Spray(8f),                  // 62
            M("Spear", "Melee", 0.5f, 5, 1.6f, 0.4f, 2.5f),                                     // 63
            G("Flying Snake", "Snake", 0.5f, 5, 3, 20f, 20f).Of("Flying Snake"),                // 64
        };
    }
}
