using UnityEngine;
using I2.Loc;

/// <summary>
/// Describes a kind of map area: whether it may be given at random, the grid of mission nodes it holds,
/// its merchants' price multipliers, and how it is shown.
/// </summary>
public class MapAreaTypeAsset : ScriptableObject, ILocalized
{
	public MapAreaType MapAreaType;

	/// <summary>
	/// Can be given to a mission built without an area (MissionUtils.GetRandomMapAreaType).
	/// </summary>
	public bool Assignable;

	public Vector2 NodeDimensions = new Vector2(3, 3);
	public int NodeSpacing = 100;

	public float SellMult;
	public float BuyMult;

	public Sprite Icon;
	public Sprite Background;

	public string _nameCode;
	public string _descCode;

	public string Name { get { return LocalizationManager.GetTranslation(NameCode); } }
	public string Description { get { return LocalizationManager.GetTranslation(DescCode); } }

	public string NameCode { get { return _nameCode; } set { _nameCode = value; } }
	public string DescCode { get { return _descCode; } set { _descCode = value; } }
}
