// The game's scenes and prefabs, built in code: the objects, components, tags, layers and inspector
// values that the editor's scene files and prefabs held, with blank art in place of the real art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds every scene and prefab in code, one static method per scene and small helpers for meshes,
/// colliders and art; RegisterAll must run before the first scene is loaded, since the engine finds
/// scenes and prefabs only through what it registers.
/// </summary>
public static class Scenes
{
	/// <summary>The first scene: the managers that live through every scene, and the splash.</summary>
	public const string Boot = "_Boot";

	// The built-in levels the menu lists; each has a scene "_Level_<name>".
	public static readonly string[] DefenseLevels = {
		"ARROW", "HELLO", "SERPENT", "THE WALL", "ARCHES", "BRIDGES", "CASTLE", "CUBE", "GRAW", "OCCLUDED",
		"PYRAMID", "SKULLY", "TOUGH GOING", "TWO WALLS", "BADASS", "BRINGITON", "CROSSED", "ELECTRO", "FUNNEL",
		"GARDEN", "HUMPED", "OVER UNDER", "SPACEFIGHTER", "SPIKES", "SWIRLY", "TWISTED", "UPDOWN", "UP HIGH",
		"VALLEY", "BIGGER", "B-TRIANGLE", "CIRCUIT", "HARD CLIMB", "LANEWAYS", "RIPPLES" };
	/// <summary>
	/// Skirmish and Mayhem names count as versus levels in BuildLevel, which gives their scenes the
	/// player spawn tower as base instead of the Defense base.
	/// </summary>
	public static readonly string[] SkirmishLevels = {
		"ANGLES", "DANGER", "DOUBLE ARROW", "COLOSSEUM", "EVENSTEVEN", "HILL 388", "HOLD THE LINE", "IN BETWEEN",
		"KNOTS", "NODES", "OH NO", "PEEPHOLES", "PILLARS", "PLATFORMS", "PULSE", "RISER", "SHAPES", "SPINELESS",
		"SPIRALED", "SQUARES", "THE GRID", "TUNNEL", "TWO TOWERS", "WTF", "ZIPPER" };
	/// <summary>
	/// Together with the two lists above, these names make up the set of "_Level_&lt;name&gt;"
	/// scenes that RegisterAll registers, one scene per name.
	/// </summary>
	public static readonly string[] MayhemLevels = {
		"BOXED", "CHECKERS", "DIVIDED", "EMPIRES", "HEX TEK", "LINE OF SIGHT", "MOUNT DOOM", "SO IT BEGINS", "THE HUB" };

	// The style names the scripts ask their skins for (besides the skin's own box, button, textfield, ...).
	static readonly string[] styleNames = {
		"AudioButtonOn", "ButtonCamOrtho", "ButtonCamPers", "ButtonCheckbox", "ButtonShowInfoOff",
		"ButtonShowInfoOn", "ButtonSmall", "DownButton", "FirstPlayArrowDown", "FirstPlayArrowLeft", "FirstPlayArrowUp",
		"FirstPlayMan", "FirstPlayWindow", "HINT", "Hint_Left_10", "LE_LEVELBUTTON", "LEVEL_EDITOR_BOX",
		"LevelGalleryButtonPrivate", "LevelGalleryButtonPublic", "LevelGalleryButtonRejected", "NE_Left_11",
		"NE_Left_14", "NE_Left_15", "NE_Right_15", "PauseButton", "PlayButton", "PlayerButton", "PlayerButtonWide",
		"RevButton", "Score_Center_8", "Score_Right_10", "SpeedButtonFast", "SpeedButtonNormal", "SpeedButtonSlow",
		"TeamTargetSelection", "TeamTargetSelectionSmall", "UI_Center_8", "UI_Center_8_Mid",
		"UI_Center_10", "UI_Center_14", "UI_Left_6", "UI_Left_8", "UI_Left_10", "UI_Left_14", "UI_Right_6",
		"UI_Right_8", "UI_Right_10", "UI_Right_14", "UpButton", "WaveButton", "black", "blackBonus", "blue",
		"blueerror", "bonusButton", "empty", "message_c", "red", "rederror" };

	/// <summary>
	/// These names double as layer names: enemyMasks and the flame weapons'
	/// "&lt;team&gt;_Projectile" layers are built from them, so they must match the project's
	/// layers.
	/// </summary>
	static readonly string[] teams = { "TeamA", "TeamB", "TeamC", "TeamD", "TeamE", "TeamF" };
	/// <summary>
	/// Parallel to colours below: colourNames[i] names colours[i], and both tables hold ten
	/// entries, so adding a colour means adding to both in the same position.
	/// </summary>
	static readonly string[] colourNames = { "Blue", "Red", "Green", "Yellow", "Orange", "Purple", "Pink", "Cyan", "White", "Black" };
	/// <summary>
	/// Picked by index elsewhere in this file, for example the team colour sets in BuildBoot, so
	/// reordering entries changes which colours each team gets.
	/// </summary>
	static readonly Color[] colours = {
		new Color(0.2f, 0.4f, 1f), new Color(1f, 0.2f, 0.2f), new Color(0.2f, 0.8f, 0.2f), new Color(1f, 0.9f, 0.2f),
		new Color(1f, 0.55f, 0.1f), new Color(0.6f, 0.25f, 0.9f), new Color(1f, 0.45f, 0.75f), new Color(0.2f, 0.9f, 0.9f),
		new Color(0.95f, 0.95f, 0.95f), new Color(0.15f, 0.15f, 0.15f) };
	/// <summary>
	/// Sets how many unit skin textures BuildBoot makes: with 8, the skins are UnitSkin_0 to
	/// UnitSkin_7.
	/// </summary>
	const int visualStyleCount = 8;		// _NetworkManager.visualStyles

	/// <summary>
	/// Set once RegisterAll has started, so later calls return at once and no scene or prefab is
	/// registered twice.
	/// </summary>
	static bool registered;

