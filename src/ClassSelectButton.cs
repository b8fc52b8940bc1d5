/*
 * Class-picker button that toggles one character class through the global event bus rather than
 * changing its own state on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClassSelectButton : ButtonUI
{
  private Character.ClassType klass;

  protected override void OnEnable()
  {
    GameEvents.Events.instance.AddListener<GameEvents.SelectClassEvent>(onSelectClass);
    base.OnEnable();
  }

  protected override void OnDisable()
  {
    GameEvents.Events.instance.RemoveListener<GameEvents.SelectClassEvent>(onSelectClass);
    base.OnDisable();
  }

  /// <summary>
  /// Each instance hears all class events; only the one holding the matching class copies the flag,
  /// so a click changes the highlight when its event returns.
  /// </summary>
  private void onSelectClass(GameEvents.SelectClassEvent e)
  {
    if (e.Class == klass)
    {
      Selected = e.Selected;
    }
  }

  protected override void onClick()
  {
    GameEvents.Events.instance.Raise(new GameEvents.SelectClassEvent()
    {
      Class = klass,
      Selected = !Selected,
    });
  }

  public void SetClass(CharacterClass asset)
  {
    klass = asset.Class;
  }

  public void SetCharacter(Character character)
  {
    klass = character.Class;
  }
}
