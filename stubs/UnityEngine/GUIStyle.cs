// Stand-in for Unity's GUIStyle and GUIStyleState (UnityEngine): the look of an immediate-mode GUI label, kept, not drawn.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}
}