	// Prefabs the scenes' inspector fields point at.
	static Transform cubeTile, cubeBase, cubeSpawn, cubeSpawnPlayer, cubeTower, cubeSniper, cubeBonus, planeTile, navLink;
	/// <summary>
	/// Filled by RegisterPrefabs and read by the scene builders, which the engine calls only later,
	/// when a scene loads, so these are already set by then.
	/// </summary>
	static GameObject multiplierText, cubesText;

	/// <summary>Registers every scene builder and every prefab the code loads by path. Safe to call again.</summary>
	public static void RegisterAll()
	{
		// Repeat calls stop here; the flag is raised before any work, so a call that throws part
		// way is not run again by a later call.
		if (registered)
			return;
		registered = true;
		// The engine's BuildingPrefabs flag is set only around RegisterPrefabs; the old value is
		// kept and put back in finally, so it is restored even if building a prefab throws.
		bool was = Engine.BuildingPrefabs;
		Engine.BuildingPrefabs = true;
		try { RegisterPrefabs(); }
		finally { Engine.BuildingPrefabs = was; }

		Engine.RegisterScene(Boot, BuildBoot);
		Engine.RegisterScene("__Menu", BuildMenu);
		// One scene per built-in level, named "_Level_" plus the level name, for example
		// "_Level_THE WALL"; all of them share BuildLevel.
		foreach (string level in DefenseLevels.Concat(SkirmishLevels).Concat(MayhemLevels)) {
			// A local per pass, so each registered lambda keeps its own level name rather than
			// sharing the loop variable.
			string name = level;
			Engine.RegisterScene("_Level_" + name, () => BuildLevel(name));
		}
		// The user level scene passes null, which BuildLevel reads as not versus and which makes
		// it take its name from the selected user level.
		Engine.RegisterScene("__Level_UserGenerated", () => BuildLevel(null));
		Engine.RegisterScene("__LevelEditorNew", BuildEditor);
	}

	// ---------------------------------------------------------------- scenes

	static void BuildBoot()
	{
		// The boot scene's camera is a plain perspective camera with no parent, tagged MainCamera
		// by MakeCamera.
		MakeCamera("Main Camera", null, false);

		GameObject splash = Obj("Splash", null);
		GUITexture splashTexture = Add<GUITexture>(splash);
		splashTexture.texture = Tex("Splash");

		GameObject nmGO = Obj("_NetworkManager", null);
		// The boot, menu and level objects get view ids 1, 2 and 3, so each scene's networked
		// object has its own id.
		Add<PhotonView>(nmGO).viewID = 1;
		Add<AudioSource>(nmGO);
		_NetworkManager nm = Add<_NetworkManager>(nmGO);
		nm.splash = splashTexture;
		// Team colour sets by index: blue takes Blue, Cyan and Purple (0, 7, 5) and red takes Red,
		// Orange and Pink (1, 4, 6).
		nm.teamBlueColors = new[] { colours[0], colours[7], colours[5] };
		nm.teamRedColors = new[] { colours[1], colours[4], colours[6] };
		// Clones give the manager its own arrays, so changing its swatches or names leaves the
		// static tables that later builds read untouched.
		nm.unitColorSwatches = (Color[])colours.Clone();
		nm.unitColorNames = (string[])colourNames.Clone();
		// One texture, level texture and blood material per colour name, in the same order as
		// colourNames, for example SwatchBlue, LevelBlue and BloodBlue first.
		nm.unitColorTextures = colourNames.Select(n => Tex("Swatch" + n)).ToArray();
		nm.unitSkins = Texs("UnitSkin", visualStyleCount);
		nm.levelTextures = colourNames.Select(n => Tex("Level" + n)).ToArray();
		nm.bloodMaterials = colourNames.Select(n => Mat("Blood" + n)).ToArray();
		nm.platforms = GameManager.platformNames.Select(n => Tex("Platform_" + n)).ToArray();
		nm.platformsSmall = GameManager.platformNames.Select(n => Tex("PlatformSmall_" + n)).ToArray();
		// A mask of -1 has every bit set, so these masks include every layer.
		nm.cullinkMaskMobile = -1;
		nm.cullinkMaskMobileUser = -1;
		// For each team, a mask of all the other teams' layers: for TeamA it covers TeamB to
		// TeamF, five layers; the result is in the same order as teams.
		nm.enemyMasks = teams.Select(own => (LayerMask)LayerMask.GetMask(teams.Where(t => t != own).ToArray())).ToArray();
		// Called after the fields set by hand, since Art fills only fields that are still null.
		Art(nm);

		GameObject mmGO = Obj("_MusicManager", null);
		_MusicManager mm = Add<_MusicManager>(mmGO);
		// Two audio sources on the same object serve as the music tracks.
		mm.levelMusicTrack = new[] { Add<AudioSource>(mmGO), Add<AudioSource>(mmGO) };
		mm.musicLoopsA = Clips("MusicA", 3, 90f);
		mm.musicLoopsB = Clips("MusicB", 3, 90f);
		mm.musicLoopsC = Clips("MusicC", 3, 90f);
		mm.musicLoopsE = Clips("MusicE", 3, 90f);
		mm.musicLoopsI = Clips("MusicI", 3, 90f);
		mm.musicLoopsOld = Clips("MusicOld", 3, 90f);
		// The current loop set starts as set A, the same array object, not a copy.
		mm.musicLoops = mm.musicLoopsA;
		mm.themeNames = new[] { "Theme A", "Theme B", "Theme C", "Theme E", "Theme I", "Old School" };

		GameObject smGO = Obj("_SoundManager", null);
		_SoundManager sm = Add<_SoundManager>(smGO);
		// Sixteen clips, Sfx_0 to Sfx_15, each half a second long.
		sm.sfxClips = Clips("Sfx", 16, 0.5f);
		sm.achievement = Source(smGO, "Achievement", 2f);
		sm.lifelost = Source(smGO, "LifeLost", 1f);
		sm.towerExplode = Source(smGO, "TowerExplode", 1.5f);
		sm.newwave = Source(smGO, "NewWave", 2f);
		sm.laser = Source(smGO, "Laser", 1f);
	}

