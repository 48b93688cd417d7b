using BepInEx;
using UnityEngine;
using WeaponFramework;

namespace Example
{
    /// <summary>
    /// A small mod as another plug-in would write it: a category of its own and one weapon with a
    /// model and a behaviour.
    /// </summary>
    [BepInPlugin("example.sparkmod", "Spark Mod", "0.1.0")]
    public sealed class ExampleMod : BaseUnityPlugin
    {
        internal static BepInEx.Logging.ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            WeaponRegistry.AddCategory("sparks", "SPARKS", 450, "Guns that leave a streak.");
            WeaponRegistry.Add(new WeaponDefinition("spark.pistol", "Spark Pistol", VanillaWeapon.Pistol)
            {
                Category = "sparks",
                Description = "Every shot leaves a streak.",
                Ammo = 12,
                Cooldown = 0.2f,
                Tint = new Color(0.3f, 0.8f, 1f),
                Model = new WeaponModel()
                    .Box(new Vector3(0f, 0.04f, 0.12f), new Vector3(0.08f, 0.12f, 0.42f))
                    .Cylinder(new Vector3(0f, 0.08f, 0.38f), 0.06f, 0.2f, 0f, new Color(0.3f, 0.8f, 1f)),
                Behaviour = typeof(SparkBehaviour),
            });
        }
    }

    /// <summary>Draws a streak along each round the weapon fires.</summary>
    public sealed class SparkBehaviour : WeaponBehaviour
    {
        public override void OnShot(GameObject shot)
        {
            Vector3 from = shot.transform.position;
            Fx.Streak(from, from + shot.transform.forward * 2f, new Color(0.3f, 0.8f, 1f));
            ExampleMod.Log.LogInfo("Spark Pistol fired " + shot.name + ".");
        }
    }
}
