using System;
using System.IO;
using System.Linq;
using Xunit;

namespace AssemblyCSharp.Tests {
	// The game's menus, mechlab, options and a mission, run through the player as a user does (PlayerProcess).
	// Each class runs on its own (xunit runs classes side by side), so each flow has its own player and data folder.
	static class Screens {
		// The main menu's buttons.
		public static readonly string[] MenuButtons = { "[M E C H L A B]", "[I N S T A N T   A C T I O N]", "[M U L T I P L A Y E R]", "[O P T I O N S]", "[Q U I T]" };
		// The first "name=<value>" line after the line that is exactly label.
		public static string ValueAfter(string screen, string label) {
			// The screen is split on '\n' only, so a label must equal the whole line.
			string[] lines = screen.Split('\n');
			int at = Array.IndexOf(lines, label);
			// This gives null when the label is absent or has no value line below it. If the
			// label's own row has no value, the next row's value further down is returned.
			return at < 0 ? null : lines.Skip(at + 1).FirstOrDefault(l => l.Contains("=<"));
		}
		// The mechlab's chassis rows "[Name tons]", in the order shown.
		public static (string name, int tons)[] Chassis(string screen) {
			string[] lines = screen.Split('\n');
			int from = Array.IndexOf(lines, "[TONS]"), to = Array.IndexOf(lines, "VARIANTS");
			// This also covers a missing VARIANTS, where to is -1.
			if (from < 0 || to < from) return new (string, int)[0];
			// "[Timber Wolf 75]" gives ("Timber Wolf", 75). The name is everything before the last
			// space, so it may contain spaces. A row with no space, or with no number after the
			// last space, throws.
			return lines.Skip(from + 1).Take(to - from - 1).Select(l => l.Trim('[', ']')).Select(l => (l.Substring(0, l.LastIndexOf(' ')), int.Parse(l.Substring(l.LastIndexOf(' ') + 1)))).ToArray();
		}
	}

	public class InstantActionTests {
		// Jobs 3-6: LAUNCH wants a mech from the mechlab; with one the world loads into the HUD; Escape pauses, Resume goes
		// back, Exit returns to the main menu. Job 39: the world's animation beacon_blink starts from the console (which
		// closes on it), while a name the world lacks leaves the console open.
		[Fact]
		public void LaunchNeedsAMechThenLoadsTheWorldPausesResumesAndExits() {
			using var game = new PlayerProcess("Game");
			game.Send("wait 100", "click I N S T A N T   A C T I O N", "wait 60");
			string s = game.ScreenUntil(x => x.Contains("[LAUNCH]"));
			// The dropdowns start on the sample data's map c1 and readerm1.
			Assert.Contains("Dropdown(Clone)=<c1 v>", s);
			Assert.Contains("Dropdown(Clone)=<readerm1 v>", s);
			game.Send("click LAUNCH", "wait 10");
			Assert.Contains("[A 'Mech must be selected on the Mechlab.]", game.ScreenUntil(x => x.Contains("Mechlab.]")));
			// Clicking the message dismisses it.
			game.Send("click A 'Mech must be selected on the Mechlab.", "wait 5");
			Assert.DoesNotContain("Mechlab.]", game.ScreenUntil(x => !x.Contains("Mechlab.]")));

			// The Timber Wolf's variants are shown under the name Madcat.
			game.Send("click M E C H L A B", "wait 60", "click Timber Wolf 75", "wait 10", "click Prime", "wait 10");
			Assert.Contains("Madcat: Prime", game.ScreenUntil(x => x.Contains("Madcat: Prime")));
			// Escape leaves the mechlab and keeps Prime chosen for LAUNCH.
			game.Send("key Escape", "wait 30", "click I N S T A N T   A C T I O N", "wait 60", "click LAUNCH");
			// The longer limit allows time for the world to load.
			s = game.ScreenUntil(x => x.Contains("KMPH") && x.Contains("Heat:"), 90);
			Assert.Contains("KMPH", s);
			Assert.DoesNotContain("[LAUNCH]", s);

			game.Send("key Escape", "wait 10");
			s = game.ScreenUntil(x => x.Contains("[Quit to desktop]"));
			foreach (string item in new[] { "[Resume]", "[Options]", "[Exit]", "[Quit to desktop]" }) Assert.Contains(item, s);
			game.Send("click Resume", "wait 10");
			s = game.ScreenUntil(x => !x.Contains("[Resume]"));
			Assert.DoesNotContain("[Resume]", s);
			Assert.Contains("KMPH", s);

			// The unknown name goes first, because beacon_blink closes the console.
			game.Send("key Backquote", "wait 30", "type InputField(Clone) animseq no_such_anim", "wait 10");
			Assert.Contains("developer console", game.ScreenUntil(x => x.Contains("animseq no_such_anim")));
			game.Send("type InputField(Clone) animseq beacon_blink", "wait 60");
			Assert.DoesNotContain("developer console", game.ScreenUntil(x => !x.Contains("developer console")));

			// Escape pauses again before Exit.
			game.Send("key Escape", "wait 10", "click Exit", "wait 60");
			s = game.ScreenUntil(x => x.Contains("[Q U I T]") && !x.Contains("KMPH"), 60);
			Assert.Contains("[M E C H L A B]", s);
			Assert.DoesNotContain("KMPH", s);
		}