	static void BuildMenu()
	{
		MakeCamera("Main Camera", null, false);
		AddLight();

		GameObject menuGO = Obj("_Menu", null);
		Add<PhotonView>(menuGO).viewID = 2;
		_Menu menu = Add<_Menu>(menuGO);
		menu.gameSkin = Skin();
		menu.mainLogo = Obj("MainLogo", null);
		menu.GOtop = Obj("GOtop", null);
		menu.GObottom = Obj("GObottom", null);
		menu.roomListT = Obj("RoomList", null).transform;

		GameObject show = Obj("LevelShow", null);
		// Shape returns the renderer; the filter it added to the same object is looked up to give
		// LevelShow its mesh filter.
		MeshFilter showFilter = Shape(show, "LevelShow").GetComponent<MeshFilter>();
		LevelShow levelShow = Add<LevelShow>(show);
		levelShow.filter = showFilter;
		levelShow.child = Obj("LevelShowChild", show.transform);
		Shape(levelShow.child, "LevelShowChild");
		menu.levelShow = levelShow;
		// Two level tables, each a separate object with its own renderer, both using the
		// LevelTable mesh and material names.
		menu.levelRenderer = new[] { Shape(Obj("LevelTable_0", null), "LevelTable"), Shape(Obj("LevelTable_1", null), "LevelTable") };

		menu.cubemen = new GameObject[2];
		menu.cubemenFace = new GameObject[2];
		menu.cubemenSkins = new SkinnedMeshRenderer[2];
		menu.cubemenWeapons = new Renderer[2];
		for (int i = 0; i < 2; i++) {
			GameObject man = Obj("Cubeman_" + i, null);
			// The first cube man stands at x -3 and the second at x 3, either side of the origin.
			man.transform.position = new Vector3(i == 0 ? -3f : 3f, 0f, 0f);
			menu.cubemen[i] = man;
			menu.cubemenSkins[i] = Skinned(Obj("Body", man.transform), "Man");
			menu.cubemenWeapons[i] = Shape(Obj("Weapon", man.transform), "Prop");
			menu.cubemenFace[i] = Obj("Face", man.transform);
			Shape(menu.cubemenFace[i], "Face");
		}
		// Texs names them with an index suffix, so these make AchievementBack_0 and _1, Medal_0 to
		// Medal_4 and Rate_0 to Rate_5.
		menu.achievementBack = Texs("AchievementBack", 2);
		menu.medalIcons = Texs("Medal", 5);
		menu.ratings = Texs("Rate", 6);
		Art(menu);
	}

	// A built-in level by name, or the user level scene (name null).
	static void BuildLevel(string levelName)
	{
		// True only for a named level found in the Skirmish or Mayhem list; a Defense name or the
		// user level (null) gives false.
		bool versus = levelName != null && (SkirmishLevels.Contains(levelName) || MayhemLevels.Contains(levelName));

		GameObject cameraNull = Obj("CameraNull", null);
		cameraNull.transform.eulerAngles = new Vector3(45f, 0f, 0f);
		// The main camera hangs on an arm 50 units back from the null, and the null is tilted 45
		// degrees, so it looks down at the level at that angle.
		MakeCamera("Main Camera", Arm(cameraNull), false);
		GameObject orth = MakeCamera("OrthoCamera", null, true).gameObject;
		orth.transform.position = new Vector3(0f, 50f, 0f);
		orth.transform.eulerAngles = new Vector3(90f, 0f, 0f);
		// The top-down orthographic camera starts switched off, 50 units above the origin and
		// looking straight down.
		orth.SetActive(false);
		AddLight();

		Add<AstarPath>(Obj("_A*", null));
		Obj("_NavLinks", null);
		Obj("AchievementGO", null);
		Obj("PlayerIconsGO", null);
		Obj("NewEnemyGO", null);

		GameObject brain = Obj("_AIBrain", null);
		_AIBrain aiBrain = Add<_AIBrain>(brain);
		// The brain component is added switched off; nothing in this builder turns it on.
		aiBrain.enabled = false;

		GameObject packGO = Obj("_PackageManager", null);
		_PackageManager packages = Add<_PackageManager>(packGO);
		packages.bonusColours = new[] { Color.green, Color.red, Color.cyan };
		// The level starts with one package entry: a random type at wave 3 with location 99.
		packages.packages.Add(new _PackageManager.Package { _type = PackageTypes.Random, _wave = 3, _location = 99 });
		Art(packages);

		GameObject gui = Obj("Level_GUI", null);
		Add<Level_GUI>(gui);
		// The level's interface object starts inactive and is handed to the level below through
		// level.Level_GUI.
		gui.SetActive(false);

		GameObject grid = Obj("PlacementGrid", null);
		Shape(grid, "PlacementGrid");

		// The level object carries the level's own mesh and the ground under the blocks.
		GameObject levelGO = Obj("Level", null);
		// NameToLayer gives -1 when the project has no "Level" layer, so that layer must exist for
		// this object to get a valid layer.
		levelGO.layer = LayerMask.NameToLayer("Level");
		levelGO.tag = "Level";
		Shape(levelGO, "LevelMesh");
		// A 40 by 1 by 40 box whose centre Box lifts to y 0.5, so the ground under the blocks
		// spans y 0 to 1.
		Box(levelGO, new Vector3(40f, 1f, 40f));
		Add<PhotonView>(levelGO).viewID = 3;
		Add<Seeker>(levelGO);
		Level level = Add<Level>(levelGO);
		// A named level uses its own name; the user level uses the selected user level's name, or
		// an empty string when none is selected.
		level.LevelName = levelName ?? (UserLevels.selectedUserLevel != null ? UserLevels.selectedUserLevel.name : string.Empty);
		level.loadLevelMesh = true;
		level.Level_GUI = gui;
		level.cameraNull = cameraNull.transform;
		level.cameraOrthGO = orth;
		level.aiBrain = aiBrain;
		level.placementGrid = grid;
		level.guiSkin = Skin();
		// Drawn at their own size: the wave clock (with the send-wave button over it) and the difficulty strip under it.
		level.waveDifficulty = Texs("WaveDifficulty", 3, 64, 24);
		level.waveCounterGraphic = Texs("WaveCounter", 14, 64, 64);
		level.achievementBackWin = Tex("AchievementBackWin", 200, 60);
		level.cubeTile = cubeTile;
		level.cubeTiles = new[] { cubeTile };
		// Versus levels use the player spawn tower as base; Defense and user levels use the
		// Defense base.
		level.cubeBase = versus ? cubeSpawnPlayer : cubeBase;
		level.cubeSpawn = cubeSpawn;
		level.cubeTower = cubeTower;
		level.cubeSniper = cubeSniper;
		// The sniper base field gets the same prefab as the sniper field.
		level.cubeSniperBase = cubeSniper;
		level.planeTile = planeTile;
		level.navLink = navLink;
		level.enemyMultipierText = multiplierText;
		level.enemyCubesText = cubesText;
		Art(level);
	}

