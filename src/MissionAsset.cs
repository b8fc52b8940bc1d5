/*
 * Mission definition stored as a Unity ScriptableObject asset. Its ID is the asset's name, and
 * Encounter holds a MissionEncounter.Outcome value.
 */
using UnityEngine;

public class MissionAsset: ScriptableObject {

  public string ID { get { return name; } }
  public string Name;
  public string Description;
  public SceneState Scene;
  public MissionType[] MissionTypes;
  public EquipmentAsset[] Rewards;
  public Mission.Difficulty Difficulty;
  public Character.Faction[] Factions;
  public RoomSetAsset RoomSet;
  public GameObject TileBackground;

  public MissionEncounter.Outcome Encounter;

  public AudioClip[] AmbientSounds;
}
