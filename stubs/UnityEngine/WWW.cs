// Stand-in for the Unity engine: WWW and WWWForm doing real HTTP, every web address sent to the GAME_SERVER base address.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		internal readonly List<(string field, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			files.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		// Form fields alone go url-encoded; with binary data the form goes as multipart.
		internal HttpContent ToContent()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			MultipartFormDataContent m = new MultipartFormDataContent();
			// Names quoted, as Unity sends them
			foreach (KeyValuePair<string, string> f in fields) m.Add(new StringContent(f.Value), "\"" + f.Key + "\"");
			foreach (var f in files)
			{
				ByteArrayContent b = new ByteArrayContent(f.data);
				b.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mimeType);
				m.Add(b, "\"" + f.field + "\"", "\"" + f.fileName + "\"");
			}
			return m;
		}
	}

	// The request starts when constructed and runs on a background task; a coroutine yielding it waits until it is done.
	// Frames take no real time here, so the next frame waits for the requests started before it: a reply is there one frame on.
	public class WWW : YieldInstruction, IEngineWaitable, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static readonly List<Task> inFlight = new List<Task>();

		internal static void InternalAwaitPending()
		{
			Task[] all;
			lock (inFlight) { all = inFlight.ToArray(); inFlight.Clear(); }
			Task.WaitAll(all);
		}

		readonly Task task;
		byte[] _bytes = new byte[0];
		string _error;
		Dictionary<string, string> _headers = new Dictionary<string, string>();

		public string url { get; private set; }

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			HttpRequestMessage req = new HttpRequestMessage(form != null ? HttpMethod.Post : HttpMethod.Get, Redirect(url));
			if (form != null) req.Content = form.ToContent();
			task = Task.Run(() => Send(req));
			lock (inFlight) inFlight.Add(task);
		}

		// http(s) addresses keep their path and query but go to the game's server.
		internal static string Redirect(string url)
		{
			Uri u;
			if (!Uri.TryCreate(url, UriKind.Absolute, out u) || (u.Scheme != "http" && u.Scheme != "https")) return url;
			string baseAddress = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(baseAddress)) baseAddress = "http://127.0.0.1:8585";
			return baseAddress.TrimEnd('/') + u.PathAndQuery;
		}

		async Task Send(HttpRequestMessage req)
		{
			try
			{
				using (HttpResponseMessage res = await client.SendAsync(req).ConfigureAwait(false))
				{
					byte[] body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					Dictionary<string, string> h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var kv in res.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
					foreach (var kv in res.Content.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
					h["STATUS"] = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase;
					_headers = h;
					_bytes = body;
					if (!res.IsSuccessStatusCode) _error = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				Exception inner = e;
				while (inner.InnerException != null) inner = inner.InnerException;
				_error = inner.Message;
			}
			finally { req.Dispose(); }
		}

		public bool isDone { get { return task.IsCompleted; } }
		bool IEngineWaitable.EngineIsDone { get { return task.IsCompleted; } }
		public float progress { get { return isDone ? 1f : 0f; } }

		// Reading the result before the request is done waits for it.
		void Finish() { task.Wait(); }

		public string error { get { Finish(); return _error; } }
		public byte[] bytes { get { Finish(); return _bytes; } }
		public string text { get { Finish(); return Encoding.UTF8.GetString(_bytes); } }
		public Dictionary<string, string> responseHeaders { get { Finish(); return _headers; } }

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				LoadImageIntoTexture(t);
				return t;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (tex != null && !tex.LoadImage(bytes)) tex.SetErrorImage();
		}

		public void Dispose() { }
	}
}
