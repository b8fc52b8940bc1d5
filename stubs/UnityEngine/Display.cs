// Stand-in for Unity's Display (UnityEngine): the one display, sized as the Screen.
namespace UnityEngine
{
	public class Display
	{
		public static Display main { get; } = new Display();
		public static Display[] displays { get; } = new Display[] { main };

		public int systemWidth { get { return Screen.width; } }
		public int systemHeight { get { return Screen.height; } }
	}
}
