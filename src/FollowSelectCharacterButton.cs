/*
 * A button that announces its character as the follow selection and highlights itself when that
 * selection matches. Clicking raises SelectFollowCharacterEvent. Every enabled button of this kind
 * receives the event and sets Selected only when the event's character is its own, so the
 * highlight follows the clicked character.
 */
using GameEvents;
using UnityEngine;

public class FollowSelectCharacterButton : ButtonUI, ICharacter
{
    private Character character;

    protected override void OnEnable()
    {
        base.OnEnable();
        Events.instance.AddListener<SelectFollowCharacterEvent>(onShowCharacter);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Events.instance.RemoveListener<SelectFollowCharacterEvent>(onShowCharacter);
    }

    private void onShowCharacter(SelectFollowCharacterEvent e)
    {
        Selected = e.Character == character;
    }

    public void SetCharacter(Character details)
    {
        character = details;
    }

    protected override void onClick()
    {
        Events.instance.Raise(new SelectFollowCharacterEvent() { Character = character });
    }
}
