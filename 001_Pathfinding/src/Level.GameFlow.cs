/*
 * Runs the level outside the main game loop. A staged intro raises the level and drops the spawn
 * and base markers before switching to the Intro state. Wave text is parsed into WaveDetails, and
 * each wave sets which spawners and bases fire. Hints and achievements share the achievementGO
 * banner. The exit path closes the doors, tears down Photon state, resets first-time flags and
 * loads another scene. Photon callbacks and RPCs keep GameManager.connectionList in step as
 * players toggle ready, leave or ask for a rematch, and players who leave become AI.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class Level : Photon.MonoBehaviour
{
	/// <summary>
	/// Runs at most once per Level instance: exitingGame is set here and never cleared in this
	/// method, so a second button press yields nothing. Time.timeScale goes back to 1 first because
	/// the WaitForSeconds below counts scaled time and would never finish if the game had been
	/// frozen at 0.
	/// </summary>
	IEnumerator ExitGame(string lvl, State menuState)
	{
		if (!exitingGame) {
			exitingGame = true;
			lState = LevelState.Load;
			Time.timeScale = 1f;
			if (Level_GUI)
				Level_GUI.SetActive (false);
			// These TweenConfigs target the GameManager closed y values for the top and bottom
			// door halves over 0.25 s; the 0.5 s wait below outlasts them before any teardown or
			// scene load.
			Go.to (GOtop.transform, 0.25f, new TweenConfig ().position (new Vector3 (0f, GameManager.topClosed, 0f), false).setEaseType (EaseType.CircIn));
			Go.to (GObottom.transform, 0.25f, new TweenConfig ().position (new Vector3 (0f, GameManager.bottomClosed, 0f), false).setEaseType (EaseType.CircIn));
			_SoundManager.inst.PlaySFX (6, 0.5f);
			yield return new WaitForSeconds (0.5f);

			// if this is a network game and the user quits early, they'll take the room down with them so check we're clear first
			if (networkGame || !PhotonNetwork.offlineMode) {
				// The master client clears buffered RPCs and instantiated objects for every player
				// in the room; any other client clears only its own.
				if (PhotonNetwork.isMasterClient) {
					foreach (PhotonPlayer p in PhotonNetwork.playerList) {
						PhotonNetwork.RemoveAllBufferedMessages (p);
						PhotonNetwork.RemoveAllInstantiatedObjects (p);
					}
				} else {
					PhotonNetwork.RemoveAllBufferedMessages (PhotonNetwork.player);
					PhotonNetwork.RemoveAllInstantiatedObjects (PhotonNetwork.player);
				}
				if (PhotonNetwork.room != null) {
					PhotonNetwork.LeaveRoom ();
				}
				if (PhotonNetwork.connected)
					PhotonNetwork.Disconnect ();
			}
			GameManager.show_firstLevel = false;
			GameManager.show_firstKill = false;
			GameManager.show_firstMultiplier = false;
			GameManager.show_firstPlayerSpawn = false;
			GameManager.show_firstLifeLost = false;
			GameManager.show_firstPurchase = false;
			GameManager.show_firstWaveDiff = false;

			Resources.UnloadUnusedAssets ();
			GC.Collect ();
			GameManager.GameState = menuState;
			// Assets and garbage are released before the state change. The interstitial pause
			// applies only when heading to Menu, Loading or GameOver, and only when
			// ShowInterstitial returns true.
			if (menuState == State.Menu || menuState == State.Loading || menuState == State.GameOver) {
				if (AdManager.inst.ShowInterstitial ()) {
					yield return new WaitForSeconds (0.1f);
				}			
			}
			Application.LoadLevel (lvl);
		}
	}

	/// <summary>
	/// A key with no gridCanPlace entry returns true for any val; otherwise the stored value must
	/// equal val exactly, so a key mapped to 1 gives true for val 1 and false for val 0.
	/// </summary>
	public bool CanPlaceGrid(string key, int val)
	{
		if (gridCanPlace.ContainsKey (key))
			return gridCanPlace [key] == val;
		else
			return true;
	}

	/// <summary>
	/// Uses the same rule against gridOccupants: a missing key returns true whatever val is.
	/// </summary>
	public bool IsOccupied(string key, int val)
	{
		if (gridOccupants.ContainsKey (key))
			return gridOccupants [key] == val;
		else
			return true;
	}

	/// <summary>
	/// Stricter than the two checks above: the key must be in both dictionaries, with gridCanPlace
	/// 1 and gridOccupants 0, and a key missing from either gives false.
	/// </summary>
	public bool CanPlace(string key)
	{
		if (gridCanPlace.ContainsKey (key) && gridOccupants.ContainsKey (key))
			return gridCanPlace [key] == 1 && gridOccupants [key] == 0;
		else
			return false;
	}

	/// <summary>
	/// Moves achievementGO to sHeight - 70, holds it for 4 s, then sends it back above sHeight.
	/// After that 1 s exit it removes element 0 of achievementText, so the list must hold at least
	/// one entry when this starts. showingAchievement stays true until the removal is done.
	/// </summary>
	IEnumerator ShowAchievement()
	{
		showingAchievement = true;
		_SoundManager.inst.PlayAchievement ();
		Go.to (achievementGO, 1f, new TweenConfig ().position (new Vector3 (0f, sHeight - 70f, 0f), false).setEaseType (EaseType.CircIn));
		yield return new WaitForSeconds (4f);
		Go.to (achievementGO, 1f, new TweenConfig ().position (new Vector3 (0f, sHeight + 10f, 0f), false).setEaseType (EaseType.CircOut));
		yield return new WaitForSeconds (1f);
		achievementText.RemoveAt (0);
		yield return null;
		showingAchievement = false;
	}

	/// <summary>
	/// showingNewEnemy makes overlapping calls do nothing. The panel rests at y 10 in Classic and
	/// 30 otherwise, then leaves to -120 after 6 s. The flag stays set for another 7 s, so a new
	/// panel can start no sooner than 13 s after the last one.
	/// </summary>
	IEnumerator ShowNewEnemy()
	{
		if (!showingNewEnemy) {
			showingNewEnemy = true;
			if (GameManager.settings.opt_gameMode == GameModes.Classic) {
				Go.to (newEnemyGO, 1f, new TweenConfig ().position (new Vector3 (0f, 10f, 0f), false).setEaseType (EaseType.CircIn));
			} else {
				Go.to (newEnemyGO, 1f, new TweenConfig ().position (new Vector3 (0f, 30f, 0f), false).setEaseType (EaseType.CircIn));
			}
			yield return new WaitForSeconds (6f);
			Go.to (newEnemyGO, 1f, new TweenConfig ().position (new Vector3 (0f, -120f, 0f), false).setEaseType (EaseType.CircOut));
			yield return new WaitForSeconds (7f);
			showingNewEnemy = false;
		}
		yield return null;
	}

	/// <summary>
	/// With loadLevelMesh the level is flattened to y-scale 0 and the doors are opened, so the
	/// elastic scale back to 1 plays as a rise. Without it the scale tween toward 1 still runs.
	/// Each marker then drops 16 units, spawns first and then bases, each starting 0.2 s after the
	/// one before.
	/// </summary>
	IEnumerator LoadLevelPlacements(string levelName)
	{
		if (loadLevelMesh) {
			Vector3 scale = transform.localScale;
			scale.y = 0f;
			transform.localScale = scale;
			StartCoroutine(OpenDoors());
		}

		Vector3 scale2 = transform.localScale;
		scale2.y = 1f;
		Go.to (transform, 1.6f, new TweenConfig ().scale (scale2, false).setEaseType (EaseType.ElasticOut));
		yield return new WaitForSeconds (1f);
		float delayOffset = 0f;
		foreach (Transform t in spawnLocations) {
			Vector3 dest = t.position;
			dest.y = dest.y - 16f;
			Go.to (t, 1.5f, new TweenConfig ().position (dest, false).setEaseType (EaseType.ElasticOut).setDelay (delayOffset));
			delayOffset += 0.2f;
		}
		foreach (Transform t in baseLocations) {
			Vector3 dest = t.position;
			dest.y = dest.y - 16f;
			Go.to (t, 1.5f, new TweenConfig ().position (dest, false).setEaseType (EaseType.ElasticOut).setDelay (delayOffset));
			delayOffset += 0.2f;
		}
		// Waits for the last staggered marker. With 3 spawns and 2 bases the delays run 0 to 0.8
		// and delayOffset ends at 1.0, so the last tween ends at 2.3 s and the wait is 2.5 s.
		yield return new WaitForSeconds (1.5f + delayOffset);
		GameManager.GameState = State.Loading;
		inst.lState = LevelState.None;
		StartCoroutine (ChangeState (State.Intro));
		yield return null;
		ShowNextHint ();

		// A missing connectionDetails or pBaseTransform only skips the SetCurrentTarget message;
		// ready is set to true either way.
		if (GameManager.connectionDetails == null) {
			D.Log ("No connection details");
		} else if (GameManager.connectionDetails.pBaseTransform == null) {
			D.Log ("No pBasetransform set");
		} else {
			GameManager.connectionDetails.pBaseTransform.SendMessage ("SetCurrentTarget", 1);
		}

		ready = true;
	}

	/// <summary>
	/// If achievementGO is on screen (y below sHeight), it is sent off first and the hint's
	/// slide-in is delayed 1.25 s, past that 1 s exit. One-off welcome texts are chosen in priority
	/// order, and each clears its own first-time setting so its branch is not taken again.
	/// Otherwise HintManager supplies the text, and the panel moves in only when the chosen text is
	/// non-empty.
	/// </summary>
	void ShowNextHint()
	{
		float achievementWait = 0f;
		if (achievementGO.position.y < sHeight) {
			achievementWait = 1.25f;
			Go.to (achievementGO, 1f, new TweenConfig ().position (new Vector3 (0f, sHeight + 10f, 0f), false).setEaseType (EaseType.CircOut));
		}

		if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_firstMayhem && !GameManager.settings.opt_teams) {
			nextHint = "Welcome to your first Mayhem game. Click on an enemy base to attack that base. The game is over when there is one man left standing or the waves run out. Click your flashing ready toggle to begin. Good luck!".ToUpper();
			GameManager.show_firstMayhem = false;
			GameManager.settings.opt_firstMayhem = false;
		} else if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_firstTeams && GameManager.settings.opt_teams) {
			nextHint = "Welcome to your first Teams Mayhem game. Click on an opposing teams base to attack that base. The game is over when one team is wiped out or the waves run out. Click your flashing ready toggle to begin.".ToUpper();
			GameManager.show_firstTeams = false;
			GameManager.settings.opt_firstTeams = false;
		} else if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_firstTeamBalance && GameManager.settings.opt_teams) {
			nextHint = "You can see which team is winning by looking at the realtime Team Balance Indicator at the top centre of the game interface. Your team members are the same colour as you but a lighter shade.".ToUpper();
			GameManager.show_firstTeamBalance = false;
			GameManager.settings.opt_firstTeamBalance = false;
		} else if ((GameManager.settings.opt_playMode == PlayModes.Mayhem || GameManager.settings.opt_playMode == PlayModes.Skirmish) && GameManager.settings.opt_firstInfo) {
				nextHint = "You can now turn extra player info on/off in Skirmish and Mayhem games by clicking on the new [i] button during the game. Changing game speed is not available in online games.".ToUpper();
				GameManager.show_firstInfo = false;
				GameManager.settings.opt_firstInfo = false;

		} else {
			nextHint = HintManager.GetNextHint ();
		}

		if (nextHint.Length > 0)
			Go.to (achievementGO, 1f, new TweenConfig ().position (new Vector3 (0f, sHeight - 130f, 0f), false).setEaseType (EaseType.CircIn).setDelay(achievementWait));
	}

	/// <summary>
	/// The panel slides off only if it is visible, and nextHint is cleared 2 s later, so the text
	/// stays in place while the panel moves out.
	/// </summary>
	void CloseHint()
	{
		if (achievementGO.position.y < sHeight) {
			Go.to (achievementGO.transform, 1f, new TweenConfig ().position (new Vector3 (0f, sHeight + 10f, 0f), false).setEaseType (EaseType.CircIn));
		}
		StartCoroutine(CloseHintClear());
	}

	IEnumerator CloseHintClear()
	{
		yield return new WaitForSeconds (2f);
		nextHint = string.Empty;
	}

	// UV fix for low-end devices
	void FixGradients (Transform go)
	{
		// Reading .mesh gives this object its own mesh instance, so shared meshes are untouched.
		// Each vertex's v is rebuilt from local y position and y scale divided by 10. For example,
		// position 2 and scale 3 give a top of 0.5 and a bottom of 0.2, and the else branch gets
		// 0.4.
		Mesh mesh = go.GetComponent<MeshFilter> ().mesh;
		Vector2[] uv = mesh.uv;
		for (int i = 0; i < uv.Length; i++) {
			if (uv [i].x < 0.85f) {
				if (uv [i].y > 0f) {
					uv [i].y = (go.localPosition.y + go.localScale.y) / 10f;
				} else {
					uv [i].y = go.localPosition.y / 10f;
				}
				// The orange/yellow one
			} else if (uv [i].y > 0.95f) {
				uv [i].y = (go.localPosition.y + go.localScale.y) / 10f;
				//The line around the outside
			} else {
				uv [i].y = ((go.localPosition.y + go.localScale.y) / 10f) -.1f;
			}
		} 
		mesh.uv = uv;
	}

	/// <summary>
	/// Sets up the wave at waveNumber, which must be a valid index into waves. All spawns stop
	/// firing (and, outside Defense, all bases), and the countdowns and spawn counters are reset.
	/// Then each WaveAgents group turns firing back on for its spawner.
	/// </summary>
	void GetWaveData()
	{
		for (int i = 0; i < spawnLocations.Count; i++) {
			spawnLocations [i].SendMessage ("SetFire", false);
		}
		if (GameManager.settings.opt_playMode != PlayModes.Defense) {
			for (int i = 0; i < baseLocations.Count; i++) {
				baseLocations [i].SendMessage ("SetFire", false);
			}
		}

		waveCountDown = waves [waveNumber].waveCountdown;
		waveCountDownStart = waveCountDown;
		spawnCountdown = 0;
		spawnCount = 0;
		spawnIndex = 0;
		
		int maxAgent = -1;
		WaveAgents agents = null;
		
		for (int j = 0; j < waves[waveNumber].waveAgents.Count; j++)
		{
			agents = waves[waveNumber].waveAgents[j];
			
			// If the spawner index is past spawnLocations, firing falls back to index 0: spawn 0
			// outside Mayhem, base 0 in Skirmish, and every base in Mayhem.
			if (agents.spawner < spawnLocations.Count){
				if (GameManager.settings.opt_playMode != PlayModes.Mayhem) {
					spawnLocations [agents.spawner].SendMessage ("SetFire", true);
				}
				if (GameManager.settings.opt_playMode != PlayModes.Defense) {
					// baseLocations is indexed with the spawner number that passed only the
					// spawnLocations bound check, so this expects at least as many bases as
					// spawns.
					baseLocations[agents.spawner].SendMessage("SetFire", true);
				}
			} else {
				if (GameManager.settings.opt_playMode != PlayModes.Mayhem && spawnLocations.Count > 0 && spawnLocations [0] != null) {
					spawnLocations[0].SendMessage("SetFire", true);
				}

				if (GameManager.settings.opt_playMode == PlayModes.Skirmish && baseLocations.Count > 0 && baseLocations [0] != null){
					baseLocations[0].SendMessage("SetFire", true);
				}
				if (GameManager.settings.opt_playMode == PlayModes.Mayhem){
					if (baseLocations.Count > 0){
						for (int i = 0; i < baseLocations.Count; i++){
							baseLocations[i].SendMessage("SetFire", true);
						}
					}
				}
			}
			
			// spawnCount ends as the longest agents array across the groups; groups of 3 and 5
			// agents give 5.
			if (agents.agents.Length > spawnCount)
			{
				spawnCount = agents.agents.Length;
			}
			for (int k = 0; k < agents.agents.Length; k++)
			{
				if (agents.agents[k] > maxAgent)
				{
					maxAgent = agents.agents[k];
				}
			}
		}
		if (_PackageManager.inst && GameManager.settings.opt_playMode == PlayModes.Defense)
			_PackageManager.inst.doUpdate ();
	}

    /// <summary>
    /// Each newline-separated part is header|group|group. The header gives wave number, countdown,
    /// spawn time and an optional difficulty. A group gives a spawner index followed by agent ids.
    /// The example below yields countdown 30, spawn time 10, difficulty 3 and one group on spawner
    /// 0 with agents 12, 15, 16 and 17. Floats are parsed with the invariant culture so
    /// comma-decimal locales read them the same. Text with no newline adds no waves, and the method
    /// returns true whenever it finishes.
    /// </summary>
    bool LoadWaveDetails(string levelName)
	{
		string wavedata = fileIO.LoadWaves(levelName, spawnLocations.Count);
		string[] waveparts = wavedata.Split("\n"[0]);
		if (waveparts.Length > 1) {
			// lets split it down into the parts now...
			// 100,30,10,3|0,12,15,16,17 
			for (int i = 0; i < waveparts.Length; i++) {
				string[] sections = waveparts [i].Split ("|" [0]);
				string[] header = sections [0].Split ("," [0]);
				WaveDetails wd = new WaveDetails ();
				wd.waveNumber = System.Convert.ToInt32 (header [0]);
				wd.waveCountdown = float.Parse (header [1], CultureInfo.InvariantCulture);
				wd.waveSpawnTime = float.Parse (header [2], CultureInfo.InvariantCulture);
				if (header.Length > 3) {
					 wd.waveDifficulty = System.Convert.ToInt32(header[3]);
				}
				wd.waveAgents = new List<WaveAgents>();
				for (int j = 1; j < sections.Length; j++) {
					WaveAgents agent = new WaveAgents ();
					string[] split = sections [j].Split ("," [0]);
					agent.spawner = System.Convert.ToInt32 (split [0]);
					agent.agents = new int[split.Length - 1];
					for (int k = 1; k < split.Length; k++) {
						agent.agents [k - 1] = System.Convert.ToInt32 (split [k]);
					}
					wd.waveAgents.Add (agent);
				}
                this.waves.Add(wd);
            }
        }
        Debug.Log(waves.Count + " waves in level...");
        return true;
	}

	/// <summary>
	/// Returns index / width, and GetHeight returns index % width; index 17 with width 5 gives 3
	/// and 2. width must be non-zero.
	/// </summary>
	public int GetWidth(int index, int width)
	{
		int Row = index / width;
		return Row;
	}
	public int GetHeight(int index, int width)
	{
		int Column = index % width;
		return Column;
	}

    /// <summary>
    /// Sets pReady on the first connectionList entry whose pNetworkPlayerID is the given player; if
    /// no entry matches, nothing changes.
    /// </summary>
    [RPC]
    private void UpdateReadyState(PhotonPlayer np, bool state)
    {
		foreach (var p in GameManager.connectionList) {
			if (p.Value.pNetworkPlayerID == np) {
				p.Value.pReady = state;
				D.Log ("Got it");
				break;
			}
		}
    }

	/// <summary>
	/// Non-master clients' Re-Match buttons call this on the master client, which then loads the
	/// named level for the network.
	/// </summary>
	[RPC]
	void ReMatch(string levelname)
    {
        _NetworkManager.inst.LoadNetworkLevel(levelname, true);
    }


    /// <summary>
    /// callDisconnect is set for any player who leaves. During Game or Intro, the leaver's entry
    /// (keyed by Photon ID minus one) becomes AI: it is named from aiNames at its pIndex, gets the
    /// empty flag and platform, and has its wave-start wait cleared. In the lobby states the entry
    /// is only marked AI with style 0.
    /// </summary>
    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
		callDisconnect = true;
        if (PhotonNetwork.player != player)
        {
            D.Log("Another player just left this network game!");
            if (GameManager.GameState == State.Game || GameManager.GameState == State.Intro)
            {
                if (GameManager.connectionList.ContainsKey(player.ID - 1))
                {
                    ConnectionDetails cd = GameManager.connectionList [player.ID - 1];
                    StartCoroutine(DisplayNetworkMessage(string.Format("{0} DISCONNECTED AND IS NOW AI CONTROLLED", cd.pName)));
                    cd.pAI = true;
                    cd.pName = string.Format("{0} [AI]", _NetworkManager.inst.aiNames[cd.pIndex]);
                    cd.pStyle = 0;
					cd.pFlag = _NetworkManager.inst.emptyFlag;
					cd.pPlatform = _NetworkManager.inst.emptyFlag;
					waitForWaveToStart[cd.pIndex] = false;
				}
                ActivateAIBrain();
				// On the master, every player-update view whose owner is no longer in playerList
				// gets a newly allocated view ID.
				if(PhotonNetwork.isMasterClient)
				{
					foreach(AgentMovement p in playerUpdates)
					{
						bool check = false;
						foreach(PhotonPlayer pp in PhotonNetwork.playerList)
						{
							if(p.photonView.owner == pp)
							{
								check = true;
							}
						}
						if(!check)
						{
							p.photonView.viewID = PhotonNetwork.AllocateViewID();
						}
					}
				}
				ResetAIWaitStates();
            }
            else if (GameManager.GameState == State.LobbySkirmish || GameManager.GameState == State.LobbyMayhem)
            {
                if (GameManager.connectionList.ContainsKey(player.ID - 1))
                {
                    ConnectionDetails cd = GameManager.connectionList [player.ID - 1];                    
                    cd.pAI = true;
					cd.pStyle = 0;
                }
            }
        }
    }

	/// <summary>
	/// Polls each frame until the connection state reads Disconnected, and only then switches to
	/// offline mode. Setting wasNetworkGame is what sends the Skirmish end screen to its network
	/// button row.
	/// </summary>
	IEnumerator DisconnectFromPhoton()
	{
		networkGame = false;
		wasNetworkGame = true;
		D.Log ("Disconnecting from Photon");
		PhotonNetwork.Disconnect();
		while (PhotonNetwork.connectionState != ConnectionState.Disconnected)
		{
			yield return null;
		}
		PhotonNetwork.offlineMode = true;

		D.Log ("Disconnecting from Photon: DONE " + GameManager.GameState);
	}

	/// <summary>
	/// networkMessageFader rises by frame delta time to 0.5, holds for 4 s, then falls to 0, and
	/// the text is cleared last. Overlapping calls share this field and this text.
	/// </summary>
	IEnumerator DisplayNetworkMessage(string message)
	{
		networkMessage = message;
		while (networkMessageFader < .5f) {
			networkMessageFader += Time.deltaTime;
			yield return null;
		}
		networkMessageFader = .5f;
		yield return new WaitForSeconds (4f);
		while (networkMessageFader > 0f) {
			networkMessageFader -= Time.deltaTime;
			yield return null;
		}
		networkMessageFader = 0f;
		networkMessage = string.Empty;
	}

	/// <summary>
	/// loggingDisconnect limits this to one post per Level instance. The wave is sent 1-based, and
	/// LogComplete returns to the menu only when the reply is exactly "5".
	/// </summary>
	public void LogDisconnect(int rate)
	{
		if (!loggingDisconnect) {
			loggingDisconnect = true;
			D.Log ("Logging: " + rate);
			WWWForm form = new WWWForm ();
			form.AddField ("userid", GameManager.personalIdentifier);
			form.AddField ("level_name", LevelName);
			form.AddField ("name", GameManager.settings.opt_playername);
			form.AddField ("country", GameManager.settings.playerCountryCode);
			form.AddField ("wavenum", waveNumber + 1);
			form.AddField ("rate", rate);
			form.AddField ("version", GameManager.version.ToString ());


			CoroutineHandler.DataConnection(form, "http://game-stats.example/scores/log_disconnected.php", LogComplete);
		}
	}
	public void LogComplete(string data, bool success)
	{
		D.Log ("Disconnection Logged: " + success);
		D.Log ("Data: " + data);
		if (data == "5") {
			StartCoroutine (ExitGame ("__Menu", State.Menu));
		}
	}

	void OnApplicationQuit()
	{	
		GameManager.SaveSettings ();
	}

	/// <summary>
	/// Acts only when pausing during State.Game. Offline games end as GameOver with time frozen.
	/// Online games disconnect and set networkDisconnected, which makes the end screens offer only
	/// exit and a level pick.
	/// </summary>
	void OnApplicationPause(bool paused) 
	{
		if (paused && GameManager.GameState == State.Game) {
			if (PhotonNetwork.offlineMode) {
				GameManager.GameState = State.GameOver;
				Time.timeScale = 0f;
			} else {
				PhotonNetwork.Disconnect ();
				networkDisconnected = true;
			}
		}								
	}
}
