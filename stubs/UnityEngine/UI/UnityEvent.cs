// Part of the stand-in for the Unity engine: UnityEvents keep their listeners and call them on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public abstract class UnityEventBase {
		// The calls the scene or prefab wired (a target component and a method name); a clone points them at its own copies.
		internal List<(Object target, string method)> persistent = new List<(Object, string)>();
		internal void InvokePersistent(object arg) {
			foreach (var (target, method) in persistent.ToArray())
				if (target) EngineLoop.Call(target, method, EngineLoop.Find(target.GetType(), method, 1) != null ? arg : null);
		}
		internal UnityEventBase CloneWith(Func<object, object> remap) {
			var copy = (UnityEventBase)Activator.CreateInstance(GetType());
			foreach (var (target, method) in persistent) copy.persistent.Add(((Object)remap(target), method));
			return copy;
		}
	}
	[Serializable] public class UnityEvent : UnityEventBase {
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void RemoveAllListeners() => calls.Clear();
		public void Invoke() { InvokePersistent(null); foreach (UnityAction c in calls.ToArray()) c(); }
	}
	[Serializable] public abstract class UnityEvent<T0> : UnityEventBase {
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void RemoveAllListeners() => calls.Clear();
		public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
	}
}
