/*
 * Base for mission-launcher buttons that cache the latest faction and difficulty selections from
 * the event bus and call the subclass's setState after each change, so subclasses only decide
 * their own state.
 */
using System.Linq;

public abstract class MissionLauncherButton : ButtonUI
{
  protected Character.Faction currentFaction;
  protected Mission.Difficulty currentDifficulty;
  protected MissionAsset currentMissionAsset;

  protected abstract void setState();

  // Setup

  protected override void OnEnable()
  {
    // Listeners are added before the base enable logic and removed before the base disable logic;
    // the cached fields keep their last values while disabled.
    GameEvents.Events.instance.AddListener<GameEvents.SelectDifficultyEvent>(onSelectDifficulty);
    GameEvents.Events.instance.AddListener<GameEvents.SelectFactionEvent>(onSelectFaction);

    base.OnEnable();
  }

  protected override void OnDisable()
  {
    GameEvents.Events.instance.RemoveListener<GameEvents.SelectDifficultyEvent>(onSelectDifficulty);
    GameEvents.Events.instance.RemoveListener<GameEvents.SelectFactionEvent>(onSelectFaction);

    base.OnDisable();
  }

  protected virtual void onSelectDifficulty(GameEvents.SelectDifficultyEvent e)
  {
    currentDifficulty = e.Difficulty;
    setState();
  }

  protected virtual void onSelectFaction(GameEvents.SelectFactionEvent e)
  {
    currentFaction = e.Faction;
    setState();
  }

  protected bool getEnemyStatus(Character.Faction f, Mission.Difficulty d)
  {
    return AssetFinder.AllEnemyGroupings.Any(g => g.Faction == f && g.Difficulty == d);
  }
}
