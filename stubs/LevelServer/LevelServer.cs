// Stand-in for the game's web server: answers on 127.0.0.1 every path the game posts to or fetches (scores, leaderboards, stats, ratings, user levels and their thumbnails, themes, news, country, disconnect log), keeping what is posted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

/// <summary>
/// The server routes by path only (the game's engine stand-in sends every host here with path and
/// query kept). Posted forms are kept in memory and in state.json under the data folder; themes,
/// theme images, news and the country of the geo lookup come from the seed folder.
/// </summary>
public class LevelServer
{
	/// <summary>Rows per page of the level and theme galleries (the game sends page = index * 12).</summary>
	const int PageItems = 12;

	static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };

	HttpListener listener;
	readonly object gate = new object();
	State state = new State();
	bool log;

	public int Port { get; private set; }
	public string DataDir { get; private set; }
	public string SeedDir { get; private set; }

	/// <summary>
	/// Everything the server has been sent. Score, rating and disconnect posts are kept as their
	/// form fields, by path name.
	/// </summary>
	class State
	{
		public Dictionary<string, List<Dictionary<string, string>>> posts = new Dictionary<string, List<Dictionary<string, string>>>();
		public List<Level> levels = new List<Level>();
		public Dictionary<string, List<int>> favourites = new Dictionary<string, List<int>>();
		public Dictionary<int, int> themeDownloads = new Dictionary<int, int>();
		public int nextLevelId = 1;
	}

	class Level
	{
		public int id;
		public string userid;
		public string name;
		public string author;
		public string leveldata;
		public string placementdata;
		public int status;
		public int type;
		public float version;
		public string platform;
		public int downloads;
		public string date;
	}

	class Theme
	{
		public int id;
		public string name;
		public string author;
		public string filename;
		public string date;
	}

	/// <summary>An HTTP error reply: status and short text.</summary>
	class Fail : Exception
	{
		public int Status;
		public Fail(int status, string text) : base(text) { Status = status; }
	}

	/// <summary>One request: its path, its fields (query and form) and its uploaded files.</summary>
	class Req
	{
		public string Path;
		public string Remote;
		public Dictionary<string, string> F = new Dictionary<string, string>();
		public Dictionary<string, (string file, byte[] data)> Files = new Dictionary<string, (string, byte[])>();

		public string Need(string key)
		{
			if (!F.TryGetValue(key, out string v)) throw new Fail(400, "Missing field " + key);
			return v;
		}

		public string Opt(string key, string fallback = "") => F.TryGetValue(key, out string v) ? v : fallback;

		public int Int(string key)
		{
			if (!int.TryParse(Need(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) throw new Fail(400, "Field " + key + " is not a number");
			return v;
		}
	}

	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8585;
		string data = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("LEVELSERVER_DATA");
		if (string.IsNullOrEmpty(data)) data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LevelServer");
		LevelServer server = Start(port, data);
		server.log = true;
		Console.WriteLine("LevelServer listening on http://127.0.0.1:{0}/ with data in {1}", server.Port, server.DataDir);
		Thread.Sleep(Timeout.Infinite);
	}

	/// <summary>
	/// Starts listening on 127.0.0.1:port (0 picks a free port) with its data under dataDir;
	/// seedDir defaults to the seed folder beside the assembly.
	/// </summary>
	public static LevelServer Start(int port, string dataDir, string seedDir = null)
	{
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		LevelServer s = new LevelServer();
		s.Port = port;
		s.DataDir = System.IO.Path.GetFullPath(dataDir);
		s.SeedDir = seedDir ?? System.IO.Path.Combine(AppContext.BaseDirectory, "seed");
		Directory.CreateDirectory(System.IO.Path.Combine(s.DataDir, "thumbs"));
		string file = System.IO.Path.Combine(s.DataDir, "state.json");
		if (File.Exists(file)) s.state = JsonSerializer.Deserialize<State>(File.ReadAllText(file), json);
		s.listener = new HttpListener();
		s.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
		s.listener.Start();
		new Thread(s.Loop) { IsBackground = true, Name = "LevelServer" }.Start();
		return s;
	}

	public void Stop()
	{
		listener.Stop();
		listener.Close();
	}

	void Loop()
	{
		while (listener.IsListening)
		{
			HttpListenerContext c;
			try { c = listener.GetContext(); }
			catch (Exception) { return; }
			ThreadPool.QueueUserWorkItem(_ => Serve(c));
		}
	}

	void Serve(HttpListenerContext c)
	{
		int status = 200;
		object reply;
		try
		{
			Req r = Read(c.Request);
			lock (gate) reply = Route(r);
		}
		catch (Fail f) { status = f.Status; reply = f.Message; }
		catch (Exception e) { status = 500; reply = e.Message; }

		byte[] body = reply as byte[] ?? Encoding.UTF8.GetBytes((string)reply);
		if (log) Console.WriteLine("{0} {1} {2}", c.Request.HttpMethod, c.Request.Url.PathAndQuery, status);
		try
		{
			c.Response.StatusCode = status;
			c.Response.ContentType = reply is byte[] ? "image/png" : "text/plain; charset=utf-8";
			c.Response.ContentLength64 = body.Length;
			c.Response.OutputStream.Write(body, 0, body.Length);
			c.Response.Close();
		}
		catch (Exception) { }
	}

	static Req Read(HttpListenerRequest hr)
	{
		Req r = new Req { Path = hr.Url.AbsolutePath, Remote = hr.RemoteEndPoint.Address.ToString() };
		foreach (string k in hr.QueryString.AllKeys) if (k != null) r.F[k] = hr.QueryString[k];
		if (!hr.HasEntityBody) return r;

		MemoryStream ms = new MemoryStream();
		hr.InputStream.CopyTo(ms);
		byte[] b = ms.ToArray();
		string type = hr.ContentType ?? string.Empty;
		if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
		{
			string boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
			ReadMultipart(b, boundary, r);
		}
		else
		{
			var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(b));
			foreach (string k in form.AllKeys) if (k != null) r.F[k] = form[k];
		}
		return r;
	}

	static void ReadMultipart(byte[] b, string boundary, Req r)
	{
		byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
		byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
		int pos = b.AsSpan().IndexOf(delim);
		while (pos >= 0)
		{
			int start = pos + delim.Length;
			if (start + 1 >= b.Length || (b[start] == '-' && b[start + 1] == '-')) break;
			start += 2;
			int next = b.AsSpan(start).IndexOf(delim);
			if (next < 0) break;
			next += start;
			int head = b.AsSpan(start, next - start).IndexOf(headEnd);
			if (head < 0) break;
			string headers = Encoding.UTF8.GetString(b, start, head);
			byte[] data = b[(start + head + 4)..(next - 2)];
			string name = Regex.Match(headers, "[; ]name=\"([^\"]*)\"").Groups[1].Value;
			Match file = Regex.Match(headers, "filename=\"([^\"]*)\"");
			if (file.Success) r.Files[name] = (file.Groups[1].Value, data);
			else r.F[name] = Encoding.UTF8.GetString(data);
			pos = next;
		}
	}

	object Route(Req r)
	{
		string p = r.Path;
		if (p.StartsWith("/scores/levels/thumbs/"))
			return ReadFile(System.IO.Path.Combine(DataDir, "thumbs", System.IO.Path.GetFileName(p)));
		if (p.StartsWith("/themes/"))
			return ThemeFile(System.IO.Path.GetFileName(p));

		switch (p)
		{
			case "/xml": return GeoIP(r);
			case "/scores/get_country.php": return Country() + "\n";
			case "/scores/latest_news.php":
			case "/scores/test/latest_news.php": return ReadSeedText("news.json");

			case "/scores/post_score.php": return Keep(r, "post_score", "userid", "level_name", "score", "gamemode", "medal");
			case "/scores/post_score_skirmish.php": return Keep(r, "post_score_skirmish", "userid", "level_name", "score", "scoreagainst", "human", "lives_left", "lives_stolen");
			case "/scores/post_score_mayhem.php": return Keep(r, "post_score_mayhem", "userid", "level_name", "score", "teams", "win", "lives_lost");
			case "/scores/v11_scores_defense.php":
				{
					int mode = r.Int("gamemode");
					return Leaderboard(r, "post_score", d => I(d, "gamemode") == mode,
						(d, own) => string.Format("{0}:{1}:{2}:{3}", S(d, "name"), S(d, "score"), d["userid"], S(d, "country")));
				}
			// mode is the tab: 0 all games, 1 against the computer / individual, 2 against humans / teams
			case "/scores/v11_scores_skirmish.php":
				{
					int mode = r.Int("mode");
					return Leaderboard(r, "post_score_skirmish", d => mode == 0 || I(d, "human") == mode - 1,
						(d, own) => string.Format("{0}:{1}:{2}:{3}", S(d, "name"), S(d, "score"), own ? 1 : 0, S(d, "country")));
				}
			case "/scores/v11_scores_mayhem.php":
				{
					int mode = r.Int("mode");
					return Leaderboard(r, "post_score_mayhem", d => mode == 0 || I(d, "teams") == mode - 1,
						(d, own) => string.Format("{0}:{1}:{2}:{3}:{4}", S(d, "name"), S(d, "score"), own ? 1 : 0, S(d, "country"),
							int.TryParse(S(d, "platform"), out int plat) ? plat : 99));
				}
			case "/scores/v11_stats_defense.php": return DefenseStats(r.Need("userid"));
			case "/scores/v11_stats_skirmish.php": return SkirmishStats(r.Need("userid"));
			case "/scores/v11_stats_mayhem.php": return MayhemStats(r.Need("userid"));
			case "/scores/get_scores_against.php": r.Need("id"); return ScoresAgainst();

			case "/scores/post_rating.php": return Keep(r, "post_rating", "userid", "level_name", "rate");
			case "/scores/post_rating_userlevel.php": return Keep(r, "post_rating_userlevel", "userid", "levelid", "rate", "name");
			case "/scores/get_ratings_plus_plus_plus.php": return Ratings(r.Need("id"));
			case "/scores/log_disconnected.php":
				Keep(r, "log_disconnected", "userid", "rate");
				return Posts("log_disconnected").Count(d => d["userid"] == r.F["userid"]).ToString();

			case "/scores/save_user_level.php": return SaveLevel(r);
			case "/scores/upload_level_thumb.php": return UploadThumbs(r);
			case "/scores/get_level.php": return GetLevel(r);
			case "/scores/delete_level.php": return DeleteLevel(r);
			case "/scores/get_level_names.php":
				r.Need("userid");
				return string.Join(":", state.levels.Select(l => l.name));
			case "/scores/get_users_levels.php":
				{
					string user = r.Need("userid");
					bool all = r.Need("auth") == "ADMIN_AUTH_PLACEHOLDER";
					return LevelList(user, state.levels.Where(l => all || l.userid == user));
				}
			case "/scores/get_missing_thumbs.php":
				{
					string user = r.Need("userid");
					return LevelList(user, state.levels.Where(l => l.userid == user && !File.Exists(ThumbPath(l.id + ".jpg"))));
				}
			case "/scores/get_user_level_gallery.php": return LevelPage(r, state.levels.Where(l => l.status == 0));
			case "/scores/get_user_level_favourites.php":
				{
					List<int> favs = Favourites(r.Need("userid"));
					return LevelPage(r, state.levels.Where(l => favs.Contains(l.id)));
				}
			case "/scores/search_user_levels.php":
				{
					string term = r.Need("term");
					bool byAuthor = r.Int("author") == 1;
					return LevelPage(r, state.levels.Where(l => l.status == 0
						&& (byAuthor ? l.author : l.name).Contains(term, StringComparison.OrdinalIgnoreCase)));
				}
			case "/scores/user_level_favourites.php": return ChangeFavourite(r);

			case "/scores/get_level_themes.php": return ThemePage(r);
			case "/scores/get_theme_image.php": return ThemeImage(r);
		}
		throw new Fail(404, "Not Found");
	}

	#region Storage

	void Save()
	{
		string file = System.IO.Path.Combine(DataDir, "state.json");
		File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(state, json));
		File.Move(file + ".tmp", file, true);
	}

	List<Dictionary<string, string>> Posts(string kind)
	{
		if (!state.posts.TryGetValue(kind, out var list)) state.posts[kind] = list = new List<Dictionary<string, string>>();
		return list;
	}

	/// <summary>Keeps a posted form after checking the fields the server reads later.</summary>
	string Keep(Req r, string kind, params string[] needed)
	{
		foreach (string k in needed)
		{
			if (k == "userid" || k == "level_name" || k == "name") r.Need(k);
			else r.Int(k);
		}
		Posts(kind).Add(new Dictionary<string, string>(r.F));
		Save();
		return "OK";
	}

	static int I(Dictionary<string, string> d, string key) => int.TryParse(S(d, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;

	static string S(Dictionary<string, string> d, string key) => d.TryGetValue(key, out string v) ? v : string.Empty;

	static string Key(Dictionary<string, string> d, string key) => S(d, key).ToUpperInvariant();

	object ReadFile(string path)
	{
		if (!File.Exists(path)) throw new Fail(404, "Not Found");
		return File.ReadAllBytes(path);
	}

	string ReadSeedText(string name)
	{
		string path = System.IO.Path.Combine(SeedDir, name);
		if (!File.Exists(path)) throw new Fail(404, "Not Found");
		return File.ReadAllText(path);
	}

	string ThumbPath(string name) => System.IO.Path.Combine(DataDir, "thumbs", name);

	#endregion

	#region Scores and ratings

	/// <summary>
	/// "LEVEL:rows:page:count:rank:hasRank|" then one row per player (their best score, highest
	/// first) each followed by '|'. page is a page index; rank is the asking player's place.
	/// </summary>
	string Leaderboard(Req r, string kind, Func<Dictionary<string, string>, bool> keep, Func<Dictionary<string, string>, bool, string> row)
	{
		string user = r.Need("userid");
		string level = r.Need("level_name").ToUpperInvariant();
		int page = r.Int("page");
		int count = r.Int("count");
		List<Dictionary<string, string>> best = Posts(kind)
			.Where(d => Key(d, "level_name") == level && keep(d))
			.GroupBy(d => d["userid"])
			.Select(g => g.OrderByDescending(d => I(d, "score")).First())
			.OrderByDescending(d => I(d, "score"))
			.ToList();
		int rank = best.FindIndex(d => d["userid"] == user) + 1;
		List<Dictionary<string, string>> rows = best.Skip(page * count).Take(count).ToList();
		StringBuilder sb = new StringBuilder(string.Format("{0}:{1}:{2}:{3}:{4}:{5}|", level, rows.Count, page, count, rank, rank > 0 ? 1 : 0));
		foreach (var d in rows) sb.Append(row(d, d["userid"] == user)).Append('|');
		return sb.ToString();
	}

	/// <summary>Per level: games and total, best, worst and average score of the player's posts.</summary>
	static Dictionary<string, object> Totals(IGrouping<string, Dictionary<string, string>> g)
	{
		List<int> s = g.Select(d => I(d, "score")).ToList();
		return new Dictionary<string, object>
		{
			["level_name"] = g.Key, ["games"] = s.Count, ["t_score"] = s.Sum(), ["b_score"] = s.Max(), ["w_score"] = s.Min(), ["a_score"] = (int)s.Average()
		};
	}

	string DefenseStats(string user)
	{
		return JsonSerializer.Serialize(Posts("post_score").Where(d => d["userid"] == user).GroupBy(d => Key(d, "level_name")).Select(g =>
		{
			var t = Totals(g);
			string[] medals = { "bronze", "silver", "gold", "platinum" };
			for (int m = 0; m < 4; m++) t[medals[m]] = g.Count(d => I(d, "medal") == m + 1);
			// gmodeN counts the games played in game mode N-1 (Classic is gmode1).
			for (int m = 1; m <= 6; m++) t["gmode" + m] = g.Count(d => I(d, "gamemode") == m - 1);
			return t;
		}));
	}

	/// <summary>Vs-human list '|' vs-AI list; every value is a string as SkirmishStat has them.</summary>
	string SkirmishStats(string user)
	{
		var mine = Posts("post_score_skirmish").Where(d => d["userid"] == user).ToList();
		string List(int human) => JsonSerializer.Serialize(mine.Where(d => I(d, "human") == human).GroupBy(d => Key(d, "level_name")).Select(g =>
		{
			var t = Totals(g);
			int wins = g.Count(d => Outcome(d) > 0);
			t["perc"] = wins * 100 / g.Count();
			t["wins"] = wins;
			t["losses"] = g.Count(d => Outcome(d) < 0);
			t["draws"] = g.Count(d => Outcome(d) == 0);
			t["lives"] = g.Sum(d => I(d, "lives_left"));
			return t.ToDictionary(kv => kv.Key, kv => kv.Value.ToString());
		}));
		return List(1) + "|" + List(0);
	}

	/// <summary>A Skirmish game as the game's end page decides it: the side with no lives left loses to one with lives, else the higher score wins (lives_stolen is the opponent's lives left).</summary>
	static int Outcome(Dictionary<string, string> d) => (I(d, "lives_left") > 0) != (I(d, "lives_stolen") > 0)
		? (I(d, "lives_left") > 0 ? 1 : -1) : Math.Sign(I(d, "score") - I(d, "scoreagainst"));

	/// <summary>Individual list '|' teams list.</summary>
	string MayhemStats(string user)
	{
		var mine = Posts("post_score_mayhem").Where(d => d["userid"] == user).ToList();
		string List(int teams) => JsonSerializer.Serialize(mine.Where(d => I(d, "teams") == teams).GroupBy(d => Key(d, "level_name")).Select(g =>
		{
			var t = Totals(g);
			// win is the game's WinState: 1 lose, 2 draw, 3 win.
			t["wins"] = g.Count(d => I(d, "win") == 3);
			t["losses"] = g.Count(d => I(d, "win") == 1);
			t["draws"] = g.Count(d => I(d, "win") == 2);
			t["lives"] = g.Sum(d => I(d, "lives_lost"));
			return t;
		}));
		return List(0) + "|" + List(1);
	}

	/// <summary>"LEVEL:gamemode:best,..." — the best Defense score anyone posted per level and mode.</summary>
	string ScoresAgainst()
	{
		return string.Join(",", Posts("post_score").GroupBy(d => Key(d, "level_name") + ":" + I(d, "gamemode"))
			.Select(g => g.Key + ":" + g.Max(d => I(d, "score"))));
	}

	/// <summary>The latest rate of each player for each rated level (built-in by name, user levels by name and id).</summary>
	IEnumerable<(string level, int levelid, string user, int rate)> LatestRates()
	{
		return Posts("post_rating").Select(d => (Key(d, "level_name"), -1, d["userid"], I(d, "rate")))
			.Concat(Posts("post_rating_userlevel").Select(d => (Key(d, "name"), I(d, "levelid"), d["userid"], I(d, "rate"))))
			.GroupBy(x => (x.Item1, x.Item2, x.Item3)).Select(g => g.Last());
	}

	/// <summary>
	/// "skirmishRank|disconnects:disconnectRateSum|LEVEL:average:yourRate,...". The rank is the
	/// player's place by summed Skirmish score (0 when unplaced).
	/// </summary>
	string Ratings(string user)
	{
		List<string> players = Posts("post_score_skirmish").GroupBy(d => d["userid"])
			.OrderByDescending(g => g.Sum(d => I(d, "score"))).Select(g => g.Key).ToList();
		var logs = Posts("log_disconnected").Where(d => d["userid"] == user).ToList();
		string rates = string.Join(",", LatestRates().GroupBy(x => x.level).Select(g => string.Format(CultureInfo.InvariantCulture, "{0}:{1:0.##}:{2}",
			g.Key, g.Average(x => x.rate), g.Where(x => x.user == user).Select(x => x.rate).LastOrDefault())));
		return string.Format("{0}|{1}:{2}|{3}", players.IndexOf(user) + 1, logs.Count, logs.Sum(d => I(d, "rate")), rates);
	}

	#endregion

	#region User levels

	string SaveLevel(Req r)
	{
		string user = r.Need("userid");
		int id = r.Int("id");
		Level l;
		if (id < 0)
		{
			l = new Level { id = state.nextLevelId++, userid = user };
			state.levels.Add(l);
		}
		else
		{
			l = state.levels.Find(x => x.id == id);
			if (l == null) throw new Fail(404, "No level " + id);
			if (l.userid != user) throw new Fail(403, "Not your level");
		}
		l.name = r.Need("name");
		l.leveldata = r.Need("leveldata");
		l.placementdata = r.Opt("placementdata");
		l.author = r.Opt("author");
		l.type = r.Int("type");
		l.status = r.Int("status");
		float.TryParse(r.Opt("version"), NumberStyles.Float, CultureInfo.InvariantCulture, out l.version);
		l.platform = r.Opt("platform");
		l.date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		Save();
		return l.id.ToString();
	}

	/// <summary>Stores fileUpload (and fileUploadH) under the names the game gave them, e.g. 7.jpg and high_7.jpg.</summary>
	string UploadThumbs(Req r)
	{
		if (!r.Files.ContainsKey("fileUpload")) throw new Fail(400, "Missing file fileUpload");
		foreach (string k in new[] { "fileUpload", "fileUploadH" })
		{
			if (r.Files.TryGetValue(k, out var f)) File.WriteAllBytes(ThumbPath(System.IO.Path.GetFileName(f.file)), f.data);
		}
		return "OK";
	}

	string GetLevel(Req r)
	{
		int id = r.Int("levelid");
		Level l = state.levels.Find(x => x.id == id);
		if (l == null) throw new Fail(404, "Not Found");
		if (r.Opt("download") == "YES")
		{
			l.downloads++;
			Save();
		}
		return JsonSerializer.Serialize(Json(l, r.Opt("userid")));
	}

	string DeleteLevel(Req r)
	{
		int id = r.Int("levelid");
		Level l = state.levels.Find(x => x.id == id);
		if (l == null) throw new Fail(404, "Not Found");
		if (l.userid != r.Need("userid")) throw new Fail(403, "Not your level");
		state.levels.Remove(l);
		foreach (List<int> favs in state.favourites.Values) favs.Remove(id);
		File.Delete(ThumbPath(id + ".jpg"));
		File.Delete(ThumbPath("high_" + id + ".jpg"));
		Save();
		return "OK";
	}

	List<int> Favourites(string user)
	{
		if (!state.favourites.TryGetValue(user, out List<int> favs)) state.favourites[user] = favs = new List<int>();
		return favs;
	}

	/// <summary>Replies "ADD|index" or "REM|index" so the game reloads that page.</summary>
	string ChangeFavourite(Req r)
	{
		List<int> favs = Favourites(r.Need("userid"));
		int id = r.Int("id");
		string action = r.Need("action");
		int index = r.Int("index");
		if (action == "ADD")
		{
			if (!state.levels.Exists(x => x.id == id)) throw new Fail(404, "No level " + id);
			if (!favs.Contains(id)) favs.Add(id);
		}
		else if (action == "REM") favs.Remove(id);
		else throw new Fail(400, "Unknown action " + action);
		Save();
		return action + "|" + index;
	}

	int AverageRating(int levelid)
	{
		var rates = LatestRates().Where(x => x.levelid == levelid).ToList();
		return rates.Count > 0 ? (int)rates.Average(x => x.rate) : 0;
	}

	/// <summary>A level as the game's UserLevel reads it, seen by the given player.</summary>
	object Json(Level l, string user)
	{
		return new
		{
			l.id, l.name, own = l.userid == user ? 1 : 0, l.downloads, rating = AverageRating(l.id), l.status, l.author,
			l.leveldata, l.placementdata, l.version, l.type, favourite = Favourites(user ?? string.Empty).Contains(l.id), l.date
		};
	}

	/// <summary>A JSON array of levels, or "[false]" when there are none.</summary>
	string LevelList(string user, IEnumerable<Level> levels)
	{
		List<object> list = levels.Select(l => Json(l, user)).ToList();
		return list.Count > 0 ? JsonSerializer.Serialize(list) : "[false]";
	}

	/// <summary>Gallery-style page: type filter (mode of the level), order, and page as a row offset, 12 rows.</summary>
	string LevelPage(Req r, IEnumerable<Level> levels)
	{
		string user = r.Need("userid");
		int type = r.Int("type");
		int offset = r.Int("page");
		IEnumerable<Level> sorted = Sort(levels.Where(l => l.type == type), r.Need("order"), (l, key) => key switch
		{
			"NAME" => l.name.ToUpperInvariant(),
			"DOWNLOADS" => l.downloads,
			"DATE" => l.date,
			"RATING" => AverageRating(l.id),
			_ => throw new Fail(400, "Unknown order " + key)
		});
		return JsonSerializer.Serialize(sorted.Skip(offset).Take(PageItems).Select(l => Json(l, user)).ToList());
	}

	/// <summary>Sorts by an SQL-like order string such as "DOWNLOADS DESC, NAME ASC"; "*" keeps the stored order.</summary>
	static IEnumerable<T> Sort<T>(IEnumerable<T> items, string order, Func<T, string, IComparable> keyOf)
	{
		if (order.Trim() == "*") return items;
		IOrderedEnumerable<T> sorted = null;
		foreach (string clause in order.Split(','))
		{
			string[] words = clause.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) throw new Fail(400, "Bad order " + order);
			string key = words[0].ToUpperInvariant();
			bool desc = words.Length > 1 && words[1].ToUpperInvariant() == "DESC";
			Func<T, IComparable> f = x => keyOf(x, key);
			if (sorted == null) sorted = desc ? items.OrderByDescending(f) : items.OrderBy(f);
			else sorted = desc ? sorted.ThenByDescending(f) : sorted.ThenBy(f);
		}
		return sorted;
	}

	#endregion

	#region Themes, country

	List<Theme> Themes() => JsonSerializer.Deserialize<List<Theme>>(ReadSeedText("themes.json"), json);

	int Downloads(Theme t) => state.themeDownloads.TryGetValue(t.id, out int n) ? n : 0;

	string ThemePage(Req r)
	{
		r.Need("userid");
		int offset = r.Int("page");
		IEnumerable<Theme> sorted = Sort(Themes(), r.Need("order"), (t, key) => key switch
		{
			"NAME" => t.name.ToUpperInvariant(),
			"DOWNLOADS" => Downloads(t),
			"DATE" => t.date,
			_ => throw new Fail(400, "Unknown order " + key)
		});
		return JsonSerializer.Serialize(sorted.Skip(offset).Take(PageItems)
			.Select(t => new { t.id, t.name, own = "0", downloads = Downloads(t), t.author, t.filename }).ToList());
	}

	/// <summary>A file of the seed themes folder; the game asks for .jpg names, the seed holds PNGs.</summary>
	object ThemeFile(string name)
	{
		string dir = System.IO.Path.Combine(SeedDir, "themes");
		string path = System.IO.Path.Combine(dir, name);
		if (!File.Exists(path)) path = System.IO.Path.Combine(dir, System.IO.Path.GetFileNameWithoutExtension(name) + ".png");
		return ReadFile(path);
	}

	/// <summary>The full theme image, by id or else by the name at the end of the "image" address; counts a download.</summary>
	object ThemeImage(Req r)
	{
		int id = r.Int("id");
		string name = r.Need("image");
		name = name.Substring(name.LastIndexOf('/') + 1);
		Theme t = Themes().Find(x => x.id == id)
			?? Themes().Find(x => x.name.Replace(" ", "_").Equals(name, StringComparison.OrdinalIgnoreCase) || x.filename.Equals(name, StringComparison.OrdinalIgnoreCase));
		if (t == null) throw new Fail(404, "Not Found");
		object image = ThemeFile(t.filename + ".png");
		state.themeDownloads[t.id] = Downloads(t) + 1;
		Save();
		return image;
	}

	string Country() => ReadSeedText("country.txt").Trim();

	/// <summary>The geo lookup's XML: a Response element holding the caller's IP and CountryCode.</summary>
	string GeoIP(Req r)
	{
		return string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Response>\n <IP>{0}</IP>\n <CountryCode>{1}</CountryCode>\n</Response>\n", r.Remote, Country());
	}

	#endregion
}
