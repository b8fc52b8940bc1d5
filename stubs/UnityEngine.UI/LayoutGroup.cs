// Stand-in for Unity's LayoutGroup and LayoutRebuilder (UnityEngine.UI): lays out the active child rectangles from the top-left.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : EventSystems.UIBehaviour
	{
		internal static readonly List<LayoutGroup> activeGroups = new List<LayoutGroup>();

		public RectTransform rectTransform => transform as RectTransform;

		// The space the children take, worked out by the last layout.
		public float preferredWidth { get; protected set; }
		public float preferredHeight { get; protected set; }

		protected List<RectTransform> rectChildren
		{
			get
			{
				List<RectTransform> children = new List<RectTransform>();
				for (int i = 0; i < transform.childCount; i++)
				{
					RectTransform child = transform.GetChild(i) as RectTransform;
					// Only inactive children are left out here, unlike Unity, which also skips
					// children whose layout element is set to ignore layout.
					if (child != null && child.gameObject.activeInHierarchy) children.Add(child);
				}
				return children;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!activeGroups.Contains(this)) activeGroups.Add(this);
		}

		protected override void OnDisable()
		{
			activeGroups.Remove(this);
			base.OnDisable();
		}

		// Places the children; Unity does it before the canvas is drawn, here at the end of each frame or when forced.
		public abstract void SetLayout();

		protected virtual void LateUpdate()
		{
			SetLayout();
		}

		// Puts a child at (x, y) from the top-left of this rectangle with the given size.
		protected static void SetChild(RectTransform child, float x, float y, float width, float height)
		{
			child.anchorMin = new Vector2(0f, 1f);
			child.anchorMax = new Vector2(0f, 1f);
			child.sizeDelta = new Vector2(width, height);
			child.anchoredPosition = new Vector2(x + width * child.pivot.x, -y - height * (1f - child.pivot.y));
		}
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
		public enum Axis { Horizontal = 0, Vertical = 1 }

		[SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] Vector2 m_Spacing = Vector2.zero;
		[SerializeField] Constraint m_Constraint = Constraint.Flexible;
		[SerializeField] int m_ConstraintCount = 2;
		[SerializeField] Axis m_StartAxis = Axis.Horizontal;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = System.Math.Max(1, value); } }

		/// <summary>
		/// Cells start at the top-left, with no padding, child alignment or start corner, unlike
		/// Unity's GridLayoutGroup, which applies all three.
		/// </summary>
		public override void SetLayout()
		{
			List<RectTransform> children = rectChildren;
			int n = children.Count;
			int columns, rows;
			if (m_Constraint == Constraint.FixedColumnCount)
			{
				columns = m_ConstraintCount;
				rows = (n + columns - 1) / columns;
			}
			else if (m_Constraint == Constraint.FixedRowCount)
			{
				rows = m_ConstraintCount;
				columns = (n + rows - 1) / rows;
			}
			else
			{
				float width = rectTransform != null ? rectTransform.rect.width : 0f;
				columns = System.Math.Max(1, Mathf.FloorToInt((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
				rows = (n + columns - 1) / columns;
			}
			columns = System.Math.Max(1, columns);
			rows = System.Math.Max(1, rows);
			for (int i = 0; i < n; i++)
			{
				int column = m_StartAxis == Axis.Horizontal ? i % columns : i / rows;
				int row = m_StartAxis == Axis.Horizontal ? i / columns : i % rows;
				SetChild(children[i], column * (m_CellSize.x + m_Spacing.x), row * (m_CellSize.y + m_Spacing.y), m_CellSize.x, m_CellSize.y);
			}
			int usedColumns = System.Math.Min(columns, System.Math.Max(1, n));
			preferredWidth = usedColumns * m_CellSize.x + (usedColumns - 1) * m_Spacing.x;
			preferredHeight = rows * m_CellSize.y + (rows - 1) * m_Spacing.y;
		}
	}

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Lays out every enabled group at once, unlike Unity's LayoutRebuilder, whose public calls
		/// rebuild the layout under one given root.
		/// </summary>
		internal static void RebuildAll()
		{
			LayoutGroup.activeGroups.RemoveAll(g => g == null);
			foreach (LayoutGroup group in LayoutGroup.activeGroups.ToArray()) group.SetLayout();
		}
	}
}
