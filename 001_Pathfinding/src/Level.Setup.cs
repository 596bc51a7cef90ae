using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;


public partial class Level : Photon.MonoBehaviour
{

// Get stuff going
IEnumerator Setup()
{
 	yield return null;
	yield return null;
	
	lState = LevelState.Load;	// Set the level state in an enumerated type
	if (GameManager.connectionDetails != null) GameManager.connectionDetails.ResetStats();	// Make sure scores and other reports are cleared from networking
	

	if (Level_GUI) Level_GUI.SetActive(false);							// Make sure the game GUI doesn't activate before it should
	GameManager.GameState = State.Loading;				// Set the game manager's state to wait before the wave starts
	
	// Get the links for the first time, add the move and stuff them in the tile decision array
	links = GameObject.FindGameObjectsWithTag("NavLink");				// Get all the A* links
	for (int i = 0; i < links.Length; i++) {
		links[i].AddComponent<TileMove>();
		links[i].GetComponent<Renderer>().enabled = false;
	}
	
	seeker = GetComponent<Seeker>();									// Load the References into the seeker
	astar = GameObject.Find("_A*").GetComponent<AstarPath>();			// Go find the A* objec
	
	normalCamera = Camera.main;											// Get the normal camera
	cameraGO = normalCamera.gameObject;									// Store the gameObject reference for turning off and on without calling Camera.main
	
	orthCamera = cameraOrthGO.GetComponent<Camera>();					// Get the othogonal camera
	cameraOrthStartPos = orthCamera.transform.position;					// For the othogonal camera screen shakes
	
	cameraT = cameraGO.transform;										// Get the reference to the main3D camera transform
	cameraOrthT = cameraOrthGO.transform;								// Get the reference to the othogonal camera transform
	
	// These numberss are the layer index and not the index in the array of layers which tells why the number is so small, assuming they are sequential and not altered in any way
	/* 29 */ m_unitMask = (LayerMask)(1 << LayerMask.NameToLayer("TeamA")
													  | 1 << LayerMask.NameToLayer("TeamB")
													  | 1 << LayerMask.NameToLayer("TeamC")
													  | 1 << LayerMask.NameToLayer("TeamD")
													  | 1 << LayerMask.NameToLayer("TeamE")
													  | 1 << LayerMask.NameToLayer("TeamF"));
	
	// Tell us which layers we are allowed to build in
	/* 30 */ tileLayerMask = (LayerMask)( m_unitMask | 1 << LayerMask.NameToLayer("Level"));
	/*  6 */ placeLayerMask = (LayerMask)( 1 << LayerMask.NameToLayer("Level"));
	
	
	GameObject dl = GameObject.Find("Directional light");				// Find the light and store it offline until you need it
	if (UserLevels.selectedUserLevel != null) {							// If wer are loading a user level
		GetComponent<Renderer>().material = _NetworkManager.inst.materialLevelMobileUser;	// Load additional lighting for the walls so we can actually see the walls
		if (dl != null) {												// Test to see if the light exists
			dl.GetComponent<Light>().cullingMask = _NetworkManager.inst.cullinkMaskMobileUser;	// Reset light's culling mask.  Default is Everything
			dl.GetComponent<Light>().shadows = LightShadows.None;		// Take off the shadows because we are going to turn off the casting anyway cause it's a cheap 2D level
			dl.GetComponent<Light>().intensity = 0.75f;					// Brighten the directional light a little bit
		}
	} else {
		GetComponent<Renderer>().material = _NetworkManager.inst.materialLevelMobile;		// Load regular lighting that just shows the walls in the backplate texture
		if (dl != null) {												// All this is doing mainly is cleaning it up from the Unlit lighting from the user level
			dl.GetComponent<Light>().cullingMask = _NetworkManager.inst.cullinkMaskMobile;	// Reset light's culling mask.  Default is Everything
			dl.GetComponent<Light>().shadows = LightShadows.None;		// Take off the shadows because we are going to turn off the casting anyway cause it's a cheap 2D level
			dl.GetComponent<Light>().intensity = 0.75f;					// Brighten the directional light a little bit
		}
	}
	
	GetComponent<Renderer>().castShadows = false;							// It's too extra to waste cycles on real time shadows, and 2D is the way to go anyway
	GetComponent<Renderer>().receiveShadows = false;
	normalCamera.renderingPath = RenderingPath.Forward;						// I'm just not sure if I could see a huge different with the deferred renders here
	orthCamera.renderingPath = RenderingPath.Forward;
	
	if(GameManager.settings.opt_selectedTheme != string.Empty) {			// If theme isn't empty, then we are in a custom theme, apply it to the level, buildings and creatures get applied in their scripts
		GetComponent<Renderer>().material.mainTexture = GameManager.customTheme;
	} else {
		GetComponent<Renderer>().material.mainTexture = _NetworkManager.inst.levelTextures[GameManager.connectionDetails.pColorIndex];	// See if theme is good for table color, otherwise set it, gray is the solorized version of the level
	}
	
	if (cubeBonus == null) {
		cubeBonus = (Transform)Resources.Load("CubeBonus", typeof(Transform));				// Pre-Load Cheat Cube so we don't waste instantantion on one that isn't being used
	}
	
	Instantiate((Transform)Resources.Load("_PoolManager", typeof(Transform)), Vector3.zero, Quaternion.identity);	// Fire up the the PoolManager so we can re-use our objects
	
	firstPlayWindowBig = (Texture2D)Resources.Load("UI/Firstplay_Window_300x225", typeof(Texture2D));	// Load the first play window (help instructions on how to play)
	playerDetailsBack= (Texture2D)Resources.Load("UI/Player_Details_Back", typeof(Texture2D));			// Load the player details windoww
	
	altDetailsBack = (Texture2D)Resources.Load("UI/Alt_Details_Back", typeof(Texture2D));				// Load the player details window not in the player icon window)
	
	if (GameManager.settings.opt_playMode == PlayModes.Defense) {
		UI_Icons = (Texture2D)Resources.Load("UI/UI_Icons_Defense_White", typeof(Texture2D));			// Pre-Load Buildings for defense
	} else {
		UI_Icons = (Texture2D)Resources.Load("UI/UI_Icons_Skirmish_White", typeof(Texture2D));			// Pre-Load Buildings for skirmish
		UI_Icons_Small = (Texture2D)Resources.Load("UI/UI_Icons_Skirmish_White_SMall", typeof(Texture2D));	// Load the small versions of the buildins (on border)
		UI_Icon_Wave = (Texture2D)Resources.Load("UI/UI_Icon_Wave", typeof(Texture2D));							// Load the incoming waves icon
		
		if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams) { 			// If we are in team mode, we must load the team play window
			teamBalanceBack = (Texture2D)Resources.Load("UI/TeamBalanceBack", typeof(Texture2D));				// Load the team play back plate
			teamBalanceIndicator = (Texture2D)Resources.Load("UI/TeamBalanceIndicator", typeof(Texture2D));		// Load the Red/Blue running difference in players and scores
		}
	}
	
