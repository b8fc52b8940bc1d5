/*
 * A button that requests, through RemoveEquipmentEvent, that one piece of equipment be removed
 * from a character. It is interactable only while both are set and character.CanRemoveItem allows
 * it. Either setter may come first, since each re-evaluates, and disabling forgets both.
 */
using UnityEngine;

public class EquipmentRemoveButton : ButtonUI
{
    private IEquipment equipment;
    private Character character;

    protected override void OnEnable()
    {
        base.OnEnable();
        // After a disable both fields are null, so the button stays non-interactable until it is
        // given new data.
        setInteractable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        equipment = null;
        character = null;
    }

    [System.Obsolete( "Use SetEquipment or SetUsableItem instead" )]
    public void SetItem( IItem item )
    {
        Debug.LogWarning( "Call to deprecated method SetItem" );
        if( item is IEquipment )
        {
            SetEquipment( (IEquipment)item );
        }
    }

    public void SetCharacter( Character character )
    {
        this.character = character;

        setInteractable();
    }

    public void SetEquipment( IEquipment equipment )
    {
        this.equipment = equipment;

        setInteractable();
    }

    private void setInteractable()
    {
        // Short-circuiting keeps CanRemoveItem from being called with a missing character or item.
        Interactable = character != null && equipment != null && character.CanRemoveItem( equipment );
    }

    protected override void onClick()
    {
        // Only the equipment is checked here; the stored character is sent as it is.
        if( equipment != null )
        {
            GameEvents.Events.instance.Raise( new GameEvents.RemoveEquipmentEvent()
            {
                Character = character,
                ToRemove = equipment
            } );
        }
    }
}
