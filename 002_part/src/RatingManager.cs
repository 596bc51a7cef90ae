/*
 * Holds one shared list of per-level ratings keyed by upper-cased level name. AssignRatings parses
 * the server's score string, sets rank and disconnect values on GameManager, and creates or
 * updates a Rating per level. The getters read that list, and the two save methods post a form
 * through CoroutineHandler, with RatingComplete logging the reply.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RatingManager
{
	public static List<Rating> ratings = new List<Rating>();

	public static bool statsReady = true;
	public static bool statsErrorInternet = false;
	
	public static bool scoresSavedInternet = false;
	public static bool scoresErrorInternet = false;
	public static bool scoresReady = true;

	/// <summary>
	/// Keys are compared upper-cased, so "l1" and "L1" match; a duplicate only logs and leaves the
	/// existing ratings untouched.
	/// </summary>
	public static void Add(string id){
		Rating find_r = ratings.Find(delegate(Rating p){return p.level == id.ToUpper();});
		if (find_r == null){
			Rating record_r = new Rating();
			record_r.level = id.ToUpper();
			record_r.userRating = 0;
			record_r.averageRating = 0;
			ratings.Add(record_r);
			record_r = null;
		}else{
			D.Log("ERROR RatingManager: Record for "+id+" already exists in Add()");
		}

	}

	
	/// <summary>
	/// Adds with no duplicate check and no upper-casing, so callers pass an upper-cased id not yet
	/// listed.
	/// </summary>
	public static void AddForce(string id){
		
		Rating record_r = new Rating();
		record_r.level = id;
		record_r.userRating = 0;
		record_r.averageRating = 0;
		ratings.Add(record_r);
		record_r = null;
		
	}
	

	/// <summary>
	/// Expects rank|times:score|LEVEL:avg:user,... so "3|2:10|L1:4.6:5" gives rank 3, 2
	/// disconnects, score 10, and L1 with average 4 (the cast truncates 4.6) and user rating 5.
	/// </summary>
	public static void AssignRatings(string scores){
		string[] splitTotalData = scores.Split('|');
		
		int rank;
		// A non-numeric rank leaves rank at 0.
		int.TryParse(splitTotalData[0], out rank);
		GameManager.skirmishRank = rank;
		
		
		string[] disconnectData = splitTotalData[1].Split (':');
		
		if (disconnectData.Length > 0){
			GameManager.disconnectTimes = Convert.ToInt32(disconnectData[0]);
			GameManager.disconnectScore = Convert.ToInt32(disconnectData[1]);
		}

		string[] splitRatingData = splitTotalData[2].Split (',');
		
		
		foreach(string rs in splitRatingData){
			string[] tempStat = rs.Split (':');
			
			if (tempStat.Length > 2){
				Rating find_r = ratings.Find(delegate(Rating p){return p.level == tempStat[0].ToUpper();});
				if (find_r != null){
					find_r.averageRating = (int)System.Convert.ToDouble( tempStat[1], System.Globalization.CultureInfo.InvariantCulture );
					find_r.userRating = Convert.ToInt32( tempStat[2]  );
				}else{
					// Unknown levels are created, then looked up again so the same assignment runs
					// on the new record.
					AddForce(tempStat[0].ToUpper());
					
					find_r = ratings.Find(delegate(Rating p){return p.level == tempStat[0].ToUpper();});
					if (find_r != null){
						find_r.averageRating = (int)System.Convert.ToDouble( tempStat[1], System.Globalization.CultureInfo.InvariantCulture );
						find_r.userRating = Convert.ToInt32( tempStat[2]  );
					}					
				}
				
				
				
			}		
			
		}		
		
	}
	
	/// <summary>
	/// Returns 0 for a level with no record, the same as an unrated one.
	/// </summary>
	public static int GetAverageRating(string id){
		id = id.ToUpper();
		Rating find_r = ratings.Find(delegate(Rating p){return p.level == id;});
		if (find_r!=null){
			return find_r.averageRating;
		}else{
			return 0;
		}

	}

	public static int GetUserRating(string id){
		id = id.ToUpper();		
		Rating find_r = ratings.Find(delegate(Rating p){return p.level == id;});
		if (find_r!=null){
			return find_r.userRating;
		}else{
			return 0;
		}
	}
	
	/// <summary>
	/// Built-in levels are sent by name, player-made ones below by numeric id plus name.
	/// </summary>
	public static void SaveRating(int rate, string id){
		WWWForm form = new WWWForm();
		
		form.AddField ("userid", GameManager.personalIdentifier);
		form.AddField ("level_name", id);
		form.AddField ("rate", rate);
		form.AddField ("version", GameManager.version.ToString());

		CoroutineHandler.DataConnection(form, "http://game-server.example/scores/post_rating.php", RatingComplete);

	}
	
	public static void SaveRatingUserLevel(int rate, int levelid, string name){
		WWWForm form = new WWWForm();
		
		form.AddField ("userid", GameManager.personalIdentifier);
		form.AddField ("levelid", levelid);
		form.AddField ("rate", rate);  
		form.AddField ("version", GameManager.version.ToString());
		form.AddField ("name", name);

		CoroutineHandler.DataConnection(form, "http://game-server.example/scores/post_rating_userlevel.php",RatingComplete);

	}
	
	/// <summary>
	/// Only logs the reply; the stored ratings are not changed by a save.
	/// </summary>
	public static void RatingComplete(string data, bool success)
	{
	    if (success)
		{
	        D.Log("Rating: " + data);
	    }
		else
		{
	        D.Log("Rating: Error");
	    }
	}	
	
}
