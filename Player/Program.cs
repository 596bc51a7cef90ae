// The start: does the engine's part of running the game. It registers the scenes and prefabs, loads
// the first scene, runs the frame loop and carries out commands, read from standard input or from a
// script file named as the first argument. While no command is given, frames keep running.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.RegisterAll();
		Engine.LoadScene(Scenes.Boot);

		if (args.Length > 0) {
			foreach (string line in File.ReadAllLines(args[0]))
				if (!Run(line) || Engine.QuitRequested)
					break;
		} else {
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() => {
				string line;
				while ((line = Console.In.ReadLine()) != null)
					lines.Add(line);
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();
			// Each wait for the next line runs one frame of 1/30 s.
			while (!Engine.QuitRequested) {
				string line;
				if (lines.TryTake(out line, 33)) {
					if (!Run(line))
						break;
				} else if (lines.IsCompleted)
					break;
				else
					Engine.Frame();
			}
		}
		Engine.Quit();
		return 0;
	}

	// Carries out one command line; false for quit.
	public static bool Run(string line)
	{
		string text = line.Trim();
		if (text.Length == 0 || text.StartsWith("#"))
			return true;
		Console.WriteLine("> " + text);
		int space = text.IndexOfAny(new[] { ' ', '\t' });
		string command = (space < 0 ? text : text.Substring(0, space)).ToLowerInvariant();
		string rest = space < 0 ? string.Empty : text.Substring(space + 1).Trim();
		try {
			switch (command) {
				case "wait":
					Engine.Wait(Number(rest));
					break;
				case "frames":
					Engine.Frames(int.Parse(rest, CultureInfo.InvariantCulture));
					break;
				case "click":
					GUIControl control = Find(rest);
					if (control == null) {
						Console.WriteLine("no control \"" + rest + "\" in the last GUI pass");
						break;
					}
					Rect r = control.ScreenRect;
					float x = r.x + r.width / 2f, y = Screen.height - (r.y + r.height / 2f);
					Play(() => InputFeed.Click(x, y));
					break;
				case "clickat": {
					float[] v = Numbers(rest, 2);
					Play(() => InputFeed.Click(v[0], v[1]));
					break;
				}
				case "drag": {
					float[] v = Numbers(rest, 4);
					Play(() => InputFeed.Drag(v[0], v[1], v[2], v[3]));
					break;
				}
				case "tap": {
					float[] v = Numbers(rest, 2);
					Play(() => InputFeed.Tap(v[0], v[1]));
					break;
				}
				case "type": {
					int gap = rest.IndexOf(' ');
					int field = int.Parse(gap < 0 ? rest : rest.Substring(0, gap), CultureInfo.InvariantCulture);
					InputFeed.Type(field, gap < 0 ? string.Empty : rest.Substring(gap + 1));
					Engine.Frame();
					break;
				}
				case "key":
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
					Play(() => InputFeed.Key(key));
					break;
				case "screen":
					foreach (GUIControl c in GUI.LastPass)
						Console.WriteLine("  " + c);
					break;
				case "scene":
					Console.WriteLine("scene " + Engine.SceneName);
					foreach (GameObject go in Engine.RootObjects)
						Console.WriteLine("  " + go.name + (go.activeSelf ? string.Empty : " (inactive)"));
					break;
				case "quit":
					return false;
				default:
					Console.WriteLine("unknown command: " + command);
					break;
			}
		} catch (Exception e) {
			Console.WriteLine("command failed: " + e.Message);
		}
		return true;
	}

	// Queues the input and runs frames until all of it has reached the game.
	static void Play(Action queue)
	{
		queue();
		while (InputFeed.Pending)
			Engine.Frame();
	}

	// The first control of the last pass with that text; line breaks in a control's text count as spaces.
	public static GUIControl Find(string text)
	{
		IReadOnlyList<GUIControl> pass = GUI.LastPass;
		Func<string, string> plain = s => (s ?? string.Empty).Replace("\r", string.Empty).Replace('\n', ' ').Trim();
		return pass.FirstOrDefault(c => plain(c.Text) == text)
			?? pass.FirstOrDefault(c => string.Equals(plain(c.Text), text, StringComparison.OrdinalIgnoreCase));
	}

	static float Number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static float[] Numbers(string s, int count)
	{
		float[] v = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
		if (v.Length != count)
			throw new FormatException("expected " + count + " numbers");
		return v;
	}
}
