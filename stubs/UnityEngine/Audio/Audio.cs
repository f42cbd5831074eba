// Part of the stand-in for the Unity engine: silent audio; clips hold their length (no samples: nothing reads them), sources keep play state on the frame clock and log what they played.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio {
	// The scripts name this namespace in a using and call nothing of it; one type makes it exist.
	public class AudioMixer : Object { }
}

namespace UnityEngine {
	public enum AudioRolloffMode { Logarithmic = 0 }

	public sealed class AudioClip : Object {
		public int samples { get; private set; }
		public int frequency { get; private set; } = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0f;
		AudioClip() { }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			if (channels <= 0 || frequency <= 0 || lengthSamples <= 0) throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive");
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
		public bool SetData(float[] data, int offsetSamples) => offsetSamples >= 0 && offsetSamples <= samples;
	}

	public sealed class AudioListener : Behaviour { }

	public sealed class AudioSource : Behaviour {
		// Every Play/PlayOneShot/PlayClipAtPoint, as "clip name": what the sources played, for a check to read.
		public static readonly List<string> playLog = new List<string>();
		public AudioClip clip { get; set; }
		public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
		float _volume = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public bool bypassEffects { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }

		bool playing;
		float startAt, offset;
		List<float> oneShotsUntil = new List<float>();
		// Audio runs on the player's frame clock.
		static float Now => Time.unscaledTime;
		float Rate => Math.Abs(pitch) < 1e-6f ? 1e-6f : Math.Abs(pitch);

		float Position {
			get {
				if (clip == null) return 0f;
				float p = offset + (Now - startAt) * Rate;
				if (p < 0f) return 0f;
				return loop && clip.length > 0f ? p % clip.length : Math.Min(p, clip.length);
			}
		}
		bool ClipSounding => playing && clip != null && (loop || offset + (Now - startAt) * Rate < clip.length);
		public bool isPlaying {
			get {
				if (!isActiveAndEnabled) return false;
				oneShotsUntil.RemoveAll(t => t <= Now);
				return ClipSounding || oneShotsUntil.Count > 0;
			}
		}
		public float time {
			get => playing ? Position : offset;
			set { offset = value; startAt = Now; }
		}

		public void Play() => PlayDelayed(0f);
		// The delay is in samples at 44100 Hz, as in Unity.
		public void Play(ulong delay) => PlayDelayed(delay / 44100f);
		public void PlayDelayed(float delay) {
			if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
			if (clip == null) return;
			playing = true; offset = 0f; startAt = Now + delay;
			playLog.Add(clip.name);
		}
		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
		public void PlayOneShot(AudioClip clip, float volumeScale) {
			if (clip == null || !isActiveAndEnabled) return;
			oneShotsUntil.Add(Now + clip.length / Rate);
			playLog.Add(clip.name);
		}
		public void Stop() { playing = false; offset = 0f; oneShotsUntil.Clear(); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) {
			if (clip == null) return;
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip; source.spatialBlend = 1f; source.volume = volume;
			source.Play();
			Destroy(go, clip.length);
		}
		internal override void ActiveStateChanged(bool goActive) {
			bool was = isEnabledNow;
			base.ActiveStateChanged(goActive);
			if (was == isEnabledNow) return;
			if (!isEnabledNow) Stop();
			else if (playOnAwake && clip != null) Play();
		}
		internal override Object ShallowCopy() {
			var s = (AudioSource)base.ShallowCopy();
			s.oneShotsUntil = new List<float>(); s.playing = false;
			return s;
		}
	}
}
