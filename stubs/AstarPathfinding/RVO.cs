// Stand-in for the A* Pathfinding Project's RVO namespace (Pathfinding.RVO), imported but unused by the game: one placeholder type.
namespace Pathfinding.RVO
{
	public class RVOController : UnityEngine.MonoBehaviour
	{
	}
}
