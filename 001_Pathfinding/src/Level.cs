/*
 * Holds the state for one level (cameras, level UI, waves, the placement grid, pathfinding, money
 * and scoring) in a partial Photon MonoBehaviour, so every field declared here is shared by all
 * parts of the class. Awake applies the audio and display settings and starts the theme for the
 * current play mode. It then publishes the instance through the static inst and registers its
 * GameObject with _NetworkManager. It loads the UI textures from Resources and instantiates the
 * top and bottom UI objects, sizing the scaled screen area before placing them. Finally it runs
 * SetupSlotsForEverything and starts the Setup coroutine, leaving ready false at that point.
 */
using UnityEngine;

public partial class Level : Photon.MonoBehaviour {

	/// <summary>
	/// Static handle to the Level that ran Awake most recently; it stays null until the first
	/// Awake, and each later Awake overwrites it.
	/// </summary>
	public static Level inst;

	public GameObject Level_GUI;

	//CAMERAS//
	public bool noRotate = false;
	private bool forcedEnd = false;
	private CamType throwCamera = CamType.Normal;
	private bool throwingCamera = false;
	private float orthographicStartSize = 0.0f;
	private float cameraMoveDistance;
	private float cameraStartRotation = 0;
	private GameObject cameraGO = null;
	public GameObject cameraOrthGO = null;
	private Transform cameraT = null;
	public Transform cameraOrthT = null;
	private Vector3 cameraOrthStartPos = Vector3.zero;
	private Texture2D cameraBackground = null;
	private Camera normalCamera = null;
	private Camera orthCamera = null;
	public Transform povCamera = null;
	private float currentPinch;
	private float oldPinch;
	private ZoomState zState = ZoomState.None;
	private float zoomAmount = 0;
	private Color cameraSwapColor = Color.white;
	private float pinchAmount = 0.1f;

	//LEVEL PARAMETERS RELATED TO INSTANTIATION AND SETTINGS//
	public Difficulty lDiff;
	public int playerSpawnID;
	public _AIBrain aiBrain;
	/// <summary>
	/// Six fixed display names, so any index read from this array must stay within 0 to 5.
	/// </summary>
	private string[] gameModes = new string[6] { "CLASSIC", "LIMITED PLAYERS", "LIMITED CUBES", "JUST ROCKETS", "ENDLESS", "SUDDEN DEATH" };
	public SpawnTower currentTargetBase = null;
	public bool networkGame = false;
	private bool wasNetworkGame;
	private int playerIndex = 0;
	private int agentIndex;
	private bool networkDisconnected = false;
	private bool loggingDisconnect = false;
	private bool callDisconnect = false;
	public bool defenseLevel = true;
	private float rotSpeed = 1;
	private Color flashColor = Color.white;
	public int levelOffset = 0;
	public bool ready;
	private float musicVol;
	private float sfxVol;
	private bool adjustingAudio;
	/// <summary>
	/// Created empty rather than null, so it can be added to or iterated before any connector is
	/// registered.
	/// </summary>
	public System.Collections.Generic.List<GameObject> networkConnectors = new System.Collections.Generic.List<GameObject>();
	private System.Collections.Generic.List<ConnectionDetails> finalLadder;

	//PLACEMENT GRID VARIABLES//
	public GameObject placementGrid;
	private Renderer placementRenderer;
	private bool changingGrid = false;
	private float nextStateUpdate = 0;
	#pragma warning disable 414 
	/// <summary>
	/// Awake fills this from the player material's _Color with alpha forced to 0, so it starts
	/// fully transparent.
	/// </summary>
	public Color placementGridColor;
	#pragma warning restore 414 

	//FOG OF WAR VARIABLES//
	private float fogOfWarTime;
	private bool fogOfWarState;

