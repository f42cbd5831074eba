// Stand-in for Mech3DotNet.Reader.Structs: structures decoded from reader archives (satellite maps).
namespace Mech3DotNet.Reader.Structs
{
    public struct Vertex { public float x; public float y; public float z; }

    public struct Mat4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
    }

    public sealed class SatMap
    {
        public string name;
        public string bitmap;
        public float mpp;
        public Vertex offset;
    }
}
