using UnityEngine;

/// <summary>
/// A node drawn on a map screen: a zone on the world map, a map area on a zone map, a mission on an area map.
/// </summary>
public interface IScreenNode
{
	string NodeName { get; }
	string[] NodeConnections { get; }
	Vector2 Position { get; }
	Objective Objective { get; }
	GameObject Object { get; set; }
}