	//LEVEL UI PARAMETERS//
	private Texture2D UI_Icons;
	private Texture2D UI_Icons_Small;
	private Texture2D UI_Icon_Wave;
	private UnityEngine.Color colorFader;
	public UnityEngine.Color menIconColour;
	private Vector2 playerSelection;
	private Vector2 scrollPos = Vector2.zero;
	private float flashWave = 0.5f;
	private bool canClick = true;
	private int playerUnitButtonHeight = 64;
	public Texture2D[] waveDifficulty;
	public Texture2D[] waveCounterGraphic;
	/// <summary>
	/// Eight slots, one per entry in the eight-wide character set; an index of 8 or more throws.
	/// </summary>
	private int[] characterIndex = new int[8];
	public Texture playerDetailsBack = null;
	public Texture altDetailsBack = null;
	public Texture[] playerHealthBar;
	/// <summary>
	/// The frame arrays differ in length (13, 13, 12, 12, 12, 13, 13, 11), so a frame index valid
	/// for one unit type can overflow another; sniper frames stop at index 10.
	/// </summary>
	private Texture2D[] imagesGrunt = new Texture2D[13];
	private Texture2D[] imagesFlamer = new Texture2D[13];
	private Texture2D[] imagesMortar = new Texture2D[12];
	private Texture2D[] imagesFreeze = new Texture2D[12];
	private Texture2D[] imagesRocket = new Texture2D[12];
	private Texture2D[] imagesLaser = new Texture2D[13];
	private Texture2D[] imagesMedic = new Texture2D[13];
	private Texture2D[] imagesSniper = new Texture2D[11];
	private float nextClick = 0;
	private float bx = 0;
	private float by = 0;
	public Transform PlayerIconsGO = null;
	public Transform PlayerDetailsGO = null;
	public int awardedMedal;
	private Rect uiButtonRect;
	private Texture2D firstPlayWindowBig;
	private Texture2D firstPlayWindowSmall;
	private string nextHint = string.Empty;
	private string networkMessage = string.Empty;
	public Texture2D mainMen;
	public Texture2D mainTop;
	public Texture2D mainBottom;
	public Texture2D mainTopSwatch;
	public Texture2D mainBottomSwatch;
	public GameObject GOtop;
	public GameObject GObottom;
	private bool changingState = false;
	private float nextAimationFrameCycle;
	private int characterTooltip;
	private Texture2D hintBackground;
	private Matrix4x4 oldMatrix;
	private int sHeight;
	private int sWidth;
	private float networkMessageFader = 0;
	public bool insideUI;
	public Texture2D ratingsBack;
	public Texture2D[] ratings;
	public System.Collections.Generic.List<Transform> playerNameBadges = new System.Collections.Generic.List<Transform>();
	private Rect playerPositionRect64;
	private Rect playerPositionRect58;
	private Rect playerButtonRectClosed;
	private Rect playerNameRect;
	private Rect playerCostRect;
	private int ui_counter;
	/// <summary>
	/// These heights are in the same units as GameManager.midPosition; Awake places GOtop at
	/// midPosition minus mainTopHeight, so a midPosition of 400 puts it at y = 300.
	/// </summary>
	private float mainBottomHeight = 168f;
	private float mainTopHeight = 100f;

	private int firstPlaceTeam;
	private int secondPlaceTeam;
	private int teamsDrawn;

	//NEW ENEMY VARIABLES//
	public Texture2D newEnemyBack;
	public Transform newEnemyGO = null;
	private int nextNewEnemy = -1;
	private string nextNewEnemyText = string.Empty;
	private bool showingNewEnemy = false;

	//ACHIEVEMENT VARIABLES//
	public Texture2D medalBack;
	public Texture2D achievementBack;
	public Texture2D achievementBackWin;
	public Transform achievementGO = null;
	private System.Collections.Generic.List<string> achievementText = new System.Collections.Generic.List<string>();
	private System.Collections.Generic.List<string> achievementsThisSession = new System.Collections.Generic.List<string>();
	private bool showingAchievement;