	// Load the rating screen
	ratingsBack = (Texture2D)Resources.Load("UI/Rating/Rate_Background", typeof(Texture2D));	// Back plate of the rating window
	ratings = new Texture2D[6];																	// Instantiate the star textures
	for (int i = 0; i < ratings.Length; i++)													// Prepare them for filling
			ratings[i] = (Texture2D)Resources.Load("UI/Rating/Rate_" + i, typeof(Texture2D));	// Load each star (0,1,2,3,4, and 5 stars)
	
	

	// Setup health textures with external for loop
	playerHealthBar = new Texture2D[11];
	for (int i = 1; i < playerHealthBar.Length; i++) playerHealthBar[i] = (Texture2D)Resources.Load(string.Format("UI/Health/health_{0:00}", i), typeof(Texture2D));
	playerHealthBar[0] = playerHealthBar[1]; // Copy first element over 0
	
	
	orthographicStartSize = cameraOrthGO.GetComponent<Camera>().orthographicSize;		// For the game shakes
	
	achievementGO = GameObject.Find("AchievementGO").transform;							// Lauch the the achivement item (currently only used for playing tests)
	PlayerIconsGO = GameObject.Find("PlayerIconsGO").transform;							// Set the screen location
	newEnemyGO = GameObject.Find("NewEnemyGO").transform;								// Set the Help Template for new enemy
	
