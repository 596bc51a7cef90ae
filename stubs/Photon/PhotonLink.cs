// Stand-in for Photon PUN (classic): the connection to the relay (stubs/PhotonRelay) at PHOTON_SERVER
// (host:port, default 127.0.0.1:5055). Events go out as one JSON object a line; what arrives waits in a
// queue that PhotonNetwork hands to Dispatch once a frame. Players travel as actor numbers.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// Connect splits host and port at the last colon, opens a TCP client and starts a background
/// thread that queues each received line until the stream ends or throws; Close drops the socket
/// and any lines still queued. Send and Receive turn an event into one JSON object and back,
/// wrapping each value that is not a string or boolean in a one-key object so its type survives,
/// and Receive sets the relay clock from the Welcome event. Unlike the Photon library, which speaks
/// its own binary protocol, none of this is Photon's wire format.
/// </summary>
internal static class PhotonLink
{
	static TcpClient tcp;
	static StreamWriter writer;
	static readonly ConcurrentQueue<string> incoming = new ConcurrentQueue<string>();
	static readonly Stopwatch wall = Stopwatch.StartNew();
	static double clockOffset;   // relay clock minus wall clock
	static double pacedFrom;     // game time less wall time when the link opened

	public static bool Open { get { return tcp != null; } }

	// The relay's clock, in seconds.
	public static double Time { get { return wall.Elapsed.TotalSeconds + clockOffset; } }

	public static bool Connect()
	{
		string setting = Environment.GetEnvironmentVariable("PHOTON_SERVER");
		if (string.IsNullOrEmpty(setting))
			setting = "127.0.0.1:5055";
		int colon = setting.LastIndexOf(':');
		TcpClient c = new TcpClient { NoDelay = true };
		try
		{
			c.Connect(setting.Substring(0, colon), int.Parse(setting.Substring(colon + 1)));
		}
		catch (SocketException)
		{
			c.Dispose();
			return false;
		}
		tcp = c;
		writer = new StreamWriter(c.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
		StreamReader reader = new StreamReader(c.GetStream(), Encoding.UTF8);
		new System.Threading.Thread(() => {
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
					incoming.Enqueue(line);
			}
			catch (Exception)
			{
			}
		}) { IsBackground = true, Name = "PhotonLink" }.Start();
		pacedFrom = UnityEngine.Time.realtimeSinceStartup - wall.Elapsed.TotalSeconds;
		return true;
	}

	public static void Close()
	{
		if (tcp != null)
			tcp.Close();
		tcp = null;
		writer = null;
		string dropped;
		while (incoming.TryDequeue(out dropped))
		{
		}
	}

	public static void Send(PhotonEvent e)
	{
		if (writer == null)
			return;
		JsonObject o = new JsonObject
		{
			["Code"] = e.Code.ToString(), ["Client"] = e.Client, ["Actor"] = e.Actor, ["ActorName"] = e.ActorName,
			["Timestamp"] = e.Timestamp, ["Room"] = e.Room, ["Visible"] = e.Visible, ["Open"] = e.Open,
			["MaxPlayers"] = e.MaxPlayers, ["ViewID"] = e.ViewID, ["Method"] = e.Method, ["Target"] = e.Target.ToString(),
			["Prefab"] = e.Prefab, ["Position"] = Encode(e.Position), ["Rotation"] = Encode(e.Rotation)
		};
		if (e.Properties != null)
		{
			JsonObject props = new JsonObject();
			foreach (DictionaryEntry p in e.Properties)
				props[p.Key.ToString()] = Encode(p.Value);
			o["Properties"] = props;
		}
		if (e.Args != null)
		{
			JsonArray args = new JsonArray();
			foreach (object a in e.Args)
				args.Add(Encode(a));
			o["Args"] = args;
		}
		try
		{
			writer.WriteLine(o.ToJsonString());
		}
		catch (IOException)
		{
		}
	}

