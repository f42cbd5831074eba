// Part of the stand-in for the Unity engine: the steps of physics, animation and particles that the player loop runs.
namespace UnityEngine {
	internal static class EngineSystems {
		// After each FixedUpdate: trigger and collision messages go out.
		internal static void AfterFixedUpdate() => Physics.FixedStep();
		// After Update and its coroutines, before LateUpdate: legacy animations advance and write their pose, particles age.
		internal static void AfterUpdate() {
			Animation.StepAll(Time.deltaTime);
			ParticleSystem.StepAll(Time.deltaTime);
		}
	}
}