	povCamera = (Transform)Instantiate((Transform)Resources.Load("_POV_Camera", typeof(Transform)), Vector3.zero, Quaternion.identity);
	if (povCamera != null) povCamera.gameObject.SetActive(false);						// Turn of his camera if we are launched
	PlayerDetailsGO = (Transform)Instantiate((Transform)Resources.Load("PlayerDetailsGO", typeof(Transform)), Vector3.zero, Quaternion.identity);	// Load the player details window
	PlayerDetailsGO.position = new Vector3(8, sHeight + 10, 0);						// For some reason this was being intantiated in the middle of the screen when launched, this moved it back
	
	networkGame = (GameManager.settings.opt_playMode == PlayModes.Mayhem || (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_versus == Versus.Human));
	
	if (networkGame) {
		Application.runInBackground = true;												// We have to set the run in background flag in Photon no matter what we set to make sure the game runs when the user is in a network game
	} else {
		Application.runInBackground = GameManager.settings.opt_runBackground;			// To make their experience more singular to the game
	}
	
	if (networkGame || wasNetworkGame) {			// If we are in a net game, or we were one seconds before
		
		if (!PhotonNetwork.isMasterClient) {		// If we are not the automatic host, then we are not A.I. anymore
			aiBrain.enabled = false;	
		}
		
		if (GameManager.settings.opt_playMode == PlayModes.Skirmish) {					// If we are doing a light skirmish game
			object[] myCustomInitData = { GameManager.m_playerid };						// Send in the unique connection ID so we know who's doing what
			PhotonNetwork.Instantiate("_NetworkConnector", Vector3.zero, Quaternion.identity, 0, myCustomInitData);	// We don't create game connection objects so we get more in the rooms screen
			if (PhotonNetwork.isMasterClient && GameManager.connectionList[1].pAI)		// A bot in the second seat (the host started alone) gets its connector from the host, as in Mayhem
				PhotonNetwork.InstantiateSceneObject("_NetworkConnector", Vector3.zero, Quaternion.identity, 0, new object[] { 1 });
		} else if (GameManager.settings.opt_playMode == PlayModes.Mayhem) {						// For full Mayhem play
			object[] myCustomInitData = { GameManager.m_playerid };							// same thing, connection object for networking
			PhotonNetwork.Instantiate("_NetworkConnector", Vector3.zero, Quaternion.identity, 0, myCustomInitData);	// Load the networking connection for this guy
			
			if (PhotonNetwork.isMasterClient && GameManager.settings.opt_networkFillAI) {	// If we are the host
				for (int i = 0; i < GameManager.connectionList.Count; i++) {				// And the host is AI, load the local AI version of the AI Network Connection
					if (GameManager.connectionList[i].pAI) {								// Most of it's actions are Remote Procedure Call-Based, because it's hard to sustain connection with each client and it do command
						object[] SceneInitData = { GameManager.connectionList[i].pIndex };	// Send in the connection ID via numerical index
						PhotonNetwork.InstantiateSceneObject("_NetworkConnector", Vector3.zero, Quaternion.identity, 0, SceneInitData);
					}
				}
			}
		}
		

		if (PhotonNetwork.room != null) {
			selectedNumberOfWaves = PhotonNetwork.room.customProperties["waves"].ToString().ToIntDefault();	// We get the stats from the room creator and not the local choice
			D.Log("1. Number of waves now set to: " + selectedNumberOfWaves);
		} else {
			if (GameManager.settings.opt_playMode == PlayModes.Skirmish) {
				selectedNumberOfWaves = _NetworkManager.inst.numWavesNum[GameManager.settings.opt_numSkirmishWaves];		// We get the stats from the start game screen
			} else if (GameManager.settings.opt_playMode == PlayModes.Mayhem) {
				selectedNumberOfWaves = _NetworkManager.inst.numWavesNum[GameManager.settings.opt_numMayhemWaves];
			}
			D.Log("2. Number of waves now set to: " + selectedNumberOfWaves);
		}
	} else {
		PhotonNetwork.offlineMode = true;
		if (GameManager.settings.opt_playMode == PlayModes.Skirmish) {						// If we are doing a single player nework simulation or teh Challenge mode
			{
				selectedNumberOfWaves = _NetworkManager.inst.numWavesNum[GameManager.settings.opt_numSkirmishWaves];		// We get the stats from the start game screen
				
			}
		} else if (GameManager.settings.opt_playMode == PlayModes.Mayhem) {
			selectedNumberOfWaves = _NetworkManager.inst.numWavesNum[GameManager.settings.opt_numMayhemWaves];
		}
		D.Log("3. Number of waves now set to: " + selectedNumberOfWaves);
	}
	
