using System.Linq;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests {
	// Job 40: Main reads the mechs' motions at start (MotionMw.ReadAsDict<Quaternion, Vector3>) through the converters that
	// UnityJsonConverters registers before the scene loads; a frame of the sample motion.zbd arrives with its values in place.
	[Collection("Game")]
	public class UnityJsonConvertersTests {
		[Fact]
		public void MainReadsTheMotionsThroughTheUnityConverters() {
			// Main.reader is filled at startup, hence the Game collection; the rotation floats are
			// compared exactly, so the converters must keep the stored values.
			var frame = Main.reader.motions["annihilator_walk"].parts.Single(p => p.name == "lthigh").frames[1];
			Assert.Equal(new Vector3(-1.25f, 0f, 0f), frame.translation);
			Assert.Equal(new[] { 0.174f, 0f, 0f, 0.985f }, new[] { frame.rotation.x, frame.rotation.y, frame.rotation.z, frame.rotation.w });
		}
	}
}
