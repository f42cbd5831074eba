// Stand-in for Mech3DotNet's basic types (Mech3DotNet.GameType, Mech3DotNet.Types: Vec3, Quaternion, Range, Color).
namespace Mech3DotNet
{
    public enum GameType { MW, PM, RC }
}

namespace Mech3DotNet.Types
{
    public struct Vec3
    {
        public float x, y, z;
        public Vec3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
    }

    public struct Range
    {
        public float min, max;
        public Range(float min, float max) { this.min = min; this.max = max; }
    }

    public struct Color
    {
        public float r, g, b;
    }
}