		// Job 38: a Pirate's Moon world (the sample c1 as c2, only in a Pirate's Moon folder, without its ground texture) loads
		// from that folder to the HUD: it has no animations, and the missing texture takes the bogus one.
		[Fact]
		public void APiratesMoonWorldMissingATextureLoadsToTheHud() {
			// The Pirate's Moon folder is built in a temp folder: pm/zbd is copied from the
			// sample, and c2 is made from c1.
			string mw = Path.Combine(PlayerProcess.RepoRoot, "stubs", "mech3"), dir = Directory.CreateTempSubdirectory("player").FullName, zbd = Path.Combine(dir, "pm", "zbd");
			Directory.CreateDirectory(Path.Combine(zbd, "c2"));
			foreach (string f in Directory.GetFiles(Path.Combine(mw, "pm", "zbd"))) File.Copy(f, Path.Combine(zbd, Path.GetFileName(f)));
			foreach (string f in Directory.GetFiles(Path.Combine(mw, "zbd", "c1")))
				File.WriteAllLines(Path.Combine(zbd, "c2", Path.GetFileName(f)), File.ReadLines(f).Where(l => !l.Contains("{\"name\": \"ground_c1\"")).Select(l => l.Replace("\"game\": \"MW\"", "\"game\": \"PM\"")));
			Directory.CreateDirectory(Path.Combine(dir, "persistent"));
			// The settings are written before the player starts, so it starts on c2 from the
			// Pirate's Moon folder.
			File.WriteAllText(Path.Combine(dir, "persistent", "quicksettings.json"), "{\"mech3GameLocation\": \"" + mw + "\", \"map\": \"c2\", \"pmLocation\": \"" + Path.Combine(dir, "pm") + "\", \"usePMData\": true}");
			using var game = new PlayerProcess("Game", dir);
			game.Send("wait 100", "click M E C H L A B", "wait 60", "click Timber Wolf 75", "wait 10", "click Prime", "wait 10", "key Escape", "wait 30",
				"click I N S T A N T   A C T I O N", "wait 60", "click LAUNCH");
			Assert.Contains("Heat:", game.ScreenUntil(x => x.Contains("Heat:"), 90));
			Assert.Contains("Texture 'ground_c1' not found", game.Output);
		}
	}

	public class MechlabTests {
		/// <summary>
		/// Index [1] steps the rating up by 5 and [0] steps it down. The stock 375 becomes 380, and
		/// two steps down give 370.
		/// </summary>
		const string engineArrows = "MainUI/Rect/Left/Rect/InstalledItems (Vanilla style)/Viewport/Content/Rect/Column/Rect/ItemTab(Clone)/Rect/Rect/Rect";

