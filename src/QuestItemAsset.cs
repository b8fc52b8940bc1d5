/*
 * Quest item definition stored as a Unity asset: its ID is the asset name, and its display name
 * and description are looked up through the I2 localization manager from the stored name and
 * description codes on every read.
 */
using I2.Loc;
using UnityEngine;

public class QuestItemAsset : ScriptableObject, ILocalized
{
    public string ID
    {
        get { return name; }
    }

    public string Name
    {
        get
        {
            return LocalizationManager.GetTranslation(
                NameCode, true, 0, true, false, null, null, true);
        }
    }

    public string Description
    {
        get
        {
            return LocalizationManager.GetTranslation(
                DescCode, true, 0, true, false, null, null, true);
        }
    }

    public Sprite Icon;
    public string _nameCode;

    public string NameCode
    {
        get { return _nameCode; }
        set { _nameCode = value; }
    }

    public string _descCode;

    public string DescCode
    {
        get { return _descCode; }
        set { _descCode = value; }
    }
}
