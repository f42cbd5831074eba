// Part of the stand-in for the Unity engine: particle systems keep their settings and a count of live particles each frame; they draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum ParticleSystemRenderMode { Billboard, Mesh }
	public enum ParticleSystemStopAction { None, Destroy }

	// The scripts give every curve as a constant.
	public struct MinMaxCurve {
		public float constantMax { get; set; }
		public MinMaxCurve(float constant) : this() { constantMax = constant; }
		public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
	}

	// The scripts give a color, which nothing reads back.
	public struct MinMaxGradient {
		public MinMaxGradient(Color color) { }
		public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
	}

	public sealed class ParticleSystem : Component {
		// Settings (plain fields, so that copies made by Instantiate carry them); a system the scripts leave as it is loops and emits nothing.
		float _duration, _emitted, _time;
		bool _loop = true;
		MinMaxCurve _startLifetime, _rateOverTime, _rateOverDistance;
		MinMaxGradient _startColor;
		ParticleSystemStopAction _stopAction;
		// State.
		bool playing, emitting, awake;
		Vector3 lastPosition;
		List<float> lives = new List<float>();

		public struct MainModule {
			readonly ParticleSystem s;
			internal MainModule(ParticleSystem s) { this.s = s; }
			public float duration { get => s._duration; set => s._duration = value; }
			public bool loop { get => s._loop; set => s._loop = value; }
			public MinMaxCurve startLifetime { get => s._startLifetime; set => s._startLifetime = value; }
			public MinMaxGradient startColor { get => s._startColor; set => s._startColor = value; }
			public ParticleSystemStopAction stopAction { get => s._stopAction; set => s._stopAction = value; }
		}
		public struct EmissionModule {
			readonly ParticleSystem s;
			internal EmissionModule(ParticleSystem s) { this.s = s; }
			public MinMaxCurve rateOverTime { get => s._rateOverTime; set => s._rateOverTime = value; }
			public MinMaxCurve rateOverDistance { get => s._rateOverDistance; set => s._rateOverDistance = value; }
		}
		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);

		public bool isPlaying => playing;
		public bool isStopped => !playing;

		IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>(true).Where(c => c != this);
		IEnumerable<ParticleSystem> Self(bool withChildren) => withChildren ? new[] { this }.Concat(Children()) : new[] { this };
		public void Play() => Play(true);
		public void Play(bool withChildren) {
			foreach (ParticleSystem p in Self(withChildren)) {
				p.awake = true;
				if (p.playing && p.emitting) continue;
				p.playing = true; p.emitting = true; p._time = 0f; p._emitted = 0f; p.lastPosition = p.transform.position;
			}
		}
		// Stops emitting, here and in the children; the live particles age out.
		public void Stop() {
			foreach (ParticleSystem p in Self(true)) {
				p.awake = true; p.emitting = false;
				if (p.lives.Count == 0) p.Stopped();
			}
		}
		void Emit(int count) {
			awake = true;
			for (int i = 0; i < count; i++) lives.Add(Math.Max(0f, _startLifetime.constantMax));
		}
		void Stopped() {
			bool was = playing;
			playing = false; emitting = false;
			if (!was) return;
			if (_stopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
		}
		void Step(float dt) {
			if (!playing && lives.Count == 0) return;
			for (int i = lives.Count - 1; i >= 0; i--) { lives[i] -= dt; if (lives[i] <= 0f) lives.RemoveAt(i); }
			if (playing && emitting) {
				_time += dt;
				Vector3 here = transform.position;
				_emitted += _rateOverTime.constantMax * Math.Min(dt, _time) + _rateOverDistance.constantMax * (here - lastPosition).magnitude;
				int n = (int)_emitted;
				_emitted -= n;
				Emit(n);
				lastPosition = here;
				if (!_loop && _time >= _duration) emitting = false;
			}
			if (!emitting && lives.Count == 0) Stopped();
		}
		internal override Object ShallowCopy() {
			var p = (ParticleSystem)base.ShallowCopy();
			p.lives = new List<float>(); p.playing = p.emitting = p.awake = false; p._time = p._emitted = 0f;
			return p;
		}

		static HashSet<ParticleSystem> live = new HashSet<ParticleSystem>();
		// The frame step: systems that just became active play (unless the code already drove them);
		// systems that went inactive stop and clear; the others emit and age their particles.
		internal static void StepAll(float dt) {
			var now = new HashSet<ParticleSystem>(Physics.Live<ParticleSystem>());
			foreach (ParticleSystem p in live) if (!now.Contains(p) && p) { p.lives.Clear(); p.playing = p.emitting = p.awake = false; }
			live = now;
			foreach (ParticleSystem p in now.ToArray()) {
				if (!p) continue;
				if (!p.awake) { p.awake = true; if (!p.playing) p.Play(false); continue; }
				p.Step(dt);
			}
		}
	}

	public sealed class ParticleSystemRenderer : Renderer {
		public ParticleSystemRenderMode renderMode { get; set; }
		public Mesh mesh { get; set; }
		public Material trailMaterial { get; set; }
	}
}