	Instantiate((GameObject)Resources.Load("_PathCheck", typeof(GameObject)), Vector3.zero, Quaternion.identity);	// Launch the the path checking script that allows the units to compute which direction they should take in real time

	GameManager.ResetGameSettings();													// Because these are statix and the level scene is the first one launched, you have to do (test mode will have garbage without this)
	GameManager.fpsStart();																// Get the running timer on, which tells us HOW fast they went through the level
	
	levelAngle = cameraNull.eulerAngles;												// Store the Null object default eular angle taken from u3d
	cameraDefaultPos = cameraNull.position;												// Also the x, y, z position of hte Null so we can avoid offsetting it endlessly
	
	if (!loadLevelMesh) {																// Make level flat if not loaded (to speed up first wave in low budget intro)
		transform.localScale = new Vector3(1, 0.01f, 1);
	}
	
	if (UserLevels.selectedUserLevel != null) {											// If we are running a user made level, the scores come from the user level's name
		lastScore = ScoreManager.GetLastScore(UserLevels.selectedUserLevel.name, GameManager.settings.opt_gameMode);			// Get the last score saved in the (cusom)Levelname.scr highscore file in the appdata
		bestScore = ScoreManager.GetBestScore(UserLevels.selectedUserLevel.name, GameManager.settings.opt_gameMode);			// Get the best score from the (cusom)Levelname.scr highscore file in the appdata
		againstScore = ScoreManager.GetAgainstScore(UserLevels.selectedUserLevel.name, GameManager.settings.opt_gameMode);		// How many game points the winner of the network game was on beating a random system
	} else {
		lastScore = ScoreManager.GetLastScore(GameManager.settings.opt_levelname.ToUpper(), GameManager.settings.opt_gameMode);		// Levelnames are always upper
		bestScore = ScoreManager.GetBestScore(GameManager.settings.opt_levelname.ToUpper(), GameManager.settings.opt_gameMode);
		againstScore = ScoreManager.GetAgainstScore(GameManager.settings.opt_levelname.ToUpper(), GameManager.settings.opt_gameMode);
	}
	
	hintBackground = (Texture2D)Resources.Load("UI/New_Hint", typeof(Texture2D));		// Load the hint background that show what the hint (news--a misnomer) bottom border
	
	yield return null;
	
	
	numPlayers = 8;
	playerSelection = new Vector2(PlayerIconsGO.transform.position.x, 10f);				// Setup the screen position of the shield icon windows (need to make a separate Vector2 window)
	
	achievementGO.position = new Vector3(0, sHeight + 10, 0);							// Set it where we can't see it (but currently not used for final release)
	
	newEnemyGO.position = new Vector3(0, -115f, 0);										// Puut the new enemy frame where ewe can't see it (but we get it with a funky transition
	
	if (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.connectionDetails.pIndex > 0 && !noRotate) {		// If run a local skirmish game and we ARE the second user
		cameraNull.eulerAngles += new Vector3(0, 180, 0);									// Flip the camera round on the Y axis
		levelAngle = cameraNull.eulerAngles;												// And store the new position so it goes back to it via the QILERP
		D.Log("*** Rotate Board for Player 2");
	}

	
	
