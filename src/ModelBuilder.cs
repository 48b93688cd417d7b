/*
 * Replaces a weapon's stock mesh children with primitives described by a WeaponModel, in three
 * forms: the held weapon, its pickup, and a visual with no colliders. Each form first removes the
 * stock meshes through StripParts, which hands back the finish material they carried. Build then
 * makes one primitive per part, placed, scaled and rotated from the part's data, and gives it a
 * material. Materials are shared through two static caches, game materials by name and derived
 * part materials by finish, colour and glow, so repeated builds reuse the same instances instead
 * of making one per part.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeaponFramework
{
    // Turns a WeaponModel into a GameObject's geometry. Weapon pickups get a collider sized to
    // the model.
    internal static class ModelBuilder
    {
        /// <summary>
        /// Part materials made by MaterialFor, keyed by the finish's instance ID, the colour and
        /// the glow; the null check on lookup rebuilds an entry whose material has been destroyed.
        /// </summary>
        private static readonly Dictionary<string, Material> mats = new Dictionary<string, Material>();
        /// <summary>
        /// Game materials by exact name; a null is stored when no match exists, and the next lookup
        /// searches again.
        /// </summary>
        private static readonly Dictionary<string, Material> gameMats = new Dictionary<string, Material>();

        // The muzzle flash's mark: created only when the weapon has no Shoot of its own to move.
        internal const string MuzzleMark = "WF Muzzle";

        // The held gun: the model's parts, the hand marker moved to the model's grip, and the
        // muzzle (the weapon's own Shoot, or a WF Muzzle mark when it has none) and its flash
        // moved to the model's muzzle. Solid parts keep their colliders.
        public static void ApplyHeld(GameObject weapon, WeaponModel m, string baseKey)
        {
            // Taken before StripParts runs, so it sees the weapon with its stock children still in
            // place.
            var layout = HoldMass.Measure(weapon, baseKey);

            // The stock parts come off; the game's weapon material found on them is the finish
            // for the model's parts that bring no colour of their own.
            Material finish = StripParts(weapon.transform, null);

            // The hand marker must be the first child; under any other name the grip is not moved
            // and no HoldMass is set.
            var hand = weapon.transform.childCount > 0 ? weapon.transform.GetChild(0) : null;
            if (hand != null && hand.name == "handPosition")
            {
                // The measured mass centre moves with the grip. Evaluated before the grip moves,
                // while the marker is still at its measured position.
                if (layout != null)
                {
                    var l = layout.Value;
                    // l is a copy of the nullable's value, so the shift only takes effect through
                    // the Base assignment; e.g. marker at (0, -0.05, 0.1) and Grip (0, -0.1, 0.2)
                    // move the centre by (0, -0.05, 0.1).
                    l.Centre += m.Grip - hand.localPosition;
                    (weapon.GetComponent<HoldMass>() ?? weapon.AddComponent<HoldMass>()).Base = l;
                }

                hand.localPosition = m.Grip;
            }

            bool hadMuzzle = false;
            // Every Shoot, inactive ones included, is moved to the same point, so with several
            // they all end up at m.Muzzle.
            foreach (Shoot s in weapon.GetComponentsInChildren<Shoot>(true))
            {
                s.transform.localPosition = m.Muzzle;
                hadMuzzle = true;
            }

            if (!hadMuzzle)
            {
                // Reusing an existing mark means a second ApplyHeld on the same weapon does not
                // add another; SetParent with false keeps the local values, and the position is
                // set after parenting.
                Transform mark = weapon.transform.Find(MuzzleMark)
                    ?? new GameObject(MuzzleMark).transform;
                mark.SetParent(weapon.transform, false);
                mark.localPosition = m.Muzzle;
            }

            // Inactive systems are included; only direct children move, so effects nested under
            // other children stay where they are.
            foreach (ParticleSystem ps in weapon.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Only the weapon's own effects, directly under it, go to the muzzle.
                if (ps.transform.parent == weapon.transform)
                    ps.transform.localPosition = m.Muzzle;
            }

            // Runs after StripParts, so the new parts are not stripped; true lets solid parts keep
            // their colliders.
            Build(weapon.transform, m, weapon.layer, finish, true);

            // The off hand's grip point, in the weapon's local space so it turns with the weapon.
            if (m.OffHandGrip.HasValue)
                (weapon.GetComponent<OffHand>() ?? weapon.AddComponent<OffHand>()).Local =
                    m.OffHandGrip.Value;
        }

        // A weapon pickup: the collider stays on whichever part already carries one, resized to
        // the model, or is added on a new cube. The model's parts get no colliders of their own.
        public static void ApplyPickup(GameObject pickup, WeaponModel m)
        {
            // Only the first direct child with both a collider and a mesh is kept as the grab
            // volume; every other mesh is stripped.
            Transform pick = null;
            foreach (Transform t in pickup.transform)
            {
                if (t.GetComponent<Collider>() != null && t.GetComponent<MeshFilter>() != null)
                {
                    pick = t;
                    break;
                }
            }

            Material finish = StripParts(pickup.transform, pick);
            Build(pickup.transform, m, pickup.layer, finish, false);

            // Size to the model's own bounds unless the model gives a PickupCollider.
            Bounds b = m.LocalBounds();
            if (pick == null)
            {
                // A cube primitive brings its own BoxCollider, which becomes the grab volume; its
                // renderer is turned off below.
                pick = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
                pick.SetParent(pickup.transform, false);
                pick.gameObject.layer = pickup.layer;
            }

            pick.name = "Cube"; // the game's own name
            var pr = pick.GetComponent<MeshRenderer>();
            if (pr != null) pr.enabled = false; // a grab volume; the model behind it is the weapon's
            pick.localRotation = Quaternion.identity;
            // Centred on the model's bounds; with bounds of size (1.0, 0.2, 0.3) the scale below
            // is (1.2, 0.32, 0.42), raised per axis to (1.2, 0.36, 0.64); a zero PickupCollider
            // means this automatic size.
            pick.localPosition = b.center;
            // A margin around the model, and never smaller than a minimal grab volume.
            pick.localScale = m.PickupCollider != Vector3.zero ? m.PickupCollider
                : Vector3.Max(b.size + new Vector3(0.2f, 0.12f, 0.12f), new Vector3(0.36f, 0.36f, 0.64f));
        }

        // Parts only, no colliders.
        public static void BuildVisual(Transform parent, WeaponModel m)
        {
            // If the game's weapon material is not found, the finish is null and parts without a
            // game material get a Standard-shader material.
            Build(parent, m, parent.gameObject.layer, GameMaterial(GameMaterials.Weapon), false);
        }

        // Removes the stock parts (and their colliders with them), leaving the except transform
        // and the meshless children themselves; returns the first "WeaponMaterial" found on them,
        // otherwise the material of the first removed part that has one.
        private static Material StripParts(Transform root, Transform except)
        {
            Material found = null;

            // Removals are collected first and done after the loop, so the children being
            // enumerated do not change under it.
            var gone = new List<GameObject>();
            foreach (Transform t in root)
            {
                // The kept child keeps its mesh, collider and material, and its material is not
                // considered for the finish.
                if (t == except) continue;

                // A child without a mesh of its own (the hand marker, the muzzle) stays; only
                // the meshes beneath it go.
                if (t.GetComponent<MeshFilter>() == null)
                {
                    foreach (MeshFilter mf in t.GetComponentsInChildren<MeshFilter>(true))
                    {
                        if (mf.transform != t)
                            gone.Add(mf.gameObject);
                    }
                    continue;
                }

                var r = t.GetComponent<MeshRenderer>();
                // StartsWith also matches the weapon material under a suffixed name, such as an
                // instanced copy.
                if (found == null && r != null && r.sharedMaterial != null
                    && r.sharedMaterial.name.StartsWith(GameMaterials.Weapon))
                    found = r.sharedMaterial;

                gone.Add(t.gameObject);
            }

            foreach (GameObject g in gone)
            {
                // Fallback: the first removed object, in collection order, whose renderer has any
                // material.
                if (found == null)
                {
                    var mr = g.GetComponent<MeshRenderer>();
                    if (mr != null) found = mr.sharedMaterial;
                }

                Object.DestroyImmediate(g); // DestroyImmediate: GetComponentInChildren must not see them again this frame
            }

            return found;
        }

        private static void Build(Transform parent, WeaponModel m, int layer, Material finish, bool colliders)
        {
            // i counts every part, so an unnamed third part is called "collider (wf 2)" whether or
            // not earlier parts had names.
            int i = 0;
            foreach (WeaponModel.Part p in m.Parts)
            {
                var o = GameObject.CreatePrimitive(p.Shape);
                o.name = p.Name ?? "collider (wf " + i + ")";
                i++;
                o.layer = layer;
                Transform t = o.transform;
                t.SetParent(parent, false);
                t.localPosition = p.Position;
                // FaceCamera: a cylinder on its side, its axis along X, with no pitch.
                Quaternion basePitch = Quaternion.Euler(p.Pitch, 0f, 0f);
                // Unity's cylinder primitive is 2 units tall along Y and 1 wide, so Size.z * 0.5
                // gives a length of Size.z; the FaceCamera form ignores Pitch.
                if (p.Shape == PrimitiveType.Cylinder && p.FaceCamera)
                {
                    t.localRotation = Quaternion.Euler(0f, 0f, 90f); // axis along X
                    t.localScale = new Vector3(p.Size.x, p.Size.z * 0.5f, p.Size.y);
                }
                else if (p.Shape == PrimitiveType.Cylinder)
                {
                    // The 90-degree turn about X lays the cylinder's Y axis along Z, then the
                    // part's pitch tilts it.
                    t.localRotation = basePitch * Quaternion.Euler(90f, 0f, 0f); // axis along Z
                    t.localScale = new Vector3(p.Size.x, p.Size.z * 0.5f, p.Size.y);
                }
                else
                {
                    t.localRotation = basePitch;
                    t.localScale = p.Size; // a primitive is 1 unit, so x/y/z is its Size
                }

                var col = o.GetComponent<Collider>();
                if (col != null)
                {
                    // Only solid parts of a model built with colliders keep theirs.
                    if (!colliders || !p.Solid)
                    {
                        // Destroy takes effect at the end of the frame, so the collider is
                        // disabled first to keep it out of physics until then.
                        col.enabled = false;
                        Object.Destroy(col);
                    }
                }

                // A named game material wins over the part's colour.
                Material gm = p.Material != null ? GameMaterial(p.Material) : null;
                // If a named game material is not found, gm is null and the part falls back to its
                // colour and glow.
                o.GetComponent<MeshRenderer>().sharedMaterial = gm ?? MaterialFor(finish, p.Color, p.Glow);
            }
        }

        // The game's own material of this name, cached once found (its assets load late, so a
        // missing one is looked up again on the next call).
        private static Material GameMaterial(string name)
        {
            Material m;
            // The null check also catches a cached material that has since been destroyed.
            if (gameMats.TryGetValue(name, out m) && m != null) return m;

            // Searches every loaded material, not only those in the scene; the first exact name
            // match wins.
            foreach (Material x in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (x.name == name) { m = x; break; }
            }

            if (m == null) Plugin.Log.LogWarning("No game material called '" + name + "'.");
            gameMats[name] = m;
            return m;
        }

        private static Material MaterialFor(Material finish, Color? color, float glow)
        {
            // A part with no colour and no glow shares the finish itself rather than a copy.
            if (!color.HasValue && glow <= 0f && finish != null) return finish;

            // With no colour and a glow of 2, the colour is the finish's _Color and the emission
            // below is that colour times 2; with no finish or no _Color it is black.
            Color c = color ?? (finish != null && finish.HasProperty("_Color") ? finish.color : Color.black);
            string key = (finish != null ? finish.GetInstanceID() : 0) + "|" + c + "|" + glow;
            Material m;
            if (mats.TryGetValue(key, out m) && m != null) return m;

            // The copy carries over the finish's shader and textures; the finish itself is never
            // modified.
            m = finish != null ? new Material(finish) : new Material(Shader.Find("Standard"));
            m.name = "WeaponFramework part";
            if (m.HasProperty("_Color")) m.color = c;
            if (glow > 0f && m.HasProperty("_EmissionColor"))
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", c * glow);
            }
            mats[key] = m;
            return m;
        }
    }
}
