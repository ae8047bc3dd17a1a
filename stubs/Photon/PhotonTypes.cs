// Stand-in for the Photon PUN (classic) client types, written from the calls in src/; not Exit Games' code.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
	public class Hashtable : System.Collections.Hashtable
	{
	}
}

namespace Photon
{
	public class PunBehaviour : UnityEngine.MonoBehaviour
	{
		PhotonView view;

		public PhotonView photonView
		{
			get
			{
				if (!view || view.gameObject != gameObject)
					view = GetComponent<PhotonView>();
				return view;
			}
		}
	}
}

public enum ConnectionState { Disconnected, Connecting, Connected }

public enum PhotonTargets { All, MasterClient, AllBuffered, OthersBuffered }

public class PunRPC : Attribute
{
}

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions
{
	public int maxPlayers;
	public Hashtable customRoomProperties;
}

public class RoomInfo
{
	public string name;
	public int maxPlayers;
	public Hashtable customProperties = new Hashtable();
	internal bool isOpen = true;
	internal int count;

	// Setting it on the joined room reaches the server, the lobby and every client in the room.
	public bool open
	{
		get { return isOpen; }
		set
		{
			isOpen = value;
			if (this == PhotonNetwork.room)
				PhotonNetwork.Send(new JsonObject { ["t"] = "open", ["v"] = value });
		}
	}

	public int playerCount
	{
		get { return this == PhotonNetwork.room ? PhotonNetwork.playerList.Length : count; }
	}
}

public class Room : RoomInfo
{
	public void SetCustomProperties(Hashtable props)
	{
		PhotonNetwork.SetProps(null, props);
	}
}

public class PhotonPlayer
{
	public int ID;
	public string name;
	public Hashtable customProperties = new Hashtable();

	public PhotonPlayer(int id, string name)
	{
		ID = id;
		this.name = name;
	}

	public bool isMasterClient
	{
		get { return PhotonNetwork.room != null && ID == PhotonNetwork.masterId; }
	}

	public void SetCustomProperties(Hashtable props)
	{
		PhotonNetwork.SetProps(this, props);
	}

	public override string ToString()
	{
		return "#" + ID + " '" + name + "'";
	}
}

public class PhotonView : MonoBehaviour
{
	public int viewID;
	// 0 for scene objects, else the actor number of the player who instantiated it.
	public int ownerId;

	public PhotonPlayer owner
	{
		get { return PhotonNetwork.Find(ownerId); }
	}

	public bool isMine
	{
		get { return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; }
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.Rpc(this, methodName, target, parameters ?? new object[0]);
	}
}

public class PhotonStream
{
	internal List<object> data = new List<object>();
	int pos;
	bool writing;

	public PhotonStream(bool write, object[] incoming)
	{
		writing = write;
		if (incoming != null)
			data.AddRange(incoming);
	}

	public bool isWriting
	{
		get { return writing; }
	}

	public int Count
	{
		get { return data.Count; }
	}

	public void SendNext(object obj)
	{
		data.Add(obj);
	}

	/// <summary>
	/// Reading past the last item gives null in this stub, unlike PUN, which indexes its read
	/// buffer directly and throws.
	/// </summary>
	public object ReceiveNext()
	{
		return pos < data.Count ? data[pos++] : null;
	}
}

/// <summary>
/// This stub's message info carries nothing, unlike PUN, whose PhotonMessageInfo holds the sender
/// and a timestamp.
/// </summary>
public class PhotonMessageInfo
{
}
