/*
 * Wraps one scene-graph node whose payload is held in a single untyped object, and derives the
 * node's kind from that payload's runtime type. The parent and name properties route reads and
 * writes to the field of the matching payload class, and a name change is also copied to the
 * linked Unity GameObject. The three Set/Object3D methods change the GameObject's collider or
 * materials and then walk its Unity children, reaching further nodes through their ZNodeInstance
 * components. The payload classes in the Specifics region carry node data in per-kind fields,
 * while ZNodeBitFlags turns a Mech3DotNet flag set into plain booleans.
 */
using System;
using SimpleJSON;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class ZNode
{
    /// <summary>
    /// Holds the only payload; every typed property below reads this one field, so a node carries
    /// at most one payload at a time.
    /// </summary>
    private object _obj;

    public int realIndex;

    /// <summary>
    /// Only Empty, Object3d and Lod payloads have a parent field; other kinds read as -1, and
    /// writes to them are dropped without error.
    /// </summary>
    public int parent
    {
        get {
            switch (nodeType)
            {
                case ZNode.NodeType.Empty:
                    return empty.parent;
                case ZNode.NodeType.Object3d:
                    return object3D.parent;
                case ZNode.NodeType.Lod:
                    return lod.parent;
            }
            return -1;
        }

        set
        {
            switch (nodeType)
            {
                case ZNode.NodeType.Empty:
                    empty.parent = value;
                    break;
                case ZNode.NodeType.Object3d:
                    object3D.parent = value;
                    break;
                case ZNode.NodeType.Lod:
                    lod.parent = value;
                    break;
            }
        }
    }

    public string name
    {
        get
        {
            switch (nodeType)
            {
                case ZNode.NodeType.Empty:
                    return empty.name;
                case ZNode.NodeType.Object3d:
                    return object3D.name;
                case ZNode.NodeType.Lod:
                    return lod.name;
            }
            // Kinds without a name field report their enum name, for example "World"; a node with
            // no payload has kind (NodeType)(-1), which prints as "-1".
            return nodeType.ToString();
        }

        // Writes to the payload's own name first, and then to the Unity object so that the
        // hierarchy view matches; other kinds ignore the value.
        set
        {
            switch (nodeType)
            {
                case ZNode.NodeType.Empty:
                    if (empty != null)
                    {
                        empty.name = value;
                    }
                    break;
                case ZNode.NodeType.Object3d:
                    if (object3D != null)
                    {
                        object3D.name = value;
                    }
                    break;
                case ZNode.NodeType.Lod:
                    if (lod != null)
                    {
                        lod.name = value;
                    }
                    break;
            }

            switch (nodeType)
            {
                case ZNode.NodeType.Object3d:
                case ZNode.NodeType.Lod:
                case ZNode.NodeType.Empty:
                    if (unityOb != null)
                    {
                        unityOb.name = value;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Unity counterpart of this node; when it is null, the Set and Scroll methods do nothing at
    /// all, not even on the payload flags.
    /// </summary>
    public GameObject unityOb;

    /// <summary>
    /// Values are explicit and skip 7 and 8, so the numbers do not run in sequence, and a cast from
    /// a stored int gives a named value only for these eight.
    /// </summary>
    public enum NodeType
    {
        Empty = 0,
        Camera = 1,
        World = 2,
        Window = 3,
        Display = 4,
        Object3d = 5,
        Lod = 6,
        Light = 9,
    }

    /// <summary>
    /// Tests the payload against each class in a fixed order; since obj holds one object, at most
    /// one test can succeed.
    /// </summary>
    public NodeType nodeType
    {
        get
        {
            if (obj != null)
            {
                if (empty != null)
                {
                    return NodeType.Empty;
                }

                if (object3D != null)
                {
                    return NodeType.Object3d;
                }

                if (light != null)
                {
                    return NodeType.Light;
                }

                if (lod != null)
                {
                    return NodeType.Lod;
                }

                if (display != null)
                {
                    return NodeType.Display;
                }

                if (zWorld != null)
                {
                    return NodeType.World;
                }
                // Reached for payload types that have no check above, such as ZCamera; the caller
                // must then have set abstractNodeType to give the kind.
                return abstractNodeType;
            } else
            {
                // Marks an empty node; this value is not one of the declared members.
                return (ZNode.NodeType)(-1);
            }
        }
    }

    /// <summary>
    /// Only consulted when the payload matches none of the typed checks in nodeType, so setting it
    /// on an Empty, Object3d, Light, Lod, Display or World node has no effect.
    /// </summary>
    public NodeType abstractNodeType;

    public object obj
    {
        get
        {
            return _obj;
        }

        set
        {
            _obj = value;
        }
    }

    /// <summary>
    /// Each typed property returns the payload when it has that class, and null otherwise.
    /// </summary>
    public ZWorld zWorld
    {
        get
        {
            if (obj != null)
            {
                var comp = obj as ZWorld;
                if (comp != null)
                {
                    return comp;
                }
            }
            return null;
        }

        // Every typed setter overwrites the shared payload, so assigning null through any of them
        // clears the node whatever kind it held.
        set
        {
            obj = value;
        }
    }

    public ZEmpty empty
    {
        get
        {
            if (obj != null)
            {
                var comp = obj as ZEmpty;
                if (comp != null)
                {
                    return comp;
                }
            }
            return null;
        }

        set
        {
            obj = value;
        }

    }

    public ZObject3D object3D
    {
        get
        {
            if (obj != null)
            {
                var comp = obj as ZObject3D;
                if (comp != null)
                {
                    return comp;
                }
            }
            return null;
        }

        set
        {
            obj = value;
        }

    }

    public ZLight light
    {
        get
        {
            if (obj != null)
            {
                var comp = obj as ZLight;
                if (comp != null)
                {
                    return comp;
                }
            }
            return null;
        }

        set
        {
            obj = value;
        }

    }

    public ZLod lod
    {
        get
        {
            if (obj != null)
            {
                var comp = obj as ZLod;
                if (comp != null)
                {
                    return comp;
                }
            }
            return null;
        }

        set
        {
            obj = value;
        }

    }

    public ZDisplay display
    {
        get
        {
            if (obj != null)
            {
                var comp = obj as ZDisplay;
                if (comp != null)
                {
                    return comp;
                }
            }
            return null;
        }

        set
        {
            obj = value;
        }
    }

    /// <summary>
    /// For an Object3d node, switches its MeshCollider to the given state and sets its
    /// intersect_surface flag, then does the same for child nodes. The walk reaches only direct
    /// Unity children that carry a ZNodeInstance, and a child without one stops the descent into
    /// its subtree.
    /// </summary>
    public void SetIntersectSurface(bool enal, bool recursive = true)
    {
        if (unityOb != null)
        {

            if (object3D != null)
            {
                var mc = unityOb.GetComponent<MeshCollider>();
                if (mc != null)
                {
                    mc.enabled = enal;
                }
                object3D.flags.intersect_surface = false;
            }

            foreach (Transform child in unityOb.transform)
            {
                var temp = child.gameObject.GetComponent<ZNodeInstance>();
                if (temp != null)
                {
                    temp.zNode.SetIntersectSurface(enal, recursive);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same MeshCollider as SetIntersectSurface, so whichever of the two is called last
    /// decides whether the collider is enabled; the altitude_surface flag takes the given value.
    /// </summary>
    public void SetAltitudeSurface(bool enal, bool recursive = true)
    {
        if (unityOb != null)
        {

            if (object3D != null)
            {
                var mc = unityOb.GetComponent<MeshCollider>();
                if (mc != null)
                {
                    mc.enabled = enal;
                }
                object3D.flags.altitude_surface = enal;
            }

            foreach (Transform child in unityOb.transform)
            {
                var temp = child.gameObject.GetComponent<ZNodeInstance>();
                if (temp != null)
                {
                    temp.zNode.SetAltitudeSurface(enal, recursive);
                }
            }
        }
    }

    /// <summary>
    /// Writes UVspeed to the "_Scroll" vector of each shared material on the MeshRenderer; because
    /// the materials are shared, every renderer that uses them scrolls too. Child nodes are visited
    /// in the same way as in SetIntersectSurface.
    /// </summary>
    public void Object3DSetScrollAlways(bool enal, Vector2 UVspeed, bool recursive = true)
    {
        if (unityOb != null)
        {
            if (object3D != null)
            {
                var rend = unityOb.GetComponent<MeshRenderer>();
                if (rend != null)
                {
                    foreach (var res in rend.sharedMaterials)
                    {
                        res.SetVector("_Scroll", UVspeed);
                    }
                }
            }

            foreach (Transform child in unityOb.transform)
            {
                var temp = child.gameObject.GetComponent<ZNodeInstance>();
                if (temp != null)
                {
                    temp.zNode.Object3DSetScrollAlways(enal, UVspeed, recursive);
                }
            }
        }
    }

}

#region Specifics
//Types

[Serializable]
public class ZEmpty
{
    public string name;

    public ZNodeBitFlags flags;

    public ZBBox bboxes;

    /// <summary>
    /// Index of the parent node, read and written through ZNode.parent.
    /// </summary>
    public int parent;

    public ZPartition.Indices area_partition;

    public uint zoneID;

    /// <summary>
    /// Three pairs of corner points, filled through CornerPair's asArray or asBlock setters.
    /// </summary>
    public struct ZBBox
    {
        public CornerPair unk116;

        public CornerPair unk140;

        public CornerPair unk164;

        public struct CornerPair
        {
            public Vector3 a;
            public Vector3 b;

            /// <summary>
            /// Midpoint of the two corners; for example, a=(0,0,0) and b=(-2,4,1) give (-1,2,0.5).
            /// </summary>
            public Vector3 center
            {
                get
                {
                    return (a + b) / 2;
                }
            }

            /// <summary>
            /// Absolute extent on each axis, so the order of the corners does not matter; the same
            /// corners as above give (2,4,1).
            /// </summary>
            public Vector3 size
            {
                get
                {
                    return new Vector3(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y), Mathf.Abs(b.z - a.z));
                }
            }

            /// <summary>
            /// Write-only; takes a JSON array of exactly six numbers, laid out as a.x, a.y, a.z,
            /// b.x, b.y, b.z. Any other count, or null, leaves both corners unchanged.
            /// </summary>
            public JSONNode asArray
            {
                set
                {
                    if (value != null)
                    {
                        if (value.Count == 6)
                        {
                            a.x = value[0];
                            a.y = value[1];
                            a.z = value[2];

                            b.x = value[3];
                            b.y = value[4];
                            b.z = value[5];

                            // Reflecting across the x-axis normal negates x only, so (3,1,2)
                            // becomes (-3,1,2); a.x may then exceed b.x, which size tolerates
                            // because it takes absolute values.
                            if (Main.mirrorData)
                            {
                                a = Vector3.Reflect(a, Vector3.right);
                                b = Vector3.Reflect(b, Vector3.right);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Write-only; copies the library's bounding box corner by corner and applies the same
            /// optional x mirroring as asArray.
            /// </summary>
            public Mech3DotNet.Types.Nodes.BoundingBox asBlock
            {
                set
                {
                    a.x = value.a.x;
                    a.y = value.a.y;
                    a.z = value.a.z;

                    b.x = value.b.x;
                    b.y = value.b.y;
                    b.z = value.b.z;

                    if (Main.mirrorData)
                    {
                        a = Vector3.Reflect(a, Vector3.right);
                        b = Vector3.Reflect(b, Vector3.right);
                    }
                }
            }
        }
    }
}

//Types

public class ZPartition
{
    /// <summary>
    /// Grid position of this partition, together with its height span.
    /// </summary>
    public int x;
    public int y;
    public float z_min;
    public float z_max;
    public float z_mid;

    public GameObject partitionCenter;

    /// <summary>
    /// A column and row pair; the constructor stores its first argument in x and its second in y.
    /// </summary>
    public class Indices
    {
        public int x;

        public int y;

        public Indices(int a, int b)
        {
            x = a;
            y = b;
        }
    }
}

[Serializable]
public class ZWorld
{
    public string name;

    public Vector4 area;

    public Color fogColor;

    public Vector2 fogRange;

    public Vector2 fogAltitude;

    private Dictionary<int, Dictionary<int, ZPartition>> _partitions;

    /// <summary>
    /// Created empty on first read, so callers can add entries at once without checking for null;
    /// the outer and inner keys are both ints.
    /// </summary>
    public Dictionary<int, Dictionary<int, ZPartition>> partitions
    {
        get
        {
            if (_partitions == null)
            {
                _partitions = new Dictionary<int, Dictionary<int, ZPartition>>();
            }
            return _partitions;
        }
    }
}

[Serializable]
public class ZObject3D
{
    public string name;

    public ZTransformation transformation;

    public int matrix_signs;

    public ZNodeBitFlags flags;

    public ZPartition.Indices area_partition;

    public int mesh_index;

    /// <summary>
    /// Index of the parent node; ZNode.parent reads and writes this field when the payload is an
    /// Object3D.
    /// </summary>
    public int parent;

    /// <summary>
    /// Indices of the child nodes.
    /// </summary>
    public int[] children;

    public ZEmpty.ZBBox bboxes;

    public uint zoneID;
}

[Serializable]
public class ZLod
{
    public string name;

    public bool level;

    public float[] range;

    public double unk60;

    public object unk76;

    public ZNodeBitFlags flags;

    public int zone_id;

    public object area_partition;

    public int parent;

    public object[] children;

    public float[] unk116;

    public uint zoneID;
}

[Serializable]
public class ZNodeBitFlags
{
    public bool active;
    public bool altitude_surface;
    public bool intersect_surface;
    public bool intersect_bbox;
    public bool landmark;
    public bool unk08;
    public bool has_mesh;
    public bool unk10;
    public bool terrain;
    public bool can_modify;
    public bool clip_to;
    public bool tree_valid;
    public bool id_zone_check;
    public bool unk25;
    public bool unk28;

    /// <summary>
    /// Copies each of the fifteen flags one to one, with the camelCase library names mapped to the
    /// snake_case fields here.
    /// </summary>
    public static ZNodeBitFlags FromDotNet(Mech3DotNet.Types.Nodes.NodeFlags nf)
    {
        // A missing flag set stays missing rather than becoming all-false, so callers must handle
        // a null result.
        if (nf == null) return null;
        return new ZNodeBitFlags()
        {
            active = nf.active,
            altitude_surface = nf.altitudeSurface,
            intersect_surface = nf.intersectSurface,
            intersect_bbox = nf.intersectBbox,
            landmark = nf.landmark,

            unk08 = nf.unk08,
            has_mesh = nf.hasMesh,
            unk10 = nf.unk10,
            terrain = nf.terrain,
            can_modify = nf.canModify,
            clip_to = nf.clipTo,
            tree_valid = nf.treeValid,
            id_zone_check = nf.idZoneCheck,
            unk25 = nf.unk25,
            unk28 = nf.unk28,
        };
    }
}

[Serializable]
public class ZLight
{
    public Vector3 direction;

    public float diffuse;

    public float ambient;

    public Vector3 color;

    public Vector2 range;

    public uint partition;
}

[Serializable]
public class ZCamera
{
    public Vector2 clip; //Near/far Clipping Distances.

    public Vector2 fov;

    public int data_ptr;
}

[Serializable]
public class ZDisplay
{
    public Vector2 resolution;

    public Vector3 clear_color;
}
#endregion
