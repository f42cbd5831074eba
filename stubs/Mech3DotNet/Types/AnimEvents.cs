// Stand-in for Mech3DotNet.Types.Anim.Events: the events of an animation sequence and their data.
using System;
using System.Collections.Generic;

namespace Mech3DotNet.Types.Anim.Events
{
    public sealed class Event
    {
        public EventData data;
        public EventStart? start;
    }

    public enum StartOffset { Animation, Sequence, Event }
    public struct EventStart { public StartOffset offset; public float time; }

    public sealed class EventData : UnionBase<EventData.Variants>
    {
        public enum Variants
        {
            [Payload(typeof(Sound))] Sound,
            [Payload(typeof(SoundNode))] SoundNode,
            [Payload(typeof(LightState))] LightState,
            [Payload(typeof(LightAnimation))] LightAnimation,
            [Payload(typeof(ObjectActiveState))] ObjectActiveState,
            [Payload(typeof(ObjectTranslateState))] ObjectTranslateState,
            [Payload(typeof(ObjectScaleState))] ObjectScaleState,
            [Payload(typeof(ObjectRotateState))] ObjectRotateState,
            [Payload(typeof(ObjectMotion))] ObjectMotion,
            [Payload(typeof(ObjectMotionFromTo))] ObjectMotionFromTo,
            [Payload(typeof(ObjectMotionSiScript))] ObjectMotionSIScript,
            [Payload(typeof(ObjectOpacityState))] ObjectOpacityState,
            [Payload(typeof(ObjectOpacityFromTo))] ObjectOpacityFromTo,
            [Payload(typeof(ObjectAddChild))] ObjectAddChild,
            [Payload(typeof(ObjectConnector))] ObjectConnector,
            [Payload(typeof(CallObjectConnector))] CallObjectConnector,
            [Payload(typeof(PufferState))] PufferState,
            [Payload(typeof(CallSequence))] CallSequence,
            [Payload(typeof(StopSequence))] StopSequence,
            [Payload(typeof(CallAnimation))] CallAnimation,
            [Payload(typeof(StopAnimation))] StopAnimation,
            [Payload(typeof(ResetAnimation))] ResetAnimation,
            [Payload(typeof(InvalidateAnimation))] InvalidateAnimation,
            [Payload(typeof(FogState))] FogState,
            [Payload(typeof(Loop))] Loop,
            [Payload(typeof(If))] If,
            Else,
            [Payload(typeof(ElseIf))] Elif,
            EndIf,
        }

        public Sound AsSound() { return As<Sound>(Variants.Sound); }
        public SoundNode AsSoundNode() { return As<SoundNode>(Variants.SoundNode); }
        public LightState AsLightState() { return As<LightState>(Variants.LightState); }
        public LightAnimation AsLightAnimation() { return As<LightAnimation>(Variants.LightAnimation); }
        public ObjectActiveState AsObjectActiveState() { return As<ObjectActiveState>(Variants.ObjectActiveState); }
        public ObjectTranslateState AsObjectTranslateState() { return As<ObjectTranslateState>(Variants.ObjectTranslateState); }
        public ObjectScaleState AsObjectScaleState() { return As<ObjectScaleState>(Variants.ObjectScaleState); }
        public ObjectRotateState AsObjectRotateState() { return As<ObjectRotateState>(Variants.ObjectRotateState); }
        public ObjectMotion AsObjectMotion() { return As<ObjectMotion>(Variants.ObjectMotion); }
        public ObjectMotionFromTo AsObjectMotionFromTo() { return As<ObjectMotionFromTo>(Variants.ObjectMotionFromTo); }
        public ObjectMotionSiScript AsObjectMotionSIScript() { return As<ObjectMotionSiScript>(Variants.ObjectMotionSIScript); }
        public ObjectOpacityState AsObjectOpacityState() { return As<ObjectOpacityState>(Variants.ObjectOpacityState); }
        public ObjectOpacityFromTo AsObjectOpacityFromTo() { return As<ObjectOpacityFromTo>(Variants.ObjectOpacityFromTo); }
        public ObjectAddChild AsObjectAddChild() { return As<ObjectAddChild>(Variants.ObjectAddChild); }
        public PufferState AsPufferState() { return As<PufferState>(Variants.PufferState); }
        public CallSequence AsCallSequence() { return As<CallSequence>(Variants.CallSequence); }
        public StopSequence AsStopSequence() { return As<StopSequence>(Variants.StopSequence); }
        public CallAnimation AsCallAnimation() { return As<CallAnimation>(Variants.CallAnimation); }
        public StopAnimation AsStopAnimation() { return As<StopAnimation>(Variants.StopAnimation); }
        public ResetAnimation AsResetAnimation() { return As<ResetAnimation>(Variants.ResetAnimation); }
        public InvalidateAnimation AsInvalidateAnimation() { return As<InvalidateAnimation>(Variants.InvalidateAnimation); }
        public FogState AsFogState() { return As<FogState>(Variants.FogState); }
        public Loop AsLoop() { return As<Loop>(Variants.Loop); }
        public If AsIf() { return As<If>(Variants.If); }
        public ElseIf AsElif() { return As<ElseIf>(Variants.Elif); }
    }

