using Xunit;

namespace AssemblyCSharp.Tests {
	// The game starts: the player runs the game as a user does.
	public class GameStartTests {
		// Jobs 1 and 2: the splash gives way to the main menu; Multiplayer and Options slide their pages in and Escape
		// brings the menu back; Quit ends the program, and the settings it saves are read back at the next start.
		[Fact]
		public void BootsToTheMenuTurnsPagesQuitsAndReadsItsSettingsBack() {
			string dir;
			using (var game = new PlayerProcess("Game")) {
				dir = game.dataDir;
				game.Send("wait 100");
				string s = game.ScreenUntil(x => x.Contains("[Q U I T]"));
				foreach (string item in Screens.MenuButtons) Assert.Contains(item, s);

				game.Send("click M U L T I P L A Y E R", "wait 30");
				s = game.ScreenUntil(x => x.Contains("[CONNECT]"));
				Assert.Contains("Player name:", s);
				Assert.DoesNotContain("[O P T I O N S]", s);
				// The name is saved at Quit and read back by the second start.
				game.Send("type PlayerName Kerensky", "key Escape", "wait 30");
				s = game.ScreenUntil(x => x.Contains("[O P T I O N S]") && !x.Contains("[CONNECT]"));
				Assert.DoesNotContain("[CONNECT]", s);

				game.Send("click O P T I O N S", "wait 30");
				s = game.ScreenUntil(x => x.Contains("[GRAPHICS]"));
				foreach (string section in new[] { "[GRAPHICS]", "[AUDIO]", "[CONTROLS]", "[SYSTEM]" })
					Assert.Contains(section, s);
				game.Send("key Escape", "wait 30");
				s = game.ScreenUntil(x => x.Contains("[O P T I O N S]") && !x.Contains("[GRAPHICS]"));
				Assert.DoesNotContain("[GRAPHICS]", s);

				game.Send("click Q U I T");
				Assert.True(game.WaitForExit(20, closeInput: false));
				// Quit ends the program with exit code 0.
				Assert.Equal(0, game.ExitCode);
			}
			// The same folder is used, so the saved settings are read.
			using (var again = new PlayerProcess("Game", dir)) {
				again.Send("wait 100", "click M U L T I P L A Y E R", "wait 30");
				Assert.Contains("PlayerName=<Kerensky>", again.ScreenUntil(x => x.Contains("PlayerName=<")));
			}
		}

		// Job 8: Backquote opens the console; ConsoleExecute answers each command below its echo (nothing for an unknown
		// word; a cheat offline is allowed and wants the player's mech), cls clears the log, Backquote closes it again.
		[Fact]
		public void ConsoleAnswersCommandsClearsAndCloses() {
			using var game = new PlayerProcess("Game");
			game.Send("wait 100", "key Backquote", "wait 30");
			Assert.Contains("developer console", game.ScreenUntil(x => x.Contains("developer console")));
			foreach (string command in new[] { "coord", "stockmechs off", "stockmechs on", "debugdamage on", "xyzzy", "weldatra" })
				game.Send("type InputField(Clone) " + command, "wait 2");
			string s = game.ScreenUntil(x => x.Contains("weldatra No player"));
			// xyzzy has no answer, so its echo runs straight into the next one.
			Assert.Contains("coord No player mech found for this command. stockmechs off Mechlab loading stock mechs: False "
				+ "stockmechs on Mechlab loading stock mechs: True debugdamage on Inflicted damage displayed on HUD: True "
				+ "xyzzy weldatra No player mech found for this command.", s);

			game.Send("type InputField(Clone) cls", "wait 2");
			// cls clears the console's header along with the log.
			s = game.ScreenUntil(x => !x.Contains("xyzzy"));
			Assert.DoesNotContain("developer console", s);
			Assert.DoesNotContain("xyzzy", s);
			game.Send("key Backquote", "wait 30");
			Assert.DoesNotContain("InputField(Clone)", game.ScreenUntil(x => !x.Contains("InputField(Clone)")));
		}
	}
}
