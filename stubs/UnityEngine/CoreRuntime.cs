// Stand-in for the Unity engine: Time, Application, Screen, Debug and LayerMask.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's Time, Application, Screen, Debug and LayerMask by reading and writing the
	/// Engine class, which holds the clock, scene name, error count and quit flag these members
	/// use.
	/// </summary>
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	// Every frame is 1/30 s of real time; game time is that times timeScale.
	public static class Time
	{
		public static float time => (float)(Engine.inFixed ? Engine.fixedTime : Engine.gameTime);
		public static float deltaTime => Engine.inFixed ? Engine.fixedDeltaTime : Engine.deltaTime;
		public static float fixedTime => (float)Engine.fixedTime;
		public static float fixedDeltaTime { get { return Engine.fixedDeltaTime; } set { Engine.fixedDeltaTime = Math.Max(value, 0.0001f); } }
		public static float unscaledTime => (float)Engine.unscaledTime;
		public static float unscaledDeltaTime => Engine.FrameCount > 0 ? Engine.FrameStep : 0f;
		public static float realtimeSinceStartup => (float)Engine.unscaledTime;
		public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = Math.Max(0f, value); } }
		public static int frameCount => Engine.FrameCount;
	}

	public static class Application
	{
		public static string loadedLevelName => Engine.SceneName;
		public static void LoadLevel(string name) { Engine.RequestLoad(name, null); }
		public static AsyncOperation LoadLevelAsync(string name)
		{
			var op = new AsyncOperation();
			Engine.RequestLoad(name, op);
			return op;
		}

		// GAME_DATA, or a folder under the user's home.
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("GAME_DATA");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		/// <summary>
		/// These are fixed values here, unlike Unity, which reports the real platform, editor state
		/// and network reachability.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>
		/// Only logs the address, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { Engine.QuitRequested = true; }
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	// As the engine's player: the window size and full screen are kept in PlayerPrefs under its own keys and taken back at start.
	public static class Screen
	{
		const string W = "Screenmanager Resolution Width", H = "Screenmanager Resolution Height", FS = "Screenmanager Is Fullscreen mode";
		static int w, h;
		static bool fs, started;
		static void Start()
		{
			if (started) return;
			started = true;
			w = PlayerPrefs.GetInt(W, 800); h = PlayerPrefs.GetInt(H, 600); fs = PlayerPrefs.GetInt(FS, 0) == 1;
		}
		internal static void InternalReset() { started = false; }
		/// <summary>
		/// The size comes from PlayerPrefs (800 by 600 when unset), not from a real window as in
		/// Unity.
		/// </summary>
		public static int width { get { Start(); return w; } }
		public static int height { get { Start(); return h; } }
		public static bool fullScreen { get { Start(); return fs; } set { Start(); fs = value; PlayerPrefs.SetInt(FS, value ? 1 : 0); } }
		public static bool lockCursor { get; set; }
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Start();
			w = width; h = height; fullScreen = fullscreen;
			PlayerPrefs.SetInt(W, width); PlayerPrefs.SetInt(H, height);
		}
		/// <summary>
		/// The refresh rate is fixed at 60 and the resolution list is fixed, where Unity reports
		/// the display's real modes.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static Resolution[] resolutions => new[]
		{
			new Resolution { width = 640, height = 480, refreshRate = 60 },
			new Resolution { width = 800, height = 600, refreshRate = 60 },
			new Resolution { width = 1024, height = 768, refreshRate = 60 },
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};
	}

	// Each message is one line on standard output.
	public static class Debug
	{
		static string Text(object m) => m == null ? "Null" : m.ToString();
		public static void Log(object message) { Console.WriteLine(Text(message)); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + Text(message)); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Engine.ErrorCount++; Console.WriteLine("Error: " + Text(message)); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Engine.ErrorCount++; Console.WriteLine("Exception: " + e.ToString().Replace(Environment.NewLine, " | ")); }
	}

	public struct LayerMask
	{
		// The built-in layers and the ones the game names.
		static readonly string[] names = BuildNames();
		static string[] BuildNames()
		{
			var n = new string[32];
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			n[8] = "Level";
			string[] teams = { "TeamA", "TeamB", "TeamC", "TeamD", "TeamE", "TeamF" };
			for (int i = 0; i < teams.Length; i++) { n[9 + i] = teams[i]; n[15 + i] = teams[i] + "_Projectile"; }
			return n;
		}

		int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask m) => m.m_Mask;
		public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };

		public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string s in layerNames) { int l = NameToLayer(s); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}
}
