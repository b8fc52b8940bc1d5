// Stand-in for Unity's Graphic and MaskableGraphic (UnityEngine.UI): colour, raycast target, canvas; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		// Enabled graphics, for the event system's raycasts.
		internal static readonly List<Graphic> activeGraphics = new List<Graphic>();

		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

		public RectTransform rectTransform => transform as RectTransform ?? GetComponent<RectTransform>();

		public Canvas canvas => GetComponentInParent<Canvas>();

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!activeGraphics.Contains(this)) activeGraphics.Add(this);
		}

		protected override void OnDisable()
		{
			activeGraphics.Remove(this);
			base.OnDisable();
		}

		protected override void OnDestroy()
		{
			activeGraphics.Remove(this);
			base.OnDestroy();
		}

		public virtual void SetNativeSize() { }

		// True when the screen point is inside this graphic's rectangle and no canvas group above blocks raycasts.
		public virtual bool Raycast(Vector2 sp)
		{
			if (!isActiveAndEnabled || !raycastTarget) return false;
			RectTransform rt = rectTransform;
			if (rt == null) return false;
			Vector3[] corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			float xMin = Mathf.Min(corners[0].x, corners[2].x), yMin = Mathf.Min(corners[0].y, corners[2].y);
			Rect world = new Rect(xMin, yMin, Mathf.Max(corners[0].x, corners[2].x) - xMin, Mathf.Max(corners[0].y, corners[2].y) - yMin);
			if (!world.Contains(sp)) return false;
			return CanvasGroup.AllowsRaycasts(transform);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
