// Stand-in for DOTween's path tweens (DG.Tweening.Plugins.Core.PathCore Path and PathPlugin, DG.Tweening.Plugins.Options PathOptions).
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
	public struct PathOptions
	{
		public PathMode mode;
	}
}

namespace DG.Tweening.Plugins.Core.PathCore
{
	/// <summary>A linear path through waypoints; at start-up the target's current position becomes its first point.</summary>
	public class Path
	{
		internal readonly PathType type;
		internal readonly Vector3[] waypoints;
		internal readonly int subdivisionsXSegment;
		internal readonly Color? gizmoColor;

		Vector3[] points;
		float[] distances;

		public Path(PathType type, Vector3[] waypoints, int subdivisionsXSegment, Color? gizmoColor = null)
		{
			this.type = type;
			this.waypoints = waypoints;
			this.subdivisionsXSegment = subdivisionsXSegment;
			this.gizmoColor = gizmoColor;
		}

		/// <summary>Prepends the start position and measures the path.</summary>
		internal void StartFrom(Vector3 start)
		{
			var all = new List<Vector3> { start };
			all.AddRange(waypoints);
			points = all.ToArray();
			distances = new float[points.Length];
			for (int i = 1; i < points.Length; i++)
				distances[i] = distances[i - 1] + Vector3.Distance(points[i - 1], points[i]);
		}

		internal float Length => distances[distances.Length - 1];

		/// <summary>The point at a share (0..1) of the path's length: constant speed along it.</summary>
		internal Vector3 PointAt(float ratio)
		{
			float d = Length * ratio;
			for (int i = 1; i < points.Length; i++)
			{
				if (d <= distances[i])
				{
					float segment = distances[i] - distances[i - 1];
					return segment <= 0f ? points[i] : Vector3.Lerp(points[i - 1], points[i], (d - distances[i - 1]) / segment);
				}
			}
			return points[points.Length - 1];
		}
	}

	/// <summary>Moves a Vector3 along a <see cref="Path"/>. (Placed here, where the game's BoardUtility finds it through its usings.)</summary>
	public sealed class PathPlugin : ABSTweenPlugin<Vector3, Path, PathOptions>
	{
		static readonly PathPlugin instance = new PathPlugin();

		public static ABSTweenPlugin<Vector3, Path, PathOptions> Get() => instance;

		internal override void Startup(TweenerCore<Vector3, Path, PathOptions> t)
		{
			t.endValue.StartFrom(t.getter());
			t.startValue = t.endValue;
			t.changeValue = t.endValue;
		}

		internal override void Apply(TweenerCore<Vector3, Path, PathOptions> t, float ratio, int increments)
		{
			// Increments are ignored here, so incremental loops replay one path; DOTween shifts
			// the path by its start-to-end offset each loop.
			t.setter(t.endValue.PointAt(ratio));
		}
	}
}
