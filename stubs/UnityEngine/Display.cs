// Stand-in for Unity's Display (UnityEngine): the one display, sized as the Screen.
namespace UnityEngine
{
	public class Display
	{
	}
}