	if (GameManager.settings.opt_gameMode != GameModes.Endless || GameManager.settings.opt_playMode != PlayModes.Defense) {
		units_Agents = new AgentMovement[numAgents];										// Allocate Agents
		for (int i = 0; i < numAgents; i++)													// And spin through them
			units_Agents[i] = Resources.Load("Agents_" + i, typeof(AgentMovement)) as AgentMovement;	// Load from Resource object
		
		units_Players = new AgentMovement[numPlayers];										// Allocate Player Defenders
		for (int i = 0; i < numPlayers; i++)
			units_Players[i] = Resources.Load("Players_" + i, typeof(AgentMovement)) as AgentMovement;
	} else {
		units_Agents = new AgentMovement[1];												// Only one agent and one player type in this mode
		units_Agents[0] = Resources.Load("Agents_4", typeof(AgentMovement)) as AgentMovement;
		
		units_Players = new AgentMovement[1];
		units_Players[0] = Resources.Load("Players_4", typeof(AgentMovement)) as AgentMovement;
	}
	
	
	LoadGUIStuff();																		// Setup all the gui and screens that are 'touchable' on screen
	
	if (UserLevels.selectedUserLevel == null)
		StartCoroutine(OpenDoors());													// Close the start and open the real for the first time
		
	SetPlayerSpawnID(99);																// Clean the spawn id to set dafault 99
	_NavLinks = GameObject.Find("_NavLinks");
	if (UserLevels.selectedUserLevel != null) {
		StartCoroutine(LoadLevelLocal());												// Start load Level Local
		LevelName = UserLevels.selectedUserLevel.name;
	} else {
		StartCoroutine(LoadLevel(LevelName));											// Start from Server
	}
	
	savedRate = RatingManager.GetUserRating(LevelName);									// Load the previous save preference so we can save and still think it says 'your rating is this`
	
	nextSave = Time.time + 20f;															// How long it takes to set up a save of the user level
	nextClean = Time.time + 5f;															// How long it takes to set up the post destroy and start clean up
	lState = LevelState.None;															// Set our levelstate, which start the referee, which start the wave process
}



