// Stand-in for Photon PUN (classic): PhotonNetwork. Every room operation, RPC and instantiation goes through Dispatch;
// online, the relay (PhotonLink) carries them to the other clients and what they send comes through Dispatch too.
// Offline mode stays in this process.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum ConnectionState
{
	Disconnected,
	Connecting,
	Connected
}

// Authenticated: connected and in the lobby; Joined: in a room.
public enum PeerState
{
	Disconnected,
	Connecting,
	Authenticated,
	Joined
}

public enum PhotonEventCode
{
	CreateRoom,
	JoinRoom,
	LeaveRoom,
	SetRoomVisible,
	Rpc,
	Instantiate,
	Destroy,
	// with the relay only
	Hello,
	Welcome,
	CreateRoomFailed,
	JoinRoomFailed,
	RemoveRPCs
}

// One room operation, RPC or instantiation. Client names the client it comes from, Actor its actor number.
public class PhotonEvent
{
	public PhotonEventCode Code;
	public string Client = PhotonNetwork.LocalClient;
	public int Actor = PhotonNetwork.player.ID;
	public string ActorName = PhotonNetwork.player.name;
	public double Timestamp = PhotonNetwork.time;
	// rooms
	public string Room;
	public bool Visible;
	public bool Open;
	public int MaxPlayers;
	public Hashtable Properties;
	// views
	public int ViewID;
	public string Method;
	public PhotonTargets Target;
	public object[] Args;        // RPC arguments or instantiation data
	public string Prefab;
	public Vector3 Position;
	public Quaternion Rotation;
}

public class NetworkingPeer
{
	// There is no network thread here.
	public void StopThread()
	{
	}
}

public static class PhotonNetwork
{
	internal const int MaxViewIds = 1000;
	internal static readonly string LocalClient = System.Guid.NewGuid().ToString();

	static bool offline;
	static ConnectionState state = ConnectionState.Disconnected;
	static Room currentRoom;
	static readonly List<Room> rooms = new List<Room>();          // the lobby's room list
	static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	static int lastViewSub;
	static Handler handler;

	public static readonly PhotonPlayer player = new PhotonPlayer(-1, "");
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
	public static bool autoCleanUpPlayerObjects = true;
	public static int sendRateOnSerialize = 10;
	public static bool isMessageQueueRunning = true;

	// Hidden persistent object that runs the delayed connect and, once a frame, hands what the relay sent to Dispatch.
	class Handler : UnityEngine.MonoBehaviour
	{
		void Update()
		{
			if (!PhotonLink.Open)
				return;
			PhotonEvent e;
			while (isMessageQueueRunning && PhotonLink.Open && (e = PhotonLink.Receive()) != null)
				Dispatch(e);
			PhotonLink.Pace();
		}
	}

	public static bool offlineMode
	{
		get { return offline; }
		set
		{
			if (value == offline)
				return;
			if (currentRoom != null)
				LeaveRoom();
			state = ConnectionState.Disconnected;
			PhotonLink.Close();
			offline = value;
			player.ID = value ? 1 : -1;
		}
	}

	public static ConnectionState connectionState
	{
		get { return offline ? ConnectionState.Connected : state; }
	}

	public static PeerState connectionStateDetailed
	{
		get
		{
			if (connectionState == ConnectionState.Connected)
				return currentRoom != null ? PeerState.Joined : PeerState.Authenticated;
			return state == ConnectionState.Connecting ? PeerState.Connecting : PeerState.Disconnected;
		}
	}

	public static bool connected { get { return connectionState == ConnectionState.Connected; } }

	public static double time { get { return PhotonLink.Open ? PhotonLink.Time : Time.realtimeSinceStartup; } }

	public static string playerName
	{
		get { return player.name; }
		set { player.name = value; }
	}

	public static Room room { get { return currentRoom; } }

	public static PhotonPlayer[] playerList
	{
		get { return currentRoom != null ? currentRoom.players.ToArray() : new PhotonPlayer[0]; }
	}

	public static bool isMasterClient
	{
		get { return offline || (currentRoom != null && currentRoom.master == player); }
	}

