// Stand-in for Unity's coroutine runner and yield instructions (UnityEngine): Coroutine, YieldInstruction, WaitForSeconds, ...
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Base of the things a coroutine can yield.</summary>
	public class YieldInstruction
	{
	}

	/// <summary>Waits the given game (scaled) time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>Resumes after LateUpdate, at the end of the frame.</summary>
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>A running coroutine; yield it to wait for its end.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal Coroutine parent;
		internal Coroutine child;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();

		// What it waits on.
		internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Coroutine, Async }
		internal Wait wait;
		internal int waitFrame;
		internal float waitUntilTime;
		internal object waitObject;

		internal Coroutine() { }
	}

	/// <summary>The scheduler behind MonoBehaviour.StartCoroutine; EngineLoop resumes coroutines through it.</summary>
	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static void Clear() { running.Clear(); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(c);
			Advance(c);
			return c;
		}

		// Runs the routine up to its next yield and records what it waits on.
		static void Advance(Coroutine c)
		{
			if (c.done) return;
			if (c.owner == null || !c.owner.gameObjectOf.activeInHierarchy) { Finish(c, false); return; }
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex, c.owner);
				more = false;
			}
			if (c.done) return;
			if (!more) { Finish(c, true); return; }
			object y = c.routine.Current;
			c.waitFrame = Time.frameCount;
			c.waitObject = null;
			switch (y)
			{
				case WaitForSeconds ws:
					c.wait = Coroutine.Wait.Seconds;
					c.waitUntilTime = Time.time + ws.seconds;
					break;
				case WaitForEndOfFrame _:
					c.wait = Coroutine.Wait.EndOfFrame;
					c.waitFrame = EngineLoop.InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
					break;
				case Coroutine other:
					if (other.done) c.wait = Coroutine.Wait.NextFrame;
					else { c.wait = Coroutine.Wait.Coroutine; c.waitObject = other; other.waiters.Add(c); }
					break;
				case AsyncOperation op:
					c.wait = Coroutine.Wait.Async;
					c.waitObject = op;
					break;
				case IEnumerator nested:
					Coroutine sub = new Coroutine { owner = c.owner, routine = nested, parent = c };
					c.child = sub;
					c.wait = Coroutine.Wait.Coroutine;
					c.waitObject = sub;
					sub.waiters.Add(c);
					running.Add(sub);
					Advance(sub);
					break;
				default:
					c.wait = Coroutine.Wait.NextFrame;
					break;
			}
		}

		static void Finish(Coroutine c, bool resumeWaiters)
		{
			if (c.done) return;
			c.done = true;
			running.Remove(c);
			if (c.child != null) Finish(c.child, false);
			if (!resumeWaiters) return;
			foreach (Coroutine w in c.waiters.ToArray())
				if (!w.done && w.wait == Coroutine.Wait.Coroutine && w.waitObject == c)
				{
					w.child = null;
					w.wait = Coroutine.Wait.None;
					Advance(w);
				}
		}

		/// <summary>The pass after Update: resumes what waited on a frame, on time or on an operation.</summary>
		internal static void RunUpdatePass()
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done) continue;
				bool ready;
				switch (c.wait)
				{
					case Coroutine.Wait.NextFrame: ready = Time.frameCount > c.waitFrame; break;
					case Coroutine.Wait.Seconds: ready = Time.frameCount > c.waitFrame && Time.time + 1e-4f >= c.waitUntilTime; break;
					case Coroutine.Wait.Async: ready = ((AsyncOperation)c.waitObject).isDone; break;
					default: ready = false; break;
				}
				if (ready) Advance(c);
			}
		}

		/// <summary>The end-of-frame pass: resumes what yielded WaitForEndOfFrame.</summary>
		internal static void RunEndOfFramePass()
		{
			foreach (Coroutine c in running.ToArray())
				if (!c.done && c.wait == Coroutine.Wait.EndOfFrame && c.waitFrame <= Time.frameCount)
					Advance(c);
		}

		internal static void StopByName(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in running.ToArray())
				if (c.owner == (object)owner && c.parent == null && c.methodName == methodName)
					Finish(c, false);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in running.ToArray())
				if (ReferenceEquals(c.owner, owner))
					Finish(c, false);
		}

		internal static int Count => running.Count;
	}
}