// Initialize beginning resources lives and stuff
void SetupSlotsForEverything() {
	if (GameManager.settings.opt_playMode == PlayModes.Defense) {
		for (int i = 0; i < resources.Length; i++) {
			if (GameManager.settings.opt_gameMode == GameModes.LimitedCubes) {					// If we are in the Score Attack mode, lets double the resources to spend so they aren't out of resources
				resources[i] = 400;
				tempResources[i] = resources[i];
			} else if (GameManager.settings.opt_gameMode == GameModes.Endless && GameManager.settings.opt_playMode == PlayModes.Defense) {
				resources[i] = 250;
				tempResources[i] = resources[i];
			} else {
				// Network resources always start at 100 no matter what so the hack to play with doesn't mean anything
				if (resources[i] < 25) resources[i] = GameManager.testStartResources;	// Make sure we start with RESOURCES so the user has noidea what they are missing out on

				tempResources[i] = resources[i];
			}
			
			if (GameManager.settings.opt_gameMode == GameModes.Classic && GameManager.settings.opt_playMode == PlayModes.Defense) {
				lives[i] = 1;																// If you are in Classic mode, you only get one life
				startLives[i] = lives[i];
			} else {
				lives[i] = 10 + startLivesBonus;											// We store lives in GameManaer for back end calculations, and here for Client-Side UI
				startLives[i] = lives[i];
			}
		}
	} else if (GameManager.settings.opt_playMode == PlayModes.Skirmish) {					// Same thing except slightly different numbers
		waitForWaveToStart = new bool[resources.Length];									// In this run we need to set the 'Ready' ready state for this user
		for (int i = 0; i < resources.Length; i++) {
			if (resources[i] < 25) resources[i] = GameManager.testStartResources;
			tempResources[i] = resources[i];
			lives[i] = 10 + startLivesBonus;
			startLives[i] = lives[i];
			waitForWaveToStart[i] = true;
		}
	} else if (GameManager.settings.opt_playMode == PlayModes.Mayhem) {
		
		if (GameManager.settings.opt_networkFillAI) {										// If we are filling the Network up with AI, we must make allocate lives for the total players including AI
			resources = new int[GameManager.settings.opt_numNetworkPlayers];				// Take and allocate array/list elements for ALL the players so we can play with their lives and resources
			tempResources = new int[GameManager.settings.opt_numNetworkPlayers];			// And a temp array/list for lerp tool UI (later)
			lives = new int[GameManager.settings.opt_numNetworkPlayers];
			startLives = new int[GameManager.settings.opt_numNetworkPlayers];
			
			flashScore = new float[GameManager.settings.opt_numNetworkPlayers];				// These are for making the little UI window update nice and smooth, but have to give them offsets otherwise the
			flashResources = new float[GameManager.settings.opt_numNetworkPlayers];		// Game results summary gets them all messed up
			flashLives = new float[GameManager.settings.opt_numNetworkPlayers];
			
			GameManager.score = new int[GameManager.settings.opt_numNetworkPlayers];
			tempScore = new int[GameManager.settings.opt_numNetworkPlayers];
		} else {																			// Without AI, we only get number of players in the array
			resources = new int[GameManager.connectionList.Count];
			tempResources = new int[GameManager.connectionList.Count];
			lives = new int[GameManager.connectionList.Count];
			startLives = new int[GameManager.connectionList.Count];
			
			flashScore = new float[GameManager.connectionList.Count];
			flashResources = new float[GameManager.connectionList.Count];
			flashLives = new float[GameManager.connectionList.Count];

			GameManager.score = new int[GameManager.connectionList.Count];
			tempScore = new int[GameManager.connectionList.Count];
		}
		
		waitForWaveToStart = new bool[resources.Length];									// We must wait for everyone to say they are 'READY'
		for (int i = 0; i < resources.Length; i++) {
			tempResources[i] = resources[i] = 35;
			lives[i] = 10 + startLivesBonus;
			startLives[i] = lives[i];
			waitForWaveToStart[i] = true;
		}
	}
	
	GameManager.connectionDetails.pLives = lives[0];									// If we are in a new game, make sure we save the first life value in the ConnectionDetails used by wnetworking
}

// This opens the intro
IEnumerator OpenDoors()
{
	
	yield return new WaitForSeconds(0.25f);											// Quarter second after loading level, we moved the shutter off the game and out to 
	Go.to(GOtop.transform, 0.75f, new TweenConfig()									// The game top and game bottom.
				.position(new Vector3(0, -mainTopHeight - 10, 0), false)
				.setEaseType(EaseType.SineOut)
			);
	Go.to(GObottom.transform, 0.75f, new TweenConfig()
				.position(new Vector3(0, sHeight + 10, 0), false)
				.setEaseType(EaseType.SineOut)
			);

	yield return new WaitForSeconds(0.25f);											// Wait a bit for the shutter to clear
	_SoundManager.inst.PlaySFX(SoundEffects.slideOut, 0.5f);						// Automatically we set the Master SFX Volume to 5/10
}

// Turns Player 2 into an A.I.
public void ActivateAIBrain() {
	if (GameManager.settings.opt_playMode != PlayModes.Defense) {					// Make sure we are in skirmish or something that we support as a second A.I. brain
		if (aiBrain != null) {														// And not a dead variable
			if (!networkGame || PhotonNetwork.isMasterClient) {						// Double check networking for the server is here
				aiBrain.enabled = true;												// Turns on Player 2 as the AI brain (which runs the wave for the second user)
				aiBrain.Setup();													// All things by card now
				D.Log("I AM NOW AI BRAIN!!!!");
			}
		}
	}
}

// Onlu used in network games
public void ResetAIWaitStates() {
	for (int i = 0; i < GameManager.connectionList.Count; i++) {
		waitForWaveToStart[GameManager.connectionList[i].pIndex] = false;			// Reset the AI's ready state so we can iterate through players waiting for now
	}
}

