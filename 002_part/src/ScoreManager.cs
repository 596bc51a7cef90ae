/*
 * Holds per-level, per-mode scores and medals on the device, and sends and fetches online
 * leaderboards for the Defense, Skirmish and Mayhem modes. All state lives in static fields. Local
 * records live in localScores: Load rebuilds them from an encrypted PlayerPrefs string, and every
 * score, medal or clear call rewrites that string through Save. Each online call resets a
 * ready/error flag pair, posts a WWWForm through CoroutineHandler.DataConnection and hands a
 * completion callback. That callback parses the reply into the matching static list and sets the
 * flags back, so readers should wait for the ready flag before using a list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Score manager. Responsible for holding medals and scores for local version of the game
/// This class can hold High Scores when played offline and High Scores lists when played online
/// </summary>
public class ScoreManager 
{
	/// <summary>
	/// One record per level, each holding arrays indexed by (int)GameModes; levels are matched by
	/// their upper-cased name.
	/// </summary>
	public static List<LocalScore> localScores = new List<LocalScore>();
	/// <summary>
	/// Entries of the most recently loaded Defense leaderboard page, cleared at the start of each
	/// request.
	/// </summary>
	public static List<Score> scores = new List<Score>();
	
	/// <summary>
	/// The stats lists are replaced with fresh empty lists before each request and with
	/// deserialized lists when the reply carries data.
	/// </summary>
	public static IList<DefenseStat> defenseStats = new List<DefenseStat>();
	public static IList<MayhemStat> mayhemStatsIndividual = new List<MayhemStat>();
	public static IList<MayhemStat> mayhemStatsTeams = new List<MayhemStat>();
	
	/// <summary>
	/// Each rank holds the player's position from the last page reply, or -1 when the server
	/// reported no rank.
	/// </summary>
	public static List<MayhemScore> mayhemScores = new List<MayhemScore>();
	public static int defenseRank = -1;
	public static int skirmishRank = -1;
	public static int mayhemRank = -1;
	
	/// <summary>
	/// Human-opponent and AI-opponent Skirmish stats, filled from the first and second halves of
	/// the stats reply.
	/// </summary>
	public static IList<SkirmishStat> skirmishHuman = new List<SkirmishStat>();
	public static IList<SkirmishStat> skirmishAI = new List<SkirmishStat>();
	public static string skirmishHumanRank = string.Empty;
	public static string skirmishHumanPerc = string.Empty;
	public static string skirmishAIRank = string.Empty;
	public static string skirmishAIPerc = string.Empty;
	
	public static List<SkirmishScore> skirmishScores = new List<SkirmishScore>();
	
	/// <summary>
	/// Skirmish flags start ready while the Mayhem and Defense flags start not ready, so Skirmish
	/// reads as loaded before any request has run.
	/// </summary>
	public static bool skirmishStatsReady = true;
	public static bool skirmishScoresReady = true;
	public static bool skirmishStatsErrorInternet = false;
	
	/// <summary>
	/// Each Ready flag is false while its request is in flight and after a failed stats request;
	/// the ErrorInternet flags are true only after a failed or malformed reply.
	/// </summary>
	public static bool mayhemScoresReady = false;
	public static bool mayhemStatsReady = false;
	public static bool mayhemErrorInternet = false;
	
	public static bool defenseStatsReady = false;
	public static bool defenseErrorInternet = false;
	
	/// <summary>
	/// Outcome of the last score post, set by SaveComplete; read together through InternetSaveOK.
	/// </summary>
	public static bool scoresSavedInternet = false;
	public static bool scoresErrorInternet = false;
	
	/// <summary>
	/// pageUp and pageDown are shared by all three leaderboard loaders, so they describe whichever
	/// page reply arrived last.
	/// </summary>
	public static bool scoresReady = true;
	public static bool pageDown = false;
	public static bool pageUp = false;
	
	#region Medal icons
	/// <summary>
	/// Indexed by medal value 0 to 4; GetIcon and GetIconByNum read it, so LoadMedals must run
	/// before them.
	/// </summary>
	private static Texture2D[] medalIcons;
	
	/// <summary>
	/// Loads the five medal textures from Resources by fixed path; a missing asset leaves a null
	/// slot.
	/// </summary>
	public static void LoadMedals()
	{
		medalIcons = new Texture2D[5];
		medalIcons[0] = (Texture2D)Resources.Load("Medals/Medal_0", typeof(Texture2D));
		medalIcons[1] = (Texture2D)Resources.Load("Medals/Medal_1", typeof(Texture2D));
		medalIcons[2] = (Texture2D)Resources.Load("Medals/Medal_2", typeof(Texture2D));
		medalIcons[3] = (Texture2D)Resources.Load("Medals/Medal_3", typeof(Texture2D));
		medalIcons[4] = (Texture2D)Resources.Load("Medals/Medal_4", typeof(Texture2D));
	}
	#endregion
	
	#region Clear
	/// <summary>
	/// Clears all scores
	/// </summary>
	public static void ClearAll()
	{
		// Zeroes last score, best score and medal for every mode of every level, then persists;
		// againstScore is left as it is.
		foreach(LocalScore score in localScores)
		{
			for(int i=0; i < score.lastScore.Length; i++)
			{
				score.lastScore[i] = 0;
				score.bestScore[i] = 0;
				score.medals[i] = 0;
			}
		}
		
		Save();
	}
	
	/// <summary>
	/// Same as ClearAll but keeps the medals.
	/// </summary>
	public static void ClearAllScores()
	{
		foreach(LocalScore score in localScores)
		{
			for(int i=0; i < score.lastScore.Length; i++)
			{
				score.lastScore[i] = 0;
				score.bestScore[i] = 0;
			}
		}
		
		Save();
	}
	
	/// <summary>
	/// Zeroes only the medals; the loop bound is the lastScore length, which matches medals because
	/// both arrays are created with 10 slots.
	/// </summary>
	public static void ClearAllMedals()
	{
		foreach(LocalScore score in localScores)
		{
			for(int i=0; i < score.lastScore.Length; i++)
			{
				score.medals[i] = 0;
			}
		}
		
		Save();
	}
	#endregion Clear

	/// <summary>
	/// Checks if all Defens levels were played at least once
	/// </summary>
	/// <returns>
	/// True if so
	/// </returns>
	public static bool CheckAllDefenseLevelsPlayed()
	{
		// An empty list returns false, so nothing counts as played before any record exists.
		if(localScores.Count > 0)
		{
			foreach(LocalScore score in localScores)
			{
				int sum = 0;
				// A level counts as played once any mode holds a nonzero medal, so a level with no
				// medal in any mode makes the whole check false.
				for(int i=0; i < score.medals.Length; i++)
				{
					sum += score.medals[i];
				}
				if(sum == 0)
					return false;
			}
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Gets number of platinum medals in all Defense levels
	/// </summary>
	/// <returns>
	/// Number of Platinum medals
	/// </returns>
	public static int GetPlatinumMedalCount()
	{
		int count = 0;
		// Counts platinum medals across every mode of every level, so one level can add up to its
		// array length.
		foreach(LocalScore score in localScores)
		{
			for(int i=0; i < score.medals.Length; i++)
			{
				if(score.medals[i] == (int)Medals.Platinum)
					count++;
			}
		}
		
		return count;
	}
	#region Loading and saving
	/// <summary>
	/// Loads scores
	/// </summary>
	public static void Load()
	{
		// With no stored key, localScores keeps whatever records it already holds.
		if(!PlayerPrefs.HasKey("LocalScores"))
		{
			D.Log("Skipping scores loading...");
			return;
		}
		
		// The stored string is decrypted by fileIO and must have the layout written by Save.
		string data = fileIO.Decrypt(PlayerPrefs.GetString("LocalScores"));
		// Records are comma-separated and the last piece is the record count appended by Save, so
		// the loop stops one short of the end. For example "A:10:…:A,B:10:…:B,2" splits into three
		// pieces and only A and B are parsed.
		string []lscores = data.Split(","[0]);
		for(int i=0; i<lscores.Length-1; i++)
		{
			string []tempStat = lscores[i].Split(":"[0]);
			
			// Level names are upper-cased before matching, so a record saved as "l1" is found
			// under "L1".
			LocalScore score = localScores.Find(delegate(LocalScore p) { return p.level == tempStat[0].ToUpper() ;});
			bool noMark = true;
			if( score != null) 
			{
				noMark = false;
				int max = System.Convert.ToInt32(tempStat[1]);
			
				// Arrays are always rebuilt at 10 slots and againstScore comes back all zeros,
				// because Save does not store it.
				score.lastScore = new int[10];
				score.bestScore = new int[10];
				score.againstScore = new int[10];
				score.medals = new int[10];
				
				int ind = 0;
				
				// tempStat[1] holds the stored slot count; each slot is a triple of last, best and
				// medal starting at index 2. Slot 1 therefore reads indices 5, 6 and 7.
				for(int j=0; j<max; j++)
				{
					score.lastScore[j] = System.Convert.ToInt32(tempStat[2+ind]);
					score.bestScore[j] = System.Convert.ToInt32(tempStat[3+ind]);
					score.medals[j] = System.Convert.ToInt32(tempStat[4+ind]);
					ind += 3;
				}	
			}

			// An unknown level is created through Add under its upper-cased name and then filled
			// the same way as a known one.
			if(noMark)
			{
				Add(tempStat[0].ToUpper());
				score = localScores.Find(delegate(LocalScore p) { return p.level == tempStat[0].ToUpper() ;});
				if( score != null) 
				{
					int max = System.Convert.ToInt32(tempStat[1]);
			
					score.lastScore = new int[10];
					score.bestScore = new int[10];
					score.againstScore = new int[10];
					score.medals = new int[10];
				
					int ind = 0;
				
					for(int j=0; j<max; j++)
					{
						score.lastScore[j] = System.Convert.ToInt32(tempStat[2+ind]);
						score.bestScore[j] = System.Convert.ToInt32(tempStat[3+ind]);
						score.medals[j] = System.Convert.ToInt32(tempStat[4+ind]);
						ind += 3;
					}	
				}
			}
		}
	}
	
	/// <summary>
	/// Save cores
	/// </summary>
	public static void Save()
	{
		// Builds "level:count:" followed by one "last:best:medal:" triple per mode, closes each
		// record with the level name and a comma, and ends the string with the number of records.
		// Load skips both the closing name and the final count.
		string data = string.Empty;
		int counter = 0;
		foreach(LocalScore score in localScores)
		{
			// The count written here is the lastScore length, and Load uses it to know how many
			// triples to read.
			data += score.level + ":" + score.lastScore.Length + ":";
			
			for(int i=0; i<score.lastScore.Length; i++)
			{
				data += string.Format("{0}:{1}:{2}:", score.lastScore[i], score.bestScore[i], score.medals[i]);
			}
			
			data += score.level + ",";
			counter++;
		}
	
		// The count is appended after the last comma, so it forms its own piece when Load splits
		// on commas.
		data += counter.ToString();
		
		// The whole string is encrypted and written under one key, replacing the previous save;
		// the scrls and scrbs keys are deleted if present.
		PlayerPrefs.SetString("LocalScores", fileIO.Encrypt(data));
		if(PlayerPrefs.HasKey("scrls"))
			PlayerPrefs.DeleteKey("scrls");
		if(PlayerPrefs.HasKey("scrbs"))
			PlayerPrefs.DeleteKey("scrbs");
	}
	#endregion
	
	#region Adding and setting scores
	/// <summary>
	/// Adds the entry for the game level
	/// </summary>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	public static void Add(string id)
	{
		// The lookup upper-cases the argument but the new record stores id exactly as passed, so
		// callers pass upper-cased names to keep later lookups matching.
		LocalScore score = localScores.Find(delegate(LocalScore p) { return p.level == id.ToUpper() ;});
		if( score == null) 
		{
			score = new LocalScore();
			// All four arrays get 10 slots, enough for every GameModes value used as an index
			// here.
			score.level = id;
			score.lastScore = new int[10];
			score.bestScore = new int[10];
			score.againstScore = new int[10];
			score.medals = new int[10];
			
			localScores.Add(score);
			score = null;
		}
		else
		{
			D.Log("ERROR ScoreManager: Record for " + id + " already exists in Add()");
		}
	}
	
	/// <summary>
	/// Saves the score.
	/// </summary>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	/// <param name='score'>
	/// Score.
	/// </param>
	public static void SaveScore(string id, int score, GameModes mode, bool saveInternet, int wave, int medal)
	{
		// Upper-casing here keeps this record in line with Load and Add, which also match on
		// upper-cased names.
		id = id.ToUpper();
		LocalScore ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
		if(ls != null)
		{
			// The last score is always overwritten; the best is raised only when the new score is
			// strictly greater, so a tie keeps the old best.
			ls.lastScore[(int)mode] = score;
			if(score > ls.bestScore[(int)mode])
			{
				ls.bestScore[(int)mode] = score;
			}
			
			// The local save always runs before the optional online post, so the device keeps the
			// score even when the post fails.
			Save();
			if(saveInternet)
				SaveInternetScore(id, score, mode, wave, medal);
		}
		else
		{
			// A first score for an unknown level creates the record and then follows the same
			// update path.
			Add(id);
			ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
			if(ls != null)
			{
				ls.lastScore[(int)mode] = score;
				if(score > ls.bestScore[(int)mode])
				{
					ls.bestScore[(int)mode] = score;
				}
				
				Save();
				if(saveInternet)
					SaveInternetScore(id, score, mode, wave, medal);
			}
		}
	}
	
	/// <summary>
	/// Expects comma-separated "level:modeIndex:value" items. Each sets one againstScore slot,
	/// unknown levels are created first, and nothing is persisted here because Save does not store
	/// againstScore.
	/// </summary>
	public static void AssignScoresAgainst(string scores)
	{
		string []lscores = scores.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
		foreach(string item in lscores)
		{
			string []tempStat = item.Split(":"[0]);
			
			LocalScore score = localScores.Find(delegate(LocalScore p) { return p.level == tempStat[0] ;});
			if( score != null) 
			{
				// A mode index at or past the array length is ignored; for example index 12
				// against the 10 slots changes nothing.
				int ind = System.Convert.ToInt32(tempStat[1]);
			
				if(score.againstScore.Length > ind)
					score.againstScore[ind] = System.Convert.ToInt32(tempStat[2]);
			}
			else
			{
				Add(tempStat[0]);
				score = localScores.Find(delegate(LocalScore p) { return p.level == tempStat[0] ;});
				if( score != null) 
				{
					int ind = System.Convert.ToInt32(tempStat[1]);
			
					if(score.againstScore.Length > ind)
						score.againstScore[ind] = System.Convert.ToInt32(tempStat[2]);
				}
			}
		}
	}
	#endregion
	
	#region Getting scores
	/// <summary>
	/// Determines if player beat the score for specific level in this mode
	/// </summary>
	/// <returns>
	/// True if so
	/// </returns>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	/// <param name='score'>
	/// Score.
	/// </param>
	public static bool DidBeatScore(string id, GameModes mode, int score)
	{
		// Returns true only when a record exists and the score is strictly above the stored best;
		// an unknown level gives false.
		id = id.ToUpper();
		LocalScore ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
		if(ls != null)
		{
			if(score > ls.bestScore[(int)mode])
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Gets last score for game level
	/// </summary>
	/// <returns>
	/// Last score
	/// </returns>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public static int GetLastScore(string id, GameModes mode)
	{
		id = id.ToUpper();
		LocalScore ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
		// An unknown level or an out-of-range mode index gives 0 rather than an error.
		if(ls != null && (int)mode < ls.lastScore.Length)
		{
			return ls.lastScore[(int)mode];
		}

		return 0;
	}
	
	/// <summary>
	/// Gets the best score for level.
	/// </summary>
	/// <returns>
	/// The best score.
	/// </returns>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public static int GetBestScore(string id, GameModes mode)
	{
		id = id.ToUpper();
		LocalScore ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
		if(ls != null && (int)mode < ls.bestScore.Length)
		{
			return ls.bestScore[(int)mode];
		}

		return 0;
	}
	
	/// <summary>
	/// Gets enemy base health for level for this mode
	/// </summary>
	/// <returns>
	/// Enemy base health
	/// </returns>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public static int GetAgainstScore(string id, GameModes mode)
	{
		id = id.ToUpper();
		LocalScore ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
		// Zero stands for both "no record" and "no value received", so callers cannot tell them
		// apart.
		if(ls != null && (int)mode < ls.againstScore.Length)
		{
			return ls.againstScore[(int)mode];
		}
		
		return 0;
	}
	#endregion

	#region Saving online
	/// <summary>
	/// Clears the internet save flags.
	/// </summary>
	public static void ClearInternetSaveFlags()
	{
		// Resets the post outcome so InternetSaveOK reports false until the next SaveComplete.
		scoresSavedInternet = false;
		scoresErrorInternet = false;
	}
	
	/// <summary>
	/// Gets the internet save flags
	/// </summary>
	/// <returns>
	/// Enabled if score saved on internet server without any errors
	/// </returns>
	public static bool InternetSaveOK()
	{
		// True only after a completed post that reported success.
		return scoresSavedInternet && !scoresErrorInternet;
	}
	
	/// <summary>
	/// Saves the internet score for Defense level and it's mode
	/// </summary>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='score'>
	/// Score.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public static void SaveInternetScore(string id, int score, GameModes mode, int wave, int medal)
	{
		// Clears the previous outcome and marks the post in flight; SaveComplete sets all three
		// flags again.
		scoresSavedInternet = false;
		scoresErrorInternet = false;
		
		scoresReady = false;
		WWWForm form = new WWWForm();
		form.AddField("userid", GameManager.personalIdentifier); 
		form.AddField("level_name", id); 
		form.AddField("name", GameManager.settings.opt_playername); 
		form.AddField("country", GameManager.settings.playerCountryCode); 
		form.AddField("score", score);
		form.AddField("gamemode", (int)mode);
		// Waves are sent one-based, so wave index 0 is posted as 1.
		form.AddField("wavenum", (wave+1));
		form.AddField("medal", medal);
		form.AddField("platform", GameManager.platformID);
		form.AddField("version", GameManager.version.ToString());
		
		CoroutineHandler.DataConnection(form, "http://scores.example/scores/post_score.php", SaveComplete);		
	}
	
	/// <summary>
	/// Saves the internet Skirmish score
	/// </summary>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='score'>
	/// Score.
	/// </param>
	/// <param name='wave'>
	/// Wave.
	/// </param>
	public static void SaveInternetSkirmishScore(string id, int score, int scoreagainst, int wave, int livesLeft, int livesStolen)
	{
		scoresSavedInternet = false;
		scoresErrorInternet = false;
		
		scoresReady = false;
		WWWForm form = new WWWForm();
		// In a human-versus Skirmish the master client's device id is connectionList[0], so the
		// two ids are swapped on the other client to keep userid as the local player.
		if(GameManager.settings.opt_playMode == PlayModes.Skirmish && GameManager.settings.opt_versus == Versus.Human && !PhotonNetwork.offlineMode)
		{
			if(PhotonNetwork.isMasterClient)
			{
				form.AddField("userid", GameManager.connectionList[0].pDeviceID);
				form.AddField("oppid", GameManager.connectionList[1].pDeviceID); 
			}
			else
			{
				form.AddField("userid", GameManager.connectionList[1].pDeviceID);
				form.AddField("oppid", GameManager.connectionList[0].pDeviceID); 
			}
			form.AddField("human", 1);
		}
		else
		{
			form.AddField("userid", GameManager.personalIdentifier); 
			// Games against the AI send the local identifier with the literal opponent "AI" and
			// human set to 0.
			form.AddField("oppid", "AI"); 
			form.AddField("human", 0);
		}
		
		form.AddField("lives_left", livesLeft);
		form.AddField("lives_stolen", livesStolen);
		form.AddField("level_name", id); 
		form.AddField("name", GameManager.settings.opt_playername); 
		form.AddField("country", GameManager.settings.playerCountryCode); 
		form.AddField("score", score);
		form.AddField("scoreagainst", scoreagainst);
		form.AddField("wavenum", (wave+1));
		form.AddField("version", GameManager.version.ToString());
		form.AddField("platform", GameManager.platformID);
		
		CoroutineHandler.DataConnection(form, "http://scores.example/scores/post_score_skirmish.php", SaveComplete);		
	}
	
	/// <summary>
	/// Saves the internet Mayhem score
	/// </summary>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='score'>
	/// Score.
	/// </param>
	/// <param name='wave'>
	/// Wave.
	/// </param>
	/// <param name='livesLeft'>
	/// Lives Left.
	/// </param>
	public static void SaveInternetMayhemScore(string id, int score, int wave, int livesLeft, int position, int players)
	{
		D.Log("Saving mayhem score on server");
		scoresSavedInternet = false;
		scoresErrorInternet = false;
		
		scoresReady = false;
		WWWForm form = new WWWForm();
		form.AddField("userid", GameManager.connectionDetails.pDeviceID);
		// Converts lives left into lives lost against a base of 10, so 7 lives left posts 3.
		form.AddField("lives_lost", 10-livesLeft);
		
		form.AddField("level_name", id); 
		form.AddField("name", GameManager.settings.opt_playername); 
		form.AddField("country", GameManager.settings.playerCountryCode); 
		form.AddField("score", score);
		form.AddField("teams", GameManager.settings.opt_teams ? 1 : 0);
		form.AddField("wavenum", (wave+1));
		form.AddField("version", GameManager.version.ToString());
		form.AddField("win", (int)GameManager.connectionDetails.pWinState);
		form.AddField("players", players);
		// Position is posted one-based, so position 0 is sent as 1.
		form.AddField("position", (position+1));
		form.AddField("platform", GameManager.platformID);
		
		CoroutineHandler.DataConnection(form, "http://scores.example/scores/post_score_mayhem.php", SaveComplete);		
	}
	
	/// <summary>
	/// Raised when web request is complete
	/// </summary>
	/// <param name='data'>
	/// Data.
	/// </param>
	/// <param name='success'>
	/// True if Internet connection was established
	/// </param>
	public static void SaveComplete(string data, bool success)
	{
		D.Log("Internet Score Saved: " + success);
		// Shared callback for all three score posts; success is taken as reported by
		// DataConnection and the reply body is not read.
		scoresSavedInternet = success;
		scoresErrorInternet = !success;
		scoresReady = true;
	}
	#endregion
	
	#region Loading online
	/// <summary>
	/// Gets the global Defense online scores
	/// </summary>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	/// <param name='page'>
	/// Page.
	/// </param>
	public static void LoadInternetScores(string id, int mode, int page)
	{
		// The old page is cleared before the request, so the list stays empty until the reply is
		// parsed.
		scoresReady = false;
		scores.Clear();
		
		WWWForm form = new WWWForm();
		form.AddField("userid", GameManager.personalIdentifier); 
		form.AddField("level_name", id); 
		form.AddField("page", page); 
		// The page size of 30 must match the value LoadScoresComplete compares bits[1] to when it
		// decides whether another page follows.
		form.AddField("count", 30); 
		form.AddField("gamemode", mode); 
		form.AddField("version", GameManager.version.ToString());
		
		CoroutineHandler.DataConnection(form, "http://scores.example/scores/v11_scores_defense.php", LoadScoresComplete);
	}
	
	public static void LoadScoresComplete(string data, bool success)
	{
		if(success)
		{
			// The reply is '|'-separated: a header first, then one row per entry. Text after the
			// last '|' is skipped, and a reply with no '|' leaves the list empty but still marks
			// it ready.
			string []all = data.Split("|"[0]);
			if(all.Length > 1)
			{
				string []bits = all[0].Split(":"[0]);
				
				// Header fields read here are level, row count, page index, a multiplier for the
				// offset, rank, and a rank-present flag. A later page exists when the row count
				// equals the requested 30, and an earlier one exists when the page index is above
				// 0.
				pageUp = System.Convert.ToInt32(bits[2]) > 0;
				pageDown = System.Convert.ToInt32(bits[1]) == 30;
				// When the rank-present value is 0 or less, the rank is reset to -1.
				int r = System.Convert.ToInt32(bits[5]);
				if(r > 0)
				{
					defenseRank = System.Convert.ToInt32(bits[4]);
				}
				else
				{
					defenseRank = -1;	
				}
				
				// Rows are parsed from index 1 up to but not including the last piece.
				for(int i=1; i<all.Length-1; i++)
				{
					string []stat = all[i].Split(":"[0]);
					
					
					Score temp = new Score();
					// Offset is page index times the header multiplier; for example page 2 with a
					// multiplier of 30 gives 60, the position before the page's first row.
					temp.offset = System.Convert.ToInt32(bits[2]) * System.Convert.ToInt32(bits[3]);
					temp.name = stat[0];
					temp.score = System.Convert.ToInt32(stat[1]);
					temp.level = bits[0];
					
					// A Defense row is marked as the player's own when its third field equals the
					// local identifier; the Skirmish and Mayhem loaders instead check for "1".
					if(stat[2] == GameManager.personalIdentifier)
						temp.own = true;
					else
						temp.own = false;
					
					string flagLoad = string.Empty;
					// The country code is the fourth field cut at any newline, then loaded from
					// Resources/Flags.
					int ll = stat[3].IndexOf("\n"[0]);
					if(ll > -1)
						flagLoad = stat[3].Substring(0, ll);
					else
						flagLoad = stat[3];
					
					temp.flag = (Texture2D)(Resources.Load("Flags/" + flagLoad, typeof(Texture2D)));
					// An unknown country code falls back to the network manager's empty flag, so
					// flag is never null after this step.
					if(temp.flag == null)
					{
						temp.flag = _NetworkManager.inst.emptyFlag;
					}
						
					scores.Add(temp);
					temp = null;
				}
			}
		}
		
		scoresReady = true;
	}
	
	/// <summary>
	/// Gets the global Skirmish online stats
	/// </summary>
	public static void LoadSkirmishStats()
	{
		// Both lists are replaced before the request, so an empty reply leaves them empty.
		skirmishStatsReady = false;
		skirmishStatsErrorInternet = false;

		skirmishHuman = new List<SkirmishStat>();
		skirmishAI = new List<SkirmishStat>();
		
		WWWForm form = new WWWForm();
		form.AddField("userid", GameManager.personalIdentifier); 
		
		CoroutineHandler.DataConnection(form, "http://scores.example/scores/v11_stats_skirmish.php", LoadSkirmishStatsComplete);	
	}
	
	public static void LoadSkirmishStatsComplete(string data, bool success)
	{
		if(success)
		{
			// A reply without "level_name" is read as "no stats yet": it is ready with no error,
			// and the lists stay empty.
			if(data.Contains("level_name"))
			{
				string []parts = data.Split("|"[0]);
				// Data must be exactly two '|'-separated JSON arrays, human first and AI second;
				// any other count sets the error flag and leaves ready false.
				if(parts.Length == 2)
				{
					if(parts[0].Contains("level_name"))
						skirmishHuman = new JsonReader(parts[0]).Deserialize(typeof(IList<SkirmishStat>)) as IList<SkirmishStat>;
					if(parts[1].Contains("level_name"))
						skirmishAI = new JsonReader(parts[1]).Deserialize(typeof(IList<SkirmishStat>)) as IList<SkirmishStat>;
					
					skirmishStatsReady = true;
					skirmishStatsErrorInternet = false;
				}
				else
				{
					skirmishStatsReady = false;
					skirmishStatsErrorInternet = true;
				}
			}
			else
			{
				// The no-data case counts as a success, unlike a failed connection.
				skirmishStatsReady = true;
				skirmishStatsErrorInternet = false;
			}
		}
		else
		{
			skirmishStatsReady = false;
			skirmishStatsErrorInternet = true;
		}
	}
	
	/// <summary>
	/// Awards the medal.
	/// </summary>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	/// <param name='medal'>
	/// Medal.
	/// </param>
	public static bool AwardMedal(string id, GameModes mode, Medals medal)
	{
		// Keeps the highest medal per level and mode: a lower or equal medal leaves the stored one
		// unchanged, and Save runs only when the medal rises.
		id = id.ToUpper();
		LocalScore ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
		if(ls != null)
		{
			// Medal comparison relies on the Medals enum order, with higher values meaning better
			// medals.
			if(ls.medals[(int)mode] < (int)medal)
			{
				ls.medals[(int)mode] = (int)medal;
				
				Save();
				return true;
			}
			else
				return true;
		}
		else
		{
			// An unknown level is created first; the method returns true whenever a record exists
			// or could be created, whether or not the medal changed.
			Add(id);
			ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
			if(ls != null)
			{
				if(ls.medals[(int)mode] < (int)medal)
				{
					ls.medals[(int)mode] = (int)medal;
					
					Save();
					return true;
				}
				else
					return true;
			}
		}
		
		// Reached only when the record cannot be found after Add.
		return false;
	}
	
	/// <summary>
	/// Gets the medal value.
	/// </summary>
	/// <returns>
	/// The medal value.
	/// </returns>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public static int GetMedal(string id, GameModes mode)
	{
		id = id.ToUpper();
		LocalScore ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
		if(ls != null)
		{
			// An out-of-range mode or unknown level gives 0, the same value as no medal.
			if((int)mode < ls.medals.Length)
			{
				return ls.medals[(int)mode];
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Gets the medal name.
	/// </summary>
	/// <returns>
	/// The medal name.
	/// </returns>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public static Medals GetMedalName(string id, GameModes mode)
	{
		id = id.ToUpper();
		LocalScore ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
		if(ls != null)
		{
			if((int)mode < ls.medals.Length)
			{
				// Casts the stored int straight to Medals; any missing record gives Medals.None.
				return (Medals)ls.medals[(int)mode];
			}
		}
		
		return Medals.None;
	}
	
	/// <summary>
	/// Gets the medal icon.
	/// </summary>
	/// <returns>
	/// The icon.
	/// </returns>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public static Texture2D GetIcon(string id, GameModes mode)
	{
		id = id.ToUpper();
		LocalScore ls = localScores.Find(delegate(LocalScore p) { return p.level == id ;});
		if(ls != null)
		{
			if((int)mode < ls.medals.Length)
			{
				// The stored medal value is used directly as the icon index, so it must stay
				// within 0 to 4 to match LoadMedals.
				return medalIcons[ls.medals[(int)mode]];
			}
		}
		
		return medalIcons[0];
	}
	
	public static Texture2D GetIconByNum(int num)
	{
		// Values of 5 or more fall back to icon 0; the check has no lower bound.
		if(num < 5)
			return medalIcons[num];
		
		return medalIcons[0];
	}
	#endregion
	
	#region Load Defense Statistics
	/// <summary>
	/// Handles the loaded Defense stats.
	/// </summary>
	public static void LoadDefenseStatsComplete(string data, bool success)
	{
		if(success)
		{
			// A reply containing "level_name" is read as a JSON array of DefenseStat by JsonFx,
			// which maps keys onto the field names.
			if(data.Contains("level_name"))
			{
				defenseStats = new JsonReader(data).Deserialize(typeof(IList<DefenseStat>)) as IList<DefenseStat>;
				defenseStatsReady = true;
				defenseErrorInternet = false;
			}
			else
			{
				// A reply with no stats still counts as ready and keeps the empty list set by
				// LoadDefenseStats.
				defenseStatsReady = true;
				defenseErrorInternet = false;	
			}
		}
		else
		{
			// Only a failed connection sets the error flag; ready stays false.
			defenseStatsReady = false;
			defenseErrorInternet = true;
		}
	}
	
	public static void LoadDefenseStats()
	{
		defenseStatsReady = false;
		defenseErrorInternet = false;
		// The list is replaced before the request, so readers never see the previous result mixed
		// with the new one.
		defenseStats = new List<DefenseStat>();
		
		WWWForm form = new WWWForm();
		form.AddField("userid", GameManager.personalIdentifier); 
		
		CoroutineHandler.DataConnection(form, "http://scores.example/scores/v11_stats_defense.php", LoadDefenseStatsComplete);
	}
	#endregion
	
	#region Load Skirmish scores	
	/// <summary>
	/// Gets the online Skirmish scores
	/// </summary>
	/// <param name='id'>
	/// Level ID.
	/// </param>
	/// <param name='page'>
	/// Page.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public static void LoadInternetSkirmishScores(string id, int page, int mode)
	{		
		skirmishScoresReady = false;
		skirmishScores.Clear();
		
		WWWForm form = new WWWForm();
		form.AddField("userid", GameManager.personalIdentifier);
		form.AddField("level_name", id);
		form.AddField("mode", mode);
		form.AddField("page", page);
		// Skirmish and Mayhem pages request 21 rows, and their completion handlers compare the row
		// count to 21 when setting pageDown.
		form.AddField("count", 21);
		form.AddField("version", GameManager.version.ToString());
		
		CoroutineHandler.DataConnection(form, "http://scores.example/scores/v11_scores_skirmish.php", LoadSkirmishScoresComplete);
	}
	
	/// <summary>
	/// Loads the Skirmish scores complete.
	/// </summary>
	/// <param name='data'>
	/// Data.
	/// </param>
	/// <param name='success'>
	/// Success.
	/// </param>
	public static void LoadSkirmishScoresComplete(string data, bool success)
	{
		if(success)
		{
			string []all = data.Split("|"[0]);
			if(all.Length > 1)
			{
				D.Log(all[0]);
				string []bits = all[0].Split(":"[0]);
				
				pageUp = System.Convert.ToInt32(bits[2]) > 0;
				// Same header layout as the Defense reply, with 21 as the full-page size.
				pageDown = System.Convert.ToInt32(bits[1]) == 21;
				int r = System.Convert.ToInt32(bits[5]);
				if(r > 0)
				{
					skirmishRank = System.Convert.ToInt32(bits[4]);
				}
				else
				{
					skirmishRank = -1;	
				}
				
				for(int i=1; i<all.Length-1; i++)
				{
					string []stat = all[i].Split(":"[0]);
					
					
					SkirmishScore temp = new SkirmishScore();
					temp.offset = System.Convert.ToInt32(bits[2]) * System.Convert.ToInt32(bits[3]);
					temp.name = stat[0];
					temp.score = System.Convert.ToInt32(stat[1]);
					temp.level = bits[0];
					
					// Skirmish rows flag the player's own entry with "1" in the third field
					// instead of an identifier.
					if(stat[2] == "1")
						temp.own = true;
					else
						temp.own = false;
					
					string flagLoad = string.Empty;
					int ll = stat[3].IndexOf("\n"[0]);
					if(ll > -1)
						flagLoad = stat[3].Substring(0, ll);
					else
						flagLoad = stat[3];
					
					temp.flag = (Texture2D)(Resources.Load("Flags/" + flagLoad, typeof(Texture2D)));
					if(temp.flag == null)
					{
						temp.flag = _NetworkManager.inst.emptyFlag;
					}
					// The platform icon is always set to the empty flag for Skirmish rows.
					temp.platform = _NetworkManager.inst.emptyFlag;	

					skirmishScores.Add(temp);
					temp = null;
				}
			}
		}
		
		skirmishScoresReady = true;
	}
	#endregion
	
	#region Load Mayhem Statistics
	public static void LoadMayhemStatsComplete(string data, bool success)
	{
		if(success)
		{
			if(data.Contains("level_name"))
			{
				string []parts = data.Split("|"[0]);
				// Expects an individual list, then a teams list, separated by '|'; the same rules
				// as the Skirmish stats handler apply.
				if(parts.Length == 2)
				{
					if(parts[0].Contains("level_name"))
						mayhemStatsIndividual = new JsonReader(parts[0]).Deserialize(typeof(IList<MayhemStat>)) as IList<MayhemStat>;
					if(parts[1].Contains("level_name"))
						mayhemStatsTeams = new JsonReader(parts[1]).Deserialize(typeof(IList<MayhemStat>)) as IList<MayhemStat>;
					
					mayhemStatsReady = true;
					mayhemErrorInternet = false;
				}
				else
				{
					mayhemStatsReady = false;
					mayhemErrorInternet = true;
				}
			}
			else
			{
				// Without "level_name" the reply counts as empty but successful.
				mayhemStatsReady = true;
				mayhemErrorInternet = false;
			}
		}
		else
		{
			mayhemStatsReady = false;
			mayhemErrorInternet = true;
		}
	}
	
	/// <summary>
	/// Resets both Mayhem lists and flags, then asks the server for stats for the local identifier.
	/// </summary>
	public static void LoadMayhemStats()
	{
		mayhemStatsReady = false;
		mayhemErrorInternet = false;
		mayhemStatsIndividual = new List<MayhemStat>();
		mayhemStatsTeams = new List<MayhemStat>();
		
		WWWForm form = new WWWForm();
		form.AddField("userid", GameManager.personalIdentifier); 
		
		CoroutineHandler.DataConnection(form, "http://scores.example/scores/v11_stats_mayhem.php", LoadMayhemStatsComplete);
	}
	#endregion
	
	#region Load Mayhem scores
	/// <summary>
	/// Gets the Mayhem scores.
	/// </summary>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	/// <param name='page'>
	/// Page.
	/// </param>
	/// <param name='mode'>
	/// Mode.
	/// </param>
	public static void LoadInternetMayhemScores(string id, int page, int mode)
	{		
		mayhemScoresReady = false;
		mayhemScores.Clear();
		
		WWWForm form = new WWWForm();
		form.AddField("userid", GameManager.personalIdentifier);
		form.AddField("level_name", id);
		form.AddField("page", page);
		form.AddField("mode", mode);
		form.AddField("count", 21);
		form.AddField("version", GameManager.version.ToString());
		
		CoroutineHandler.DataConnection(form, "http://scores.example/scores/v11_scores_mayhem.php", LoadMayhemScoresComplete);
	}
	
	public static void LoadMayhemScoresComplete(string data, bool success)
	{
		if(success)
		{
			string []all = data.Split("|"[0]);
			if(all.Length > 1)
			{
				string []bits = all[0].Split(":"[0]);
				
				pageUp = System.Convert.ToInt32(bits[2]) > 0;
				// Same header layout as the Skirmish page, with 21 as the full-page size.
				pageDown = System.Convert.ToInt32(bits[1]) == 21;
				int r = System.Convert.ToInt32(bits[5]);
				if(r > 0)
				{
					mayhemRank = System.Convert.ToInt32(bits[4]);
				}
				else
				{
					mayhemRank = -1;	
				}
				
				for(int i=1; i<all.Length-1; i++)
				{
					string []stat = all[i].Split(":"[0]);
					
					
					MayhemScore temp = new MayhemScore();
					temp.offset = System.Convert.ToInt32(bits[2]) * System.Convert.ToInt32(bits[3]);
					temp.name = stat[0];
					temp.score = System.Convert.ToInt32(stat[1]);
					temp.level = bits[0];
					
					if(stat[2] == "1")
						temp.own = true;
					else
						temp.own = false;
					
					string flagLoad = string.Empty;
					int ll = stat[3].IndexOf("\n"[0]);
					if(ll > -1)
						flagLoad = stat[3].Substring(0, ll);
					else
						flagLoad = stat[3];
					
					temp.flag = (Texture2D)(Resources.Load("Flags/" + flagLoad, typeof(Texture2D)));
					if(temp.flag == null)
					{
						temp.flag = _NetworkManager.inst.emptyFlag;
					}
					
					// The fifth field is a platform index into platformsSmall; a value of 99 or
					// more shows the empty flag instead.
					int plat = System.Convert.ToInt32(stat[4]);
					// Only the upper bound is checked before indexing platformsSmall.
					if(plat < 99)
						temp.platform = _NetworkManager.inst.platformsSmall[plat];
					else
						temp.platform = _NetworkManager.inst.emptyFlag;

					mayhemScores.Add(temp);
					temp = null;
				}
			}
		}
		
		mayhemScoresReady = true;
	}
	#endregion
}

/// <summary>
/// Local score entry
/// </summary>
public class LocalScore
{
	/// <summary>
	/// All four arrays have one slot per mode; lastScore, bestScore and medals are persisted by
	/// Save, while againstScore is filled only by AssignScoresAgainst.
	/// </summary>
	public string level;
	public int []lastScore;
	public int []bestScore;
	public int []againstScore;
	public int []medals;
}

/// <summary>
/// Score entry
/// </summary>
public class Score
{
	/// <summary>
	/// Offset is the page's starting position (page index times the header multiplier), so a row's
	/// rank can be derived from its position in the list.
	/// </summary>
	public int offset;
	public int score;
	public string name;
	public string level;
	public bool own;
	
	public Texture2D flag;
}

/// <summary>
/// Field names match the keys of the Defense stats JSON, since JsonFx fills fields by name.
/// </summary>
public class DefenseStat
{
	public string level_name;
	public int games;
	public int t_score;
	public int b_score;
	public int w_score;
	public int a_score;
	public int bronze;
	public int silver;
	public int gold;
	public int platinum;
	public int gmode1;
	public int gmode2;
	public int gmode3;
	public int gmode4;
	public int gmode5;
	public int gmode6;
}

public class SkirmishStat
{
	/// <summary>
	/// Every field is a string, so values are kept exactly as the JSON supplies them.
	/// </summary>
	public string level_name;
	public string games;
	public string t_score;
	public string w_score;
	public string b_score;
	public string a_score;
	public string perc;
	public string wins;
	public string losses;
	public string draws;
	public string lives;
}

public class SkirmishScore
{
	/// <summary>
	/// Same layout as Score plus a platform icon, which Skirmish rows always set to the empty flag.
	/// </summary>
	public int offset;
	public int score;
	public string name;
	public string level;
	public bool own;
	public Texture2D flag;
	public Texture2D platform;
}

/// <summary>
/// Field names match the keys of the Mayhem stats JSON for both the individual and teams lists.
/// </summary>
public class MayhemStat
{
	public string level_name;
	public int games;
	public int t_score;
	public int b_score;
	public int w_score;
	public int a_score;
	public int wins;
	public int losses;
	public int draws;
	public int lives;
}

public class MayhemScore
{
	/// <summary>
	/// Same layout as SkirmishScore; platform comes from the row's platform index, or the empty
	/// flag for 99 and above.
	/// </summary>
	public int offset;
	public int score;
	public string name;
	public string level;
	public bool own;
	public Texture2D flag;
	public Texture2D platform;
}
