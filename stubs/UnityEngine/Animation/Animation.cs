// Part of the stand-in for the Unity engine: legacy animation; clips record curves, Animation advances and blends states, writes Transform curves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	/// <summary>
	/// Only two modes exist here and the zero value is Once; Unity's WrapMode also has Default (its
	/// zero value), PingPong and ClampForever.
	/// </summary>
	public enum WrapMode { Once, Loop }

	public sealed class AnimationClip : Object {
		internal sealed class Binding { public string path, property; public Type type; public AnimationCurve curve; }
		List<Binding> bindings = new List<Binding>();
		float? _length;
		public WrapMode wrapMode { get; set; }
		/// <summary>
		/// The flag is only stored, and AddClip and Play take a clip whatever its value; Unity's
		/// Animation component will not play a clip that is not marked legacy.
		/// </summary>
		public bool legacy { get; set; }
		public AnimationClip() { name = ""; }
		// The last key time of its curves, as Unity computes it.
		public float length {
			get {
				if (_length.HasValue) return _length.Value;
				float l = 0f;
				foreach (Binding b in bindings) { Keyframe[] k = b.curve.keys; if (k.Length > 0) l = Math.Max(l, k[k.Length - 1].time); }
				return (_length = l).Value;
			}
		}
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) {
			bindings.RemoveAll(b => b.path == relativePath && b.type == type && b.property == propertyName);
			if (curve != null) bindings.Add(new Binding { path = relativePath ?? "", type = type, property = propertyName, curve = curve });
			_length = null;
		}
		// Flips rotation keys that take the long way round, so that blended quaternions stay on one hemisphere.
		public void EnsureQuaternionContinuity() {
			foreach (var g in bindings.Where(b => b.property.StartsWith("localRotation.")).GroupBy(b => b.path)) {
				Binding[] q = new Binding[4];
				foreach (Binding b in g) q["xyzw".IndexOf(b.property[b.property.Length - 1])] = b;
				if (q.Any(b => b == null)) continue;
				Keyframe[][] keys = q.Select(b => b.curve.keys).ToArray();
				int n = keys.Min(k => k.Length);
				for (int i = 1; i < n; i++) {
					float dot = 0f;
					for (int c = 0; c < 4; c++) dot += keys[c][i - 1].value * keys[c][i].value;
					if (dot < 0f) for (int c = 0; c < 4; c++) { keys[c][i].value = -keys[c][i].value; keys[c][i].inTangent = -keys[c][i].inTangent; keys[c][i].outTangent = -keys[c][i].outTangent; }
				}
				for (int c = 0; c < 4; c++) q[c].curve.keys = keys[c];
			}
		}
		internal IEnumerable<Binding> Bindings => bindings;
		internal override Object ShallowCopy() {
			var c = (AnimationClip)base.ShallowCopy();
			c.bindings = bindings.Select(b => new Binding { path = b.path, property = b.property, type = b.type, curve = new AnimationCurve(b.curve.keys) }).ToList();
			return c;
		}
	}

	public sealed class AnimationState {
		public AnimationClip clip { get; internal set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float length => clip != null ? clip.length : 0f;
		public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
		internal float SampleTime {
			get {
				float l = length;
				if (l <= 0f) return 0f;
				return clip.wrapMode == WrapMode.Loop ? ((time % l) + l) % l : Mathf.Clamp(time, 0f, l);
			}
		}
	}

	public sealed class Animation : Behaviour, IEnumerable {
		static readonly List<Animation> active = new List<Animation>();
		List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
		public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();
		public bool isPlaying => states.Any(s => s.enabled);

		public void AddClip(AnimationClip clip, string newName) {
			if (clip == null) return;
			AnimationState s = this[newName];
			if (s == null) { s = new AnimationState { name = newName }; states.Add(s); }
			s.clip = clip;
		}

		static void Stop(AnimationState s) { s.enabled = false; s.time = 0f; s.weight = 0f; }
		// Stops the other states.
		public bool Play(string animation) {
			AnimationState s = this[animation];
			if (s == null || !isActiveAndEnabled) return false;
			foreach (AnimationState o in states) if (o != s) Stop(o);
			if (!s.enabled) s.time = 0f;
			s.enabled = true; s.weight = 1f;
			return true;
		}
		// Writes the blended pose of the enabled states at their current times.
		public void Sample() {
			var pose = new Pose();
			foreach (AnimationState s in states) if (s.enabled && s.weight > 0f && s.clip != null) pose.Add(s.clip, transform, s.SampleTime, s.weight);
			pose.Apply();
		}

		// The frame step: time advances on enabled states, ended Once clips stop.
		void Step(float dt) {
			foreach (AnimationState s in states.ToArray()) {
				if (!s.enabled) continue;
				s.time += dt * s.speed;
			}
			if (isPlaying) Sample();
			foreach (AnimationState s in states) {
				if (s.enabled && s.clip.wrapMode != WrapMode.Loop && s.length > 0f && (s.speed >= 0f ? s.time >= s.length : s.time <= 0f)) Stop(s);
			}
		}
		internal override void ActiveStateChanged(bool goActive) {
			bool was = isEnabledNow;
			base.ActiveStateChanged(goActive);
			if (was == isEnabledNow) return;
			active.Remove(this);
			if (isEnabledNow && !destroyed) active.Add(this);
		}
		internal override Object ShallowCopy() {
			var a = (Animation)base.ShallowCopy();
			a.states = states.Select(s => new AnimationState { clip = s.clip, name = s.name, enabled = s.enabled, weight = s.weight, time = s.time, speed = s.speed }).ToList();
			return a;
		}
		internal static void StepAll(float dt) {
			foreach (Animation a in active.ToArray()) if (a && a.isActiveAndEnabled) a.Step(dt);
			active.RemoveAll(a => !a);
		}

		// A blended pose: per transform and property, the weighted sum of the clips' values.
		internal sealed class Pose {
			readonly Dictionary<(Transform, string), (float sum, float weight)> values = new Dictionary<(Transform, string), (float, float)>();
			readonly Dictionary<Transform, Quaternion> firstRotation = new Dictionary<Transform, Quaternion>();
			public void Add(AnimationClip clip, Transform root, float time, float weight) {
				// Only curves bound to Transform are applied, and curves on any other type are
				// skipped; Unity's legacy Animation also drives properties of other components.
				foreach (var group in clip.Bindings.Where(b => b.type == typeof(Transform)).GroupBy(b => b.path)) {
					Transform t = string.IsNullOrEmpty(group.Key) ? root : root.Find(group.Key);
					if (t == null) continue;
					var rot = new Dictionary<char, float>();
					foreach (AnimationClip.Binding b in group) {
						int dot = b.property.LastIndexOf('.');
						if (dot < 0) continue;
						string prop = b.property.Substring(0, dot);
						float v = b.curve.Evaluate(time);
						if (prop == "localRotation") rot[b.property[dot + 1]] = v;
						else Accumulate(t, prop + b.property.Substring(dot), v, weight);
					}
					if (rot.Count > 0) {
						Quaternion cur = t.localRotation;
						var q = new Quaternion(rot.TryGetValue('x', out float x) ? x : cur.x, rot.TryGetValue('y', out float y) ? y : cur.y, rot.TryGetValue('z', out float z) ? z : cur.z, rot.TryGetValue('w', out float w) ? w : cur.w);
						if (firstRotation.TryGetValue(t, out Quaternion first)) { if (Quaternion.Dot(first, q) < 0f) q = new Quaternion(-q.x, -q.y, -q.z, -q.w); }
						else firstRotation[t] = q;
						Accumulate(t, "localRotation.x", q.x, weight); Accumulate(t, "localRotation.y", q.y, weight);
						Accumulate(t, "localRotation.z", q.z, weight); Accumulate(t, "localRotation.w", q.w, weight);
					}
				}
			}
			void Accumulate(Transform t, string key, float v, float w) {
				values.TryGetValue((t, key), out var a);
				values[(t, key)] = (a.sum + v * w, a.weight + w);
			}
			bool Get(Transform t, string key, out float v) {
				if (values.TryGetValue((t, key), out var a) && a.weight > 0f) { v = a.sum / a.weight; return true; }
				v = 0f; return false;
			}
			Vector3 Vec(Transform t, string prop, Vector3 cur) =>
				new Vector3(Get(t, prop + ".x", out float x) ? x : cur.x, Get(t, prop + ".y", out float y) ? y : cur.y, Get(t, prop + ".z", out float z) ? z : cur.z);
			public void Apply() {
				foreach (Transform t in values.Keys.Select(k => k.Item1).Distinct().ToArray()) {
					if (!t) continue;
					string[] props = values.Keys.Where(k => k.Item1 == t).Select(k => k.Item2.Substring(0, k.Item2.LastIndexOf('.'))).Distinct().ToArray();
					if (props.Contains("localPosition")) t.localPosition = Vec(t, "localPosition", t.localPosition);
					if (props.Contains("localRotation")) {
						Quaternion cur = t.localRotation;
						var q = new Quaternion(Get(t, "localRotation.x", out float x) ? x : cur.x, Get(t, "localRotation.y", out float y) ? y : cur.y, Get(t, "localRotation.z", out float z) ? z : cur.z, Get(t, "localRotation.w", out float w) ? w : cur.w);
						float m = Mathf.Sqrt(Quaternion.Dot(q, q));
						if (m > 1e-6f) t.localRotation = new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
					}
				}
			}
		}
	}
}
