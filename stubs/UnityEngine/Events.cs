// Stand-in for Unity's UnityEvent and UnityAction (UnityEngine.Events).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	/// <summary>Base of the events; listeners are runtime listeners (Unity's persistent ones come from scenes, not written here).</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> listeners = new List<Delegate>();

		public int GetListenerCount() => listeners.Count;

		public void RemoveAllListeners() { listeners.Clear(); }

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
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() => InvokeAll(d => ((UnityAction)d)());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0));
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1) => InvokeAll(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
	}
}
