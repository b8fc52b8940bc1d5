using UnityEngine;

namespace FogSystem
{
	/// <summary>
	/// Something hidden while its cell of the fog of war is not visible (enemies, loot, effects, nodes).
	/// </summary>
	public interface IFogClipped
	{
		bool IsClipped { get; set; }
		Vector3 Center { get; }
	}
}
