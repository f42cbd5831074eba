using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests {
	// The mechlab's install rules, run in the game started in this process (GameFixture).
	// Job 12: items go in through the mechlab's stockpile (CriticalLabItem, Stockpile branch) onto the selected part of the
	// lab's variant, a fresh stock Annihilator (100 t, engine 200).
	[Collection("Game")]
	public class MechLabInstallTests : IDisposable {
		readonly MainUI.MechLab lab;
		Variant v => lab.diagram.variant;

		public MechLabInstallTests() {
			// Cleared so the lab opens on a fresh stock variant, not one left by an earlier test.
			Main.lastMechlabVariant = null;
			Assert.True(UIHost.Click("M E C H L A B"), "no main menu on the screen");
			lab = MainUI.mainUI.mechLab;
		}
		public void Dispose() {
			// A box left by one test would otherwise be read by LastMessage in the next.
			foreach (MessageBox box in UnityEngine.Object.FindObjectsOfType<MessageBox>()) UnityEngine.Object.Destroy(box.gameObject);
			InputHost.Press("Escape");
			GameFixture.Frames(2);
			Assert.Null(MainUI.mainUI.mechLab);
		}

		// Selects the part as its diagram title does, clicks the item in the stockpile; answers what went in (or null).
		Critical Install(Critical.MechPart part, int id) {
			MainUI.MLDiagramPart panel = new[] { lab.diagram.head, lab.diagram.torsoC, lab.diagram.torsoL, lab.diagram.torsoR, lab.diagram.armL, lab.diagram.armR, lab.diagram.legL, lab.diagram.legR }.Single(p => p.part == part);
			panel.underTitle.GetComponent<Button>().onClick.Invoke();
			// The snapshot lets Except find what the click added; a refused install adds nothing,
			// so the answer is null.
			List<Critical> before = v.criticals.ToList();
			lab.stockpileUI.items.Single(i => i.blueprint != null && i.blueprint.id == id).main.GetComponent<Button>().onClick.Invoke();
			return v.criticals.Except(before).SingleOrDefault(c => c.blueprint.id == id);
		}
		// Clicks the item where the diagram shows it installed, which takes it out as the player's click does.
		void Remove(Critical c) => lab.diagram.items.First(i => i.critical == c).main.GetComponent<Button>().onClick.Invoke();
		static string LastMessage() => UnityEngine.Object.FindObjectsOfType<MessageBox>().LastOrDefault()?.messageText;

		// A weapon never goes into a leg; a part takes what its free critical slots hold, to the last slot.
		[Fact]
		public void WeaponsStayOutOfLegsAndAPartHoldsOnlyItsFreeSlots() {
			Assert.Null(Install(Critical.MechPart.LegL, 51));
			// ArmL starts with 8 free slots. Item 150 goes in, then 53 no longer fits while 51
			// still does, which fills the arm to the last slot.
			Assert.Equal(8, Critical.AvailableCriticalSpaceOnPart(v, Critical.MechPart.ArmL));
			Assert.Equal(Critical.MechPart.ArmL, Install(Critical.MechPart.ArmL, 150)?.mechPart);
			Assert.Null(Install(Critical.MechPart.ArmL, 53));
			Assert.NotNull(Install(Critical.MechPart.ArmL, 51));
			Assert.Equal(0, Critical.AvailableCriticalSpaceOnPart(v, Critical.MechPart.ArmL));
		}

		// An engine needs a gyro and jump jets need an engine (each refusal says so); a mech has one gyro; life support
		// goes in beside the cockpit it belongs to, once.
		[Fact]
		public void EngineNeedsGyroJumpJetsNeedEngineAndLifeSupportPairsWithItsCockpit() {
			// With the gyro out there is no engine either, as the jump jet refusal shows.
			Remove(v.gyro);
			Assert.Null(Install(Critical.MechPart.LegL, 402));
			Assert.Equal("An engine should go in before\ninstalling jumpjets.", LastMessage());
			Assert.Null(Install(Critical.MechPart.TorsoC, 600));
			Assert.Equal("You need to install a gyro first.", LastMessage());
			Assert.NotNull(Install(Critical.MechPart.TorsoC, 610));
			// A second gyro is refused.
			Assert.Null(Install(Critical.MechPart.TorsoC, 611));
			Assert.NotNull(Install(Critical.MechPart.TorsoC, 600));
			Assert.Equal(200, v.engine.engineRate);

			Remove(v.lifeSupport);
			Assert.Equal(Critical.MechPart.Head, Install(Critical.MechPart.Head, 625)?.mechPart);
			// A second life support is refused.
			Assert.Null(Install(Critical.MechPart.Head, 625));
		}

		// Jump jets: the kind made for the mech's weight, in the torso or legs only, no more than engine rating / tonnage.
		[Fact]
		public void JumpJetsFitTheWeightClassStayOutOfArmsAndStayWithinTheEngineRating() {
			// Engine rating / tonnage: 200 / 100 = 2.
			Assert.Equal(2, v.maxAllowedJumpJets);
			// 400 is not the kind made for 100 t.
			Assert.Null(Install(Critical.MechPart.LegL, 400));
			Assert.Null(Install(Critical.MechPart.ArmL, 402));
			Assert.NotNull(Install(Critical.MechPart.LegL, 402));
			Assert.NotNull(Install(Critical.MechPart.LegL, 402));
			// The third jump jet is refused even though LegR still has 2 free slots.
			Assert.Null(Install(Critical.MechPart.LegR, 402));
			Assert.Equal(2, Critical.AvailableCriticalSpaceOnPart(v, Critical.MechPart.LegR));
		}
	}
}
