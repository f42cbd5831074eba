// Stand-in for Mech3DotNet.Types.Anim: the animation definitions of an anim.zbd.
using System;
using System.Collections.Generic;
using Mech3DotNet.Types.Anim.Events;

namespace Mech3DotNet.Types.Anim
{
    public sealed class AnimDef
    {
        public string name;
        public NamePad animName;
        public NamePad animRoot;
        public string fileName;
        public float health;
        public float? resetTime;
        public AnimActivation activation;
        public Execution execution;
        public List<ActivationPrereq> activPrereqs;
        public List<NamePtr> nodes;
        public List<NamePtr> lights;
        public List<NamePad> objects;
        public List<NamePad> staticSounds;
        public ResetState resetState;
        public List<SeqDef> sequences;
    }

    public sealed class NamePad { public string name; }
    public sealed class NamePtr { public string name; }

    public enum AnimActivation { WeaponHit, CollideHit, WeaponOrCollideHit, OnCall, OnStartup }
    public enum SeqActivation { Initial, OnCall }

    public sealed class Execution : UnionBase<Execution.Variants>
    {
        public enum Variants { [Payload(typeof(Range))] ByRange, ByZone, None }
        public Range AsByRange() { return As<Range>(Variants.ByRange); }
    }

    public sealed class PrereqAnimation { public string name; }
    public sealed class PrereqObject { public string name; }
    public sealed class PrereqParent { public string name; }

    public sealed class ActivationPrereq : UnionBase<ActivationPrereq.Variants>
    {
        public enum Variants { [Payload(typeof(PrereqAnimation))] Animation, [Payload(typeof(PrereqObject))] Object, [Payload(typeof(PrereqParent))] Parent }
        public PrereqAnimation AsAnimation() { return As<PrereqAnimation>(Variants.Animation); }
        public PrereqObject AsObject() { return As<PrereqObject>(Variants.Object); }
        public PrereqParent AsParent() { return As<PrereqParent>(Variants.Parent); }
    }

    public sealed class ResetState { public List<Event> events; }

    public sealed class SeqDef
    {
        public string name;
        public SeqActivation activation;
        public List<Event> events;
    }
}
