// Stand-in for Unity's player loop (UnityEngine): frames, lifecycle messages, coroutines and destroys.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// The player loop that the host and the tests drive in place of the Unity player.
	/// <para>Create objects (new GameObject, AddComponent: Awake and OnEnable run at once on an active object), then call
	/// <see cref="Step()"/> for one frame or <see cref="Step(int)"/> for several. A frame runs, in Unity's order: time advances by a fixed
	/// 1/60 s (scaled by Time.timeScale); Start for behaviours that have not started; Update; the <see cref="OnFrame"/> hooks
	/// (per-frame work of other stand-ins: tweens, input, ...); coroutines (yield null, WaitForSeconds, nested routines,
	/// AsyncOperation); LateUpdate; <see cref="OnLateFrame"/>; WaitForEndOfFrame coroutines; then the
	/// objects passed to Destroy (OnDisable, OnDestroy) and a pending scene load. Destroys and scene loads asked for between
	/// steps happen at the start of the next step.</para>
	/// <para>An exception in any callback goes to Debug.LogException and the frame goes on. <see cref="Reset"/> destroys everything and
	/// sets time and frame back to 0 (for tests).</para>
	/// </summary>
	public static class EngineLoop
	{
		/// <summary>Seconds of game time a step advances before Time.timeScale.</summary>
		public const float FrameTime = 1f / 60f;

		/// <summary>Per-frame hooks for other stand-ins, run after Update and before coroutines.</summary>
		public static event Action OnFrame;

		/// <summary>Hooks run after LateUpdate, before the end-of-frame coroutines.</summary>
		public static event Action OnLateFrame;

		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<(Object obj, float time)> delayedDestroy = new List<(Object, float)>();
		static readonly List<Action> pendingActions = new List<Action>();

		/// <summary>True while the end-of-frame pass runs.</summary>
		internal static bool InEndOfFrame { get; private set; }

		/// <summary>True while a step is running.</summary>
		public static bool InFrame { get; private set; }

		internal static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(g => !g.isDestroyed).ToList();

		internal static void RegisterGameObject(GameObject go) { gameObjects.Add(go); }

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			InFrame = true;
			try
			{
				// What was asked for between frames (a scene load, destroys) happens first.
				ProcessDestroys();
				RunPendingActions();
				Time.BeginFrame(FrameTime);
				RunDelayedDestroys();

				// Start before the first Update of each enabled behaviour.
				foreach (MonoBehaviour b in behaviours.ToArray())
					if (!b.started && Runnable(b))
					{
						b.started = true;
						Messages.Call(b, "Start");
					}

				foreach (MonoBehaviour b in behaviours.ToArray())
					if (b.started && Runnable(b))
						Messages.Call(b, "Update");

				Raise(OnFrame);
				Coroutines.RunUpdatePass();

				foreach (MonoBehaviour b in behaviours.ToArray())
					if (b.started && Runnable(b))
						Messages.Call(b, "LateUpdate");

				Raise(OnLateFrame);

				InEndOfFrame = true;
				Coroutines.RunEndOfFramePass();
				InEndOfFrame = false;

				ProcessDestroys();
				RunPendingActions();
				ProcessDestroys();
			}
			finally
			{
				InEndOfFrame = false;
				InFrame = false;
			}
		}

		/// <summary>Runs the given number of frames.</summary>
		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		/// <summary>Runs frames until the condition holds or maxFrames have run. Returns true if it held.</summary>
		public static bool StepUntil(Func<bool> condition, int maxFrames = 10000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Step();
			}
			return condition();
		}

		/// <summary>Destroys every object (OnDisable, OnDestroy, as Unity does: nothing is left listening on static events); clears
		/// coroutines, queued actions, time, scenes, input and the Resources cache; for tests.</summary>
		public static void Reset()
		{
			foreach (GameObject go in gameObjects.ToArray())
				DestroyGameObject(go);
			foreach (GameObject go in gameObjects.ToArray())
			{
				foreach (Component c in go.components) c.isDestroyed = true;
				go.isDestroyed = true;
			}
			gameObjects.Clear();
			behaviours.Clear();
			pendingDestroy.Clear();
			delayedDestroy.Clear();
			pendingActions.Clear();
			Coroutines.Clear();
			ScriptableObject.ClearLive();
			Time.Reset();
			SceneManager.ResetState();
			Input.ResetState();
			Resources.ClearCache();
		}

		/// <summary>Queues an action for the end of the current frame (after destroys), e.g. a scene load; between frames, for the start of the next step.</summary>
		public static void AtEndOfFrame(Action action) { pendingActions.Add(action); }

		static void RunPendingActions()
		{
			while (pendingActions.Count > 0)
			{
				Action a = pendingActions[0];
				pendingActions.RemoveAt(0);
				try { a(); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
		}

		static void Raise(Action hooks)
		{
			if (hooks == null) return;
			foreach (Action a in hooks.GetInvocationList())
			{
				try { a(); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
		}

		static bool Runnable(MonoBehaviour b) => !b.isDestroyed && b.enabled && b.awoken && b.gameObjectOf.activeInHierarchy;

		// ---- lifecycle ----

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb && c.gameObjectOf.activeInHierarchy)
				Wake(mb);
		}

		// Awake once, then OnEnable when enabled.
		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				behaviours.Add(mb);
				Messages.Call(mb, "Awake");
			}
			if (mb.isDestroyed || !mb.gameObjectOf.activeInHierarchy) return;
			if (mb.enabled && !mb.onEnableCalled)
			{
				mb.onEnableCalled = true;
				Messages.Call(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (!mb.onEnableCalled) return;
			mb.onEnableCalled = false;
			Messages.Call(mb, "OnDisable");
		}

		/// <summary>After SetActive or SetParent: wakes/enables or disables what changed state below the object.</summary>
		internal static void ActivationChanged(GameObject go, bool wasActiveInHierarchy)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActiveInHierarchy) return;
			if (now) Activate(go);
			else Deactivate(go);
		}

		/// <summary>Runs Awake/OnEnable over an object that became active in the hierarchy, and over its active children.</summary>
		internal static void Activate(GameObject go)
		{
			if (go.isDestroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.isDestroyed)
				{
					Wake(mb);
					if (!go.activeInHierarchy) return;
				}
			foreach (Transform child in go.transformComponent.ChildList().ToArray())
				if (child.gameObjectOf.activeSelf)
					Activate(child.gameObjectOf);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb)
				{
					Disable(mb);
					Coroutines.StopAll(mb);
				}
			foreach (Transform child in go.transformComponent.ChildList().ToArray())
				if (child.gameObjectOf.activeSelf)
					Deactivate(child.gameObjectOf);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || b.isDestroyed || b.gameObjectOf == null || !b.gameObjectOf.activeInHierarchy) return;
			if (mb.enabled) Wake(mb);
			else Disable(mb);
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj) { pendingDestroy.Add(obj); }

		internal static void ScheduleDelayedDestroy(Object obj, float t) { delayedDestroy.Add((obj, Time.time + t)); }

		static void RunDelayedDestroys()
		{
			foreach (var d in delayedDestroy.ToArray())
				if (Time.time >= d.time)
				{
					delayedDestroy.Remove(d);
					Object.Destroy(d.obj);
				}
		}

		static void ProcessDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				Object o = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				if (!o.isDestroyed) DestroyNow(o);
			}
		}

		/// <summary>Destroys at once: OnDisable and OnDestroy, then the object compares equal to null.</summary>
		internal static void DestroyNow(Object obj)
		{
			switch (obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform t:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					t.destroyPending = false;
					break;
				case Component c:
					DestroyComponent(c);
					break;
				case ScriptableObject so:
					Messages.Call(so, "OnDisable");
					Messages.Call(so, "OnDestroy");
					so.isDestroyed = true;
					ScriptableObject.Forget(so);
					break;
				default:
					obj.isDestroyed = true;
					break;
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.isDestroyed) return;
			List<GameObject> all = go.SelfAndDescendants(true).ToList();
			foreach (GameObject g in all)
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour mb)
					{
						Disable(mb);
						Coroutines.StopAll(mb);
					}
			foreach (GameObject g in all)
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour mb && mb.awoken)
						Messages.Call(mb, "OnDestroy");
			go.transformComponent.SetParentRaw(null);
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components)
				{
					c.isDestroyed = true;
					if (c is MonoBehaviour mb) behaviours.Remove(mb);
				}
				g.isDestroyed = true;
				gameObjects.Remove(g);
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c.isDestroyed) return;
			if (c is MonoBehaviour mb)
			{
				Disable(mb);
				Coroutines.StopAll(mb);
				if (mb.awoken) Messages.Call(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.gameObjectOf?.components.Remove(c);
			c.isDestroyed = true;
		}
	}
}
