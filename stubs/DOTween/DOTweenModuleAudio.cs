// Stand-in for DOTween's DOTweenModuleAudio shortcuts on AudioSource (DG.Tweening).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTweenModuleAudio
	{
		/// <summary>Tweens the volume to endValue (kept within 0..1).</summary>
		public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
		{
			if (endValue < 0f) endValue = 0f;
			else if (endValue > 1f) endValue = 1f;
			return DOTween.To(() => target.volume, x => target.volume = x, endValue, duration).SetTarget(target);
		}
	}
}
