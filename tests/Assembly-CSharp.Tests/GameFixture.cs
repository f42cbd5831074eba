using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace AssemblyCSharp.Tests {
	// The game started in this process as the player starts it: the sample MW3 folder as the data, a fresh persistent
	// folder, the [RuntimeInitializeOnLoadMethod] methods, the scene's root object Main, then frames to the main menu.
	// Main.reader and the engine are static, so every in-process game test is in the collection "Game", run alone.
	public sealed class GameFixture {
		public GameFixture() {
			// The data folder is the sample under stubs/mech3, and it is set before the initialize
			// methods and Main run.
			Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(PlayerProcess.RepoRoot, "stubs", "mech3", "Data"));
			// This is a new temp folder for each fixture, so no settings or variants from an
			// earlier run are read.
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("game").FullName);
			InputHost.Install();
			// Each matching method is invoked with no arguments, so one that takes parameters
			// throws here and the fixture fails.
			foreach (Type t in typeof(Main).Assembly.GetTypes())
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) m.Invoke(null, null);
			new GameObject("Main").AddComponent<Main>();
			Until(() => MainUI.mainUI != null && MainUI.mainUI.stage == MainUI.Stage.Main);
		}

		public static void Frames(int n) { for (int i = 0; i < n; i++) EngineLoop.Frame(); }
		// Runs frames at the player's pace until done answers true (or the time runs out); answers done.
		public static bool Until(Func<bool> done, int seconds = 30) {
			var clock = Stopwatch.StartNew();
			// done is asked before any frame, so a condition that is already true runs no frame.
			// The time limit is checked only between frames, so a slow frame can run past it.
			while (!done()) {
				if (clock.Elapsed.TotalSeconds > seconds) return false;
				EngineLoop.Frame();
				Thread.Sleep(5);
			}
			return true;
		}
	}

	[CollectionDefinition("Game", DisableParallelization = true)]
	public class GameCollection : ICollectionFixture<GameFixture> { }
}
