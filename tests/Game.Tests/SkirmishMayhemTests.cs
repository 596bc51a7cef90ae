using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class SkirmishMayhemTests
{
	// Main menu to the Skirmish START dialog of ANGLES against the computer.
	static void StartSkirmish()
	{
		TestWorld.StartGame();
		TestWorld.Do("click SKIRMISH", "click BOT - OFFLINE", "click ANGLES", "click PLAY", "wait 1.5", "click PLAY");
		TestWorld.RunUntil(() => Engine.SceneName == "_Level_ANGLES" && GameManager.GameState == State.Intro, 20);
		TestWorld.Do("wait 0.5", "click START");
		TestWorld.RunUntil(() => GameManager.GameState == State.Game, 10);
	}

	// Main menu through the host setup page to the Mayhem level of BOXED, then the player's READY toggle.
	static void StartMayhem(params string[] options)
	{
		TestWorld.StartGame();
		TestWorld.Do("click MAYHEM", "click JUST BOTS - OFFLINE");
		TestWorld.Do(options.Select(o => "click " + o).ToArray());
		TestWorld.Do("click BOXED", "click PLAY", "wait 1.5", "click PLAY", "wait 1.5");
		Assert.Equal(State.GameSetup, GameManager.GameState);
		TestWorld.Do("click PLAY");
		// every base position is handed out before the level can load
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, _NetworkManager.inst.positionAllocations.OrderBy(p => p));
		TestWorld.RunUntil(() => Engine.SceneName == "_Level_BOXED" && ReadyToggle() != null, 20);
		ClickAt(ReadyToggle().ScreenRect);
		TestWorld.RunUntil(() => GameManager.GameState == State.Game, 10);
	}

	static GUIControl ReadyToggle()
	{
		return GUI.LastPass.FirstOrDefault(c => c.Kind == "Button" && c.Text == string.Empty);
	}

	static void ClickAt(Rect r)
	{
		Program.Run(string.Format(CultureInfo.InvariantCulture, "clickat {0} {1}", r.x + r.width / 2f, Screen.height - (r.y + r.height / 2f)));
	}

	static void ClickOnBase(Transform b)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(b.position + Vector3.up * 0.5f);
		Program.Run(string.Format(CultureInfo.InvariantCulture, "clickat {0} {1}", p.x, p.y));
	}

	static List<ConnectionDetails> Players { get { return GameManager.connectionList.Values.ToList(); } }

	// The numbers the result screen shows in the row of a label, left to right.
	static int[] Row(string label)
	{
		GUIControl head = Program.Find(label);
		return GUI.LastPass.Where(c => c.Kind == "Label" && c.ScreenRect.y == head.ScreenRect.y && c.ScreenRect.x > head.ScreenRect.x)
			.OrderBy(c => c.ScreenRect.x).Select(c => int.Parse(c.Text)).ToArray();
	}

	[Fact]
	public void Skirmish_against_the_computer_plays_to_the_result_and_back_to_the_level_choice()
	{
		StartSkirmish();
		ConnectionDetails me = GameManager.connectionList[0], bot = GameManager.connectionList[1];
		Assert.False(me.pAI);
		Assert.True(bot.pAI);
		Assert.Same(Level.inst.baseLocations[0], me.pBaseTransform);
		Assert.Same(Level.inst.spawnLocations[0], bot.pBaseTransform);

		// the computer buys units with its cubes and walks them to their places; waves go for both sides
		int cubes = Level.inst.resources[1];
		TestWorld.RunUntil(() => Level.inst.resources[1] < cubes, 30);
		TestWorld.RunUntil(() => Level.inst.playerUpdates.Any(u => u != null && u.m_myPlayerID == 1 && u.m_state == AgentState.Defending), 30);
		TestWorld.RunUntil(() => Level.inst.agentUpdates.Where(a => a != null).Select(a => a.m_side).Distinct().Count() == 2, 30);

		// the idle player loses every life; the computer wins
		TestWorld.Do("key Equals");
		TestWorld.RunUntil(() => GameManager.GameState == State.GameOver, 300);
		Assert.Equal(0, me.pLives);
		Assert.Equal(WinState.Lose, me.pWinState);
		Assert.Equal(WinState.Win, bot.pWinState);
		Assert.NotNull(Program.Find("Y O U   L O S E   ! !"));
		Assert.NotNull(Program.Find("AI BOT"));

		// the waves stop with the match
		HashSet<AgentMovement> before = new HashSet<AgentMovement>(Object.FindObjectsOfType<AgentMovement>());
		TestWorld.Do("wait 15");
		Assert.DoesNotContain(Object.FindObjectsOfType<AgentMovement>(), a => !before.Contains(a));

		TestWorld.Do("click PICK NEW LEVEL");
		TestWorld.RunUntil(() => Engine.SceneName == "__Menu" && Program.Find("PLAY") != null, 10);
		Assert.Equal(State.GameSelection, GameManager.GameState);
	}

	[Fact]
	public void Team_Mayhem_against_bots_plays_to_the_result_and_rematches()
	{
		StartMayhem("2 TEAMS", "4", "OMG");
		List<ConnectionDetails> players = Players;
		ConnectionDetails me = GameManager.connectionDetails;
		Assert.Equal(4, players.Count);
		Assert.Equal(3, players.Count(p => p.pAI));
		Assert.Equal(2, players.Count(p => p.pTeam == me.pTeam));
		Assert.Equal(4, players.Select(p => p.pBaseTransform).Distinct().Count());
		Assert.Equal(4, Level.inst.networkConnectors.Count);

		// clicking an enemy base sends the player's waves there
		List<ConnectionDetails> enemies = players.Where(p => p.pTeam != me.pTeam).ToList();
		ConnectionDetails target = enemies.First(p => p.pIndex != me.pCurrentTarget);
		TestWorld.Do("wait 1");
		ClickOnBase(target.pBaseTransform);
		Assert.Equal(target.pIndex, me.pCurrentTarget);

		// every computer player buys units, they walk to their places and are sent on from there; the waves steal lives
		HashSet<int> buyers = new HashSet<int>();
		HashSet<AgentMovement> placed = new HashSet<AgentMovement>();
		bool sentOn = false;
		TestWorld.RunUntil(() => {
			foreach (AgentMovement u in Level.inst.playerUpdates.Where(u => u != null)) {
				buyers.Add(u.m_myPlayerID);
				if (u.m_state == AgentState.Defending)
					placed.Add(u);
				else if (placed.Contains(u))
					sentOn = true;
			}
			return buyers.Count == 3 && sentOn && players.Any(p => p.pLives < 10);
		}, 120);
		Assert.DoesNotContain(me.pIndex, buyers);

		// a team is out only when all its players are: the first enemy's base goes, the match goes on
		for (int i = 0; i < 10; i++)
			Level.inst.RemoveLife(enemies[0].pIndex, me.pIndex);
		TestWorld.Do("wait 2");
		Assert.Equal(0, enemies[0].pLives);
		Assert.Equal(State.Game, GameManager.GameState);
		// and its computer player buys no more units
		HashSet<AgentMovement> units = new HashSet<AgentMovement>(Level.inst.playerUpdates);
		TestWorld.Do("wait 6");
		Assert.DoesNotContain(Level.inst.playerUpdates, u => u != null && u.m_myPlayerID == enemies[0].pIndex && !units.Contains(u));

		for (int i = 0; i < 10; i++)
			Level.inst.RemoveLife(enemies[1].pIndex, me.pIndex);
		TestWorld.RunUntil(() => GameManager.GameState == State.GameOver, 15);
		Assert.All(players, p => Assert.Equal(p.pTeam == me.pTeam ? WinState.Win : WinState.Lose, p.pWinState));
		// the teams table adds up its players
		Assert.Equal(players.Where(p => p.pTeam == me.pTeam).Sum(p => p.pLives), Row("WINNING TEAM")[3]);
		Assert.Equal(0, Row("LOSING TEAM")[3]);

		Level played = Level.inst;
		TestWorld.Do("click RE-MATCH");
		TestWorld.RunUntil(() => Level.inst != played && Level.inst != null && ReadyToggle() != null, 20);
		Assert.Equal(players, Players);
		Assert.All(players, p => Assert.Equal(10, p.pLives));
	}

	[Fact]
	public void Skirmish_is_won_when_the_computer_loses_its_last_life_with_the_achievement_sound()
	{
		StartSkirmish();
		for (int i = 0; i < 10; i++)
			Level.inst.RemoveLife(1, 0);
		TestWorld.RunUntil(() => _SoundManager.inst.achievement.isPlaying, 5);	// DUELLIST, the first Skirmish win, is earned
		TestWorld.RunUntil(() => GameManager.GameState == State.GameOver, 15);
		Assert.Equal(WinState.Win, GameManager.connectionList[0].pWinState);
		Assert.Equal(WinState.Lose, GameManager.connectionList[1].pWinState);
		Assert.NotNull(Program.Find("C O N G R A T U L A T I O N S !"));
	}

	[Fact]
	public void A_Skirmish_lost_on_lives_with_the_higher_score_is_listed_under_VS_AI_and_counted_a_loss()
	{
		StartSkirmish();
		int[] before = AnglesWinsAndLosses();
		// a grunt by the player's base earns cubes; the computer is down to its last life when the player's run out
		ConnectionDetails me = GameManager.connectionList[0];
		Transform tile = Level.inst.transform.Cast<Transform>().Where(t => Level.inst.CanPlace(t.name)).OrderBy(t => Vector3.Distance(t.position, me.pBaseTransform.position)).First();
		Vector3 p = Camera.main.WorldToScreenPoint(tile.position + Vector3.up * tile.localScale.y);
		TestWorld.Do("key Alpha1", string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.y));
		TestWorld.RunUntil(() => Level.inst.resources[0] > 110, 120);
		while (Level.inst.lives[1] > 1)
			Level.inst.RemoveLife(1, 0);
		while (Level.inst.lives[0] > 0)
			Level.inst.RemoveLife(0, 1);
		TestWorld.RunUntil(() => GameManager.GameState == State.GameOver && ScoreManager.InternetSaveOK(), 20);
		Assert.True(me.pScore > GameManager.connectionList[1].pScore);
		Assert.NotNull(Program.Find("Y O U   L O S E   ! !"));

		TestWorld.Do("click EXIT TO MENU");
		TestWorld.RunUntil(() => Engine.SceneName == "__Menu" && Program.Find("SCORES") != null, 15);
		TestWorld.Do("click SCORES", "wait 1.5", "click VS AI");
		TestWorld.RunUntil(() => ScoreManager.skirmishScoresReady, 10);
		Assert.Contains(ScoreManager.skirmishScores, r => r.own && r.score >= me.pScore);
		Assert.NotEmpty(GameManager.settings.playerCountryCode);
		TestWorld.RunUntil(() => GUI.LastPass.Any(c => c.Kind == "Texture" && c.Text == GameManager.settings.playerCountryCode), 5);	// the row's flag
		TestWorld.Do("click VS HUMAN");
		TestWorld.RunUntil(() => ScoreManager.skirmishScoresReady, 10);
		Assert.DoesNotContain(ScoreManager.skirmishScores, r => r.own && r.score == me.pScore);	// (an online test may have put a human game of this player there)
		TestWorld.RunUntil(() => ScoreManager.skirmishStatsReady, 10);
		Assert.Equal(new[] { before[0], before[1] + 1 }, AnglesWinsAndLosses());
		// only Defense keeps a local last and best score, on the scores page and the level page
		Assert.DoesNotContain(GUI.LastPass, c => c.Text.Contains("LAST"));
		TestWorld.Do("click BACK", "wait 1.5", "click PLAY", "wait 1.5");
		Assert.Equal(State.GameSelection, GameManager.GameState);
		Assert.DoesNotContain(GUI.LastPass, c => c.Text.Contains("LAST"));
	}

	// The player's STATS against the computer on ANGLES, as the menu loads them at its start.
	static int[] AnglesWinsAndLosses()
	{
		SkirmishStat t = ScoreManager.skirmishAI.FirstOrDefault(x => x.level_name == "ANGLES");
		return t == null ? new[] { 0, 0 } : new[] { int.Parse(t.wins), int.Parse(t.losses) };
	}

	[Fact]
	public void The_computer_places_its_units_by_its_own_base_or_by_the_base_it_attacks()
	{
		StartMayhem("INDIVIDUAL", "3", "OMG");
		ConnectionDetails bot = GameManager.connectionList[1], target = GameManager.connectionList[2];
		bot.pBaseTransform.SendMessage("SetCurrentTarget", target.pIndex);
		Assert.Equal(target.pIndex, bot.pCurrentTarget);

		// the base nearest to each spot it picks
		List<string> nearest = new List<string>();
		for (int i = 0; i < 30; i++) {
			string tile;
			Vector3 spot = Level.inst.aiBrain.GetSpawnLocation(bot.pIndex, out tile);
			nearest.Add(Players.Select(p => p.pBaseTransform).OrderBy(b => Vector3.Distance(b.position, spot)).First().name);
		}
		Assert.Contains(target.pBaseTransform.name, nearest);
		Assert.All(nearest, b => Assert.Contains(b, new[] { bot.pBaseTransform.name, target.pBaseTransform.name }));
	}

	[Fact]
	public void Individual_Mayhem_ends_with_the_last_player_standing_as_the_winner()
	{
		StartMayhem("INDIVIDUAL", "3");
		Assert.Equal(new[] { 0, 1, 2 }, Players.Select(p => p.pTeam).OrderBy(t => t));

		for (int i = 0; i < 10; i++)
			Level.inst.RemoveLife(1, 2);
		TestWorld.Do("wait 2");
		Assert.Equal(State.Game, GameManager.GameState);

		// the other opponent's lives reach 0 before the end is called (as an update from another player can):
		// a base looking for a new target finds none left, and the search ends
		GameManager.connectionList[0].pLives = 0;
		Task pick = Task.Run(() => GameManager.connectionList[2].pBaseTransform.SendMessage("SetRandomTarget"));
		Assert.True(pick.Wait(10000), "the search for a target does not end");

		for (int i = 0; i < 10; i++)
			Level.inst.RemoveLife(0, 2);
		TestWorld.RunUntil(() => GameManager.GameState == State.GameOver, 15);
		Assert.Equal(WinState.Win, GameManager.connectionList[2].pWinState);
		Assert.Equal(WinState.Lose, GameManager.connectionList[0].pWinState);
		Assert.Equal(WinState.Lose, GameManager.connectionList[1].pWinState);
	}
}