		// Jobs 9-11 and 14: NAME and TONS sort the chassis list; a stock variant's Save is refused; Clone writes a user
		// variant, and New under its name is refused; the engine arrows step the rating by 5 and the walking km/h with it;
		// Save keeps it, Escape closes the lab, and the next start lists the variant again with its engine.
		[Fact]
		public void SortsChassisClonesAStockVariantChangesItsEngineAndListsItAtTheNextStart() {
			string dir;
			using (var game = new PlayerProcess("Game")) {
				dir = game.dataDir;
				game.Send("wait 100", "click M E C H L A B", "wait 60", "click NAME", "wait 5");
				// This waits for ordinal name order, because the sort shows some frames after the
				// click.
				var byName = Screens.Chassis(game.ScreenUntil(x => x.Contains("VARIANTS") && Screens.Chassis(x).Select(c => c.name).SequenceEqual(Screens.Chassis(x).Select(c => c.name).OrderBy(n => n, StringComparer.Ordinal))));
				Assert.Contains(("Timber Wolf", 75), byName);
				Assert.Equal(byName.Select(c => c.name).OrderBy(n => n, StringComparer.Ordinal), byName.Select(c => c.name));
				game.Send("click TONS", "wait 5");
				// Without Length > 0, an empty list would pass the order check.
				var byTons = Screens.Chassis(game.ScreenUntil(x => Screens.Chassis(x).Select(c => c.tons).SequenceEqual(Screens.Chassis(x).Select(c => c.tons).OrderBy(t => t)) && Screens.Chassis(x).Length > 0));
				Assert.Equal(byName.Length, byTons.Length);
				Assert.Equal(byTons.Select(c => c.tons).OrderBy(t => t), byTons.Select(c => c.tons));
				Assert.Equal(("Annihilator", 100), byTons.Last());

				game.Send("click Timber Wolf 75", "wait 10", "click Prime", "wait 10", "click Save", "wait 10");
				Assert.Contains("[Stock variants must be cloned before doing any changes to them.]", game.ScreenUntil(x => x.Contains("Stock variants must be cloned")));
				string madcats = Path.Combine(dir, "persistent", "variants", "Madcat");
				// The folder may not exist before the first save.
				Assert.Empty(Directory.Exists(madcats) ? Directory.GetFiles(madcats) : new string[0]);
				game.Send("click Clone", "wait 10", "type InputField(Clone) Hunter", "wait 10");
				string s = game.ScreenUntil(x => x.Contains("Madcat: Hunter"));
				// The user variant is listed above the stock ones.
				Assert.Contains("[Hunter]\n[Prime]\n[Brawler]", s);
				Assert.True(File.Exists(Path.Combine(madcats, "Hunter.json")));
				// New under a taken name is refused and leaves the saved variant as it was
				game.Send("click New", "wait 10", "type InputField(Clone) Hunter", "wait 10");
				Assert.Contains("[That name already exists!]", game.ScreenUntil(x => x.Contains("That name already exists!")));
				// The file still holds the cloned Prime's loadout, so the refused New did not
				// overwrite it.
				Assert.Contains("long-range missiles", File.ReadAllText(Path.Combine(madcats, "Hunter.json")));
				game.Send("click That name already exists!", "wait 5");

				game.Send("click Customize", "wait 10", "click " + engineArrows + "[1]", "wait 5");
				// On this 75 t chassis, walking km/h is rating × 0.144: 380 gives 54.72 and 370
				// gives 53.28.
				Assert.Contains("[XL Fusion Engine Rate: 380 Walking Km/h: 54.72 Running Km/h: 86.4", game.ScreenUntil(x => x.Contains("Rate: 380")));
				game.Send("click " + engineArrows + "[0]", "wait 2", "click " + engineArrows + "[0]", "wait 5");
				Assert.Contains("Rate: 370 Walking Km/h: 53.28", game.ScreenUntil(x => x.Contains("Rate: 370")));
				// Save is on the overview page.
				game.Send("click Chassis and overview", "wait 10", "click Save", "wait 10");
				s = game.ScreenUntil(x => x.Contains("Variant Hunter saved"));
				Assert.Contains("370 XL Fusion Engine (Clan)", s);
				game.Send("key Escape", "wait 30");
				s = game.ScreenUntil(x => !x.Contains("VARIANTS"));
				Assert.DoesNotContain("VARIANTS", s);
				Assert.Contains("[M E C H L A B]", s);
			}
			// A second process on the same folder has to read the saved variant back from disk.
			using (var again = new PlayerProcess("Game", dir)) {
				again.Send("wait 100", "click M E C H L A B", "wait 60", "click Timber Wolf 75", "wait 10", "click Hunter", "wait 10");
				string s = again.ScreenUntil(x => x.Contains("Madcat: Hunter"));
				Assert.Contains("[Hunter]", s);
				Assert.Contains("370 XL Fusion Engine (Clan)", s);
			}
		}
	}

	public class MechlabArmourTests {
		const string leftArm = "MainUI/Rect/Mid/Mechlab_HTAL(Clone)/Parts/Head(Clone)[0]/Slider/Value";

