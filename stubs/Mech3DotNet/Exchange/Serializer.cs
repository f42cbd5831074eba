// Stand-in for Mech3DotNet.Exchange.Serializer: writes the library's values as JSON (System.Text.Json does the writing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Mech3DotNet.Exchange
{
    public sealed class Serializer
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly Utf8JsonWriter writer;
        // values still to come in each open object: a count for SerializeStruct, -1 for objects/arrays closed explicitly
        readonly Stack<int> open = new Stack<int>();

        Serializer() { writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }); }

        public static string Serialize<T>(T value)
        {
            Serializer s = new Serializer();
            s.Write(value, typeof(T));
            s.writer.Flush();
            if (s.open.Count != 0) throw new InvalidOperationException("A struct was serialized with fewer fields than announced");
            return Encoding.UTF8.GetString(s.stream.ToArray());
        }

        public void SerializeStruct(int fieldCount)
        {
            writer.WriteStartObject();
            if (fieldCount > 0) { open.Push(fieldCount); return; }
            writer.WriteEndObject();
            Done();
        }

        public void SerializeFieldName(string name) { writer.WritePropertyName(name); }

        public void SerializeF32(float value) { WriteDouble(value, float.IsFinite(value)); Done(); }

        void Done()
        {
            if (open.Count == 0 || open.Peek() < 0) return;
            int left = open.Pop() - 1;
            if (left > 0) { open.Push(left); return; }
            writer.WriteEndObject();
            Done();
        }

        void WriteDouble(double v, bool finite)
        {
            if (finite) writer.WriteNumberValue(v);
            else writer.WriteStringValue(double.IsNaN(v) ? "NaN" : v > 0 ? "Infinity" : "-Infinity");
        }

        void Begin(bool array) { if (array) writer.WriteStartArray(); else writer.WriteStartObject(); open.Push(-1); }
        void End(bool array) { open.Pop(); if (array) writer.WriteEndArray(); else writer.WriteEndObject(); Done(); }

        internal void Write(object value, Type type)
        {
            Type under = Nullable.GetUnderlyingType(type);
            if (under != null) type = under;
            if (value == null) { writer.WriteNullValue(); Done(); return; }
            if (type == typeof(object)) type = value.GetType();
            TypeConverter conv = TypeConverter.Find(type);
            if (conv != null) { conv.serialize(value, this); return; }
            switch (value)
            {
                case string s: writer.WriteStringValue(s); Done(); return;
                case bool b: writer.WriteBooleanValue(b); Done(); return;
                case float f: WriteDouble(f, float.IsFinite(f)); Done(); return;
                case double d: WriteDouble(d, double.IsFinite(d)); Done(); return;
                case Enum e:
                    string name = Enum.GetName(type, e);
                    if (name != null) writer.WriteStringValue(name);
                    else writer.WriteNumberValue(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                    Done(); return;
                case ulong ul: writer.WriteNumberValue(ul); Done(); return;
                case IConvertible c when type.IsPrimitive:
                    writer.WriteNumberValue(c.ToInt64(CultureInfo.InvariantCulture)); Done(); return;
                case IUnion u:
                    Type payload = Union.PayloadType(u.Variant);
                    if (payload == null) { writer.WriteStringValue(u.Variant.ToString()); Done(); return; }
                    Begin(false);
                    writer.WritePropertyName(u.Variant.ToString());
                    Write(u.Value, payload);
                    End(false);
                    return;
                case IDictionary dict:
                    Type vt = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);
                    Begin(false);
                    foreach (DictionaryEntry kv in dict)
                    {
                        writer.WritePropertyName(Convert.ToString(kv.Key, CultureInfo.InvariantCulture));
                        Write(kv.Value, vt);
                    }
                    End(false);
                    return;
                case IList list:
                    Type et = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                    Begin(true);
                    foreach (object item in list) Write(item, et);
                    End(true);
                    return;
            }
            Begin(false);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                writer.WritePropertyName(f.Name);
                Write(f.GetValue(value), f.FieldType);
            }
            End(false);
        }
    }
}
