/*
 * The player's achievements. Each is known by an id string such as "KILLS_00250"; an id is
 * awarded once and then kept, as a comma-separated list in PlayerPrefs, so it stays earned across
 * sessions. The level screens show GetName and GetDesc for the ids earned in a match.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AchievementManager
{
	private const string awardedKey = "Achievements";
	private static List<string> awarded = null;

	/// <summary>
	/// Name and description of every fixed id. "MULTIPLIER_<n>" ids are made up in GetName and
	/// GetDesc, since any multiplier above the best so far can be awarded.
	/// </summary>
	private static Dictionary<string, string[]> achievements = new Dictionary<string, string[]>
	{
		{ "EARN_0050",		new string[] { "POCKET MONEY",		"EARN 50 CUBES IN TOTAL" } },
		{ "EARN_0150",		new string[] { "SAVINGS",			"EARN 150 CUBES IN TOTAL" } },
		{ "EARN_0500",		new string[] { "NEST EGG",			"EARN 500 CUBES IN TOTAL" } },
		{ "EARN_1500",		new string[] { "WAR CHEST",			"EARN 1,500 CUBES IN TOTAL" } },
		{ "EARN_5000",		new string[] { "CUBE BANKER",		"EARN 5,000 CUBES IN TOTAL" } },
		{ "EARN_10000",		new string[] { "CUBE TYCOON",		"EARN 10,000 CUBES IN TOTAL" } },
		{ "EARN_25000",		new string[] { "CUBE MOGUL",		"EARN 25,000 CUBES IN TOTAL" } },
		{ "EARN_50000",		new string[] { "CUBE BARON",		"EARN 50,000 CUBES IN TOTAL" } },
		{ "EARN_90000",		new string[] { "CUBE EMPEROR",		"EARN 90,000 CUBES IN TOTAL" } },
		{ "KILLS_00025",	new string[] { "FIRST BLOOD",		"KILL 25 ENEMIES" } },
		{ "KILLS_00250",	new string[] { "SKIRMISHER",		"KILL 250 ENEMIES" } },
		{ "KILLS_01500",	new string[] { "VETERAN",			"KILL 1,500 ENEMIES" } },
		{ "KILLS_05000",	new string[] { "WAR HERO",			"KILL 5,000 ENEMIES" } },
		{ "KILLS_10000",	new string[] { "WAR MACHINE",		"KILL 10,000 ENEMIES" } },
		{ "KILLS_50000",	new string[] { "CUBE ANNIHILATOR",	"KILL 50,000 ENEMIES" } },
		{ "BONUS_010",		new string[] { "PACKAGE PICKER",	"USE 10 BONUS PACKAGES" } },
		{ "BONUS_050",		new string[] { "PACKAGE HUNTER",	"USE 50 BONUS PACKAGES" } },
		{ "BONUS_100",		new string[] { "PACKAGE HOARDER",	"USE 100 BONUS PACKAGES" } },
		{ "BONUS_150",		new string[] { "PACKAGE MASTER",	"USE 150 BONUS PACKAGES" } },
		{ "BONUS_D_020",	new string[] { "DEMOLISHER",		"USE 20 DESTROY PACKAGES" } },
		{ "BONUS_D_050",	new string[] { "DEVASTATOR",		"USE 50 DESTROY PACKAGES" } },
		{ "BONUS_F_020",	new string[] { "COLD SNAP",			"USE 20 FREEZE PACKAGES" } },
		{ "BONUS_F_050",	new string[] { "ICE AGE",			"USE 50 FREEZE PACKAGES" } },
		{ "BONUS_H_020",	new string[] { "FIELD MEDIC",		"USE 20 HEAL PACKAGES" } },
		{ "BONUS_H_050",	new string[] { "SURGEON GENERAL",	"USE 50 HEAL PACKAGES" } },
		{ "FIRST_WIN",		new string[] { "DEFENDER",			"WIN YOUR FIRST DEFENSE LEVEL" } },
		{ "FIRST_WIN_S",	new string[] { "DUELLIST",			"WIN YOUR FIRST SKIRMISH GAME" } },
		{ "FIRST_WIN_IM",	new string[] { "LAST MAN STANDING",	"WIN YOUR FIRST MAYHEM GAME" } },
		{ "FIRST_WIN_TM",	new string[] { "TEAM PLAYER",		"WIN YOUR FIRST TEAMS MAYHEM GAME" } },
		{ "FIRST_BRONZE",	new string[] { "BRONZE",			"EARN YOUR FIRST BRONZE MEDAL" } },
		{ "FIRST_SILVER",	new string[] { "SILVER",			"EARN YOUR FIRST SILVER MEDAL" } },
		{ "FIRST_GOLD",		new string[] { "GOLD",				"EARN YOUR FIRST GOLD MEDAL" } },
		{ "FIRST_PLATINUM",	new string[] { "PLATINUM",			"EARN YOUR FIRST PLATINUM MEDAL" } },
		{ "PLATINUM_5",		new string[] { "PLATINUM FIVE",		"EARN 5 PLATINUM MEDALS" } },
		{ "WIN_ALL_LEVELS",	new string[] { "CAMPAIGN COMPLETE",	"PLAY EVERY DEFENSE LEVEL" } }
	};

	/// <summary>
	/// Reads the awarded ids back from PlayerPrefs.
	/// </summary>
	public static void Setup()
	{
		awarded = new List<string>();
		foreach (string id in PlayerPrefs.GetString(awardedKey, string.Empty).Split(','))
		{
			if (id.Length > 0 && !awarded.Contains(id))
			{
				awarded.Add(id);
			}
		}
	}

	/// <summary>
	/// Grants the achievement; true only the first time, false when it was already earned.
	/// </summary>
	public static bool Award(string id)
	{
		if (awarded == null)
		{
			Setup();
		}
		if (awarded.Contains(id))
		{
			return false;
		}
		awarded.Add(id);
		PlayerPrefs.SetString(awardedKey, string.Join(",", awarded.ToArray()));
		PlayerPrefs.Save();
		if (_SoundManager.inst != null)
		{
			_SoundManager.inst.PlayAchievement();
		}
		return true;
	}

	public static string GetName(string id)
	{
		if (achievements.ContainsKey(id))
		{
			return achievements[id][0];
		}
		if (id.StartsWith("MULTIPLIER_"))
		{
			return string.Format("{0}x MULTIPLIER", id.Substring(11));
		}
		return id;
	}

	public static string GetDesc(string id)
	{
		if (achievements.ContainsKey(id))
		{
			return achievements[id][1];
		}
		if (id.StartsWith("MULTIPLIER_"))
		{
			return string.Format("REACH A {0}x KILL MULTIPLIER", id.Substring(11));
		}
		return string.Empty;
	}

	/// <summary>
	/// How many achievements the player has earned so far.
	/// </summary>
	public static int CountAll()
	{
		if (awarded == null)
		{
			Setup();
		}
		return awarded.Count;
	}
}
