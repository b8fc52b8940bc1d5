// Stand-in for Unity's CanvasScaler (UnityEngine.UI): works out its canvas's scale factor from the screen size.
namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : EventSystems.UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

		[SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
		[SerializeField] float m_ScaleFactor = 1f;
		[SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
		[SerializeField] ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
		[SerializeField] float m_MatchWidthOrHeight;

		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
		public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
		public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

		protected virtual void Update()
		{
			Canvas canvas = GetComponent<Canvas>();
			if (canvas == null || !canvas.isRootCanvas) return;
			// ConstantPhysicalSize falls through to the plain scale factor here, unlike Unity,
			// which works that mode's scale out from the screen's DPI.
			canvas.scaleFactor = m_UiScaleMode == ScaleMode.ScaleWithScreenSize ? ScreenSizeScale() : m_ScaleFactor;
			canvas.DriveRootRect();
		}

		float ScreenSizeScale()
		{
			float w = Screen.width, h = Screen.height;
			switch (m_ScreenMatchMode)
			{
				case ScreenMatchMode.Expand:
					return Mathf.Min(w / m_ReferenceResolution.x, h / m_ReferenceResolution.y);
				case ScreenMatchMode.Shrink:
					return Mathf.Max(w / m_ReferenceResolution.x, h / m_ReferenceResolution.y);
				default:
					float logWidth = (float)System.Math.Log(w / m_ReferenceResolution.x, 2);
					float logHeight = (float)System.Math.Log(h / m_ReferenceResolution.y, 2);
					return (float)System.Math.Pow(2, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
			}
		}
	}
}