	// The next event from the relay, its players looked up in the room as it stands now.
	public static PhotonEvent Receive()
	{
		string line;
		if (!incoming.TryDequeue(out line))
			return null;
		JsonObject o = JsonNode.Parse(line).AsObject();
		PhotonEvent e = new PhotonEvent
		{
			Code = Enum.Parse<PhotonEventCode>((string)o["Code"]),
			Client = (string)o["Client"], Actor = (int?)o["Actor"] ?? 0, ActorName = (string)o["ActorName"],
			Timestamp = (double?)o["Timestamp"] ?? 0, Room = (string)o["Room"], Visible = (bool?)o["Visible"] ?? false,
			Open = (bool?)o["Open"] ?? false, MaxPlayers = (int?)o["MaxPlayers"] ?? 0, ViewID = (int?)o["ViewID"] ?? 0,
			Method = (string)o["Method"], Prefab = (string)o["Prefab"]
		};
		if (o["Target"] != null)
			e.Target = Enum.Parse<PhotonTargets>((string)o["Target"]);
		if (o["Position"] != null)
			e.Position = (Vector3)Decode(o["Position"]);
		if (o["Rotation"] != null)
			e.Rotation = (Quaternion)Decode(o["Rotation"]);
		if (o["Properties"] is JsonObject props)
		{
			e.Properties = new Hashtable();
			foreach (var p in props)
				e.Properties[p.Key] = Decode(p.Value);
		}
		if (o["Args"] is JsonArray args)
		{
			e.Args = new object[args.Count];
			for (int i = 0; i < args.Count; i++)
				e.Args[i] = Decode(args[i]);
		}
		if (e.Code == PhotonEventCode.Welcome)
			clockOffset = e.Timestamp - wall.Elapsed.TotalSeconds;
		return e;
	}

	// A networked game runs in real time: the frame waits while game time is ahead of the wall clock.
	public static void Pace()
	{
		double ahead = UnityEngine.Time.realtimeSinceStartup - pacedFrom - wall.Elapsed.TotalSeconds;
		if (ahead > 0)
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(Math.Min(ahead, 1)));
	}

	// A value with its type: JSON's own for strings and booleans, else a one-key object.
	static JsonNode Encode(object v)
	{
		if (v == null || v is string || v is bool)
			return JsonValue.Create(v);
		if (v is int)
			return new JsonObject { ["i"] = (int)v };
		if (v is float)
			return new JsonObject { ["f"] = (float)v };
		if (v is double)
			return new JsonObject { ["d"] = (double)v };
		if (v is Vector3 p)
			return new JsonObject { ["v3"] = new JsonArray(p.x, p.y, p.z) };
		if (v is Quaternion q)
			return new JsonObject { ["q"] = new JsonArray(q.x, q.y, q.z, q.w) };
		if (v is int[] ints)
		{
			JsonArray a = new JsonArray();
			foreach (int i in ints)
				a.Add(i);
			return new JsonObject { ["ia"] = a };
		}
		if (v is PhotonPlayer player)
			return new JsonObject { ["p"] = player.ID };
		throw new ArgumentException("PhotonNetwork cannot send a " + v.GetType().Name);
	}

	static object Decode(JsonNode n)
	{
		if (n == null)
			return null;
		if (n is JsonValue value)
			return value.TryGetValue(out bool b) ? b : (string)value;
		JsonObject o = n.AsObject();
		JsonArray a;
		if (o["i"] != null)
			return (int)o["i"];
		if (o["f"] != null)
			return (float)o["f"];
		if (o["d"] != null)
			return (double)o["d"];
		if ((a = o["v3"] as JsonArray) != null)
			return new Vector3((float)a[0], (float)a[1], (float)a[2]);
		if ((a = o["q"] as JsonArray) != null)
			return new Quaternion((float)a[0], (float)a[1], (float)a[2], (float)a[3]);
		if ((a = o["ia"] as JsonArray) != null)
		{
			int[] ints = new int[a.Count];
			for (int i = 0; i < ints.Length; i++)
				ints[i] = (int)a[i];
			return ints;
		}
		return PhotonNetwork.FindPlayer((int)o["p"]);
	}
}
