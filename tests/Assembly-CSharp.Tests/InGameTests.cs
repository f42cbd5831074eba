using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests {
	// In a mission: Instant Action on the sample world c1 (mission readerm1: the player at 0,0,-100 facing the turret gunturret01
	// 250 m ahead, and an AI Owens that comes for the player over the net net_patrol).
	public class InGameTests {
		// The figure on the line before the label (a weapon's ammo before "SSRM AMMO", the speed before "KMPH"), NaN if none.
		static float Before(string screen, string label) {
			string[] lines = screen.Split('\n');
			int at = Array.IndexOf(lines, label);
			return at > 0 && float.TryParse(lines[at - 1], out float f) ? f : float.NaN;
		}
		static int Heat(string screen) {
			Match m = Regex.Match(screen, @"^Heat: (\d+)$", RegexOptions.Multiline);
			return m.Success ? int.Parse(m.Groups[1].Value) : 0;
		}
		// Every answer of the console's coord, in order.
		static Vector3[] Coords(string screen) => Regex.Matches(screen, @"coord (-?[\d.E-]+),(-?[\d.E-]+),(-?[\d.E-]+)")
			.Select(m => new Vector3(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value), float.Parse(m.Groups[3].Value))).ToArray();

		// Jobs 29-32 and 34 through the player, in an Owens Jumper (ER medium lasers in group 1, an SSRM4 and an LRM5 in group 2,
		// jump jets). With debugdamage on, the lasers aimed at the turret put their damage in the HUD dock (31) while the heat
		// figure rises, and the heat sinks bring it back to 0 (32). Group 2's key fires the SSRM4 once; in linked fire mode the
		// trigger fires the one selected weapon (the LRM5), in group mode, with Next weapon moved on to group 2, the whole group
		// (30); the ammo figures follow (34). Full throttle shows the top speed; turning on the way and stopping leaves the mech
		// off its straight line ahead, and the jump jets lift it off the ground until it lands again (29).
		[Fact]
		public void AnOwensJumperHitsTheTurretHeatsFiresByGroupAndModeDrivesAndJumps() {
			using var game = new PlayerProcess("Game");
			game.Send("wait 100", "click M E C H L A B", "wait 60", "click Owens 35", "wait 10", "click Jumper", "wait 10", "key Escape", "wait 30",
				"click I N S T A N T   A C T I O N", "wait 60", "click LAUNCH");
			string s = game.ScreenUntil(x => x.Contains("KMPH") && x.Contains("SSRM AMMO"), 120);
			Assert.Equal((100f, 120f, 0f), (Before(s, "SSRM AMMO"), Before(s, "LRM AMMO"), Before(s, "KMPH")));

			game.Send("key Backquote", "wait 10", "type InputField(Clone) debugdamage on", "type InputField(Clone) coord", "key Backquote", "wait 10",
				"mouse 640 347", "wait 2", "hold F1", "wait 20");
			s = game.ScreenUntil(x => Heat(x) > 0, 60);
			Assert.InRange(Heat(s), 1, 20);
			game.Send("release F1");
			s = game.ScreenUntil(x => x.Contains("ER M LAS damage: "), 60);
			Assert.Matches(@"(?m)^ER M LAS damage: [1-9]", s);
			Assert.Contains("Heat: 0", game.ScreenUntil(x => x.Contains("Heat: 0"), 60));

			game.Send("key F2");
			s = game.ScreenUntil(x => Before(x, "SSRM AMMO") < 100, 60);
			Assert.Equal((96f, 120f), (Before(s, "SSRM AMMO"), Before(s, "LRM AMMO")));
			game.Send("key leftButton");
			s = game.ScreenUntil(x => Before(x, "LRM AMMO") < 120, 60);
			Assert.Equal((96f, 115f), (Before(s, "SSRM AMMO"), Before(s, "LRM AMMO")));
			game.Send("key backslash", "key rightBracket", "wait 2", "key rightBracket", "wait 2", "key leftButton");
			s = game.ScreenUntil(x => Before(x, "SSRM AMMO") < 96 && Before(x, "LRM AMMO") < 115, 60);
			Assert.Equal((92f, 110f), (Before(s, "SSRM AMMO"), Before(s, "LRM AMMO")));

			game.Send("key 0");
			Assert.Equal(97.2f, Before(game.ScreenUntil(x => Before(x, "KMPH") == 97.2f, 60), "KMPH"));
			game.Send("hold D", "wait 60", "release D", "key 1");
			Assert.Equal(0f, Before(game.ScreenUntil(x => Before(x, "KMPH") == 0f, 60), "KMPH"));
			game.Send("key Backquote", "wait 10", "type InputField(Clone) coord", "key Backquote", "wait 10",
				"hold Space", "wait 30", "key Backquote", "wait 5", "type InputField(Clone) coord", "release Space", "key Backquote", "wait 200",
				"key Backquote", "wait 10", "type InputField(Clone) coord");
			Vector3[] at = Coords(game.ScreenUntil(x => Coords(x).Length == 4, 60));
			Assert.Equal(new Vector3(0, 0, -100), at[0]);
			Assert.True(at[1].z > -90f && at[1].x != 0f && at[1].y == 0f, "moved: " + at[1]);
			Assert.True(at[2].y > 1f && at[3].y == 0f, "jumped and landed: " + at[2] + " " + at[3]);
		}
	}

	// Jobs 31, 33, 35, 37 and the turret of 36 in the game started in this process (GameFixture), played through its inputs in a
	// Mad Cat Prime; what they do to the other units is read off those units.
	[Collection("Game")]
	public class InGameUnitsTests {
		// limbs first: a lost limb passes its damage on into its torso's structure, past that torso's armour
		static readonly Critical.MechPart[] parts = { Critical.MechPart.ArmL, Critical.MechPart.ArmR, Critical.MechPart.LegL, Critical.MechPart.LegR,
			Critical.MechPart.TorsoL, Critical.MechPart.TorsoR, Critical.MechPart.TorsoC, Critical.MechPart.Head };
		static readonly Dictionary<Critical.MechPart, Critical.ArmorPointLocation> front = new Dictionary<Critical.MechPart, Critical.ArmorPointLocation> {
			{ Critical.MechPart.Head, Critical.ArmorPointLocation.Head }, { Critical.MechPart.TorsoC, Critical.ArmorPointLocation.TorsoC },
			{ Critical.MechPart.TorsoL, Critical.ArmorPointLocation.TorsoL }, { Critical.MechPart.TorsoR, Critical.ArmorPointLocation.TorsoR },
			{ Critical.MechPart.ArmL, Critical.ArmorPointLocation.ArmL }, { Critical.MechPart.ArmR, Critical.ArmorPointLocation.ArmR },
			{ Critical.MechPart.LegL, Critical.ArmorPointLocation.LegL }, { Critical.MechPart.LegR, Critical.ArmorPointLocation.LegR } };

		// Runs frames until done (at most frames of them), moving the mouse onto the point each frame when one is given.
		static bool Run(Func<bool> done, int frames, Func<Vector3> aim = null) {
			for (int i = 0; i < frames && !done(); i++) {
				if (aim != null) { Vector3 p = Camera.main.WorldToScreenPoint(aim()); InputHost.MoveMouse(p.x, p.y); }
				EngineLoop.Frame();
			}
			return done();
		}

		// The AI Owens takes the AStar way over the world's net towards the player: its waypoints are the net's nodes, each next to
		// the one before, and it reaches the first before heading for the second (37); the large lasers held on its torso there, out
		// of its own missiles' reach, take its torso armour (31). The lasers (groups 1 and 2) held on the turret bring it down and its
		// destroy animation swaps it for its wreck (36); the heat they leave shuts the mech down until it cools. Next Enemy targets
		// Owens, whose damage panel the HUD shows; it is on the radar (33). Held on Owens, the lasers fill a part's armour, then go
		// into its structure and destroy a critical there (31). Betty announces the power-up, the critical heat, the shutdown and the
		// group fire mode (35). A leg actuator destroyed unsteadies the mech once.
		[Fact]
		public void OwensFollowsTheNetAndThePlayersShotsBringDownTheTurretAndOwensAsBettyAnnounces() {
			int heard = AudioSource.playLog.Count;
			try {
				Launch("Prime", "Timber Wolf 75", "Madcat 75");
				Mech player = Main.reader.playerMech, owens = Main.reader.mechs.Single(m => m != player);
				AStar.Net net = Main.reader.world.aiNets.Single();
				List<AStar.Node> way = owens.path.currentPath.ToList();
				Assert.All(way.Skip(1), n => Assert.Contains(n, net.nodes));
				Assert.All(way.Skip(2), n => Assert.Contains(n, way[way.IndexOf(n) - 1].neighbors));
				AStar.Node first = way.Last(), second = way[way.Count - 2];
				Assert.True(Run(() => owens.path != null && !owens.path.currentPath.Contains(first), 900));
				Vector3 reached = owens.mNode.transform.position - first.position;
				Assert.InRange(new Vector2(reached.x, reached.z).magnitude, 0f, owens.path.checkDistance + 1f);
				Assert.Same(second, owens.path.currentPath.Last.Value);
				Func<float> torso = () => new[] { Critical.ArmorPointLocation.TorsoL, Critical.ArmorPointLocation.TorsoC, Critical.ArmorPointLocation.TorsoR }.Sum(owens.variant.GetDamage_Total);
				InputHost.Hold("F1");
				Assert.True(Run(() => torso() > 0f, 600, () => owens.torsoPolygons.position));
				InputHost.Release("F1");

				GameObject turret = Main.reader.world.nodes.Values.Single(n => n.name == "turret").unityOb, wreck = Main.reader.world.nodes.Values.Single(n => n.name == "destroyed").unityOb;
				InputHost.Hold("F1");
				InputHost.Hold("F2");
				Assert.True(Run(() => !turret.activeInHierarchy, 900, () => turret.transform.position + Vector3.up * 0.6f));
				InputHost.Release("F1");
				InputHost.Release("F2");
				Assert.True(wreck.activeInHierarchy);
				Assert.True(Run(() => AudioSource.playLog.Skip(heard).Contains("c1_turret_explode"), 60));

				Assert.True(Run(() => player.power && player.heat < 10f, 1200));
				InputHost.Press("t");
				GameFixture.Frames(2);
				Assert.Same(owens.unit, player.targetUnit);
				Assert.Same(owens.variant, MainUI.mainUI.htalOther.subject);
				Assert.Contains(owens.unit, player.unit.radar.inside);

				InputHost.Press("backslash");
				InputHost.Hold("F1");
				InputHost.Hold("F2");
				Func<Critical.MechPart, bool> broken = p => owens.variant.GetInternals_Damage(p) > 0 && owens.variant.criticals.Any(c => (c.mechPart & p) != 0 && !c.functional);
				Assert.True(Run(() => parts.Any(broken), 1800, () => owens.torsoPolygons.position));
				Critical.MechPart part = parts.First(broken);
				Assert.Equal(owens.variant.GetArmor_Total(front[part]), owens.variant.GetDamage_Total(front[part]));

				string[] betty = { "b_powerup", "b_heatcrit", "b_shutdown", "b_groupfire" };
				Assert.Equal(betty, AudioSource.playLog.Skip(heard).Where(betty.Contains).Distinct());

				// a leg actuator destroyed adds its instability once
				Critical actuator = player.variant.criticals.First(c => c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator && c.mechPart == Critical.MechPart.LegL);
				float instability = player.instability;
				actuator.hits = Critical.criticalHitMultiplier;
				Assert.Equal(instability + 3f, player.instability);
			} finally {
				Leave("F1", "F2");
			}
		}

		// Job 30: the Annihilator's LB 10-X in linked fire, four shots 20 frames apart with the mouse held on the turret: each shot's
		// recoil twists the torso, and with it the reticle, by less than the turret's width, so all four hit.
		[Fact]
		public void ALinkedAutocannonBurstAtTheTurretAllHits() {
			try {
				Launch("Standard", "Annihilator 100");
				Mech player = Main.reader.playerMech;
				Turret turret = Main.reader.world.nodes.Values.Select(n => n.unityOb?.GetComponent<Turret>()).Single(t => t != null);
				Assert.True(Run(() => player.power, 600, () => turret.transform.position + Vector3.up * 0.6f));
				// as the power comes on, both hands have turned alike from where the set-up left them
				Assert.Equal(Quaternion.Angle(Quaternion.identity, player.rhand.localRotation), Quaternion.Angle(Quaternion.identity, player.lhand.localRotation), 1);
				float health = turret.health;
				int hits = 0;
				for (int i = 0; i < 5 * 20; i++) {
					if (i % 20 == 0 && i < 4 * 20) InputHost.Press("leftButton");
					EngineLoop.Frame();
					if (turret.health < health) { hits++; health = turret.health; }
				}
				Assert.Equal(4, hits);
			} finally {
				Leave();
			}
		}

		// From the main menu: the chassis (by its Clan or Inner Sphere name, as the player's team has it) and its variant in
		// the mechlab, then Instant Action into the HUD.
		static void Launch(string variant, params string[] chassis) {
			Assert.True(UIHost.Click("M E C H L A B"), "no main menu on the screen");
			Assert.True(GameFixture.Until(() => chassis.Any(UIHost.Click)) && GameFixture.Until(() => UIHost.Click(variant)));
			InputHost.Press("Escape");
			GameFixture.Frames(30);
			Assert.True(UIHost.Click("I N S T A N T   A C T I O N") && GameFixture.Until(() => UIHost.Click("LAUNCH")));
			Assert.True(Run(() => MainUI.mainUI.stage == MainUI.Stage.InGame, 1200));
		}
		// Lets the keys go and exits the mission to the main menu.
		static void Leave(params string[] held) {
			foreach (string key in held) InputHost.Release(key);
			InputHost.Press("Escape");
			GameFixture.Frames(10);
			UIHost.Click("Exit");
			Run(() => MainUI.mainUI.stage == MainUI.Stage.Main, 600);
		}
	}
}
