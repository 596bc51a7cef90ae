using UnityEngine;
using System.IO;//added for txt
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JsonFx.Json;
using System.Linq;

/// <summary>
/// Class <c>_Menu</c> handles the Menu state of the game.
/// </summary>
public partial class _Menu : Photon.MonoBehaviour {

	/// <summary>
	/// Stores the names of levels shown on each level menu screen.
	/// </summary>
	public List<string> levelNamesDefense = new List<string>();
	public List<string> levelNamesSkirmish = new List<string>();
	public List<string> levelNamesMayhem = new List<string>();

	/// <summary>
	/// Stores the difficulty of the displayed levels.
	/// </summary>
	public List<string> difficultyDefense = new List<string>();

	/// <summary>
	/// Strings for various dropdown menus.
	/// </summary>
	string[] gameModes = new string[] {"CLASSIC", "LIMITED PLAYERS", "LIMITED CUBES", "JUST ROCKETS", "ENDLESS", "SUDDEN DEATH"};
	string[] playMode = new string[] {"DEFENSE", "SKIRMISH", "MAYHEM"};
	string[] qualityTypes = new string[] {"QUALITY: OLD GFX", "QUALITY: GOOD GFX", "QUALITY: BEST GFX"};
	string[] versus = new string[] {"BOT - OFFLINE", "HUMAN - ONLINE"};
	string[] versusMayhem = new string[] {"JUST BOTS - OFFLINE", "HUMANS/BOTS - ONLINE"};
	string[] versusModes = new string[] {"ALL", "VS AI", "VS HUMAN"};
	string[] mayhemModes = new string[] {"ALL", "INDIVIDUAL", "TEAMS"};
	string[] networkOptions = new string[] {"HOST GAME", "JOIN GAME"};
	string[] defencePlacementOptions = new string[] {"DEFAULT", "RANDOM"};
	string[] skirmishPlacementOptions = new string[] {"DEFAULT", "REVERSE"};
	string[] noYes = new string[] {"NO", "YES"};
	string[] numPlayers = new string[] {"2", "3", "4", "5", "6"};
	string[] numPlayersTeams = new string[] {"4", "6"};
	string[] numPlayersIOS = new string[] {"2", "3", "4"};
	string[] numPlayersTeamsIOS = new string[] {"4"};
	string[] teams = new string[] {"INDIVIDUAL", "2 TEAMS"};
	string[] rooms = new string[] {"SKIRMISH", "MAYHEM"};
	string[] themeSortNames = new string[3] { "BY NAME", "MOST DOWNLOADS", "MOST RECENT" };
	string[] levelSortNames = new string[5] { "BY NAME", "MOST PLAYS", "MOST RECENT", "TOP RATED", "TOP RATED+PLAYS" };
	string[] galleryOwnButtons = new string[5] { "LevelGalleryButtonPublic", "LevelGalleryButtonPrivate", "LevelGalleryButtonPrivate", string.Empty, "LevelGalleryButtonRejected" };

	/// <summary>
	/// Stores resolutions supported by the current screen.
	/// </summary>
	List<Resolution> supportedResolutions = new List<Resolution>();

	/// <summary>
	/// Stores strings user for setting the resolution in settings.
	/// </summary>
	string[] supportedResolutionsStrings;

	/// <summary>
	/// Set to true when switching resolutions.
	/// </summary>
	bool switchingResolutions;

	/// <summary>
	/// Reverts to previous resolution if confirmation fails.
	/// </summary>
	int oldResolution;
	
	/// <summary>
	/// Tracks background music volume.
	/// </summary>
	float musicVol;

	/// <summary>
	/// Tracks login details.
	/// </summary>
	string mayhemPasswordRoom = string.Empty;
	string skirmishPasswordRoom = string.Empty;
	string mayhemPassword = string.Empty;
	string skirmishPassword = string.Empty;
	int roomList;
	int roomListOld;
	public Transform roomListT;

	/// <summary>
	/// Used for Twitter in Settings.
	/// </summary>
	public Texture2D iconTwitter;

	/// <summary>
	/// Used for Facebook in Settings.
	/// </summary>
	public Texture2D iconFacebook;
	
	/// <summary>
	/// Used for Game Center in Settings.
	/// </summary>
	public Texture2D iconGamecenter;

	/// <summary>
	/// Used for the developer link in Settings.
	/// </summary>
	public Texture2D iconSprockets;

	/// <summary>
	/// Used for the review link in Settings.
	/// </summary>
	public Texture2D iconReview;
	public Texture2D iconDigby;
	public Texture2D iconOutfolded;
	Matrix4x4 oldMatrix;

	public GUISkin gameSkin;
	public GameObject mainLogo;
	public LevelShow levelShow;
	public Renderer[] levelRenderer;
		
	int sHeight;
	int sWidth;
	
