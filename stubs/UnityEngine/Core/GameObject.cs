// Part of the stand-in for the Unity engine: GameObject with active state, layers, tags and components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool dontDestroy, isAsset;
		bool _activeSelf = true;
		public int layer;
		/// <summary>
		/// Tag and layer are plain fields that take any value, and CompareTag only compares
		/// strings; Unity throws when a tag that is not defined is assigned, reports an error when
		/// CompareTag gets one, and reports a layer outside 0 to 31.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("GameObject") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components) {
			this.name = name;
			var t = typeof(RectTransform).IsAssignableFrom(components.FirstOrDefault() ?? typeof(object)) ? new RectTransform() : new Transform();
			Attach(t);
			all.Add(this);
			foreach (Type c in components) if (!(c == typeof(Transform) || c == typeof(RectTransform))) AddComponent(c);
		}
		internal GameObject(string name, bool register) { this.name = name; }

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeInHierarchy => !destroyed && !isAsset && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) {
			if (_activeSelf == value) return;
			_activeSelf = value;
			ActivationChanged();
		}
		internal void ActivationChanged() {
			bool active = activeInHierarchy;
			foreach (Component c in components.ToArray()) (c as Behaviour)?.ActiveStateChanged(active);
			foreach (Transform child in transform.children.ToArray())
				if (child.gameObject._activeSelf) child.gameObject.ActivationChanged();
		}

		internal void Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			if (type == typeof(RectTransform) && !(transform is RectTransform)) {
				var rt = new RectTransform();
				transform.CopyTo(rt);
				components[0] = rt; rt.gameObject = this;
				return rt;
			}
			// Any type is created and attached here, a second Transform included; Unity refuses to
			// add a component that the object already has when only one is allowed, such as
			// Transform.
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (c is Behaviour b) b.ActiveStateChanged(activeInHierarchy);
			return c;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
			var found = new List<Component>();
			Collect(type, includeInactive, found);
			return found.ToArray();
		}
		void Collect(Type type, bool includeInactive, List<Component> found) {
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(GetComponents(type));
			foreach (Transform child in transform.children) child.gameObject.Collect(type, includeInactive, found);
		}
		public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false) {
			var found = new List<Component>();
			for (Transform t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents(type));
			return found.ToArray();
		}
		public bool CompareTag(string tag) => this.tag == tag;

		public static GameObject CreatePrimitive(PrimitiveType type) => Mesh.CreatePrimitive(type);

		internal override void DestroyNow() {
			if (destroyed) return;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
			bool wasActive = activeInHierarchy;
			foreach (Component c in components.ToArray().Reverse()) {
				if (c is Behaviour b && wasActive) b.ActiveStateChanged(false);
				if (c is MonoBehaviour m && m.awoken) EngineLoop.Call(m, "OnDestroy");
				c.destroyed = true;
			}
			base.DestroyNow();
			transform.SetParent(null, false);
			all.Remove(this);
		}

		// Instantiate: copies the tree; fields that point into the copied tree are pointed at the copies.
		internal GameObject CloneTree(Dictionary<object, object> map) {
			var clone = new GameObject(name, false) { layer = layer, tag = tag, _activeSelf = _activeSelf, dontDestroy = false };
			map[this] = clone;
			foreach (Component c in components) {
				var copy = (Component)c.ShallowCopy();
				copy.gameObject = clone;
				if (copy is MonoBehaviour mb) mb.ResetRuntimeState();
				if (copy is Behaviour b) b.ResetActiveState();
				clone.components.Add(copy);
				map[c] = copy;
			}
			clone.transform.children = new List<Transform>();
			clone.transform.parentInternal = null;
			foreach (Transform child in transform.children) {
				GameObject cc = child.gameObject.CloneTree(map);
				cc.transform.parentInternal = clone.transform;
				clone.transform.children.Add(cc.transform);
			}
			return clone;
		}
		internal void RegisterTree() {
			all.Add(this);
			foreach (Transform child in transform.children) child.gameObject.RegisterTree();
		}
		/// <summary>
		/// Every non-readonly instance field, private or not, is remapped here; Unity's Instantiate
		/// copies and remaps only serialized fields.
		/// </summary>
		internal static void RemapFields(Component c, Dictionary<object, object> map) {
			for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly) continue;
					object v = f.GetValue(c);
					if (v == null) continue;
					if (v is Object && map.TryGetValue(v, out object nv)) f.SetValue(c, nv);
					else if (v is Events.UnityEventBase ev) f.SetValue(c, ev.CloneWith(o => o != null && map.TryGetValue(o, out object no) ? no : o));
					else if (v is Array arr) {
						var copy = (Array)arr.Clone();
						for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) is object e && map.TryGetValue(e, out object ne)) copy.SetValue(ne, i);
						f.SetValue(c, copy);
					} else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
						var copy = (IList)Activator.CreateInstance(v.GetType());
						foreach (object e in list) copy.Add(e != null && map.TryGetValue(e, out object ne) ? ne : e);
						f.SetValue(c, copy);
					}
				}
		}
	}
}
