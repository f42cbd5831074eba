// Part of the stand-in for the Unity engine: JsonUtility, serializing as Unity does — public and [SerializeField]
// fields of [Serializable] types (not properties, not dictionaries), enums as numbers, Unity structs as objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine {
	public static class JsonUtility {
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) {
			if (obj == null) return "";
			return Write(obj, obj.GetType(), 0)?.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint }) ?? "{}";
		}
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type) {
			if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("FromJson makes no engine objects (" + type.Name + ").");
			object target = Activator.CreateInstance(type, true);
			Read(JsonNode.Parse(json) as JsonObject ?? throw new ArgumentException("Not a JSON object."), target);
			return target;
		}

		static IEnumerable<FieldInfo> Fields(Type t) {
			var chain = new List<Type>();
			for (Type b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(Component) && b != typeof(Behaviour) && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject); b = b.BaseType) chain.Insert(0, b);
			foreach (Type b in chain)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)) yield return f;
		}
		static bool Serializable(Type t) {
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
			// This check lets a list of lists or a list of arrays through, so such fields get
			// written and read, while Unity's serializer leaves out nested collections; only an
			// array of arrays is refused, by the line above.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || t == typeof(decimal) || t == typeof(object)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine";
		}

		static JsonNode Write(object v, Type t, int depth) {
			if (depth > 10) return null;
			if (v == null) {
				if (t == typeof(string)) return JsonValue.Create("");
				if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return new JsonArray();
				if (typeof(Object).IsAssignableFrom(t)) return new JsonObject { ["instanceID"] = 0 };
				v = Activator.CreateInstance(t, true);
			}
			switch (v) {
				case string s: return JsonValue.Create(s);
				case bool b: return JsonValue.Create(b);
				case Enum e: return JsonValue.Create(Convert.ToInt64(e));
				case float f: return JsonValue.Create(f);
				case double d: return JsonValue.Create(d);
				case Object o: return new JsonObject { ["instanceID"] = o ? o.GetInstanceID() : 0 };
				case IList list:
					Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
					var arr = new JsonArray();
					foreach (object e in list) arr.Add(Write(e, et, depth + 1));
					return arr;
			}
			if (t.IsPrimitive) return JsonValue.Create(Convert.ToInt64(v));
			var obj = new JsonObject();
			foreach (FieldInfo f in Fields(v.GetType())) obj[f.Name] = Write(f.GetValue(v), f.FieldType, depth + 1);
			return obj;
		}

		static void Read(JsonObject json, object target, int depth = 0) {
			foreach (FieldInfo f in Fields(target.GetType())) {
				if (typeof(Object).IsAssignableFrom(f.FieldType) || depth > 10) continue;
				if (json.TryGetPropertyValue(f.Name, out JsonNode node) && node != null) f.SetValue(target, Value(node, f.FieldType, f.GetValue(target), depth));
				else if (f.GetValue(target) == null) f.SetValue(target, Value(f.FieldType == typeof(string) ? JsonValue.Create("") : f.FieldType.IsArray || f.FieldType.IsGenericType ? new JsonArray() : new JsonObject(), f.FieldType, null, depth));
			}
		}
		static object Value(JsonNode node, Type t, object existing, int depth) {
			if (t == typeof(string)) return node is JsonValue sv ? sv.ToString() : null;
			if (t == typeof(bool)) return node.GetValueKind() == JsonValueKind.True || (node.GetValueKind() == JsonValueKind.Number && node.GetValue<double>() != 0);
			if (t.IsEnum) return Enum.ToObject(t, (long)Number(node));
			if (t.IsPrimitive) return Convert.ChangeType(t == typeof(float) || t == typeof(double) ? Number(node) : Math.Round(Number(node)), t, CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(t)) return null;
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) {
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = (node as JsonArray ?? new JsonArray()).Select(n => n == null ? null : Value(n, et, null, depth + 1)).ToList();
				if (t.IsArray) {
					Array a = Array.CreateInstance(et, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
					return a;
				}
				var l = (IList)Activator.CreateInstance(t);
				foreach (object o in items) l.Add(o);
				return l;
			}
			// a type without a parameterless constructor is made without running one, as Unity does
			object target = existing ?? (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t));
			if (node is JsonObject jo) Read(jo, target, depth + 1);
			return target;
		}
		static double Number(JsonNode node) => node.GetValueKind() == JsonValueKind.Number ? node.GetValue<double>() : node.GetValueKind() == JsonValueKind.True ? 1 : 0;
	}
}
