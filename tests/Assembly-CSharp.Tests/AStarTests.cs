using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests {
	public class ConversionsTests {
		[Fact]
		public void ToUnityMapsVectorsRangesAndActivations() {
			Assert.Equal(new Vector3(1, 2, 3), new Mech3DotNet.Types.Vec3(1, 2, 3).ToUnity());
			Assert.Equal(Vector3.zero, ((Mech3DotNet.Types.Vec3?)null).ToUnity());
			Assert.Equal(new Vector2(5, 9), new Mech3DotNet.Types.Range(5, 9).ToUnity());
			Assert.Equal(AnimDef.AnimActivation.WeaponOrCollideHit, Mech3DotNet.Types.Anim.AnimActivation.WeaponOrCollideHit.ToUnity());
			Assert.Equal(AnimDef.AnimActivation.OnStartup, Mech3DotNet.Types.Anim.AnimActivation.OnStartup.ToUnity());
			Assert.Equal(AnimDef.SeqActivation.OnCall, Mech3DotNet.Types.Anim.SeqActivation.OnCall.ToUnity());
			Assert.Equal(AnimDef.SeqActivation.Initial, Mech3DotNet.Types.Anim.SeqActivation.Initial.ToUnity());
		}
	}
}
