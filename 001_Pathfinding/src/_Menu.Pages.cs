/*
 * Each OnGUI call lays out the page for the current state. It reads the player's picks back into
 * GameManager.settings and turns button presses into page changes, network calls, downloads or
 * score requests. Some helpers serve several pages: Page and Back change pages, while Pager and
 * ResetButton return what the player pressed. LevelOf and LevelGrid tie the level lists to the
 * per-mode level settings, and LoadScores and ScoreRow fetch and draw leaderboards. Paging and tab
 * state is kept in fields of this class and in UserLevels, LevelThemes and ScoreManager, and it is
 * read back on the next call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menu pages: <c>OnGUI</c> draws the page of <c>GameManager.GameState</c> in a virtual screen of
/// sWidth x sHeight and hands every choice to the methods of the other parts (ChangePage, LoadLevel,
/// JoiningNetwork, the ladders, LoadTheme, GrabSelectedLevel ...). Changed options are saved at once.
/// </summary>
public partial class _Menu : Photon.MonoBehaviour
{
	/// <summary>
	/// Buttons of the main page and the pages they open; SCORES opens the leaderboard of the play mode.
	/// </summary>
	string[] menuPages = new string[] {"LEVEL EDITOR", "USER LEVELS", "THEMES", "SCORES", "NEWS", "ACHIEVEMENTS", "EXTRAS", "PROFILE", "OPTIONS"};
	/// <summary>
	/// menuStates must keep the order of menuPages, since button i opens state i.
	/// </summary>
	State[] menuStates = new State[] {State.LevelEditor, State.LevelGallery, State.Themes, State.Scores, State.News, State.Achievements, State.Customise, State.Ranks, State.Options};
	/// <summary>
	/// scoreStates is indexed by PlayModes, and the Scores page gets the mode back with
	/// Array.IndexOf, so its order must follow that enum.
	/// </summary>
	State[] scoreStates = new State[] {State.Scores, State.SkirmishFame, State.MayhemFame};
	string[] scoreViews = new string[] {"LEADERBOARD", "STATS"};
	string[] userPages = new string[] {"GALLERY", "FAVOURITES", "SEARCH"};
	/// <summary>
	/// userStates must keep the order of userPages; the tab index and the state are converted both
	/// ways.
	/// </summary>
	State[] userStates = new State[] {State.LevelGallery, State.LevelFavourites, State.UserLevelsSearch};

	void OnGUI() {

		GUI.skin = gameSkin;
		float m = Mathf.Min((float)Screen.width / sWidth, (float)Screen.height / sHeight);	// the whole page inside the window, centred across it
		// Scaling by the smaller ratio keeps the aspect. If sWidth were 960 and sHeight 640, a
		// 1920x1080 window would give m = min(2, 1.6875) = 1.6875 and shift the page right by
		// (1920 - 1620) / 2 = 150, with no vertical shift.
		GUI.matrix = Matrix4x4.TRS(new Vector3((Screen.width - sWidth * m) / 2f, 0f, 0f), Quaternion.identity, new Vector3(m, m, m));

		Settings s = GameManager.settings;
		int x = sWidth / 2 - 310;		// left edge of the 620 wide page
		int y = 0;

		switch (GameManager.GameState) {

		case State.Menu:

			// The mode grid writes into the settings directly; mode keeps this frame's pick for
			// the rest of the page.
			PlayModes mode = s.opt_playMode = (PlayModes)GUI.SelectionGrid(new Rect(x, 10, 620, 28), (int)s.opt_playMode, playMode, 3);
			LevelGrid(x, 44, mode);
			// d is -1 when opt_levelname is not in levelNamesDefense, and then no difficulty line
			// is drawn.
			int d = levelNamesDefense.IndexOf(s.opt_levelname);
			if (mode == PlayModes.Defense && d > -1)
				GUI.Label(new Rect(x, 200, 620, 22), "LEVEL DIFFICULTY: " + difficultyDefense[d], "UI_LEFT_10");

			if (mode == PlayModes.Defense) {
				s.opt_gameMode = (GameModes)GUI.SelectionGrid(new Rect(x, 226, 620, 26), (int)s.opt_gameMode, gameModes, 6);
				s.opt_defenseTowerPlacement = GUI.SelectionGrid(new Rect(x, 256, 300, 26), s.opt_defenseTowerPlacement, defencePlacementOptions, 2);
			}
			else {
				// Skirmish and mayhem show different labels but write the same opt_versus setting.
				s.opt_versus = (Versus)GUI.SelectionGrid(new Rect(x, 226, 300, 26), (int)s.opt_versus, mode == PlayModes.Skirmish ? versus : versusMayhem, 2);
				if (mode == PlayModes.Skirmish) {
					s.opt_numSkirmishWaves = GUI.SelectionGrid(new Rect(x + 320, 226, 300, 26), s.opt_numSkirmishWaves, _NetworkManager.inst.numWaves, 5);
					s.opt_skirmishTowerPlacement = GUI.SelectionGrid(new Rect(x, 256, 300, 26), s.opt_skirmishTowerPlacement, skirmishPlacementOptions, 2);
				}
				else {
					s.opt_numMayhemWaves = GUI.SelectionGrid(new Rect(x + 320, 226, 300, 26), s.opt_numMayhemWaves, _NetworkManager.inst.numWaves, 5);
					s.opt_teams = GUI.SelectionGrid(new Rect(x, 256, 300, 26), s.opt_teams ? 1 : 0, teams, 2) == 1;
					// PlayersGrid clamps the stored index to whichever count list is passed, so
					// switching teams on or off never indexes past its end.
					PlayersGrid(x + 320, 256, s.opt_teams ? numPlayersTeams : numPlayers);
				}
			}
			// In mayhem the row at 256 holds teams and player count, so difficulty moves down to
			// 286.
			s.opt_difficulty = (Difficulty)GUI.SelectionGrid(new Rect(x + 320, mode == PlayModes.Mayhem ? 286 : 256, 300, 26), (int)s.opt_difficulty, _NetworkManager.inst.diffs, 3);

			// PLAY is disabled while the mode has no level name; GUI.enabled is reset right after
			// so the buttons below stay active.
			GUI.enabled = LevelOf(mode).Length > 0;
			if (GUI.Button(new Rect(x, 320, 620, 36), "PLAY"))
				Page(State.GameSelection);
			GUI.enabled = true;

			for (int i = 0; i < menuPages.Length; i++) {
				// Buttons are 120 wide on a 124 step, five per row with rows 32 apart: button 7
				// lands in column 2 of row 1.
				if (GUI.Button(new Rect(x + i % 5 * 124, 364 + i / 5 * 32, 120, 28), menuPages[i])) {
					if (menuStates[i] == State.News)
						StartCoroutine(GrabLatestNews());
					// Opening any page from here resets the three leaderboard pages and the
					// defense score mode to 0.
					defenseScorePage = skirmishScorePage = mayhemScorePage = gameMode = 0;
					Page(menuStates[i] == State.Scores ? scoreStates[(int)mode] : menuStates[i]);
				}
			}
			break;

		case State.GameSelection:

			string level = LevelOf(s.opt_playMode);
			GUI.Box(new Rect(x, 10, 620, 200), string.Empty);
			GUI.Label(new Rect(x + 15, 20, 590, 30), string.Format("{0} - {1}", level.ToUpper(), playMode[(int)s.opt_playMode]), "UI_LEFT_10");
			// Five lines in all. With first at 2, rows start at SCORE AGAINST, so skirmish and
			// mayhem show three lines.
			string[] lines = new string[] {"LAST SCORE: " + lastScore, "BEST SCORE: " + bestScore, "SCORE AGAINST: " + againstScore, "AVERAGE RATING: " + aRating, "YOUR RATING: " + uRating};
			int first = s.opt_playMode == PlayModes.Defense ? 0 : 2;	// only Defense keeps a local last and best score
			for (int i = first; i < lines.Length; i++)
				GUI.Label(new Rect(x + 15, 56 + (i - first) * 26, 400, 24), lines[i], "UI_Left_8");
			// A null icon draws nothing.
			Texture2D medal = ScoreManager.GetIcon(level, s.opt_gameMode);
			if (medal != null)
				GUI.DrawTexture(new Rect(x + 500, 60, 96, 96), medal);
			if (GUI.Button(new Rect(x, 220, 620, 36), "PLAY"))
				LoadLevel(level);
			Back();
			break;

		case State.GameSetup:

			GUI.Label(new Rect(x, 20, 620, 30), string.Format("{0} - {1}", LevelOf(s.opt_playMode).ToUpper(), playMode[(int)s.opt_playMode]), "UI_LEFT_10");
			GUI.Label(new Rect(x, 50, 620, 30), _NetworkManager.inst.networkMessage, "UI_Left_8");
			// Human play shows a password and, in mayhem, a player count. Any other versus choice
			// gets a single PLAY that creates the game.
			if (s.opt_versus == Versus.Human) {
				GUI.Label(new Rect(x, 90, 150, 28), "PASSWORD", "UI_LEFT_10");
				// Upper case and 12 characters, the same as the ladders' entry fields, so the
				// typed text matches on both sides.
				GameManager.networkPassword = GUI.TextField(new Rect(x + 160, 90, 200, 28), GameManager.networkPassword.ToUpper(), 12);
				if (s.opt_playMode == PlayModes.Mayhem)
					PlayersGrid(x, 124, s.opt_teams ? numPlayersTeamsIOS : numPlayersIOS);
				if (GUI.Button(new Rect(x, 170, 300, 36), networkOptions[0]))
					_NetworkManager.inst.CreateNewGame();
				if (GUI.Button(new Rect(x + 320, 170, 300, 36), networkOptions[1]))
					StartCoroutine(JoiningNetwork());
			}
			else if (GUI.Button(new Rect(x, 170, 620, 36), "PLAY"))
				_NetworkManager.inst.CreateNewGame();
			Back();
			break;

		case State.PreLobby:

			GUI.color = flashColor;
			GUI.Label(new Rect(x, sHeight / 2 - 30, 620, 30), _NetworkManager.inst.networkMessage, "UI_Center_10");
			GUI.color = Color.white;
			// CANCEL raises GameManager.networkCancel and returns to the main page.
			if (GUI.Button(new Rect(x + 250, sHeight / 2 + 10, 120, 30), "CANCEL")) {
				GameManager.networkCancel = true;
				Page(State.Menu);
			}
			break;

		case State.LobbySkirmish:
		case State.LobbyMayhem:

			Room room = PhotonNetwork.room;
			bool mayhem = GameManager.GameState == State.LobbyMayhem;
			// The level name is the first comma field of the room name. With no room it is empty,
			// and START stays disabled below.
			string roomLevel = room != null ? room.name.Split(',')[0] : string.Empty;
			if (room != null)
				GUI.Label(new Rect(x, 10, 620, 24), string.Format("{0} - {1}   {2}/{3} PLAYERS", roomLevel.ToUpper(), playMode[(int)s.opt_playMode], room.playerCount, room.maxPlayers), "UI_LEFT_10");
			y = 40;
			foreach (KeyValuePair<int, ConnectionDetails> p in GameManager.preConnectionList) {
				GUI.Label(new Rect(x, y, 620, 28), string.Empty, "black");
				if (p.Value.pFlag != null)
					GUI.DrawTexture(new Rect(x + 4, y, 28, 28), p.Value.pFlag);
				GUI.Label(new Rect(x + 40, y + 6, 300, 20), p.Value.pName.ToUpper(), "UI_Left_8");
				if (s.opt_teams) {
					GUI.Label(new Rect(x + 340, y + 6, 100, 20), p.Value.pTeam == 0 ? "TEAM A" : "TEAM B", "UI_Left_8");
					// Only the local player's own row has SWITCH TEAM, and 1 - pTeam swaps 0 and
					// 1. AllBuffered makes Photon replay the change to players who join later.
					if (p.Value.pNetworkPlayerID == PhotonNetwork.player && GUI.Button(new Rect(x + 480, y, 140, 28), "SWITCH TEAM"))
						_NetworkManager.inst.photonView.RPC("ChangeTeam", PhotonTargets.AllBuffered, p.Key, 1 - p.Value.pTeam);
				}
				y += 32;
			}
			if (unevenTeams)
				GUI.Label(new Rect(x, 232, 620, 20), "TEAMS ARE UNEVEN", "UI_Center_8_Mid");

			List<ChatItem> chat = _NetworkManager.inst.chatList;
			// Shows the last six chat lines: with 10 items, i runs 4..9 and draws at rows 0..5.
			for (int i = Mathf.Max(0, chat.Count - 6); i < chat.Count; i++) {
				GUI.color = chat[i].color;
				GUI.Label(new Rect(x, 256 + (i - Mathf.Max(0, chat.Count - 6)) * 20, 620, 20), string.Format("{0}: {1}", chat[i].name, chat[i].message).ToUpper(), "UI_Left_8");
			}
			GUI.color = Color.white;
			chatText = GUI.TextField(new Rect(x, 380, 460, 28), chatText, 60);
			// Empty text sends nothing. A message goes to every player upper-cased, with the
			// sender's colour index.
			if (GUI.Button(new Rect(x + 470, 380, 150, 28), "SEND") && chatText.Length > 0) {
				_NetworkManager.inst.photonView.RPC("AddChatItem", PhotonTargets.All, PhotonNetwork.player, s.opt_playername, chatText.ToUpper(), s.opt_colorMan1);
				chatText = string.Empty;
			}

			if (PhotonNetwork.isMasterClient) {
				if (mayhem) {
					// Only a change of the toggle sends ChangeAI, buffered for later joiners; this
					// code does not write opt_networkFillAI itself.
					bool fill = GUI.Toggle(new Rect(x, sHeight - 40, 200, 30), s.opt_networkFillAI, "FILL WITH BOTS");
					if (fill != s.opt_networkFillAI)
						_NetworkManager.inst.photonView.RPC("ChangeAI", PhotonTargets.AllBuffered, fill);
				}
				// START needs a room and, in mayhem, teams that Update has judged even.
				GUI.enabled = room != null && !(mayhem && unevenTeams);
				if (GUI.Button(new Rect(x + 210, sHeight - 40, 150, 30), "START"))
					_NetworkManager.inst.LoadNetworkLevel(roomLevel, false);
				GUI.enabled = true;
			}
			else
				GUI.Label(new Rect(x, sHeight - 40, 480, 30), "WAITING FOR THE HOST TO START", "UI_Center_8_Mid");
			Back();
			break;

		case State.FindGame:

			if (!PhotonNetwork.connected)
				GUI.Label(new Rect(x, sHeight / 2 - 15, 620, 30), "CONNECTING TO MULTI-PLAYER SERVER", "UI_Center_10");
			else {
				// Tab 0 draws the skirmish ladder and any other tab the mayhem one; Update sees
				// the change and calls SwitchRooms.
				roomList = GUI.SelectionGrid(new Rect(x, 10, 620, 28), roomList, rooms, 2);
				if (roomList == 0)
					DoSkirmishLadder();
				else
					DoMayhemLadder();
			}
			GUI.Label(new Rect(x, sHeight - 70, 620, 24), GameManager.joiningPrivateRoomFailed ? "COULD NOT JOIN THAT GAME" : _NetworkManager.inst.networkMessage, "UI_Center_8_Mid");
			// OnGUI runs several times a frame, so the timer only counts down on Repaint, once a
			// frame. The failure note clears once the timer drops below 0.
			if (Event.current.type == EventType.Repaint && (GameManager.joiningPrivateRoomFailedTimer -= Time.deltaTime) < 0)
				GameManager.joiningPrivateRoomFailed = false;
			Back();
			break;

		case State.NetworkGameDead:

			GUI.Label(new Rect(x, sHeight / 2 - 15, 620, 30), networkDisconnectMessage, "UI_Center_10");
			Back();
			break;

		case State.Scores:
		case State.SkirmishFame:
		case State.MayhemFame:

			// The mode is the page state's position in scoreStates, so a tab pick changes the page
			// rather than a field.
			PlayModes sm = (PlayModes)Array.IndexOf(scoreStates, GameManager.GameState);
			int tab = GUI.SelectionGrid(new Rect(x, 10, 620, 28), (int)sm, playMode, 3);
			if (tab != (int)sm)
				Page(scoreStates[tab]);
			// Picking another level reloads page 0 of its leaderboard.
			if (LevelGrid(x, 44, sm))
				LoadScores(sm, 0);

			// Each mode keeps its own score mode: gameMode for defense, skirmishScoreMode and
			// mayhemScoreMode for the others. A change reloads page 0.
			string[] modes = sm == PlayModes.Defense ? gameModes : sm == PlayModes.Skirmish ? versusModes : mayhemModes;
			int modeNow = sm == PlayModes.Defense ? gameMode : sm == PlayModes.Skirmish ? skirmishScoreMode : mayhemScoreMode;
			int modePick = GUI.SelectionGrid(new Rect(x, 204, 620, 24), modeNow, modes, modes.Length);
			if (modePick != modeNow) {
				if (sm == PlayModes.Defense) gameMode = modePick;
				else if (sm == PlayModes.Skirmish) skirmishScoreMode = modePick;
				else mayhemScoreMode = modePick;
				LoadScores(sm, 0);
			}

			bool show = sm == PlayModes.Defense ? showDefenseScores : sm == PlayModes.Skirmish ? showSkirmishScores : showMayhemScores;
			// Index 0 is LEADERBOARD and 1 is STATS; the result is stored back in the mode's own
			// flag.
			show = GUI.SelectionGrid(new Rect(x, 232, 300, 24), show ? 0 : 1, scoreViews, 2) == 0;
			if (sm == PlayModes.Defense) showDefenseScores = show;
			else if (sm == PlayModes.Skirmish) showSkirmishScores = show;
			else showMayhemScores = show;

			string lv = LevelOf(sm).ToUpper();
			// Only defense shows local last and best scores, looked up with the leaderboard's
			// mode. Rank -1 shows as a dash.
			GameModes localMode = sm == PlayModes.Defense ? (GameModes)gameMode : s.opt_gameMode;
			int rank = sm == PlayModes.Defense ? ScoreManager.defenseRank : sm == PlayModes.Skirmish ? ScoreManager.skirmishRank : ScoreManager.mayhemRank;
			GUI.Label(new Rect(x + 320, 232, 300, 24), string.Format(sm == PlayModes.Defense ? "YOUR LAST {0}  BEST {1}  RANK {2}" : "RANK {2}", ScoreManager.GetLastScore(lv, localMode), ScoreManager.GetBestScore(lv, localMode), rank > -1 ? rank.ToString() : "-"), "UI_Left_8");

			if (show) {
				// Rows are drawn only once the mode's ready flag is set.
				if (!(sm == PlayModes.Defense ? ScoreManager.scoresReady : sm == PlayModes.Skirmish ? ScoreManager.skirmishScoresReady : ScoreManager.mayhemScoresReady))
					GUI.Label(new Rect(x, 262, 620, 20), "LOADING SCORES...", "UI_Center_8_Mid");
				else if (sm == PlayModes.Defense)
					for (int i = 0; i < ScoreManager.scores.Count; i++)
						ScoreRow(x, i, ScoreManager.scores[i].offset, ScoreManager.scores[i].name, ScoreManager.scores[i].score, ScoreManager.scores[i].own, ScoreManager.scores[i].flag);
				else if (sm == PlayModes.Skirmish)
					for (int i = 0; i < ScoreManager.skirmishScores.Count; i++)
						ScoreRow(x, i, ScoreManager.skirmishScores[i].offset, ScoreManager.skirmishScores[i].name, ScoreManager.skirmishScores[i].score, ScoreManager.skirmishScores[i].own, ScoreManager.skirmishScores[i].flag);
				else
					for (int i = 0; i < ScoreManager.mayhemScores.Count; i++)
						ScoreRow(x, i, ScoreManager.mayhemScores[i].offset, ScoreManager.mayhemScores[i].name, ScoreManager.mayhemScores[i].score, ScoreManager.mayhemScores[i].own, ScoreManager.mayhemScores[i].flag);

				int page = sm == PlayModes.Defense ? defenseScorePage : sm == PlayModes.Skirmish ? skirmishScorePage : mayhemScorePage;
				// pageUp enables PREVIOUS and pageDown enables NEXT. A new page is fetched through
				// LoadScores, which also stores it.
				int pageNew = Pager(page, ScoreManager.pageUp, ScoreManager.pageDown);
				if (pageNew != page)
					LoadScores(sm, pageNew);
			}
			else {
				string stats = string.Empty;
				// lv is upper case, so stats match the level name ignoring case.
				if (sm == PlayModes.Defense)
					foreach (DefenseStat t in ScoreManager.defenseStats)
						if (string.Equals(t.level_name, lv, StringComparison.OrdinalIgnoreCase))
							stats += string.Format("GAMES {0}   BEST {1}   WORST {2}   AVERAGE {3}   TOTAL {4}\nBRONZE {5}   SILVER {6}   GOLD {7}   PLATINUM {8}\n", t.games, t.b_score, t.w_score, t.a_score, t.t_score, t.bronze, t.silver, t.gold, t.platinum);
				if (sm == PlayModes.Skirmish)
					for (int k = 0; k < 2; k++)
						foreach (SkirmishStat t in k == 0 ? ScoreManager.skirmishHuman : ScoreManager.skirmishAI)
							if (string.Equals(t.level_name, lv, StringComparison.OrdinalIgnoreCase))
								stats += string.Format("{0}: GAMES {1}   WINS {2}   LOSSES {3}   DRAWS {4}   WON {5}%   BEST {6}\n", versusModes[2 - k], t.games, t.wins, t.losses, t.draws, t.perc, t.b_score);
				if (sm == PlayModes.Mayhem)
					for (int k = 0; k < 2; k++)
						foreach (MayhemStat t in k == 0 ? ScoreManager.mayhemStatsIndividual : ScoreManager.mayhemStatsTeams)
							if (string.Equals(t.level_name, lv, StringComparison.OrdinalIgnoreCase))
								stats += string.Format("{0}: GAMES {1}   WINS {2}   LOSSES {3}   DRAWS {4}   BEST {5}\n", mayhemModes[1 + k], t.games, t.wins, t.losses, t.draws, t.b_score);
				GUI.Label(new Rect(x, 262, 620, 160), stats.Length > 0 ? stats : "NO STATS FOR THIS LEVEL YET", "UI_Left_8");
			}
			Back();
			break;

		case State.News:

			// Opening the page stores latestNewsID as the last news seen.
			GameManager.lastNews = latestNewsID;
			GUI.Label(new Rect(x, 10, 620, 28), latestNews.Count > 0 ? "LATEST NEWS" : "LOADING NEWS...", "UI_LEFT_10");
			// At most four items, 96 apart.
			for (int i = 0; i < Mathf.Min(latestNews.Count, 4); i++) {
				GUI.Box(new Rect(x, 44 + i * 96, 620, 90), string.Empty);
				GUI.Label(new Rect(x + 10, 48 + i * 96, 600, 20), string.Format("{0}   {1}", latestNews[i].date, latestNews[i].title).ToUpper(), "UI_LEFT_10");
				GUI.Label(new Rect(x + 10, 70 + i * 96, 600, 60), latestNews[i].text, "UI_Left_8");
			}
			Back();
			break;

		case State.Achievements:

			// Earned achievements are the non-empty comma fields of the Achievements preference; a
			// missing key gives none.
			string[] earned = PlayerPrefs.GetString("Achievements", string.Empty).Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
			GUI.Label(new Rect(x, 10, 620, 28), string.Format("{0} ACHIEVEMENTS EARNED", achievementCount), "UI_LEFT_10");
			// Eight per page: page 1 shows entries 8..15 at rows i % 8.
			for (int i = achievementPage * 8; i < Mathf.Min(earned.Length, achievementPage * 8 + 8); i++) {
				y = 44 + i % 8 * 44;
				GUI.Label(new Rect(x, y, 620, 40), string.Empty, "black");
				GUI.Label(new Rect(x + 10, y + 4, 600, 18), AchievementManager.GetName(earned[i]), "UI_Left_10");
				GUI.Label(new Rect(x + 10, y + 22, 600, 16), AchievementManager.GetDesc(earned[i]), "UI_Left_8");
			}
			// NEXT appears only while entries remain past this page: with 17 entries, page 1 has
			// NEXT because 17 > 16.
			achievementPage = Pager(achievementPage, achievementPage > 0, earned.Length > achievementPage * 8 + 8);
			Back();
			break;

		case State.Customise:

			string[] colours = Array.ConvertAll(_NetworkManager.inst.unitColorNames, c => c.ToUpper());
			GUI.Label(new Rect(x, 10, 620, 24), "YOUR UNITS", "UI_LEFT_10");
			s.opt_colorMan1 = GUI.SelectionGrid(new Rect(x, 36, 620, 48), s.opt_colorMan1, colours, 5);
			s.opt_textureMan1 = GUI.SelectionGrid(new Rect(x, 88, 620, 48), s.opt_textureMan1, _NetworkManager.inst.visualStyles, 4);
			GUI.Label(new Rect(x, 150, 620, 24), "OPPONENT UNITS", "UI_LEFT_10");
			s.opt_colorMan2 = GUI.SelectionGrid(new Rect(x, 176, 620, 48), s.opt_colorMan2, colours, 5);
			s.opt_textureMan2 = GUI.SelectionGrid(new Rect(x, 228, 620, 48), s.opt_textureMan2, _NetworkManager.inst.visualStyles, 4);
			// Any pick here reapplies the preview cubemen materials through UpdateMen.
			if (GUI.changed)
				UpdateMen();
			Back();
			break;

		case State.Ranks:

			NameField(x, 10);
			string[] profile = new string[] {
				"COUNTRY: " + s.playerCountryCode,
				"SKIRMISH RANK: " + GameManager.skirmishRank,
				"DISCONNECTS: " + GameManager.disconnectTimes,
				"ENEMIES KILLED: " + s.stat_kills,
				"CUBES EARNED: " + s.stat_earned,
				"UNITS BOUGHT: " + s.stat_bought,
				string.Format("MULTIPLIERS 5x: {0}   10x: {1}", s.stat_multiplier5, s.stat_multiplier10),
				string.Format("BONUSES DESTROY: {0}   HEAL: {1}   FREEZE: {2}", s.stat_bonus_destroy, s.stat_bonus_heal, s.stat_bonus_freeze),
				"PLATINUM MEDALS: " + ScoreManager.GetPlatinumMedalCount(),
				"ACHIEVEMENTS: " + AchievementManager.CountAll()
			};
			for (int i = 0; i < profile.Length; i++)
				GUI.Label(new Rect(x, 50 + i * 26, 620, 24), profile[i], "UI_LEFT_10");
			// While forceEnterName is set, BACK stays disabled until CheckName accepts the name.
			GUI.enabled = !forceEnterName || GameManager.CheckName();
			Back();
			GUI.enabled = true;
			break;

		case State.Options:

			NameField(x, 10);
			// y is the bottom of the resolution grid, 26 per row of four. For example, 10
			// resolutions give 3 rows and y = 128.
			y = 50 + (supportedResolutionsStrings.Length + 3) / 4 * 26;
			int res = GUI.SelectionGrid(new Rect(x, 44, 620, y - 50), s.opt_resolution, supportedResolutionsStrings, 4);
			if (res != s.opt_resolution) {
				s.opt_resolution = res;
				// supportedResolutions and supportedResolutionsStrings share their indices.
				s.opt_resolutionWidth = supportedResolutions[res].width;
				s.opt_resolutionHeight = supportedResolutions[res].height;
				Screen.SetResolution(s.opt_resolutionWidth, s.opt_resolutionHeight, Screen.fullScreen);
			}
			// A flip starts only on a change of the toggle, and not while one is already running.
			if (GUI.Toggle(new Rect(x, y, 200, 26), Screen.fullScreen, "FULL SCREEN") != Screen.fullScreen && !switchingFS)
				StartCoroutine(FlipFullscreen());
			s.opt_quality = (Quality)GUI.SelectionGrid(new Rect(x + 210, y, 410, 26), (int)s.opt_quality, qualityTypes, 3);
			GUI.Label(new Rect(x, y + 34, 200, 24), "MUSIC VOLUME", "UI_LEFT_10");
			musicVol = GUI.HorizontalSlider(new Rect(x + 210, y + 38, 300, 20), musicVol, 0f, 1f);
			// AdjustVolume runs whenever the slider value differs from the saved volume.
			if (musicVol != s.opt_volumeMusic)
				_MusicManager.inst.AdjustVolume(musicVol);
			GUI.Label(new Rect(x, y + 62, 200, 24), "EFFECTS VOLUME", "UI_LEFT_10");
			s.opt_volumeSFX = GUI.HorizontalSlider(new Rect(x + 210, y + 66, 300, 20), s.opt_volumeSFX, 0f, 1f);
			// Each reset takes two clicks through ResetButton; the bool fields keep the question
			// open between frames.
			if (ResetButton(new Rect(x, y + 120, 200, 30), "RESET SCORES", ref showResetScores))
				ScoreManager.ClearAllScores();
			if (ResetButton(new Rect(x + 210, y + 120, 200, 30), "RESET MEDALS", ref showResetMedals))
				ScoreManager.ClearAllMedals();
			if (ResetButton(new Rect(x + 420, y + 120, 200, 30), "RESET ACHIEVEMENTS", ref showResetAchievements)) {
				// Achievements are cleared by deleting the preference key, then
				// AchievementManager.Setup is called.
				PlayerPrefs.DeleteKey("Achievements");
				AchievementManager.Setup();
			}
			Back();
			break;

		case State.Themes:

			int sort = GUI.SelectionGrid(new Rect(x, 10, 620, 28), s.opt_sortThemeID, themeSortNames, 3);
			if (sort != s.opt_sortThemeID) {
				s.opt_sortThemeID = sort;
				// A new sort reloads the theme gallery from page 0.
				LevelThemes.LoadLevelThemes(LevelThemes.galleryPage = 0);
			}
			for (int i = 0; i < LevelThemes.levelThemeGallery.Count; i++) {
				LevelTheme t = LevelThemes.levelThemeGallery[i];
				// Four per row, 156 apart, with rows 100 down.
				Rect r = new Rect(x + i % 4 * 156, 44 + i / 4 * 100, 152, 96);
				if (t.thumbnail != null)
					GUI.DrawTexture(new Rect(r.x, r.y, r.width, 70), t.thumbnail);
				if (GUI.Button(new Rect(r.x, r.y + 70, r.width, 24), t.name.ToUpper()))
					StartCoroutine(LoadTheme(t.name, t.id));
			}
			// Checks run in this order: a theme is loading, no connection, gallery not ready, then
			// the current theme name.
			GUI.Label(new Rect(x, 350, 620, 24), LevelThemes.loadingTheme ? "LOADING THEME..." : LevelThemes.galleryErrorInternet ? "NO CONNECTION TO THE THEME SERVER" : !LevelThemes.galleryReady ? "LOADING THEMES..." : "CURRENT THEME: " + (s.opt_selectedTheme.Length > 0 ? s.opt_selectedTheme.ToUpper() : "NONE"), "UI_Center_8_Mid");
			if (GUI.Button(new Rect(x + 260, sHeight - 40, 120, 30), "DEFAULT"))
				StartCoroutine(LoadTheme("SEON_RESET", -1));
			// NEXT shows while the page holds 12 or more themes.
			int themePage = Pager(LevelThemes.galleryPage, LevelThemes.galleryPage > 0, LevelThemes.levelThemeGallery.Count >= 12);
			if (themePage != LevelThemes.galleryPage)
				LevelThemes.LoadLevelThemes(LevelThemes.galleryPage = themePage);
			Back();
			break;

		case State.LevelGallery:
		case State.LevelFavourites:
		case State.UserLevelsSearch:

			int userTab = Array.IndexOf(userStates, GameManager.GameState);
			bool favs = GameManager.GameState == State.LevelFavourites;
			bool search = GameManager.GameState == State.UserLevelsSearch;
			int userPick = GUI.SelectionGrid(new Rect(x, 10, 470, 28), userTab, userPages, 3);
			if (userPick != userTab)
				Page(userStates[userPick]);
			if (GUI.Button(new Rect(x + 480, 10, 140, 28), "LEVEL EDITOR"))
				Page(State.LevelEditor);

			if (GameManager.GameState == State.LevelGallery) {
				int ls = GUI.SelectionGrid(new Rect(x, 42, 620, 24), s.opt_sortLevelID, levelSortNames, 5);
				int lt = GUI.SelectionGrid(new Rect(x, 70, 620, 24), s.opt_modeLevelID, playMode, 3);
				if (ls != s.opt_sortLevelID || lt != s.opt_modeLevelID) {
					s.opt_sortLevelID = ls;
					s.opt_modeLevelID = lt;
					UserLevels.LoadGallery(UserLevels.galleryPage = 0);
				}
			}
			else if (search) {
				searchTerm = GUI.TextField(new Rect(x, 42, 300, 28), searchTerm, 20);
				byAuthor = GUI.Toggle(new Rect(x + 310, 42, 150, 28), byAuthor, "BY AUTHOR");
				if (GUI.Button(new Rect(x + 470, 42, 150, 28), "FIND")) {
					UserLevels.galleryPage = 0;
					ReloadSearch();
				}
			}

			UserLevel sel = UserLevels.selectedUserLevel;
			// The detail box takes the place of the grid while showPlayOrRemove is set and a level
			// is selected.
			if (showPlayOrRemove && sel != null) {
				GUI.Box(new Rect(x, 100, 620, 290), string.Empty);
				Texture2D image = sel.feature != null ? sel.feature : sel.thumbnail;
				if (image != null)
					GUI.DrawTexture(new Rect(x + 10, 110, 300, 200), image);
				GUI.Label(new Rect(x + 320, 110, 290, 200), string.Format("{0}\nBY {1}\n{2}\n{3} DOWNLOADS\nRATING {4}", sel.name, sel.author, playMode[sel.type], sel.downloads, sel.rating).ToUpper(), "UI_Left_10");
				if (GUI.Button(new Rect(x + 10, 350, 140, 30), "PLAY")) {
					// PLAY sets the play mode to the level's type, so the selection page shows
					// that mode.
					s.opt_playMode = (PlayModes)sel.type;
					showPlayOrRemove = false;
					GrabSelectedLevel(sel.id, false);
				}
				// EDIT is offered only when own is 1.
				if (sel.own == 1 && GUI.Button(new Rect(x + 160, 350, 140, 30), "EDIT"))
					GrabSelectedLevel(sel.id, true);
				if (GUI.Button(new Rect(x + 310, 350, 160, 30), sel.favourite ? "REMOVE FAVOURITE" : "ADD FAVOURITE")) {
					showPlayOrRemove = false;
					if (sel.favourite)
						UserLevels.RemoveFromFavourite(sel);
					else
						UserLevels.AddToFavourite(sel);
				}
				if (GUI.Button(new Rect(x + 480, 350, 130, 30), "CLOSE")) {
					showPlayOrRemove = false;
					// CLOSE also clears the selection, so LevelOf goes back to the saved level
					// names.
					UserLevels.selectedUserLevel = null;
				}
			}
			else {
				// Favourites list the playlist; the gallery and search both list userLevelGallery.
				IList<UserLevel> list = favs ? UserLevels.userLevelPlaylist : UserLevels.userLevelGallery;
				for (int i = 0; i < list.Count; i++) {
					Rect r = new Rect(x + i % 4 * 156, 100 + i / 4 * 84, 152, 80);
					if (list[i].thumbnail != null)
						GUI.DrawTexture(new Rect(r.x, r.y, r.width, 56), list[i].thumbnail);
					if (GUI.Button(new Rect(r.x, r.y + 56, r.width, 22), list[i].name.ToUpper())) {
						UserLevels.selectedUserLevel = list[i];
						showPlayOrRemove = true;
					}
				}
				GUI.Label(new Rect(x, 354, 620, 24), UserLevels.galleryErrorInternet ? "NO CONNECTION TO THE LEVEL SERVER" : !UserLevels.galleryReady ? "LOADING LEVELS..." : list.Count == 0 ? "NO LEVELS HERE YET" : string.Empty, "UI_Center_8_Mid");
				if (favs && UserLevels.localPlaylist.Count > 0) {
					string[] played = UserLevels.localPlaylist.Take(10).Select(l => l.name.ToUpper()).ToArray();
					GUI.Label(new Rect(x, 374, 100, 22), "PLAYED:", "UI_Left_8");
					// Up to ten played levels. -1 as the selection highlights no button, so any
					// press gives 0 or more.
					int pick = GUI.SelectionGrid(new Rect(x + 100, 374, 520, (played.Length + 4) / 5 * 22), -1, played, 5);
					if (pick > -1) {
						UserLevels.selectedUserLevel = UserLevels.localPlaylist[pick];
						showPlayOrRemove = true;
					}
				}
			}

			if (favs) {
				// The page is stored in UserLevels before reloading; search pages reload through
				// ReloadSearch, which reads galleryPage.
				int p = Pager(UserLevels.playlistPage, UserLevels.playlistPage > 0, UserLevels.userLevelPlaylist.Count >= 12);
				if (p != UserLevels.playlistPage)
					UserLevels.LoadPlaylist(UserLevels.playlistPage = p);
			}
			else {
				int p = Pager(UserLevels.galleryPage, UserLevels.galleryPage > 0, UserLevels.userLevelGallery.Count >= 12);
				if (p != UserLevels.galleryPage) {
					UserLevels.galleryPage = p;
					if (search)
						ReloadSearch();
					else
						UserLevels.LoadGallery(p);
				}
			}
			Back();
			break;
		}

		if (GUI.changed)
			GameManager.SaveSettings();
	}

	/// <summary>
	/// Opens a page with the door animation.
	/// </summary>
	void Page(State state) {
		StartCoroutine(ChangePage(state));
	}

	/// <summary>
	/// BACK, bottom right of a page: leaves any online session and goes to the main page.
	/// </summary>
	void Back() {
		// The button ends at sWidth / 2 + 310, the right edge of the 620-wide page.
		if (GUI.Button(new Rect(sWidth / 2 + 190, sHeight - 40, 120, 30), "BACK")) {
			if (PhotonNetwork.connected)
				PhotonNetwork.Disconnect();
			SetCubemen(false);
			Page(State.Menu);
		}
	}

	/// <summary>
	/// PREVIOUS and NEXT, bottom left of a page; returns the page to show.
	/// </summary>
	int Pager(int page, bool previous, bool next) {
		// Callers keep the range by passing previous false on the first page.
		if (previous && GUI.Button(new Rect(sWidth / 2 - 310, sHeight - 40, 120, 30), "PREVIOUS"))
			return page - 1;
		if (next && GUI.Button(new Rect(sWidth / 2 - 180, sHeight - 40, 120, 30), "NEXT"))
			return page + 1;
		return page;
	}

	/// <summary>
	/// The selected level of a play mode, or the selected user level.
	/// </summary>
	string LevelOf(PlayModes mode) {
		// A selected user level takes the place of every mode's saved level.
		if (UserLevels.selectedUserLevel != null)
			return UserLevels.selectedUserLevel.name;
		return mode == PlayModes.Defense ? GameManager.settings.opt_levelname : mode == PlayModes.Skirmish ? GameManager.settings.opt_levelnameMP : GameManager.settings.opt_levelnameMH;
	}

	/// <summary>
	/// The level buttons of a play mode, five a row; a pick becomes that mode's level and is shown
	/// spinning. True when the level changed.
	/// </summary>
	bool LevelGrid(int x, int y, PlayModes mode) {
		List<string> names = mode == PlayModes.Defense ? levelNamesDefense : mode == PlayModes.Skirmish ? levelNamesSkirmish : levelNamesMayhem;
		int old = names.IndexOf(LevelOf(mode));
		// Rows of five, 22 high: 12 names give (12 + 4) / 5 = 3 rows. When the current level is
		// not listed, old is -1, no button is highlighted and any pick counts as a change.
		int pick = GUI.SelectionGrid(new Rect(x, y, 620, (names.Count + 4) / 5 * 22), old, names.ToArray(), 5);
		if (pick == old)
			return false;
		if (mode == PlayModes.Defense) {
			GameManager.settings.opt_levelname = names[pick];
			// Both the name and its list index are stored for the mode.
			GameManager.settings.opt_levelNumber = pick;
		}
		else if (mode == PlayModes.Skirmish) {
			GameManager.settings.opt_levelnameMP = names[pick];
			GameManager.settings.opt_levelNumberMP = pick;
		}
		else {
			GameManager.settings.opt_levelnameMH = names[pick];
			GameManager.settings.opt_levelNumberMH = pick;
		}
		levelShow.LoadLevel(names[pick]);
		return true;
	}

	/// <summary>
	/// Mayhem player count buttons; the index is kept in numNetworkPlayers (Update clamps it on the
	/// host page), the count in the settings.
	/// </summary>
	void PlayersGrid(int x, int y, string[] counts) {
		// The index is clamped to the list drawn before use, and the chosen label is parsed as the
		// count, so every label must be a whole number.
		numNetworkPlayers = GUI.SelectionGrid(new Rect(x, y, 300, 26), Mathf.Clamp(numNetworkPlayers, 0, counts.Length - 1), counts, counts.Length);
		GameManager.settings.opt_numNetworkPlayers = int.Parse(counts[numNetworkPlayers]);
	}

	/// <summary>
	/// The player name field; the label turns red while GameManager.CheckName refuses the name.
	/// </summary>
	void NameField(int x, int y) {
		GameManager.settings.opt_playername = GUI.TextField(new Rect(x + 210, y, 240, 28), GameManager.settings.opt_playername.ToUpper(), 12);
		GUI.color = GameManager.CheckName() ? Color.white : Color.red;
		GUI.Label(new Rect(x, y, 200, 28), "YOUR NAME", "UI_LEFT_10");
		GUI.color = Color.white;
	}

	/// <summary>
	/// A reset button that asks YES or NO first; true when the player said YES.
	/// </summary>
	bool ResetButton(Rect r, string text, ref bool ask) {
		// The first press only sets ask. From then on the same rect shows the question, with
		// noYes[1] on the left confirming and noYes[0] on the right cancelling.
		if (!ask) {
			ask = GUI.Button(r, text);
			return false;
		}
		GUI.Label(new Rect(r.x, r.y - 22, r.width, 20), text + "?", "UI_Center_8_Mid");
		if (GUI.Button(new Rect(r.x, r.y, r.width / 2 - 2, r.height), noYes[1])) {
			ask = false;
			return true;
		}
		if (GUI.Button(new Rect(r.x + r.width / 2 + 2, r.y, r.width / 2 - 2, r.height), noYes[0]))
			ask = false;
		return false;
	}

	/// <summary>
	/// Asks the server for a leaderboard page of a play mode's selected level.
	/// </summary>
	void LoadScores(PlayModes mode, int page) {
		// The level name is upper-cased for the request, and the page is stored in the mode's page
		// field as the request is made.
		string id = LevelOf(mode).ToUpper();
		if (mode == PlayModes.Defense)
			ScoreManager.LoadInternetScores(id, gameMode, defenseScorePage = page);
		else if (mode == PlayModes.Skirmish)
			ScoreManager.LoadInternetSkirmishScores(id, skirmishScorePage = page, skirmishScoreMode);
		else
			ScoreManager.LoadInternetMayhemScores(id, mayhemScorePage = page, mayhemScoreMode);
	}

	/// <summary>
	/// One leaderboard row: three columns of ten, the player's own rows on red, the country flag before the name.
	/// </summary>
	void ScoreRow(int x, int i, int offset, string name, int score, bool own, Texture2D flag) {
		// Ten rows per column, 16 high, with columns 208 apart: i = 13 lands in column 1, row 3.
		// The number shown is offset + i + 1.
		Rect r = new Rect(x + i / 10 * 208, 262 + i % 10 * 16, 204, 16);
		if (own)
			GUI.Label(r, string.Empty, "red");
		GUI.DrawTexture(new Rect(r.x, r.y, 16, 16), flag);
		GUI.Label(new Rect(r.x + 20, r.y, r.width - 20, r.height), string.Format("{0}. {1}", offset + i + 1, name.ToUpper()), "UI_Left_8");
		GUI.Label(r, score.ToString(), "UI_Right_8");
	}
}