	static void BuildEditor()
	{
		GameObject cameraNull = Obj("CameraNull", null);
		cameraNull.transform.eulerAngles = new Vector3(45f, 0f, 0f);
		Camera main = MakeCamera("Main Camera", Arm(cameraNull), false);
		GameObject orth = MakeCamera("OrthoCamera", null, true).gameObject;
		orth.transform.position = new Vector3(0f, 50f, 0f);
		orth.transform.eulerAngles = new Vector3(90f, 0f, 0f);
		orth.SetActive(false);
		AddLight();

		// The gradient background is a child of the main camera, so it moves with it, and it
		// starts inactive.
		GameObject background = Obj("GradientBackground", main.transform);
		Shape(background, "Gradient");
		background.SetActive(false);

		AstarPath astar = Add<AstarPath>(Obj("_A*", null));

		// The floor under the blocks; the tiles alone are on the selection layer.
		GameObject ground = Obj("GroundCollider", null);
		// A unit box set at y -1, so with Box's lifted centre it spans y -1 to 0, just under
		// blocks that stand from y 0.
		ground.transform.position = new Vector3(0f, -1f, 0f);
		Shape(ground, "Ground");
		Box(ground, Vector3.one);

		GameObject brush = Obj("Brush", null);
		Shape(brush, "Brush");
		GameObject block = Obj("EditorBlock", null);
		Shape(block, "EditorBlock");

		GameObject genGO = Obj("LevelGenerator", null);
		Seeker seeker = Add<Seeker>(genGO);
		LevelGenerator gen = Add<LevelGenerator>(genGO);
		gen.guiSkin = Skin();
		gen.Astar = astar;
		// A text asset made from this literal string, shown to the player as the editor's
		// first-use message.
		gen.firstUseText = new TextAsset("WELCOME TO THE LEVEL EDITOR.\n\nSCULPT THE BLOCKS, PUT DOWN A BLUE BASE AND A RED BASE, THEN TEST THE PATHS BEFORE YOU SAVE.");
		gen.gradientBackground = background;
		gen.cameraNull = cameraNull.transform;
		gen.cameraOrthGO = orth;
		gen.arrows = Texs("Arrow", 2);
		gen._Grid = Obj("_Grid", null).transform;
		gen._Navlinks = Obj("_NavLinks", null).transform;
		gen.navLink = navLink;
		gen.seeker = seeker;
		gen.cubeTile = cubeTile;
		gen.cubeBase = cubeBase;
		gen.cubeSpawn = cubeSpawn;
		gen.cubeTower = cubeTower;
		gen.cubeSniper = cubeSniper;
		gen.cubeBonus = cubeBonus;
		gen.brush = brush.transform;
		gen.groundCollider = ground.transform;
		gen.editorBlock = block.transform;
		// Clicks in the editor select only objects on the "Level" layer, which the tile prefab is
		// placed on.
		gen.selectionMask = LayerMask.GetMask("Level");
		Art(gen);
	}

	// ---------------------------------------------------------------- prefabs