    public sealed class AtNode { public string node; public Vec3 translation; }

    public sealed class Sound { public string name; public AtNode atNode; }
    public sealed class SoundNode { public string name; public AtNode atNode; }

    public sealed class LightState
    {
        public string name;
        public AtNode atNode;
        public bool activeState;
        public float? ambient;
        public Color? color;
        public bool? directional;
        public Range? range;
        public bool? saturated;
        public bool? static_;
        public bool? subdivide;
    }

    public sealed class LightAnimation { public string name; public float runtime; public Color color; public Range range; }

    public sealed class ObjectActiveState { public string node; public bool state; }
    public sealed class ObjectTranslateState { public string node; public Vec3 translate; }
    public sealed class ObjectScaleState { public string node; public Vec3 scale; }
    public sealed class ObjectRotateState { public string node; public RotateState rotate; }

    public sealed class RotateState : UnionBase<RotateState.Variants>
    {
        public enum Variants { [Payload(typeof(Vec3))] Absolute, AtNodeXYZ, AtNodeMatrix }
        public Vec3 AsAbsolute() { return As<Vec3>(Variants.Absolute); }
    }

    public sealed class ObjectMotion
    {
        public string node;
        public bool impactForce;
        public Gravity? gravity;
        public Quaternion? translationRangeMin;
        public Quaternion? translationRangeMax;
        public ObjectMotionTranslation translation;
        public ForwardRotation forwardRotation;
        public XyzRotation xyzRotation;
        public ObjectMotionScale scale;
        public BounceSequence bounceSequence;
        public float? runtime;
    }

    public enum GravityMode { Local, Complex, NoAltitude }
    public struct Gravity { public GravityMode mode; public float value; }
    public sealed class ObjectMotionTranslation { public Vec3 delta; public Vec3 initial; public Vec3 unk; }
    public sealed class XyzRotation { public Vec3 value; public Vec3 unk; }
    public sealed class ObjectMotionScale { public Vec3 value; public Vec3 unk; }
    public sealed class BounceSequence { public string seqName0; }
    public sealed class ForwardRotationTime { public float v1; public float v2; }
    public sealed class ForwardRotationDistance { public float v1; }

    public sealed class ForwardRotation : UnionBase<ForwardRotation.Variants>
    {
        public enum Variants { [Payload(typeof(ForwardRotationTime))] Time, [Payload(typeof(ForwardRotationDistance))] Distance }
        public bool IsTime() { return Variant == Variants.Time; }
        public bool IsDistance() { return Variant == Variants.Distance; }
        public ForwardRotationTime AsTime() { return As<ForwardRotationTime>(Variants.Time); }
        public ForwardRotationDistance AsDistance() { return As<ForwardRotationDistance>(Variants.Distance); }
    }

    public sealed class FloatFromTo { public float from; public float to; public float delta; }
    public sealed class Vec3FromTo { public Vec3 from; public Vec3 to; public Vec3 delta; }

    public sealed class ObjectMotionFromTo
    {
        public string node;
        public float runTime;
        public FloatFromTo morph;
        public Vec3FromTo translate;
        public Vec3FromTo rotate;
        public Vec3FromTo scale;
    }

