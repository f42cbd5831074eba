// Part of the stand-in for the Unity engine: the attributes the scripts carry.
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
	/// <summary>
	/// The header text is dropped here; Unity keeps it in the header field.
	/// </summary>
	public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
	public sealed class SpaceAttribute : PropertyAttribute { }
	public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
		public RuntimeInitializeLoadType loadType { get; }
		public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
	}
}