	public static void ConnectUsingSettings(string gameVersion)
	{
		state = ConnectionState.Connecting;
		if (handler == null)
		{
			GameObject go = new GameObject("PhotonMono");
			UnityEngine.Object.DontDestroyOnLoad(go);
			handler = go.AddComponent<Handler>();
		}
		handler.StartCoroutine(ConnectNextFrame());
	}

	static IEnumerator ConnectNextFrame()
	{
		yield return null;
		if (state != ConnectionState.Connecting)
			yield break;
		if (!PhotonLink.Connect())
		{
			state = ConnectionState.Disconnected;
			SendToAll("OnFailedToConnectToPhoton");
			yield break;
		}
		PhotonLink.Send(new PhotonEvent { Code = PhotonEventCode.Hello });   // Welcome puts this client in the lobby
	}

	public static void Disconnect()
	{
		if (currentRoom != null)
			LeaveRoom();
		state = ConnectionState.Disconnected;
		offline = false;
		player.ID = -1;
		PhotonLink.Close();
		rooms.Clear();
	}

	public static RoomInfo[] GetRoomList()
	{
		return rooms.FindAll(r => r.isVisible).ToArray();
	}

	public static void CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties, string[] propsToListInLobby)
	{
		if (!offline && FindRoom(roomName) != null)
		{
			SendToAll("OnPhotonCreateRoomFailed");
			return;
		}
		PhotonEvent e = new PhotonEvent
		{
			Code = PhotonEventCode.CreateRoom,
			Room = roomName ?? System.Guid.NewGuid().ToString(),
			Visible = isVisible,
			Open = isOpen,
			MaxPlayers = maxPlayers,
			Properties = customRoomProperties,
			Actor = 1
		};
		// Online the relay hands out the actor number and sends the room back to every client.
		if (offline)
			Dispatch(e);
		else
			PhotonLink.Send(e);
	}

	public static void JoinRoom(string roomName)
	{
		Room r = FindRoom(roomName);
		if (r == null || !r.open || r.playerCount >= r.maxPlayers)
		{
			SendToAll("OnPhotonJoinRoomFailed");
			return;
		}
		PhotonEvent e = new PhotonEvent { Code = PhotonEventCode.JoinRoom, Room = roomName, Actor = r.nextActor };
		if (offline)
			Dispatch(e);
		else
			PhotonLink.Send(e);
	}

	public static void LeaveRoom()
	{
		if (currentRoom != null)
			Dispatch(new PhotonEvent { Code = PhotonEventCode.LeaveRoom, Room = currentRoom.name });
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
	{
		return Spawn(prefabName, position, rotation, data, player.ID);
	}

	// Owned by the room (isMine on the master client); only the master may make one.
	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
	{
		if (!isMasterClient)
			return null;
		return Spawn(prefabName, position, rotation, data, 0);
	}

	static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerId)
	{
		int id = AllocateViewID(ownerId);
		Dispatch(new PhotonEvent { Code = PhotonEventCode.Instantiate, ViewID = id, Prefab = prefabName, Position = position, Rotation = rotation, Args = data });
		PhotonView view;
		return views.TryGetValue(id, out view) ? view.gameObject : null;
	}

	public static void Destroy(GameObject go)
	{
		PhotonView view = go.GetComponent<PhotonView>();
		if (view == null || view.viewID == 0)
			UnityEngine.Object.Destroy(go);
		else
			Dispatch(new PhotonEvent { Code = PhotonEventCode.Destroy, ViewID = view.viewID });
	}

	public static void RemoveAllInstantiatedObjects(PhotonPlayer owner)
	{
		foreach (PhotonView view in new List<PhotonView>(views.Values))
			if (view != null && view.instantiated && view.ownerId == owner.ID)
				Dispatch(new PhotonEvent { Code = PhotonEventCode.Destroy, ViewID = view.viewID });
	}

	// The relay keeps the room's buffered RPCs for joiners; these drop the ones the player sent.
	public static void RemoveAllBufferedMessages(PhotonPlayer owner)
	{
		RemoveRPCs(owner);
	}

	public static void RemoveRPCs(PhotonPlayer owner)
	{
		if (!offline && currentRoom != null)
			PhotonLink.Send(new PhotonEvent { Code = PhotonEventCode.RemoveRPCs, Room = currentRoom.name, Actor = owner.ID });
	}

	// Outgoing traffic per group; the events sent meanwhile are this client's own, so they go out as they come.
	public static void SetSendingEnabled(int group, bool enabled)
	{
	}

	// A free view id in this player's range.
	public static int AllocateViewID()
	{
		return AllocateViewID(player.ID);
	}

	internal static int AllocateViewID(int ownerId)
	{
		int id;
		do
		{
			lastViewSub = lastViewSub % (MaxViewIds - 1) + 1;
			id = ownerId * MaxViewIds + lastViewSub;
		} while (views.ContainsKey(id));
		return id;
	}

	internal static void RegisterView(PhotonView view, int oldId, int newId)
	{
		PhotonView known;
		if (oldId != 0 && views.TryGetValue(oldId, out known) && (object)known == view)
			views.Remove(oldId);
		if (newId != 0)
			views[newId] = view;
	}

	internal static void UnregisterView(PhotonView view)
	{
		RegisterView(view, view.viewID, 0);
	}

	internal static PhotonPlayer FindPlayer(int id)
	{
		if (id == player.ID)
			return player;
		return currentRoom != null ? currentRoom.Find(id) : null;
	}

	static Room FindRoom(string name)
	{
		Room r = rooms.Find(x => x.name == name);
		if (r == null && currentRoom != null && currentRoom.name == name)
			r = currentRoom;    // the offline room is not in the lobby list
		return r;
	}

	// The one way in for room operations, RPCs and instantiations. It applies the event here and
	// online sends this client's own to the relay, which forwards them; the receiving side passes
	// them to Dispatch too (events from another client have another Client).
	public static void Dispatch(PhotonEvent e)
	{
		bool mine = e.Client == LocalClient;
		if (mine && !offline && e.Code >= PhotonEventCode.LeaveRoom && e.Code <= PhotonEventCode.Destroy)
			PhotonLink.Send(e);
		Room r = FindRoom(e.Room);
		PhotonPlayer p;
		PhotonView view;
		switch (e.Code)
		{
		case PhotonEventCode.CreateRoom:
			r = new Room { name = e.Room, maxPlayers = e.MaxPlayers, isVisible = e.Visible, open = e.Open };
			r.customProperties = e.Properties != null ? new Hashtable(e.Properties) : new Hashtable();
			if (!(mine && offline))
				rooms.Add(r);
			r.master = Enter(r, e, mine);
			if (mine)
			{
				SendToAll("OnCreatedRoom");
				SendToAll("OnJoinedRoom");
			}
			RoomListChanged();
			break;

		case PhotonEventCode.JoinRoom:
			if (r == null)
				break;
			p = Enter(r, e, mine);
			if (mine)
				SendToAll("OnJoinedRoom");
			else if (r == currentRoom)
				SendToAll("OnPhotonPlayerConnected", p);
			RoomListChanged();
			break;

		case PhotonEventCode.LeaveRoom:
			if (r == null || (p = r.Find(e.Actor)) == null)
				break;
			r.players.Remove(p);
			PhotonPlayer oldMaster = r.master;
			if (r.players.Count == 0)
				rooms.Remove(r);
			else if (r.master == p)
			{
				r.master = r.players[0];    // the lowest actor number takes over
				foreach (PhotonPlayer x in r.players)
					if (x.ID < r.master.ID)
						r.master = x;
			}
			if (mine)
			{
				currentRoom = null;
				player.ID = offline ? 1 : -1;
			}
			else if (r == currentRoom)
			{
				if (autoCleanUpPlayerObjects)
					foreach (PhotonView v in new List<PhotonView>(views.Values))
						if (v != null && v.instantiated && v.ownerId == p.ID)
							UnityEngine.Object.Destroy(v.gameObject);
				SendToAll("OnPhotonPlayerDisconnected", p);
				if (r.master != oldMaster)
					SendToAll("OnMasterClientSwitched", r.master);
			}
			RoomListChanged();
			break;

		case PhotonEventCode.SetRoomVisible:
			if (r == null)
				break;
			r.isVisible = e.Visible;
			RoomListChanged();
			break;

		case PhotonEventCode.Rpc:
			bool toMe = e.Target == PhotonTargets.All || e.Target == PhotonTargets.AllBuffered
				|| (e.Target == PhotonTargets.MasterClient && isMasterClient)
				|| (e.Target == PhotonTargets.Others && !mine);
			if (!toMe || !views.TryGetValue(e.ViewID, out view) || view == null)
				break;
			foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
				Call(mb, e.Method, e.Args ?? new object[0], true, e.Timestamp);
			break;

		case PhotonEventCode.Instantiate:
			GameObject prefab = Resources.Load(e.Prefab, typeof(GameObject)) as GameObject;
			if (prefab == null)
			{
				Debug.LogError("PhotonNetwork.Instantiate: no prefab in Resources named " + e.Prefab);
				break;
			}
			if (prefab.GetComponent<PhotonView>() == null)
				prefab.AddComponent<PhotonView>();
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, e.Position, e.Rotation);
			view = go.GetComponent<PhotonView>();
			view.viewID = e.ViewID;
			view.instantiationData = e.Args;
			view.instantiated = true;
			object[] info = { new PhotonMessageInfo(e.Timestamp) };
			foreach (UnityEngine.MonoBehaviour mb in go.GetComponents<UnityEngine.MonoBehaviour>())
				Call(mb, "OnPhotonInstantiate", info, false, e.Timestamp);
			break;

		case PhotonEventCode.Destroy:
			if (!views.TryGetValue(e.ViewID, out view))
				break;
			views.Remove(e.ViewID);
			if (view != null)
				UnityEngine.Object.Destroy(view.gameObject);
			break;

		case PhotonEventCode.Welcome:
			state = ConnectionState.Connected;   // and in the lobby; the room list follows
			rooms.Clear();
			SendToAll("OnReceivedRoomListUpdate");
			break;

		case PhotonEventCode.CreateRoomFailed:
			SendToAll("OnPhotonCreateRoomFailed");
			break;

		case PhotonEventCode.JoinRoomFailed:
			SendToAll("OnPhotonJoinRoomFailed");
			break;
		}
	}

	// Puts the event's actor into the room; this client's own player when the event is ours.
	static PhotonPlayer Enter(Room r, PhotonEvent e, bool mine)
	{
		PhotonPlayer p = mine ? player : new PhotonPlayer(e.Actor, e.ActorName);
		p.ID = e.Actor;
		r.players.Add(p);
		if (r.nextActor <= e.Actor)
			r.nextActor = e.Actor + 1;
		if (mine)
			currentRoom = r;
		return p;
	}

	// Clients in the lobby hear about changes to the room list.
	static void RoomListChanged()
	{
		if (!offline && state == ConnectionState.Connected && currentRoom == null)
			SendToAll("OnReceivedRoomListUpdate");
	}

	// A PUN callback goes to every MonoBehaviour in the scene that has the method.
	static void SendToAll(string method, params object[] args)
	{
		foreach (UnityEngine.MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
			Call(mb, method, args, false, time);
	}

	// Calls the method of that name whose parameters take args (an RPC method may also take a
	// trailing PhotonMessageInfo); a returned IEnumerator is started as a coroutine.
	static void Call(UnityEngine.MonoBehaviour mb, string method, object[] args, bool rpc, double timestamp)
	{
		if (mb == null)
			return;
		for (System.Type t = mb.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != method || (rpc && !m.IsDefined(typeof(RPCAttribute), true)))
					continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] a = args;
				if (rpc && ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo))
				{
					a = new object[ps.Length];
					args.CopyTo(a, 0);
					a[args.Length] = new PhotonMessageInfo(timestamp);
				}
				if (!Fits(ps, a))
					continue;
				object result = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, a, null);
				if (result is IEnumerator)
					mb.StartCoroutine((IEnumerator)result);
				return;
			}
		}
	}

	static bool Fits(ParameterInfo[] ps, object[] args)
	{
		if (ps.Length != args.Length)
			return false;
		for (int i = 0; i < ps.Length; i++)
			if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i]))
				return false;
		return true;
	}
}