void ProcessTempTeamScores() {
	tempTeamKills[0] = 0;																						// Reset the score from the previous round
	tempTeamKills[1] = 0;
	tempTeamAgentKills[0] = 0;
	tempTeamAgentKills[1] = 0;
	tempTeamAgentKillsScore[0] = 0;
	tempTeamAgentKillsScore[1] = 0;
	tempTeamLost[0] = 0;
	tempTeamLost[1] = 0;
	tempTeamLives[0] = 0;
	tempTeamLives[1] = 0;
	tempTeamResoures[0] = 0;
	tempTeamResoures[1] = 0;
	
	foreach (var entry in GameManager.connectionList) {		// Pull the connection list into an enunerator
		tempTeamKills[entry.Value.pTeam] += entry.Value.pEnemiesKilled;							// Number of beetles, bugs, snails, etc
		tempTeamAgentKills[entry.Value.pTeam] += entry.Value.pAgentsKilled;							// Number of Boss Monsters
		tempTeamAgentKillsScore[entry.Value.pTeam] += entry.Value.pAgentsKilledSum;					// Score value of Boss Monsters
		tempTeamLost[entry.Value.pTeam] += entry.Value.pPlayersLost;								// What players were killed (or not)
		tempTeamLives[entry.Value.pTeam] += entry.Value.pLives;										// How many lives did the team as a whole have left
		tempTeamResoures[entry.Value.pTeam] += resources[entry.Value.pIndex];						// What rosurfces did they have left
	}
	
	// We do this because we are only testing if the running scores have been synced by PHoton, very ugly looking
	tempTeamScore[0] = (tempTeamKills[0] * 100) +
									(tempTeamAgentKillsScore[0]) +
									(tempTeamLost[0] * -10) +
									(tempTeamLives[0] * 200) +
									(tempTeamResoures[0] * 10);
	
	tempTeamScore[1] = (tempTeamKills[1] * 100) +
									(tempTeamAgentKillsScore[1]) +
									(tempTeamLost[1] * -10) +
									(tempTeamLives[1] * 200) +
									(tempTeamResoures[1] * 10);
}

void ProcessTempTeamScoresFinal() {
	D.Log("Last score tally start");
	
	tempTeamKills[0] = 0;
	tempTeamKills[1] = 0;
	tempTeamLost[0] = 0;
	tempTeamLost[1] = 0;
	tempTeamLives[0] = 0;
	tempTeamLives[1] = 0;
	tempTeamResoures[0] = 0;
	tempTeamResoures[1] = 0;

	tempTeamAgentKills[0] = 0;
	tempTeamAgentKills[1] = 0;
	tempTeamAgentKillsScore[0] = 0;
	tempTeamAgentKillsScore[1] = 0;
	
	foreach (ConnectionDetails item in finalLadder) { // This is the final ladder array which is sorted based on points, had to put inside a for loop because you couldn't find the 2nd for collection in the first for loop
		tempTeamKills[item.pTeam] += item.pEnemiesKilled;
		tempTeamLost[item.pTeam] += item.pPlayersLost;
		tempTeamLives[item.pTeam] += item.pLives;
		tempTeamResoures[item.pTeam] += resources[item.pIndex];
		tempTeamAgentKills[item.pTeam] += item.pAgentsKilled;
		tempTeamAgentKillsScore[item.pTeam] += item.pAgentsKilledSum;
	}
	
	// We do this because we are only testing if the running scores have been synced by PHoton, very ugly looking
	tempTeamScore[0] = (tempTeamKills[0] * 100) +
									(tempTeamAgentKillsScore[0]) +
									(tempTeamLost[0] * -10) +
									(tempTeamLives[0] * 200) +
									(tempTeamResoures[0] * 10);
	
	tempTeamScore[1] = (tempTeamKills[1] * 100) +
									(tempTeamAgentKillsScore[1]) +
									(tempTeamLost[1] * -10) +
									(tempTeamLives[1] * 200) +
									(tempTeamResoures[1] * 10);
		
	D.Log("Last score tally end");
}
}
