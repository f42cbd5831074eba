// Part of the stand-in for Mech3DotNet: the plumbing of its tagged unions (types with Variant and As...() accessors).
using System;
using System.Reflection;

namespace Mech3DotNet
{
    internal interface IUnion
    {
        Enum Variant { get; }
        object Value { get; }
        void Set(Enum variant, object value);
    }

    // On a member of a union's Variants enum: the type of the value that variant holds (none: a bare variant).
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class PayloadAttribute : Attribute
    {
        public readonly Type type;
        public PayloadAttribute(Type type) { this.type = type; }
    }

    internal static class Union
    {
        public static Type PayloadType(Type unionType, Enum variant)
        {
            FieldInfo f = variant.GetType().GetField(variant.ToString(), BindingFlags.Public | BindingFlags.Static);
            PayloadAttribute p = f == null ? null : f.GetCustomAttribute<PayloadAttribute>();
            return p == null ? null : p.type;
        }

        public static T As<T>(IUnion u, Enum variant)
        {
            if (!u.Variant.Equals(variant))
                throw new InvalidOperationException("Variant is " + u.Variant + ", not " + variant);
            return (T)u.Value;
        }
    }
}
