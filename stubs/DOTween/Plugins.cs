// Stand-in for DOTween's tween plugins and their options (DG.Tweening.Plugins.Core, DG.Tweening.Plugins, DG.Tweening.Plugins.Options).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Core
{
	/// <summary>How a TweenerCore reads its start value and sets its target for a given progress.</summary>
	public abstract class ABSTweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct
	{
		/// <summary>Reads the start value through the getter and works out the change to the end value.</summary>
		internal abstract void Startup(TweenerCore<T1, T2, TPlugOptions> t);

		/// <summary>Sets the target to start + change * (increments + ratio).</summary>
		internal abstract void Apply(TweenerCore<T1, T2, TPlugOptions> t, float ratio, int increments);
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct FloatOptions
	{
		internal bool snapping;
	}

	/// <summary>Axis: 0 = all components; else the one component (0x, 1y, 2z) + 1 that the tween changes.</summary>
	public struct VectorOptions
	{
		internal int axis;
		internal bool snapping;
	}

	public struct ColorOptions
	{
		internal bool alphaOnly;
	}

	/// <summary>Options of a shake: the offsets are relative to the value at start-up; Z is left alone if ignoreZ.</summary>
	public struct Vector3ArrayOptions
	{
		internal bool snapping;
		internal bool ignoreZ;
	}
}

namespace DG.Tweening.Plugins
{
	internal sealed class FloatPlugin : ABSTweenPlugin<float, float, FloatOptions>
	{
		internal static readonly FloatPlugin Instance = new FloatPlugin();

		internal override void Startup(TweenerCore<float, float, FloatOptions> t)
		{
			t.startValue = t.getter();
			t.changeValue = t.endValue - t.startValue;
		}

		internal override void Apply(TweenerCore<float, float, FloatOptions> t, float ratio, int increments)
		{
			float v = t.startValue + t.changeValue * (increments + ratio);
			t.setter(t.plugOptions.snapping ? Mathf.Round(v) : v);
		}
	}

	internal sealed class Vector2Plugin : ABSTweenPlugin<Vector2, Vector2, VectorOptions>
	{
		internal static readonly Vector2Plugin Instance = new Vector2Plugin();

		internal override void Startup(TweenerCore<Vector2, Vector2, VectorOptions> t)
		{
			t.startValue = t.getter();
			Vector2 end = t.endValue;
			if (t.plugOptions.axis == 1) end.y = t.startValue.y;
			else if (t.plugOptions.axis == 2) end.x = t.startValue.x;
			t.endValue = end;
			t.changeValue = end - t.startValue;
		}

		internal override void Apply(TweenerCore<Vector2, Vector2, VectorOptions> t, float ratio, int increments)
		{
			Vector2 v = t.startValue + t.changeValue * (increments + ratio);
			if (t.plugOptions.snapping) v = new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
			if (t.plugOptions.axis != 0)
			{
				// Only the constrained component changes; the other keeps whatever the target has now.
				Vector2 current = t.getter();
				if (t.plugOptions.axis == 1) current.x = v.x;
				else current.y = v.y;
				v = current;
			}
			t.setter(v);
		}
	}

	internal sealed class Vector3Plugin : ABSTweenPlugin<Vector3, Vector3, VectorOptions>
	{
		internal static readonly Vector3Plugin Instance = new Vector3Plugin();

		internal override void Startup(TweenerCore<Vector3, Vector3, VectorOptions> t)
		{
			t.startValue = t.getter();
			Vector3 end = t.endValue;
			if (t.plugOptions.axis != 0)
			{
				Vector3 s = t.startValue;
				if (t.plugOptions.axis != 1) end.x = s.x;
				if (t.plugOptions.axis != 2) end.y = s.y;
				if (t.plugOptions.axis != 3) end.z = s.z;
			}
			t.endValue = end;
			t.changeValue = end - t.startValue;
		}

		internal override void Apply(TweenerCore<Vector3, Vector3, VectorOptions> t, float ratio, int increments)
		{
			Vector3 v = t.startValue + t.changeValue * (increments + ratio);
			if (t.plugOptions.snapping) v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
			if (t.plugOptions.axis != 0)
			{
				Vector3 current = t.getter();
				if (t.plugOptions.axis == 1) current.x = v.x;
				else if (t.plugOptions.axis == 2) current.y = v.y;
				else current.z = v.z;
				v = current;
			}
			t.setter(v);
		}
	}

	internal sealed class ColorPlugin : ABSTweenPlugin<Color, Color, ColorOptions>
	{
		internal static readonly ColorPlugin Instance = new ColorPlugin();

		internal override void Startup(TweenerCore<Color, Color, ColorOptions> t)
		{
			t.startValue = t.getter();
			Color end = t.endValue;
			if (t.plugOptions.alphaOnly) end = new Color(t.startValue.r, t.startValue.g, t.startValue.b, end.a);
			t.endValue = end;
			t.changeValue = new Color(end.r - t.startValue.r, end.g - t.startValue.g, end.b - t.startValue.b, end.a - t.startValue.a);
		}

		internal override void Apply(TweenerCore<Color, Color, ColorOptions> t, float ratio, int increments)
		{
			float k = increments + ratio;
			Color s = t.startValue;
			Color c = t.changeValue;
			if (t.plugOptions.alphaOnly)
			{
				// A fade changes only the alpha; the colour keeps what the target has now.
				Color current = t.getter();
				current.a = s.a + c.a * k;
				t.setter(current);
			}
			else
			{
				t.setter(new Color(s.r + c.r * k, s.g + c.g * k, s.b + c.b * k, s.a + c.a * k));
			}
		}
	}

	/// <summary>Shakes: the end value holds the offsets to pass through (the last is zero), each over an equal share of the time.</summary>
	internal sealed class Vector3ArrayPlugin : ABSTweenPlugin<Vector3, Vector3[], Vector3ArrayOptions>
	{
		internal static readonly Vector3ArrayPlugin Instance = new Vector3ArrayPlugin();

		internal override void Startup(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t)
		{
			t.startValue = new[] { t.getter() };
			t.changeValue = t.endValue;
		}

		internal override void Apply(TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> t, float ratio, int increments)
		{
			Vector3[] offsets = t.changeValue;
			Vector3 origin = t.startValue[0];
			int n = offsets.Length;
			// Each offset gets an equal share of the time in this stub; DOTween gives later shake
			// segments longer durations.
			float p = ratio * n;
			int segment = Mathf.Min((int)p, n - 1);
			Vector3 from = segment == 0 ? Vector3.zero : offsets[segment - 1];
			Vector3 offset = Vector3.Lerp(from, offsets[segment], p - segment);
			if (t.plugOptions.ignoreZ) offset.z = 0f;
			Vector3 v = origin + offset;
			if (t.plugOptions.snapping) v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
			t.setter(v);
		}
	}
}