	//WAVES VARIABLES//
	public System.Collections.Generic.List<WaveDetails> waves = new System.Collections.Generic.List<WaveDetails>();
	/// <summary>
	/// Default wave count used unless something assigns a different selection.
	/// </summary>
	public int selectedNumberOfWaves = 20;
	public WaveDetails wave;
	public int waveNumber = 0;
	public int waveNumberEndless = 0;
	public int endlessEscalate = 0;
	public int spawnIndex = 0;
	public int spawnCount = 1;
	private bool spawningAgents = false;
	public float waveCountDown = 0;
	private float waveCountDownStart = 0;
	public float spawnCountdown = 2;
	public bool[] waitForWaveToStart;

	//CUBE VARIABLES//
	public GUISkin guiSkin;
	public Transform brush;
	public PathCheck brushCheck;
	public Transform cameraNull;
	private Vector3 cameraDefaultPos = Vector3.zero;
	private float cameraDefaultFOV = 33;
	private float cameraZoomFOV = 0;
	public Transform cubeTile;
	public Transform cubeBase;
	public Transform cubeSpawn;
	public Transform cubeTower;
	public Transform cubeBonus;
	public Transform cubeSniper;
	public Transform cubeSniperBase;
	public Transform planeTile;
	public Transform navLink;
	public float width = 20;
	public float height = 20;
	public System.Collections.Generic.List<Transform> spawnLocations = new System.Collections.Generic.List<Transform>();
	public System.Collections.Generic.List<Transform> baseLocations = new System.Collections.Generic.List<Transform>();
	public System.Collections.Generic.List<Placement> placementLocations = new System.Collections.Generic.List<Placement>();
	public System.Collections.Generic.List<Collider> agentColliders = new System.Collections.Generic.List<Collider>();
	public System.Collections.Generic.List<Transform> bonusLocations = new System.Collections.Generic.List<Transform>();
	/// <summary>
	/// The three bonus arrays each hold three entries, so any bonus index above 2 throws; bonusUsed
	/// starts every slot at 99 rather than 0.
	/// </summary>
	public bool[] bonusOccupied = new bool[3] { false, false, false };
	public int[] bonusUsed = new int[3] { 99, 99, 99 };
	public float[] bonusUsedTimer = new float[3] { 0, 0, 0 };
	public System.Collections.Generic.List<AgentMovement> agentUpdates = new System.Collections.Generic.List<AgentMovement>();
	public System.Collections.Generic.List<AgentMovement> playerUpdates = new System.Collections.Generic.List<AgentMovement>();
	private GameObject _NavLinks;
	public System.Collections.Generic.Dictionary<string, int> gridOccupants = new System.Collections.Generic.Dictionary<string, int>();
	public System.Collections.Generic.Dictionary<string, int> gridCanPlace = new System.Collections.Generic.Dictionary<string, int>();
	private System.Collections.Generic.List<string> gridOccupantsKeys = new System.Collections.Generic.List<string>();
	public Transform[] cubeTiles;
	public AgentMovement lastTarget = null;
	public string lastTile = string.Empty;
	private RaycastHit rayHit;
	private RaycastHit rayHitTile;
	private Ray ray;
	/// <summary>
	/// Vector3.zero converts implicitly to Vector2 here, dropping z, so this starts as (0, 0).
	/// </summary>
	private Vector2 levelAngle = Vector3.zero;
	/// <summary>
	/// A LayerMask of -1 has every bit set, so raycasts using these masks hit all layers until they
	/// are narrowed.
	/// </summary>
	public LayerMask tileLayerMask = -1;
	private LayerMask placeLayerMask = -1;

	//PATHFINDING VARIABLES//
	private GameObject[] links;
	private Transform currentLink;
	private Seeker seeker;
	private AstarPath astar;
	private bool waitingForPathCompletion;
	private int linkCheck;
	private Navigation nav;

	//MONEY VARIABLES//
	public int[] resources = new int[2];
	public int startLivesBonus = 0;
	/// <summary>
	/// Both sides start with 10 lives; startLivesBonus starts at 0.
	/// </summary>
	public int[] lives = new int[2] { 10, 10 };
	private int[] startLives = new int[2];
	private int[] tempScore = new int[2];
	private int[] tempResources = new int[2];
	private float[] flashScore = new float[2] { 0.5f, 0.5f };
	private float[] flashResources = new float[2] { 0.5f, 0.5f };
	private float[] flashLives = new float[2] { 0.5f, 0.5f };
	public int[] unitCostIncrementer = new int[10];
	public float efficiencey = 100;

