// Stand-in for Mech3DotNet.Exchange.Serializer: the writer the game's type converters name in their Serialize methods.
// Nothing in this build writes JSON through them (nothing makes a Serializer), so its methods write nothing.
namespace Mech3DotNet.Exchange
{
    public sealed class Serializer
    {
        Serializer() { }

        public void SerializeStruct(int fieldCount) { }
        public void SerializeFieldName(string name) { }
        public void SerializeF32(float value) { }
    }
}
