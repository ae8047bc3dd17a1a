// Stand-in for Unity's UI (UnityEngine.UI) and events, written from the calls in src/ and the start; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T>(T arg);

	public abstract class UnityEventBase
	{
		internal abstract UnityEventBase CloneFor(Dictionary<Object, Object> map);

		internal static D Retarget<D>(D d, Dictionary<Object, Object> map) where D : Delegate
		{
			Object to;
			var from = d.Target as Object;
			return from != null && map.TryGetValue(from, out to) ? (D)Delegate.CreateDelegate(typeof(D), to, d.Method) : d;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> calls = new List<UnityAction>();
		/// <summary>
		/// Unity's UnityEvent also offers RemoveListener and RemoveAllListeners, but this stub can
		/// only add.
		/// </summary>
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (var c in calls.ToList()) c(); }

		internal override UnityEventBase CloneFor(Dictionary<Object, Object> map)
		{
			var e = (UnityEvent)MemberwiseClone();
			e.calls = calls.Select(c => Retarget(c, map)).ToList();
			return e;
		}
	}

	public class UnityEvent<T> : UnityEventBase
	{
		List<UnityAction<T>> calls = new List<UnityAction<T>>();
		public void AddListener(UnityAction<T> call) { calls.Add(call); }
		public void Invoke(T arg) { foreach (var c in calls.ToList()) c(arg); }

		internal override UnityEventBase CloneFor(Dictionary<Object, Object> map)
		{
			var e = (UnityEvent<T>)MemberwiseClone();
			e.calls = calls.Select(c => Retarget(c, map)).ToList();
			return e;
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Text : Behaviour
	{
		public string text = "";
	}

	public class InputField : Behaviour
	{
		public string text = "";
		public UnityEvent<string> onEndEdit = new UnityEvent<string>();
	}

	public class Image : Behaviour
	{
		public float fillAmount = 1;
	}

	public class Canvas : Behaviour { }

	public class Button : Behaviour
	{
		public UnityEvent onClick = new UnityEvent();
	}
}
