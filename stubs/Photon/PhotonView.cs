// Stand-in for Photon PUN (classic): the view component, the Photon.MonoBehaviour base, [RPC], players, rooms and message info.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Photon
{
	// Base class of the game's networked behaviours; photonView is the PhotonView on the same object.
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView
		{
			get
			{
				// Scene objects got their PhotonView in the editor; here one is added on first use.
				PhotonView view = GetComponent<PhotonView>();
				if (view == null)
					view = gameObject.AddComponent<PhotonView>();
				return view;
			}
		}
	}
}

// Marks a method that photonView.RPC may call by name.
[AttributeUsage(AttributeTargets.Method)]
public class RPCAttribute : Attribute
{
}

public enum PhotonTargets
{
	All,
	Others,
	MasterClient,
	AllBuffered
}

public class PhotonMessageInfo
{
	public double timestamp { get; private set; }

	internal PhotonMessageInfo(double timestamp)
	{
		this.timestamp = timestamp;
	}
}

public class PhotonPlayer
{
	// Actor number in the current room (-1 outside a room, 1 in offline mode).
	public int ID { get; internal set; }
	public string name { get; internal set; }

	internal PhotonPlayer(int id, string name)
	{
		ID = id;
		this.name = name;
	}
}

public class RoomInfo
{
	internal List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal bool isVisible;
	internal bool open;

	public string name { get; internal set; }
	public int maxPlayers { get; internal set; }
	public int playerCount { get { return players.Count; } }
}

public class Room : RoomInfo
{
	internal PhotonPlayer master;
	internal int nextActor = 1;

	public Hashtable customProperties { get; internal set; }

	// Hides the room from the lobby list (goes to every client of the room).
	public bool visible
	{
		get { return isVisible; }
		set { PhotonNetwork.Dispatch(new PhotonEvent { Code = PhotonEventCode.SetRoomVisible, Room = name, Visible = value }); }
	}

	internal PhotonPlayer Find(int id)
	{
		return players.Find(p => p.ID == id);
	}
}

// Network identity of a GameObject: viewID (owner's actor number * 1000 + n; 0..999 are scene views),
// the data it was instantiated with, and RPC.
public class PhotonView : UnityEngine.MonoBehaviour
{
	int id;
	internal int ownerId;
	internal bool instantiated;   // made by PhotonNetwork.Instantiate/InstantiateSceneObject

	public object[] instantiationData;

	public int viewID
	{
		get { return id; }
		set
		{
			PhotonNetwork.RegisterView(this, id, value);
			id = value;
			ownerId = value / PhotonNetwork.MaxViewIds;
		}
	}

	// null for a scene view
	public PhotonPlayer owner { get { return PhotonNetwork.FindPlayer(ownerId); } }

	public bool isMine
	{
		get { return ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient); }
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (id == 0)
			viewID = PhotonNetwork.AllocateViewID(0);
		PhotonNetwork.Dispatch(new PhotonEvent { Code = PhotonEventCode.Rpc, ViewID = id, Method = methodName, Target = target, Args = parameters });
	}

	void OnDestroy()
	{
		PhotonNetwork.UnregisterView(this);
	}
}
