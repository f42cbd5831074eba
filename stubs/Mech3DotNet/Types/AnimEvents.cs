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

    public sealed class EventData : IUnion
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

        Variants variant; object value;
        public Variants Variant { get { return variant; } }
        public Sound AsSound() { return Union.As<Sound>(this, Variants.Sound); }
        public SoundNode AsSoundNode() { return Union.As<SoundNode>(this, Variants.SoundNode); }
        public LightState AsLightState() { return Union.As<LightState>(this, Variants.LightState); }
        public LightAnimation AsLightAnimation() { return Union.As<LightAnimation>(this, Variants.LightAnimation); }
        public ObjectActiveState AsObjectActiveState() { return Union.As<ObjectActiveState>(this, Variants.ObjectActiveState); }
        public ObjectTranslateState AsObjectTranslateState() { return Union.As<ObjectTranslateState>(this, Variants.ObjectTranslateState); }
        public ObjectScaleState AsObjectScaleState() { return Union.As<ObjectScaleState>(this, Variants.ObjectScaleState); }
        public ObjectRotateState AsObjectRotateState() { return Union.As<ObjectRotateState>(this, Variants.ObjectRotateState); }
        public ObjectMotion AsObjectMotion() { return Union.As<ObjectMotion>(this, Variants.ObjectMotion); }
        public ObjectMotionFromTo AsObjectMotionFromTo() { return Union.As<ObjectMotionFromTo>(this, Variants.ObjectMotionFromTo); }
        public ObjectMotionSiScript AsObjectMotionSIScript() { return Union.As<ObjectMotionSiScript>(this, Variants.ObjectMotionSIScript); }
        public ObjectOpacityState AsObjectOpacityState() { return Union.As<ObjectOpacityState>(this, Variants.ObjectOpacityState); }
        public ObjectOpacityFromTo AsObjectOpacityFromTo() { return Union.As<ObjectOpacityFromTo>(this, Variants.ObjectOpacityFromTo); }
        public ObjectAddChild AsObjectAddChild() { return Union.As<ObjectAddChild>(this, Variants.ObjectAddChild); }
        public ObjectConnector AsObjectConnector() { return Union.As<ObjectConnector>(this, Variants.ObjectConnector); }
        public CallObjectConnector AsCallObjectConnector() { return Union.As<CallObjectConnector>(this, Variants.CallObjectConnector); }
        public PufferState AsPufferState() { return Union.As<PufferState>(this, Variants.PufferState); }
        public CallSequence AsCallSequence() { return Union.As<CallSequence>(this, Variants.CallSequence); }
        public StopSequence AsStopSequence() { return Union.As<StopSequence>(this, Variants.StopSequence); }
        public CallAnimation AsCallAnimation() { return Union.As<CallAnimation>(this, Variants.CallAnimation); }
        public StopAnimation AsStopAnimation() { return Union.As<StopAnimation>(this, Variants.StopAnimation); }
        public ResetAnimation AsResetAnimation() { return Union.As<ResetAnimation>(this, Variants.ResetAnimation); }
        public InvalidateAnimation AsInvalidateAnimation() { return Union.As<InvalidateAnimation>(this, Variants.InvalidateAnimation); }
        public FogState AsFogState() { return Union.As<FogState>(this, Variants.FogState); }
        public Loop AsLoop() { return Union.As<Loop>(this, Variants.Loop); }
        public If AsIf() { return Union.As<If>(this, Variants.If); }
        public ElseIf AsElif() { return Union.As<ElseIf>(this, Variants.Elif); }
        Enum IUnion.Variant { get { return variant; } }
        object IUnion.Value { get { return value; } }
        void IUnion.Set(Enum v, object o) { variant = (Variants)v; value = o; }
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

    public sealed class RotateState : IUnion
    {
        public enum Variants { [Payload(typeof(Vec3))] Absolute, AtNodeXYZ, AtNodeMatrix }
        Variants variant; object value;
        public Variants Variant { get { return variant; } }
        public Vec3 AsAbsolute() { return Union.As<Vec3>(this, Variants.Absolute); }
        Enum IUnion.Variant { get { return variant; } }
        object IUnion.Value { get { return value; } }
        void IUnion.Set(Enum v, object o) { variant = (Variants)v; value = o; }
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

    public sealed class ForwardRotation : IUnion
    {
        public enum Variants { [Payload(typeof(ForwardRotationTime))] Time, [Payload(typeof(ForwardRotationDistance))] Distance }
        Variants variant; object value;
        public Variants Variant { get { return variant; } }
        public bool IsTime() { return variant == Variants.Time; }
        public bool IsDistance() { return variant == Variants.Distance; }
        public ForwardRotationTime AsTime() { return Union.As<ForwardRotationTime>(this, Variants.Time); }
        public ForwardRotationDistance AsDistance() { return Union.As<ForwardRotationDistance>(this, Variants.Distance); }
        Enum IUnion.Variant { get { return variant; } }
        object IUnion.Value { get { return value; } }
        void IUnion.Set(Enum v, object o) { variant = (Variants)v; value = o; }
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

    public sealed class CallAnimationParameters : IUnion
    {
        public enum Variants { [Payload(typeof(CallAnimationAtNode))] AtNode, [Payload(typeof(CallAnimationTargetNode))] TargetNode, [Payload(typeof(string))] String, NoParameters }
        Variants variant; object value;
        public Variants Variant { get { return variant; } }
        public CallAnimationAtNode AsAtNode() { return Union.As<CallAnimationAtNode>(this, Variants.AtNode); }
        public CallAnimationTargetNode AsTargetNode() { return Union.As<CallAnimationTargetNode>(this, Variants.TargetNode); }
        public string AsString() { return Union.As<string>(this, Variants.String); }
        Enum IUnion.Variant { get { return variant; } }
        object IUnion.Value { get { return value; } }
        void IUnion.Set(Enum v, object o) { variant = (Variants)v; value = o; }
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

    public sealed class If : IUnion
    {
        public enum Variants
        {
            [Payload(typeof(RandomWeightCond))] RandomWeight, [Payload(typeof(PlayerRangeCond))] PlayerRange,
            [Payload(typeof(AnimationLodCond))] AnimationLod, [Payload(typeof(HwRenderCond))] HwRender,
            [Payload(typeof(PlayerFirstPersonCond))] PlayerFirstPerson,
        }
        Variants variant; object value;
        public Variants Variant { get { return variant; } }
        public RandomWeightCond AsRandomWeight() { return Union.As<RandomWeightCond>(this, Variants.RandomWeight); }
        public PlayerRangeCond AsPlayerRange() { return Union.As<PlayerRangeCond>(this, Variants.PlayerRange); }
        public AnimationLodCond AsAnimationLod() { return Union.As<AnimationLodCond>(this, Variants.AnimationLod); }
        public HwRenderCond AsHwRender() { return Union.As<HwRenderCond>(this, Variants.HwRender); }
        public PlayerFirstPersonCond AsPlayerFirstPerson() { return Union.As<PlayerFirstPersonCond>(this, Variants.PlayerFirstPerson); }
        Enum IUnion.Variant { get { return variant; } }
        object IUnion.Value { get { return value; } }
        void IUnion.Set(Enum v, object o) { variant = (Variants)v; value = o; }
    }

    public sealed class ElseIf : IUnion
    {
        public enum Variants
        {
            [Payload(typeof(RandomWeightCond))] RandomWeight, [Payload(typeof(PlayerRangeCond))] PlayerRange,
            [Payload(typeof(AnimationLodCond))] AnimationLod, [Payload(typeof(HwRenderCond))] HwRender,
            [Payload(typeof(PlayerFirstPersonCond))] PlayerFirstPerson,
        }
        Variants variant; object value;
        public Variants Variant { get { return variant; } }
        public RandomWeightCond AsRandomWeight() { return Union.As<RandomWeightCond>(this, Variants.RandomWeight); }
        public PlayerRangeCond AsPlayerRange() { return Union.As<PlayerRangeCond>(this, Variants.PlayerRange); }
        public AnimationLodCond AsAnimationLod() { return Union.As<AnimationLodCond>(this, Variants.AnimationLod); }
        public HwRenderCond AsHwRender() { return Union.As<HwRenderCond>(this, Variants.HwRender); }
        public PlayerFirstPersonCond AsPlayerFirstPerson() { return Union.As<PlayerFirstPersonCond>(this, Variants.PlayerFirstPerson); }
        Enum IUnion.Variant { get { return variant; } }
        object IUnion.Value { get { return value; } }
        void IUnion.Set(Enum v, object o) { variant = (Variants)v; value = o; }
    }
}
