// Part of the stand-in for the Unity engine: InputActionMap, InputActionAsset (read from Unity's .inputactions JSON) and InputActionReference.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.InputSystem {
	public sealed class InputActionMap {
		internal readonly List<InputAction> list = new List<InputAction>();
		public string name { get; internal set; }
		public Guid id { get; internal set; }
		public InputActionAsset asset { get; internal set; }
		public IReadOnlyList<InputAction> actions => list.AsReadOnly();
		public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) {
			InputAction a = list.Find(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
				?? (Guid.TryParse(actionNameOrId, out Guid g) ? list.Find(x => x.id == g) : null);
			if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'", nameof(actionNameOrId));
			return a;
		}
		public void Enable() { foreach (InputAction a in list) a.Enable(); }
		public void Disable() { foreach (InputAction a in list) a.Disable(); }
		public override string ToString() => (asset != null ? asset.name + ":" : "") + name;
	}

	public class InputActionAsset : ScriptableObject {
		internal readonly List<InputActionMap> maps = new List<InputActionMap>();
		public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + name + "'");

		public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) {
			InputActionMap m = maps.Find(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase))
				?? (Guid.TryParse(nameOrId, out Guid g) ? maps.Find(x => x.id == g) : null);
			if (m == null && throwIfNotFound) throw new ArgumentException("No action map '" + nameOrId + "' in '" + name + "'", nameof(nameOrId));
			return m;
		}
		public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) {
			InputAction a = null;
			int slash = actionNameOrId.IndexOf('/');
			if (slash > 0) a = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
			for (int i = 0; a == null && i < maps.Count; i++) a = maps[i].FindAction(actionNameOrId);
			if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in '" + name + "'", nameof(actionNameOrId));
			return a;
		}

		// Unity's .inputactions format: {name, maps[{name, id, actions[{name, type, id, expectedControlType, processors}], bindings[{name, id, path,
		// interactions, processors, groups, action, isComposite, isPartOfComposite}]}]}; a binding joins the action of its map named by "action".
		public static InputActionAsset FromJson(string json) {
			var asset = CreateInstance<InputActionAsset>();
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip })) {
				JsonElement root = doc.RootElement;
				asset.name = Str(root, "name") ?? "";
				if (!root.TryGetProperty("maps", out JsonElement maps)) return asset;
				foreach (JsonElement m in maps.EnumerateArray()) {
					var map = new InputActionMap { name = Str(m, "name"), id = Id(m), asset = asset };
					var bound = new Dictionary<InputAction, List<InputBinding>>();
					if (m.TryGetProperty("actions", out JsonElement actions))
						foreach (JsonElement a in actions.EnumerateArray()) {
							// InputActionType here has no PassThrough, so an action of that type
							// fails this parse and becomes a Value action, unlike Unity.
							Enum.TryParse(Str(a, "type") ?? "Value", true, out InputActionType type);
							var action = new InputAction(Str(a, "name"), type, Id(a), Str(a, "expectedControlType"), Str(a, "processors")) { actionMap = map };
							map.list.Add(action);
							bound[action] = new List<InputBinding>();
						}
					if (m.TryGetProperty("bindings", out JsonElement bindings))
						foreach (JsonElement b in bindings.EnumerateArray()) {
							InputAction action = map.FindAction(Str(b, "action") ?? "");
							if (action == null) continue;
							// The binding's interactions and groups are not read, so Unity
							// interactions such as hold or tap and control-scheme groups have no
							// effect here.
							bound[action].Add(new InputBinding {
								name = Str(b, "name"), id = Id(b), path = Str(b, "path"), processors = Str(b, "processors"),
								action = action.name, isComposite = Bool(b, "isComposite"), isPartOfComposite = Bool(b, "isPartOfComposite")
							});
						}
					foreach (var kv in bound) kv.Key.bindingArray = kv.Value.ToArray();
					asset.maps.Add(map);
				}
			}
			return asset;
		}
		static string Str(JsonElement e, string key) => e.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		static bool Bool(JsonElement e, string key) => e.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.True;
		static Guid Id(JsonElement e) => Guid.TryParse(Str(e, "id"), out Guid g) ? g : Guid.NewGuid();
	}

	public class InputActionReference : ScriptableObject {
		InputAction m_Action;
		public InputAction action => m_Action;
		public static InputActionReference Create(InputAction action) {
			var r = CreateInstance<InputActionReference>();
			r.m_Action = action;
			r.name = action?.ToString() ?? "";
			return r;
		}
	}
}