	static void RegisterPrefabs()
	{
		// Level pieces
		cubeTile = Piece("cubeTile", "Level", "Level").transform;
		// The tile's two materials are a normal one and a highlight one, named Tile and
		// TileHilight.
		Tile tile = Add<Tile>(cubeTile.gameObject);
		tile.materials = new[] { Mat("Tile"), Mat("TileHilight") };
		navLink = Obj("navLink", null).transform;
		// The navigation link carries the "NavLink" tag; it gets a mesh but no collider.
		navLink.tag = "NavLink";
		Shape(navLink.gameObject, "NavLink");
		planeTile = Obj("planeTile", null).transform;
		Shape(planeTile.gameObject, "PlacementTile");
		cubeTower = Marker("cubeTower").transform;
		// The tower marker gets a unit box collider; the sniper and bonus markers get none.
		Box(cubeTower.gameObject, Vector3.one);
		cubeSniper = Marker("cubeSniper").transform;
		cubeBonus = Marker("CubeBonus").transform;
		// Only some prefabs are registered by path: cubeBonus here, while cubeTile and cubeTower
		// stay reachable only through the static fields.
		Register("CubeBonus", cubeBonus.gameObject);

		cubeBase = DefenseBase("cubeBase").transform;
		cubeSpawn = Tower("cubeSpawn").transform;
		// Both spawn prefabs are built as towers, but only CubeSpawnPlayer is registered by path;
		// cubeSpawn is used only through its static field.
		cubeSpawnPlayer = Tower("CubeSpawnPlayer").transform;
		Register("CubeSpawnPlayer", cubeSpawnPlayer.gameObject);

		// Floating numbers over kills
		multiplierText = FloatingText("EnemyMultiplierText", true);
		cubesText = FloatingText("EnemyCubesText", false);

		// Managers the level makes from Resources
		GameObject pathCheckGO = Obj("_PathCheck", null);
		Shape(pathCheckGO, "PathCheck");
		Add<PathCheck>(pathCheckGO).m_meshs = new[] { new Mesh { name = "Arrow" } };
		Register("_PathCheck", pathCheckGO);

		GameObject bulletGO = Projectile("Bullet", "Projectile", false);
		Bullet bullet = Add<Bullet>(bulletGO);
		bullet.m_Renderer = bulletGO.GetComponent<Renderer>();
		bullet._rigidbody = bulletGO.GetComponent<Rigidbody>();
		GameObject bloodGO = Obj("_blood", null);
		Shape(bloodGO, "Blood");
		// The emitter starts with emit off, so the blood shows no particles until something turns
		// it on.
		Add<ParticleEmitter>(bloodGO).emit = false;
		Add<Blood>(bloodGO);
		GameObject poolGO = Obj("_PoolManager", null);
		_PoolManager pool = Add<_PoolManager>(poolGO);
		// The pool holds the Bullet component and the blood prefab's transform, both taken from
		// prefabs built just above.
		pool._bullet = bullet;
		pool._blood = bloodGO.transform;
		Register("_PoolManager", poolGO);

		GameObject connector = Obj("_NetworkConnector", null);
		PhotonView connectorView = Add<PhotonView>(connector);
		Add<NetworkConnector>(connector).pv = connectorView;
		Register("_NetworkConnector", connector);

		Register("ChartBoostAndroidManager", Obj("ChartBoostAndroidManager", null));

		// Interface pieces
		Register("UI/GO_Top", Obj("GO_Top", null));
		Register("UI/GO_Bottom", Obj("GO_Bottom", null));
		Register("UI/Text_Congratulations", Banner("Text_Congratulations"));
		Register("UI/Text_GameOver", Banner("Text_GameOver"));
		Register("PlayerDetailsGO", Obj("PlayerDetailsGO", null));
		GameObject pov = Obj("_POV_Camera", null);
		Add<Camera>(pov);
		Register("_POV_Camera", pov);

		// Bonus packages
		foreach (PackageTypes type in new[] { PackageTypes.Health, PackageTypes.Destroy, PackageTypes.Freeze }) {
			GameObject package = Obj("BonusPackage_" + type, null);
			Shape(package, "Package" + type);
			// A trigger collider, so units pass through the package instead of being blocked by
			// it.
			Box(package, Vector3.one).isTrigger = true;
			PackageController controller = Add<PackageController>(package);
			controller.type = type;
			GameObject stream = Obj("Stream", package.transform);
			controller.stream = Add<ParticleEmitter>(stream);
			controller.stream.emit = false;
			Register("Packages/BonusPackage_" + type, package);
		}

		// Flame weapons, one per team
		foreach (string team in teams) {
			Register("Flamer/Flamer_" + team, FlameWeapon("Flamer_" + team, team, "Projectile", false));
			Register("Flamer/Freeze_" + team, FlameWeapon("Freeze_" + team, team, "Freeze", false));
			Register("Flamer/Mage_" + team, FlameWeapon("Mage_" + team, team, "Projectile", true));
		}

		// Projectiles the units fire
		Transform missile = MissilePrefab("Missile", bulletGO.transform).transform;
		Transform mortar = MortarPrefab("Mortar", true, bulletGO.transform).transform;
		Transform grenade = MortarPrefab("Grenade", false, bulletGO.transform).transform;
		GameObject sapperGO = Projectile("Sapper", "Projectile", true);
		Add<Sapper>(sapperGO).m_Schrapnel = bulletGO.transform;
		GameObject tracerGO = Projectile("Tracer", "Tracer", false);
		Tracer tracer = Add<Tracer>(tracerGO);
		tracer.m_Renderer = tracerGO.GetComponent<Renderer>();
		tracer.m_trail = Add<TrailRenderer>(Obj("Trail", tracerGO.transform));
		GameObject rainGO = Projectile("Rain", "Projectile", true);
		Add<Rain>(rainGO).m_Renderer = rainGO.GetComponent<Renderer>();

		// The units: defenders the player places (Players_N) and attackers in the waves (Agents_N)
		Register("Players_0", Unit("Players_0", true, AgentType.Grunt, "GRUNT", "MACHINE GUN", "Cheap all-rounder with a quick gun.", 10, 2, 0.5f, 4f, null));
		Register("Players_1", Unit("Players_1", true, AgentType.Flame, "FLAMER", "FLAME THROWER", "Sets the attackers nearby on fire.", 20, 3, 0.5f, 2.5f, null));
		Register("Players_2", Unit("Players_2", true, AgentType.Mortar, "MORTAR", "MORTAR", "Lobs shells over walls at long range.", 30, 2, 2f, 7f, mortar));
		Register("Players_3", Unit("Players_3", true, AgentType.Freeze, "FREEZER", "FREEZE RAY", "Slows down what walks into its cloud.", 25, 2, 0.5f, 3f, null));
		Register("Players_4", Unit("Players_4", true, AgentType.Rocket, "ROCKET", "ROCKET LAUNCHER", "Homing rockets that split on impact.", 35, 2, 1.5f, 6f, missile));
		Register("Players_5", Unit("Players_5", true, AgentType.Laser, "LASER", "LASER BEAM", "A steady beam that burns through one target.", 45, 2, 1f, 5f, null));
		Register("Players_6", Unit("Players_6", true, AgentType.Sniper, "SNIPER", "RIFLE", "Slow, hard hitting shots from afar.", 40, 2, 2.5f, 9f, tracer.transform));
		Register("Players_7", Unit("Players_7", true, AgentType.Medic, "MEDIC", "HEALER", "Heals the defenders around it.", 30, 3, 1f, 3f, null));
		// Attackers use the same builder with player false, which leaves them without the face
		// object that defenders get.
		Register("Agents_0", Unit("Agents_0", false, AgentType.Grunt, "GRUNT", "GUN", "Walks the path and shoots back.", 10, 4, 0.8f, 3f, null));
		Register("Agents_1", Unit("Agents_1", false, AgentType.Runner, "RUNNER", "GUN", "Fast and fragile.", 10, 3, 1f, 3f, null));
		Register("Agents_2", Unit("Agents_2", false, AgentType.Rocket, "ROCKETEER", "ROCKETS", "Fires rockets at the defenders.", 15, 6, 2f, 5f, missile));
		Register("Agents_3", Unit("Agents_3", false, AgentType.Sapper, "SAPPER", "EXPLOSIVES", "Blows itself up next to a defender.", 15, 5, 1f, 1.5f, sapperGO.transform));
		Register("Agents_4", Unit("Agents_4", false, AgentType.Grenade, "GRENADIER", "GRENADES", "Throws grenades over cover.", 20, 6, 2f, 5f, grenade));
		Register("Agents_5", Unit("Agents_5", false, AgentType.Sniper, "SNIPER", "RIFLE", "Picks off defenders from a distance.", 20, 5, 2.5f, 8f, tracer.transform));
		Register("Agents_6", Unit("Agents_6", false, AgentType.Boss, "BOSS", "RAIN", "Huge, slow and calls down a rain of fire.", 50, 40, 4f, 6f, rainGO.transform));
	}