	/// <summary>
	/// texturess used in Menu.
	/// </summary>
	public Texture2D padlock;
	public Texture2D emptyFlag;
	bool setPassword;
	
	/// <summary>
	/// Only used for old quality changer.
	/// </summary>
	public Texture2D[] achievementBack;
	int achievementPage;
	int achievementCount;
	
	/// <summary>
	/// Forces player name entry when player name doesn't exist.
	/// </summary>
	bool forceEnterName;
	
	/// <summary>
	/// Texture assets used for the Cubemen.
	/// </summary>
	public Texture2D mainMen;
	public Texture2D mainTop;
	public Texture2D mainBottom;
	public Texture2D mainTopSwatch;
	public Texture2D mainBottomSwatch;
	public GameObject GOtop;
	public GameObject GObottom;
	public Texture2D[] medalIcons;
	Rect menuBoundary;

	/// <summary>
	/// Position of the levels
	/// </summary>
	Vector2 scrollPosition;
	private Vector2  scrollPos = Vector2.zero;
	private Vector2  scrollPos2 = Vector2.zero;

	/// <summary>
	/// Restrictions on level selectiong reduce network traffic.
	/// </summary>
	int levelNumber;
	float nextLevelSelect;
	float sliderX;
	
	/// <summary>
	/// The Cubemen and their skin textures.
	/// </summary>
	public GameObject[] cubemen;
	public GameObject[] cubemenFace;
	public SkinnedMeshRenderer[] cubemenSkins;
	public Renderer[] cubemenWeapons;
	
	/// <summary>
	/// Whether to show the "ScoresAgainst" tables on the Menu.
	/// </summary>
	bool grabScoresAgainst;
	int defenseScorePage;
	int mayhemScorePage;
	int mayhemScoreMode;
	int skirmishScorePage;
	int skirmishScoreMode;
	int gameMode;
	int lastScore;
	int bestScore;
	int aRating;
	int uRating;
	int againstScore;
	bool showResetScores;
	bool showResetMedals;
	bool showResetAchievements;
	bool showMayhemScores = true;
	bool showSkirmishScores = true;
	bool showDefenseScores = true;

	/// <summary>
	/// For network Skirmish and Mayhem matches.
	/// </summary>
	int networkOption;
	string networkDisconnectMessage = string.Empty;
	float networkDisconnectTimer;
	int numNetworkPlayers;
	float connectingToLobby;
	bool unevenTeams;
	int numTeamA;
	int numTeamB;
	int teamsHalf;
	public Texture2D ratingsBack;
	public Texture2D ratingsBackThin;
	public Texture2D[] ratings;
	int failedRatingsCount;
	int failedScoresCount;

	/// <summary>
	/// For managing messages and creating widgets for Twitter etc.
	/// </summary>
	string photoFaceMessage = string.Empty;
	bool switchingFS;
	public Texture2D userLevelLegend;
	Navigation nav;

	/// <summary>
	/// Displays latest news and tracking for changes to create flash on news icon.
	/// </summary>
	List<NewsItem> latestNews = new List<NewsItem>();
	int latestNewsID;
	int oldMessageLength;
	Color flashColor = Color.white;
	Color iconFlashColor = Color.white;

	//
	// Common variables used for the latest functionality of UserLevels editing etc.
	//
	private bool showPlayOrRemove = false;
	Vector2 featureImageSize;
	string chatText = string.Empty;
	string tempGameName = string.Empty;
	string tempUsername = string.Empty;
	bool doTheUserLevelThing = false;
	int tempUIScale = 0;

	/// <summary>
	/// Assigned just before the IOS Tempory Fix for Messages bugs.
	/// </summary>
	float mainBottomHeight = 168;
	float mainTopHeight = 100;

	string searchTerm = string.Empty;
	bool byAuthor = true;

