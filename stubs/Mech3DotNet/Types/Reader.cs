// Stand-in for Mech3DotNet.Reader.Structs: structures decoded from reader archives (satellite maps).
namespace Mech3DotNet.Reader.Structs
{
    public struct Vertex { public float x; public float y; public float z; }

    public sealed class SatMap
    {
        public string name;
        public string bitmap;
        public float mpp;
        public Vertex offset;
    }
}
