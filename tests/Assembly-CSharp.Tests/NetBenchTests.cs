/*
 * Drives NetBench players end to end on a free loopback port. In the first test, one player hosts
 * while a second joins and quits, and the host's screen must show the acceptance and then the
 * disconnect. In the second test, a session is saved on quit and restored with -ar from the same
 * data folder, and then the saved file is corrupted so the read error shows. Every wait goes
 * through PlayerProcess.ScreenUntil, so each check reads one polled screen.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace AssemblyCSharp.Tests {
	public class NetBenchTests {
		/// <summary>
		/// Binds a socket to port 0 so the system picks a free port, reads that port back, and
		/// releases the socket on dispose.
		/// </summary>
		internal static int FreePort() {
			using var s = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			return ((IPEndPoint)s.Client.LocalEndPoint).Port;
		}

		// Job 28: host a server, a second NetBench joins through its own join UI, the server accepts and then drops it.
		[Fact]
		public void ServerAcceptsAJoiningNetBenchAndDropsItWhenItQuits() {
			string port = FreePort().ToString();
			using var server = new PlayerProcess("NetBench");
			server.Send("type Host_port: " + port, "click Host server", "wait 10");
			string s = server.ScreenUntil(x => x.Contains("Hosting on port " + port));
			Assert.Contains("Hosting on port " + port, s);

			using (var client = new PlayerProcess("NetBench")) {
				client.Send("type Port: " + port, "click Join server", "wait 10");
				// The wait ends only when both lines are on the same screen, so the asserts below
				// check that single screen.
				s = server.ScreenUntil(x => x.Contains("Client 1 server version accepted: (0.9.6)") && x.Contains("Client 1 127.0.0.1"));
				Assert.Contains("Client 1 server version accepted: (0.9.6)", s);
				Assert.Contains("Client 1 127.0.0.1", s);
				Assert.Contains("Connected to host on 127.0.0.1", client.ScreenUntil(x => x.Contains("Connected to host")));
				client.Send("quit");
				Assert.True(client.WaitForExit(20));
			}
			// The server screen is polled until the disconnect line for connection 1 appears after
			// the client exits.
			s = server.ScreenUntil(x => x.Contains("OnDisconnect(hostId = 0, connectionId = 1"));
			Assert.Contains("OnDisconnect(hostId = 0, connectionId = 1", s);
			// The same screen must no longer show the client's address line, so the host has
			// dropped it.
			Assert.DoesNotContain("Client 1 127.0.0.1", s);
			// The session file must already be in the host's data folder while the host is still
			// running.
			Assert.True(File.Exists(Path.Combine(server.dataDir, "lastsession.json")));
		}

		// A version typed under the empty allowed list is added to it. The server saves its session as it quits; -ar restores
		// it from beside dataPath and hosts with its settings; an unreadable one is reported.
		[Fact]
		public void RestoreHostsWithTheSavedSessionAndReportsAnUnreadableOne() {
			// dir keeps the first server's data folder, so the later runs reuse the session it
			// saves.
			string port = FreePort().ToString(), dir;
			using (var server = new PlayerProcess("NetBench")) {
				dir = server.dataDir;
				server.Send("type Session_name: Restored arena", "type Host_port: " + port, "click Host server", "wait 10");
				Assert.Contains("Hosting on port " + port, server.ScreenUntil(x => x.Contains("Hosting on port " + port)));
				server.Send("type Autodetect_from_first_client 1.0", "click Done", "wait 10");
				Assert.Contains("Allowed application versions:\n1.0  [-]", server.ScreenUntil(x => x.Contains("1.0  [-]")));
				// Quitting ends the player, which writes the session before WaitForExit reports
				// the exit.
				server.Send("quit");
				Assert.True(server.WaitForExit(20));
			}
			// Passing dir gives the player the same data folder, so -ar finds the saved session
			// and hosts on the earlier port with no clicks.
			using (var server = new PlayerProcess("NetBench", dir, "-ar")) {
				string s = server.ScreenUntil(x => x.Contains("Restored arena"));
				Assert.Contains("Restored arena", s);
				Assert.Contains("Hosting on port " + port, s);
			}
			// Text that is not JSON makes the restore fail, so the player reports it and stays on
			// the form with its [Host server] button.
			File.WriteAllText(Path.Combine(dir, "lastsession.json"), "not json");
			using (var server = new PlayerProcess("NetBench", dir, "-ar")) {
				string s = server.ScreenUntil(x => x.Contains("could not be read"));
				Assert.Contains("lastsession.json file found, but could not be read!", s);
				Assert.Contains("[Host server]", s);
			}
		}
	}
}
