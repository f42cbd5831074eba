// Stand-in for Mech3DotNet.Types.Motion: the mech motions of motion.zbd, generic in the rotation (TQ) and translation (TV) types.
using System.Collections.Generic;

namespace Mech3DotNet.Types.Motion
{
    public sealed class Motion<TQ, TV>
    {
        public float loopTime;
        public List<MotionPart<TQ, TV>> parts;
    }

    public sealed class MotionPart<TQ, TV>
    {
        public string name;
        public List<MotionFrame<TQ, TV>> frames;
    }

    public sealed class MotionFrame<TQ, TV>
    {
        public TV translation;
        public TQ rotation;
    }
}
