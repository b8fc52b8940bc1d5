// Stand-in for Unity's ScrollRect (UnityEngine.UI): content and viewport, a normalized position that moves the content.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : EventSystems.UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		// (0, 0) is the bottom-left of the content, (1, 1) its top-left shown at the viewport's top.
		Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}

		RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

		// Keeps the position and moves the content by the part of it that does not fit the viewport.
		protected virtual void SetNormalizedPosition(float value, int axis)
		{
			value = Mathf.Clamp01(value);
			Vector2 old = m_NormalizedPosition;
			if (axis == 0) m_NormalizedPosition.x = value; else m_NormalizedPosition.y = value;
			if (m_Content != null && viewRect != null)
			{
				Vector2 anchored = m_Content.anchoredPosition;
				if (axis == 0)
				{
					float hidden = Mathf.Max(0f, m_Content.rect.width - viewRect.rect.width);
					anchored.x = -value * hidden;
				}
				else
				{
					float hidden = Mathf.Max(0f, m_Content.rect.height - viewRect.rect.height);
					anchored.y = (1f - value) * hidden;
				}
				m_Content.anchoredPosition = anchored;
			}
			if (old != m_NormalizedPosition) m_OnValueChanged.Invoke(m_NormalizedPosition);
		}
	}
}
