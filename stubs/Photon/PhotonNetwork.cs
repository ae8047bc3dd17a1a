// Stand-in for the Photon PUN (classic) client, written from the calls in src/; not Exit Games' code.
// It speaks JSON lines over TCP to stubs/PhotonServer; incoming messages are handled once a frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
	public static PhotonPlayer player = new PhotonPlayer(-1, "");
	public static Room room;
	/// <summary>
	/// sendRate is never read here, unlike in PUN, where it sets how many times a second outgoing
	/// messages are sent.
	/// </summary>
	public static int sendRate = 20, sendRateOnSerialize = 10;
	internal static int masterId;
	static RoomInfo[] rooms = new RoomInfo[0];
	static List<PhotonPlayer> players = new List<PhotonPlayer>();
	static ConcurrentQueue<string> inbox = new ConcurrentQueue<string>();
	static StreamWriter writer;
	static bool inLobby;
	static int lastId, lastScene = 99;
	static float lastSerialize = -1;

	static PhotonNetwork()
	{
		Engine.onFrameStart += Frame;
	}

	public static ConnectionState connectionState { get; private set; }

	public static bool connected
	{
		get { return connectionState == ConnectionState.Connected; }
	}

	public static bool isMasterClient
	{
		get { return player.isMasterClient; }
	}

	public static string playerName
	{
		get { return player.name; }
		set { player.name = value; }
	}

	public static PhotonPlayer[] playerList
	{
		get { return players.ToArray(); }
	}

	public static RoomInfo[] GetRoomList()
	{
		return rooms;
	}

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (connectionState != ConnectionState.Disconnected)
			return false;
		// The server address and port come from a JSON file beside the program, with PHOTON_PORT
		// overriding the port; PUN reads its PhotonServerSettings asset instead.
		JsonNode s = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PhotonServerSettings.json")));
		string host = (string)s["ServerAddress"];
		int port = (int)s["ServerPort"];
		string env = Environment.GetEnvironmentVariable("PHOTON_PORT");
		if (!string.IsNullOrEmpty(env))
			port = int.Parse(env);
		if (host == "localhost")
			host = "127.0.0.1";
		connectionState = ConnectionState.Connecting;
		new Thread(() => Receive(host, port)) { IsBackground = true }.Start();
		return true;
	}

	// The background thread only connects and reads lines; null marks the end of the connection.
	static void Receive(string host, int port)
	{
		try
		{
			TcpClient c = new TcpClient { NoDelay = true };
			c.Connect(host, port);
			NetworkStream s = c.GetStream();
			writer = new StreamWriter(s) { AutoFlush = true };
			connectionState = ConnectionState.Connected;
			StreamReader r = new StreamReader(s);
			for (string line; (line = r.ReadLine()) != null; )
				inbox.Enqueue(line);
		}
		catch (Exception) { }
		inbox.Enqueue(null);
	}

	/// <summary>
	/// typedLobby is ignored here, unlike in PUN, which lists the room in that lobby.
	/// </summary>
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		RoomOptions o = roomOptions ?? new RoomOptions();
		return Enter(new JsonObject { ["t"] = "create", ["n"] = roomName, ["max"] = o.maxPlayers, ["p"] = EncH(o.customRoomProperties ?? new Hashtable()) });
	}

	public static bool JoinRoom(string roomName)
	{
		return Enter(new JsonObject { ["t"] = "join", ["n"] = roomName });
	}

	static bool Enter(JsonObject m)
	{
		if (!connected || room != null)
			return false;
		inLobby = false;
		m["pn"] = player.name;
		m["pp"] = EncH(player.customProperties);
		Send(m);
		return true;
	}

	/// <summary>
	/// group is ignored here, unlike in PUN, which sends the object's messages in that interest
	/// group.
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
	{
		return Create(prefabName, position, rotation, player.ID);
	}

	/// <summary>
	/// data is dropped here, unlike in PUN, which hands it to the new view as instantiationData.
	/// </summary>
	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
	{
		if (!isMasterClient)
		{
			Debug.Log("InstantiateSceneObject is for the master client only.");
			return null;
		}
		return Create(prefabName, position, rotation, 0);
	}

	static GameObject Create(string prefab, Vector3 pos, Quaternion rot, int owner)
	{
		JsonArray ids = new JsonArray();
		GameObject go = Spawn(prefab, pos, rot, owner, ids);
		if (ids.Count > 0)
			Send(new JsonObject { ["t"] = "inst", ["p"] = prefab, ["v"] = (int)ids[0], ["ids"] = ids, ["o"] = owner, ["pos"] = Enc(pos), ["rot"] = Enc(rot) });
		return go;
	}

	// Ids: actorNr * 1000 + n for a player's objects, 100..999 for scene objects.
	static GameObject Spawn(string prefab, Vector3 pos, Quaternion rot, int owner, JsonArray ids)
	{
		GameObject go = (GameObject)Object.Instantiate(Resources.Load(prefab), pos, rot);
		PhotonView[] views = go.GetComponents<PhotonView>();
		for (int i = 0; i < views.Length; i++)
		{
			if (i == ids.Count)
				ids.Add(owner != 0 ? owner * 1000 + ++lastId : lastScene >= 999 ? 100 : lastScene + 1);
			views[i].viewID = (int)ids[i];
			views[i].ownerId = owner;
			if (owner == 0)
				lastScene = views[i].viewID;
		}
		return go;
	}

	/// <summary>
	/// Any client may destroy any view's object here, whereas PUN refuses unless the view is the
	/// caller's own or the caller is the master client.
	/// </summary>
	public static void Destroy(GameObject go)
	{
		PhotonView v = go.GetComponent<PhotonView>();
		if (v != null && room != null)
			Send(new JsonObject { ["t"] = "dest", ["v"] = v.viewID });
		Object.Destroy(go);
	}

	internal static void Rpc(PhotonView v, string method, PhotonTargets t, object[] args)
	{
		bool toMaster = t == PhotonTargets.MasterClient;
		if (t == PhotonTargets.All || t == PhotonTargets.AllBuffered || toMaster && isMasterClient)
			Exec(v, method, args);
		if (room == null || toMaster && isMasterClient)
			return;
		Send(new JsonObject { ["t"] = "rpc", ["v"] = v.viewID, ["m"] = method, ["a"] = Enc(args), ["to"] = toMaster ? "m" : "o",
			["b"] = t == PhotonTargets.AllBuffered || t == PhotonTargets.OthersBuffered });
	}

	// p is null for the room's properties. The setter's callback runs at once when in a room.
	internal static void SetProps(PhotonPlayer p, Hashtable h)
	{
		Hashtable c = new Hashtable();
		foreach (DictionaryEntry e in h)
			c[e.Key] = e.Value;
		if (room != null)
			Send(new JsonObject { ["t"] = p == null ? "rp" : "pp", ["id"] = p == null ? 0 : p.ID, ["h"] = EncH(c) });
		Changed(p, c, room != null);
	}

	static void Changed(PhotonPlayer p, Hashtable c, bool call)
	{
		Hashtable props = p == null ? room.customProperties : p.customProperties;
		foreach (DictionaryEntry e in c)
			props[e.Key] = e.Value;
		if (call && p == null)
			Call("OnPhotonCustomRoomPropertiesChanged", c);
		else if (call)
			Call("OnPhotonPlayerPropertiesChanged", (object)new object[] { p, c });
	}

	internal static PhotonPlayer Find(int id)
	{
		return players.Find(p => p.ID == id);
	}

	static void Frame()
	{
		// After an instantiation the rest waits a frame, so the new object's Start runs before
		// messages that reach it.
		string line;
		bool wait = false;
		while (!wait && inbox.TryDequeue(out line))
		{
			try
			{
				if (line == null)
					Lost();
				else
					wait = Handle(JsonNode.Parse(line).AsObject());
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}
		}
		if (room != null && Time.time - lastSerialize >= 1f / sendRateOnSerialize - 0.001f)
		{
			lastSerialize = Time.time;
			Serialize();
		}
	}

	/// <summary>
	/// No callback runs when the connection fails or drops, unlike in PUN, which calls
	/// OnFailedToConnectToPhoton or OnDisconnectedFromPhoton.
	/// </summary>
	static void Lost()
	{
		connectionState = ConnectionState.Disconnected;
		writer = null;
		room = null;
		players.Clear();
		inLobby = false;
		player.ID = -1;
	}

	static bool Handle(JsonObject m)
	{
		PhotonView v;
		switch ((string)m["t"])
		{
			case "list":
				JsonArray a = m["r"].AsArray();
				rooms = new RoomInfo[a.Count];
				for (int i = 0; i < a.Count; i++)
					rooms[i] = new RoomInfo { name = (string)a[i][0], isOpen = (bool)a[i][1], count = (int)a[i][2], maxPlayers = (int)a[i][3] };
				if (!inLobby)
				{
					inLobby = true;
					Call("OnJoinedLobby");
				}
				Call("OnReceivedRoomListUpdate");
				break;
			case "in":
				room = new Room { name = (string)m["n"], isOpen = (bool)m["o"], maxPlayers = (int)m["max"], customProperties = DecH(m["p"]) };
				player.ID = (int)m["me"];
				masterId = (int)m["m"];
				lastId = 0;
				players.Clear();
				foreach (JsonNode n in m["ps"].AsArray())
					players.Add((int)n["id"] == player.ID ? player : NewPlayer(n));
				if ((bool)m["c"])
					Call("OnCreatedRoom");
				Call("OnJoinedRoom");
				break;
			case "pin":
				PhotonPlayer np = NewPlayer(m);
				players.Add(np);
				Call("OnPhotonPlayerConnected", np);
				break;
			case "pout":
				int id = (int)m["id"];
				PhotonPlayer gone = Find(id);
				players.Remove(gone);
				masterId = (int)m["m"];
				foreach (PhotonView pv in Object.FindObjectsOfType<PhotonView>(true))
					if (pv.ownerId == id)
					{
						pv.gameObject.SetActive(false);
						Object.Destroy(pv.gameObject);
					}
				Call("OnPhotonPlayerDisconnected", gone);
				break;
			case "pp":
				PhotonPlayer pp = Find((int)m["id"]);
				if (pp != null)
					Changed(pp, DecH(m["h"]), true);
				break;
			case "rp":
				Changed(null, DecH(m["h"]), true);
				break;
			case "open":
				room.isOpen = (bool)m["v"];
				break;
			case "inst":
				Spawn((string)m["p"], (Vector3)Dec(m["pos"]), (Quaternion)Dec(m["rot"]), (int)m["o"], m["ids"].AsArray());
				return true;
			case "dest":
				v = View((int)m["v"]);
				if (v)
					Object.Destroy(v.gameObject);
				break;
			case "rpc":
				v = View((int)m["v"]);
				if (v)
					Exec(v, (string)m["m"], (object[])Dec(m["a"]));
				break;
			case "ser":
				foreach (JsonNode e in m["d"].AsArray())
				{
					v = View((int)e[0]);
					if (v)
						Observe(v, new PhotonStream(false, (object[])Dec(e[1])));
				}
				break;
		}
		return false;
	}

	static PhotonPlayer NewPlayer(JsonNode n)
	{
		return new PhotonPlayer((int)n["id"], (string)n["n"]) { customProperties = DecH(n["p"]) };
	}

	// Views are found among live objects, inactive ones included.
	static PhotonView View(int id)
	{
		foreach (PhotonView v in Object.FindObjectsOfType<PhotonView>(true))
			if (v.viewID == id)
				return v;
		return null;
	}

	static void Serialize()
	{
		JsonArray d = new JsonArray();
		foreach (PhotonView v in Object.FindObjectsOfType<PhotonView>())
		{
			if (v.viewID <= 0 || !v.isMine)
				continue;
			PhotonStream s = new PhotonStream(true, null);
			Observe(v, s);
			if (s.Count > 0)
				d.Add(new JsonArray(v.viewID, Enc(s.data.ToArray())));
		}
		if (d.Count > 0)
			Send(new JsonObject { ["t"] = "ser", ["d"] = d });
	}

	/// <summary>
	/// Every MonoBehaviour on the view's object that has OnPhotonSerializeView is called, whereas
	/// PUN calls only the view's observed components.
	/// </summary>
	static void Observe(PhotonView v, PhotonStream s)
	{
		object[] args = { s, new PhotonMessageInfo() };
		foreach (MonoBehaviour b in v.GetComponents<MonoBehaviour>())
			Invoke(b, "OnPhotonSerializeView", args, false);
	}

	static void Exec(PhotonView v, string method, object[] args)
	{
		bool found = false;
		foreach (MonoBehaviour b in v.GetComponents<MonoBehaviour>())
			found |= Invoke(b, method, args, true);
		if (!found)
			Debug.Log("No PunRPC method " + method + " on view " + v.viewID);
	}

	// Callbacks go by name to every active MonoBehaviour that has them.
	static void Call(string name, params object[] args)
	{
		foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
			if (b)
				Invoke(b, name, args, false);
	}

	static bool Invoke(MonoBehaviour b, string name, object[] args, bool rpc)
	{
		MethodInfo m = Engine.Find(b.GetType(), name);
		if (m == null || rpc && !m.IsDefined(typeof(PunRPC), true))
			return false;
		Engine.Call(b, name, args);
		return true;
	}

	internal static void Send(JsonObject m)
	{
		try
		{
			if (writer != null)
				writer.WriteLine(m.ToJsonString());
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
		}
	}

	// Values keep their types on the wire as [tag, value]; null stays null.
	static JsonNode Enc(object o)
	{
		switch (o)
		{
			case null:
				return null;
			case int i:
				return T("i", i);
			case float f:
				return T("f", f);
			case bool b:
				return T("b", b);
			case Vector3 p:
				return T("v", new JsonArray(p.x, p.y, p.z));
			case Quaternion q:
				return T("q", new JsonArray(q.x, q.y, q.z, q.w));
			case System.Collections.Hashtable h:
				return T("h", EncH(h));
			case object[] a:
				JsonArray l = new JsonArray();
				foreach (object x in a)
					l.Add(Enc(x));
				return T("a", l);
		}
		// Other types are sent as their ToString text here, whereas PUN throws for a type it
		// cannot serialize.
		return T("s", o.ToString());
	}

	static JsonArray T(string tag, JsonNode v)
	{
		return new JsonArray(tag, v);
	}

	static object Dec(JsonNode n)
	{
		if (n == null)
			return null;
		JsonNode v = n[1];
		switch ((string)n[0])
		{
			case "i":
				return (int)v;
			case "f":
				return (float)v;
			case "b":
				return (bool)v;
			case "v":
				return new Vector3((float)v[0], (float)v[1], (float)v[2]);
			case "q":
				return new Quaternion((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
			case "h":
				return DecH(v);
			case "a":
				JsonArray a = v.AsArray();
				object[] r = new object[a.Count];
				for (int i = 0; i < r.Length; i++)
					r[i] = Dec(a[i]);
				return r;
		}
		return (string)v;
	}

	static JsonObject EncH(System.Collections.Hashtable h)
	{
		JsonObject o = new JsonObject();
		foreach (DictionaryEntry e in h)
			o[e.Key.ToString()] = Enc(e.Value);
		return o;
	}

	static Hashtable DecH(JsonNode n)
	{
		Hashtable h = new Hashtable();
		foreach (KeyValuePair<string, JsonNode> kv in n.AsObject())
			h[kv.Key] = Dec(kv.Value);
		return h;
	}
}
