/*
 * Designer-made scenario settings stored as a Unity asset, whose asset name serves as the ID that
 * Scenario saves to find it again. Scenario picks one by matching Encounter, then reads its rooms,
 * spawn patterns, prefabs and flags in place of its own fields. GoalName and GoalVerb translate
 * the name and description codes on each read, and Scenario substitutes them into its goal texts.
 */
using I2.Loc;
using UnityEngine;

public class ScenarioAsset : ScriptableObject, ILocalized
{
    public string ID
    {
        get { return name; }
    }

    public string GoalName
    {
        get
        {
            return LocalizationManager.GetTranslation(
                NameCode, true, 0, true, false, null, null, true);
        }
    }

    public string GoalVerb
    {
        get
        {
            return LocalizationManager.GetTranslation(
                DescCode, true, 0, true, false, null, null, true);
        }
    }

    public MissionEncounter.Outcome Encounter;
    public ProceduralMap.RoomLocation EntryRoom;
    public ProceduralMap.RoomLocation ExitRoom;
    public ProceduralMap.RoomLocation PrimaryLootRoom;
    public Scenario.SpawnPattern EnemySpawn;
    public Scenario.SpawnPattern TurretSpawn;
    public Scenario.SpawnPattern NodeSpawn;
    public Scenario.SpawnPattern UnlockSpawn;
    public GameObject GoalPrefab;
    public Scenario.SpawnPattern GoalSpawn;
    public GameObject NodePrefab;
    public GameObject UnlockPrefab;
    public GameObject DoorPrefab;

    public Scenario.NodeDefault NodeDefault;

    /// <summary>
    /// Translation terms rather than display text: Scenario passes each of these to the
    /// localization manager before showing it.
    /// </summary>
    public string NodeName;
    public string UnlockName;
    public string UnlockMessage;

    public bool DoesNodeTriggerTurrets;
    public bool DoesGoalTriggerTurrets;
    public bool MapShowNodes;
    public bool EnemiesOnAlert;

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
