using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace AssemblyCSharp.Tests {
	// One NetBench server on a port of its own and two games, Alpha and Bravo, played through as users do: Bravo first finds
	// nothing listening; both join and chat; Bravo changes team; Alpha logs in as admin, sets a flag and a variable, authors
	// two areas; Bravo's overweight lance is refused, a legal one launched; in the area Alpha walks ahead, Bravo (admin too)
	// hits Alpha's mech, walks past it, and finishes it with kersnap, which credits the kill to the last hitter and ends the
	// match at the score limit of 1; CONTINUE, and Bravo leaves; Alpha, alone, launches again, ejects and respawns, and at its
	// next start joins again. Each step keeps the screen it waited for; after a step whose screen never came, the rest are not
	// waited for.
	public sealed class MultiplayerSession : IDisposable {
		internal readonly PlayerProcess server = new PlayerProcess("NetBench"), alpha = new PlayerProcess("Game"), bravo = new PlayerProcess("Game");
		PlayerProcess alphaAgain;
		internal readonly Dictionary<string, string> seen = new Dictionary<string, string>();
		/// <summary>
		/// Set once a step's screen fails to come; every later See then records "(not reached)"
		/// without waiting.
		/// </summary>
		bool broken;

		string See(string step, PlayerProcess p, Func<string, bool> done) {
			string s = broken ? "(not reached)" : p.ScreenUntil(done, 90);
			// A screen that fails done marks the whole session broken.
			broken |= !done(s);
			return seen[step] = s;
		}
		/// <summary>
		/// Only whole lines match, so a name inside a chat or score line does not count.
		/// </summary>
		internal static bool Listed(string screen, string line) => screen.Split('\n').Contains(line);
		// The last "coord x,y,z" the console answered.
		internal static float[] Coord(string screen) {
			Match m = Regex.Matches(screen, @"coord (-?[\d.E-]+),(-?[\d.E-]+),(-?[\d.E-]+)").LastOrDefault();
			// Group 0 is the whole match; InvariantCulture reads the dot as the decimal point.
			return m == null ? null : m.Groups.Values.Skip(1).Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
		}
		// Player commands from single ones and lists of them; Console opens or closes the developer console, Typed types into it.
		static string[] Seq(params object[] parts) => parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
		static readonly string[] Console = { "key Backquote", "wait 30" };
		static string[] Typed(params string[] commands) => commands.Select(c => "type InputField(Clone) " + c).Append("wait 10").ToArray();

		public MultiplayerSession() {
			// A second free port, where nothing listens, is used for Bravo's first CONNECT.
			string port = NetBenchTests.FreePort().ToString(), nowhere = NetBenchTests.FreePort().ToString();
			// This is the password adminlogin gives later.
			server.Send("type Admin_password: hunter2", "type Host_port: " + port, "click Host server");
			See("hosting", server, x => x.Contains("Hosting on port " + port));
			bravo.Send("wait 100", "click M U L T I P L A Y E R", "wait 30", "type PlayerName Bravo", "type ServerAddress 127.0.0.1", "type ServerPort " + nowhere, "click CONNECT");
			See("nothing listens", bravo, x => x.Contains("[Could not connect to the server.]"));
			alpha.Send("wait 100", "click M U L T I P L A Y E R", "wait 30", "type PlayerName Alpha", "type ServerAddress 127.0.0.1", "type ServerPort " + port, "click CONNECT");
			See("alpha joined", alpha, x => x.Contains("[LAUNCH]"));
			// Clicking the message text dismisses it, and Bravo then connects to the server's
			// port.
			bravo.Send("click Could not connect to the server.", "wait 5", "click M U L T I P L A Y E R", "wait 30", "type ServerPort " + port, "click CONNECT");
			See("bravo joined", bravo, x => Listed(x, "Alpha") && Listed(x, "Bravo"));
			See("alpha lists bravo", alpha, x => Listed(x, "Bravo"));
			// The server lists clients by connection id, and Bravo is 2.
			See("server lists both", server, x => x.Contains("2 Bravo 127.0.0.1"));

			alpha.Send("type ChatInput Hello from Alpha");
			See("chat at bravo", bravo, x => x.Contains("Hello from Alpha"));
			bravo.Send("type ChatInput Hi back from Bravo");
			See("chat at alpha", alpha, x => x.Contains("Hi back from Bravo"));

			bravo.Send("select Teams 1");
			// The team picked in Teams reaches the server as custom int 4.
			See("team at server", server, x => x.Contains("2 Client_SetCustomInt4=1"));
			// This runs before any adminlogin, so svar is refused; the console is closed again
			// after.
			bravo.Send(Seq(Console, Typed("svar year,3070")));
			See("refused", bravo, x => x.Contains("svar year,3070 You are not an admin!"));
			bravo.Send(Console);
			alpha.Send(Seq(Console, Typed("adminlogin hunter2")));
			See("admin", alpha, x => x.Contains("[Logged in as admin.]"));
			// pmdata raises the Pirate's Moon question, with its Stay button, in both games.
			alpha.Send(Typed("sflag pmdata,true", "svar year,3070"));
			See("flags at alpha", alpha, x => x.Contains("year=3070") && x.Contains("[Stay]"));
			See("flags at bravo", bravo, x => Listed(x, "3070") && x.Contains("[Stay]"));
			// The console closes so the click reaches Stay. Arena gets force 1, score limit 1 and
			// a spawn at 5,0,0; Outpost gets force 2 and a spawn at 10,0,10.
			alpha.Send(Seq(Console, "click Stay", Console, Typed("newareadata Arena", "areaforceid 1", "areascorelimit 1", "areaspawnpoint 5,0,0", "areasubmit",
				"newareadata Outpost", "areaforceid 2", "areaspawnpoint 10,0,10", "areasubmit"), Console));
			// Bravo logs in as admin too, for its kersnap later.
			bravo.Send(Seq("click Stay", Console, Typed("adminlogin hunter2"), Console));
			See("areas at bravo", bravo, x => x.Contains("Worlds=<Arena v>") && x.Contains("2 Outpost"));
			// Selecting Outpost and then Arena again makes a selection change onto Arena in both
			// games.
			foreach (PlayerProcess p in new[] { alpha, bravo }) p.Send("select Worlds 1", "wait 5", "select Worlds 0", "wait 10");
			See("area chosen", bravo, x => x.Contains("Score limit: 1"));

			// The Heavy clone, with its armour raised twice, is saved into the lance, and LAUNCH
			// refuses it as overweight.
			bravo.Send("click 100ton Annihilator", "wait 60", "click Timber Wolf 75", "wait 10", "click Prime", "wait 10", "click Clone", "wait 10",
				"type InputField(Clone) Heavy", "wait 10", "click Customize", "wait 10", "click Armor", "wait 10", "click Increase", "wait 5", "click Increase", "wait 5",
				"click Chassis and overview", "wait 10", "click Save", "wait 10", "click Variant Heavy saved", "wait 5", "key Escape", "wait 30", "click LAUNCH");
			See("overweight", bravo, x => x.Contains("overweight"));
			// The Prime back in its slot makes the lance legal.
			bravo.Send("click 75ton Heavy", "wait 60", "click Prime", "wait 10", "key Escape", "wait 30");
			alpha.Send("click 100ton Annihilator", "wait 60", "click Timber Wolf 75", "wait 10", "click Brawler", "wait 10", "key Escape", "wait 30", "click LAUNCH");
			See("alpha launched", alpha, x => x.Contains("KMPH"));
			See("bravo legal", bravo, x => x.Contains("[75ton Prime]"));
			bravo.Send("click LAUNCH");
			See("bravo launched", bravo, x => x.Contains("KMPH"));

			// Both stand on the spawn point facing the same way. Alpha walks ahead; Bravo behind it targets what lies under its
			// reticle, fires, then walks on past Alpha; Alpha targets what lies ahead of it before and after.
			alpha.Send(Seq("hold W", "wait 120", "release W", "wait 30", "mouse 640 360", "wait 10", "key R", "wait 5", Console, Typed("coord", "kersnap")));
			See("alpha walked", alpha, x => Coord(x) != null && x.Contains("kersnap"));
			alpha.Send(Console);
			// Bravo targets Alpha ahead of it, fires for 90 frames, then walks 240 frames past it.
			bravo.Send(Seq("wait 60", "mouse 640 360", "wait 10", "key R", "wait 5", "hold leftButton", "wait 90", "release leftButton", "hold W", "wait 240", "release W", "wait 30", Console, Typed("coord")));
			See("bravo walked", bravo, x => Coord(x) != null);
			bravo.Send(Console);
			alpha.Send(Seq("wait 60", "key R", "wait 5", Console, Typed("kersnap")));
			See("alpha targets bravo", alpha, x => x.Contains("Target mech"));
			alpha.Send(Console);
			// kersnap destroys Bravo's target, Alpha's mech, crediting the kill and ending the
			// match at the score limit of 1.
			bravo.Send(Seq(Console, Typed("kersnap")));
			See("bravo targets alpha", bravo, x => x.Contains("Target mech"));
			bravo.Send(Console);
			See("won", bravo, x => x.Contains("[CONTINUE]"));
			See("lost", alpha, x => x.Contains("[CONTINUE]"));

			bravo.Send("click CONTINUE", "wait 30");
			See("after continue", bravo, x => Screens.MenuButtons.All(x.Contains)); // half way from the highlight back to the lobby
			See("lobby again", bravo, x => x.Contains("[LAUNCH]"));
			alpha.Send("click CONTINUE");
			See("scores", alpha, x => x.Contains("Bravo  1  0"));
			bravo.Send("click BACK");
			See("left", bravo, x => x.Contains("[M U L T I P L A Y E R]") && !x.Contains("[LAUNCH]"));
			See("alpha after leave", alpha, x => !Listed(x, "Bravo"));
			// Connection 2 is Bravo's.
			See("server after leave", server, x => x.Contains("OnDisconnect(hostId = 0, connectionId = 2") && !x.Contains("2 Bravo 127.0.0.1"));

			// Alone in the area, Alpha launches again, walks off the spawn point once powered up, and ejects (Ctrl+E); the console
			// is cleared first, so that it holds only the coords answered before and after the respawn.
			alpha.Send("click LAUNCH");
			See("alpha again", alpha, x => x.Contains("KMPH"));
			// cls leaves only this coord and the one after the respawn on the console.
			alpha.Send(Seq("wait 150", "hold W", "wait 60", "release W", "wait 60", Console, Typed("cls", "coord")));
			See("fell", alpha, x => Coord(x) != null);
			alpha.Send(Seq(Console, "hold LeftCtrl", "key E", "release LeftCtrl", "wait 10"));
			See("ejected", alpha, x => x.Contains("doesn't like you"));
			See("respawned", alpha, x => x.Contains("Press fire button to respawn.") && x.Contains("KMPH") && x.Contains("1km range"));
			alpha.Send(Seq(Console, Typed("coord")));
			// Two coord answers mean the one after the respawn has come.
			See("back", alpha, x => Regex.Matches(x, @"coord -?\d").Count > 1);

			// Alpha's next start: the lance it chose in the lobby (usermechs.json) is in its lobby slot again.
			alpha.Send("quit");
			alpha.WaitForExit(20, closeInput: false);
			// The same data directory carries usermechs.json into the new process.
			alphaAgain = new PlayerProcess("Game", alpha.dataDir);
			alphaAgain.Send("wait 100", "click M U L T I P L A Y E R", "wait 30", "type ServerAddress 127.0.0.1", "type ServerPort " + port, "click CONNECT");
			See("lance again", alphaAgain, x => x.Contains("[LAUNCH]"));
		}

		public void Dispose() {
			// The newest process goes first; the server goes last, after the games that connect to
			// it.
			alphaAgain?.Dispose();
			bravo.Dispose();
			alpha.Dispose();
			server.Dispose();
		}
	}

	public class MultiplayerTests : IClassFixture<MultiplayerSession> {
		readonly Dictionary<string, string> seen;
		/// <summary>
		/// Every fact reads the screens the one session recorded; a step never reached holds "(not
		/// reached)" and fails its checks.
		/// </summary>
		public MultiplayerTests(MultiplayerSession session) { seen = session.seen; }

		// Job 19: CONNECT where nothing listens says so and stays at the menu; a join reaches the lobby and the server's list;
		// BACK leaves: the menu again, the server drops the client. Job 23: each lobby lists both players, and the other's
		// list drops the one who left; the scores count Bravo's kill. Job 9: the lance Alpha chose in the lobby's lab is in its
		// slot again at its next start.
		[Fact]
		public void JoinListsBothPlayersAndLeavingDropsOne() {
			Assert.Contains("[Could not connect to the server.]", seen["nothing listens"]);
			Assert.Contains("[M U L T I P L A Y E R]", seen["nothing listens"]);
			Assert.True(MultiplayerSession.Listed(seen["bravo joined"], "Alpha") && MultiplayerSession.Listed(seen["alpha lists bravo"], "Bravo"));
			Assert.Contains("1 Alpha 127.0.0.1", seen["server lists both"]);
			Assert.Contains("2 Bravo 127.0.0.1", seen["server lists both"]);
			// The columns are two spaces apart; Alpha has no kill and Bravo has one.
			Assert.Contains("Alpha  0  0\nBravo  1  0", seen["scores"]);
			Assert.DoesNotContain("[LAUNCH]", seen["left"]);
			Assert.False(MultiplayerSession.Listed(seen["alpha after leave"], "Bravo"));
			Assert.True(MultiplayerSession.Listed(seen["alpha after leave"], "Alpha"));
			Assert.DoesNotContain("2 Bravo 127.0.0.1", seen["server after leave"]);
			Assert.Contains("[75ton Brawler]", seen["lance again"]);
		}

		// Job 20: a line typed in one lobby's chat shows in the other's chat log under its sender's name, both ways.
		[Fact]
		public void ChatReachesTheOtherGameBothWays() {
			Assert.Contains("< Alpha to all > \nHello from Alpha", seen["chat at bravo"]);
			Assert.Contains("< Alpha to all > \nHello from Alpha\n< Bravo to all > \nHi back from Bravo", seen["chat at alpha"]);
		}

		// Job 21: svar from a game that is no admin is refused; after adminlogin Alpha's flag and variable reach the server
		// and both games: the year in both lobbies, the Pirate's Moon question in both, and Alpha's admin panel.
		[Fact]
		public void AnAdminsFlagAndVariableReachBothGamesANonAdminIsRefused() {
			Assert.Contains("svar year,3070 You are not an admin!", seen["refused"]);
			Assert.Contains("[Logged in as admin.]", seen["admin"]);
			Assert.Contains("sflag pmdata,true pmdata set to True svar year,3070 year set to 3070", seen["flags at alpha"]);
			Assert.Contains("pmdata=True\nyear=3070", seen["flags at alpha"]);
			foreach (string s in new[] { seen["flags at alpha"], seen["flags at bravo"] }) {
				Assert.True(MultiplayerSession.Listed(s, "3070"));
				Assert.Contains("This server plays with Pirate's Moon data,\nwhich is not enabled here. Back to the lobby?\n[OK]\n[Stay]", s);
			}
		}

		// Job 22: Bravo's team reaches the server (its custom int 4) and Alpha's game: Alpha's defeat names Bravo's new team.
		[Fact]
		public void ATeamChangeReachesTheServerAndTheOtherGame() {
			Assert.Contains("Your banner: Clan Jade Falcon", seen["refused"]);
			Assert.Contains("2 Client_SetCustomInt4=1", seen["team at server"]);
			Assert.Contains("You fell in honorable combat against Jade Falcon Bravo", seen["lost"]);
		}

		// Jobs 24-26: the areas Alpha writes in the console (newareadata, area setters, areasubmit) are offered in Bravo's
		// worlds list with their details; Bravo's overweight lance is refused, a legal one launches into the area's world at
		// the authored spawn point.
		[Fact]
		public void AnAuthoredAreaIsOfferedAndLaunchedIntoAnOverweightLanceRefused() {
			Assert.Contains("1 Arena  [Launch]  [oo]", seen["areas at bravo"]);
			Assert.Contains("2 Outpost  [Launch]  [oo]", seen["areas at bravo"]);
			Assert.Contains("Worlds=<Arena v>", seen["areas at bravo"]);
			Assert.Contains("Area details:\n\nPlanet: Tranquil I\nDamocles sector c1\n24º Celcius\n1000m max visibility\nScore limit: 1\nRadar feed: ComStar\nFree for all", seen["area chosen"]);
			Assert.Contains("[Selected 'Mech errors: Some of your 'Mechs are overweight.]", seen["overweight"]);
			Assert.Contains("KMPH", seen["bravo launched"]);
			// Both start at x 5, y 0, the Arena's spawn point; z shows how far each one walked.
			Assert.Equal(new[] { 5f, 0f }, MultiplayerSession.Coord(seen["alpha walked"]).Take(2));
			Assert.Equal(new[] { 5f, 0f }, MultiplayerSession.Coord(seen["bravo walked"]).Take(2));
		}

		// Job 27: each game has the other's mech where the other's inputs moved it: ahead of Alpha there is no mech until Bravo
		// walks past it, then Alpha's reticle finds Bravo's Madcat; Bravo's finds Alpha's, which walked ahead of it, and hits it.
		[Fact]
		public void EachGameHasTheOthersMechMovedByItsInputs() {
			float alphaZ = MultiplayerSession.Coord(seen["alpha walked"])[2], bravoZ = MultiplayerSession.Coord(seen["bravo walked"])[2];
			// Alpha is at least 10 m off the spawn, and Bravo at least 10 m past Alpha.
			Assert.InRange(alphaZ, 10f, bravoZ - 10f);
			// Alpha's first kersnap got no answer and its second follows straight after it, which
			// is why the next check reads "kersnap kersnap".
			Assert.EndsWith("kersnap>", seen["alpha walked"].Split('\n').First(l => l.StartsWith("InputField(Clone)=<")));
			Assert.Contains("kersnap kersnap Target mech Madcat destroyed.", seen["alpha targets bravo"]);
			Assert.Contains("kersnap Target mech Madcat destroyed.", seen["bravo targets alpha"]);
		}

		// Job 7: Bravo's kill is credited and reaches the area's score limit of 1: Bravo's highlight, Alpha's defeat; CONTINUE
		// brings the main menu's buttons back onto the screen on the way to the lobby.
		[Fact]
		public void TheKillThatReachesTheScoreLimitEndsTheMatchAndContinueReturns() {
			Assert.Contains("Bravo\nTrial phase successful.\nThe Keshik is pleased with your performance.\n[CONTINUE]", seen["won"]);
			Assert.Contains("Bravo\nYou fell in honorable combat against Jade Falcon Bravo\n[CONTINUE]", seen["lost"]);
			foreach (string item in Screens.MenuButtons) Assert.Contains(item, seen["after continue"]);
			Assert.Contains("[LAUNCH]", seen["lobby again"]);
		}

		// Job 37: a networked mech destroyed with no kill credited (Alpha ejects) loses its HUD, with the word that it was its own
		// doing; when the five seconds run out, Mech.Respawn gives Alpha a new mech with a HUD, where the old one fell (off the
		// spawn point: the area has neither op points nor AI nets to take it elsewhere).
		[Fact]
		public void AnEjectedMechRespawnsWhereItFell() {
			Assert.Contains("Your mech doesn't like you. Or the other way around.", seen["ejected"]);
			Assert.DoesNotContain("KMPH", seen["ejected"]);
			Assert.Contains("Press fire button to respawn.", seen["respawned"]);
			Assert.Contains("KMPH", seen["respawned"]);
			Assert.Contains("1km range", seen["respawned"]);
			float[] fell = MultiplayerSession.Coord(seen["fell"]);
			// Between 5 and 30 on z means off the spawn point but not far from it.
			Assert.InRange(fell[2], 5f, 30f);
			// Exact equality: the new mech stands where the old one fell.
			Assert.Equal(fell, MultiplayerSession.Coord(seen["back"]));
		}
	}
}
