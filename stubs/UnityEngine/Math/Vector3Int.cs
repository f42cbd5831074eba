// Part of the stand-in for the Unity engine: Vector3Int, a 3D vector of integers.
using System;

namespace UnityEngine
{
}
