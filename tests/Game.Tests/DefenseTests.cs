using System.Linq;
using UnityEngine;
using Xunit;

public class DefenseTests
{
	// From the main menu of a fresh install into the level, past the pre-game dialog and the first two hints.
	static void StartLevel(string level, string mode)
	{
		TestWorld.StartGame();
		TestWorld.Do("click DEFENSE", "click " + level, "click " + mode, "click PLAY", "wait 1.5", "click PLAY");
		TestWorld.RunUntil(() => GameManager.GameState == State.Intro && Program.Find("START") != null && Level.inst.spawnLocations.Count > 0, 15);
		Assert.NotNull(Program.Find(level));
		TestWorld.Do("wait 1", "click START", "wait 1", "click OK", "wait 1", "click OK", "wait 1");
		Assert.Equal(State.Game, GameManager.GameState);
	}

	// A tap on the top of a level block, as the player touches it on the screen.
	static void TapTile(string tile)
	{
		Transform t = Level.inst.transform.Cast<Transform>().First(c => c.name == tile);
		Tap(t.position + Vector3.up * t.localScale.y);
	}

	static void Tap(Vector3 world)
	{
		Vector3 s = Camera.main.WorldToScreenPoint(world);
		TestWorld.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", s.x, s.y));
	}

	// Plays on until the condition holds, dismissing the hint windows that stop the game on a fresh install.
	static void PlayUntil(System.Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 30 && !done(); i++) {
			if (Program.Find("OK") != null) {
				Program.Run("wait 0.5");
				if (Program.Find("OK") != null)
					Program.Run("click OK");
			}
			Engine.Frame();
		}
		Assert.True(done(), "condition not reached in " + seconds + " s");
	}

	// The game runs on with no hint window up.
	static bool Playing()
	{
		return GameManager.GameState == State.Game && Time.timeScale > 0f && !GameManager.show_firstPlayerSpawn && !GameManager.show_firstKill
			&& !GameManager.show_firstMultiplier && !GameManager.show_firstLifeLost && !GameManager.show_firstWaveDiff;
	}

	[Fact]
	public void A_whole_game_ends_in_the_score_table_with_the_best_score_and_rating_saved_and_on_the_server_leaderboard()
	{
		StartLevel("ARROW", "CLASSIC");
		Level level = Level.inst;
		ConnectionDetails me = GameManager.connectionDetails;
		TestWorld.Do("clickat 757 181");	// the speed button, third from the bottom right
		Assert.Equal(1.5f, Time.timeScale);

		// A grunt beside the left spawner shoots its agents; a kill pays the agent's cubes.
		TestWorld.Do("key Alpha1");
		TapTile("19_0_2");
		PlayUntil(() => level.playerUpdates.Count == 1 && Playing(), 5);
		int cubes = level.resources[0];
		PlayUntil(() => me.pAgentsKilled > 0, 30);
		Assert.True(level.resources[0] > cubes);

		// The right spawner's agents walk on to the base: the first one there takes the only life.
		PlayUntil(() => level.lives[0] == 0, 60);

		// The end stops the wave spawner: no wave counts down or starts any more.
		int wave = level.waveNumber;
		float countdown = level.waves[wave].waveCountdown;
		TestWorld.Do("wait 1");
		Assert.Equal(wave, level.waveNumber);
		Assert.Equal(countdown, level.waves[wave].waveCountdown);
		PlayUntil(() => Program.Find("EXIT TO MENU") != null, 30);
		Assert.Equal(State.GameOver, GameManager.GameState);
		Assert.NotNull(Program.Find("Y O U   L O S E   ! !"));
		TestWorld.Do("clickat 650 239");	// the fourth of the five stars in the rating box
		int score = me.pScore;
		Assert.True(score > 0);
		Assert.Equal(score, ScoreManager.GetBestScore("ARROW", GameModes.Classic));

		TestWorld.RunUntil(() => Program.Find("SAVE GLOBAL SCORE") != null, 10);
		TestWorld.Do("type 0 DEFENDER", "click SAVE GLOBAL SCORE");
		TestWorld.RunUntil(() => ScoreManager.InternetSaveOK(), 10);

		// Next time the menu shows the local best score, and the leaderboard the saved one.
		TestWorld.Do("click EXIT TO MENU");
		TestWorld.RunUntil(() => Engine.SceneName == "__Menu" && Program.Find("DEFENSE") != null, 15);
		TestWorld.Do("click DEFENSE", "click ARROW", "click CLASSIC", "click PLAY", "wait 1.5");
		Assert.NotNull(Program.Find("BEST SCORE: " + score));
		Assert.NotNull(Program.Find("YOUR RATING: 4"));
		TestWorld.Do("click BACK", "wait 1.5", "click SCORES", "wait 1", "click ARROW", "wait 1", "click CLASSIC");
		TestWorld.RunUntil(() => ScoreManager.scoresReady && ScoreManager.scores.Any(s => s.name == "DEFENDER" && s.score == score), 10);
	}

	[Fact]
	public void A_unit_costs_its_cubes_only_on_a_free_placeable_tile_and_selling_it_refunds_half_and_its_price()
	{
		GameManager.m_playerid = 1;		// as an online game joined second leaves it
		StartLevel("HELLO", "LIMITED PLAYERS");
		Level level = Level.inst;

		TestWorld.Do("key Alpha1");
		Assert.Equal(LevelState.Spawn, level.lState);
		TapTile("97_0_2");
		PlayUntil(() => Playing() && level.lState == LevelState.None, 5);
		Assert.Single(level.playerUpdates);
		Assert.Equal(90, level.resources[0]);
		TestWorld.RunUntil(() => Program.Find("0090") != null, 5);		// the HUD shows this player's cubes
		Assert.Equal(1, level.unitCostIncrementer[0]);

		// The tile now taken, and the spawner's block that is not on the placeable list, are refused.
		TestWorld.Do("key Alpha1");
		TapTile("97_0_2");
		TapTile("12_0_2");
		TestWorld.Do("wait 1");
		Assert.Single(level.playerUpdates);
		Assert.Equal(90, level.resources[0]);
		Assert.Equal(LevelState.Spawn, level.lState);
		TestWorld.Do("key Space");

		// A freezer (HUD slot 3) costs 25; sold, it gives 12 back and its own price drops again.
		TestWorld.Do("key Alpha4");
		TapTile("86_0_2");
		TestWorld.Do("wait 2");
		Assert.Equal(65, level.resources[0]);
		Assert.Equal(1, level.unitCostIncrementer[3]);
		AgentMovement freezer = level.playerUpdates.Single(u => u.m_type == AgentType.Freeze);
		Tap(freezer.transform.position + Vector3.up * 0.5f);
		TestWorld.Do("wait 1", "key X", "wait 1");
		Assert.Equal(77, level.resources[0]);
		Assert.Equal(0, level.unitCostIncrementer[3]);
		Assert.Equal(1, GameManager.connectionDetails.pPlayersSold);
	}

	[Fact]
	public void Pause_holds_the_game_at_any_speed_and_an_agent_at_the_base_takes_one_of_ten_lives()
	{
		StartLevel("ARROW", "LIMITED PLAYERS");
		Level level = Level.inst;

		// The speed button runs the game fast; pause freezes it, the agents stand still until CONTINUE.
		TestWorld.Do("clickat 757 181");	// the speed button, third from the bottom right
		Assert.Equal(GameSpeeds.Fast, level.gSpeed);
		Assert.Equal(1.5f, Time.timeScale);
		PlayUntil(() => level.agentUpdates.Count > 0 && Playing(), 20);
		TestWorld.Do("wait 1", "key Escape", "wait 1");
		Assert.Equal(State.Paused, GameManager.GameState);
		Assert.Equal(0f, Time.timeScale);
		AgentMovement agent = level.agentUpdates[0];
		Vector3 at = agent.transform.position;
		TestWorld.Do("wait 2");
		Assert.Equal(at, agent.transform.position);
		TestWorld.Do("click CONTINUE", "wait 1");
		Assert.Equal(State.Game, GameManager.GameState);
		Assert.Equal(1.5f, Time.timeScale);
		Assert.NotEqual(at, agent.transform.position);

		// The two spawners' first agents come in together: one life each, and the game goes on.
		PlayUntil(() => level.lives[0] < 10, 60);
		Assert.InRange(level.lives[0], 8, 9);
		Assert.Equal(level.lives[0], GameManager.connectionDetails.pLives);
		PlayUntil(Playing, 5);
	}

	[Fact]
	public void Lives_running_out_with_few_cubes_left_and_a_unit_standing_is_a_loss_not_out_of_cubes()
	{
		StartLevel("ARROW", "LIMITED CUBES");
		Level level = Level.inst;
		TestWorld.Do("key Alpha1");
		TapTile("19_0_2");
		PlayUntil(() => level.playerUpdates.Count == 1 && Playing(), 5);
		// kills earn nothing in LIMITED CUBES: 5 cubes left, the grunt the only unit until the end takes it off the field
		level.resources[0] = 5;
		TestWorld.Do("wait 1");
		for (int i = 0; i < 10; i++) {
			level.RemoveLife(0, 1);
			PlayUntil(() => Playing() || GameManager.GameState == State.PreGameOver, 5);
		}
		PlayUntil(() => Program.Find("EXIT TO MENU") != null, 30);
		Assert.NotNull(Program.Find("Y O U   L O S E   ! !"));
	}

	[Fact]
	public void A_bonus_package_lands_on_the_unit_at_its_spot_fills_a_slot_and_the_slot_button_uses_it()
	{
		StartLevel("HELLO", "LIMITED PLAYERS");
		Level level = Level.inst;
		_PackageManager packages = _PackageManager.inst;
		Assert.Single(level.bonusLocations);

		TestWorld.Do("key Alpha1");
		TapTile("97_0_2");
		PlayUntil(() => level.playerUpdates.Count == 1 && Playing(), 5);
		int picked = GameManager.settings.stat_bonus_heal + GameManager.settings.stat_bonus_destroy + GameManager.settings.stat_bonus_freeze;

		// SEND NEXT WAVE (key W) brings the third wave on, and with it the package.
		PlayUntil(() => {
			if (Playing() && level.waves[level.waveNumber].waveCountdown > 0f)
				Program.Run("key W");
			return packages.bonusSlots[0] >= 1 && packages.bonusSlots[0] <= 3;
		}, 60);
		Assert.Empty(packages.packages);
		Assert.Equal(picked + 1, GameManager.settings.stat_bonus_heal + GameManager.settings.stat_bonus_destroy + GameManager.settings.stat_bonus_freeze);

		int type = packages.bonusSlots[0];
		TestWorld.Do("wait 1");
		PlayUntil(Playing, 5);
		TestWorld.Do("click " + packages.packageInitials[type - 1], "frames 2");
		Assert.Equal(99, packages.bonusSlots[0]);
		Assert.Equal(type, level.bonusUsed[0]);
		Assert.NotNull(Program.Find(packages.packageStrings[type - 1]));
	}
}
