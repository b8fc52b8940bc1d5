// Stand-in for Tiled2Unity's TiledMap (Tiled2Unity): the component on an imported Tiled map, holding its size in tiles.
using UnityEngine;

namespace Tiled2Unity
{
	public class TiledMap : MonoBehaviour
	{
		public int NumTilesWide;
		public int NumTilesHigh;
		public int TileWidth;
		public int TileHeight;
	}
}
