// Part of the stand-in for the Unity engine: Gradient and its keys; nothing draws or reads a gradient, so it keeps none.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
    }

    [Serializable]
    public class Gradient
    {
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { }
    }
}
