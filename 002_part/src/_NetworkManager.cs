/*
 * Keeps one Unity object alive across scenes to start the game, fade the splash screen into the
 * menu, and run the Photon multiplayer flow from connection through lobby to level load.
 * CreateNewGame connects or goes offline, then builds a room name and custom properties and
 * creates the room. Photon's OnJoinedRoom callback reads those properties back into
 * GameManager.settings and broadcasts AddPlayer, so every client fills
 * GameManager.preConnectionList. LoadNetworkLevel then has each client run LoadLevelAll, which
 * moves that list into GameManager.connectionList, pads it with AI, assigns teams and colours,
 * resets scores and loads the scene. Shared state lives in GameManager statics and in
 * positionAllocations, colsTaken and chatList here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class _NetworkManager : Photon.MonoBehaviour
{
	/// <summary>
	/// Set in Awake. This class also reads its own arrays through it, as in inst.numWavesNum and
	/// inst.platforms.
	/// </summary>
	public static _NetworkManager inst;
	/// <summary>
	/// Awake sets its alpha to 0, then FadeSplash drives it from 1 down to 0.
	/// </summary>
	public GUITexture splash;
	/// <summary>
	/// Receives ActivateAIBrain when this client becomes master client. While it is null, nothing
	/// is sent.
	/// </summary>
	public GameObject gameLevel;
	
	public Color[] teamBlueColors;
	public Color[] teamRedColors;
	
	/// <summary>
	/// Indexed by a player's colour index. AddChatItem clamps into it, and ParseIndex bounds colour
	/// indices by the smaller of this array's length and colsTaken's length.
	/// </summary>
	public Color[] unitColorSwatches;
	public string[] unitColorNames;
	public Texture2D[] unitColorTextures;
	public Texture2D[] unitSkins;
	public Texture2D[] levelTextures;

	public Texture2D checkBoxOn;
	public Texture2D checkBoxOff;

	public Texture2D whiteSwatch;
	public Material[] bloodMaterials;

	public Material materialLevelMobile;
	public Material materialLevelMobileUser;
	public LayerMask cullinkMaskMobile;
	public LayerMask cullinkMaskMobileUser;

	/// <summary>
	/// Set by checkReady to the AND of every connection's pReady. An empty connectionList leaves it
	/// true.
	/// </summary>
	private bool isReady;
	private bool userLevelReady;

	/// <summary>
	/// ","[0] is the char ',', so Split gets a single separator and this yields eight entries.
	/// </summary>
	public string[] visualStyles = "NONE,EYEPATCH,NINJA,PC,MAC,SMILEY,ALIEN,SKELETON".Split(","[0]);
	
	// POSSIBLE COLORSWITCH MATS
	public bool[] colsTaken = new bool[10];

	public Texture2D emptyFlag;
	public Texture2D[] platforms;
	public Texture2D[] platformsSmall;

	/// <summary>
	/// Indexed by a player slot when naming AI entries, so its six names cover slots 0 to 5.
	/// </summary>
	public string[] aiNames = "ATRAX,LINUS,PILAT,NUMBO,ALTAR,HEXOG".Split(","[0]);
	/// <summary>
	/// Pairs by index with numWavesNum: the "*" option maps to 10000. The chosen option index picks
	/// the value stored in the room's "waves" property.
	/// </summary>
	public string[] numWaves = "20,30,40,50,*".Split(","[0]);
	public int[] numWavesNum = new int[]{20,30,40,50,10000};
	public string[] diffs = "EASY,MEDIUM,OMG".Split(","[0]);
	
	/// <summary>
	/// Status text written at each connection step and cleared in OnCreatedRoom.
	/// </summary>
	public string networkMessage = "";
	public List<RoomInfo> roomListSkirmish = new List<RoomInfo>();
	public List<RoomInfo> roomListMayhem = new List<RoomInfo>();

	// Keep a record of where teams and players should start
	public int[] positionAllocations = new int[6] {99,99,99,99,99,99};

	public LayerMask[] enemyMasks;

	/// <summary>
	/// Set by JoinGame before the join is attempted.
	/// </summary>
	public string nameOfHost = "";
	public List<ChatItem> chatList = new List<ChatItem>();

	private int lastLevelPrefix;
	/// <summary>
	/// Running total of chat rows. Each AddChatItem adds the item's row count plus 2.
	/// </summary>
	public int messageLength;

	
	// INSTANTIATION
	private void Awake()
	{
		Debug.Log("Starting engines...");
		// Keeps this object across the LoadLevel calls in FadeSplash and LoadLevelAll, so Photon
		// callbacks and RPCs still reach it after the scene changes.
		DontDestroyOnLoad(this);
		
		// SET THE STARTING BACKGROUND
		splash.color = new Color(0.5f,0.5f,0.5f,0);
		inst = this;
		
		Go.duplicatePropertyRule = DuplicatePropertyRuleType.RemoveRunningProperty;

		GameManager.networkCancel = false;
		
		// SETUP MATERIALS
		GameManager.SetupPlatforms();
		
		// node details
		HintManager.Load();

		Instantiate(Resources.Load("ChartBoostAndroidManager", typeof(GameObject)),Vector3.zero, Quaternion.identity);
		GameManager.isIpadRetina = false;
		ChartBoostAndroid.init("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE");
		
		// load options
		GameManager.LoadSettings();
		
		Application.targetFrameRate = 60;
		GameManager.GameState = State.Menu;
		
		// Photon sends observed serialization updates three times per second.
		PhotonNetwork.sendRateOnSerialize = 3;

		StartCoroutine(FadeSplash());
	}

	/// <summary>
	/// Holds the splash fully opaque for two seconds, then subtracts frame time from alpha, so the
	/// fade lasts about one second. At 60 fps each frame removes about 0.0167. The menu scene loads
	/// when the fade ends.
	/// </summary>
	private IEnumerator FadeSplash()
	{
		Color col = new Color(0.5f,0.5f,0.5f,1);
		splash.color = col;

		yield return new WaitForSeconds(2f);
		while(col.a > 0)
		{
			col.a -= Time.deltaTime;
			splash.color = col;
			yield return null;
		}
		// The last subtraction can push alpha below zero, so it is pinned to exactly 0 before the
		// menu loads.
		col.a = 0f;
		splash.color = col;
		
		Application.LoadLevel("__Menu");
	}

	/// <summary>
	/// Offline mode counts as not online even while the connection state reads Connected.
	/// </summary>
	public bool IsOnline()
	{
		return !PhotonNetwork.offlineMode && PhotonNetwork.connectionState == ConnectionState.Connected;
	}

	/// <summary>
	/// Starts true and ANDs in each connection's pReady flag, so a single unready player makes it
	/// false.
	/// </summary>
	private void checkReady()
	{
		isReady = true;
		foreach (KeyValuePair<int,ConnectionDetails> player in GameManager.connectionList)
		{
			isReady = isReady && player.Value.pReady;	
		}
	}

	/// <summary>
	/// Checks the cached room list first. A missing room goes straight to OnPhotonJoinRoomFailed,
	/// so the UI sees the same failure flags as a real failed join.
	/// </summary>
	public void JoinGame(string room, string host)
	{
		nameOfHost = host;
		if(CheckRoomExists(room))
		{
			D.Log("*** Joining " + room + " from host " + host);
		PhotonNetwork.JoinRoom(room);
		}
		else
		{
			D.Log("*** Room: " + room + " does not exist!");
			OnPhotonJoinRoomFailed();
		}
	}

	/// <summary>
	/// Exact-name linear scan of the room list Photon last received from the server.
	/// CreateNewGameGo uses it to avoid creating a room with a duplicate name.
	/// </summary>
	public bool CheckRoomExists(string room)
	{
		foreach(RoomInfo ri in PhotonNetwork.GetRoomList())
		{
			
			if(ri.name == room)
			{
				return true;
			}
		}
		return false;
	}

	// Room names are listed to every client: a private room carries this hash of its password,
	// salted with the host's identifier, never the password itself.
	public static string PasswordHash(string password, string salt)
	{
		// An empty password yields an empty field, which marks an open room. Otherwise the result
		// is SHA-256 of the UTF-8 bytes of salt followed by password, as 64 hex characters once
		// BitConverter's dashes are removed.
		if(password.Length == 0)
			return string.Empty;
		using(System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
			return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(salt + password))).Replace("-", string.Empty);
	}
	
	/// <summary>
	/// Packs six '|' separated fields that AddNetworkPlayer unpacks by position: name, identifier,
	/// country, platform, colour, style. The order here must match the indexes used there. A player
	/// name containing '|' produces more than six parts, and that player then shows as Anonymous.
	/// </summary>
	public void SetPlayerName()
	{
		PhotonNetwork.playerName = GameManager.settings.opt_playername + "|" +	GameManager.personalIdentifier	+ "|" + GameManager.settings.playerCountryCode + "|" + GameManager.platformID + "|" + GameManager.settings.opt_colorMan1.ToString() + "|" + GameManager.settings.opt_textureMan1.ToString();
	}

	public void CreateNewGame()
	{
		StartCoroutine(CreateNewGameGo());
	}

	private IEnumerator CreateNewGameGo()
	{
		// SET PHOTON NAME TO OUR VARIABLE
		SetPlayerName();
		
		// Both lists are cleared so entries from a previous session don't reach AddPlayer or
		// LoadLevelAll.
		GameManager.preConnectionList.Clear();
		GameManager.connectionList.Clear();
		
		
		if(GameManager.settings.opt_versus == Versus.Human)
		{
			GameManager.GameState = State.PreLobby;
			networkMessage = "CONNECTING TO MULTI-PLAYER SERVER";
			// The one-second pause gives the player a chance to cancel. networkCancel is checked
			// after each wait and reset, so the next attempt starts clean.
			yield return new WaitForSeconds(1f);
			
			if(GameManager.networkCancel)
			{
				GameManager.networkCancel = false;
				yield break;
			}

			PhotonNetwork.offlineMode = false;
			float connectTimer = 10f;
			// An existing connection is closed first, and the coroutine waits for Disconnected
			// before reconnecting.
			if(PhotonNetwork.connectionState != ConnectionState.Disconnected)
			{
				PhotonNetwork.Disconnect();
				while (PhotonNetwork.connectionState != ConnectionState.Disconnected) {
						networkMessage = "RESETTING NETWORK HOST CONNECTION";
						yield return null;
				}
			}
			if(GameManager.networkCancel)
			{
				GameManager.networkCancel = false;
				yield break;
			}
			// The networkVersion string is passed as Photon's game version, so clients with a
			// different version string are kept apart.
			PhotonNetwork.ConnectUsingSettings(GameManager.networkVersion);
			networkMessage = "AUTHENTICATING";
			// Waits up to ten seconds of frame time for the Authenticated state.
			while(connectTimer > 0 && PhotonNetwork.connectionStateDetailed != PeerState.Authenticated)
			{
				connectTimer -= Time.deltaTime;
				yield return null;
			}
			// On timeout or cancel, the coroutine disconnects and goes back to the menu without
			// creating a room.
			if(PhotonNetwork.connectionStateDetailed != PeerState.Authenticated || GameManager.networkCancel)
			{
				GameManager.networkCancel = false;
				PhotonNetwork.Disconnect();
				GameManager.GameState = State.Menu;
				yield break;
			}

			Hashtable roomData = new Hashtable();
			// Objects a player instantiated are not removed automatically when that player leaves
			// the room.
			PhotonNetwork.autoCleanUpPlayerObjects = false;
			networkMessage = "CREATING GAME SESSION";
			// Used as the room's player cap: 2 for skirmish, the configured player count for
			// mayhem.
			int maxRoomNumber = 2;
			string roomName = "";

			switch(GameManager.settings.opt_playMode)
			{
			case PlayModes.Skirmish:
				maxRoomNumber = 2;
				roomData.Add("type", "skirmish");
				// Skirmish stores "2" as a string while mayhem stores an int. OnJoinedRoom calls
				// ToString before Convert.ToInt32, so both forms work.
				roomData.Add("numPlayers", "2");
				roomData.Add("fillAI", "0");
				roomData.Add("teams", "0");
				roomData.Add("placement", GameManager.settings.opt_skirmishTowerPlacement.ToString());
				roomData.Add("waves",inst.numWavesNum[GameManager.settings.opt_numSkirmishWaves].ToString());
				
				// if we have selected a usergenerated level, save the ID and the NAME. 
				// We check this later when loading the level at the same time as versus AI
				if(UserLevels.selectedUserLevel != null)
				{
					// The comma-separated room name is what lobby browsers see: level name, player
					// name, country, platform, wave option index, identifier, password hash, user
					// level id, then the "@@S" marker that ProcessRoomsList sorts on.
					roomName = UserLevels.selectedUserLevel.name + "," + GameManager.settings.opt_playername + "," + GameManager.settings.playerCountryCode + "," + GameManager.platformID + "," + GameManager.settings.opt_numSkirmishWaves +"," + GameManager.personalIdentifier	+ "," + PasswordHash(GameManager.networkPassword, GameManager.personalIdentifier) + "," + UserLevels.selectedUserLevel.id + "," + "@@S";
				}
				else
				{
					// "," + -1 concatenates to "-1", the same marker the "levelid" property uses
					// for a built-in level.
					roomName = GameManager.settings.opt_levelnameMP + "," + GameManager.settings.opt_playername + "," + GameManager.settings.playerCountryCode + "," + GameManager.platformID + "," +GameManager.settings.opt_numSkirmishWaves +"," + GameManager.personalIdentifier	+ "," + PasswordHash(GameManager.networkPassword, GameManager.personalIdentifier) + "," + -1 + "," + "@@S";
				}
				break;
			case PlayModes.Mayhem:
				maxRoomNumber = GameManager.settings.opt_numNetworkPlayers;
				roomData.Add("type", "mayhem");
				roomData.Add("numPlayers", maxRoomNumber);
				roomData.Add("fillAI", GameManager.settings.opt_networkFillAI ? "1" : "0");
				roomData.Add("teams",  GameManager.settings.opt_teams ? "1" : "0");
				roomData.Add("waves",inst.numWavesNum[GameManager.settings.opt_numMayhemWaves].ToString());
				
				if(UserLevels.selectedUserLevel != null)
				{
					// Mayhem names insert a teams flag, "YES" or "-", before the identifier and
					// end with "@@M".
					roomName = UserLevels.selectedUserLevel.name + "," + GameManager.settings.opt_playername + "," + GameManager.settings.playerCountryCode + "," + GameManager.platformID + "," +GameManager.settings.opt_numMayhemWaves +"," + (GameManager.settings.opt_teams ? "YES" : "-") + "," + GameManager.personalIdentifier	+ "," + PasswordHash(GameManager.networkPassword, GameManager.personalIdentifier) + "," +  UserLevels.selectedUserLevel.id + "," + "@@M";
				}
				else
				{
					roomName =  GameManager.settings.opt_levelnameMH + "," + GameManager.settings.opt_playername + "," + GameManager.settings.playerCountryCode + "," + GameManager.platformID + "," +GameManager.settings.opt_numMayhemWaves +","  + (GameManager.settings.opt_teams ? "YES" : "-") + "," + GameManager.personalIdentifier	+ "," + PasswordHash(GameManager.networkPassword, GameManager.personalIdentifier) + "," + -1 + "," + "@@M";
				}
				break;
			}
			if(UserLevels.selectedUserLevel != null)
			{
				roomData.Add("levelid", UserLevels.selectedUserLevel.id.ToString());
			}
			else
			{
				roomData.Add("levelid", "-1");
			}
			
			// CreateRoom is passed an empty lobby property list, so browsers see none of roomData
			// and rely on the room name. If that name is already listed, the client disconnects
			// instead, and OnJoinedRoom does not follow from here.
			if(!CheckRoomExists(roomName))
			{
			PhotonNetwork.CreateRoom(roomName, true, true, maxRoomNumber, roomData, new string[0]);
			}
			else
			{
				D.Log("Room exists, sorry!");
				PhotonNetwork.Disconnect();
			}
		}
		else // IF VERUSUS SELECTED IS OFFLINE
		{
			// Offline play forces AI fill and calls the joined-room handler directly, reusing the
			// online path.
			PhotonNetwork.offlineMode = true;
			GameManager.settings.opt_networkFillAI = true;
			// CALLBACK TO JOINED ROOM used by both online and offline
			OnJoinedRoom();
		}
	}

	private void OnCreatedRoom()
	{
		// Only the master client clears the status text and the internet-issues flag.
		if(!PhotonNetwork.isMasterClient)return;
		networkMessage = "";
		GameManager.internetIssues=false;
	}

	/// <summary>
	/// Resets all six slots to 99 as the unassigned value, then places players 0 to 5 into random
	/// free slots by retrying taken ones. The result is a permutation such as {3,0,5,1,4,2}.
	/// Online, the master sends it buffered so clients that join later receive it too.
	/// </summary>
	private IEnumerator RandomisePositions(){
		for(int p=0;p<positionAllocations.Length;p++)
		{
			positionAllocations[p] = 99;
		}
		
		for(int p=0;p<6;p++)
		{
			int r = UnityEngine.Random.Range(0,positionAllocations.Length);
			while(positionAllocations[r] != 99)
			{
				r = UnityEngine.Random.Range(0,positionAllocations.Length);
			}
			positionAllocations[r] = p;
		}
		yield return null;
		if(!PhotonNetwork.offlineMode)
		{
			photonView.RPC("SetPositions",PhotonTargets.AllBuffered,(object)positionAllocations);
		}
		D.Log("Sending positions");
	}

	// RPC
	[RPC]
	void SetPositions(int[] pos)
	{
		// Copies element by element into the existing array, keeping the same array reference.
		for(int a=0;a<pos.Length;a++)
		{
			positionAllocations[a] = pos[a];
		}
	}

	[RPC]
	public void ChangeAI(bool ai)
	{
		GameManager.settings.opt_networkFillAI = ai;
	}

	[RPC]
	public void ChangeTeam(int index, int team)
	{
		// Keyed by player id in the pre-game list. An unknown id is only logged.
		if(GameManager.preConnectionList.ContainsKey(index))
		{
			GameManager.preConnectionList[index].pTeam = team;
			
		}
		else
		{
			D.Log("Cant change teams for index: "+index);
		}
	}

	[RPC]
	void AddPlayer(PhotonPlayer player)
	{
		// Used both as a buffered RPC and as a direct call in offline play.
		StartCoroutine(AddNetworkPlayer(player));
	}

	private IEnumerator AddNetworkPlayer(PhotonPlayer player)
	{
		
		if(!PhotonNetwork.offlineMode)
		{
			/////////////////////////////////
			// FIX TO SLOW PROCESSING TIME 
			if(!PhotonNetwork.isMasterClient && GameManager.preConnectionList.Count == 0 && player == PhotonNetwork.player)
			{
				yield return new WaitForSeconds(1f);
			}

			string[] playerDetails = player.name.Split('|');
			// Key is Photon actor ID minus one, clamped to 0 to 10: actor 1 becomes key 0, and
			// actor 15 becomes key 10.
			int pid = Mathf.Clamp(player.ID-1,0,10);
			ConnectionDetails c = new ConnectionDetails();
			// Any field count other than the six SetPlayerName writes falls back to Anonymous with
			// the local player's colour and style settings.
			if(playerDetails.Length == 6)
			{
				c.pName = playerDetails[0];
				c.pDeviceID = playerDetails[1];
				c.pCountry = playerDetails[2];
				// A non-numeric or out-of-range platform field shows emptyFlag instead of indexing
				// outside platforms.
				int platformIndex = ParseIndex(playerDetails[3], inst.platforms.Length, -1);
				c.pPlatform = platformIndex >= 0 ? inst.platforms[platformIndex] : emptyFlag;
				// The flag is looked up by country code under Resources/Flags. A missing texture
				// falls back to emptyFlag.
				c.pFlag = (Texture2D)Resources.Load("Flags/"+c.pCountry, typeof(Texture2D));
				if(c.pFlag == null)
				{
					c.pFlag = emptyFlag;
				}
				// Bounded by both arrays so the index is valid for swatches and colsTaken alike.
				// An invalid value falls back to this client's own colour setting.
				c.pColorIndex = ParseIndex(playerDetails[4], Mathf.Min(unitColorSwatches.Length, colsTaken.Length), GameManager.settings.opt_colorMan1);
				c.pStyle = ParseIndex(playerDetails[5], int.MaxValue, GameManager.settings.opt_textureMan1);
				
			}
			else
			{
				c.pName = "Anonymous";
				c.pDeviceID = "N/A";
				c.pCountry = "*";
				c.pPlatform = emptyFlag;
				c.pFlag = emptyFlag;
				c.pColorIndex = GameManager.settings.opt_colorMan1;
				c.pStyle = GameManager.settings.opt_textureMan1;
			}
			c.pPlayerID = pid;
			c.pNetworkPlayerID = player;
			
			if(GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams)
			{
				// Teams alternate by the current entry count: 0 entries gives team 0, 1 gives team
				// 1, 2 gives team 0.
				c.pTeam = (GameManager.preConnectionList.Count % 2 == 0 || GameManager.preConnectionList.Count == 0) ? 0 : 1;
			}
			else
			{
				// Outside team mayhem, LoadLevelAll later rewrites the team to the player's final
				// index.
				c.pTeam = c.pIndex;
			}
			
			// Adds or replaces, so a repeated AddPlayer for the same key does not throw.
			if(!GameManager.preConnectionList.ContainsKey(pid))
			{
				GameManager.preConnectionList.Add(pid, c);
			}
			else
			{
				GameManager.preConnectionList[pid] = c;
			}		
			c.SetMaterials();
		}
		else
		{
			// Offline there is one human, always key 0, parsed from the local player name. In team
			// mayhem that player is on team 0.
			string[] playerDetails = PhotonNetwork.playerName.Split('|');
			int pid = 0;
			ConnectionDetails c = new ConnectionDetails();

			if(playerDetails.Length == 6)
			{
				c.pName = playerDetails[0];
				c.pDeviceID = playerDetails[1];
				c.pCountry = playerDetails[2];
				int platformIndex = ParseIndex(playerDetails[3], inst.platforms.Length, -1);
				c.pPlatform = platformIndex >= 0 ? inst.platforms[platformIndex] : emptyFlag;
				c.pFlag = (Texture2D)Resources.Load("Flags/"+c.pCountry, typeof(Texture2D));
				if(c.pFlag == null)
				{
					c.pFlag = emptyFlag;
				}
				c.pColorIndex = ParseIndex(playerDetails[4], Mathf.Min(unitColorSwatches.Length, colsTaken.Length), GameManager.settings.opt_colorMan1);
				c.pStyle = ParseIndex(playerDetails[5], int.MaxValue, GameManager.settings.opt_textureMan1);
			}
			else
			{
				c.pName = "Anonymous";
				c.pDeviceID = "N/A";
				c.pCountry = "*";
				c.pPlatform = emptyFlag;
				c.pFlag = emptyFlag;
				c.pColorIndex = GameManager.settings.opt_colorMan1;
				c.pStyle = GameManager.settings.opt_textureMan1;
			}
			c.pPlayerID = pid;
			c.pNetworkPlayerID = player;
			
			if(GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams)
			{
				c.pTeam = 0;
			}
			else
			{
				c.pTeam = c.pIndex;
			}
			
			if(!GameManager.preConnectionList.ContainsKey(pid))
			{
				GameManager.preConnectionList.Add(pid, c);
			}
			else
			{
				GameManager.preConnectionList[pid] = c;
			}		
			c.SetMaterials();
		}
		yield return null;
	}

	public void LoadNetworkLevel(string level, bool reMatch)
	{
		StartCoroutine(LoadNetworkLevelGo(level, reMatch));
	}

	private IEnumerator LoadNetworkLevelGo(string level, bool reMatch)
	{
		// Waits 0.75 seconds before telling clients to load. The online RPC goes to current
		// players only and is not buffered.
		yield return new WaitForSeconds(0.75f);

		if(!PhotonNetwork.offlineMode)
		{
			photonView.RPC("LoadLevelAll", PhotonTargets.All, level, reMatch);
		}
		else
		{
			StartCoroutine(LoadLevelAll(level, reMatch));
		}
	}

	[RPC]
	public IEnumerator LoadLevelAll(string level, bool reMatch)
	{
		
		if(!PhotonNetwork.offlineMode)
		{
			
			// If the master finds itself alone, it leaves the room, disconnects, waits for
			// Disconnected, and carries on offline with AI filling the empty slots.
			if(PhotonNetwork.isMasterClient && PhotonNetwork.playerList.Length < 2)
			{
				// Someone has left before we could load, so instead just disconnect from Photon
				D.Log("Only one networkplayer found so disconnecting from photon");
				if(PhotonNetwork.room != null)
				{
				PhotonNetwork.LeaveRoom();
				}
				PhotonNetwork.Disconnect();
				
				while (PhotonNetwork.connectionState != ConnectionState.Disconnected) { yield return null; }
				
				// SET TO AI VS AI
				PhotonNetwork.offlineMode = true;
				GameManager.settings.opt_networkFillAI = true;
			}
			////////////////////////////////
			else if(PhotonNetwork.isMasterClient)
			{
				// Otherwise the master hides the room from the lobby list once loading starts.
				PhotonNetwork.room.visible = false;
			}
			
			// Sending and incoming message processing are paused during the scene change. They
			// resume only after two frames past the LoadLevel request at the end.
			PhotonNetwork.SetSendingEnabled(0,false);
			PhotonNetwork.isMessageQueueRunning = false;
		}
		// A rematch keeps the existing connectionList and only resets scores, names and colours
		// below.
		if(!reMatch)
		{
			// ASSIGN TEAMS
			int countTeamA = 0;
			int countTeamB = 0;
			// Always overwritten below, once the human team counts are known.
			int nextTeam = 2;
			
			// RESET COLORS
			for(int ct=0;ct<colsTaken.Length;ct++)
			{
				colsTaken[ct] = false;
			}
			
			GameManager.connectionList.Clear();
			int index = 0;
			// reindex all players in preconnectionList as this will dictate their in game starting position
			foreach(KeyValuePair<int,ConnectionDetails> cd in GameManager.preConnectionList)
			{
				cd.Value.pIndex = index;
				if(cd.Value.pTeam == 0)
				{
					countTeamA++;
				}
				else
				{
					countTeamB++;
				}
				GameManager.connectionList.Add(index++, cd.Value); // put into actual connectionlist
			}
		

			// Sets which team wins the first tie among AI entries: team 1 if team 0 has more
			// humans, otherwise team 0.
			if(countTeamA > countTeamB)
			{
				nextTeam = 1;
			}
			else
			{
				nextTeam = 0;
			}
			yield return null;
			foreach(KeyValuePair<int,ConnectionDetails> cd in GameManager.connectionList)
			{
				// setup main players
				if(PhotonNetwork.player == cd.Value.pNetworkPlayerID)
				{
					GameManager.connectionDetails = cd.Value;
					GameManager.m_playerid = cd.Value.pIndex;
				}
				
				// SET NET PLAYERS TO NOT AI!
				cd.Value.pAI = false;
				// Marks each human's colour as taken so AI entries pick other colours.
				if(cd.Value.pColorIndex >= 0 && cd.Value.pColorIndex < colsTaken.Length)
				{
					colsTaken[cd.Value.pColorIndex] = true;
				}
			}
			
			yield return null;

			// FILL GAMES WITH AI 
			if(GameManager.settings.opt_networkFillAI)
			{
				// Adds AI until the configured player count is reached. Each AI is named from
				// aiNames at the current list size.
				int ai_loop = GameManager.connectionList.Count;
				while(ai_loop < GameManager.settings.opt_numNetworkPlayers)
				{
					ConnectionDetails c = new ConnectionDetails();
					c.pName = string.Format("{0} [AI]",aiNames[GameManager.connectionList.Count]);
					c.pDeviceID = "N/A";
					
					c.pAI = true;
					c.pCountry = "*";
					c.pPlatform = emptyFlag;
					c.pFlag = emptyFlag;
					
					
					c.pIndex = ai_loop;
					c.pStyle = 0;
					if((GameManager.settings.opt_playMode != PlayModes.Mayhem) || (GameManager.settings.opt_playMode == PlayModes.Mayhem && !GameManager.settings.opt_teams))
					{
						// LOOP TO NEXT FREE COLOR
						int r = 0;
						
						while(colsTaken[r])
						{
				
							r++;
							if(r==colsTaken.Length)
							{
								Debug.LogError("LOOPED COLOR CHOICE FOR " + c.pName);
								r=0;
							}
							yield return null;
						}
						colsTaken[r] = true;
						c.pColorIndex = r;
						c.pTeam = c.pIndex;
					}
					else
					{
						// ASSIGN TEAMS
						if(countTeamA > countTeamB)
						{
							c.pTeam = 1;
							countTeamB++;
						}
						else if(countTeamA < countTeamB)
						{
							c.pTeam = 0;
							countTeamA++;
						}
						else
						{
							c.pTeam = nextTeam;
							nextTeam++;
							if(nextTeam > 1)
							{
								nextTeam = 0;
							}
						}
						
						// SET COLORS according to TEAMS
						c.pColorIndex = c.pTeam;
					}
					c.pPlayerID = ai_loop;
					// Each client running this tags AI entries with its own local PhotonPlayer.
					c.pNetworkPlayerID = PhotonNetwork.player;
					GameManager.connectionList.Add(c.pIndex, c);
					ai_loop++;
				}
			}
			else
			{
				D.Log("NO FILL AI SPOTS");
			}
			
			// The pre-game list is emptied once everything has moved into connectionList.
			GameManager.preConnectionList.Clear();
		}
		
		if(GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams)
		{
			// In team mayhem the local player's colour index equals its team number.
			GameManager.connectionDetails.pColorIndex = GameManager.connectionDetails.pTeam;
		}
		
		// RESET DEFAULTS (SCORE)
		foreach(KeyValuePair<int,ConnectionDetails> cd in GameManager.connectionList)
		{
			cd.Value.pScore = 0;
			cd.Value.pBonus = 0;
			cd.Value.pLives = 10;
			cd.Value.pPlayersSpawned = 0;
			cd.Value.pReady = false;
			cd.Value.pAgentsKilledScore.Clear();
			
			if(cd.Value.pAI)
			{
				// AI display fields are rebuilt from their index, so a rematch restores the same
				// AI names.
				cd.Value.pName = string.Format("{0} [AI]",aiNames[cd.Value.pIndex]);
				cd.Value.pDeviceID = "N/A";
				cd.Value.pCountry = "*";
				cd.Value.pPlatform = emptyFlag;
				cd.Value.pFlag = emptyFlag;
				cd.Value.pStyle = 0;
			}
			
			if(GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams)
			{
				// different team for colors?
				if(cd.Value.pIndex != GameManager.connectionDetails.pIndex)
				{
					if(GameManager.connectionDetails.pTeam == 0)
					{
						if(cd.Value.pTeam == 0)
						{
							cd.Value.pColorIndex = 8;
						}
						else if(cd.Value.pTeam == 1)
						{
							cd.Value.pColorIndex = 1;
						}
					}
					else if(GameManager.connectionDetails.pTeam == 1)
					{
						if(cd.Value.pTeam == 0)
						{
							cd.Value.pColorIndex = 0;
						}
						else if(cd.Value.pTeam == 1)
						{
							cd.Value.pColorIndex = 9;
						}
					}
				}
			}
			else
			{
				// Outside team mayhem every player is its own team, numbered by index.
				cd.Value.pTeam = cd.Value.pIndex;
			}
			cd.Value.SetMaterials();
			D.Log(cd.Value.pIndex + ". " + cd.Value.pName + "  Team:" + cd.Value.pTeam + "  Col:" + cd.Value.pColorIndex);
		}
		GameManager.GameState = State.None;
		yield return null;
		yield return null;
		
		// LOAD IN NORMAL OR USER GENERATED LEVEL
		if(UserLevels.selectedUserLevel == null)
		{
			// Names already containing "_Level" load as given, and others get the "_Level_"
			// prefix. A selected user level always loads the shared user-generated scene.
			if(level.Contains("_Level"))
			{
				Application.LoadLevel(level);
			}
			else
			{
				Application.LoadLevel("_Level_" + level);
			}
		}
		else
		{
			Application.LoadLevel("__Level_UserGenerated");
		}
		
		
		
		yield return null;
		yield return null;
		
		// Incoming messages and sending resume only after the load request plus two frames.
		PhotonNetwork.isMessageQueueRunning = true;
		PhotonNetwork.SetSendingEnabled(0,true);
	}

	[RPC]
	public void AddChatItem(PhotonPlayer player, string nm, string item, int col)
	{
		ChatItem c = new ChatItem();
		c.playerID = player;
		c.message = item;
		c.name = nm;
		c.rows = CountChars(item);
		c.color = unitColorSwatches[Mathf.Clamp(col, 0, unitColorSwatches.Length - 1)];
		chatList.Add(c);
		messageLength += 2+c.rows;
	}

	/// <summary>
	/// Returns the parsed value only when it lies in [0, count), otherwise the fallback. ("7", 5,
	/// 2) returns 2, and ("abc", 5, 2) returns 2.
	/// </summary>
	private int ParseIndex(string value, int count, int fallback)
	{
		int i;
		if(int.TryParse(value, out i) && i >= 0 && i < count)
		{
			return i;
		}
		return fallback;
	}

	/// <summary>
	/// Estimates display rows at 35 characters per row using integer division. A single line gives
	/// at least 1: a 5-char line gives 1, an 80-char line gives 2. For several lines, the
	/// line-break count is added to each line's full 35-char blocks: a 70-char line plus a short
	/// line gives 1 + 2 + 0 = 3.
	/// </summary>
	public int CountChars(string source)
	{
		string[] lines = source.Split('\n');

		int numLines = lines.Length - 1;

		if(lines.Length > 1)
		{
			foreach(string s in lines)
			{
				numLines += Mathf.Max(0,Mathf.RoundToInt(s.Length/35));
			}
		}
		else
		{
			numLines += Mathf.Max(1,Mathf.RoundToInt(source.Length/35));
		}

		return numLines;
	}
	// ATTACK COMMAND
	[RPC]
	public void SendTeamTarget(int id, int target, int from)
	{
			// An unknown id is only logged. A known id with no base transform is skipped, and the
			// target is not stored.
			if(GameManager.connectionList.ContainsKey(id))
			{
				if(GameManager.connectionList[id].pBaseTransform != null)
				{
					GameManager.connectionList[id].pCurrentTarget = target;
					GameManager.connectionList[id].pBaseTransform.SendMessage("SetCurrentTargetNetwork",target);
				}
			}
			else
			{
				D.Log("**NO connectionList : " + id);
			}
		
	}



	//////////////////////
	// CALLBACKS
	private void OnFailedToConnectToPhoton()
	{
		D.Log("FAILED TO CONNECT TO PHOTON");
		GameManager.internetIssues = true;
		// The networking peer thread is stopped and internetIssues set. During game setup the
		// error is shown; otherwise the state returns to Menu.
		PhotonNetwork.networkingPeer.StopThread();
		if(GameManager.GameState == State.GameSetup)
		{
			networkMessage = "FAILED TO CONNECT TO THE PHOTON GAME SERVERS";
		}
		else
		{
			GameManager.GameState = State.Menu;
		}
	}

	private void OnPhotonCreateRoomFailed()
	{
		D.Log("Failed to create room!");
	}
	private void OnPhotonJoinGameFailed()
	{
		D.Log("Failed to connect to the room, back to lobby!");
	}
	private void OnPhotonJoinRoomFailed()
	{
		// Also called directly by JoinGame when the room is not listed. It raises the private-room
		// failure flag with a timer value of 3 and clears the joining flag.
		D.Log("Failed to connect to private room, back to lobby!");
		GameManager.joiningPrivateRoomFailed = true;
		GameManager.joiningPrivateRoomFailedTimer = 3;
		GameManager.joiningPrivateRoom = false;
	}
	
	/// <summary>
	/// Online, the client bails out if disconnected or cancelled, clearing both lists. Otherwise it
	/// reads back the room properties CreateNewGameGo wrote, so those key names must match. Mayhem
	/// announces the join in chat, and the master randomises start positions. AddPlayer goes out
	/// buffered so later joiners also receive earlier players. Offline, the client adds itself and
	/// immediately loads the level named by opt_levelnameMH.
	/// </summary>
	private void OnJoinedRoom()
	{
		if(!PhotonNetwork.offlineMode)
		{
			if(!PhotonNetwork.connected || GameManager.networkCancel)
			{
				Debug.Log("early bug out");
				GameManager.networkCancel=false;
				GameManager.preConnectionList.Clear();
				GameManager.connectionList.Clear();
				return;
			}

			chatList.Clear();

			string type = PhotonNetwork.room.customProperties["type"].ToString();
			GameManager.settings.opt_teams = PhotonNetwork.room.customProperties["teams"].ToString() == "1";
			GameManager.settings.opt_numNetworkPlayers = Convert.ToInt32(PhotonNetwork.room.customProperties["numPlayers"].ToString());
			GameManager.settings.opt_networkFillAI = PhotonNetwork.room.customProperties["fillAI"].ToString() == "1";
			
			if(type == "skirmish")
			{
				D.Log("->Joined Skirmish Mode Game");	
				GameManager.settings.opt_playMode = PlayModes.Skirmish;
				GameManager.settings.opt_versus = Versus.Human;
				GameManager.GameState = State.LobbySkirmish;
				GameManager.settings.opt_skirmishTowerPlacement = Convert.ToInt32(PhotonNetwork.room.customProperties["placement"].ToString());
			}
			else if(type=="mayhem")
			{	
				D.Log("->Joined Mayhem Mode Game - Players: " + GameManager.settings.opt_numNetworkPlayers + " Teams: " + GameManager.settings.opt_teams + "  Fill AI: " + GameManager.settings.opt_networkFillAI);
				photonView.RPC("AddChatItem",PhotonTargets.AllBuffered,PhotonNetwork.player, GameManager.settings.opt_playername, GameManager.settings.opt_playername + " JUST JOINED THE GAME.", GameManager.settings.opt_colorMan1);

				GameManager.settings.opt_playMode = PlayModes.Mayhem;
			
				GameManager.GameState = State.LobbyMayhem;
				if(PhotonNetwork.isMasterClient)
				{
					StartCoroutine(RandomisePositions());
				}
			}

			// ADD MY PLAYER
			photonView.RPC("AddPlayer",PhotonTargets.AllBuffered,PhotonNetwork.player);
		}
		else
		{
			// BOT VERSUS SESSION ASSIGNALISE
			StartCoroutine(RandomisePositions());
			AddPlayer(PhotonNetwork.player);
			
			LoadNetworkLevel(GameManager.settings.opt_levelnameMH, false);
		}
	}

	/// <summary>
	/// Acts only in the mayhem lobby. It removes the entry under actor ID minus one, the key
	/// AddNetworkPlayer uses for IDs up to 11. When the departed player is this client, or this
	/// client is master, that player's buffered RPCs and objects are purged so later joiners don't
	/// receive them.
	/// </summary>
	private void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		if(GameManager.settings.opt_playMode == PlayModes.Mayhem)
		{
			if(GameManager.GameState == State.LobbyMayhem)
			{
				D.Log("Disconnected from MAYHEM Lobby");
				if(GameManager.preConnectionList.ContainsKey(player.ID-1))
				{
					GameManager.preConnectionList.Remove(player.ID-1);
				}
				else
				{
					D.Log("Cant find Dick " + (player.ID-1) + " to delete!!!!");
				}
				
				// CLEANUP IF OUR PLAYER OR THE HOST/MASTERCLIENT HAS DISCONNECTED
				if(PhotonNetwork.player == player || PhotonNetwork.isMasterClient)
				{
					PhotonNetwork.RemoveAllBufferedMessages(player);
					PhotonNetwork.RemoveAllInstantiatedObjects(player);
					PhotonNetwork.RemoveRPCs(player);
				}
			}
		}
		
	}
	private void OnMasterClientSwitched (PhotonPlayer newMasterClient)
	{
		// The client that becomes master activates the AI brain on the current level, if one is
		// set.
		if(PhotonNetwork.isMasterClient)
		{
			// TURN ON AI
			if(gameLevel != null)
			{
				gameLevel.SendMessage("ActivateAIBrain");
			}
		}
	}

	private void OnPhotonPlayerConnected(PhotonPlayer player)
	{
		// Plays the AudioSource attached to this object whenever another player connects.
		audio.Play();
	}

	private void OnReceivedRoomList()
	{
		ProcessRoomsList();
	}

	private void OnReceivedRoomListUpdate()
	{
		D.Log("got room list update");
		ProcessRoomsList();
	}

	/// <summary>
	/// Rebuilds both lists from scratch on every update. Rooms whose names carry neither marker
	/// appear in neither list.
	/// </summary>
	private void ProcessRoomsList()
	{
		roomListSkirmish.Clear();
		roomListMayhem.Clear();
		
		foreach(RoomInfo ri in PhotonNetwork.GetRoomList())
		{
			if(ri.name.Contains("@@S"))
			{
				roomListSkirmish.Add(ri);
			}
			else if(ri.name.Contains("@@M"))
			{
				roomListMayhem.Add(ri);
			}
		}
	}
}
