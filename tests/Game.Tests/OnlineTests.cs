using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

public class OnlineTests
{
	[Fact]
	public void A_host_alone_fills_a_Mayhem_room_with_bots_and_the_match_runs_through_the_network_calls()
	{
		TestWorld.StartGame();
		GameManager.settings.opt_playername = "ANNA";
		TestWorld.Do("click MAYHEM", "click BOXED", "click HUMANS/BOTS - ONLINE", "click PLAY", "wait 1.5", "click PLAY", "wait 1.5", "click 4", "click HOST GAME");
		RunUntilShown("START");
		Assert.Equal(State.LobbyMayhem, GameManager.GameState);
		Assert.StartsWith("BOXED,ANNA,", PhotonNetwork.room.name);
		Assert.Equal("1", PhotonNetwork.room.customProperties["fillAI"]);
		TestWorld.Do("type 0 hello", "click SEND", "wait 0.5");
		Assert.Contains(_NetworkManager.inst.chatList, c => c.message == "HELLO");

		TestWorld.Do("click START", "wait 5");
		Assert.Equal("_Level_BOXED", Engine.SceneName);
		Assert.Equal(3, GameManager.connectionList.Values.Count(c => c.pAI));
		Assert.Equal(4, Level.inst.networkConnectors.Count);

		TestWorld.Do("clickat 621 373");
		TestWorld.RunUntil(() => Level.inst.agentUpdates.Count > 0, 20);
		Assert.Equal(State.Game, GameManager.GameState);
	}

