// Stand-in for the Unity engine: Resources (registered prefabs, files under Resources/, blank art), TextAsset, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal string m_text = "";
		internal byte[] m_bytes = new byte[0];
		public TextAsset() { }
		public TextAsset(string text) { m_text = text ?? ""; m_bytes = Encoding.UTF8.GetBytes(m_text); }
		public string text => m_text;
		public byte[] bytes => m_bytes;
		public override string ToString() => m_text;
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type type)
		{
			path = path.Replace('\\', '/');
			GameObject prefab;
			if (Engine.prefabs.TryGetValue(path, out prefab))
			{
				if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
				if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return null;

			string key = path.ToLowerInvariant() + "|" + type.FullName;
			Object o;
			if (loaded.TryGetValue(key, out o) && o) return o;
			// A path with no file under Resources still gives an object here whenever Blank can
			// build one, such as a blank Texture2D named after the path, unlike Unity, whose
			// Resources.Load returns null for a missing asset.
			o = FromFile(path, type) ?? Blank(path, type);
			if (o is object) loaded[key] = o;
			return o;
		}

		static string FindFile(string path)
		{
			string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
			string file = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			return Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Reads loose image and text files from disk at load time, unlike Unity, whose
		/// Resources.Load reads assets imported into the build.
		/// </summary>
		static Object FromFile(string path, Type type)
		{
			string f = FindFile(path);
			if (f == null) return null;
			string ext = Path.GetExtension(f).ToLowerInvariant();
			Object o = null;
			if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg") && type.IsAssignableFrom(typeof(Texture2D)))
			{
				var tex = (Texture2D)Activator.CreateInstance(typeof(Texture2D), true);
				tex.LoadImage(File.ReadAllBytes(f));
				o = tex;
			}
			else if (ext != ".png" && ext != ".jpg" && ext != ".jpeg" && type.IsAssignableFrom(typeof(TextAsset)))
			{
				byte[] b = File.ReadAllBytes(f);
				o = new TextAsset { m_bytes = b, m_text = Encoding.UTF8.GetString(b) };
			}
			if (o is object) o.name = Path.GetFileName(path);
			return o;
		}

		// Art that is not shipped: a blank instance of the asked type, named after the path.
		static Object Blank(string path, Type type)
		{
			if (type != typeof(Object) && type.IsAssignableFrom(typeof(Texture2D))) type = typeof(Texture2D);
			if (type.IsAbstract || type == typeof(Object) || type == typeof(TextAsset)) return null;
			var o = (Object)Activator.CreateInstance(type, true);
			o.name = Path.GetFileName(path);
			return o;
		}

		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type type)
		{
			path = path.Replace('\\', '/').TrimEnd('/');
			string prefix = path.Length == 0 ? "" : path + "/";
			var names = new List<string>();
			foreach (string p in Engine.prefabs.Keys)
				if (p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && p.IndexOf('/', prefix.Length) < 0) names.Add(p);
			string dir = Path.Combine(Root, path);
			if (Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir)) names.Add(prefix + Path.GetFileNameWithoutExtension(f));
			return names.Distinct(StringComparer.OrdinalIgnoreCase).Select(n => Load(n, type)).Where(o => o is object).ToArray();
		}
		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

		/// <summary>
		/// Gives an operation that is already done and unloads nothing, unlike Unity, which frees
		/// assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
	}

	// Kept in a file under Application.persistentDataPath, written at every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, KeyValuePair<char, string>> prefs;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static Dictionary<string, KeyValuePair<char, string>> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, KeyValuePair<char, string>>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split('\t');
						if (p.Length == 3 && p[0].Length == 1) prefs[Uri.UnescapeDataString(p[1])] = new KeyValuePair<char, string>(p[0][0], Uri.UnescapeDataString(p[2]));
					}
				return prefs;
			}
		}

		static void Set(string key, char kind, string value) { Prefs[key] = new KeyValuePair<char, string>(kind, value); Save(); }
		static string Get(string key, char kind)
		{
			KeyValuePair<char, string> v;
			return Prefs.TryGetValue(key, out v) && v.Key == kind ? v.Value : null;
		}

		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Get(key, 's') ?? defaultValue;
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }

		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var e in Prefs) sb.Append(e.Value.Key).Append('\t').Append(Uri.EscapeDataString(e.Key)).Append('\t').Append(Uri.EscapeDataString(e.Value.Value)).Append('\n');
			File.WriteAllText(FilePath, sb.ToString());
		}
	}
}
