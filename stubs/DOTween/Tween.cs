// Stand-in for DOTween's Tween, Tweener and TweenCallback (DG.Tweening): the timeline that every tween and sequence runs on.
using System;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// A tween's time line: <see cref="Goto"/> moves it to a time (loops included), sets its target's value and fires
	/// OnStart (first time), OnUpdate, OnStepComplete (each finished loop) and OnComplete, in that order.
	/// Top-level tweens are advanced by <see cref="TweenManager"/> each frame; nested ones by their <see cref="Sequence"/>.
	/// </summary>
	public abstract class Tween
	{
		internal object id;
		internal object target;
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease easeType = DOTween.defaultEaseType;
		internal bool autoKill = DOTween.defaultAutoKill;
		internal bool isIndependentUpdate;
		internal TweenCallback onStart;
		internal TweenCallback onUpdate;
		internal TweenCallback onStepComplete;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;

		internal bool active = true;
		internal bool isPlaying = true;
		internal bool isComplete;
		internal bool isSequenced;
		internal bool startupDone;
		internal bool playedOnce;
		internal float elapsed;
		internal int completedLoops;

		internal Tween()
		{
			TweenManager.Add(this);
		}

		/// <summary>Loops and settings can no longer change once the tween has started or is nested.</summary>
		internal bool CreationLocked => isSequenced || startupDone;

		/// <summary>Number of loops run: -1 (infinite) stays, 0 counts as 1.</summary>
		internal int TotalLoops => loops < 0 ? -1 : Math.Max(loops, 1);

		internal float FullDuration => TotalLoops < 0 ? float.PositiveInfinity : duration * TotalLoops;

		/// <summary>Reads the start values from the target (once, when first rendered).</summary>
		internal abstract void Startup();

		/// <summary>Sets the target for <paramref name="loopPosition"/> seconds into loop number <paramref name="loopIndex"/>.</summary>
		internal abstract void Render(float loopPosition, int loopIndex);

		/// <summary>Sets the target back to its value at the tween's beginning (a sequence rewinding or playing backwards).</summary>
		internal abstract void RenderStart();

		/// <summary>Moves the tween to <paramref name="to"/> seconds from its beginning and fires the callbacks that this passes.</summary>
		internal void Goto(float to)
		{
			if (!startupDone)
			{
				startupDone = true;
				Startup();
			}
			if (!playedOnce)
			{
				playedOnce = true;
				Fire(onStart);
			}
			bool wasComplete = isComplete;
			int previousLoops = completedLoops;
			int total = TotalLoops;
			float loopPosition;
			int loopIndex;
			if (to < 0f) to = 0f;
			if (duration <= 0f || (total > 0 && to >= duration * total))
			{
				completedLoops = total > 0 ? total : 1;
				loopIndex = completedLoops - 1;
				loopPosition = duration;
				elapsed = duration * completedLoops;
				isComplete = true;
				isPlaying = false;
			}
			else
			{
				completedLoops = (int)(to / duration);
				loopIndex = completedLoops;
				loopPosition = to - completedLoops * duration;
				elapsed = to;
				isComplete = false;
			}
			Render(loopPosition, loopIndex);
			Fire(onUpdate);
			for (int i = previousLoops; i < completedLoops; i++) Fire(onStepComplete);
			if (isComplete && !wasComplete) Fire(onComplete);
		}

		/// <summary>One frame of a top-level tween; kills it when it completes with autoKill.</summary>
		internal void Update(float deltaTime)
		{
			if (!active || !isPlaying || isComplete) return;
			Goto(elapsed + deltaTime);
			if (active && isComplete && autoKill) Kill();
		}

		/// <summary>Jumps to the end (not for infinite loops), firing the callbacks; kills the tween if autoKill.</summary>
		internal void Complete()
		{
			if (!active || isSequenced || TotalLoops < 0) return;
			if (!isComplete) Goto(FullDuration);
			if (active && autoKill) Kill();
		}

		/// <summary>Kills the tween (and what it holds), firing OnKill; a killed tween is invalid.</summary>
		internal virtual void Kill()
		{
			if (!active) return;
			active = false;
			isPlaying = false;
			Fire(onKill);
		}

		/// <summary>Runs a callback; in safe mode an exception in it is logged as a warning and the tween goes on, as DOTween does.</summary>
		internal static void Fire(TweenCallback callback)
		{
			if (callback == null) return;
			if (!DOTween.useSafeMode)
			{
				callback();
				return;
			}
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogWarning("DOTween: an error inside a tween callback was taken care of > " + e.Message + "\n\n" + e.StackTrace + "\n\n");
			}
		}

		/// <summary>Warns (unless logging errors only) about a call on a tween that was already killed.</summary>
		internal bool CheckValid()
		{
			if (active) return true;
			if (DOTween.logBehaviour != LogBehaviour.ErrorsOnly)
				Debug.LogWarning("DOTween: this Tween has been killed and is now invalid");
			return false;
		}
	}

	/// <summary>A tween that changes one value from a start to an end.</summary>
	public abstract class Tweener : Tween
	{
		/// <summary>Applies the eased progress <paramref name="ratio"/> (0..1) on top of <paramref name="increments"/> whole changes (incremental loops).</summary>
		internal abstract void Apply(float ratio, int increments);

		internal override void Render(float loopPosition, int loopIndex)
		{
			bool backwards = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
			float position = backwards ? duration - loopPosition : loopPosition;
			Apply(EaseManager.Evaluate(easeType, position, duration), loopType == LoopType.Incremental ? loopIndex : 0);
		}

		internal override void RenderStart()
		{
			if (startupDone) Apply(0f, 0);
			isComplete = false;
			completedLoops = 0;
			elapsed = 0f;
		}
	}
}
