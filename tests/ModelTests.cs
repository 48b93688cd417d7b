/*
 * Checks that a WeaponModel's parts replace a base weapon's stock mesh, on the held weapon and on
 * its pickup prefab, and that shapes, colliders, materials, tints, the off-hand grip and gift
 * boxes come out as defined. The first test reads child 65, whose parts match test.blaster from
 * TestMod. AddKit registers two more definitions once and rebuilds the menu before the second test
 * reads them.
 */
using UnityEngine;
using Xunit;

namespace WeaponFramework.Tests
{
    public sealed class ModelTests : GameTest
    {
        public ModelTests(GameFixture f) : base(f) { }

        /// <summary>
        /// Passes when the two vectors are closer than 1e-3 and shows both on failure.
        /// </summary>
        private static void Near(Vector3 want, Vector3 got) { Assert.True((want - got).magnitude < 1e-3f, want + " != " + got); }

        // A rich model with a tint, and a gift box.
        private static void AddKit()
        {
            // Each test gets a new instance, so the registry lookup keeps the definitions from
            // being added twice.
            if (WeaponRegistry.Get("t4.kit") != null) return;
            WeaponRegistry.Add(new WeaponDefinition("t4.kit", "Kit", VanillaWeapon.Pistol)
            {
                Tint = Color.red,
                Model = new WeaponModel { Grip = new Vector3(0f, 0f, 0.1f), PickupCollider = new Vector3(0.5f, 0.4f, 0.9f), OffHandGrip = Vector3.forward }
                    .Cylinder(new Vector3(0f, 0f, 0.3f), 0.1f, 0.6f, 10f).Named("Barrel")
                    .Disc(Vector3.zero, 0.5f).Ball(Vector3.up, 0.2f, Color.green, false).Paint("Blink")
                    .Glow(Vector3.down, Vector3.one, Color.blue, 3f),
            });
            WeaponRegistry.Add(new WeaponDefinition("t4.gift", "Gift", VanillaWeapon.Sword) { GiftBox = true, Tint = Color.red, Model = new WeaponModel() });
            World.ReloadMenu();
            EngineHost.Frames(2);
        }

        [Fact]
        public void AddedWeaponCarriesItsModelHeldAndAsPickup()
        {
            Controller p = Join(0)[0];
            Transform w = p.GetComponentInChildren<Weapons>(true).transform.GetChild(65);
            Assert.Null(w.Find("Mesh")); // the stock part is gone
            // Unnamed parts are named "collider (wf n)" by their order in the model.
            Transform part = w.Find("collider (wf 0)");
            Near(new Vector3(0f, 0.05f, 0.1f), part.localPosition);
            Near(new Vector3(0.1f, 0.15f, 0.4f), part.localScale);
            Assert.True(part.GetComponent<BoxCollider>().enabled);
            Assert.Equal("WeaponMaterial", part.GetComponent<MeshRenderer>().sharedMaterial.name);
            Near(Vector3.zero, w.Find("handPosition").localPosition);
            Near(new Vector3(0f, 0.08f, 0.35f), w.Find("Shoot").localPosition);

            // The pistol's stock box (0.08 x 0.15 x 0.5 at z 0.15) measured, moved with the grip.
            p.GetComponent<Fighting>().PickUpWeapon(65);
            Rigidbody body = w.GetComponent<Rigidbody>();
            Near(new Vector3(0f, 0.05f, 0.2f), body.centerOfMass);
            // The solid-box inertia: for 0.08 x 0.15 x 0.5, x gives 0.15² + 0.5² = 0.2725, y gives
            // 0.08² + 0.5² = 0.2564, z gives 0.08² + 0.15² = 0.0289, each divided by 12 and times
            // a mass of 0.5.
            Near(new Vector3(0.2725f, 0.2564f, 0.0289f) / 12f * 0.5f, body.inertiaTensor);

            Transform grab = WeaponRegistry.Get("test.blaster").PickupPrefab.transform;
            // The pickup has exactly one collider, the invisible Cube grab volume centred on the
            // part.
            Assert.Single(grab.GetComponentsInChildren<Collider>(true));
            Transform cube = grab.Find("Cube");
            Assert.False(cube.GetComponent<MeshRenderer>().enabled);
            Near(new Vector3(0f, 0.05f, 0.1f), cube.localPosition);
            Near(new Vector3(0.36f, 0.36f, 0.64f), cube.localScale); // the smallest grab volume
            Assert.NotNull(grab.Find("collider (wf 0)").GetComponent<MeshRenderer>());

            WeaponModels.Build(p.transform, new WeaponModel().Ball(Vector3.up, 0.3f)); // parts only
            Transform ball = p.transform.GetChild(p.transform.childCount - 1);
            EngineHost.Frame();
            Assert.Null(ball.GetComponent<Collider>());
            Assert.Equal("WeaponMaterial", ball.GetComponent<MeshRenderer>().sharedMaterial.name);
        }

