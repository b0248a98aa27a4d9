// Stand-in for Godot 3.5's own C# API: Resource and the resources the game loads or makes.
// Written from its callers and Godot's documented behaviour; no engine source. Art is not shipped: a loaded texture,
// material or mesh is a blank placeholder, and a scene is made from the game's class of the scene file's name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Resource : Reference
    {
        public Resource Duplicate(bool subresources = false) => (Resource)CloneWithNewId();
    }

    public class Script : Resource
    {
        internal Type ScriptType;
    }

    public class PackedScene : Resource
    {
        internal string ScenePath;

        // The game's classes are those of the assemblies built against this one.
        internal static Type FindGameClass(string name, Type baseType) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Object).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == name && baseType.IsAssignableFrom(t) && !t.IsAbstract);

        public Node Instance() => Instance<Node>();

        public T Instance<T>() where T : class
        {
            var type = FindGameClass(System.IO.Path.GetFileNameWithoutExtension(ScenePath), typeof(T)) ?? typeof(T);
            return (T)Activator.CreateInstance(type);
        }
    }

    public class Texture : Resource
    {
    }

    public class AtlasTexture : Texture
    {
        public Texture Atlas { get; set; }

        public Rect2 Region { get; set; }
    }

    public class Material : Resource
    {
    }

    public class SpatialMaterial : Material
    {
        public Color AlbedoColor { get; set; } = new Color(1, 1, 1, 1);
    }

    public class Mesh : Resource
    {
        public enum PrimitiveType
        {
            LineLoop = 3,
            Triangles = 4,
        }

        internal List<Material> SurfaceMaterials = new List<Material>();

        public Material SurfaceGetMaterial(int surfIdx) => SurfaceMaterials[surfIdx];
    }

    public class ArrayMesh : Mesh
    {
    }

    public class SurfaceTool : Reference
    {
        private readonly List<Vector3> vertices = new List<Vector3>();

        public void Begin(Mesh.PrimitiveType primitive) => vertices.Clear();

        public void AddVertex(Vector3 vertex) => vertices.Add(vertex);

        public void GenerateNormals(bool flip = false)
        {
        }

        public ArrayMesh Commit(ArrayMesh existing = null, uint flags = 0)
        {
            var mesh = existing ?? new ArrayMesh();
            mesh.SurfaceMaterials.Add(null);
            return mesh;
        }
    }

    public class Shape : Resource
    {
    }

    public class CylinderShape : Shape
    {
        public float Radius { get; set; } = 1;

        public float Height { get; set; } = 2;
    }

    public class Animation : Resource
    {
        public bool Loop { get; set; }

        public float Length { get; set; } = 1;
    }
}
