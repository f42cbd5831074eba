// Stand-in for SimpleJSON (Bunny83/SimpleJSON and its Unity add-on): a read-only JSON tree with the members the game uses.
// System.Text.Json does the parsing. A missing element (index out of range) reads as a null-like node: == null is
// true, its string is null, its numbers 0, its Count 0, and indexing it again gives another missing node.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
    }

    public class JSONNode
    {
        enum Kind { Missing, Null, Bool, Number, String, Array, Object }

        static readonly JSONNode missing = new JSONNode(Kind.Missing);
        static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        readonly Kind kind;
        double number;
        bool boolean;
        string text;
        List<KeyValuePair<string, JSONNode>> items;

        JSONNode(Kind kind) { this.kind = kind; }

        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            using (JsonDocument doc = JsonDocument.Parse(aJSON, options)) return From(doc.RootElement);
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return new JSONNode(Kind.String) { text = e.GetString() };
                case JsonValueKind.Number: return new JSONNode(Kind.Number) { number = e.GetDouble() };
                case JsonValueKind.True: return new JSONNode(Kind.Bool) { boolean = true };
                case JsonValueKind.False: return new JSONNode(Kind.Bool) { boolean = false };
                case JsonValueKind.Array:
                    JSONNode arr = new JSONNode(Kind.Array) { items = new List<KeyValuePair<string, JSONNode>>() };
                    foreach (JsonElement c in e.EnumerateArray()) arr.items.Add(new KeyValuePair<string, JSONNode>(string.Empty, From(c)));
                    return arr;
                case JsonValueKind.Object:
                    JSONNode obj = new JSONNode(Kind.Object) { items = new List<KeyValuePair<string, JSONNode>>() };
                    foreach (JsonProperty p in e.EnumerateObject()) obj.items.Add(new KeyValuePair<string, JSONNode>(p.Name, From(p.Value)));
                    return obj;
                default: return new JSONNode(Kind.Null);
            }
        }

        bool IsNullLike { get { return kind == Kind.Missing || kind == Kind.Null; } }

        /// <summary>
        /// Read-only here, while SimpleJSON also has a setter. An index on a node without items, or
        /// out of range, gives the shared missing node; SimpleJSON's base node gives null and its
        /// array gives a new lazy node, and both of those compare == null.
        /// </summary>
        public JSONNode this[int aIndex]
        {
            get { return items != null && aIndex >= 0 && aIndex < items.Count ? items[aIndex].Value : missing; }
        }

        public int Count { get { return items == null ? 0 : items.Count; } }

        public string Value
        {
            get
            {
                switch (kind)
                {
                    case Kind.String: return text;
                    case Kind.Number: return number.ToString(CultureInfo.InvariantCulture);
                    case Kind.Bool: return boolean ? "true" : "false";
                    case Kind.Null: return "null";
                    default: return "";
                }
            }
        }

        double AsDouble
        {
            get
            {
                if (kind == Kind.Number) return number;
                if (kind == Kind.Bool) return boolean ? 1 : 0;
                double v;
                return kind == Kind.String && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
        }

        bool AsBool
        {
            get
            {
                if (kind == Kind.Bool) return boolean;
                if (kind == Kind.Number) return number != 0;
                bool v;
                if (kind == Kind.String && bool.TryParse(text, out v)) return v;
                return kind == Kind.String && text.Length > 0;
            }
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            if (items == null) yield break;
            foreach (KeyValuePair<string, JSONNode> kv in items) yield return kv;
        }

        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> aKeyValue) { return aKeyValue.Value; }
        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
        public static implicit operator int(JSONNode d) { return d == null ? 0 : (int)d.AsDouble; }
        public static implicit operator float(JSONNode d) { return d == null ? 0f : (float)d.AsDouble; }
        public static implicit operator bool(JSONNode d) { return d == null ? false : d.AsBool; }

        public static implicit operator Vector3(JSONNode d)
        {
            if (d == null) return Vector3.zero;
            if (d.kind == Kind.Object)
            {
                Vector3 v = Vector3.zero;
                foreach (KeyValuePair<string, JSONNode> kv in d.items)
                    switch (kv.Key) { case "x": v.x = kv.Value; break; case "y": v.y = kv.Value; break; case "z": v.z = kv.Value; break; }
                return v;
            }
            if (d.kind == Kind.Array) return new Vector3(d[0], d[1], d[2]);
            return Vector3.zero;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aNull = ReferenceEquals(a, null) || a.IsNullLike;
            bool bNull = ReferenceEquals(b, null) || b is JSONNode n && n.IsNullLike;
            if (aNull || bNull) return aNull && bNull;
            return a.Equals(b);
        }

        public static bool operator !=(JSONNode a, object b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            switch (obj)
            {
                case string s: return kind == Kind.String && text == s;
                case bool b: return kind == Kind.Bool && boolean == b;
                // Two different nodes never compare equal in this stub, even with the same string
                // or number; SimpleJSON's string and number nodes compare their values.
                case JSONNode _: return false;
                case IConvertible c when kind == Kind.Number && obj.GetType().IsPrimitive:
                    return number == c.ToDouble(CultureInfo.InvariantCulture);
                default: return false;
            }
        }

        public override int GetHashCode()
        {
            switch (kind)
            {
                case Kind.String: return text.GetHashCode();
                case Kind.Number: return number.GetHashCode();
                case Kind.Bool: return boolean.GetHashCode();
                default: return base.GetHashCode();
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        void Write(StringBuilder sb)
        {
            switch (kind)
            {
                case Kind.String: sb.Append(JsonSerializer.Serialize(text)); return;
                case Kind.Number: case Kind.Bool: sb.Append(Value); return;
                case Kind.Array:
                case Kind.Object:
                    sb.Append(kind == Kind.Array ? '[' : '{');
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        if (kind == Kind.Object) sb.Append(JsonSerializer.Serialize(items[i].Key)).Append(':');
                        items[i].Value.Write(sb);
                    }
                    sb.Append(kind == Kind.Array ? ']' : '}');
                    return;
                default: sb.Append("null"); return;
            }
        }
    }
}
