// Stand-in for the Unity engine (UnityEngine), written from the calls in src/ and the start; not Unity's code.
// Objects, components, the hierarchy, the frame loop, coroutines, invokes, prefabs and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal int id = ++nextId;
		internal bool destroyed;
		string _name;
		public virtual string name { get { return _name; } set { _name = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return id; }
		public override string ToString() { return name; }

		public static void Destroy(Object o) { Destroy(o, 0); }

		public static void Destroy(Object o, float t)
		{
			if (o == null)
				return;
			float at = Time.time + t, old;
			if (!Engine.pendingDestroy.TryGetValue(o, out old) || at < old)
				Engine.pendingDestroy[o] = at;
		}

		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? ((Component)o).gameObject;
			go.keep = true;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject go = Clone(src, map);
			go.name = src.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map);
			go.transform.localPosition = position;
			go.transform.localRotation = rotation;
			Engine.Wake(go);
			return original is GameObject ? go : map[original];
		}

		static GameObject Clone(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go.active = src.active;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components.Skip(1))
			{
				var n = c is MonoBehaviour ? (Component)Activator.CreateInstance(c.GetType()) : (Component)c.MemberwiseClone();
				n.id = ++nextId;
				n.gameObject = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in src.transform.children)
				Clone(child.gameObject, map).transform.SetParent(go.transform, false);
			return go;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			bool user = from is MonoBehaviour;
			if (from is Transform)
			{
				var a = (Transform)from; var b = (Transform)to;
				b.localPosition = a.localPosition; b.localRotation = a.localRotation; b.localScale = a.localScale;
				return;
			}
			// Of a MonoBehaviour, only public fields without NonSerialized are copied to the clone
			// here, unlike Unity, which also copies private fields marked SerializeField.
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!user || (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))))
						f.SetValue(to, CloneValue(f.GetValue(from), map));
		}

		static object CloneValue(object v, Dictionary<Object, Object> map)
		{
			Object o;
			if (v == null || v is string || v.GetType().IsValueType)
				return v;
			if ((o = v as Object) != null)
				return map.TryGetValue(o, out o) ? o : v;
			if (v is Events.UnityEventBase)
				return ((Events.UnityEventBase)v).CloneFor(map);
			if (v is IList)
			{
				var list = (IList)v;
				IList copy = v is Array ? (IList)Array.CreateInstance(v.GetType().GetElementType(), list.Count) : (IList)Activator.CreateInstance(v.GetType());
				for (int i = 0; i < list.Count; i++)
					if (v is Array) copy[i] = CloneValue(list[i], map); else copy.Add(CloneValue(list[i], map));
				return copy;
			}
			if (v.GetType().IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate))
			{
				object c = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
				foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(c, CloneValue(f.GetValue(v), map));
				return c;
			}
			return v;
		}

		public static T[] FindObjectsOfType<T>() { return FindObjectsOfType<T>(false); }

		public static T[] FindObjectsOfType<T>(bool includeInactive)
		{
			return Engine.objects.Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true, keep, asset;
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject(string name)
		{
			this.name = name;
			asset = Engine.buildingPrefabs;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			if (!asset)
				Engine.objects.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		/// <summary>
		/// No OnEnable or OnDisable message is sent here, unlike Unity, which sends them when an
		/// object's active state changes; activating only runs Awake on behaviours that have not
		/// had it.
		/// </summary>
		public void SetActive(bool value)
		{
			active = value;
			if (value)
				Engine.Wake(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this };
			components.Add(c);
			Engine.Wake(this);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		/// <summary>
		/// Inactive children and their components are included here, unlike Unity, whose
		/// GetComponentsInChildren without an argument skips inactive objects.
		/// </summary>
		public T[] GetComponentsInChildren<T>()
		{
			return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
		}

		/// <summary>
		/// A tag that was never defined gives an empty array in this stub, unlike Unity, which
		/// throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		/// <summary>
		/// A message with no receiver is skipped silently here, unlike Unity, whose SendMessage by
		/// default logs an error when nothing receives it.
		/// </summary>
		public void SendMessage(string method, object value)
		{
			foreach (Component c in components.ToArray())
				Engine.Call(c, method, value);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine { owner = this, routine = routine };
			if (c.Step())
				Engine.coroutines.Add(c);
			return c;
		}

		public void InvokeRepeating(string method, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = method, at = Time.time + time, repeat = repeatRate });
		}

		public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == (object)this); }
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal int frame;
		internal float until;

		/// <summary>
		/// Only WaitForSeconds delays a coroutine in this stub; any other yielded value, a nested
		/// IEnumerator included, waits one frame, unlike Unity, which runs a yielded coroutine to
		/// its end first.
		/// </summary>
		internal bool Step()
		{
			frame = Time.frameCount;
			if (!routine.MoveNext())
				return false;
			var wait = routine.Current as WaitForSeconds;
			until = wait == null ? 0 : Time.time + wait.seconds;
			return true;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return _parent; } set { SetParent(value); } }
		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			if (_parent != null)
				_parent.children.Remove(this);
			_parent = p;
			if (p != null)
				p.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
		}

		public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}

		public void Translate(Vector3 v) { position += rotation * v; }
		/// <summary>
		/// Only direct children are matched, by exact name, here, unlike Unity, whose Find also
		/// takes a slash-separated path.
		/// </summary>
		public Transform FindChild(string n) { return children.FirstOrDefault(c => c.name == n); }
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

	/// <summary>The player loop: runs one frame of every active object; the start drives it.</summary>
	public static class Engine
	{
		public static event Action onFrameStart;
		public static bool buildingPrefabs;
		public static List<string> gui = new List<string>();
		public static List<GameObject> objects = new List<GameObject>();
		internal static bool loading;
		internal static string pendingScene;
		internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static Dictionary<Object, float> pendingDestroy = new Dictionary<Object, float>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Invocation> invokes = new List<Invocation>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }

		public static void AddScene(string name, Action build) { scenes[name] = build; }

		public static MethodInfo Find(Type type, string name)
		{
			MethodInfo m;
			if (!methods.TryGetValue((type, name), out m))
			{
				for (Type t = type; m == null && t != null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
				methods[(type, name)] = m;
			}
			return m;
		}

		/// <summary>Calls a method by name, as Unity sends messages; an exception is printed and the frame goes on.</summary>
		public static void Call(object target, string name, params object[] args)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null)
				return;
			try
			{
				m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine("Exception: " + e.InnerException);
			}
		}

		internal static void Wake(GameObject go)
		{
			if (loading || go.asset || !go.activeInHierarchy)
				return;
			foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
				if (!b.awoken)
				{
					b.awoken = true;
					Call(b, "Awake");
				}
			foreach (Transform c in go.transform)
				Wake(c.gameObject);
		}

		static MonoBehaviour[] Active()
		{
			return Object.FindObjectsOfType<MonoBehaviour>();
		}

		static void StartNew()
		{
			foreach (var b in Active())
				if (!b.started && b)
				{
					b.started = true;
					Call(b, "Start");
				}
		}

		public static void Frame()
		{
			if (pendingScene != null)
				Load();
			StartNew();
			onFrameStart?.Invoke();
			StartNew();
			Physics.Step();
			foreach (var b in Active())
				if (b.started && b.gameObject.activeInHierarchy)
					Call(b, "Update");
			foreach (var c in coroutines.ToList())
			{
				if (!c.owner || !c.owner.gameObject.activeInHierarchy)
					coroutines.Remove(c);
				else if (c.frame < Time.frameCount && Time.time >= c.until)
				{
					bool more;
					try { more = c.Step(); }
					catch (Exception e) { Console.WriteLine("Exception: " + e); more = false; }
					if (!more)
						coroutines.Remove(c);
				}
			}
			foreach (var i in invokes.ToList())
				if (i.owner && Time.time >= i.at && i.owner.gameObject.activeInHierarchy)
				{
					i.at += i.repeat;
					Call(i.owner, i.method);
				}
			foreach (var a in Object.FindObjectsOfType<Animator>())
				a.Step();
			foreach (var b in Active())
				Call(b, "LateUpdate");
			gui.Clear();
			foreach (var b in Active())
				Call(b, "OnGUI");
			foreach (var d in pendingDestroy.Where(p => p.Value <= Time.time).ToList())
			{
				pendingDestroy.Remove(d.Key);
				Kill(d.Key);
			}
			Input.EndFrame();
			Time.frameCount++;
		}

		/// <summary>
		/// Destroying sends no OnDestroy message here, unlike Unity.
		/// </summary>
		static void Kill(Object o)
		{
			var c = o as Component;
			if (c != null)
			{
				c.gameObject.components.Remove(c);
				c.destroyed = true;
				return;
			}
			var go = (GameObject)o;
			if (go.destroyed)
				return;
			foreach (Transform t in go.transform)
				Kill(t.gameObject);
			go.transform.SetParent(null, false);
			go.destroyed = true;
			foreach (var k in go.components)
				k.destroyed = true;
			objects.Remove(go);
		}

		static void Load()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (var go in objects.Where(g => g.transform.parent == null && !g.keep).ToList())
				Kill(go);
			loading = true;
			scenes[name]();
			loading = false;
			foreach (var go in objects.Where(g => g.transform.parent == null).ToList())
				Wake(go);
		}
	}

	public static class Resources
	{
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		public static void Add(GameObject prefab) { prefabs[prefab.name] = prefab; }
		/// <summary>
		/// An unknown name throws KeyNotFoundException in this stub, unlike Unity, which returns
		/// null.
		/// </summary>
		public static Object Load(string name) { return prefabs[name]; }
	}

	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static int targetFrameRate;
		public static void LoadLevel(string name) { Engine.pendingScene = name; }
	}

	public static class Screen
	{
		public static int width = 800, height = 600;
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	/// <summary>
	/// Time advances a fixed 1/60 second per frame here, whatever the wall clock does, unlike
	/// Unity, which measures real elapsed time; at frame 120, time is 2.
	/// </summary>
	public static class Time
	{
		public static int frameCount;
		public static float deltaTime { get { return 1 / 60f; } }
		public static float time { get { return frameCount / 60f; } }
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static int Range(int min, int max) { return random.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}
}
