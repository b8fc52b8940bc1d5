// Stand-in for DOTween's ShortcutExtensions (DG.Tweening): tween shortcuts on Transform and Component.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			var t = DOTween.To(() => target.position, x => target.position = x, endValue, duration);
			t.plugOptions.snapping = snapping;
			return t.SetTarget(target);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			var t = DOTween.To(() => target.position, x => target.position = x, new Vector3(0f, endValue, 0f), duration);
			t.plugOptions.axis = 2;
			t.plugOptions.snapping = snapping;
			return t.SetTarget(target);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).SetTarget(target);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return DOTween.Shake(() => target.position, x => target.position = x, duration, strength, vibrato, randomness, true, snapping, fadeOut).SetTarget(target);
		}

		/// <summary>Shakes the local rotation (as Euler angles) around the start rotation.</summary>
		public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return DOTween.Shake(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), duration, strength, vibrato, randomness, false, false, fadeOut).SetTarget(target);
		}

		/// <summary>Moves the transform's position along the waypoints (from where it is), at constant speed.</summary>
		public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			if (resolution < 1) resolution = 1;
			var t = DOTween.To(PathPlugin.Get(), () => target.position, x => target.position = x, new Path(pathType, path, resolution, gizmoColor), duration).SetTarget(target);
			t.plugOptions.mode = pathMode;
			return t;
		}

		/// <summary>Pauses the tweens whose target is this component; returns how many.</summary>
		public static int DOPause(this Component target) => DOTween.Pause(target);

		/// <summary>Plays the paused tweens whose target is this component; returns how many.</summary>
		public static int DOPlay(this Component target) => DOTween.Play(target);
	}
}
