/*
 * Holds one mission type's settings as a Unity asset: faction, map area type lists, facility types
 * and icon.
 */
using UnityEngine;

public class MissionTypeAsset : ScriptableObject
{
    public MissionType MissionType;

    public Character.Faction Faction;

    public MapAreaType[] MapAreaTypesMore;

    public MapAreaType[] MapAreaTypes;

    public MapAreaType[] MapAreaTypesLess;

    public FacilityAsset.Type[] Facilities;

    public Sprite Icon;
}
