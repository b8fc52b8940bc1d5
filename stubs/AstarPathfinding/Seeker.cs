// Stand-in for the A* Pathfinding Project's Seeker (Pathfinding): the path-requesting component that EnemyCommander requires.
using UnityEngine;

namespace Pathfinding
{
	public class Seeker : MonoBehaviour
	{
	}
}
