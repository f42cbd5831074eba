using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests {
	// Issue 4, the rules the game plays by, run in the game started in this process (GameFixture).
	// Job 12: items go in through the mechlab's stockpile (CriticalLabItem, Stockpile branch) onto the selected part of the
	// lab's variant, a fresh stock Annihilator (100 t, engine 200).
	[Collection("Game")]
	public class MechLabInstallTests : IDisposable {
		readonly MainUI.MechLab lab;
		Variant v => lab.diagram.variant;

		public MechLabInstallTests() {
			Main.lastMechlabVariant = null;
			Assert.True(UIHost.Click("M E C H L A B"), "no main menu on the screen");
			lab = MainUI.mainUI.mechLab;
		}
		public void Dispose() {
			foreach (MessageBox box in UnityEngine.Object.FindObjectsOfType<MessageBox>()) UnityEngine.Object.Destroy(box.gameObject);
			InputHost.Press("Escape");
			GameFixture.Frames(2);
			Assert.Null(MainUI.mainUI.mechLab);
		}

		// Selects the part as its diagram title does, clicks the item in the stockpile; answers what went in (or null).
		Critical Install(Critical.MechPart part, int id) {
			MainUI.MLDiagramPart panel = new[] { lab.diagram.head, lab.diagram.torsoC, lab.diagram.torsoL, lab.diagram.torsoR, lab.diagram.armL, lab.diagram.armR, lab.diagram.legL, lab.diagram.legR }.Single(p => p.part == part);
			panel.underTitle.GetComponent<Button>().onClick.Invoke();
			List<Critical> before = v.criticals.ToList();
			lab.stockpileUI.items.Single(i => i.blueprint != null && i.blueprint.id == id).main.GetComponent<Button>().onClick.Invoke();
			return v.criticals.Except(before).SingleOrDefault(c => c.blueprint.id == id);
		}
		static string LastMessage() => UnityEngine.Object.FindObjectsOfType<MessageBox>().LastOrDefault()?.messageText;

		// A weapon never goes into a leg; a part takes what its free critical slots hold, to the last slot.
		[Fact]
		public void WeaponsStayOutOfLegsAndAPartHoldsOnlyItsFreeSlots() {
			Assert.Null(Install(Critical.MechPart.LegL, 51));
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
			v.engine.owner = null;
			v.gyro.owner = null;
			Assert.Null(Install(Critical.MechPart.LegL, 402));
			Assert.Equal("An engine should go in before\ninstalling jumpjets.", LastMessage());
			Assert.Null(Install(Critical.MechPart.TorsoC, 600));
			Assert.Equal("You need to install a gyro first.", LastMessage());
			Assert.NotNull(Install(Critical.MechPart.TorsoC, 610));
			Assert.Null(Install(Critical.MechPart.TorsoC, 611));
			Assert.NotNull(Install(Critical.MechPart.TorsoC, 600));
			Assert.Equal(200, v.engine.engineRate);

			v.lifeSupport.owner = null;
			Assert.Equal(Critical.MechPart.Head, Install(Critical.MechPart.Head, 625)?.mechPart);
			Assert.Null(Install(Critical.MechPart.Head, 625));
		}

		// Jump jets: the kind made for the mech's weight, in the torso or legs only, no more than engine rating / tonnage.
		[Fact]
		public void JumpJetsFitTheWeightClassStayOutOfArmsAndStayWithinTheEngineRating() {
			Assert.Equal(2, v.maxAllowedJumpJets);
			Assert.Null(Install(Critical.MechPart.LegL, 400));
			Assert.Null(Install(Critical.MechPart.ArmL, 402));
			Assert.NotNull(Install(Critical.MechPart.LegL, 402));
			Assert.NotNull(Install(Critical.MechPart.LegL, 402));
			Assert.Null(Install(Critical.MechPart.LegR, 402));
			Assert.Equal(2, Critical.AvailableCriticalSpaceOnPart(v, Critical.MechPart.LegR));
		}
	}

	// Jobs 27 and 20, the receiving side: the game joined to a NetBench server (a player process) with a second game (another
	// player process) in the lobby; what that player sends reaches NetWrapper.Update's receive path.
	[Collection("Game")]
	public class NetWrapperReceiveTests {
		// The packets a mech sends for its variant (Mech.Network_VariantHeader / _SendVariantCriticals / _VariantArmor),
		// as NetBench hands them on to NetWrapper: a Data packet from the sending client, to this one.
		static NetBenchPacket Packet(int from, NetWrapper.DataType type, Action<BinaryWriter> write) {
			var ms = new MemoryStream();
			using (var w = new BinaryWriter(ms)) write(w);
			var data = new NBPCustomData { dType = type, subID = -1, data = ms.ToArray() };
			return new NetBenchPacket { msgType = NetBenchPacket.MessageType.Data, from = from, to = Main.reader.network.myClientID, data1 = data.sequenced };
		}
		static readonly Critical.ArmorPointLocation[] armourOrder = { Critical.ArmorPointLocation.Head, Critical.ArmorPointLocation.TorsoC, Critical.ArmorPointLocation.TorsoC_B,
			Critical.ArmorPointLocation.TorsoL, Critical.ArmorPointLocation.TorsoL_B, Critical.ArmorPointLocation.TorsoR, Critical.ArmorPointLocation.TorsoR_B,
			Critical.ArmorPointLocation.ArmL, Critical.ArmorPointLocation.LegL, Critical.ArmorPointLocation.ArmR, Critical.ArmorPointLocation.LegR };

		[Fact]
		public void AVariantAndAChatLineFromAnotherPlayerArriveAsSent() {
			string port = NetBenchTests.FreePort().ToString();
			using var server = new PlayerProcess("NetBench");
			server.Send("type Host_port: " + port, "click Host server");
			Assert.Contains("Hosting on port " + port, server.ScreenUntil(x => x.Contains("Hosting on port " + port)));
			NetBench net = Main.reader.network;
			try {
				Assert.True(UIHost.Click("M U L T I P L A Y E R"), "no main menu on the screen");
				GameFixture.Frames(30);
				Assert.True(UIHost.Type("ServerAddress", "127.0.0.1") && UIHost.Type("ServerPort", port) && UIHost.Click("CONNECT"));
				Assert.True(GameFixture.Until(() => MainUI.mainUI.stage == MainUI.Stage.MultiplayerLobby));
				using var other = new PlayerProcess("Game");
				other.Send("wait 100", "click M U L T I P L A Y E R", "wait 30", "type PlayerName Kerensky", "type ServerAddress 127.0.0.1", "type ServerPort " + port, "click CONNECT");
				Assert.True(GameFixture.Until(() => net.clients.Values.Any(c => c.clientName == "Kerensky")));
				int from = net.clients.Values.Single(c => c.clientName == "Kerensky").id;

				Assert.Contains("ChatInput=<", other.ScreenUntil(x => x.Contains("ChatInput=<")));
				other.Send("type ChatInput Hello from the Dragoons");
				Assert.True(GameFixture.Until(() => MPScreen.main.chatLog.text.Contains("Dragoons")));
				Assert.EndsWith("\n< Kerensky to all > \nHello from the Dragoons", MPScreen.main.chatLog.text);
				Assert.Contains(MainUI.mainUI.HUDdock.lineEntries, t => t.text == "Kerensky to all > Hello from the Dragoons");

				var sent = new Variant(Mech.Chassis.Madcat, true) { skin = 2 };
				Critical laser = Critical.Add(sent, Main.vault.GetFromID(55), Critical.MechPart.ArmR);
				laser.group = Critical.Group.Group3;
				sent.armorTons = 12f;
				sent.SetArmor_Total(Critical.ArmorPointLocation.TorsoC_B, 5f);
				net.dataPackets.Add(Packet(from, NetWrapper.DataType.VariantData, w => { w.Write(10); w.Write((int)sent.chassis); w.Write(sent.skin); }));
				foreach (Critical c in sent.criticals)
					net.dataPackets.Add(Packet(from, NetWrapper.DataType.VariantData, w => {
						w.Write(11); w.Write(c.blueprint.id); w.Write((int)c.mechPart); w.Write(c.customInt1); w.Write((int)c.group);
						w.Write(c.customFlag1); w.Write(c.customFlag2); w.Write(c.customFlag3); w.Write(c.customFloat1); w.Write(c.customFloat2);
					}));
				net.dataPackets.Add(Packet(from, NetWrapper.DataType.VariantArmor, w => { w.Write(sent.armorTons); foreach (var l in armourOrder) w.Write(sent.GetArmor_Total(l)); }));
				GameFixture.Frames(1);

				Variant got = Main.reader.netBenchWrapper.incomingVariants[from][-1];
				Assert.Equal((Mech.Chassis.Madcat, 2), (got.chassis, got.skin));
				Func<Critical, string> crit = c => string.Join(",", c.blueprint.id, c.mechPart, c.group, c.customInt1, c.customFlag1, c.customFlag2, c.customFlag3, c.customFloat1, c.customFloat2);
				Assert.Equal(sent.criticals.Select(crit), got.criticals.Select(crit));
				Assert.Equal(sent.engine.engineRate, got.engine.engineRate);
				Assert.Equal(12f, got.armorTons);
				Assert.Equal(armourOrder.Select(sent.GetArmor_Total), armourOrder.Select(got.GetArmor_Total));
				Assert.Equal(sent.GetArmor_Total(Critical.ArmorPointLocation.None), got.GetArmor_Total(Critical.ArmorPointLocation.None));
			} finally {
				if (MPScreen.main != null) {
					MPScreen.main.backButton.onClick.Invoke();
					GameFixture.Until(() => MainUI.mainUI.stage == MainUI.Stage.Main && !net.running);
				}
			}
		}
	}
}
