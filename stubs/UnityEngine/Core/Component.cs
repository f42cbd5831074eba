// Part of the stand-in for the Unity engine: Component, Behaviour and MonoBehaviour with their lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		internal override void DestroyNow() {
			if (destroyed) return;
			// Destroying a Transform here destroys its whole GameObject; Unity refuses to destroy
			// a Transform component and logs an error.
			if (this is Transform) { gameObject.DestroyNow(); return; }
			if (this is Behaviour b && gameObject.activeInHierarchy) b.ActiveStateChanged(false);
			if (this is MonoBehaviour m && m.awoken) EngineLoop.Call(m, "OnDestroy");
			base.DestroyNow();
			gameObject.components.Remove(this);
		}
	}

	public class Behaviour : Component {
		bool _enabled = true;
		internal bool awoken, isEnabledNow;
		public bool enabled {
			get => _enabled;
			set { if (_enabled == value) return; _enabled = value; if (gameObject != null) ActiveStateChanged(gameObject.activeInHierarchy); }
		}
		public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy && !destroyed;
		internal void ResetActiveState() { awoken = false; isEnabledNow = false; }
		internal virtual void ActiveStateChanged(bool goActive) {
			if (destroyed) return;
			if (goActive && !awoken) {
				awoken = true;
				EngineLoop.Awoke(this);
			}
			bool now = goActive && _enabled;
			if (now == isEnabledNow) return;
			isEnabledNow = now;
			if (now) EngineLoop.Enabled(this); else EngineLoop.Disabled(this, goActive);
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		internal List<Coroutine> coroutines = new List<Coroutine>();
		internal void ResetRuntimeState() {
			started = false;
			coroutines = new List<Coroutine>();
		}

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (gameObject == null || !gameObject.activeInHierarchy) {
				Debug.LogError("No coroutine on the inactive object " + name + ".");
				return null;
			}
			var co = new Coroutine(this, routine);
			coroutines.Add(co);
			co.Step(EngineLoop.Phase.Immediate);
			return co;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; coroutines.Remove(routine); } }
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) StopCoroutine(c); }

		public void Invoke(string methodName, float time) => EngineLoop.Schedule(Time.time + time, () => { EngineLoop.Call(this, methodName); }, this);
	}
}
