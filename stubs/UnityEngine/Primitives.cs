// Stand-in for the Unity engine: GameObject.CreatePrimitive and the built-in meshes and default
// material it uses.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's PrimitiveType also has Plane and Quad; this stub's enum has only these four, so code
    /// naming those two will not compile against it.
    /// </summary>
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
    }

    public partial class GameObject
    {
        private static readonly Dictionary<PrimitiveType, Mesh> s_PrimitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        private static Material s_DefaultMaterial;

        // A unit-sized shape named after its type, with a shared built-in mesh, a renderer with the
        // default material, and the shape's collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMesh(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = DefaultMaterial();
            switch (type)
            {
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>().radius = 0.5f;
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
                    capsule.height = 2f;
                    capsule.radius = 0.5f;
                    capsule.direction = 1;
                    break;
            }
            return go;
        }

        private static Mesh PrimitiveMesh(PrimitiveType type)
        {
            Mesh mesh;
            if (s_PrimitiveMeshes.TryGetValue(type, out mesh) && mesh != null) return mesh;
            Vector3 size;
            switch (type)
            {
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    size = new Vector3(1f, 2f, 1f);
                    break;
                default:
                    size = Vector3.one;
                    break;
            }
            // Unity's built-in primitive meshes carry vertices and triangles, while the mesh made
            // here holds only a name and bounds.
            mesh = new Mesh();
            mesh.name = type.ToString();
            mesh.bounds = new Bounds(Vector3.zero, size);
            s_PrimitiveMeshes[type] = mesh;
            return mesh;
        }

        // The engine's shared "Default-Material" (Standard shader).
        internal static Material DefaultMaterial()
        {
            if (s_DefaultMaterial == null)
            {
                s_DefaultMaterial = new Material(Shader.Find("Standard"));
                s_DefaultMaterial.name = "Default-Material";
            }
            return s_DefaultMaterial;
        }
    }
}
