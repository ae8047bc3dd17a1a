/*
 * Starts a built game or server assembly with dotnet, hands it the session's port in PHOTON_PORT,
 * and gathers its standard output into a list under a lock from the output event. Commands go in
 * through standard input. Reads poll the gathered lines: Expect scans every 50 ms, Screen asks for
 * a dump and cuts it out between its markers, and Until repeats Screen with 10 frames between
 * tries until a regex matches. Disposal kills the process together with its children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

/// <summary>
/// A process of the start (or of the server stand-in) as the README runs it, fed typed commands;
/// everything it prints is kept and read back.
/// </summary>
public sealed class Player : IDisposable
{
	/// <summary>
	/// Climbs from the test output folder to the directory that holds Game.sln. If none is found,
	/// the directory becomes null, and Path.Combine then throws ArgumentNullException.
	/// </summary>
	static readonly string root = Root(AppContext.BaseDirectory);
	/// <summary>
	/// Picks Release whenever the test's own output path contains that word, and Debug otherwise.
	/// </summary>
	static readonly string config = AppContext.BaseDirectory.Contains("Release") ? "Release" : "Debug";
	readonly Process process;
	readonly List<string> lines = new List<string>();
	public readonly string name;

	public Player(string project, int port, string name, params string[] args)
	{
		this.name = name;
		var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
		// "src" maps to Game.dll, and any other project to its last folder name, so
		// "stubs/PhotonServer" runs bin/<config>/net10.0/PhotonServer.dll.
		info.ArgumentList.Add(Path.Combine(root, project, "bin", config, "net10.0", (project == "src" ? "Game" : Path.GetFileName(project)) + ".dll"));
		foreach (string a in args)
			info.ArgumentList.Add(a);
		info.Environment["PHOTON_PORT"] = port.ToString();
		process = Process.Start(info);
		// The handler is attached before BeginOutputReadLine, so no line is lost; a null Data
		// marks the end of the stream and is skipped.
		process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
		process.BeginOutputReadLine();
	}

	static string Root(string dir)
	{
		return File.Exists(Path.Combine(dir, "Game.sln")) ? dir : Root(Path.GetDirectoryName(dir.TrimEnd('/')));
	}

	public static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public string Output { get { lock (lines) return string.Join("\n", lines); } }

	public void Send(params string[] commands)
	{
		foreach (string c in commands)
			process.StandardInput.WriteLine(c);
		process.StandardInput.Flush();
	}

	/// <summary>Waits until a printed line after line <paramref name="from"/> holds the text, and returns its index.</summary>
	public int Expect(string text, int from = 0, int seconds = 30)
	{
		// Rescans from the given index on each pass and gives up after the given number of
		// seconds. The error quotes the last 60 printed lines.
		for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(50))
			lock (lines)
				for (int i = from; i < lines.Count; i++)
					if (lines[i].Contains(text))
						return i;
		throw new Exception(name + " never printed \"" + text + "\":\n" + string.Join("\n", Output.Split('\n').TakeLast(60)));
	}

	public string Screen()
	{
		int from;
		// The line count is taken before sending, so an older dump cannot be matched.
		lock (lines) from = lines.Count;
		Send("screen");
		// The end marker is searched from the start marker, so both belong to the same dump. The
		// result keeps the "screen at frame" header and leaves out "end screen".
		int start = Expect("screen at frame", from), end = Expect("end screen", start);
		lock (lines) return string.Join("\n", lines.Skip(start).Take(end - start));
	}

	/// <summary>Lets frames run until the screen shows the text (or matches the pattern), and returns that screen.</summary>
	public string Until(string pattern, int seconds = 30)
	{
		string screen = "";
		// "wait 10" is sent only after a screen fails to match. Multiline lets ^ and $ match at
		// each line's edges.
		for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; Send("wait 10"))
			if (Regex.IsMatch(screen = Screen(), pattern, RegexOptions.Multiline))
				return screen;
		throw new Exception(name + "'s screen never showed " + pattern + ":\n" + screen);
	}

	public static Vector3 Where(string screen, string obj)
	{
		// For "PlayerRed", a line such as "PlayerRed(Clone) at (-6.00, 0.00, 1.50)" matches,
		// because \S* takes "(Clone)", and it gives -6, 0 and 1.5.
		Match m = Regex.Match(screen, Regex.Escape(obj) + @"\S* at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
		if (!m.Success)
			throw new Exception(obj + " is not on the screen:\n" + screen);
		return new Vector3(F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value));
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	public void Dispose()
	{
		// Kill(true) takes the process tree. It throws InvalidOperationException when the process
		// has already exited, and that exception is ignored.
		try { process.Kill(true); } catch (InvalidOperationException) { }
		process.Dispose();
	}
}
