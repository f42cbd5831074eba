// Part of the stand-in for Mech3DotNet: the plumbing of its tagged unions (types with Variant and As...() accessors).
using System;
using System.Reflection;

namespace Mech3DotNet
{
    internal interface IUnion
    {
        Enum Variant { get; }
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
        public static Type PayloadType(Enum variant)
        {
            FieldInfo f = variant.GetType().GetField(variant.ToString(), BindingFlags.Public | BindingFlags.Static);
            PayloadAttribute p = f == null ? null : f.GetCustomAttribute<PayloadAttribute>();
            return p == null ? null : p.type;
        }

    }

    // A union's state: its variant and the value that variant holds, which the As...() accessors read.
    public abstract class UnionBase<V> : IUnion where V : struct, Enum
    {
        V variant; object value;
        public V Variant { get { return variant; } }
        protected T As<T>(V v)
        {
            if (!variant.Equals(v))
                throw new InvalidOperationException("Variant is " + variant + ", not " + v);
            return (T)value;
        }
        Enum IUnion.Variant { get { return variant; } }
        void IUnion.Set(Enum v, object o) { variant = (V)v; value = o; }
    }
}
