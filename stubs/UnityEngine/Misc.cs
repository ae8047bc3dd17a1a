// Stand-in for the Unity engine (UnityEngine), written from the calls in src/ and the start; not Unity's code.
// Animation, camera, input, GUI, particles and sound.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public int intParameter;
	}

	/// <summary>States hold a length, a loop flag and events, as Unity's clips would; the scenes set them up.</summary>
	public class Animator : Behaviour
	{
		class State { public float length; public bool loop; public AnimationEvent[] events; }

		Dictionary<string, State> states = new Dictionary<string, State>();
		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		float t;
		public string state { get; private set; }

		public void AddState(string name, float length, bool loop, params AnimationEvent[] events)
		{
			states[name] = new State { length = length, loop = loop, events = events };
			if (state == null)
				state = name;
		}

		public void Play(string name)
		{
			if (name == state)
				return;
			state = name;
			t = -1e-4f;
		}

		/// <summary>
		/// SetBool only stores the value and nothing reads it, so no transition follows; in Unity,
		/// parameters set this way drive the state machine's transitions.
		/// </summary>
		public void SetBool(string name, bool value) { bools[name] = value; }

		internal void Step()
		{
			State s;
			if (state == null || !states.TryGetValue(state, out s) || t >= s.length && !s.loop)
				return;
			string playing = state;
			float prev = t;
			t = Math.Min(t + Time.deltaTime, s.loop ? float.MaxValue : s.length);
			Fire(s, prev, t);
			if (s.loop && t >= s.length && playing == state)
			{
				t -= s.length;
				Fire(s, -1e-4f, t);
			}
		}

		void Fire(State s, float from, float to)
		{
			foreach (AnimationEvent e in s.events)
				if (e.time > from && e.time <= to)
					gameObject.SendMessage(e.functionName, e.intParameter);
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); } }

		float Tan { get { return (float)Math.Tan(fieldOfView * Math.PI / 360); } }
		float Aspect { get { return Screen.width / (float)Screen.height; } }

		public Ray ScreenPointToRay(Vector3 p)
		{
			var d = new Vector3((2 * p.x / Screen.width - 1) * Tan * Aspect, (2 * p.y / Screen.height - 1) * Tan, 1);
			return new Ray(transform.position, transform.rotation * d);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3((l.x / l.z / (Tan * Aspect) + 1) / 2 * Screen.width, (l.y / l.z / Tan + 1) / 2 * Screen.height, l.z);
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	/// <summary>Mouse and touch state; the start sets it from typed commands between frames.</summary>
	public static class Input
	{
		public static Vector3 mousePosition;
		public static int touchCount;
		static bool held, pressed, released;
		static Touch touch;

		/// <summary>
		/// Only button 0 is tracked, so other buttons always read false here; Unity reports each
		/// mouse button.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && pressed; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && released; }
		/// <summary>
		/// Unity returns the touch at the given index; this stub keeps one touch and returns it for
		/// any index.
		/// </summary>
		public static Touch GetTouch(int index) { return touch; }

		public static void SetButton(bool down)
		{
			if (down != held)
				(down ? ref pressed : ref released) = true;
			held = down;
		}

		public static void SetTouch(bool down, Vector2 position)
		{
			if (down)
			{
				touch.phase = touchCount == 0 || touch.phase == TouchPhase.Began ? TouchPhase.Began : TouchPhase.Moved;
				touch.position = position;
				touchCount = 1;
			}
			else if (touchCount > 0)
				touch.phase = TouchPhase.Ended;
		}

		internal static void EndFrame()
		{
			pressed = released = false;
			if (touch.phase == TouchPhase.Ended)
				touchCount = 0;
			else
				touch.phase = TouchPhase.Stationary;
		}
	}

	public static class GUILayout
	{
		/// <summary>
		/// The text is only recorded in Engine.gui and returned unchanged; Unity draws an editable
		/// area and returns the edited text.
		/// </summary>
		public static string TextArea(string text)
		{
			Engine.gui.Add(text);
			return text;
		}
	}

	public class ParticleSystem : Component
	{
		public float emissionRate;
	}

	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	/// <summary>Playing a clip prints its name (the clips are blank placeholders).</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public void Play() { Console.WriteLine("music " + clip.name + (loop ? " (loop)" : "")); }
		public void PlayOneShot(AudioClip c) { Console.WriteLine("sound " + c.name); }
	}
}
