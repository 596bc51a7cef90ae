using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One world for all tests: a fresh data folder (GAME_DATA), the level server stand-in (GAME_SERVER)
/// and the Photon relay (PHOTON_SERVER) on free loopback ports, all set before the game first reads them.
/// </summary>
public static class TestWorld
{
	public static readonly LevelServer Server;
	public static readonly PhotonRelay Relay;
	public static readonly string DataDir;

	static TestWorld()
	{
		DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataDir);
		Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(DataDir, "player"));
		Server = LevelServer.Start(0, Path.Combine(DataDir, "server"));
		Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + Server.Port);
		Relay = PhotonRelay.Start(0);
		Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + Relay.Port);
	}

	/// <summary>Starts the game as the Player does, on a fresh install (or again on the same one), from the first scene to the main menu.</summary>
	public static void StartGame(bool freshInstall = true)
	{
		Scenes.RegisterAll();
		Engine.Frames(3);	// requests of the last test reach their callbacks, as they would in a running game
		Engine.Reset();
		PhotonNetwork.Disconnect();		// a new start has no connection
		if (freshInstall)
			PlayerPrefs.DeleteAll();
		GameManager.GameState = State.Loading;
		Engine.LoadScene(Scenes.Boot);
		RunUntil(() => Engine.SceneName == "__Menu" && Program.Find("PLAY") != null, 15);
	}

	/// <summary>Carries out Player commands; a click needs its control on the screen.</summary>
	public static void Do(params string[] commands)
	{
		foreach (string command in commands) {
			if (command.StartsWith("click "))
				Assert.True(Program.Find(command.Substring(6)) != null, "no control " + command.Substring(6));
			Program.Run(command);
		}
	}

	/// <summary>Runs frames until the condition holds; fails after the given game seconds.</summary>
	public static void RunUntil(Func<bool> done, float seconds = 30f)
	{
		for (int i = 0; i < seconds * 30 && !done(); i++)
			Engine.Frame();
		Assert.True(done(), "condition not reached in " + seconds + " s; the screen shows: " + string.Join(" | ", GUI.LastPass.Select(c => c.Text)));
	}
}
