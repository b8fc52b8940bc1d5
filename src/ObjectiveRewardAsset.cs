/*
 * Display data for one reward type: an icon plus a name and description translated through I2
 * Localization from the stored term codes.
 */
using UnityEngine;
using I2.Loc;

public class ObjectiveRewardAsset : ScriptableObject, ILocalized
{
    public Objective.RewardType RewardType;

    public bool Inherit;

    public Sprite Icon;

    public string _nameCode;
    public string _descCode;

    public string Name { get { return LocalizationManager.GetTranslation(NameCode); } }
    public string Description { get { return LocalizationManager.GetTranslation(DescCode); } }

    public string NameCode { get { return _nameCode; } set { _nameCode = value; } }
    public string DescCode { get { return _descCode; } set { _descCode = value; } }
}
