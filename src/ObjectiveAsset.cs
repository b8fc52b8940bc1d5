/*
 * Authored data for one objective: dialog, zone level, faction, constraint, reward, start point,
 * difficulties, boss and cutscene IDs. Objective stores only its ID and looks it up again through
 * AssetFinder.
 */
using Dialog;
using UnityEngine;

public class ObjectiveAsset : ScriptableObject
{
    #region Fields
    public string Name;
    public TextAsset StartDialog;
    public TextAsset EndingDialog;

    public int ZoneLevel;
    public bool Random;

    public Character.Faction Faction;

    public Objective.Constraint Constraint;
    public Objective.RewardType Reward;
    
    public Objective.Start StartPoint;

    public Character.ClassType RewardClass;
    public int RewardZoneLevel;
    public MissionEncounter.Outcome FinalOutcome;
    public Mission.Difficulty Difficulty;
    public Mission.Difficulty DifficultyHC;

    #endregion

    #region Asset

    /// <summary>
    /// The ID is the Unity object's name, so renaming the asset changes the key that
    /// Objective.assetId must match.
    /// </summary>
    public string ID { get { return name; } }

    public Sprite Icon;

    public FacilityAsset.Type FacilityType;
    public QuestItemAsset QuestItem;
    public EquipmentAsset RewardItem;

    public CharacterAsset Boss;

    public string CutsceneIdStart;
    public string CutsceneIdPreBoss;
    public string CutsceneIdPostBoss;
    public SceneState ScenePostBoss;
    #endregion
}
