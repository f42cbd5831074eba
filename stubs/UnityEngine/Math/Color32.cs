// Part of the stand-in for the Unity engine: Color32, an RGBA color of bytes.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public override string ToString() => $"({r}, {g}, {b}, {a})";
    }
}