	//SCORING AND STATISTIC VARIABLES//
	private int tempEnemiesKilled = -1;
	private int tempAgentsKilled = -1;
	private int tempAgentsKilledScore = 0;
	private int tempPlayersKilled = -1;
	private int tempPlayersLost = -1;
	private int tempPlayersSold = -1;
	private int tempCubesEarned = -1;
	private int tempPlayersBought = -1;
	private int tempFinalScore = -1;
	private int tempLivesLeft = -1;
	private int tempResourcesLeft = -1;
	private int[] tempTeamKills = new int[2];
	private int[] tempTeamAgentKills = new int[2];
	private int[] tempTeamAgentKillsScore = new int[2];
	private int[] tempTeamLost = new int[2];
	private int[] tempTeamLives = new int[2];
	private int[] tempTeamScore = new int[2];
	private int[] tempTeamResoures = new int[2];
	public int enemyScoreMulitplier = 1;
	private float teamBalance;
	public float lastEnemyKillTime = 0;
	private Texture2D teamBalanceBack;
	private Texture2D teamBalanceIndicator;
	private bool beatScore;
	private int prevBestScore;
	private Medals previousMedal;
	private float nextSave;
	private Vector3 firstKillPos;
	private Vector2 firstGUIPos;
	//GAME VARIABLES//
	private int lastScore;
	private int bestScore;
	private int againstScore;
	private bool dontMultiply;
	public GameObject enemyMultipierText;
	public GameObject enemyCubesText;
	public AgentMovement[] units_Players;
	public AgentMovement[] units_Agents;
	public AgentMovement selectedPlayer;
	public Vector3 selectedPlayerPos;
	public AgentMovement selectedAlternate;
	public Vector3 selectedAlternatePos;
	public PlacementState m_canPlace;
	public LayerMask m_playerMask = -1;
	public LayerMask m_enemyMask = -1;
	public LayerMask m_unitMask = -1;
	public Vector3 tileLocation = Vector3.zero;
	private bool exitingGame;

	//LEVEL VARIABLES//
	public string LevelName = string.Empty;
	public Vector3 levelBaseOffset = Vector3.zero;
	public bool loadLevelMesh = true;
	public int playerCap = 10;
	public int playerRange = 4;
	private int numAgents = 7;
	public int numPlayers = 8;
	public bool brokenLevel = false;
	private int savedRate = 99;
	public System.Collections.Generic.List<TileMove> TilePositions = new System.Collections.Generic.List<TileMove>();
	public TileMove currentTile = null;
	private int numPositions;
	private int randPosition = 99;
	private int baseCounter = 3;
	private float nextClean;
	private float playTime = 0;
	/// <summary>
	/// A level begins in the Load state and only leaves it when the state is changed elsewhere in
	/// the class.
	/// </summary>
	public LevelState lState = LevelState.Load;
	public GameSpeeds gSpeed = GameSpeeds.Normal;
	public System.Collections.Generic.List<Transform> spinners = new System.Collections.Generic.List<Transform>();


