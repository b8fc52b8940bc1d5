// Stand-in for Unity's RectTransform (UnityEngine): anchors, pivot, size and the rect they give.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);

		public RectTransform() { }

		internal override void CopyFrom(Transform other)
		{
			base.CopyFrom(other);
			if (other is RectTransform r)
			{
				anchorMinValue = r.anchorMinValue;
				anchorMaxValue = r.anchorMaxValue;
				pivotValue = r.pivotValue;
				sizeDeltaValue = r.sizeDeltaValue;
			}
		}

		internal void CopyRectValues(RectTransform r)
		{
			anchorMinValue = r.anchorMinValue;
			anchorMaxValue = r.anchorMaxValue;
			pivotValue = r.pivotValue;
			sizeDeltaValue = r.sizeDeltaValue;
		}

		Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

		// Point in the parent's local space that anchoredPosition is measured from.
		Vector2 AnchorReference
		{
			get
			{
				if (!(parent is RectTransform)) return Vector2.zero;
				Rect pr = ParentRect;
				Vector2 a = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
				return pr.position + Vector2.Scale(pr.size, a);
			}
		}

		public Vector2 anchorMin { get => anchorMinValue; set { Vector2 ap = anchoredPosition; anchorMinValue = value; anchoredPosition = ap; } }
		public Vector2 anchorMax { get => anchorMaxValue; set { Vector2 ap = anchoredPosition; anchorMaxValue = value; anchoredPosition = ap; } }
		public Vector2 pivot { get => pivotValue; set { Vector2 ap = anchoredPosition; pivotValue = value; anchoredPosition = ap; } }
		public Vector2 sizeDelta { get => sizeDeltaValue; set { Vector2 ap = anchoredPosition; sizeDeltaValue = value; anchoredPosition = ap; } }

		public Vector2 anchoredPosition
		{
			get { Vector3 lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference; }
			set { Vector2 r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
		}

		public Rect rect
		{
			get
			{
				Rect pr = ParentRect;
				float w = sizeDeltaValue.x + (anchorMaxValue.x - anchorMinValue.x) * pr.width;
				float h = sizeDeltaValue.y + (anchorMaxValue.y - anchorMinValue.y) * pr.height;
				return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
			}
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue);
			set
			{
				Vector2 offset = value - offsetMin;
				Vector2 ap = anchoredPosition;
				sizeDeltaValue -= offset;
				anchoredPosition = ap + Vector2.Scale(offset, Vector2.one - pivotValue);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
			set
			{
				Vector2 offset = value - offsetMax;
				Vector2 ap = anchoredPosition;
				sizeDeltaValue += offset;
				anchoredPosition = ap + Vector2.Scale(offset, pivotValue);
			}
		}

		/// <summary>
		/// A null array or one shorter than four throws here, unlike Unity, which logs an error and
		/// returns without filling it.
		/// </summary>
		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
			corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
			corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
		}
	}
}