	static void Register(string path, GameObject prefab)
	{
		Engine.RegisterPrefab(path, prefab);
	}

	// A block of the level: box from y 0 to 1, on the given layer and tag.
	static GameObject Piece(string name, string layer, string tag)
	{
		GameObject go = Obj(name, null);
		go.layer = LayerMask.NameToLayer(layer);
		go.tag = tag;
		Shape(go, name);
		Box(go, Vector3.one);
		return go;
	}

	// A thing the editor stands on a block (Special); the level removes the Special.
	static GameObject Marker(string name)
	{
		GameObject go = Obj(name, null);
		Shape(go, name);
		// Each marker gets a normal material and a highlight material named after it, for example
		// cubeTower and cubeTowerHilight.
		Add<Special>(go).materials = new[] { Mat(name), Mat(name + "Hilight") };
		return go;
	}

	// The player's base in Defense.
	static GameObject DefenseBase(string name)
	{
		GameObject go = Marker(name);
		go.tag = "Base";
		Box(go, Vector3.one);
		Add<Seeker>(go);
		SpawnBase spawnBase = Add<SpawnBase>(go);
		spawnBase.myRings = Obj("Rings", go.transform).transform;
		Renderer rings = Shape(spawnBase.myRings.gameObject, "Rings");
		// The base's renderers are its own body and its rings, so anything changing myRenderers
		// affects both.
		spawnBase.myRenderers = new[] { go.GetComponent<Renderer>(), rings };
		spawnBase.myExplodeLight = Add<Light>(Obj("ExplodeLight", go.transform));
		Art(spawnBase);
		return go;
	}

	// A tower that sends units along paths to the other bases (spawner, or a player's base in versus play).
	static GameObject Tower(string name)
	{
		GameObject go = Marker(name);
		go.tag = "Base";
		BoxCollider collider = Box(go, Vector3.one);
		collider.isTrigger = true;	// picked by clicks (Mayhem targets); units walk out of it
		Seeker seeker = Add<Seeker>(go);
		GameObject sparks = Obj("Sparks", go.transform);
		GameObject fire = Obj("Fire", go.transform);
		GameObject light = Obj("SpawnLight", go.transform);
		GameObject rings = Obj("Rings", go.transform);
		GameObject badge = Obj("Badge", go.transform);
		GameObject label = Obj("Name", badge.transform);
		Renderer ringsRenderer = Shape(rings, "Rings");
		SpawnTower tower = Add<SpawnTower>(go);
		tower.sparks = Add<ParticleEmitter>(sparks);
		tower.fire = Add<ParticleEmitter>(fire);
		tower.spawnLight = Add<Light>(light);
		tower.myRings = rings.transform;
		// Two target children, each with its own Target mesh and material.
		tower.myTargets = new[] { Obj("Target_0", go.transform), Obj("Target_1", go.transform) };
		foreach (GameObject target in tower.myTargets)
			Shape(target, "Target");
		tower.myCollider = collider;
		tower.myPath = Add<LineRenderer>(Obj("Path", go.transform));
		tower.myRenderers = new[] { go.GetComponent<Renderer>(), ringsRenderer };
		tower.myExplodeLight = Add<Light>(Obj("ExplodeLight", go.transform));
		tower.seeker = seeker;
		tower.playerName = Add<TextMesh>(label);
		// The player name label gets a font named "NameFont" and a material named "NameText".
		tower.playerName.font = new Font { name = "NameFont" };
		Add<MeshRenderer>(label).sharedMaterial = Mat("NameText");
		Art(tower);
		return go;
	}

	// The number that floats up over a kill.
	static GameObject FloatingText(string name, bool multiplier)
	{
		GameObject go = Obj(name, null);
		Multiplier m = Add<Multiplier>(go);
		// True makes the multiplier text; false makes the cubes text.
		m.amMultiplier = multiplier;
		m.textMesh = Add<TextMesh>(go);
		m.textMesh.font = new Font { name = name + "Font" };
		Add<MeshRenderer>(go).sharedMaterial = Mat(name);
		return go;
	}

	// The big win or loss picture.
	static GameObject Banner(string name)
	{
		GameObject go = Obj(name, null);
		Add<AudioSource>(go).clip = Clip(name, 1f);
		// The banner holds a 512 by 128 texture and a one-second clip, both named after the
		// banner.
		Add<Text>(go).text = Tex(name, 512, 128);
		return go;
	}

