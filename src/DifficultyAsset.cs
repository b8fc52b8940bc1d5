/*
 * Asset giving a mission difficulty its display: name and description are looked up by translation
 * code on every read, so they follow the current language, while icon and colour come back as set.
 */
using UnityEngine;
using I2.Loc;

/// <summary>
/// How a mission difficulty is shown: name, description, icon and colour.
/// </summary>
public class DifficultyAsset : ScriptableObject, IDisplay, ILocalized
{
	public Mission.Difficulty Difficulty;
	public Color Color = Color.white;
	public Sprite Icon;

	public string _nameCode;
	public string _descCode;

	public string Name { get { return LocalizationManager.GetTranslation(NameCode); } }
	public string Description { get { return LocalizationManager.GetTranslation(DescCode); } }

	public string NameDisplay { get { return Name; } }
	public string DescriptionDisplay { get { return Description; } }
	/// <summary>
	/// Difficulties carry no help text; always empty.
	/// </summary>
	public string HelpDisplay { get { return ""; } }
	public Sprite IconDisplay { get { return Icon; } }
	/// <summary>
	/// The large icon reuses the small one.
	/// </summary>
	public Sprite IconLargeDisplay { get { return Icon; } }
	public Color ColorDisplay { get { return Color; } }

	public string NameCode { get { return _nameCode; } set { _nameCode = value; } }
	public string DescCode { get { return _descCode; } set { _descCode = value; } }
}