	// UNITY FUNCTIONS //
	private void Awake() {
		// These shared settings are switched off on every level start, whatever the menu left them
		// as.
		GameManager.settings.opt_showUIInfo = false;
		GameManager.settings.opt_dropFX_Active = false;
		// The volumes are cached at level start so later audio changes can be compared with or
		// restored to these values.
		musicVol = GameManager.settings.opt_volumeMusic;
		sfxVol = GameManager.settings.opt_volumeSFX;
		// Only Defense, Skirmish and Mayhem start a theme here; any other play mode leaves the
		// music as it was.
		switch (GameManager.settings.opt_playMode) {
		case PlayModes.Defense:
			_MusicManager.inst.PlayTheme(GameManager.settings.opt_defaultMusicDefense);
			break;
		case PlayModes.Skirmish:
			_MusicManager.inst.PlayTheme(GameManager.settings.opt_defaultMusicSkirmish);
			break;
		case PlayModes.Mayhem:
			_MusicManager.inst.PlayTheme(GameManager.settings.opt_defaultMusicMayhem);
			break;
		}
		// The static instance is set only after the theme call, so code reached through PlayTheme
		// that reads Level.inst sees the previous level or null.
		inst = this;
		_NetworkManager.inst.gameLevel = gameObject;
		ready = false;
		// Fixed grey ambient light applied to every level, replacing the scene's own
		// RenderSettings value.
		RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f, 0.23f);
		// With useGUILayout false Unity skips the layout pass for OnGUI, so OnGUI code on this
		// component must use only fixed-rect GUI calls, not GUILayout.
		useGUILayout = false;
		// Resources.Load yields null for a missing asset, and the cast keeps it null, so a missing
		// texture shows up only where it is drawn.
		cameraBackground = (Texture2D)Resources.Load("UI/Background_Sample", typeof(Texture2D));
		// White with zero alpha; Color is a struct, so cameraSwapColor gets its own copy and the
		// two fade independently.
		colorFader = new UnityEngine.Color(1, 1, 1, 0);
		cameraSwapColor = colorFader;
		mainMen = (Texture2D)Resources.Load("UI/Main_Top_Men_All_New", typeof(Texture2D));
		mainTop = (Texture2D)Resources.Load("UI/Main_Top_Wide", typeof(Texture2D));
		mainBottom = (Texture2D)Resources.Load("UI/Main_Bottom_Wide", typeof(Texture2D));
		mainTopSwatch = (Texture2D)Resources.Load("UI/Main_Top_Swatch", typeof(Texture2D));
		mainBottomSwatch = (Texture2D)Resources.Load("UI/Main_Bottom_Swatch", typeof(Texture2D));

		// Instantiate throws if Resources.Load finds no prefab at these paths, which aborts the
		// rest of Awake, including Setup.
		GOtop = Instantiate((GameObject)Resources.Load("UI/GO_Top", typeof(GameObject)), Vector3.zero, Quaternion.identity);
		GObottom = Instantiate((GameObject)Resources.Load("UI/GO_Bottom", typeof(GameObject)), Vector3.zero, Quaternion.identity);
		// The grid starts hidden, and placementGrid must be assigned before Awake or this line
		// throws.
		placementGrid.SetActive(false);
		placementRenderer = placementGrid.GetComponent<Renderer>();
		// Only the RGB of the player material colour is kept; the next line rebuilds it with alpha
		// 0.
		placementGridColor = GameManager.connectionDetails.pPlayerMaterial.GetColor("_Color");
		placementGridColor = new Color(placementGridColor.r, placementGridColor.g, placementGridColor.b, 0);
		// opt_retina 0 scales the screen to 60%, 1 to 83%, and any other value keeps full size;
		// for 1920x1080, mode 0 gives 1152x648 and mode 1 gives 1594x896 (1593.6 and 896.4
		// rounded).
		if (GameManager.settings.opt_retina == 0) {
			sHeight = Mathf.RoundToInt(Screen.height * 0.6f);
			sWidth = Mathf.RoundToInt(Screen.width * 0.6f);
		}
		else if (GameManager.settings.opt_retina == 1) {
			sHeight = Mathf.RoundToInt(Screen.height * 0.83f);
			sWidth = Mathf.RoundToInt(Screen.width * 0.83f);
		}
		else {
			sWidth = Screen.width;
			sHeight = Screen.height;
		}
		// Both UI objects are placed relative to GameManager.midPosition, the top one down by
		// mainTopHeight and the bottom one by GameManager.boxAmount.
		GOtop.transform.position = new Vector3(0, GameManager.midPosition - mainTopHeight, 0);
		GObottom.transform.position = new Vector3(0, GameManager.midPosition - GameManager.boxAmount, 0);
		// The slots are set up first so they exist when Setup runs; Unity executes the coroutine
		// up to its first yield inside StartCoroutine, before Awake returns.
		SetupSlotsForEverything();
		StartCoroutine(Setup());
	}
}
