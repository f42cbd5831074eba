// Stand-in for Mech3DotNet.Types.Nodes (+ .Mw, .Pm, .Rc): the scene-graph nodes of a gamez or a mechlib model.
using System;
using System.Collections.Generic;

namespace Mech3DotNet.Types.Nodes
{
    public struct BoundingBox { public Vec3 a; public Vec3 b; }
    public struct Area { public float left; public float top; public float right; public float bottom; }

    public sealed class NodeFlags
    {
        public bool active, altitudeSurface, intersectSurface, intersectBbox, landmark, unk08, hasMesh, unk10,
            terrain, canModify, clipTo, treeValid, idZoneCheck, unk25, unk28;
    }

    public sealed class Transformation { public Vec3 rotation; public Vec3 translation; }

    public sealed class Empty
    {
        public string name;
        public NodeFlags flags;
        public int parent = -1;
        public uint zoneId;
        public BoundingBox unk116, unk140, unk164;
    }

    public sealed class Object3d
    {
        public string name;
        public NodeFlags flags;
        public int parent = -1;
        public int meshIndex = -1;
        public Transformation transformation;
        public uint zoneId;
        public BoundingBox unk116, unk140, unk164;
    }

    public sealed class Lod
    {
        public string name;
        public NodeFlags flags;
        public int parent = -1;
        public bool level;
        public Range range;
        public float unk60;
        public uint zoneId;
    }

    public sealed class Light
    {
        public Vec3 direction;
        public float diffuse;
        public float ambient;
        public Color color;
        public Range range;
    }

    public sealed class World
    {
        public string name;
        public Area area;
        public Color fogColor;
        public Range fogRange;
        public Range fogAltitude;
        public List<int> children;
    }

    public sealed class Camera { public Range clip; public Range fov; }
    public sealed class Display { public uint resolutionX; public uint resolutionY; public Color clearColor; }
    public sealed class Window { }

    // The node kinds of every game's gamez and mechlib; NodeMw, NodePm and NodeRc hold the same variants.
    public abstract class Node : UnionBase<Node.Variants>
    {
        public enum Variants
        {
            [Payload(typeof(Camera))] Camera, [Payload(typeof(Display))] Display, [Payload(typeof(Empty))] Empty,
            [Payload(typeof(Light))] Light, [Payload(typeof(Lod))] Lod, [Payload(typeof(Object3d))] Object3d,
            [Payload(typeof(Window))] Window, [Payload(typeof(World))] World,
        }
        public Camera AsCamera() { return As<Camera>(Variants.Camera); }
        public Display AsDisplay() { return As<Display>(Variants.Display); }
        public Empty AsEmpty() { return As<Empty>(Variants.Empty); }
        public Light AsLight() { return As<Light>(Variants.Light); }
        public Lod AsLod() { return As<Lod>(Variants.Lod); }
        public Object3d AsObject3d() { return As<Object3d>(Variants.Object3d); }
        public Window AsWindow() { return As<Window>(Variants.Window); }
        public World AsWorld() { return As<World>(Variants.World); }
    }
}

namespace Mech3DotNet.Types.Nodes.Mw
{
    public sealed class NodeMw : Node { }
}

namespace Mech3DotNet.Types.Nodes.Pm
{
    public sealed class NodePm : Node { }
}

namespace Mech3DotNet.Types.Nodes.Rc
{
    public sealed class NodeRc : Node { }
}
