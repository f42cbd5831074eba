using System.Collections.Generic;
using System.Reflection;
using Mech3DotNet.Exchange;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests {
	public class UnityJsonConvertersTests {
		// The project's converters, plugged in as the player does before the scene, carry Unity types through Exchange.
		[Fact]
		public void Vector3AndQuaternionRoundTripThroughExchange() {
			typeof(UnityJsonConverters).GetMethod("SetupConverters", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			var v = new Vector3(1.5f, -2f, 1e6f);
			string json = Serializer.Serialize(v);
			Assert.Contains("\"x\"", json);
			Assert.Equal(v, Deserializer.Deserialize<Vector3>(json));
			var q = new Quaternion(0.1f, -0.2f, 0.3f, 0.927f);
			Quaternion back = Deserializer.Deserialize<Quaternion>(Serializer.Serialize(q));
			Assert.Equal(new[] { q.x, q.y, q.z, q.w }, new[] { back.x, back.y, back.z, back.w });
			var list = new List<Vector3> { Vector3.up, Vector3.left };
			Assert.Equal(list, Deserializer.Deserialize<List<Vector3>>(Serializer.Serialize(list)));
			Assert.Throws<UnknownFieldException>(() => Deserializer.Deserialize<Vector3>("{\"x\":1,\"y\":2,\"z\":3,\"w\":4}"));
		}
	}
}
