/*
 * Display data for one battle interaction: its icon, colour and two localization term codes, whose
 * translations fill the IDisplay name and description.
 */
using UnityEngine;
using I2.Loc;

/// <summary>
/// How an interaction (attack, reload, evac...) is shown: icon, name and description.
/// </summary>
public class InteractionAsset : ScriptableObject, IDisplay, ILocalized
{
	public Interaction Type;
	public Sprite Icon;
	public Color Color = Color.white;

	public string _nameCode;
	public string _descCode;

	/// <summary>
	/// Translated through I2's LocalizationManager on every read, so the text follows the current
	/// language.
	/// </summary>
	public string Name { get { return LocalizationManager.GetTranslation(NameCode); } }
	public string Description { get { return LocalizationManager.GetTranslation(DescCode); } }

	public string NameDisplay { get { return Name; } }
	public string DescriptionDisplay { get { return Description; } }
	public string HelpDisplay { get { return ""; } }
	public Sprite IconDisplay { get { return Icon; } }
	/// <summary>
	/// One sprite serves as both the small and large icon.
	/// </summary>
	public Sprite IconLargeDisplay { get { return Icon; } }
	public Color ColorDisplay { get { return Color; } }

	public string NameCode { get { return _nameCode; } set { _nameCode = value; } }
	public string DescCode { get { return _descCode; } set { _descCode = value; } }
}
