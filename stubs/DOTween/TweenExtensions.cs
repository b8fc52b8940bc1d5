// Stand-in for DOTween's TweenExtensions (DG.Tweening): controlling a tween (Play, Pause, IsPlaying, Kill).
namespace DG.Tweening
{
	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween
		{
			if (t == null || !t.CheckValid() || t.isSequenced) return t;
			if (!t.isComplete) t.isPlaying = true;
			return t;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (t == null || !t.CheckValid() || t.isSequenced) return t;
			t.isPlaying = false;
			return t;
		}

		public static bool IsPlaying(this Tween t)
		{
			if (t == null || !t.CheckValid()) return false;
			return t.isPlaying;
		}

		/// <summary>Kills the tween, completing it first (OnComplete) if asked.</summary>
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.CheckValid() || t.isSequenced) return;
			if (complete) t.Complete();
			t.Kill();
		}
	}
}
