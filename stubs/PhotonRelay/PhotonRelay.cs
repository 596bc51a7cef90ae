// Stand-in for the Photon game server: a relay on 127.0.0.1 between the Photon stand-ins of several Players.
// It keeps the lobby's room list, hands out actor numbers and the master client, forwards each event to the
// other clients, keeps a room's buffered RPCs and instantiations for a joiner and turns a dropped connection
// into a leave. One event a line, as JSON objects the Photon stand-in writes (Code, Client, Actor, Room, ...);
// the relay reads only the fields it keeps and passes the rest on as they came.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class PhotonRelay
{
	readonly object gate = new object();
	readonly Stopwatch clock = Stopwatch.StartNew();
	readonly List<Client> clients = new List<Client>();
	readonly List<Room> rooms = new List<Room>();
	TcpListener listener;
	bool log;

	public int Port { get; private set; }

	class Client
	{
		public TcpClient Tcp;
		public StreamWriter Writer;
		public string Id;
		public string Name;
		public int Actor;
		public Room Room;
	}

	class Room
	{
		public string Name;
		public JsonObject Created;      // the CreateRoom event: visibility, size and properties
		public Client Master;
		public int NextActor = 1;
		public List<Client> Players = new List<Client>();
		public List<JsonObject> Buffer = new List<JsonObject>();
	}

	// PHOTON_SERVER (host:port) or the first argument names the port; 5055 by default.
	public static void Main(string[] args)
	{
		string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "";
		int port = setting.Length > 0 ? int.Parse(setting.Substring(setting.LastIndexOf(':') + 1)) : 5055;
		PhotonRelay relay = Start(port);
		relay.log = true;
		Console.WriteLine("PhotonRelay listening on 127.0.0.1:{0}", relay.Port);
		Thread.Sleep(Timeout.Infinite);
	}

	/// <summary>Starts listening on 127.0.0.1:port (0 picks a free port).</summary>
	public static PhotonRelay Start(int port)
	{
		PhotonRelay r = new PhotonRelay();
		r.listener = new TcpListener(IPAddress.Loopback, port);
		r.listener.Start();
		r.Port = ((IPEndPoint)r.listener.LocalEndpoint).Port;
		new Thread(r.Accept) { IsBackground = true, Name = "PhotonRelay" }.Start();
		return r;
	}

	void Accept()
	{
		while (true)
		{
			TcpClient tcp;
			try { tcp = listener.AcceptTcpClient(); }
			catch (Exception) { return; }
			tcp.NoDelay = true;
			Client c = new Client { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
			lock (gate) clients.Add(c);
			new Thread(() => Serve(c)) { IsBackground = true }.Start();
		}
	}

	void Serve(Client c)
	{
		try
		{
			StreamReader reader = new StreamReader(c.Tcp.GetStream(), Encoding.UTF8);
			string line;
			while ((line = reader.ReadLine()) != null)
				lock (gate) Handle(c, JsonNode.Parse(line).AsObject());
		}
		catch (Exception e)
		{
			if (log) Console.WriteLine("client {0}: {1}", c.Name, e.Message);
		}
		lock (gate)
		{
			clients.Remove(c);
			if (c.Room != null)
			{
				JsonObject leave = Stamp(new JsonObject { ["Code"] = "LeaveRoom", ["Room"] = c.Room.Name, ["Timestamp"] = Now() }, c);
				Leave(c);
				SendAll(leave, null);
			}
		}
		c.Tcp.Close();
	}

	double Now()
	{
		return clock.Elapsed.TotalSeconds;
	}

	void Handle(Client c, JsonObject e)
	{
		string code = (string)e["Code"];
		Room room = rooms.Find(r => r.Name == (string)e["Room"]);
		if (log) Console.WriteLine("{0} {1} {2} {3}", c.Name ?? (string)e["ActorName"], code, (string)e["Room"] ?? "", (string)e["Method"] ?? "");
		switch (code)
		{
		case "Hello":
			// The clock, then the lobby as this client would have seen it made: each room created by its master, then its other players joining.
			c.Id = (string)e["Client"];
			Send(c, new JsonObject { ["Code"] = "Welcome", ["Timestamp"] = Now() });
			foreach (Room r in rooms)
			{
				JsonObject created = (JsonObject)r.Created.DeepClone();
				Stamp(created, r.Master);
				Send(c, created);
				foreach (Client p in r.Players.Where(p => p != r.Master))
					Send(c, Stamp(new JsonObject { ["Code"] = "JoinRoom", ["Room"] = r.Name }, p));
			}
			break;

		case "CreateRoom":
			if (room != null || c.Room != null)
			{
				Send(c, new JsonObject { ["Code"] = "CreateRoomFailed" });
				break;
			}
			room = new Room { Name = (string)e["Room"], Created = e, Master = c };
			rooms.Add(room);
			Enter(c, room, e);
			SendAll(e, null);
			break;

		case "JoinRoom":
			if (room == null || c.Room != null || !(bool)room.Created["Open"] || room.Players.Count >= (int)room.Created["MaxPlayers"])
			{
				Send(c, new JsonObject { ["Code"] = "JoinRoomFailed" });
				break;
			}
			Enter(c, room, e);
			SendAll(e, null);
			foreach (JsonObject b in room.Buffer)
				Send(c, b);
			break;

		case "LeaveRoom":
			if (c.Room == null)
				break;
			Leave(c);
			SendAll(e, c);
			break;

		case "SetRoomVisible":
			if (room == null)
				break;
			room.Created["Visible"] = (bool)e["Visible"];
			SendAll(e, c);
			break;

		case "Rpc":
		case "Instantiate":
		case "Destroy":
			if (c.Room == null)
				break;
			if (code == "Instantiate" || (code == "Rpc" && (string)e["Target"] == "AllBuffered"))
				c.Room.Buffer.Add(e);
			else if (code == "Destroy")
				c.Room.Buffer.RemoveAll(b => (string)b["Code"] == "Instantiate" && (int)b["ViewID"] == (int)e["ViewID"]);
			foreach (Client p in c.Room.Players)
				if (p != c)
					Send(p, e);
			break;

		case "RemoveRPCs":
			if (c.Room != null)
				c.Room.Buffer.RemoveAll(b => (string)b["Code"] == "Rpc" && (int)b["Actor"] == (int)e["Actor"]);
			break;
		}
	}

	// The client takes the room's next actor number; the event carries it to every client.
	void Enter(Client c, Room room, JsonObject e)
	{
		c.Actor = room.NextActor++;
		c.Name = (string)e["ActorName"];
		c.Room = room;
		room.Players.Add(c);
		Stamp(e, c);
	}

	// The room loses the client; the lowest actor number left becomes master, as every client works out too.
	void Leave(Client c)
	{
		Room room = c.Room;
		c.Room = null;
		room.Players.Remove(c);
		if (room.Players.Count == 0)
			rooms.Remove(room);
		else if (room.Master == c)
			room.Master = room.Players.OrderBy(p => p.Actor).First();
	}

	static JsonObject Stamp(JsonObject e, Client c)
	{
		e["Client"] = c.Id;
		e["Actor"] = c.Actor;
		e["ActorName"] = c.Name;
		return e;
	}

	// Room list changes go to every client, in the lobby or in a room.
	void SendAll(JsonObject e, Client except)
	{
		foreach (Client p in clients)
			if (p != except)
				Send(p, e);
	}

	void Send(Client c, JsonObject e)
	{
		try { c.Writer.WriteLine(e.ToJsonString()); }
		catch (Exception) { c.Tcp.Close(); }
	}
}
