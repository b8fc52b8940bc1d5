/*
 * Button that is visible only for a character with a pending level-up and raises ShowLevelUpEvent
 * for that character on click; pointer exit hides any help.
 */
using GameEvents;
using UnityEngine.EventSystems;

public class LevelUpButton : ButtonUI, ICharacter, IPointerEnterHandler, IPointerExitHandler
{
    private Character character;

    protected override void onClick()
    {
        // A click before SetCharacter does nothing.
        if (character != null)
        {
            Events.instance.Raise(new ShowLevelUpEvent { Character = character });
        }
    }

    public void SetCharacter(Character details)
    {
        character = details;
        // Visibility is only updated here, so the button stays as it is after the level-up
        // resolves until SetCharacter runs again.
        gameObject.SetActive(character.IsLevelUp);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Events.instance.Raise(new HideHelpEvent());
    }
}
