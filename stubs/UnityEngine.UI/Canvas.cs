// Stand-in for Unity's Canvas (UnityEngine): sorting, render mode and scale; ForceUpdateCanvases runs the UI layout.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		[SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
		[SerializeField] int m_SortingOrder;
		[SerializeField] bool m_OverrideSorting;
		[SerializeField] float m_ScaleFactor = 1f;

		public static event System.Action willRenderCanvases;

		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }

		// A nested canvas shares its root's order unless it overrides sorting.
		public int sortingOrder
		{
			get { return isRootCanvas || m_OverrideSorting ? m_SortingOrder : rootCanvas.sortingOrder; }
			set { m_SortingOrder = value; }
		}

		public bool isRootCanvas => ParentCanvas() == null;

		public Canvas rootCanvas
		{
			get
			{
				Canvas c = this;
				Canvas p;
				while ((p = c.ParentCanvas()) != null) c = p;
				return c;
			}
		}

		Canvas ParentCanvas()
		{
			Transform t = transform.parent;
			while (t != null)
			{
				Canvas c = t.GetComponent<Canvas>();
				if (c != null && c.enabled) return c;
				t = t.parent;
			}
			return null;
		}

		// A root overlay canvas covers the screen: its rectangle is the screen size divided by its scale, its lower-left corner at (0, 0).
		internal void DriveRootRect()
		{
			if (!isRootCanvas || m_RenderMode != RenderMode.ScreenSpaceOverlay) return;
			RectTransform rt = transform as RectTransform;
			if (rt == null) return;
			float scale = m_ScaleFactor > 0f ? m_ScaleFactor : 1f;
			rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
			rt.localScale = new Vector3(scale, scale, scale);
			rt.position = new Vector3(Screen.width * rt.pivot.x, Screen.height * rt.pivot.y, 0f);
		}

		void LateUpdate()
		{
			DriveRootRect();
		}

		// Runs the pending UI layout now, as Unity does before it draws.
		public static void ForceUpdateCanvases()
		{
			foreach (Canvas c in FindObjectsOfType<Canvas>()) c.DriveRootRect();
			UnityEngine.UI.LayoutRebuilder.RebuildAll();
			willRenderCanvases?.Invoke();
		}
	}
}
