// Stand-in for the Unity UI Extensions namespace (UnityEngine.UI.Extensions), which the game imports without using a type from it.
namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic { }
}
