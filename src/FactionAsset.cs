using UnityEngine;
using I2.Loc;

/// <summary>
/// An enemy faction (pirates, raiders, cultists, ...): its name and icon.
/// </summary>
[CreateAssetMenu(fileName = "Faction_", menuName = "ScriptableObjects/Character/Faction", order = 3)]
public class FactionAsset : ScriptableObject, IDisplay
{
	public Character.Faction Faction;

	public Sprite Icon;

	public Color Color = Color.white;

	public string _nameCode;

	public string _descCode;

	/// <summary>
	/// Name of the faction, in the current language
	/// </summary>
	public string Name
	{
		get { return LocalizationManager.GetTranslation(_nameCode); }
	}

	public string Description
	{
		get { return LocalizationManager.GetTranslation(_descCode); }
	}

	public string NameDisplay
	{
		get { return Name; }
	}

	public string DescriptionDisplay
	{
		get { return Description; }
	}

	public string HelpDisplay
	{
		get { return ""; }
	}

	public Sprite IconDisplay
	{
		get { return Icon; }
	}

	public Sprite IconLargeDisplay
	{
		get { return Icon; }
	}

	public Color ColorDisplay
	{
		get { return Color; }
	}
}
