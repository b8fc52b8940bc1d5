// Stand-in for DOTween's DOTween class, IDOTweenInit and the tween manager (DG.Tweening): creates, runs and kills tweens.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public interface IDOTweenInit
	{
		IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
	}

	public static class DOTween
	{
		internal static Ease defaultEaseType = Ease.OutQuad;
		internal static bool defaultAutoKill = true;
		internal static bool defaultRecyclable;
		internal static bool useSafeMode = true;
		internal static LogBehaviour logBehaviour = LogBehaviour.Default;

		sealed class Initializer : IDOTweenInit
		{
			public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
			{
				TweenManager.SetCapacity(tweenersCapacity + sequencesCapacity);
				return this;
			}
		}

		public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
		{
			if (recycleAllByDefault.HasValue) defaultRecyclable = recycleAllByDefault.Value;
			if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
			if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
			return new Initializer();
		}

		public static Sequence Sequence() => new Sequence();

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
			=> new TweenerCore<float, float, FloatOptions>(FloatPlugin.Instance, getter, setter, endValue, duration);

		public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
			=> new TweenerCore<Vector2, Vector2, VectorOptions>(Vector2Plugin.Instance, getter, setter, endValue, duration);

		public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
			=> new TweenerCore<Vector3, Vector3, VectorOptions>(Vector3Plugin.Instance, getter, setter, endValue, duration);

		public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
			=> new TweenerCore<Color, Color, ColorOptions>(ColorPlugin.Instance, getter, setter, endValue, duration);

		public static TweenerCore<T1, T2, TPlugOptions> To<T1, T2, TPlugOptions>(ABSTweenPlugin<T1, T2, TPlugOptions> plugin, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration)
			where TPlugOptions : struct
			=> new TweenerCore<T1, T2, TPlugOptions>(plugin, getter, setter, endValue, duration);

		/// <summary>A fade: tweens only the alpha of a colour.</summary>
		internal static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			var t = To(getter, setter, new Color(0f, 0f, 0f, endValue), duration);
			t.plugOptions.alphaOnly = true;
			return t;
		}

		/// <summary>
		/// Fixed seed: in this stub every run shakes the same way, unlike DOTween, which draws its
		/// shake angles from Unity's Random.
		/// </summary>
		static readonly System.Random shakeRandom = new System.Random(0);

		/// <summary>
		/// A shake: vibrato * duration random offsets of the given strength (shrinking to zero if fadeOut), each turned away from
		/// the previous by 180 +- randomness degrees, ending back on the start value.
		/// </summary>
		internal static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength, int vibrato, float randomness, bool ignoreZ, bool snapping, bool fadeOut)
		{
			int count = Mathf.Max(2, (int)(vibrato * duration));
			var offsets = new Vector3[count];
			float angle = (float)(shakeRandom.NextDouble() * 360.0);
			for (int i = 0; i < count - 1; i++)
			{
				float s = fadeOut ? strength * (count - 1 - i) / (count - 1) : strength;
				if (i > 0) angle = angle - 180f + (float)((shakeRandom.NextDouble() * 2.0 - 1.0) * randomness);
				float rad = angle * Mathf.Deg2Rad;
				float z = ignoreZ ? 0f : (float)(shakeRandom.NextDouble() * 2.0 - 1.0) * s;
				offsets[i] = new Vector3(Mathf.Cos(rad) * s, Mathf.Sin(rad) * s, z);
			}
			offsets[count - 1] = Vector3.zero;
			var t = new TweenerCore<Vector3, Vector3[], Vector3ArrayOptions>(Vector3ArrayPlugin.Instance, getter, setter, offsets, duration);
			t.plugOptions.snapping = snapping;
			t.plugOptions.ignoreZ = ignoreZ;
			t.easeType = Ease.Linear;
			return t;
		}

		/// <summary>Kills the tweens whose id or target is <paramref name="targetOrId"/>, completing them first if asked; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			int count = 0;
			foreach (Tween t in TweenManager.Filter(targetOrId))
			{
				if (complete) t.Complete();
				if (t.active)
				{
					t.Kill();
					count++;
				}
				else if (complete)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>Completes the tweens whose id or target is <paramref name="targetOrId"/>; returns how many.</summary>
		public static int Complete(object targetOrId)
		{
			var done = TweenManager.Filter(targetOrId);
			foreach (Tween t in done) t.Complete();
			return done.Count;
		}

		/// <summary>Kills every running tween, completing them first if asked; returns how many.</summary>
		public static int KillAll(bool complete = false) => Kill(null, complete);

		/// <summary>Pauses the tweens with this id or target; returns how many were playing.</summary>
		internal static int Pause(object targetOrId)
		{
			int count = 0;
			foreach (Tween t in TweenManager.Filter(targetOrId))
				if (t.isPlaying)
				{
					t.isPlaying = false;
					count++;
				}
			return count;
		}

		/// <summary>Plays the paused, unfinished tweens with this id or target; returns how many started playing.</summary>
		internal static int Play(object targetOrId)
		{
			int count = 0;
			foreach (Tween t in TweenManager.Filter(targetOrId))
				if (!t.isPlaying && !t.isComplete)
				{
					t.isPlaying = true;
					count++;
				}
			return count;
		}
	}

	/// <summary>Holds the top-level tweens and advances them once a frame from the engine loop, in scaled or unscaled time.</summary>
	internal static class TweenManager
	{
		static readonly List<Tween> tweens = new List<Tween>();

		static TweenManager()
		{
			EngineLoop.OnFrame += Update;
		}

		internal static void Add(Tween t) => tweens.Add(t);

		internal static void SetCapacity(int capacity)
		{
			if (capacity > tweens.Capacity) tweens.Capacity = capacity;
		}

		/// <summary>The live top-level tweens with this id or target (all of them if null).</summary>
		internal static List<Tween> Filter(object targetOrId)
		{
			var result = new List<Tween>();
			foreach (Tween t in tweens)
				if (t.active && !t.isSequenced && (targetOrId == null || Equals(t.id, targetOrId) || Equals(t.target, targetOrId)))
					result.Add(t);
			return result;
		}

		static void Update()
		{
			float deltaTime = Time.deltaTime;
			float unscaledDeltaTime = Time.unscaledDeltaTime;
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || t.isSequenced) continue;
				// This runs even when useSafeMode is false; in DOTween, with safe mode off,
				// setting a destroyed target throws instead of killing the tween.
				if (t.target is Object o && o == null)
				{
					// Safe mode: a tween whose target was destroyed is killed.
					t.Kill();
					continue;
				}
				t.Update(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
			}
			tweens.RemoveAll(t => !t.active || t.isSequenced);
		}
	}
}
