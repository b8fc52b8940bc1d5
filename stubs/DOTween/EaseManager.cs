// Stand-in for DOTween's EaseManager (DG.Tweening.Core.Easing): the curves of the Ease values.
using System;

namespace DG.Tweening.Core.Easing
{
	public static class EaseManager
	{
		/// <summary>Eased progress (0..1) of a tween that is at <paramref name="time"/> of <paramref name="duration"/>.</summary>
		internal static float Evaluate(Ease ease, float time, float duration)
		{
			if (duration <= 0f) return 1f;
			float t = time / duration;
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			switch (ease)
			{
				case Ease.InSine:
					return 1f - (float)Math.Cos(t * Math.PI / 2.0);
				case Ease.OutQuad:
					return -t * (t - 2f);
				default: // Linear
					return t;
			}
		}
	}
}
