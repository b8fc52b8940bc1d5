// Stand-in for Unity's MonoBehaviour (UnityEngine): coroutines and the per-behaviour lifecycle state.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		// Lifecycle state driven by EngineLoop.
		internal bool awoken;
		internal bool started;
		internal bool onEnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!CanStartCoroutine()) return null;
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

		public Coroutine StartCoroutine(string methodName, object value)
		{
			if (!CanStartCoroutine()) return null;
			MethodInfo m = Messages.FindMethod(GetType(), methodName, value, true);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
			return Coroutines.Start(this, routine, methodName);
		}

		bool CanStartCoroutine()
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + gameObject.name + "' is inactive!");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stops by name only; Unity can also stop by routine, handle or all.
		/// </summary>
		public void StopCoroutine(string methodName) => Coroutines.StopByName(this, methodName);
	}
}
