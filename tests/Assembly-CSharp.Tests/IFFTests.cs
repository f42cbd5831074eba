using System;
using Xunit;

namespace AssemblyCSharp.Tests {
	// The teams it makes join the game's IFF.teams (GameFixture); it takes them out again, so that no other test sees them.
	[Collection("Game")]
	public class IFFTests : IDisposable {
		/// <summary>
		/// xunit makes a new instance for each test, so this is the count before that test.
		/// </summary>
		readonly int gameTeams = IFF.teams.Count;
		public void Dispose() {
			// New teams take ids from that count upward, so removing down to gameTeams leaves only
			// the game's own teams.
			for (int id = IFF.teams.Count - 1; id >= gameTeams; id--) IFF.teams.Remove(id);
		}

		[Fact]
		public void BelligeranceIsOneSidedUnlessMutualAndSwitchesSides() {
			var a = new IFF("House Steiner", "Steiner", "LA", IFF.TeamType.InnerSphere);
			var b = new IFF("Clan Jade Falcon", "Falcon", "CJF", IFF.TeamType.Clan);
			Assert.True(a.IsAllied(a));
			a.SetBelligerance(b, IFF.Belligerance.Enemy);
			Assert.True(a.IsEnemy(b));
			Assert.False(b.IsEnemy(a));
			// true sets the stance on both sides.
			a.SetBelligerance(b, IFF.Belligerance.Allied, true);
			Assert.False(a.IsEnemy(b));
			Assert.True(a.IsAllied(b) && b.IsAllied(a));
			a.SetBelligerance(b, IFF.Belligerance.Neutral, true);
			Assert.False(a.IsAllied(b) || a.IsEnemy(b) || b.IsAllied(a));
			// A null team is never an enemy.
			Assert.False(a.IsEnemy(null));
			Assert.Equal(b.id, IFF.GetTeam("CJF"));
			Assert.Equal(-1, IFF.GetTeam("nobody"));
		}
	}
}
