using UnityEngine;
using System;
using System.IO;
using System.Text;

// The game's level files. Built-in levels ship as text under Resources:
//   Levels/<NAME>     layout   "width,height,cells,type,positions|cell,depth,type|...|OK"
//   Waves/<NAME>      waves    one line a wave "number,countdown,spawnTime[,difficulty]|spawner,agent,...|..."
//   Placeable/<NAME>  the cells a player may place men on, "key|key|...|OK", stored through Encrypt
// Encrypt/Decrypt are a matching pair for text kept on the device (placement lists, local scores).
public static class fileIO
{
	const string key = "FieldKey";

	public static string LoadLevel(string levelName)
	{
		return Read("Levels/" + levelName);
	}

	public static string LoadPlaceable(string levelName)
	{
		return Read("Placeable/" + levelName);
	}

	// A level without a wave list of its own (a user level) gets the default one. Spawner numbers
	// are taken round the spawners the level has, so a list fits a level with fewer spawners.
	public static string LoadWaves(string levelName, int spawnerCount)
	{
		string data = Read("Waves/" + levelName);
		if (data.Length == 0)
			data = Read("Waves/DEFAULT");
		if (spawnerCount < 1)
			return data;
		string[] lines = data.Split('\n');
		for (int i = 0; i < lines.Length; i++) {
			string[] parts = lines[i].Split('|');
			for (int j = 1; j < parts.Length; j++) {
				int comma = parts[j].IndexOf(',');
				parts[j] = (Convert.ToInt32(parts[j].Substring(0, comma)) % spawnerCount) + parts[j].Substring(comma);
			}
			lines[i] = string.Join("|", parts);
		}
		return string.Join("\n", lines);
	}

	public static void SaveLevel(string levelName, string data)
	{
		File.WriteAllText(Path.Combine(Application.persistentDataPath, levelName + ".txt"), data);
	}

	public static string Encrypt(string text)
	{
		return Convert.ToBase64String(Scramble(Encoding.UTF8.GetBytes(text)));
	}

	public static string Decrypt(string text)
	{
		return Encoding.UTF8.GetString(Scramble(Convert.FromBase64String(text)));
	}

	// XOR with the key, shifted by position; applying it twice gives the bytes back.
	static byte[] Scramble(byte[] bytes)
	{
		for (int i = 0; i < bytes.Length; i++)
			bytes[i] ^= (byte)(key[i % key.Length] + i);
		return bytes;
	}

	// A text file under Resources, without blank lines at the end ("" when there is none).
	static string Read(string path)
	{
		TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
		if (asset == null)
			return string.Empty;
		return asset.text.Replace("\r", "").Trim();
	}
}