	static GameObject FlameWeapon(string name, string team, string tag, bool mage)
	{
		GameObject go = Obj(name, null);
		go.tag = tag;
		// For example team TeamC gives the layer "TeamC_Projectile".
		go.layer = LayerMask.NameToLayer(team + "_Projectile");
		ParticleEmitter flame = Add<ParticleEmitter>(go);
		if (mage)
			Add<FlameMage>(go).m_flame = flame;
		else
			Add<Flame>(go).m_flame = flame;
		return go;
	}

	// A projectile with a body, a small collider and a renderer.
	static GameObject Projectile(string name, string tag, bool gravity)
	{
		GameObject go = Obj(name, null);
		go.tag = tag;
		Shape(go, name);
		SphereCollider collider = Add<SphereCollider>(go);
		// A 0.1-radius sphere collider and a rigidbody; gravity applies only when asked, as for
		// mortar, grenade, sapper and rain.
		collider.radius = 0.1f;
		Rigidbody body = Add<Rigidbody>(go);
		body.useGravity = gravity;
		return go;
	}

	static GameObject MissilePrefab(string name, Transform schrapnel)
	{
		GameObject go = Projectile(name, "Projectile", false);
		// A kinematic body, so physics does not move the missile.
		go.GetComponent<Rigidbody>().isKinematic = true;
		Missile missile = Add<Missile>(go);
		missile.m_Renderer = go.GetComponent<Renderer>();
		missile.m_Transform = go.transform;
		missile.m_Schrapnel = schrapnel;
		missile.m_Smoke = Add<ParticleEmitter>(Obj("Smoke", go.transform));
		return go;
	}

	static GameObject MortarPrefab(string name, bool player, Transform schrapnel)
	{
		GameObject go = Projectile(name, "Projectile", true);
		Mortar mortar = Add<Mortar>(go);
		// The mortar sets m_amPlayer true and the grenade sets it false; the rest of their setup
		// is the same.
		mortar.m_amPlayer = player;
		mortar.m_Renderer = go.GetComponent<Renderer>();
		mortar.m_Transform = go.transform;
		mortar.m_Rigidbody = go.GetComponent<Rigidbody>();
		mortar.m_Schrapnel = schrapnel;
		return go;
	}

	/// <summary>
	/// Every unit gets all nine clips, whatever its type.
	/// </summary>
	static readonly string[] unitClips = { "Climb", "Idle02", "Heal", "Walk", "IntoStance", "StandAndFire", "WalkAndFire", "WalkAndMelee", "Celebrate01" };

	// A cube man: body, weapon, selection ring, range ring, path line, aim bones and the clips it plays.
	static GameObject Unit(string name, bool player, AgentType type, string title, string weapon, string description, int cost, int hits, float fireRate, float fireRange, Transform bullet)
	{
		GameObject go = Obj(name, null);
		// Defenders and attackers alike are tagged "Player"; m_amPlayer set below is what tells
		// them apart.
		go.tag = "Player";
		CapsuleCollider collider = Add<CapsuleCollider>(go);
		collider.center = new Vector3(0f, 0.5f, 0f);
		collider.radius = 0.25f;
		collider.height = 1f;
		Rigidbody body = Add<Rigidbody>(go);
		// Rotation is frozen so collisions do not tip the unit over.
		body.freezeRotation = true;
		Add<PhotonView>(go);
		Add<Seeker>(go);
		Animation animation = Add<Animation>(go);
		foreach (string clip in unitClips)
			animation.AddClip(new AnimationClip { name = clip, length = clip == "Celebrate01" ? 2f : 1f }, clip);

		Transform spine = Obj("Spine", go.transform).transform;
		Transform look = Obj("BodyLook", spine).transform;
		Transform shoot = Obj("Shoot", look).transform;
		// The shoot point sits 0.6 up and 0.3 forward of the body look bone, and the projectile
		// and special weapon slots hang from it.
		shoot.localPosition = new Vector3(0f, 0.6f, 0.3f);

		AgentMovement unit = Add<AgentMovement>(go);
		unit.m_agentName = title;
		unit.m_agentWeapon = weapon;
		unit.m_agentDescription = description;
		unit.m_type = type;
		unit.m_amPlayer = player;
		unit.m_cost = cost;
		unit.m_hits = hits;
		// Start hits and current hits begin equal.
		unit.m_starthits = hits;
		unit.fireRate = fireRate;
		unit.fireRange = fireRange;
		// Only Runner (1.2) and Boss (0.4) get their own speed; other types keep the component's
		// default.
		if (type == AgentType.Runner)
			unit.m_forwardSpeed = 1.2f;
		else if (type == AgentType.Boss)
			unit.m_forwardSpeed = 0.4f;
		unit.m_Renderer = Skinned(Obj("Body", go.transform), "Man");
		unit.m_selected = Shape(Obj("Selected", go.transform), "Selected");
		unit.m_radius = Shape(Obj("Radius", go.transform), "Radius");
		unit.myIndicator = Obj("PlayerTarget", go.transform).transform;
		Shape(unit.myIndicator.gameObject, "PlayerTarget");
		unit.m_pathLine = Add<LineRenderer>(Obj("PathLine", go.transform));
		unit.m_bodySpine = spine;
		unit.m_bodyLook = look;
		unit.m_headLook = Obj("HeadLook", look).transform;
		unit.m_camPOV = Obj("POV", unit.m_headLook).transform;
		unit.m_shoot = shoot;
		unit.m_weapon = new[] { Shape(Obj("Weapon", look), "Prop") };
		unit.m_bullet = bullet;
		unit.m_fireEmitter = Add<ParticleEmitter>(Obj("OnFire", go.transform));
		// Only defenders get a face object under the head bone.
		if (player)
			unit.photoFace = Shape(Obj("Face", unit.m_headLook), "Face");
		// The special weapon object depends on type: a line-rendered beam for Laser, an empty slot
		// for Flame and Freeze, and heal particles plus icons for Medic; other types get none.
		if (type == AgentType.Laser) {
			GameObject beam = Obj("Laser", shoot);
			Add<LineRenderer>(beam);
			unit.m_specialWeapon = beam;
		} else if (type == AgentType.Flame || type == AgentType.Freeze) {
			unit.m_specialWeapon = Obj("FlameSlot", shoot);
		} else if (type == AgentType.Medic) {
			GameObject heal = Obj("HealParticles", go.transform);
			unit.healParticles = Add<ParticleEmitter>(heal);
			Add<ParticleAnimator>(heal);
			unit.medicIcon = Shape(Obj("MedicIcon", go.transform), "MedicIcon");
			unit.medicTileIcon = Obj("MedicTileIcon", go.transform).transform;
			Shape(unit.medicTileIcon.gameObject, "MedicTileIcon");
		}
		return go;
	}

