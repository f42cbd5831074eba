// Stand-in for Mech3DotNet.Exchange.Serializer: the writer a type converter writes a value with (System.Text.Json does the writing).
using System;
using System.Collections.Generic;
using System.IO;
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
    }
}
