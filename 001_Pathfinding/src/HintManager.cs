/*
 * Gameplay tips shown in the hint box when a match begins. They ship with the game as the text
 * asset "hints" (one tip a line) and are handed out in turn; the place in the list is kept in
 * PlayerPrefs, so the next session goes on with the next tip.
 */
using System.Collections.Generic;
using UnityEngine;

public static class HintManager
{
	private const string nextHintKey = "NextHint";
	private static List<string> hints = new List<string>();
	private static int nextHint = 0;

	/// <summary>
	/// Reads the tips. The hint box shows upper-case text, so the tips are stored that way.
	/// </summary>
	public static void Load()
	{
		hints.Clear();
		TextAsset asset = Resources.Load("hints", typeof(TextAsset)) as TextAsset;
		if (asset != null)
		{
			foreach (string line in asset.text.Split('\n'))
			{
				string hint = line.Trim();
				if (hint.Length > 0)
				{
					hints.Add(hint.ToUpper());
				}
			}
		}
		nextHint = PlayerPrefs.GetInt(nextHintKey, 0);
	}

	/// <summary>
	/// The next tip, going round the list; empty when there are none, which shows no hint box.
	/// </summary>
	public static string GetNextHint()
	{
		if (hints.Count == 0)
		{
			return string.Empty;
		}
		string hint = hints[nextHint % hints.Count];
		nextHint = (nextHint + 1) % hints.Count;
		PlayerPrefs.SetInt(nextHintKey, nextHint);
		return hint;
	}
}
