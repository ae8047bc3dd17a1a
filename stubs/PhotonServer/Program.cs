// Stand-in for the Photon server that PUN (classic) clients talk to: lobby, rooms and relay, written
// from what src/ needs; not Exit Games' code. JSON lines over TCP on localhost only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

class Peer
{
	public StreamWriter w;
	public Room room;
	public int id;
	public string name;
	public JsonObject props;
	public bool lobby;
}

class Room
{
	public string name;
	public bool open = true;
	public int max, next;
	public JsonObject props;
	// Kept in actor order, so the master (lowest actor number) is the first.
	public List<Peer> players = new List<Peer>();
	// Buffered instantiations and RPCs, replayed in order to a joiner.
	public List<JsonObject> buf = new List<JsonObject>();
}

static class Program
{
	static object gate = new object();
	static List<Peer> peers = new List<Peer>();
	static List<Room> rooms = new List<Room>();

	static void Main()
	{
		int port = (int)JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PhotonServerSettings.json")))["ServerPort"];
		string env = Environment.GetEnvironmentVariable("PHOTON_PORT");
		if (!string.IsNullOrEmpty(env))
			port = int.Parse(env);
		TcpListener l = new TcpListener(IPAddress.Loopback, port);
		l.Start();
		Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port);
		while (true)
		{
			TcpClient c = l.AcceptTcpClient();
			new Thread(() => Serve(c)) { IsBackground = true }.Start();
		}
	}

	static void Serve(TcpClient c)
	{
		c.NoDelay = true;
		NetworkStream s = c.GetStream();
		Peer p = new Peer { w = new StreamWriter(s) { AutoFlush = true } };
		lock (gate)
		{
			peers.Add(p);
			// Each new connection goes straight into the lobby and gets the room list at once in
			// this stub, unlike PUN, where a client only gets room lists after joining a lobby, by
			// hand or through autoJoinLobby.
			ToLobby(p);
		}
		try
		{
			StreamReader r = new StreamReader(s);
			for (string line; (line = r.ReadLine()) != null; )
			{
				lock (gate)
				{
					try
					{
						Handle(p, JsonNode.Parse(line).AsObject());
					}
					catch (Exception e)
					{
						Console.Error.WriteLine("bad message: " + e.Message);
					}
				}
			}
		}
		catch (Exception) { }
		lock (gate)
		{
			Leave(p);
			peers.Remove(p);
		}
		c.Close();
	}

	static void Handle(Peer p, JsonObject m)
	{
		string t = (string)m["t"];
		Room r = p.room;
		if (t == "create" || t == "join")
		{
			if (r != null)
				return;
			string n = (string)m["n"];
			r = rooms.Find(x => x.name == n);
			// A refused player goes back to the lobby: a taken name, or a missing, closed or full room.
			bool refused = t == "create" ? r != null : r == null || !r.open || r.max > 0 && r.players.Count >= r.max;
			p.lobby = false;
			if (refused)
			{
				ToLobby(p);
				return;
			}
			if (r == null)
				rooms.Add(r = new Room { name = n, max = (int)m["max"], props = (JsonObject)m["p"].DeepClone() });
			p.room = r;
			p.id = ++r.next;
			p.name = (string)m["pn"];
			p.props = (JsonObject)m["pp"].DeepClone();
			r.players.Add(p);
			JsonArray ps = new JsonArray();
			foreach (Peer q in r.players)
				ps.Add(Player(q));
			Send(p, new JsonObject { ["t"] = "in", ["n"] = n, ["o"] = r.open, ["max"] = r.max, ["p"] = r.props.DeepClone(), ["me"] = p.id, ["m"] = r.players[0].id, ["ps"] = ps, ["c"] = t == "create" });
			foreach (JsonObject e in r.buf)
				Send(p, e);
			JsonObject pin = Player(p);
			pin["t"] = "pin";
			Relay(r, p, pin);
			Lobby();
			return;
		}
		if (r == null)
			return;
		m["f"] = p.id;
		switch (t)
		{
			case "pp":
				Peer q = r.players.Find(y => y.id == (int)m["id"]);
				if (q != null)
					Merge(q.props, m["h"]);
				break;
			case "rp":
				Merge(r.props, m["h"]);
				break;
			case "open":
				r.open = (bool)m["v"];
				Lobby();
				break;
			case "inst":
				r.buf.Add(m);
				break;
			case "dest":
				int v = (int)m["v"];
				r.buf.RemoveAll(e => (int)e["v"] == v);
				break;
			case "rpc":
				if ((bool)m["b"])
					r.buf.Add(m);
				string to = (string)m["to"];
				if (to == "m")
				{
					Send(r.players[0], m);
					return;
				}
				break;
		}
		Relay(r, p, m);
	}

	static void Leave(Peer p)
	{
		Room r = p.room;
		p.lobby = false;
		if (r == null)
			return;
		p.room = null;
		r.players.Remove(p);
		// Scene objects outlive the master that made them; all else the leaver buffered goes.
		r.buf.RemoveAll(e => (int)e["f"] == p.id && !((string)e["t"] == "inst" && (int)e["o"] == 0));
		if (r.players.Count == 0)
			rooms.Remove(r);
		else
			Relay(r, null, new JsonObject { ["t"] = "pout", ["id"] = p.id, ["m"] = r.players[0].id });
		Lobby();
	}

	static void Merge(JsonObject into, JsonNode h)
	{
		// A key sent with a null value stays in the table as null in this stub, unlike Photon,
		// where setting a custom property to null removes it.
		foreach (KeyValuePair<string, JsonNode> kv in h.AsObject())
			into[kv.Key] = kv.Value?.DeepClone();
	}

	static JsonObject Player(Peer q)
	{
		return new JsonObject { ["id"] = q.id, ["n"] = q.name, ["p"] = q.props.DeepClone() };
	}

	static JsonObject List()
	{
		JsonArray a = new JsonArray();
		foreach (Room r in rooms)
			a.Add(new JsonArray(r.name, r.open, r.players.Count, r.max));
		return new JsonObject { ["t"] = "list", ["r"] = a };
	}

	static void ToLobby(Peer p)
	{
		p.lobby = true;
		Send(p, List());
	}

	static void Lobby()
	{
		string s = List().ToJsonString();
		foreach (Peer p in peers)
			if (p.lobby)
				Write(p, s);
	}

	static void Relay(Room r, Peer except, JsonObject m)
	{
		string s = m.ToJsonString();
		foreach (Peer q in r.players)
			if (q != except)
				Write(q, s);
	}

	static void Send(Peer p, JsonObject m)
	{
		Write(p, m.ToJsonString());
	}

	static void Write(Peer p, string s)
	{
		try
		{
			p.w.WriteLine(s);
		}
		catch (Exception) { }
	}
}
