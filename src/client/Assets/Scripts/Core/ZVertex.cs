using System;
using UnityEngine;

// A point of a polygon on the ground plane, as the Triangulator reads it (x and z of the world position).
[Serializable]
public class ZVertex
{
    public Vector2 vertexXZ;
}
