/*
 * Holds the name, description, colour and sprites shown for one cover type, including one segment
 * sprite for each compass side.
 */
using UnityEngine;

public class CoverIndicatorAsset : ScriptableObject
{
	public CoverType Type;
	public string Name;
	public string ShortName;
	public string Description;
	public Color Color;
	public Sprite Icon;
	public Sprite IconLarge;
	public Sprite NSegment;
	public Sprite SSegment;
	public Sprite ESegment;
	public Sprite WSegment;
}
