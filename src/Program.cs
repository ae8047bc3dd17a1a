/*
 * Main registers the scenes, loads Title, and starts a background thread that moves each typed
 * line into typed, while the main thread runs the frame loop. Each pass plays commands only while
 * frames is zero, taking lines from next before typed ones, and then runs one Engine frame. Run
 * turns a command into input state, a button press, a field edit or a wait; Screen prints the live
 * objects. The loop returns once input has ended, every line has been taken and no wait is left.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

/// <summary>
/// The start, in place of Unity's player and the device: registers the scenes and prefabs, loads
/// "Title", then runs frames paced to real time (60 a second) and plays the commands typed on
/// standard input, one a line (README.md lists them). The end of input ends the program.
/// </summary>
public static class Program
{
	static BlockingCollection<string> typed = new BlockingCollection<string>();
	static Queue<string> next = new Queue<string>();
	static int frames;

	public static void Main(string[] args)
	{
		if(args.Contains("--android"))
			Application.platform = RuntimePlatform.Android;
		Scenes.Register();
		Application.LoadLevel("Title");
		new Thread(() =>
		{
			string line;
			while((line = System.Console.ReadLine()) != null)
				typed.Add(line);
			typed.CompleteAdding();
		}) { IsBackground = true }.Start();

		Stopwatch clock = Stopwatch.StartNew();
		for(long frame = 0;;frame++)
		{
			string command = null;
			// TryTake does not block, so frames keep running while nothing is typed. A command
			// that sets frames stops the reading at once, e.g. "wait 30" makes the next 30 frames
			// run before another line is read.
			while(frames == 0 && (next.Count > 0 ? (command = next.Dequeue()) != null : typed.TryTake(out command)))
				Run(command.Trim().Split(' '));
			// IsCompleted turns true only after the reader has finished and every typed line has
			// been taken, so a final wait still runs out first.
			if(frames == 0 && typed.IsCompleted)
				return;
			Engine.Frame();
			if(frames > 0)
				frames--;
			// Milliseconds by which this frame is ahead of its due time: frame 120 is due at 2000
			// ms, so at 1990 ms elapsed the loop sleeps 10.
			long ahead = frame * 1000 / 60 - clock.ElapsedMilliseconds;
			if(ahead > 0)
				Thread.Sleep((int)ahead);
			else if(ahead < -250)
			{
				// More than 250 ms behind, the pace restarts from now rather than running frames
				// back to back to catch up.
				clock.Restart();
				frame = 0;
			}
		}
	}

	static float F(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static void Run(string[] c)
	{
		switch(c[0])
		{
			case "wait": frames = int.Parse(c[1]); break;
			case "mouse": Input.mousePosition = new Vector3(F(c[1]), F(c[2]), 0); break;
			case "aim":
				// Ground point at y 0 from x and z, turned to screen pixels; a touch that is held
				// moves there too.
				Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(F(c[1]), 0, F(c[2])));
				Input.mousePosition = new Vector3(p.x, p.y, 0);
				if(Input.touchCount > 0)
					Input.SetTouch(true, p);
				break;
			case "down": Input.SetButton(true); break;
			case "up": Input.SetButton(false); break;
			case "click":
				Input.SetButton(true);
				// The button stays down for exactly one frame: the wait blocks reading, that frame
				// runs, and the queued up is played before any typed line.
				frames = 1;
				next.Enqueue("up");
				break;
			case "touch": Input.SetTouch(true, new Vector2(F(c[1]), F(c[2]))); break;
			case "lift": Input.SetTouch(false, new Vector2(0, 0)); break;
			case "press":
				string name = string.Join(" ", c.Skip(1));
				// The name is every word after press; the first button whose object name, or any
				// Text under it, matches the name is clicked.
				Button button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name || b.GetComponentsInChildren<Text>().Any(t => t.text == name));
				if(button != null)
					button.onClick.Invoke();
				else
					System.Console.WriteLine("no button " + name);
				break;
			case "type":
				InputField field = Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.name == c[1]);
				string text = string.Join(" ", c.Skip(2));
				if(field == null)
				{
					System.Console.WriteLine("no input field " + c[1]);
					break;
				}
				field.text = text;
				// The field's name is one word and the rest of the line is its text; onEndEdit
				// runs as it would when editing ends.
				field.onEndEdit.Invoke(text);
				break;
			case "screen": Screen(); break;
			case "quit": System.Environment.Exit(0); break;
			case "": break;
			default: System.Console.WriteLine("unknown command " + c[0]); break;
		}
	}

	/// <summary>
	/// Prints the active objects by path, with their texts, fills, animation states, and where
	/// each root object stands, then the GUI text areas.
	/// </summary>
	static void Screen()
	{
		System.Console.WriteLine("screen at frame " + Time.frameCount);
		foreach(GameObject root in Engine.objects.Where(g => g.transform.parent == null && g.activeSelf).ToList())
			Print(root, root.name + " at " + root.transform.position + " turned " + Degrees(root.transform.eulerAngles.y));
		foreach(string text in Engine.gui)
			System.Console.WriteLine("gui \"" + text + "\"");
		System.Console.WriteLine("end screen");
	}

	static string Degrees(float degrees)
	{
		// Whole degrees: 359.6 rounds to 360 and prints 0.
		return ((int)System.Math.Round(degrees) % 360).ToString();
	}

	static void Print(GameObject go, string line)
	{
		Text text = go.GetComponent<Text>();
		InputField field = go.GetComponent<InputField>();
		Image image = go.GetComponent<Image>();
		Animator anim = go.GetComponent<Animator>();
		if(text != null)
			line += " \"" + text.text + "\"";
		if(field != null)
			line += " [" + field.text + "]";
		if(image != null)
			line += " fill " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture);
		if(go.GetComponent<Button>() != null)
			line += " (button)";
		if(anim != null)
			line += " playing " + anim.state;
		System.Console.WriteLine(line);
		foreach(Transform child in go.transform)
			if(child.gameObject.activeSelf)
				Print(child.gameObject, PathOf(go) + "/" + child.name);
	}

	static string PathOf(GameObject go)
	{
		return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
	}
}
