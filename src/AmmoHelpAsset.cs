/*
 * A ScriptableObject that holds display data for one ammo entry. Its name and description are
 * translated through the I2 LocalizationManager from stored codes, while the icon, ammo type and
 * equipment type are set on the asset itself.
 */
using UnityEngine;
using I2.Loc;

public class AmmoHelpAsset : ScriptableObject, IDisplay, ILocalized
{
    public Sprite Icon;
    public AmmoType AmmoType;
    public EquipmentType EquipmentType;

    /// <summary>
    /// Each read does a new lookup, so the text follows the current language.
    /// </summary>
    public string Name { get { return LocalizationManager.GetTranslation(NameCode); } }
    public string Description { get { return LocalizationManager.GetTranslation(DescCode); } }
    public string NameDisplay { get { return Name; } }
    public string DescriptionDisplay { get { return Description; } }
    public string HelpDisplay { get { return ""; } }
    public Sprite IconDisplay { get { return Icon; } }
    public Sprite IconLargeDisplay { get { return Icon; } }
    public Color ColorDisplay { get { return Color.white; } }

    public string _nameCode;
    public string NameCode { get { return _nameCode; } set { _nameCode = value; } }
    public string _descCode;
    public string DescCode { get { return _descCode; } set { _descCode = value; } }
}