		// Job 16: on the armour page of a cloned Timber Wolf, +0.5 t adds 8 points to the pool; a value typed into a location
		// is taken from the pool and clamped to the location's maximum; AUTO hands the pool out again.
		[Fact]
		public void ArmourPageAddsTonsClampsATypedValueAndDistributesThePool() {
			using var game = new PlayerProcess("Game");
			game.Send("wait 100", "click M E C H L A B", "wait 60", "click Timber Wolf 75", "wait 10", "click Prime", "wait 10",
				"click Clone", "wait 10", "type InputField(Clone) Armoured", "wait 10", "click Customize", "wait 10", "click Armor", "wait 10");
			string s = game.ScreenUntil(x => x.Contains("[AUTO]"));
			// The pool holds 16 points per ton: 14.5 t is 232 points, with 1 left unassigned.
			Assert.Contains("14.5 Tons\n[Increase]\n232 Pts\n1 Pts", s);
			Assert.Equal("Value=<24>", Screens.ValueAfter(s, "Left Arm"));

			game.Send("click Increase", "wait 5");
			s = game.ScreenUntil(x => x.Contains("15 Tons"));
			// The extra 0.5 t adds 8 points, so 240 in all and 1 + 8 = 9 unassigned.
			Assert.Contains("15 Tons\n[Increase]\n240 Pts\n9 Pts", s);
			Assert.Contains("Available weight: 0 Tons", s);

			game.Send("type " + leftArm + " 10", "wait 5");
			s = game.ScreenUntil(x => Screens.ValueAfter(x, "Left Arm") == "Value=<10>");
			// Dropping the arm from 24 to 10 frees 14 points: 9 + 14 = 23.
			Assert.Contains("240 Pts\n23 Pts", s);
			game.Send("type " + leftArm + " 99", "wait 5");
			s = game.ScreenUntil(x => Screens.ValueAfter(x, "Left Arm") != "Value=<10>");
			// 99 is clamped to the arm's maximum of 24, which takes 14 back and leaves 9.
			Assert.Equal("Value=<24>", Screens.ValueAfter(s, "Left Arm"));
			Assert.Contains("240 Pts\n9 Pts", s);

			game.Send("type " + leftArm + " 0", "wait 5");
			// At 0 the arm frees all 24 points: 9 + 24 = 33.
			Assert.Contains("240 Pts\n33 Pts", game.ScreenUntil(x => Screens.ValueAfter(x, "Left Arm") == "Value=<0>"));
			game.Send("click AUTO", "wait 5");
			s = game.ScreenUntil(x => Screens.ValueAfter(x, "Left Arm") != "Value=<0>");
			Assert.Equal("Value=<24>", Screens.ValueAfter(s, "Left Arm"));
			Assert.Contains("240 Pts\n9 Pts", s);
		}
	}

	public class MechlabGroupsAndRemovalTests {
		// Job 15: on the Groups page of a cloned Owens Jumper the LRM 5 goes from group 2 to group 3; Save writes the group
		// bits into the variant's file and the saved copy shows them again. Job 13, on the saved copy: with the left torso
		// chosen, the two engine heat sinks that the 210 engine cannot hold move there while a locked one stays, the engine
		// stays in a side torso, and pulling the gyro takes the engine, its heat sinks and the jump jets along.
		[Fact]
		public void GroupsAreSavedWithTheVariantAndTheGyroTakesTheEngineAndJumpJets() {
			using var game = new PlayerProcess("Game");
			game.Send("wait 100", "click M E C H L A B", "wait 60", "click Owens 35", "wait 10", "click Jumper", "wait 10", "click Clone", "wait 10",
				"type InputField(Clone) Hopper", "wait 10", "click Customize", "wait 10", "click Weapon grouping", "wait 30");
			// The stock LRM 5 is in group 2 only.
			Assert.Contains("[LRM 5]\n[ ] 1\n[x] 2\n[ ] 3\n", game.ScreenUntil(x => x.Contains("[LRM 5]\n[ ] 1"), 60));
			game.Send("click 3", "click 2", "wait 5"); // the first toggles 3 and 2 on the screen are the LRM 5's
			const string regrouped = "[LRM 5]\n[ ] 1\n[ ] 2\n[x] 3\n";
			Assert.Contains(regrouped, game.ScreenUntil(x => x.Contains(regrouped)));
			game.Send("click Chassis and overview", "wait 10", "click Save", "wait 10");
			Assert.Contains("[Variant Hopper saved]", game.ScreenUntil(x => x.Contains("Variant Hopper saved")));
			using var saved = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(game.dataDir, "persistent", "variants", "Owens", "Hopper.json")));
			// A critical's group holds one bit per group: 1, 2 and 4 for groups 1 to 3. Criticals
			// with no group are left out.
			Assert.Equal(new[] { "55:1", "55:1", "258:2", "250:4" }, saved.RootElement.GetProperty("criticals").EnumerateArray()
				.Where(c => c.GetProperty("group").GetInt32() != 0).Select(c => c.GetProperty("id") + ":" + c.GetProperty("group")));
			// Reopening the page shows the grouping as saved.
			game.Send("click Customize", "wait 10", "click Weapon grouping", "wait 30");
			Assert.Contains(regrouped, game.ScreenUntil(x => x.Contains(regrouped)));

