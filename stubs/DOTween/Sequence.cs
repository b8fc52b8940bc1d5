// Stand-in for DOTween's Sequence (DG.Tweening): tweens and callbacks placed on one time line.
using System.Collections.Generic;

namespace DG.Tweening
{
	/// <summary>
	/// Plays its nested tweens and callbacks on its own time line: each nested tween is moved to (sequence time - its start);
	/// callbacks fire when the time line passes them going forwards. Restart loops rewind the nested tweens, Yoyo loops play them backwards.
	/// </summary>
	public sealed class Sequence : Tween
	{
		sealed class Item
		{
			internal float start;
			internal Tween tween;
			internal TweenCallback callback;
			internal float End => tween != null ? start + tween.FullDuration : start;
		}

		readonly List<Item> items = new List<Item>();
		float renderedPosition = -1f;
		int renderedLoop = -1;

		internal Sequence()
		{
			easeType = Ease.Linear;
		}

		internal void InsertTween(float atPosition, Tween t)
		{
			t.isSequenced = true;
			if (t.loops < 0) t.loops = 1;
			AddItem(new Item { start = atPosition, tween = t });
		}

		internal void InsertCallback(float atPosition, TweenCallback callback)
		{
			AddItem(new Item { start = atPosition, callback = callback });
		}

		internal void AppendInterval(float interval)
		{
			duration += interval;
		}

		// Keeps the items in start order (stable for equal starts) and stretches the sequence to the last end.
		void AddItem(Item item)
		{
			int i = items.Count;
			while (i > 0 && items[i - 1].start > item.start) i--;
			items.Insert(i, item);
			if (item.End > duration) duration = item.End;
		}

		internal override void Startup()
		{
		}

		internal override void Render(float loopPosition, int loopIndex)
		{
			bool backwards = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
			if (loopIndex != renderedLoop)
			{
				if (renderedLoop >= 0)
				{
					bool wasBackwards = loopType == LoopType.Yoyo && renderedLoop % 2 == 1;
					RunTo(wasBackwards ? 0f : duration);
					if (loopType != LoopType.Yoyo)
					{
						Rewind();
						renderedPosition = -1f;
					}
				}
				renderedLoop = loopIndex;
			}
			RunTo(backwards ? duration - loopPosition : loopPosition);
		}

		internal override void RenderStart()
		{
			Rewind();
			renderedPosition = -1f;
			renderedLoop = -1;
			isComplete = false;
			completedLoops = 0;
			elapsed = 0f;
		}

		void Rewind()
		{
			for (int i = items.Count - 1; i >= 0; i--)
				if (items[i].tween != null && items[i].tween.startupDone)
					items[i].tween.RenderStart();
		}

		// Moves the time line from renderedPosition to position, rendering the nested tweens in the direction of travel.
		void RunTo(float position)
		{
			float from = renderedPosition;
			if (position >= from)
			{
				foreach (Item item in items.ToArray())
				{
					if (!active) return;
					if (item.callback != null)
					{
						if (item.start > from && item.start <= position) Fire(item.callback);
					}
					else if (position >= item.start && item.tween.active && !item.tween.isComplete)
					{
						item.tween.Goto(position - item.start);
					}
				}
			}
			else
			{
				for (int i = items.Count - 1; i >= 0; i--)
				{
					Item item = items[i];
					if (item.tween == null || !item.tween.active || !item.tween.startupDone || position >= item.End) continue;
					if (position > item.start) item.tween.Goto(position - item.start);
					else if (item.tween.isComplete || item.tween.elapsed > 0f) item.tween.RenderStart();
				}
			}
			renderedPosition = position;
		}

		internal override void Kill()
		{
			if (!active) return;
			base.Kill();
			foreach (Item item in items)
				if (item.tween != null) item.tween.Kill();
		}
	}
}
