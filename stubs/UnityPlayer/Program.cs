// Stand-in for Unity's player (the host's part): `UnityPlayer <Scene> [args]` creates the scene's root object
// (Game: Main, NetBench: NetBench), runs the frame loop until Application.Quit or the end of its input, and reads
// one command a line from standard input in place of the screen, keyboard and mouse (see the README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;

static class Program {
	static readonly Dictionary<string, string> sceneRoots = new Dictionary<string, string> { { "Game", "Main" }, { "NetBench", "NetBench" } };
	// Values the scenes' root objects hold in place of their script defaults (the server scene logs its events).
	static readonly Dictionary<string, Dictionary<string, object>> sceneValues = new Dictionary<string, Dictionary<string, object>> {
		{ "NetBench", new Dictionary<string, object> { { "logEvents", true } } } };
	static readonly Assembly game = Assembly.Load("Assembly-CSharp");
	static readonly BlockingCollection<string> commands = new BlockingCollection<string>();

	static int Main(string[] args) {
		string scene = args.Length > 0 ? args[0] : "Game";
		if (!sceneRoots.ContainsKey(scene)) {
			Console.Error.WriteLine("usage: UnityPlayer <" + string.Join("|", sceneRoots.Keys) + "> [args]");
			return 2;
		}
		new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) commands.Add(line);
			commands.CompleteAdding();
		}) { IsBackground = true }.Start();

		InputHost.Install();
		RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
		SceneManager.SetStartScene(scene);
		EngineLoop.sceneLoader = LoadScene;
		LoadScene(scene);
		RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);

		int waitFrames = 0;
		var clock = Stopwatch.StartNew();
		double frameSeconds = Time.unscaledDeltaTime, next = 0;
		while (!EngineLoop.quitRequested) {
			while (waitFrames == 0 && commands.TryTake(out string line)) {
				try {
					waitFrames = Execute(line.Trim());
				} catch (Exception e) {
					UnityEngine.Debug.LogException(e);
				}
				if (EngineLoop.quitRequested) break;
			}
			if (EngineLoop.quitRequested || (waitFrames == 0 && commands.IsCompleted)) break;
			EngineLoop.Frame();
			if (GUI.pendingClick != null) { Console.WriteLine("click: nothing named '" + GUI.pendingClick + "' on the screen"); GUI.pendingClick = null; }
			if (waitFrames > 0) waitFrames--;
			next += frameSeconds;
			double ahead = next - clock.Elapsed.TotalSeconds;
			if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
		}
		EngineLoop.Shutdown();
		return 0;
	}

	static void LoadScene(string scene) {
		string root = sceneRoots.TryGetValue(scene, out string r) ? r : scene;
		Type type = game.GetType(root) ?? throw new InvalidOperationException("No class " + root + " in Assembly-CSharp");
		var go = new GameObject(root);
		go.SetActive(false);
		Component c = go.AddComponent(type);
		if (sceneValues.TryGetValue(scene, out var values))
			foreach (var v in values) type.GetField(v.Key).SetValue(c, v.Value);
		go.SetActive(true);
	}

	/// <summary>
	/// Only methods of the load type passed in run, and Main passes only BeforeSceneLoad and
	/// AfterSceneLoad, so a method marked for another load type, which Unity would still call,
	/// never runs here.
	/// </summary>
	static void RunInitializers(RuntimeInitializeLoadType when) {
		foreach (Type t in game.GetTypes())
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a && a.loadType == when)
					m.Invoke(null, null);
	}

	// One command of the player's input; answers how many frames to run before the next command.
	static int Execute(string line) {
		if (line.Length == 0 || line.StartsWith("#")) return 0;
		string[] parts = line.Split(new[] { ' ' }, 2);
		string rest = parts.Length > 1 ? parts[1].Trim() : "";
		switch (parts[0]) {
			case "wait":
				return int.TryParse(rest, out int n) && n > 0 ? n : 1;
			case "click":
				if (!UIHost.Click(rest)) GUI.pendingClick = rest;
				return 1;
			case "type": {
				string[] a = rest.Split(new[] { ' ' }, 2);
				string path = a[0].Replace('_', ' '), text = a.Length > 1 ? a[1] : "";
				if (!UIHost.Type(path, text)) { GUI.pendingTypeLabel = path; GUI.pendingTypeText = text; }
				return 1;
			}
			case "select":
			case "slide": {
				int at = rest.LastIndexOf(' ');
				string path = at < 0 ? rest : rest.Substring(0, at).Replace('_', ' ');
				float.TryParse(at < 0 ? "" : rest.Substring(at + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
				string raw = at < 0 ? rest : rest.Substring(0, at); // an object path keeps its underscores (page_Main)
				if (!(parts[0] == "select" ? UIHost.Select(path, (int)value) || UIHost.Select(raw, (int)value) : UIHost.Slide(path, value) || UIHost.Slide(raw, value))) Console.WriteLine(parts[0] + ": nothing named '" + path + "' on the screen");
				return 1;
			}
			case "key":
			case "hold":
			case "release":
				try {
					if (parts[0] == "key") InputHost.Press(rest); else if (parts[0] == "hold") InputHost.Hold(rest); else InputHost.Release(rest);
				} catch (ArgumentException e) { Console.WriteLine(e.Message); }
				return parts[0] == "key" ? 1 : 0;
			case "mouse": {
				string[] xy = rest.Split(' ');
				InputHost.MoveMouse(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
				return 0;
			}
			case "screen":
				Console.WriteLine("--- screen ---");
				foreach (string s in UIHost.ScreenTexts()) Console.WriteLine(s);
				foreach (string s in GUI.Screen) Console.WriteLine(s);
				Console.WriteLine("--------------");
				return 0;
			case "quit":
				Application.Quit();
				return 0;
			default:
				Console.WriteLine("unknown command: " + line);
				return 0;
		}
	}
}