	// ---------------------------------------------------------------- helpers

	static GameObject Obj(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		// SetParent with false keeps the new object's local values, so a child starts at its
		// parent's origin with no rotation.
		if (parent != null)
			go.transform.SetParent(parent, false);
		return go;
	}

	static T Add<T>(GameObject go) where T : Component
	{
		return go.AddComponent<T>();
	}

	static Camera MakeCamera(string name, Transform parent, bool orthographic)
	{
		GameObject go = Obj(name, parent);
		Camera camera = Add<Camera>(go);
		camera.orthographic = orthographic;
		// Orthographic cameras get size 12 and no tag; perspective cameras get a 33-degree field
		// of view and the MainCamera tag.
		if (orthographic)
			camera.orthographicSize = 12f;
		else {
			go.tag = "MainCamera";
			camera.fieldOfView = 33f;
		}
		return camera;
	}

	// The camera hangs back from the null it turns around.
	static Transform Arm(GameObject cameraNull)
	{
		Transform arm = Obj("CameraArm", cameraNull.transform).transform;
		// 50 units behind the null on its local z, so turning the null swings the camera around
		// it.
		arm.localPosition = new Vector3(0f, 0f, -50f);
		return arm;
	}

	static void AddLight()
	{
		GameObject go = Obj("Directional light", null);
		// One directional light per scene that calls this, pitched 50 degrees and turned -30
		// degrees.
		go.transform.eulerAngles = new Vector3(50f, -30f, 0f);
		Add<Light>(go);
	}

	// Mesh and renderer with a blank material.
	static Renderer Shape(GameObject go, string name)
	{
		// Every shape gets its own new mesh and material named after the given name, so no two
		// objects share them.
		Add<MeshFilter>(go).sharedMesh = new Mesh { name = name };
		MeshRenderer renderer = Add<MeshRenderer>(go);
		renderer.sharedMaterial = Mat(name);
		return renderer;
	}

	static SkinnedMeshRenderer Skinned(GameObject go, string name)
	{
		SkinnedMeshRenderer renderer = Add<SkinnedMeshRenderer>(go);
		renderer.sharedMesh = new Mesh { name = name };
		renderer.sharedMaterial = Mat(name);
		return renderer;
	}

	// A box collider of that size standing on the object's origin.
	static BoxCollider Box(GameObject go, Vector3 size)
	{
		BoxCollider box = Add<BoxCollider>(go);
		box.size = size;
		// The centre is lifted by half the height so the box stands on the origin: a size of 1
		// gives y 0 to 1.
		box.center = new Vector3(0f, size.y * 0.5f, 0f);
		return box;
	}

	static AudioSource Source(GameObject go, string clip, float length)
	{
		AudioSource source = Add<AudioSource>(go);
		source.clip = Clip(clip, length);
		return source;
	}

	static Texture2D Tex(string name, int width = 2, int height = 2)
	{
		// Defaults to 2x2 unless a size is passed.
		Texture2D texture = new Texture2D(width, height);
		texture.name = name;
		return texture;
	}

	static Texture2D[] Texs(string name, int count, int width = 2, int height = 2)
	{
		// Names get an index suffix from 0, for example Texs("Arrow", 2) gives Arrow_0 and
		// Arrow_1.
		return Enumerable.Range(0, count).Select(i => Tex(name + "_" + i, width, height)).ToArray();
	}

	static Material Mat(string name)
	{
		return new Material { name = name };
	}

	static AudioClip Clip(string name, float length)
	{
		return new AudioClip { name = name, length = length };
	}

	static AudioClip[] Clips(string name, int count, float length)
	{
		return Enumerable.Range(0, count).Select(i => Clip(name + "_" + i, length)).ToArray();
	}

	static GUISkin Skin()
	{
		GUISkin skin = new GUISkin();
		skin.name = "GameSkin";
		// One custom style per name in styleNames, each built with only its name set; the skin's
		// built-in styles are left as they are.
		skin.customStyles = styleNames.Select(n => new GUIStyle { name = n }).ToArray();
		return skin;
	}

	// The art the inspector held: every empty texture, material, sound or skin field of a script
	// gets a blank one named after the field.
	static void Art(Component script)
	{
		// Walks from the script's own type up through its base types and stops at the engine's
		// assembly, so Component and MonoBehaviour fields are never touched.
		for (Type t = script.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType) {
			// DeclaredOnly takes each class's fields only at its own level, so every field is
			// visited once along the chain.
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
				// Fields already set are skipped, so values assigned before Art stay as they are.
				if (f.GetValue(script) != null)
					continue;
				// Only these exact types are filled; arrays of textures or clips stay null unless
				// set by hand, which is why the builders set them before calling Art.
				if (f.FieldType == typeof(Texture2D) || f.FieldType == typeof(Texture))
					f.SetValue(script, Tex(f.Name));
				else if (f.FieldType == typeof(Material))
					f.SetValue(script, Mat(f.Name));
				else if (f.FieldType == typeof(AudioClip))
					f.SetValue(script, Clip(f.Name, 1f));
				else if (f.FieldType == typeof(GUISkin))
					f.SetValue(script, Skin());
			}
		}
	}
}
