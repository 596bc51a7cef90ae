using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

public class OnlineTests
{
	// What a relay would deliver from BOB, another client: the event passes through the one dispatch point.
	static void FromBob(PhotonEvent e, int actor)
	{
		e.Client = "bob";
		e.Actor = actor;
		e.ActorName = "BOB|BOB-ID|GB|0|2|1";
		PhotonNetwork.Dispatch(e);
	}

	[Fact]
	public void A_host_alone_fills_a_Mayhem_room_with_bots_and_the_match_runs_through_the_network_calls()
	{
		TestWorld.StartGame();
		GameManager.settings.opt_playername = "ANNA";
		TestWorld.Do("click MAYHEM", "click BOXED", "click HUMANS/BOTS - ONLINE", "click PLAY", "wait 1.5", "click PLAY", "wait 1.5", "click 4", "click HOST GAME", "wait 3");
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
		TestWorld.Do("click SKIRMISH", "click ANGLES", "click HUMAN - ONLINE", "click PLAY", "wait 1.5", "click PLAY", "wait 1.5", "click HOST GAME", "wait 3", "click START", "wait 5");
		Assert.Equal("_Level_ANGLES", Engine.SceneName);
		Assert.True(GameManager.connectionList[1].pAI);

		TestWorld.Do("clickat 621 373");
		TestWorld.RunUntil(() => Level.inst.waveNumber >= 1, 60);
	}

	[Fact]
	public void Joining_a_room_that_has_gone_shows_the_failure_message()
	{
		TestWorld.StartGame();
		TestWorld.Do("click SKIRMISH", "click ANGLES", "click HUMAN - ONLINE", "click PLAY", "wait 1.5", "click PLAY", "wait 1.5", "click JOIN GAME", "wait 2");
		string room = "ANGLES,BOB,GB,0,0,BOB-ID,,-1,@@S";
		FromBob(new PhotonEvent { Code = PhotonEventCode.CreateRoom, Room = room, Visible = true, Open = true, MaxPlayers = 2, Properties = new Hashtable() }, 1);
		TestWorld.Do("wait 0.5");
		Assert.NotNull(Program.Find("JOIN"));
		FromBob(new PhotonEvent { Code = PhotonEventCode.LeaveRoom, Room = room }, 1);

		_NetworkManager.inst.JoinGame(room, "BOB");		// what JOIN does, a moment late
		TestWorld.Do("wait 0.5");
		Assert.Null(PhotonNetwork.room);
		Assert.NotNull(Program.Find("COULD NOT JOIN THAT GAME"));
		TestWorld.Do("wait 3.5");
		Assert.Null(Program.Find("COULD NOT JOIN THAT GAME"));
	}

	[Fact]
	public void When_the_host_leaves_a_match_the_joiner_takes_over_and_a_bot_takes_the_seat()
	{
		TestWorld.StartGame();
		GameManager.settings.opt_playername = "ANNA";
		TestWorld.Do("click SKIRMISH", "click ANGLES", "click HUMAN - ONLINE", "click PLAY", "wait 1.5", "click PLAY", "wait 1.5", "click JOIN GAME", "wait 2");
		Hashtable props = new Hashtable { { "type", "skirmish" }, { "numPlayers", "2" }, { "fillAI", "0" }, { "teams", "0" }, { "placement", "0" }, { "waves", "20" }, { "levelid", "-1" } };
		FromBob(new PhotonEvent { Code = PhotonEventCode.CreateRoom, Room = "ANGLES,BOB,GB,0,0,BOB-ID,,-1,@@S", Visible = true, Open = true, MaxPlayers = 2, Properties = props }, 1);
		TestWorld.Do("wait 0.5", "click JOIN");
		PhotonPlayer bob = PhotonNetwork.playerList.First(p => p.ID == 1);
		FromBob(new PhotonEvent { Code = PhotonEventCode.Rpc, ViewID = 1, Method = "AddPlayer", Target = PhotonTargets.AllBuffered, Args = new object[] { bob } }, 1);
		TestWorld.Do("wait 2");
		Assert.Equal(State.LobbySkirmish, GameManager.GameState);
		Assert.False(PhotonNetwork.isMasterClient);

		FromBob(new PhotonEvent { Code = PhotonEventCode.Rpc, ViewID = 1, Method = "LoadLevelAll", Target = PhotonTargets.All, Args = new object[] { "ANGLES", false } }, 1);
		TestWorld.Do("wait 5");
		Assert.Equal("_Level_ANGLES", Engine.SceneName);
		Assert.Equal("BOB", GameManager.connectionList[0].pName);
		Assert.Equal(1, GameManager.m_playerid);
		FromBob(new PhotonEvent { Code = PhotonEventCode.Rpc, ViewID = 3, Method = "UpdateReadyState", Target = PhotonTargets.All, Args = new object[] { bob, true } }, 1);
		TestWorld.Do("clickat 621 325", "wait 1");		// ANNA's ready box, second row
		Assert.Equal(State.Game, GameManager.GameState);

		FromBob(new PhotonEvent { Code = PhotonEventCode.LeaveRoom, Room = PhotonNetwork.room.name }, 1);
		TestWorld.Do("wait 1");
		Assert.True(PhotonNetwork.isMasterClient);
		Assert.True(GameManager.connectionList[0].pAI);
		Assert.True(Level.inst.aiBrain.enabled);
		Assert.NotNull(Program.Find("BOB DISCONNECTED AND IS NOW AI CONTROLLED"));
	}
}
