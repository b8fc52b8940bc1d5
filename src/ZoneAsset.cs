/*
 * Configuration data for one zone: art, factions, unlock level, difficulty bounds for both game
 * modes, map generation settings and localization codes for its name and description.
 */
using I2.Loc;
using UnityEngine;

public class ZoneAsset : ScriptableObject, ILocalized
{

    #region Properties
    public Sprite Icon;
    public Sprite Background;
    public Sprite HoverBackground;

    public Character.Faction Faction;
    public Character.Faction SecondaryFaction;

    public int UnlockLevel;
    public Mission.Difficulty MinDifficulty;
    public Mission.Difficulty MaxDifficulty;

    public Mission.Difficulty MinDifficultyHC;
    public Mission.Difficulty MaxDifficultyHC;

    /// <summary>
    /// Types for ordinary areas, which get the larger share when a zone builds its map;
    /// MapAreaTypesLess get a smaller share.
    /// </summary>
    public MapAreaType[] MapAreaTypes;
    public MapAreaType[] MapAreaTypesLess;
    public MapBuilder.Location Start;

    public Vector2 FlagPosition;
    public Vector2 HoverPosition;
    public Vector2 HoverSize;
    
    public Vector2 Nodes;
    public int NodeSpacing;
    
    public RoomSetAsset[] RoomSetsDefault;
    
    public string _nameCode;
    public string _descCode;

    /// <summary>
    /// The asset's name serves as its ID; saved zones find their asset by matching this value, so
    /// renaming the asset leaves those saves without a match.
    /// </summary>
    public string ID
    {
        get { return name; }
    }

    public string Name { get { return LocalizationManager.GetTranslation(NameCode); } }

    public string Description { get { return LocalizationManager.GetTranslation(DescCode); } }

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
    #endregion

}
