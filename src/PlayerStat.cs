/*
 * One asset per stat type gives it a name, description, icon and colour. Name and Description
 * translate their localization codes on every read. The IDisplay members pass these through, with
 * no help text.
 */
using UnityEngine;
using I2.Loc;

/// <summary>
/// A stat shown to the player (health, attack, awareness, ...): its icon, name and description.
/// </summary>
[CreateAssetMenu(fileName = "Stat_", menuName = "ScriptableObjects/Stat", order = 3)]
public class PlayerStat : ScriptableObject, IDisplay, ILocalized
{
	public enum Type
	{
		None,
		Area,
		Health,
		TeamSize,
		Attack,
		Critical,
		Awareness,
		Reaction,
		Range,
		Speed,
		Grit,
		Constitution,
		MaxHits,
		Shots,
		Fuel,
		Uses,
		MovesLeft,
		Initiative,
		Armor,
		HitChance,
		CriticalChance,
		Credits,
		CoverEffectiveness,
		HealthAdditional,
		Turns,
		Cooldown,
		Moves,
		VisibleRange,
		MinHits,
		Ammo,
		AreaOfAffect,
		Dodge,
		StatusDefenseChance,
		SubRevive,
	}

	/// <summary>
	/// The stat this asset describes
	/// </summary>
	public Type StatType;

	public Sprite Icon;

	/// <summary>
	/// Defaults to white, so an asset with no colour set shows white through ColorDisplay.
	/// </summary>
	public Color Color = Color.white;

	public string _nameCode;

	public string _descCode;

	public string Name
	{
		// Translated on each read with no cache, so the text follows a language change.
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
		// Always empty, because stats carry no help text.
		get { return ""; }
	}

	public Sprite IconDisplay
	{
		get { return Icon; }
	}

	public Sprite IconLargeDisplay
	{
		// The large icon is the same sprite as the small one.
		get { return Icon; }
	}

	public Color ColorDisplay
	{
		get { return Color; }
	}
}
