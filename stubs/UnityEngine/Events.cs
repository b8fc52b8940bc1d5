// Stand-in for Unity's UnityEvent and UnityAction (UnityEngine.Events).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Base of the events; listeners are runtime listeners (Unity's persistent ones come from scenes, not written here).</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> listeners = new List<Delegate>();

		protected void Add(Delegate d) { if (d != null) listeners.Add(d); }

		protected void Remove(Delegate d)
		{
			int i = listeners.LastIndexOf(d);
			if (i >= 0) listeners.RemoveAt(i);
		}

		// A listener that throws is logged and the others still run, as in Unity.
		protected void InvokeAll(Action<Delegate> call)
		{
			foreach (Delegate d in listeners.ToArray())
			{
				try { call(d); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		/// <summary>
		/// No public RemoveListener or RemoveAllListeners here, unlike Unity.
		/// </summary>
		public void AddListener(UnityAction call) => Add(call);
		public void Invoke() => InvokeAll(d => ((UnityAction)d)());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0));
	}
}