	[Fact]
	public void A_Skirmish_host_who_starts_alone_plays_a_bot_and_the_waves_go_on()
	{
		TestWorld.StartGame();
		TestWorld.Do(SkirmishOnline);
		TestWorld.Do("click HOST GAME");
		RunUntilShown("START");
		TestWorld.Do("click START", "wait 5");
		Assert.Equal("_Level_ANGLES", Engine.SceneName);
		Assert.True(GameManager.connectionList[1].pAI);

		TestWorld.Do("clickat 621 373");
		TestWorld.RunUntil(() => Level.inst.waveNumber >= 1, 60);

		// the game against the bot goes on the versus-computer ladder
		TestWorld.Do("key Equals");
		TestWorld.RunUntil(() => GameManager.GameState == State.GameOver, 300);
		TestWorld.RunUntil(() => ScoreManager.scoresSavedInternet, 10);
		var saved = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(TestWorld.Server.DataDir, "state.json")));
		var posts = saved["posts"]["post_score_skirmish"].AsArray();
		Assert.Equal("0", (string)posts[posts.Count - 1]["human"]);
	}

	static readonly string[] SkirmishOnline = { "click SKIRMISH", "click ANGLES", "click HUMAN - ONLINE", "click PLAY", "wait 1.5", "click PLAY", "wait 1.5" };
	static readonly string[] MayhemOnline = { "click MAYHEM", "click BOXED", "click HUMANS/BOTS - ONLINE", "click 2 TEAMS", "click PLAY", "wait 1.5", "click PLAY", "wait 1.5" };

	static void RunUntilShown(string text)
	{
		TestWorld.RunUntil(() => Program.Find(text) != null, 30);
	}

	[Fact]
	public void Two_Players_play_an_online_Skirmish_to_the_same_result_and_a_rematch()
	{
		TestWorld.StartGame();
		GameManager.settings.opt_playername = "ANNA";
		TestWorld.Do(SkirmishOnline);
		TestWorld.Do("click HOST GAME");
		RunUntilShown("START");
		using (OtherPlayer ben = new OtherPlayer("BEN")) {
			// BEN finds ANNA's room in JOIN GAME and joins it; both lobbies list both names and both chats
			ben.Do(SkirmishOnline);
			ben.Do("click JOIN GAME");
			ben.WaitFor("ANNA");
			ben.Do("click JOIN");
			ben.WaitFor("WAITING FOR THE HOST TO START");
			ben.WaitFor("ANGLES - SKIRMISH   2/2 PLAYERS");
			ben.WaitFor("BEN");		// his own seat, which his game lists a second after joining
			RunUntilShown("BEN");
			Assert.NotNull(Program.Find("ANGLES - SKIRMISH   2/2 PLAYERS"));
			TestWorld.Do("type 0 hi ben", "click SEND");
			ben.Do("type 0 hello anna", "click SEND");
			ben.WaitFor("ANNA: HI BEN");
			RunUntilShown("BEN: HELLO ANNA");

			// both ready: the match runs on both, each side's waves walk on the other
			TestWorld.Do("click START");
			TestWorld.RunUntil(() => Engine.SceneName == "_Level_ANGLES" && GameManager.GameState == State.Intro, 20);
			ben.WaitFor("READY");
			ben.Do("clickat 621 325");
			TestWorld.Do("clickat 621 373");
			TestWorld.RunUntil(() => GameManager.GameState == State.Game, 10);
			ConnectionDetails anna = GameManager.connectionList[0], opponent = GameManager.connectionList[1];
			Assert.Equal("BEN", opponent.pName);
			Assert.False(opponent.pAI);
			ben.WaitFor("01/20");

			// BEN buys a grunt for a spot on his side (his camera is turned round): it walks here as his
			Level.inst.cameraNull.eulerAngles += new Vector3(0, 180, 0);
			Vector3 spot = Camera.main.WorldToScreenPoint(Level.inst.placementLocations.First(p => p.name == "38_1").pos);
			Level.inst.cameraNull.eulerAngles -= new Vector3(0, 180, 0);
			ben.Do("key Alpha1", string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", spot.x, spot.y));
			TestWorld.RunUntil(() => Level.inst.playerUpdates.Any(u => u != null && u.photonView.owner == opponent.pNetworkPlayerID), 10);
			// while his wave's units live BEN holds the next wave, and his flag is kept here
			TestWorld.RunUntil(() => Level.inst.waitForWaveToStart[opponent.pIndex], 20);

			// neither defends: lives run out on both sides, and both result pages name the same winner
			TestWorld.RunUntil(() => GameManager.GameState == State.GameOver, 240);
			Assert.NotEqual(anna.pLives, opponent.pLives);
			bool annaWon = anna.pLives > opponent.pLives;
			Assert.NotNull(Program.Find(annaWon ? "C O N G R A T U L A T I O N S !" : "Y O U   L O S E   ! !"));
			ben.WaitFor(annaWon ? "Y O U   L O S E   ! !" : "C O N G R A T U L A T I O N S !");

			// BEN asks for a re-match: the master starts it on both; BEN quits in the middle of it
			ben.Do("click RE-MATCH");
			TestWorld.RunUntil(() => GameManager.GameState == State.Intro, 20);
			ben.WaitFor("READY");
			ben.Do("clickat 621 325");
			TestWorld.Do("clickat 621 373");
			TestWorld.RunUntil(() => GameManager.GameState == State.Game, 10);
			ben.Quit();
			RunUntilShown("BEN DISCONNECTED AND IS NOW AI CONTROLLED");
			Assert.True(opponent.pAI);
		}
	}

	[Fact]
	public void When_the_host_leaves_a_team_Mayhem_the_joiner_takes_over_and_a_bot_takes_the_seat()
	{
		TestWorld.StartGame();
		GameManager.settings.opt_playername = "ANNA";
		using (OtherPlayer ben = new OtherPlayer("BEN")) {
			ben.Do(MayhemOnline);
			ben.Do("click 4", "click HOST GAME");
			ben.WaitFor("BOXED - MAYHEM   1/4 PLAYERS");
			TestWorld.Do(MayhemOnline);
			TestWorld.Do("click JOIN GAME");
			RunUntilShown("MAYHEM");		// the tabs, once connected
			TestWorld.Do("click MAYHEM");
			RunUntilShown("JOIN");
			TestWorld.Do("wait 1", "click JOIN");	// once the list has slid in
			TestWorld.RunUntil(() => GameManager.preConnectionList.Count == 2, 10);
			Assert.Equal(State.LobbyMayhem, GameManager.GameState);
			Assert.False(PhotonNetwork.isMasterClient);

			// the host's team switches are seen here
			ConnectionDetails host = GameManager.preConnectionList[0];
			int team = host.pTeam;
			ben.Do("click SWITCH TEAM");
			TestWorld.RunUntil(() => host.pTeam != team, 10);
			ben.Do("click SWITCH TEAM");
			TestWorld.RunUntil(() => host.pTeam == team, 10);
			ben.Do("click START");
			TestWorld.RunUntil(() => Engine.SceneName == "_Level_BOXED" && GameManager.GameState == State.Intro, 30);
			Assert.Equal(4, GameManager.connectionList.Count);
			Assert.Equal(2, GameManager.connectionList.Values.Count(c => c.pAI));
			Assert.Same(host, GameManager.connectionList[0]);
			Assert.Equal("BEN", host.pName);
			ben.WaitFor("READY");
			ben.Do("clickat 621 373");
			TestWorld.Do("clickat 621 325");		// ANNA's ready box, second row
			TestWorld.RunUntil(() => GameManager.GameState == State.Game, 10);

			ben.Quit();
			RunUntilShown("BEN DISCONNECTED AND IS NOW AI CONTROLLED");
			Assert.True(PhotonNetwork.isMasterClient);
			Assert.True(host.pAI);
			Assert.True(Level.inst.aiBrain.enabled);
		}
	}

	[Fact]
	public void A_private_room_lists_no_password_and_lets_in_only_who_types_it()
	{
		TestWorld.StartGame();
		using (OtherPlayer ben = new OtherPlayer("BEN")) {
			ben.Do(SkirmishOnline);
			ben.Do("type 0 secret", "click HOST GAME");
			ben.WaitFor("ANGLES - SKIRMISH   1/2 PLAYERS");
			TestWorld.Do(SkirmishOnline);
			TestWorld.Do("click JOIN GAME");
			RunUntilShown("PRIVATE");
			Assert.DoesNotContain("SECRET", _NetworkManager.inst.roomListSkirmish[0].name);

			TestWorld.Do("click PRIVATE", "type 0 wrong", "click GO", "wait 1");
			Assert.Null(PhotonNetwork.room);
			TestWorld.Do("click PRIVATE", "type 0 secret", "click GO");
			TestWorld.RunUntil(() => GameManager.GameState == State.LobbySkirmish, 30);
			ben.WaitFor("ANGLES - SKIRMISH   2/2 PLAYERS");
		}
	}

	[Fact]
	public void Joining_a_room_that_has_gone_shows_the_failure_message()
	{
		TestWorld.StartGame();
		using (OtherPlayer ben = new OtherPlayer("BEN")) {
			ben.Do(SkirmishOnline);
			ben.Do("click HOST GAME");
			ben.WaitFor("ANGLES - SKIRMISH   1/2 PLAYERS");
			TestWorld.Do(SkirmishOnline);
			TestWorld.Do("click JOIN GAME");
			RunUntilShown("JOIN");
			string room = _NetworkManager.inst.roomListSkirmish[0].name;
			ben.Quit();
			// the room goes from the relay; this game runs no frames meanwhile, so it has not heard
			Assert.True(SpinWait.SpinUntil(() => !RelayLists(room), 30000), "the relay still lists " + room);
			_NetworkManager.inst.JoinGame(room, "BEN");	// what JOIN does, a moment late
		}
		RunUntilShown("COULD NOT JOIN THAT GAME");
		Assert.Null(PhotonNetwork.room);
		TestWorld.Do("wait 2.5");
		Assert.NotNull(Program.Find("COULD NOT JOIN THAT GAME"));
		TestWorld.RunUntil(() => Program.Find("COULD NOT JOIN THAT GAME") == null, 1);	// gone after its three seconds
	}

	// Whether the relay's lobby has the room, as it tells a new client: each room's CreateRoom after the Welcome; a second Hello's Welcome ends the list.
	static bool RelayLists(string room)
	{
		using (TcpClient probe = new TcpClient("127.0.0.1", TestWorld.Relay.Port)) {
			StreamWriter writer = new StreamWriter(probe.GetStream()) { AutoFlush = true };
			StreamReader reader = new StreamReader(probe.GetStream());
			writer.WriteLine("{\"Code\":\"Hello\"}\n{\"Code\":\"Hello\"}");
			reader.ReadLine();
			bool listed = false;
			for (JsonNode e; (string)(e = JsonNode.Parse(reader.ReadLine()))["Code"] != "Welcome"; )
				listed |= (string)e["Code"] == "CreateRoom" && (string)e["Room"] == room;
			return listed;
		}
	}
}
