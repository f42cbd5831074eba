// Part of the stand-in for the Unity engine: the player loop (Awake/OnEnable/Start/FixedUpdate/Update/
// coroutines/LateUpdate/OnGUI/end of frame/Destroy), driven one frame at a time by the player or a test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class EngineLoop {
		public enum Phase { Immediate, Update, EndOfFrame }
		class Timer { public float at; public Action action; public Object owner; }

		internal static readonly List<Object> assets = new List<Object>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
		static readonly List<Timer> timers = new List<Timer>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static float fixedAccumulator;

		/// <summary>Set by Application.Quit; the player stops its loop.</summary>
		public static bool quitRequested;
		/// <summary>What the player does for SceneManager.LoadScene (creates the scene's root object again).</summary>
		public static Action<string> sceneLoader;
		/// <summary>Called each frame before the scripts run, so the player can feed input.</summary>
		public static event Action beforeFrame;

		public static MethodInfo Find(Type type, string name, int args = 0) {
			if (methods.TryGetValue((type, name + args), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
			return methods[(type, name + args)] = m;
		}
		public static object Call(object target, string name, object arg = null) {
			MethodInfo m = Find(target.GetType(), name, arg == null ? 0 : 1) ?? (arg == null ? Find(target.GetType(), name, 1) : null);
			if (m == null) return null;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void Awoke(Behaviour b) {
			if (!(b is MonoBehaviour m)) return;
			behaviours.Add(m);
			Call(m, "Awake");
		}
		internal static void Enabled(Behaviour b) {
			if (!(b is MonoBehaviour m)) return;
			Call(m, "OnEnable");
			if (!m.started && !toStart.Contains(m)) toStart.Add(m);
		}
		internal static void Disabled(Behaviour b, bool goStillActive) {
			if (!(b is MonoBehaviour m)) return;
			if (!goStillActive) m.StopAllCoroutines();
			Call(m, "OnDisable");
		}

		internal static void Schedule(float at, Action action, Object owner = null) => timers.Add(new Timer { at = at, action = action, owner = owner });

		static void RunStarts() {
			while (toStart.Count > 0) {
				MonoBehaviour m = toStart[0];
				toStart.RemoveAt(0);
				if (m.started || !m || !m.isActiveAndEnabled) continue;
				m.started = true;
				if (Call(m, "Start") is IEnumerator e) m.StartCoroutine(e);
			}
		}
		static MonoBehaviour[] Live() => behaviours.Where(b => b && b.isActiveAndEnabled && b.started).ToArray();
		static void Each(string method) {
			foreach (MonoBehaviour m in Live()) if (m && m.isActiveAndEnabled && Find(m.GetType(), method) != null) Call(m, method);
		}
		static void StepCoroutines(Phase phase) {
			foreach (MonoBehaviour m in behaviours.ToArray())
				if (m && m.gameObject.activeInHierarchy)
					foreach (Coroutine c in m.coroutines.ToArray()) c.Step(phase);
		}

		/// <summary>Runs one frame of the player loop on the fixed time step.</summary>
		public static void Frame() {
			beforeFrame?.Invoke();
			RunStarts();
			Time.BeginFrame();
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime) {
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixed = true;
				Each("FixedUpdate");
				EngineSystems.AfterFixedUpdate();
				Time.inFixed = false;
			}
			RunStarts();
			Each("Update");
			foreach (Timer t in timers.ToArray()) {
				if (t.owner is Object o && !o) { timers.Remove(t); continue; }
				if (t.at > Time.time) continue;
				timers.Remove(t);
				t.action();
			}
			StepCoroutines(Phase.Update);
			EngineSystems.AfterUpdate();
			Each("LateUpdate");
			GUI.BeginFrame();
			// OnGUI runs once per frame for each script here, while Unity calls it once per GUI
			// event, with at least a layout pass and a repaint pass each frame, so code that
			// counts its calls or reads the event type will behave differently.
			foreach (MonoBehaviour m in Live()) if (m && m.isActiveAndEnabled && Find(m.GetType(), "OnGUI") != null) { GUI.BeginScript(); Call(m, "OnGUI"); }
			GUI.EndFrame();
			StepCoroutines(Phase.EndOfFrame);
			// Objects handed to Destroy this frame are removed only here, after OnGUI and
			// end-of-frame coroutines, so those still see them alive; Unity removes them after the
			// Update loop, before rendering, which comes ahead of both. A Destroy called from
			// OnGUI or an end-of-frame coroutine is still handled in this frame, because the loop
			// in DestroyPending repeats until nothing is pending.
			DestroyPending();
		}
		static void DestroyPending() {
			while (pendingDestroy.Count > 0) {
				Object[] now = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in now) if (o) o.DestroyNow();
			}
			behaviours.RemoveAll(b => b.destroyed);
		}

		/// <summary>Unloads every object but those kept with DontDestroyOnLoad (SceneManager.LoadScene).</summary>
		public static void UnloadScene() {
			foreach (GameObject go in GameObject.all.Where(g => g.transform.parent == null && !g.dontDestroy).ToArray()) go.DestroyNow();
			toStart.RemoveAll(b => b.destroyed);
		}
		/// <summary>Calls OnApplicationQuit, then tears the scene down (end of play).</summary>
		public static void Shutdown() {
			foreach (MonoBehaviour m in behaviours.Where(b => b).ToArray()) Call(m, "OnApplicationQuit");
			foreach (GameObject go in GameObject.all.Where(g => g.transform.parent == null).ToArray()) go.DestroyNow();
			behaviours.Clear(); toStart.Clear(); timers.Clear(); pendingDestroy.Clear();
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction {
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		object waiting;
		float waitUntil;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			stack.Push(routine);
		}

		bool Ready(EngineLoop.Phase phase) {
			switch (waiting) {
				case null: return phase == EngineLoop.Phase.Update || phase == EngineLoop.Phase.Immediate;
				case WaitForEndOfFrame _: return phase == EngineLoop.Phase.EndOfFrame;
				case WaitForSeconds _: return phase == EngineLoop.Phase.Update && Time.time >= waitUntil;
				case Coroutine c: return c.done && phase == EngineLoop.Phase.Update;
				default: return phase == EngineLoop.Phase.Update;
			}
		}

		internal void Step(EngineLoop.Phase phase) {
			if (done || (phase != EngineLoop.Phase.Immediate && !Ready(phase))) return;
			waiting = null;
			while (stack.Count > 0) {
				IEnumerator top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					Finish();
					return;
				}
				if (done) return;
				if (!more) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				waiting = y;
				if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
				return;
			}
			Finish();
		}
		void Finish() {
			done = true;
			owner.coroutines.Remove(this);
		}
	}
}
