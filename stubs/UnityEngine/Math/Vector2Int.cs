// Part of the stand-in for the Unity engine: Vector2Int, a 2D vector of integers.
using System;

namespace UnityEngine
{
}
