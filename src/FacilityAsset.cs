using UnityEngine;

/// <summary>
/// A kind of facility a mission takes place in: its theme, its room set, the factions found there,
/// and whether it may be picked at random.
/// </summary>
public class FacilityAsset : ScriptableObject
{
	public enum Type
	{
		None,
		Start,
		Exit,
		Storage
	}

	public Type FacilityType;
	public Character.Faction[] Factions;
	public ThemeAsset Theme;
	public RoomSetAsset RoomSet;

	/// <summary>
	/// Can be picked for a mission whose mission type names no facility.
	/// </summary>
	public bool Random;

	public string ID { get { return name; } }
}