	/// <summary>
	/// The "Awake" method runs just once when the Main Menu loads.
	/// It does a LOT of setup, including caching the supported resolutions,
	/// loading the level names, grabbing scores against, and more.
	/// 
	/// The order is important.
	/// </summary>
	void Awake() {
		GameManager.menuObject = this.gameObject;
		LoadResolutions();
		LoadLevelNames();
		UpdateMen();

		//
		// Set the cubemen off temporarily until they need to be shown 
		//
		SetCubemen(false);
		
		//
		// Load in the static that stores the current local player
		//
		ScoreManager.LoadSkirmishStats();
		ScoreManager.LoadMayhemStats();
		ScoreManager.LoadDefenseStats();

		//
		// Cache the music volume for starting and stopping fades
		//
		musicVol = GameManager.settings.opt_volumeMusic;
 
		//
		// Switch to the title music
		//
		_MusicManager.inst.SwitchTitle();

		//
		// Null the Selected user level to fix bug where Menu PLAY is pressed from Playlist and Gallery
		// before the user has returned to the Menu.
		//
		if (UserLevels.selectedUserLevel != null)
			UserLevels.selectedUserLevel = null;

		//
		// Set the selected theme
		//
		if (GameManager.settings.opt_selectedTheme != string.Empty) 
			StartCoroutine(LoadTheme(GameManager.settings.opt_selectedTheme, GameManager.settings.opt_selectedThemeID));

		//
		// Fix the oddities of the new GUI code
		//
		useGUILayout = false;
		Time.timeScale = 1;
		
		//
		// Setup the Cubemen
		//
		// Position Cubemen in a Retina Friendly Manner that Scales!!
		// No longer user fixed aspect ration Screen.width 960 / 1136 so Screen.height will not exceed!!
		// What a nightmare suspension of disbelief.
		//
		if (GameManager.settings.opt_retina < 0) {
			
			// If we want iPhone 3 specific
			sHeight = Mathf.RoundToInt(Screen.height * 0.55f );
			sWidth = Mathf.RoundToInt(Screen.width * 0.55f );
			//
			// Assign the middle so to avoid repeated code
			//
			GameManager.midPosition = sHeight * 0.5f;
			
			//
			// Reposition the logos
			//
        	GOtop.transform.position = new Vector3( 0 , GameManager.midPosition - mainTopHeight , 0);
			tempUIScale = 0;
		}
		// Must be iPhone Non-Retina
		else if (GameManager.settings.opt_retina == 0) {

			// If we want iPad, iPhone 3 and maybe Android too
			sHeight = Mathf.RoundToInt(Screen.height * 0.55f );
			sWidth = Mathf.RoundToInt(Screen.width * 0.55f );
			//
			// Assign the middle so to avoid repeated code
			//
			GameManager.midPosition = sHeight * 0.5f;
			
			//
			// Reposition the logos
			//
        	GOtop.transform.position = new Vector3( 0 , GameManager.midPosition - mainTopHeight , 0);
		}
		// Must be iPhone Retina (doesn't quality as Retina though at 640x960)
		else if (GameManager.settings.opt_retina == 1) {
			
			// If we want iPad, iPhone 3 and maybe Android too
			sHeight = Mathf.RoundToInt(Screen.height * 0.8f);
			sWidth = Mathf.RoundToInt(Screen.width * 0.8f);
			
			//
			// Assign the middle so to avoid repeated code
			//
			GameManager.midPosition = sHeight * 0.5f;
			
			//
			// Reposition the logos
			//
        	GOtop.transform.position = new Vector3( 0 , GameManager.midPosition - mainTopHeight , 0);
		}
		else {
			
			// Shouldn't be any issues with a Fixed Aspect Ratio and doesn't now matter because we are using a PUB
			//
			GameManager.midPosition = Mathf.Round(Screen.height * 0.5f);
			sWidth = Screen.width;
			sHeight = Screen.height;

			//
			// Reposition the logos
			//
        	GOtop.transform.position = new Vector3( 0 , GameManager.midPosition - mainTopHeight , 0);
		}

		//
		// Setup simple boolean that can be reused
		//
		GameManager.isIpadRetina = GameManager.settings.opt_retina > 1;
		
		if (roomList == 0)
			roomListT.position = new Vector3(sWidth/2 + 200, 0, 0);
		
		//
		// IOS Hack Fix
		//
		mainBottomHeight = 132;
		mainTopHeight = 78;
		
        GOtop.transform.position = new Vector3( 0 , GameManager.midPosition - mainTopHeight - 10, 0);
		
		//
		// Reset the connection list for JSON transmissions
		//
		GameManager.preConnectionList.Clear();
		GameManager.connectionList.Clear();
		
		//
		// Set the default height, just used for steps of two at the moment.
		//
		GameManager.boxAmount = 56;
		GObottom.transform.position = new Vector3( 0 , GameManager.midPosition - (GameManager.boxAmount), 0);
		
		//
		// Cache the door closed positions to be used by the Tweens
		//
		GameManager.bottomClosed = GObottom.transform.position.y;
		GameManager.topClosed = GOtop.transform.position.y;
		
		//
		// Setup the region so to prevent clicking too low for fancy anti-clicktarget stuffs.
		//
		menuBoundary.x = sWidth/2 - 390;
		menuBoundary.y = mainTopHeight + 10;
		menuBoundary.width = 780;
		menuBoundary.height = sHeight - mainTopHeight - mainBottomHeight - 20;
		
		//
		// This will store the Country Code as GB, US, DE etc. used for scores
		//
		if (GameManager.settings.playerCountryCode.Length < 2)
			StartCoroutine(LoadGeoIP());
		
		if (!GameManager.allLoaded) {
			
			//
			// Setup the scores for save and pre-fill
			//
			foreach (string levelName in levelNamesDefense)
				ScoreManager.Add(levelName.ToUpper());

			//
			// Setup the ratings for save and pre-fill
			//
			foreach (string levelName in levelNamesDefense)
				RatingManager.Add(levelName.ToUpper());
			foreach (string levelName in levelNamesSkirmish)
				RatingManager.Add(levelName);
			foreach (string levelName in levelNamesMayhem)
				RatingManager.Add(levelName);
			
			//
			// Setup the local scores for save and pre-fill
			//
			ScoreManager.Load();
			
			//
			// Load Scores saves for each mode
			//
			ScoreManager.LoadMedals();
			
			//
			// Setup Achievements
			//
			AchievementManager.Setup();
		
			//
			// Award the endless mode, if they already
			// played all the levels in Campaign
			//
			if (ScoreManager.CheckAllDefenseLevelsPlayed())
				if (AchievementManager.Award("WIN_ALL_LEVELS"))
					Debug.Log("Awared  WIN_ALL_LEVELS ");
				
			
			GameManager.allLoaded = true;
		}

		//
		// Show levels after returning from a game
		// Not available for other modes yet in the switch statement.
		//
		if (GameManager.GameState == State.GameSelection) {
			
			levelShow.ChildOff();
			//
			// Load the game scores for each level
			//
			lastScore = ScoreManager.GetLastScore(GameManager.settings.opt_levelname, GameManager.settings.opt_gameMode);
			bestScore = ScoreManager.GetBestScore(GameManager.settings.opt_levelname, GameManager.settings.opt_gameMode);
			againstScore = ScoreManager.GetAgainstScore(GameManager.settings.opt_levelname, GameManager.settings.opt_gameMode);

			//
			// Load the game ratings for each level
			//
			if (GameManager.settings.opt_playMode == PlayModes.Defense) {
				aRating = RatingManager.GetAverageRating(GameManager.settings.opt_levelname);
				uRating = RatingManager.GetUserRating(GameManager.settings.opt_levelname);
				levelShow.LoadLevel(GameManager.settings.opt_levelname);			
			}
			else if (GameManager.settings.opt_playMode == PlayModes.Skirmish) {
				aRating = RatingManager.GetAverageRating(GameManager.settings.opt_levelnameMP);
				uRating = RatingManager.GetUserRating(GameManager.settings.opt_levelnameMP);
				levelShow.LoadLevel(GameManager.settings.opt_levelnameMP);			
			}
			else if (GameManager.settings.opt_playMode == PlayModes.Mayhem) {
				aRating = RatingManager.GetAverageRating(GameManager.settings.opt_levelnameMH);
				uRating = RatingManager.GetUserRating(GameManager.settings.opt_levelnameMH);
				levelShow.LoadLevel(GameManager.settings.opt_levelnameMH);			
			}
		}
		
		//
		// If the latest scores haven't been grabbed load them
		//
		if (!grabScoresAgainst) {
			StartCoroutine(GrabScoresAgainst());
			StartCoroutine(GrabRatings());
		}
		
		//
		// Setup a common set of options between the offline single player and online sync
		// This is important because the display will be wrong!!!
		//
		if (GameManager.settings.opt_playMode == PlayModes.Mayhem && GameManager.settings.opt_teams) {
			switch (GameManager.settings.opt_numNetworkPlayers) {
			case 4:
				numNetworkPlayers = 0;
				break;
			case 6:
				numNetworkPlayers = 1;
				break;
			default:
				numNetworkPlayers = 0;
				break;
			}	
		}
		else
			numNetworkPlayers = Mathf.Clamp(GameManager.settings.opt_numNetworkPlayers - 2, 0, 5);
		
		//
		// Setup the playlist if it was changed
		//
		if (UserLevels.refreshLists)
			UserLevels.LoadPlaylist(UserLevels.playlistPage);
		
		//
		// Open the "doors" to the MENU !!!
		//
		StartCoroutine(OpenDoors(true));
	}
	
