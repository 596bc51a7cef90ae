/*
 * Runs the game's web requests for static code that has no MonoBehaviour of its own. Each call
 * starts a coroutine on one hidden object that survives scene loads (made on first use), waits
 * for the reply or gives up after a timeout, and then calls back once: (reply text, true) on
 * success, (error text, false) on failure. The image calls also put the picture into a new
 * texture of the level or theme, and cache level pictures as PNG under persistentDataPath
 * (<id>.png and high_<id>.png), where the gallery looks first next time.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class CoroutineHandler : MonoBehaviour
{
	/// <summary>
	/// Seconds to wait for a reply, as the menu's own requests do.
	/// </summary>
	private const float timeout = 10f;
	private static CoroutineHandler inst;

	private static CoroutineHandler Runner
	{
		get
		{
			if (inst == null)
			{
				GameObject go = new GameObject("_CoroutineHandler");
				go.hideFlags = HideFlags.HideInHierarchy;
				DontDestroyOnLoad(go);
				inst = go.AddComponent<CoroutineHandler>();
			}
			return inst;
		}
	}

	/// <summary>
	/// Posts the form to url and calls back with the reply text.
	/// </summary>
	public static void DataConnection(WWWForm form, string url, Action<string, bool> callback)
	{
		Runner.StartCoroutine(Request(new WWW(url, form), url, delegate(WWW www) { return www.text; }, callback));
	}

	/// <summary>
	/// Downloads a level's gallery picture (150x100) into level.thumbnail and caches it.
	/// </summary>
	public static void DataConnectionLevelThumbnail(UserLevel level, string url, Action<string, bool, UserLevel> callback)
	{
		string cache = string.Format("{0}/{1}.png", Application.persistentDataPath, level.id);
		Runner.StartCoroutine(Request(new WWW(url), url, delegate(WWW www) { level.thumbnail = LoadImage(www, 150, 100, cache); return url; },
			delegate(string data, bool success) { callback(data, success, level); }));
	}

	/// <summary>
	/// Downloads a level's large picture (600x400) into level.feature and caches it.
	/// </summary>
	public static void DataConnectionLevelFeature(UserLevel level, string url, Action<string, bool, UserLevel> callback)
	{
		string cache = string.Format("{0}/high_{1}.png", Application.persistentDataPath, level.id);
		Runner.StartCoroutine(Request(new WWW(url), url, delegate(WWW www) { level.feature = LoadImage(www, 600, 400, cache); return url; },
			delegate(string data, bool success) { callback(data, success, level); }));
	}

	/// <summary>
	/// Downloads a theme's gallery picture (64x64) into theme.thumbnail.
	/// </summary>
	public static void DataConnectionThumbnail(LevelTheme theme, string url, Action<string, bool, LevelTheme> callback)
	{
		Runner.StartCoroutine(Request(new WWW(url), url, delegate(WWW www) { theme.thumbnail = LoadImage(www, 64, 64, null); return url; },
			delegate(string data, bool success) { callback(data, success, theme); }));
	}

	/// <summary>
	/// Waits for the request; on success onReply takes what it needs from it and gives the text
	/// to report.
	/// </summary>
	private static IEnumerator Request(WWW www, string url, Func<WWW, string> onReply, Action<string, bool> callback)
	{
		using (www)
		{
			float timer = timeout;
			while (timer > 0 && !www.isDone)
			{
				timer -= Time.deltaTime;
				yield return null;
			}

			if (!www.isDone)
			{
				callback("Timed out: " + url, false);
			}
			else if (!string.IsNullOrEmpty(www.error))
			{
				callback(www.error, false);
			}
			else
			{
				callback(onReply(www), true);
			}
		}
	}

	/// <summary>
	/// A new texture (never the shared loading placeholder) holding the downloaded picture,
	/// also written as PNG to cachePath when one is given.
	/// </summary>
	private static Texture2D LoadImage(WWW www, int width, int height, string cachePath)
	{
		Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
		www.LoadImageIntoTexture(texture);
		if (cachePath != null)
		{
			File.WriteAllBytes(cachePath, texture.EncodeToPNG());
		}
		return texture;
	}
}