    public sealed class TranslateData { public Vec3 value; }
    public sealed class RotateData { public Quaternion value; }

    public sealed class ObjectMotionSiFrame
    {
        public float startTime;
        public float endTime;
        public TranslateData translation;
        public RotateData rotation;
    }

    public sealed class ObjectMotionSiScript { public string node; public List<ObjectMotionSiFrame> frames; }

    public struct ObjectOpacity { public float value; public short state; }
    public sealed class ObjectOpacityState { public string node; public bool isSet; public bool state; public float opacity; }
    public sealed class ObjectOpacityFromTo { public string node; public float runtime; public ObjectOpacity opacityFrom; public ObjectOpacity opacityTo; }

    public sealed class ObjectAddChild { public string parent; public string child; }
    public sealed class ObjectConnector { public string node; public string fromNode; public Vec3 fromPos; public Vec3 toPos; public float? maxLength; }
    public sealed class CallObjectConnector { public string node; public string fromNode; public string toNode; public Vec3 toPos; }

    public enum IntervalType { Unset, Time, Distance }
    public sealed class PufferInterval { public IntervalType intervalType; public float intervalValue; }

    public sealed class PufferStateTextures
    {
        public string texture1, texture2, texture3, texture4, texture5, texture6;
    }

    public sealed class PufferState
    {
        public bool state;
        public AtNode atNode;
        public Range? lifetimeRange;
        public PufferInterval interval;
        public PufferStateTextures textures;
    }

    public sealed class CallSequence { public string name; }
    public sealed class StopSequence { public string name; }
    public sealed class StopAnimation { public string name; }
    public sealed class ResetAnimation { public string name; }
    public sealed class InvalidateAnimation { public string name; }

    public sealed class CallAnimationAtNode { public string node; public Vec3 translation; }
    public sealed class CallAnimationTargetNode { public string operandNode; }

    public sealed class CallAnimationParameters : UnionBase<CallAnimationParameters.Variants>
    {
        public enum Variants { [Payload(typeof(CallAnimationAtNode))] AtNode, [Payload(typeof(CallAnimationTargetNode))] TargetNode, [Payload(typeof(string))] String, NoParameters }
        public CallAnimationAtNode AsAtNode() { return As<CallAnimationAtNode>(Variants.AtNode); }
        public CallAnimationTargetNode AsTargetNode() { return As<CallAnimationTargetNode>(Variants.TargetNode); }
    }

    public sealed class CallAnimation { public string name; public ushort? waitForCompletion; public CallAnimationParameters parameters; }

    public enum FogType { Off, Linear, Exponential }
    public sealed class FogState { public string name; public FogType fogType; public Color color; public Range altitude; public Range range; }

    public sealed class Loop { public int start; public int loopCount; }

    public sealed class RandomWeightCond { public float value; }
    public sealed class PlayerRangeCond { public float value; }
    public sealed class AnimationLodCond { public uint value; }
    public sealed class HwRenderCond { public bool value; }
    public sealed class PlayerFirstPersonCond { public bool value; }

    // The conditions of If and ElseIf events.
    public abstract class Condition : UnionBase<Condition.Variants>
    {
        public enum Variants
        {
            [Payload(typeof(RandomWeightCond))] RandomWeight, [Payload(typeof(PlayerRangeCond))] PlayerRange,
            [Payload(typeof(AnimationLodCond))] AnimationLod, [Payload(typeof(HwRenderCond))] HwRender,
            [Payload(typeof(PlayerFirstPersonCond))] PlayerFirstPerson,
        }
        public RandomWeightCond AsRandomWeight() { return As<RandomWeightCond>(Variants.RandomWeight); }
        public PlayerRangeCond AsPlayerRange() { return As<PlayerRangeCond>(Variants.PlayerRange); }
        public AnimationLodCond AsAnimationLod() { return As<AnimationLodCond>(Variants.AnimationLod); }
        public HwRenderCond AsHwRender() { return As<HwRenderCond>(Variants.HwRender); }
        public PlayerFirstPersonCond AsPlayerFirstPerson() { return As<PlayerFirstPersonCond>(Variants.PlayerFirstPerson); }
    }

    public sealed class If : Condition { }
    public sealed class ElseIf : Condition { }
}