			// With the left torso chosen, clicking an item moves it there. The third heat sink is
			// the locked one and stays.
			game.Send("click Customize", "wait 30", "click Left torso 7/12", "wait 5", "click Engine Heat Sink", "wait 5", "click Engine Heat Sink", "wait 5",
				"click Engine Heat Sink", "wait 5", "click XL Fusion Engine I.S. 0 4.5 3", "wait 30");
			// 7/12 becomes 9/12 with the two heat sinks of one slot each.
			string s = game.ScreenUntil(x => x.Contains("[Left torso 9/12]"));
			Assert.Contains("[Center torso 10/12]", s);
			Assert.Contains("[Left torso 9/12]\n[XL Fusion Engine I.S. 0 4.5 3]\n[Beagle Active Probe I.S. 0 1.5 2]\n[LRM 5 I.S. 0 2 1]\n[LRM Ammo I.S. 0 1 1]\n"
				+ "[Engine Heat Sink All 0 1]\n[Engine Heat Sink All 0 1]\n[Right torso 7/12]", s);
			// There are still 10 heat sinks, so they were moved and none was removed.
			Assert.Equal(10, s.Split('\n').Count(l => l.StartsWith("[Engine Heat Sink")));
			game.Send("click Gyro All 0 3 4", "wait 30");
			s = game.ScreenUntil(x => x.Contains("Removing a gyro"));
			Assert.Contains("[Removing a gyro also removes the engine and every other component bound to it.]", s);
			Assert.Contains("Engine not installed\nGyro not installed", s);
			// The left torso drops from 9 to 4: the engine's 3 slots and the two heat sinks go.
			Assert.Contains("[Center torso 0/12]\n[Standard All 0 3.5 1]\n[Standard Armor All 0 0 1]\n[Left torso 4/12]", s);
			foreach (string gone in new[] { "[XL Fusion Engine", "[Engine Heat Sink", "[Jump Jet" }) Assert.DoesNotContain(gone, s);
		}
	}

	public class OptionsTests {
		// Jobs 17 and 18: the Betty toggle shows its new state and is saved in quicksettings.json; rebinding DevConsole to
		// F9 shows the new key, and back at the menu F9 opens the console while Backquote no longer does.
		[Fact]
		public void BettyToggleIsSavedAndARebindingToF9OpensTheConsole() {
			using var game = new PlayerProcess("Game");
			game.Send("wait 100", "click O P T I O N S", "wait 30", "click AUDIO", "wait 10");
			string s = game.ScreenUntil(x => x.Contains("Betty weapon speech"));
			// The toggle's state is the line below its label.
			Assert.Equal("[ ]", s.Split('\n').SkipWhile(l => !l.StartsWith("Betty weapon speech")).ElementAt(1));
			// The toggle has no text of its own, so it is clicked by its path.
			game.Send("click MainUI/rGUI/page_Main/OptionsMenu(Clone)/Sections/Audio/Rect/Toggle(Clone)(Clone)", "wait 5");
			s = game.ScreenUntil(x => x.Contains("Betty weapon speech") && x.Split('\n').SkipWhile(l => !l.StartsWith("Betty weapon speech")).ElementAt(1) == "[x]");
			Assert.Equal("[x]", s.Split('\n').SkipWhile(l => !l.StartsWith("Betty weapon speech")).ElementAt(1));
			// The setting is saved at the toggle, without quitting.
			Assert.Contains("\"bettyWeapons\": true", File.ReadAllText(Path.Combine(game.dataDir, "persistent", "quicksettings.json")));

			game.Send("click CONTROLS", "wait 10");
			// a binding's row: its action's name, the [Rect] of its reset, then the [key] to click for a rebind
			Func<string, string> devConsoleKey = x => x.Split('\n').SkipWhile(l => l != "DevConsole").Skip(1).FirstOrDefault(l => l != "[Rect]");
			Assert.Equal("[`]", devConsoleKey(game.ScreenUntil(x => x.Contains("DevConsole"))));
			// Clicking the shown key starts the rebind, and the next key pressed is taken.
			game.Send("click `", "wait 5", "key F9", "wait 10");
			Assert.Equal("[F9]", devConsoleKey(game.ScreenUntil(x => devConsoleKey(x) == "[F9]")));

			// Backquote is pressed at the menu and must no longer open the console.
			game.Send("key Escape", "wait 30", "key Backquote", "wait 30");
			s = game.ScreenUntil(x => x.Contains("[O P T I O N S]") && !x.Contains("DevConsole"));
			Assert.DoesNotContain("developer console", s);
			game.Send("key F9", "wait 30");
			Assert.Contains("developer console", game.ScreenUntil(x => x.Contains("developer console")));
		}
	}
}
