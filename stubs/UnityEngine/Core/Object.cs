// Part of the stand-in for the Unity engine: the object model's base (Object: names, Destroy, Instantiate, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		static int nextId;
		internal int instanceId = ++nextId;
		internal bool destroyed;
		string _name = "";
		public virtual string name { get => _name; set => _name = value; }

		public int GetInstanceID() => instanceId;
		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
		public override int GetHashCode() => instanceId;

		static bool Alive(Object o) => (object)o != null && !o.destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) {
			if (!Alive(a) && !Alive(b)) return true;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) {
			if (!Alive(obj)) return;
			if (t > 0f) { EngineLoop.Schedule(Time.time + t, () => Destroy(obj)); return; }
			EngineLoop.pendingDestroy.Add(obj);
		}
		public static void DestroyImmediate(Object obj) {
			if (!Alive(obj)) return;
			obj.DestroyNow();
		}
		internal virtual void DestroyNow() { destroyed = true; }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// as in Unity, only a root object is kept; for a child it warns and does nothing
			if (go != null && go.transform.parent == null) go.dontDestroy = true;
			else if (go != null) Debug.LogWarning("DontDestroyOnLoad keeps root objects only, not " + go.name + ".");
		}

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type, bool includeInactive) {
			var found = new List<Object>();
			foreach (GameObject go in GameObject.all.ToArray()) {
				if (!go || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) { found.Add(go); continue; }
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && c) found.Add(c);
			}
			foreach (Object asset in EngineLoop.assets)
				if (type.IsInstanceOfType(asset) && asset) found.Add(asset);
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
		public static Object Instantiate(Object original) => Clone(original, null, true, null, null);

		static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) {
			if (!Alive(original)) throw new ArgumentException("Nothing to instantiate: the original is null or destroyed.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null) {
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				EngineLoop.assets.Add(copy);
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = srcGo.CloneTree(map);
			foreach (var pair in map.ToArray()) if (pair.Value is Component c && !(c is Transform)) GameObject.RemapFields(c, map);
			clone.name = srcGo.name + "(Clone)";
			Transform t = clone.transform;
			if (parent != null) t.SetParent(parent, worldStays && position == null);
			if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
			clone.RegisterTree();
			clone.ActivationChanged();
			return original is GameObject ? clone : (Object)map[original];
		}
		internal virtual Object ShallowCopy() {
			var copy = (Object)MemberwiseClone();
			copy.instanceId = ++nextId;
			return copy;
		}
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type) {
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineLoop.assets.Add(so);
			EngineLoop.Call(so, "Awake"); EngineLoop.Call(so, "OnEnable");
			return so;
		}
	}
}