	/// <summary>
	/// Sets the cubemen.
	/// </summary>
	/// <param name="state">If set to <c>true</c> state.</param>
	void SetCubemen(bool state) {
		
		foreach (GameObject cubeman in cubemen)
			cubeman.SetActive(state);
		
		if (state) {
			
			//
			// Set the face texture if it exists as well
			//
			if (GameManager.opt_photo == null) {
			
				foreach (GameObject faceQuad in cubemenFace) {
					faceQuad.GetComponent<Renderer>().material.mainTexture = null;
					faceQuad.SetActive(false);
				}
				
			}
			else {
				foreach (GameObject faceQuad in cubemenFace) {
					faceQuad.GetComponent<Renderer>().material.mainTexture = GameManager.opt_photo;
					faceQuad.SetActive(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Coroutine <c>OpenDoors</c> Slide the top and bottom fake door thingies open.
	/// </summary>
	IEnumerator OpenDoors(bool pause = true) {
		
		if (pause)
			yield return new WaitForSeconds(1);
		
		Go.killAllTweensWithTarget(GOtop.transform);
		Go.killAllTweensWithTarget(GObottom.transform);
		
		Go.to(GOtop.transform, 0.25f, new TweenConfig().position(new Vector3(0, 0, 0), false).setEaseType(EaseType.SineOut));
		Go.to(GObottom.transform, 0.25f, new TweenConfig().position(new Vector3(0, sHeight - mainBottomHeight, 0), false).setEaseType(EaseType.SineOut));
		
		_SoundManager.inst.PlaySFX(SoundEffects.slideOut, 0.5f);
	}
	
	/// <summary>
	/// Coroutine <c>LoadGeoIP</c> Uses free Geo IP to get the country code for low numbers of calls.
	/// </summary>
	IEnumerator LoadGeoIP() {

		WWW www = new WWW("http://getfreegeoip.net/xml");
		yield return www;
	
		if (string.IsNullOrEmpty(www.error)) {	
			
			string _xmlInput = www.text.Trim();
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.LoadXml(_xmlInput);
			
			foreach (XmlNode node in xml.SelectSingleNode("Response").ChildNodes) {
				if (node.Name.Equals("CountryCode")) {
					GameManager.settings.playerCountryCode = node.InnerText;
					break;
				}
			}
					
			GameManager.settings.Save();
			
			www.Dispose();
		}
		else {			
			www.Dispose();
			if (GameManager.isAndroid) // massive timeout for android
				yield return new WaitForSeconds(15);
			else
				yield return new WaitForSeconds(2);
			
			StartCoroutine(LoadGeoIP());
			Debug.Log("Problem grabbing Country code!!!");
		}
	}

	/// <summary>
	/// Loads in the level lists for the three different play modes.
	/// </summary>
	void LoadLevelNames() {
		
		//
		// Level names
		//
		levelNamesDefense.Add("ARROW");
		difficultyDefense.Add("BEGINNER");
		levelNamesDefense.Add("HELLO");
		difficultyDefense.Add("EASY");
		levelNamesDefense.Add("SERPENT");
		difficultyDefense.Add("EASY");
		levelNamesDefense.Add("THE WALL");
		difficultyDefense.Add("EASY");
		levelNamesDefense.Add("ARCHES");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("BRIDGES");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("CASTLE");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("CUBE");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("GRAW");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("OCCLUDED");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("PYRAMID");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("SKULLY");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("TOUGH GOING");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("TWO WALLS");
		difficultyDefense.Add("MEDIUM");
		levelNamesDefense.Add("BADASS");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("BRINGITON");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("CROSSED");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("ELECTRO");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("FUNNEL");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("GARDEN");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("HUMPED");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("OVER UNDER");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("SPACEFIGHTER");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("SPIKES");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("SWIRLY");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("TWISTED");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("UPDOWN");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("UP HIGH");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("VALLEY");
		difficultyDefense.Add("HARD");
		levelNamesDefense.Add("BIGGER");
		difficultyDefense.Add("INSANE");
		levelNamesDefense.Add("B-TRIANGLE");
		difficultyDefense.Add("INSANE");
		levelNamesDefense.Add("CIRCUIT");
		difficultyDefense.Add("INSANE");
		levelNamesDefense.Add("HARD CLIMB");
		difficultyDefense.Add("INSANE");
		levelNamesDefense.Add("LANEWAYS");
		difficultyDefense.Add("INSANE");
		levelNamesDefense.Add("RIPPLES");
		difficultyDefense.Add("INSANE");
		
		levelNamesSkirmish.Add("ANGLES");
		levelNamesSkirmish.Add("DANGER");
		levelNamesSkirmish.Add("DOUBLE ARROW");
		levelNamesSkirmish.Add("COLOSSEUM");
		levelNamesSkirmish.Add("EVENSTEVEN");
		levelNamesSkirmish.Add("HILL 388");
		levelNamesSkirmish.Add("HOLD THE LINE");
		levelNamesSkirmish.Add("IN BETWEEN");
		levelNamesSkirmish.Add("KNOTS");
		levelNamesSkirmish.Add("NODES");
		levelNamesSkirmish.Add("OH NO");
		levelNamesSkirmish.Add("PEEPHOLES");
		levelNamesSkirmish.Add("PILLARS");
		levelNamesSkirmish.Add("PLATFORMS");
		levelNamesSkirmish.Add("PULSE");
		levelNamesSkirmish.Add("RISER");
		levelNamesSkirmish.Add("SHAPES");
		levelNamesSkirmish.Add("SPINELESS");
		levelNamesSkirmish.Add("SPIRALED");
		levelNamesSkirmish.Add("SQUARES");
		levelNamesSkirmish.Add("THE GRID");
		levelNamesSkirmish.Add("TUNNEL");
		levelNamesSkirmish.Add("TWO TOWERS");
		levelNamesSkirmish.Add("WTF");
		levelNamesSkirmish.Add("ZIPPER");

		levelNamesMayhem.Add("BOXED");
		levelNamesMayhem.Add("CHECKERS");
		levelNamesMayhem.Add("DIVIDED");
		levelNamesMayhem.Add("EMPIRES");
		levelNamesMayhem.Add("HEX TEK");
		levelNamesMayhem.Add("LINE OF SIGHT");
		levelNamesMayhem.Add("MOUNT DOOM");
		levelNamesMayhem.Add("SO IT BEGINS");
		levelNamesMayhem.Add("THE HUB");
		
	}
	
	/// <summary>
	/// Creats a list of screen resolutions to be displayed in the settings
	/// but also cache the resolution in case of reverting after timeout.
	/// </summary>
	private void LoadResolutions() {
		
		foreach (Resolution r in Screen.resolutions) {
			if (r.width >= 1024 && r.height >= 640)
				supportedResolutions.Add(r);
		}

		supportedResolutionsStrings = new string[supportedResolutions.Count];
		for (int i = 0; i < supportedResolutions.Count; i++) {
			supportedResolutionsStrings[i] = string.Format("{0}x{1}", supportedResolutions[i].width, supportedResolutions[i].height);
		}
		
		oldResolution = GameManager.settings.opt_resolution;

	}
	
	/// <summary>
	/// Grab's the latest news from my site formatted in JSON so I
	/// can change it easily if needed. It's read with JsonFx.
	/// </summary>
	IEnumerator GrabLatestNews() {
		
		string latestNewsDebug;
		
		if (GameManager.isBeta)
			latestNewsDebug = "http://www.scores.example/scores/test/latest_news.php";
		else
			latestNewsDebug = "http://www.scores.example/scores/latest_news.php";
		
		WWW connection = new WWW(latestNewsDebug);	
		yield return connection;
		
		if (connection.error == null) {
			
			Debug.Log(latestNewsDebug + " " + connection.text);
		
			if (connection.text.Contains("Not Found")) {
				Debug.Log("PAGE NOT FOUND retrieving latest news (404)");
			}
			else if (connection.text.Contains("MySQL")) {
				Debug.Log("MYSQL problem detected");
			}
			else {
				
				//
				// Convert JSON back to the Object via the JsonReader
				//
				latestNews = JsonReader.Deserialize<List<NewsItem>>(connection.text);

				GameManager.newsItemCount = latestNews.Count;

				//
				// Clear any lingering messages, just incase this is the updated version.
				//
				PlayerPrefs.DeleteKey("LatestNews");
				
				if (latestNews.Count > 0)
				{
					latestNewsID = latestNews[0].id;
				}
				
				PlayerPrefs.SetInt("LatestNews", latestNewsID);
				PlayerPrefs.Save();
				
				Debug.Log("Latest News updated");
			}
			
		}
		else {
			Debug.Log("ERROR grabbing latest news : " + connection.error);
		}
		
		if (connection.isDone)
			connection.Dispose();
		
		yield return null;
	}

	/// <summary>
	/// Coroutine to 'Grab' the latest Scores Against for each level.
	/// </summary>
	IEnumerator GrabScoresAgainst() {
		
		//
		// Shouldn't be running this check, but just in case we should never load twice otherwise the wind blows
		//
		grabScoresAgainst = true;
		
		//
		// Try only twice otherwise we may be sending too many connections.
		//
		if (failedScoresCount < 2) {
			if (Application.internetReachability != NetworkReachability.NotReachable) {
				
				float timer = 10f;		
				
				//
				// New Scores Connection
				//		
				WWWForm form = new WWWForm();
				form.AddField("id", GameManager.personalIdentifier);
				form.AddField("version", GameManager.version.ToString());
				form.AddField("count", "10");
						 
				using (WWW connection = new WWW("http://www.scores.example/scores/get_scores_against.php", form)) {
					while (timer > 0 && !connection.isDone) {
						timer -= Time.deltaTime;
						yield return null;
					}
					
					// Count the number of times this failed
					failedScoresCount++;
					
					if (!connection.isDone)
						D.Log("Timeout retrieving ScoresAgainst");
					else if (connection.error != null)
						D.Log("ERROR retrieving ScoresAgainst : " + connection.error);
					else if (connection.text.Contains("Not Found"))
						D.Log("PAGE NOT FOUND retrieving ScoresAgainst");
					else {
						ScoreManager.AssignScoresAgainst(connection.text);
						failedScoresCount = 0;
					}
			
				}
			}
			
			yield return null;

			// Finally let's send them back into the pool and discourage holding on to them
			this.grabScoresAgainst = false;

			//
			// If this grab fails, try again until the count reaches 2 but at 2 seconds intervals
			//
			if (failedScoresCount > 0) {
				
				yield return new WaitForSeconds(2);
				Debug.Log("Grabbing Scores Against Again #" + failedScoresCount);
				StartCoroutine(GrabScoresAgainst());
			}
			
		}
	}
	
	/// <summary>
	/// Coroutine for "Grabbing" users Level Ratings.
	/// </summary>
	IEnumerator GrabRatings() {
		
		//
		// Try only twice otherwise we may be sending too many connections.
		//
		if (failedRatingsCount < 2) {

			float timer = 10f;
			
			//
			// New Ratings Connection
			//
			WWWForm form = new WWWForm();
			form.AddField("id", GameManager.personalIdentifier);

			using (WWW connection = new WWW("http://www.scores.example/scores/get_ratings_plus_plus_plus.php", form)) {
				while (timer > 0 && !connection.isDone) {
					timer -= Time.deltaTime;
					yield return null;
				}
				
				failedRatingsCount++;
				
				if (!connection.isDone)
					D.Log("Timeout retrieving Ratings");
				else if (connection.error != null)
					D.Log("ERROR retrieving Ratings : " + connection.error);
				else if (connection.text.Contains("Not Found"))
					D.Log("PAGE NOT FOUND retrieving Ratings");
				else {
					failedRatingsCount = 0;
					RatingManager.AssignRatings(connection.text);
				}	
			}
			
			yield return null;
		
			//
			// If this grab fails, try again until the count reaches 2 but at 2 seconds intervals
			//
			if (failedRatingsCount > 0) {
				yield return new WaitForSeconds(2);
				Debug.Log("Grabbing Ratings Again #" + failedRatingsCount);
				StartCoroutine(GrabRatings());
			}
		
		}
	}

	/// <summary>
	/// Coroutine <c>ChangePage</c> handles the immediate mechanisms for switching pages
	/// in the in-game menu.
	/// </summary>
	/// <param name="state">State.</param>
	IEnumerator ChangePage(State state) {
		
		_SoundManager.inst.PlaySFX(SoundEffects.click, 1.5f);
		
		//
		// Close the door, they are stored on hidden the upper layer of the GUI with background black.
		//
		Go.to(GOtop.transform, 0.25f, new TweenConfig().position(new Vector3(0, GameManager.topClosed, 0), false).setEaseType(EaseType.SineOut));
		Go.to(GObottom.transform, 0.25f, new TweenConfig().position(new Vector3(0, GameManager.bottomClosed, 0), false).setEaseType(EaseType.SineOut));
				
		_SoundManager.inst.PlaySFX(SoundEffects.doorsDown, 0.50f);
		
		//
		// OK Fine, the timeout because the closing of the door looked bugged, but this way
		// it appears that the game is actually loading properly with some reasonable animation.
		//
		yield return new WaitForSeconds(0.5f);
				
		//
		// Deactivate the user level boolean
		//
		if (doTheUserLevelThing)
			doTheUserLevelThing = false;
		
		//
		// Clear all the Latest News lists from memory.
		//
		if (GameManager.GameState == State.News) {
			
			latestNews.Clear();
			
			PlayerPrefs.SetInt("LastNews", GameManager.lastNews);
		}
		
		if (state == State.Themes) 
			LevelThemes.LoadLevelThemes(0);
		else if (state == State.LevelGallery) {
			UserLevels.galleryPage = 0;
			UserLevels.LoadGallery(UserLevels.galleryPage);
		}
		else if (state == State.LevelFavourites) {
			UserLevels.playlistPage = 0;
			UserLevels.LoadPlaylist(UserLevels.playlistPage);
		}
		// Null Pointer to Selected Level
		else if (state == State.Menu) {
			
			if (UserLevels.selectedUserLevel != null)
				UserLevels.selectedUserLevel = null;
			
		}
		else if (state == State.UserLevelsSearch) {
			UserLevels.galleryPage = 0;
			UserLevels.ClearGalleryForSearch();
		}
		
		GameManager.GameState = state;
		
		switch (state) {
			
		case State.GameSelection:
		
			if (UserLevels.selectedUserLevel != null) {
				
				lastScore = ScoreManager.GetLastScore(UserLevels.selectedUserLevel.name, GameManager.settings.opt_gameMode);
				bestScore = ScoreManager.GetBestScore(UserLevels.selectedUserLevel.name, GameManager.settings.opt_gameMode);
				againstScore = ScoreManager.GetAgainstScore(UserLevels.selectedUserLevel.name, GameManager.settings.opt_gameMode);
			}
			else {
			
				lastScore = ScoreManager.GetLastScore(GameManager.settings.opt_levelname, GameManager.settings.opt_gameMode);
				bestScore = ScoreManager.GetBestScore(GameManager.settings.opt_levelname, GameManager.settings.opt_gameMode);
				againstScore = ScoreManager.GetAgainstScore(GameManager.settings.opt_levelname, GameManager.settings.opt_gameMode);
			}
			
			if (GameManager.settings.opt_playMode == PlayModes.Defense) {
				aRating = RatingManager.GetAverageRating(GameManager.settings.opt_levelname);
				uRating = RatingManager.GetUserRating(GameManager.settings.opt_levelname);
			}
			else if (GameManager.settings.opt_playMode == PlayModes.Skirmish) {
				aRating = RatingManager.GetAverageRating(GameManager.settings.opt_levelnameMP);
				uRating = RatingManager.GetUserRating(GameManager.settings.opt_levelnameMP);			
			}
			else if (GameManager.settings.opt_playMode == PlayModes.Mayhem) {
				aRating = RatingManager.GetAverageRating(GameManager.settings.opt_levelnameMH);
				uRating = RatingManager.GetUserRating(GameManager.settings.opt_levelnameMH);			
			}
			
			break;
			
		case State.Scores:
			
			if (GameManager.settings.opt_levelname.Length == 0)
				GameManager.settings.opt_levelname = levelNamesDefense[0];
			
			ScoreManager.LoadInternetScores(GameManager.settings.opt_levelname.ToUpper(), 0, 0);
			
			break;
		
		case State.SkirmishFame:
			
			if (GameManager.settings.opt_levelnameMP.Length == 0)
				GameManager.settings.opt_levelnameMP = levelNamesSkirmish[0];
			
			ScoreManager.LoadInternetSkirmishScores(GameManager.settings.opt_levelnameMP.ToUpper(), 0, skirmishScoreMode);
				
			break;
			
		case State.MayhemFame:
			
			if (GameManager.settings.opt_levelnameMH.Length == 0)
				GameManager.settings.opt_levelnameMH = levelNamesMayhem[0];
			
			ScoreManager.LoadInternetMayhemScores(GameManager.settings.opt_levelnameMH.ToUpper(), 0, mayhemScoreMode);
			
			break;
		
		case State.Achievements:
			
			achievementCount = AchievementManager.CountAll();
			
			break;
			
		case State.Customise:
			
			SetCubemen(true);
			UpdateMen();
			
			break;
		
		case State.Ranks:
			
			forceEnterName = GameManager.settings.opt_playername.Length == 0;
			
			break;
			
		case State.LevelEditor:
			
			GameManager.GameState = State.LevelFavourites;
			yield return new WaitForSeconds(0.5f);
			Application.LoadLevel("__LevelEditorNew");
			
			break;
			
		}
		
		//
		// Reopen the door, going back to the menu.
		//
		Go.to(GOtop.transform, 0.25f, new TweenConfig().position(new Vector3(0, 0, 0), false).setEaseType(EaseType.SineOut));
		Go.to(GObottom.transform, 0.25f, new TweenConfig().position(new Vector3(0, sHeight - mainBottomHeight, 0), false).setEaseType(EaseType.SineOut));

		yield return new WaitForSeconds(0.25f);
		_SoundManager.inst.PlaySFX(SoundEffects.slideOut, 0.50f);
	}

	/// <summary>
	/// Switches between two lists that slide over each other
	/// in a seamless almost neutron like infinity.
	/// </summary>
	void SwitchRooms() {
		
		if (roomList == 0) {		
			Go.to(roomListT, 0.5f, new TweenConfig().position(new Vector3(sWidth/2 + 200, 0, 0), false).setEaseType(EaseType.SineOut));
		}
		else {
			Go.to(roomListT, 0.5f, new TweenConfig().position(new Vector3(sWidth/2 - 300, 0, 0), false).setEaseType(EaseType.SineOut));
		}
		
	}

	/// <summary>
	/// Handles immediate full load calls.
	/// </summary>
	/// <param name="lname">Lname.</param>
	void LoadLevel (string lname) {
		
		//
		// If an immediate MP host / join connect
		//
		if (GameManager.settings.opt_playMode == PlayModes.Mayhem || (GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_versus == Versus.Human)) {
			
			switch (GameManager.settings.opt_playMode) {
			case PlayModes.Skirmish:
				GameManager.GameState = State.GameSetup;
				break;
			case PlayModes.Mayhem:
				GameManager.GameState = State.GameSetup;
				break;
			}
			
			levelShow.ShrinkAll();
			return;
		}
		
		//
		// Doesn't enter the stuff below if it's a network game
		//
		GameManager.ResetGameSettings();
		CreateFalsePlayerStuff();
		
		StartCoroutine(LoadLevelNow("_Level_" + lname));
	}
}
