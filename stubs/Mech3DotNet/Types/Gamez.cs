// Stand-in for Mech3DotNet.Types.Gamez (+ .Materials, .Mesh.Mw/.Ng/.Rc, .Mechlib): the content of gamez and mechlib archives.
using System;
using System.Collections.Generic;
using Mech3DotNet.Types.Gamez.Materials;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Gamez.Mesh.Ng;
using Mech3DotNet.Types.Gamez.Mesh.Rc;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3DotNet.Types.Nodes.Pm;
using Mech3DotNet.Types.Nodes.Rc;

namespace Mech3DotNet.Types.Gamez
{
    // "game" names the game the archive belongs to: a reader for another game refuses it.
    public sealed class GameZDataMw
    {
        public GameType game;
        public List<Material> materials;
        public List<MeshMw> meshes;
        public List<NodeMw> nodes;
    }

    public sealed class GameZDataPm
    {
        public GameType game;
        public List<Material> materials;
        public List<MeshNg> meshes;
        public List<NodePm> nodes;
    }

    public sealed class GameZDataRc
    {
        public GameType game;
        public List<Material> materials;
        public List<MeshRc> meshes;
        public List<NodeRc> nodes;
    }
}

namespace Mech3DotNet.Types.Gamez.Materials
{
    public sealed class CycleData { }

    public sealed class TexturedMaterial
    {
        public string texture;
        public uint pointer;
        public CycleData cycle;
        public bool flag;
        public float specular;
        public uint soil;
    }

    public sealed class ColoredMaterial { public Color color; public byte alpha; }

    public sealed class Material : UnionBase<Material.Variants>
    {
        public enum Variants { [Payload(typeof(TexturedMaterial))] Textured, [Payload(typeof(ColoredMaterial))] Colored }
        public TexturedMaterial AsTextured() { return As<TexturedMaterial>(Variants.Textured); }
        public ColoredMaterial AsColored() { return As<ColoredMaterial>(Variants.Colored); }
    }
}

namespace Mech3DotNet.Types.Gamez.Mesh
{
    public struct UvCoord { public float u; public float v; }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Mw
{
    public sealed class PolygonMw { public List<int> vertexIndices; public List<UvCoord> uvCoords; public int materialIndex; }
    public sealed class MeshMw { public List<Vec3> vertices; public List<PolygonMw> polygons; }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Ng
{
    public sealed class PolygonNg { public List<int> vertexIndices; public List<UvCoord> uvCoords; public int materialIndex; }
    public sealed class MeshNg { public List<Vec3> vertices; public List<PolygonNg> polygons; }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Rc
{
    public sealed class PolygonRc { public List<int> vertexIndices; public List<UvCoord> uvCoords; public int materialIndex; }
    public sealed class MeshRc { public List<Vec3> vertices; public List<PolygonRc> polygons; }
}

namespace Mech3DotNet.Types.Gamez.Mechlib
{
    public sealed class ModelMw { public List<NodeMw> nodes; public List<MeshMw> meshes; }
    public sealed class ModelPm { public List<NodePm> nodes; public List<MeshNg> meshes; }
}
