// Stand-in for Mech3DotNet.Exchange (the library's data exchange layer): type converters, fields, options.
using System;
using System.Collections.Generic;
using System.IO;

namespace Mech3DotNet.Exchange
{
    public sealed class TypeConverter<T>
    {
        internal readonly Func<Deserializer, T> deserialize;

        // The serialize half is taken and not kept: nothing writes through a converter here.
        public TypeConverter(Func<Deserializer, T> deserialize, Action<T, Serializer> serialize)
        {
            this.deserialize = deserialize ?? throw new ArgumentNullException(nameof(deserialize));
        }
    }

    public sealed class TypeConverter
    {
        internal readonly Type type;
        internal readonly Func<Deserializer, object> deserialize;

        TypeConverter(Type type, Func<Deserializer, object> deserialize)
        {
            this.type = type; this.deserialize = deserialize;
        }

        public static TypeConverter From<T>(TypeConverter<T> converter)
        {
            if (converter == null) throw new ArgumentNullException(nameof(converter));
            return new TypeConverter(typeof(T), d => converter.deserialize(d));
        }

        internal static TypeConverter Find(Type type)
        {
            List<TypeConverter> all = Options.DefaultConverters;
            if (all == null) return null;
            for (int i = all.Count - 1; i >= 0; i--)
                if (all[i] != null && all[i].type == type) return all[i];
            return null;
        }
    }

    public static class Options
    {
        public static List<TypeConverter> DefaultConverters { get; set; } = new List<TypeConverter>();
    }

    public struct Field<T>
    {
        T value;
        bool isSet;

        public T Value
        {
            get { return value; }
            set { this.value = value; isSet = true; }
        }

        public T Unwrap(string typeName, string fieldName)
        {
            if (!isSet) throw new InvalidDataException("Missing field '" + fieldName + "' of " + typeName);
            return value;
        }
    }

    public class UnknownFieldException : Exception
    {
        public UnknownFieldException(string typeName, string fieldName)
            : base("Unknown field '" + fieldName + "' for " + typeName) { }
    }
}
