// Stand-in for DOTween's DOTweenModuleUI shortcuts on RectTransform (DG.Tweening).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static partial class DOTweenModuleUI
	{
		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			var t = DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration);
			t.plugOptions.snapping = snapping;
			return t.SetTarget(target);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			var t = DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(endValue, 0f), duration);
			t.plugOptions.axis = 1;
			t.plugOptions.snapping = snapping;
			return t.SetTarget(target);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			var t = DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(0f, endValue), duration);
			t.plugOptions.axis = 2;
			t.plugOptions.snapping = snapping;
			return t.SetTarget(target);
		}

		public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			// Shake offsets in this stub come from one fixed-seed System.Random shared by all
			// shakes, so each run repeats the same shakes, unlike DOTween, which uses Unity's
			// Random.
			return DOTween.Shake(() => target.anchoredPosition, x => target.anchoredPosition = x, duration, strength, vibrato, randomness, true, snapping, fadeOut).SetTarget(target);
		}
	}
}
