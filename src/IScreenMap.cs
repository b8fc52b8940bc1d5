using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A map screen's content: its nodes, where the team starts and stands, its size and background.
/// </summary>
public interface IScreenMap
{
	IScreenNode StartNode { get; }
	IScreenNode CurrentNode { get; set; }
	List<IScreenNode> Nodes { get; }
	Sprite Background { get; }
}
