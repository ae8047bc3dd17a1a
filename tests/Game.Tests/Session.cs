using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The server stand-in and players started as the README starts them, with the steps that the jobs
/// begin with.
/// </summary>
public sealed class Session : IDisposable
{
	public readonly int port = Player.FreePort();
	readonly List<Player> all = new List<Player>();

	public Session()
	{
		Add(new Player("stubs/PhotonServer", port, "server")).Expect("listening");
	}

	Player Add(Player p)
	{
		all.Add(p);
		return p;
	}

	public Player Start(string name, params string[] args)
	{
		return Add(new Player("src", port, name, args));
	}

	/// <summary>Taps the title after its first 2 s and types the player's name in the lobby.</summary>
	public Player Lobby(string name, params string[] args)
	{
		Player p = Start(name, args);
		p.Send("wait 130", "click");
		p.Until("rootLobby");
		p.Send("type inputPlayerName " + name);
		return p;
	}

	public static void Create(Player p)
	{
		p.Send("press Create Room");
		p.Expect("Join in room");
	}

	/// <summary>Presses the row of the host's room once the list shows it; returns the room's name.</summary>
	public static string Join(Player p, string host)
	{
		string room = Regex.Match(p.Until("RoomName \"" + host), "RoomName \"(" + host + @"\d+)""").Groups[1].Value;
		p.Send("press " + room);
		return room;
	}

	/// <summary>Ann (Red, the master) and Bob (Blue) in GamePlay, each seeing both characters.</summary>
	public (Player red, Player blue) Play(params string[] args)
	{
		Player red = Lobby("Ann", args), blue = Lobby("Bob", args);
		Create(red);
		Join(blue, "Ann");
		blue.Expect("Join in room");
		blue.Send("press Blue");
		red.Until("gridPlayerObjectTeam2/PlayerObject\\(Clone\\)/PlayerName \"Bob\"");
		red.Send("mouse 400 5000", "press Go");
		blue.Send("mouse 400 5000");
		red.Until("PlayerBlue.* at ");
		blue.Until("PlayerRed.* at ");
		return (red, blue);
	}

	/// <summary>Walks the character to the ground point a few frames at a time, aiming again as the camera follows.</summary>
	public static string Walk(Player p, string character, float x, float z, string until = "^$")
	{
		string screen = "";
		for (int i = 0; i < 60; i++)
		{
			p.Send(string.Format(CultureInfo.InvariantCulture, "aim {0} {1}", x, z), "wait 4", "mouse 400 5000");
			screen = p.Screen();
			Vector3 at = Player.Where(screen, character);
			if (Math.Abs(at.x - x) < 0.8f && Math.Abs(at.z - z) < 0.8f || Regex.IsMatch(screen, until, RegexOptions.Multiline))
				return screen;
		}
		throw new Exception(character + " never reached " + x + ", " + z + ":\n" + screen);
	}

	public static Vector3[] Sheep(string screen)
	{
		return Regex.Matches(screen, @"^Sheep(?: : .*|\(Clone\)) at \(([-\d.]+), [-\d.]+, ([-\d.]+)\)", RegexOptions.Multiline)
			.Select(m => new Vector3(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), 0, float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture))).ToArray();
	}

	/// <summary>Walks over the nearest sheep until the character holds one.</summary>
	public static string Pick(Player p, string character)
	{
		for (int i = 0; i < 60; i++)
		{
			string screen = p.Until("^Sheep[ (]");
			if (screen.Contains(character + "(Clone)/PointPickSheep/Sheep-1"))
				return screen;
			Vector3 at = Player.Where(screen, character);
			Vector3 sheep = Sheep(screen).OrderBy(s => Vector3.Distance(s, at)).First();
			Vector3 beyond = sheep + (sheep - at).normalized * 0.6f;
			p.Send(string.Format(CultureInfo.InvariantCulture, "aim {0} {1}", beyond.x, beyond.z), "wait 4", "mouse 400 5000");
		}
		throw new Exception(character + " never picked a sheep");
	}

	/// <summary>Picks sheep and throws each from 6 m before Red's tower (by default with the mouse,
	/// charged for 1 s), until Red has that many.</summary>
	public static void ScoreForRed(Player red, int sheep, params string[] toss)
	{
		for (int i = 0; i < sheep + 3 && !red.Screen().Contains("CountSheep/textCount \"" + sheep + "\""); i++)
		{
			Pick(red, "PlayerRed");
			Walk(red, "PlayerRed", -4, 0);
			red.Send(toss.Length > 0 ? toss : new[] { "aim -10 0", "down", "wait 60", "up" });
			red.Send("wait 90");
		}
	}

	public void Dispose()
	{
		all.Reverse();
		foreach (Player p in all)
			p.Dispose();
	}
}
