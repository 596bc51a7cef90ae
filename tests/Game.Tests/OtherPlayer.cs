using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// A second Player process on this machine, with its own GAME_DATA, the same server and relay; it reads
/// commands on standard input and its output is kept. The test's own game runs its frames meanwhile.
/// </summary>
public sealed class OtherPlayer : IDisposable
{
	readonly Process process;
	readonly List<string> output = new List<string>();

	public OtherPlayer(string name)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll")) {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		start.Environment["GAME_DATA"] = Path.Combine(TestWorld.DataDir, name + "-" + Guid.NewGuid().ToString("N"));
		process = Process.Start(start);
		process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
		process.BeginOutputReadLine();
		WaitFor("PROFILE", 60);
		Do("click PROFILE", "wait 0.5", "type 0 " + name, "click BACK", "wait 0.5");
	}

	public void Do(params string[] commands)
	{
		foreach (string command in commands)
			process.StandardInput.WriteLine(command);
		process.StandardInput.Flush();
	}

	/// <summary>Runs this game's frames in real time until the other Player's screen shows a control with that text.</summary>
	public void WaitFor(string text, float seconds = 30f)
	{
		int from;
		lock (output) from = output.Count;
		Stopwatch clock = Stopwatch.StartNew();
		Func<bool> seen = () => { lock (output) return output.Skip(from).Any(l => l.Contains("\"" + text + "\"")); };
		double start = Time.realtimeSinceStartup;
		for (int frame = 0; !seen() && clock.Elapsed.TotalSeconds < seconds; ) {
			if (Time.realtimeSinceStartup - start > clock.Elapsed.TotalSeconds) {
				Thread.Sleep(5);
				continue;
			}
			if (frame++ % 15 == 0)
				Do("screen");
			Engine.Frame();
		}
		lock (output)
			Assert.True(seen(), "the other Player does not show " + text + "; its last log lines: " + string.Join(" | ", output.Where(l => !l.StartsWith("  ")).TakeLast(10)));
	}

	/// <summary>Quits the other Player and waits until its process has ended.</summary>
	public void Quit()
	{
		Do("quit");
		process.WaitForExit(30000);
	}

	public void Dispose()
	{
		if (!process.HasExited)
			process.Kill();
		process.Dispose();
	}
}
