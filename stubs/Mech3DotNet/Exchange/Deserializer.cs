// Stand-in for Mech3DotNet.Exchange.Deserializer: reads the library's values from JSON (System.Text.Json does the parsing).
// The library's own types are read field by field, by their C# field names; a field left out keeps its default value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace Mech3DotNet.Exchange
{
    public sealed class Deserializer
    {
        static readonly JsonDocumentOptions parseOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
        JsonElement current;

        internal Deserializer(JsonElement value) { current = value; }

        public static T Deserialize<T>(string json)
        {
            using (JsonDocument doc = Parse(json))
                return (T)new Deserializer(doc.RootElement).Read(typeof(T));
        }

        internal static JsonDocument Parse(string json)
        {
            try { return JsonDocument.Parse(json, parseOptions); }
            catch (JsonException e) { throw new InvalidDataException("Not valid JSON: " + e.Message, e); }
        }

        public IEnumerable<string> DeserializeStruct()
        {
            if (current.ValueKind != JsonValueKind.Object) throw Expected("an object");
            return Fields(current);
        }

        IEnumerable<string> Fields(JsonElement obj)
        {
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                current = p.Value;
                yield return p.Name;
            }
        }

        public float DeserializeF32() { return (float)Number(); }

        double Number()
        {
            if (current.ValueKind == JsonValueKind.Number) return current.GetDouble();
            if (current.ValueKind == JsonValueKind.String)
                switch (current.GetString())
                {
                    case "NaN": return double.NaN;
                    case "Infinity": return double.PositiveInfinity;
                    case "-Infinity": return double.NegativeInfinity;
                }
            throw Expected("a number");
        }

        InvalidDataException Expected(string what)
        {
            return new InvalidDataException("Expected " + what + ", found " + current.ValueKind + ": " + Clip(current.GetRawText()));
        }

        static string Clip(string s) { return s.Length > 60 ? s.Substring(0, 60) + "..." : s; }

        internal object Read(Type type)
        {
            Type under = Nullable.GetUnderlyingType(type);
            if (under != null)
            {
                if (current.ValueKind == JsonValueKind.Null) return null;
                type = under;
            }
            TypeConverter conv = TypeConverter.Find(type);
            if (conv != null) return conv.deserialize(this);
            if (current.ValueKind == JsonValueKind.Null)
            {
                if (!type.IsValueType) return null;
                throw Expected(type.Name);
            }
            if (type == typeof(string))
            {
                if (current.ValueKind != JsonValueKind.String) throw Expected("a string");
                return current.GetString();
            }
            if (type == typeof(bool))
            {
                if (current.ValueKind == JsonValueKind.True) return true;
                if (current.ValueKind == JsonValueKind.False) return false;
                throw Expected("true or false");
            }
            if (type == typeof(float)) return (float)Number();
            if (type == typeof(double)) return Number();
            if (type.IsEnum)
            {
                if (current.ValueKind == JsonValueKind.Number) return Enum.ToObject(type, current.GetInt64());
                if (current.ValueKind == JsonValueKind.String && Enum.IsDefined(type, current.GetString()))
                    return Enum.Parse(type, current.GetString());
                throw Expected("a " + type.Name + " (" + string.Join(", ", Enum.GetNames(type)) + ")");
            }
            if (type.IsPrimitive)
            {
                if (current.ValueKind != JsonValueKind.Number) throw Expected("an integer");
                try
                {
                    if (type == typeof(ulong)) return current.GetUInt64();
                    return Convert.ChangeType(current.GetInt64(), type, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException) { throw Expected("a " + type.Name); }
            }
            if (typeof(IUnion).IsAssignableFrom(type)) return ReadUnion(type);
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (current.ValueKind != JsonValueKind.Array) throw Expected("an array");
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (JsonElement e in current.EnumerateArray()) { current = e; list.Add(Read(et)); }
                if (!type.IsArray) return list;
                Array arr = Array.CreateInstance(et, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>) && type.GetGenericArguments()[0] == typeof(string))
            {
                if (current.ValueKind != JsonValueKind.Object) throw Expected("an object");
                Type vt = type.GetGenericArguments()[1];
                IDictionary dict = (IDictionary)Activator.CreateInstance(type);
                foreach (JsonProperty p in current.EnumerateObject()) { current = p.Value; dict[p.Name] = Read(vt); }
                return dict;
            }
            // a type of the caller's (Unity's Vector3, Quaternion) is read only through a converter it registered
            if (type.Assembly != typeof(Deserializer).Assembly) throw new InvalidDataException("No converter for " + type.Name + " in Options.DefaultConverters");
            if (current.ValueKind != JsonValueKind.Object) throw Expected("a " + type.Name + " object");
            object obj = Activator.CreateInstance(type, true);
            foreach (JsonProperty p in current.EnumerateObject())
            {
                FieldInfo f = type.GetField(p.Name, BindingFlags.Public | BindingFlags.Instance);
                if (f == null) throw new UnknownFieldException(type.Name, p.Name);
                current = p.Value;
                f.SetValue(obj, Read(f.FieldType));
            }
            return obj;
        }

        object ReadUnion(Type type)
        {
            IUnion u = (IUnion)Activator.CreateInstance(type, true);
            Type variants = u.Variant.GetType();
            string name;
            JsonElement payload = default;
            if (current.ValueKind == JsonValueKind.String) name = current.GetString();
            else if (current.ValueKind == JsonValueKind.Object && Count(current) == 1)
            {
                JsonElement.ObjectEnumerator en = current.EnumerateObject();
                en.MoveNext();
                name = en.Current.Name;
                payload = en.Current.Value;
            }
            else throw Expected("a " + type.Name + " variant (a name, or an object with one variant name)");
            if (!Enum.IsDefined(variants, name)) throw new UnknownFieldException(type.Name, name);
            Enum variant = (Enum)Enum.Parse(variants, name);
            Type pt = Union.PayloadType(variant);
            object value = null;
            if (pt != null)
            {
                if (payload.ValueKind == JsonValueKind.Undefined) throw Expected(type.Name + "." + name + " with its value");
                current = payload;
                value = Read(pt);
            }
            else if (payload.ValueKind != JsonValueKind.Undefined && payload.ValueKind != JsonValueKind.Null)
                throw Expected(type.Name + "." + name + " without a value");
            u.Set(variant, value);
            return u;
        }

        static int Count(JsonElement obj) { int n = 0; foreach (JsonProperty p in obj.EnumerateObject()) n++; return n; }
    }
}
