// Part of the stand-in for the Unity engine: Time on a fixed frame step (UNITY_FRAME_STEP seconds, 1/60 unless set).
using System;

namespace UnityEngine {
	public static class Time {
		static readonly float step = float.TryParse(Environment.GetEnvironmentVariable("UNITY_FRAME_STEP"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s) && s > 0 ? s : 1f / 60f;
		static float _time;
		internal static bool inFixed;
		public static float fixedDeltaTime = 0.02f;
		public static float fixedTime { get; internal set; }
		public static float time => inFixed ? fixedTime : _time;
		public static float deltaTime => inFixed ? fixedDeltaTime : step;
		public static float unscaledDeltaTime => step;
		public static float unscaledTime => _time;
		internal static void BeginFrame() => _time += step;
	}
}
