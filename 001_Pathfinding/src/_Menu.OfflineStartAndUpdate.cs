/*
 * Sets up the menu's offline game and its per-frame work. CreateFalsePlayerStuff fills
 * GameManager.connectionList with two seats: the local player at key 0 and an AI bot at key 1. An
 * offline game can then read the same connection data an online one would. LoadLevelNow closes the
 * top and bottom doors, frees unused assets and then loads either the user-level scene or the
 * named scene. Update spins the preview level and pulses the flash colours on lobby pages. On the
 * mayhem lobby's master client, it also recomputes unevenTeams from the team counts that
 * CountTeams gathers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class _Menu : Photon.MonoBehaviour
{
	private void CreateFalsePlayerStuff ()
	{
		// Clearing first lets the two Add calls below start again from keys 0 and 1 each time this
		// runs.
		GameManager.connectionList.Clear ();
		ConnectionDetails connectionDetails = new ConnectionDetails ();
		connectionDetails.pName = "YOU";
		connectionDetails.pDeviceID = GameManager.personalIdentifier;
		connectionDetails.pCountry = GameManager.settings.playerCountryCode;
		connectionDetails.pPlatform = _NetworkManager.inst.platforms [GameManager.platformID];
		// Resources.Load gives null when no flag texture matches the country code, and emptyFlag
		// is used then.
		connectionDetails.pFlag = (Texture2D)Resources.Load ("Flags/" + GameManager.settings.playerCountryCode, typeof(Texture2D));
		if (null == connectionDetails.pFlag) {
			connectionDetails.pFlag = emptyFlag;
		}
		connectionDetails.pPlayerID = 0;
		connectionDetails.pIndex = 0;
		connectionDetails.pColorIndex = GameManager.settings.opt_colorMan1;
		connectionDetails.pStyle = GameManager.settings.opt_textureMan1;
		connectionDetails.pAI = false;
		connectionDetails.pLives = 10;
		GameManager.connectionList.Add (0, connectionDetails);
		// GameManager.connectionDetails is read back from the list, so it refers to the entry
		// stored under key 0.
		GameManager.connectionDetails = GameManager.connectionList [0];
		GameManager.m_playerid = 0;		// an online game may have left another seat's id
		GameManager.connectionDetails.SetMaterials ();
		connectionDetails = null;
		// The bot gets a new object, so the fields set below leave the local player's entry in the
		// list untouched.
		connectionDetails = new ConnectionDetails ();
		connectionDetails.pName = "AI BOT";
		connectionDetails.pDeviceID = string.Empty;
		connectionDetails.pCountry = string.Empty;
		connectionDetails.pPlatform = emptyFlag;
		connectionDetails.pFlag = emptyFlag;
		// The bot has the same pPlayerID 0 as the local player; the two seats differ by pIndex and
		// by their list key.
		connectionDetails.pPlayerID = 0;
		connectionDetails.pIndex = 1;
		connectionDetails.pColorIndex = GameManager.settings.opt_colorMan2;
		connectionDetails.pStyle = GameManager.settings.opt_textureMan2;
		connectionDetails.pAI = true;
		connectionDetails.pLives = 10;
		connectionDetails.pScore = 0;
		GameManager.connectionList.Add (1, connectionDetails);
		GameManager.connectionList [1].SetMaterials ();
		connectionDetails = null;
	}

	private IEnumerator LoadLevelNow (string lname)
	{
		_SoundManager.inst.PlaySFX (6, 0.5f);
		Go.to (GOtop.transform, 0.25f, new TweenConfig ().position (new Vector3 (0f, GameManager.topClosed, 0f), false).setEaseType (EaseType.SineOut));
		Go.to (GObottom.transform, 0.25f, new TweenConfig ().position (new Vector3 (0f, GameManager.bottomClosed, 0f), false).setEaseType (EaseType.SineOut));
		// The doors tween for 0.25 s; waiting a full second lets them close fully before the
		// unload and load work starts.
		yield return new WaitForSeconds (1f);
		// Unloading unused assets and forcing a collection before the load releases what the menu
		// no longer references.
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
		yield return new WaitForSeconds (0.5f);
		AsyncOperation async;
		// A selected user level always loads the shared user-generated scene, and lname is then
		// ignored.
		if (null != UserLevels.selectedUserLevel) {
			async = Application.LoadLevelAsync ("__Level_UserGenerated");
		} else {
			async = Application.LoadLevelAsync (lname);
		}
		yield return async;
	}

	private void UpdateMen ()
	{
		// Index 0 is the player's cubeman and index 1 the opponent's. Each gets the Man and Prop
		// materials named after its colour, then the skin texture of its chosen style.
		cubemenSkins [0].material = (Resources.Load ("Materials/Man" + _NetworkManager.inst.unitColorNames [GameManager.settings.opt_colorMan1], typeof(Material)) as Material);
		cubemenWeapons [0].material = (Resources.Load ("Materials/Prop" + _NetworkManager.inst.unitColorNames [GameManager.settings.opt_colorMan1], typeof(Material)) as Material);
		cubemenSkins [0].material.mainTexture = _NetworkManager.inst.unitSkins [GameManager.settings.opt_textureMan1];
		// With a theme selected, the level preview keeps the theme texture; only with no theme
		// does the preview follow the player's colour.
		if (string.IsNullOrEmpty (GameManager.settings.opt_selectedTheme)) {
			levelRenderer [0].material.mainTexture = _NetworkManager.inst.levelTextures [GameManager.settings.opt_colorMan1];
			levelRenderer [1].material.mainTexture = _NetworkManager.inst.levelTextures [GameManager.settings.opt_colorMan1];
		}
		cubemenSkins [1].material = (Resources.Load ("Materials/Man" + _NetworkManager.inst.unitColorNames [GameManager.settings.opt_colorMan2], typeof(Material)) as Material);
		cubemenWeapons [1].material = (Resources.Load ("Materials/Prop" + _NetworkManager.inst.unitColorNames [GameManager.settings.opt_colorMan2], typeof(Material)) as Material);
		cubemenSkins [1].material.mainTexture = _NetworkManager.inst.unitSkins [GameManager.settings.opt_textureMan2];
	}

	void Update ()
	{
		levelShow.SpinLevel ();
		switch(GameManager.GameState)
		{
			case State.LobbySkirmish:
			case State.PreLobby:
				{
					// PingPong over 0..0.5 plus 0.5 swings alpha between 0.5 and 1. The icon
					// colour uses Time.time without the factor 2, so it swings at half the speed.
					flashColor.a = Mathf.PingPong (Time.time * 2f, 0.5f) + 0.5f;
					iconFlashColor.a = Mathf.PingPong (Time.time, 0.5f) + 0.5f;
					break;
				}
			case State.None:
				{
					break;
				}
			case State.LobbyMayhem:
				{
					// Only the master client in a room judges team balance; every other client
					// gets unevenTeams false.
					if ((PhotonNetwork.isMasterClient) && (null != PhotonNetwork.room)) {
						// Count / 2 is integer division before the rounding, so 5 players give
						// teamsHalf 2.
						teamsHalf = Mathf.RoundToInt (GameManager.preConnectionList.Count / 2);
						CountTeams ();
						if (!GameManager.settings.opt_networkFillAI) {
							//Are both teams populated?
							if (GameManager.preConnectionList.Count > 1) {
								// Without bot filling, a lobby of two or more is uneven when a
								// team is empty or holds more than half. For example, 4 players
								// split 3 and 1 gives 3 > 2, which is uneven.
								if (numTeamA == 0 || numTeamB == 0) {
									unevenTeams = true;
								} else {
									//if teamA/teamB are over halfway, it means we have an uneven number of teams
									if (numTeamA > teamsHalf || numTeamB > teamsHalf) {
										unevenTeams = true;
									} else {
										unevenTeams = false;
									}
								}
							} else {
								unevenTeams = false;
							}
						} else {
							// With bots filling seats, a gap is accepted while the free seats
							// could close it. With maxPlayers 6 and 4 players split 3 and 1, the
							// gap is 2 and there are 2 free seats, so the teams are not uneven.
							if (Mathf.Abs (numTeamA - numTeamB) > (PhotonNetwork.room.maxPlayers - PhotonNetwork.playerList.Length)) {
								unevenTeams = true;
							} else {
								unevenTeams = false;
							}

						}
					}
					else {
						unevenTeams = false;
					}
					flashColor.a = Mathf.PingPong (Time.time * 2f, 0.5f) + 0.5f;
					iconFlashColor.a = Mathf.PingPong (Time.time, 0.5f) + 0.5f;
					break;
				}
			case State.FindGame:
				// roomList is the ladder tab picked on the FindGame page; SwitchRooms runs once
				// per change of tab, not every frame.
				if(roomList != roomListOld)
				{
					roomListOld = roomList;
					SwitchRooms();
				}
				break;
			case State.GameSetup:
				// In mayhem setup, numNetworkPlayers is forced to 0 with teams and kept in 0..2
				// without; PlayersGrid clamps it again to the list it draws.
				if(GameManager.settings.opt_playMode == PlayModes.Mayhem)
				{
					if(GameManager.settings.opt_teams)
						numNetworkPlayers = 0;
					else
						numNetworkPlayers = Mathf.Clamp(numNetworkPlayers, 0, 2);
				}
				break;
		}
	}

	private void CountTeams()
	{
		numTeamA = 0;
		numTeamB = 0;
		// A player whose pTeam is neither 0 nor 1 is counted on no team.
		foreach(KeyValuePair<int, ConnectionDetails> kvp in GameManager.preConnectionList)
		{
			if(kvp.Value.pTeam == 0)
				numTeamA++;
			else if(kvp.Value.pTeam == 1)
				numTeamB++;
		}
	}
}
