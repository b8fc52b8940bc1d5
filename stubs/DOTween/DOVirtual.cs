// Stand-in for DOTween's DOVirtual (DG.Tweening): callbacks fired after a delay.
namespace DG.Tweening
{
	public static class DOVirtual
	{
		/// <summary>Fires the callback once after <paramref name="delay"/> seconds (of unscaled time unless ignoreTimeScale is false).</summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			Sequence s = DOTween.Sequence();
			s.AppendInterval(delay);
			s.onStepComplete = callback;
			s.isIndependentUpdate = ignoreTimeScale;
			s.autoKill = true;
			return s;
		}
	}
}