        [Fact]
        public void ModelShapesMaterialsOffHandTintAndGiftBox()
        {
            AddKit();
            Controller p = Join(0)[0];
            Transform w = p.GetComponentInChildren<Weapons>(true).transform.GetChild(WeaponRegistry.Get("t4.kit").Index);
            Transform barrel = w.Find("Barrel");
            Assert.NotNull(barrel.GetComponent<CapsuleCollider>());
            // Unity's cylinder mesh is two units tall, so length 0.6 becomes y scale 0.3 and
            // radius 0.1 the x and z scale.
            Near(new Vector3(0.1f, 0.3f, 0.1f), barrel.localScale);
            Near(Quaternion.Euler(10f, 0f, 0f) * Vector3.forward, barrel.localRotation * Vector3.up); // axis along z, pitched
            Transform disc = w.Find("collider (wf 1)");
            Near(Vector3.left, disc.localRotation * Vector3.up); // axis along x, facing the camera
            Transform ball = w.Find("collider (wf 2)");
            EngineHost.Frame();
            Assert.Null(ball.GetComponent<Collider>()); // not solid
            // Paint gives the last part the named material.
            Assert.Equal("Blink", ball.GetComponent<MeshRenderer>().sharedMaterial.name);
            Material glow = w.Find("collider (wf 3)").GetComponent<MeshRenderer>().sharedMaterial;
            // Glow turns on emission and sets the colour times the intensity, so blue at 3 gives a
            // blue channel of 3.
            Assert.True(glow.IsKeywordEnabled("_EMISSION"));
            Assert.Equal(3f, glow.GetColor("_EmissionColor").b, 3);
            // Tinted copies: the shared game material keeps its colour, alpha kept.
            Material barrelMat = barrel.GetComponent<MeshRenderer>().sharedMaterial;
            Material shared = Core.PrefabWeapon(0).transform.Find("Mesh").GetComponent<MeshRenderer>().sharedMaterial;
            Assert.NotSame(shared, barrelMat);
            Assert.Equal(0.15f, shared.color.r, 3);
            // The tint keeps a quarter of the game colour and adds three quarters of red: 0.15 x
            // 0.25 + 0.75 = 0.7875.
            Assert.Equal(0.15f * 0.25f + 0.75f, barrelMat.color.r, 3);
            Assert.Equal(1f, barrelMat.color.a);
            p.GetComponent<Fighting>().PickUpWeapon(w.GetSiblingIndex());
            Rigidbody hand = p.GetComponentInChildren<LeftHand>().GetComponent<Rigidbody>();
            // The gap is measured before the physics frame, from the hand's centre of mass to the
            // off-hand grip point, one unit forward in weapon space.
            float gap = w.TransformPoint(Vector3.forward).z - hand.worldCenterOfMass.z;
            EngineHost.Frame();
            // Pulled to the off-hand grip, never past its mirror point within one physics step.
            Assert.InRange(hand.velocity.z * Time.fixedDeltaTime, 0.1f * gap, 2f * gap);
            // A base without a Shoot gets a muzzle mark.
            Transform sword = w.parent.GetChild(WeaponRegistry.Get("t4.gift").Index);
            // The muzzle mark sits where the blaster's Shoot sits.
            Near(new Vector3(0f, 0.08f, 0.35f), sword.Find("WF Muzzle").localPosition);

            Transform pick = WeaponRegistry.Get("t4.kit").PickupPrefab.transform;
            // A set PickupCollider is used as the grab size as it stands.
            Near(new Vector3(0.5f, 0.4f, 0.9f), pick.Find("Cube").localScale);
            Transform gift = WeaponRegistry.Get("t4.gift").PickupPrefab.transform;
            Assert.Equal(1, gift.childCount); // the game's gift box look, with something to grab
            Assert.NotNull(gift.Find("PacketGFX(Clone)").GetComponent<BoxCollider>());
            // The gift pickup's ConstantForce is off, and its Rigidbody keeps only these three
            // constraints.
            Assert.False(gift.GetComponent<ConstantForce>().enabled);
            Assert.Equal(RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ,
                gift.GetComponent<Rigidbody>().constraints);
        }
    }
}
