using UnityEngine;
using I2.Loc;

/// <summary>
/// A character class (Soldier, Deadeye, ...) a character picks when levelling up: its weapons, icons and texts.
/// </summary>
[CreateAssetMenu(fileName = "Class_", menuName = "ScriptableObjects/Character/Class", order = 1)]
public class CharacterClass : ScriptableObject, IDisplay, ILocalized
{
	/// <summary>
	/// The class this asset describes
	/// </summary>
	public Character.ClassType Class;

	/// <summary>
	/// The weapon classes characters of this class use without penalty
	/// </summary>
	public Weapon.ClassType[] Weapons;

	public Sprite IconLarge;

	public Sprite IconSmall;

	public Color Color = Color.white;

	/// <summary>
	/// Not offered until unlocked
	/// </summary>
	public bool Locked;

	/// <summary>
	/// Can be unlocked through objectives
	/// </summary>
	public bool Unlockable;

	public string _nameCode;

	public string _descCode;

	public string Name
	{
		get { return LocalizationManager.GetTranslation(NameCode); }
	}

	public string Description
	{
		get { return LocalizationManager.GetTranslation(DescCode); }
	}

	public string NameCode
	{
		get { return _nameCode; }
		set { _nameCode = value; }
	}

	public string DescCode
	{
		get { return _descCode; }
		set { _descCode = value; }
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
		get { return IconSmall; }
	}

	public Sprite IconLargeDisplay
	{
		get { return IconLarge; }
	}

	public Color ColorDisplay
	{
		get { return Color; }
	}
}
