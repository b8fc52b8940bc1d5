/*
 * Mission-launcher difficulty button that broadcasts its difficulty on click and recomputes
 * selection and usability on each faction or difficulty change.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultyButton : MissionLauncherButton
{
  private Mission.Difficulty difficulty;

  protected override void onClick()
  {
    GameEvents.Events.instance.Raise(new GameEvents.SelectDifficultyEvent()
    {
      Difficulty = difficulty,
    });
  }

  public void SetDifficulty(DifficultyAsset asset)
  {
    difficulty = asset.Difficulty;
  }

  protected override void setState()
  {
    Selected = difficulty == currentDifficulty;

    // Usable only if an enemy grouping exists for this faction and difficulty and the mission
    // allows None or this difficulty; if the selected button fails this, a default-valued event
    // clears the choice.
    if (currentFaction != Character.Faction.Human && currentMissionAsset != null)
    {
      var factionMatches = getEnemyStatus(currentFaction, difficulty);
      var difficultyIsAllOrMatches = (currentMissionAsset != null && (currentMissionAsset.Difficulty == Mission.Difficulty.None || currentMissionAsset.Difficulty == difficulty));
      Interactable = factionMatches && difficultyIsAllOrMatches;

      if (Selected && !Interactable)
      {
        GameEvents.Events.instance.Raise(new GameEvents.SelectDifficultyEvent());
      }
    }
  }
}
