/*
 * Starts the player under dotnet with a scene name and points its data, persistent and device-ID
 * environment at a per-instance folder. Every stdout and stderr line is collected into one locked
 * list. Tests write commands to stdin with Send and read the screen with ScreenUntil, which
 * requests a fresh screen and parses the framed block from the lines printed after the request.
 * Dispose asks a running player to quit and kills it after five seconds; the data folder stays on
 * disk so a later instance can reuse it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace AssemblyCSharp.Tests {
	// Runs the player (stubs/UnityPlayer) as a user does, feeding its commands and reading what it prints.
	sealed class PlayerProcess : IDisposable {
		readonly Process process;
		readonly List<string> output = new List<string>();
		public readonly string dataDir;
		// The folder holding Assembly-CSharp.csproj.
		public static readonly string RepoRoot = FindRepoRoot();
		/// <summary>
		/// Walks up from the test binaries' folder to the root and throws if no ancestor holds the
		/// project file.
		/// </summary>
		static string FindRepoRoot() {
			for (string d = AppContext.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
				if (File.Exists(Path.Combine(d, "Assembly-CSharp.csproj"))) return d;
			throw new DirectoryNotFoundException("No Assembly-CSharp.csproj above " + AppContext.BaseDirectory);
		}

		public PlayerProcess(string scene, string dataDir = null, params string[] args) {
			// With no folder given, each instance gets a new temp folder so players don't share
			// data; passing an earlier dataDir resumes its files.
			this.dataDir = dataDir ?? Directory.CreateTempSubdirectory("player").FullName;
			string player = Path.Combine(AppContext.BaseDirectory, "UnityPlayer.dll");
			var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			info.ArgumentList.Add(player);
			info.ArgumentList.Add(scene);
			foreach (string a in args) info.ArgumentList.Add(a);
			// The game reads the sample MW3 folder (its default mech3GameLocation is dataPath + "/..").
			info.Environment["UNITY_DATA_PATH"] = scene == "Game" ? Path.Combine(RepoRoot, "stubs", "mech3", "Data") : Path.Combine(this.dataDir, "Data");
			info.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(this.dataDir, "persistent");
			// The device ID is the folder's name, so each data folder yields its own ID.
			info.Environment["UNITY_DEVICE_ID"] = Path.GetFileName(this.dataDir);
			process = Process.Start(info);
			// Both handlers run on pool threads, so every access to output takes its lock; the
			// null that marks the end of a stream is dropped.
			process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
			process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		public void Send(params string[] commands) {
			foreach (string c in commands) process.StandardInput.WriteLine(c);
			process.StandardInput.Flush();
		}
		public string Output { get { lock (output) return string.Join("\n", output); } }

		// Asks for the screen until it shows the text (or the time runs out); answers the last screen.
		public string ScreenUntil(Func<string, bool> done, int seconds = 30) {
			var sw = Stopwatch.StartNew();
			string screen = "";
			while (sw.Elapsed.TotalSeconds < seconds) {
				int from;
				// Only lines after this count are searched, so a screen printed for an earlier
				// request can't be taken for the new one.
				lock (output) from = output.Count;
				Send("screen", "wait 10");
				while (sw.Elapsed.TotalSeconds < seconds) {
					Thread.Sleep(50);
					string[] lines;
					lock (output) lines = output.Skip(from).ToArray();
					// A screen is the lines between the last '--- screen ---' marker and a later
					// dashed line; until both have arrived, the loop sleeps 50 ms and rescans.
					int end = Array.LastIndexOf(lines, "--------------");
					int start = Array.LastIndexOf(lines, "--- screen ---");
					if (start >= 0 && end > start) { screen = string.Join("\n", lines.Skip(start + 1).Take(end - start - 1)); break; }
				}
				// If time ran out inside the inner loop, screen still holds the previous one, or
				// "" if none came, and the outer loop stops after this check.
				if (done(screen)) return screen;
				Thread.Sleep(200);
			}
			return screen;
		}
		// Ends the input (as its end ends the player) unless it is to end by itself.
		public bool WaitForExit(int seconds, bool closeInput = true) {
			// An IOException from closing the input of a player that has already ended is ignored,
			// since the wait below reports the result.
			if (closeInput) try { process.StandardInput.Close(); } catch (IOException) { }
			return process.WaitForExit(seconds * 1000);
		}
		public int ExitCode => process.ExitCode;

		public void Dispose() {
			// A running player is first sent quit and given five seconds before its whole process
			// tree is killed.
			if (!process.HasExited) { try { Send("quit"); } catch (IOException) { } if (!process.WaitForExit(5000)) process.Kill(true); }
			process.Dispose();
		}
	}
}
