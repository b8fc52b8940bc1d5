// Stand-in for DOTween's TweenSettingsExtensions (DG.Tweening): the chained settings, callbacks and Sequence building.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetId<T>(this T t, object objectId) where T : Tween
		{
			if (t == null || !t.active) return t;
			t.id = objectId;
			return t;
		}

		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			if (t == null || !t.active) return t;
			t.target = target;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			if (t == null || !t.active || t.CreationLocked) return t;
			t.loops = loops;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t == null || !t.active || t.CreationLocked) return t;
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t == null || !t.active) return t;
			t.easeType = ease;
			return t;
		}

		/// <summary>True: the tween runs on unscaled time (ignores Time.timeScale).</summary>
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			if (t == null || !t.active) return t;
			t.isIndependentUpdate = isIndependentUpdate;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t == null || !t.active) return t;
			t.onUpdate = action;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t == null || !t.active) return t;
			t.onComplete = action;
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t == null || !t.active) return t;
			t.onKill = action;
			return t;
		}

		/// <summary>Adds a tween at the end of the sequence.</summary>
		public static Sequence Append(this Sequence s, Tween t)
		{
			// Unlike DOTween, this stub does not check whether the sequence has already started,
			// so a tween can still be added after it has run.
			if (s == null || !s.active || t == null || !t.active || t.isSequenced) return s;
			s.InsertTween(s.duration, t);
			return s;
		}

		/// <summary>Adds a tween at a time of the sequence (it may overlap others).</summary>
		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			if (s == null || !s.active || t == null || !t.active || t.isSequenced) return s;
			s.InsertTween(atPosition, t);
			return s;
		}

		/// <summary>Adds an empty interval at the end of the sequence.</summary>
		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			if (s == null || !s.active) return s;
			s.AppendInterval(interval);
			return s;
		}

		/// <summary>Adds a callback fired when the sequence reaches the given time.</summary>
		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
		{
			if (s == null || !s.active) return s;
			s.InsertCallback(atPosition, callback);
			return s;
		}
	}
}
