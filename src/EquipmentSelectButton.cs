/*
 * A button bound to one equipment item. A click raises SelectEquipmentEvent, and focus raises
 * PreviewEquipmentEvent while a controller is in use. Every enabled instance listens for
 * SelectEquipmentEvent and marks itself Selected only when the event's equipment is its own, so
 * selecting one button deselects the rest.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EquipmentSelectButton : ButtonUI
{
    public IEquipment equipment;

    protected override void OnEnable()
    {
        base.OnEnable();
        GameEvents.Events.instance.AddListener<GameEvents.SelectEquipmentEvent>( onSelectEquipment );
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        GameEvents.Events.instance.RemoveListener<GameEvents.SelectEquipmentEvent>( onSelectEquipment );
    }

    public void SetDisplayItem( IDisplay item )
    {
        if( item is IEquipment )
        {
            SetEquipment( (IEquipment)item );
        }
    }
    public void SetEquipment( IEquipment equipment )
    {
        this.equipment = equipment;
    }

    private void onSelectEquipment( GameEvents.SelectEquipmentEvent e )
    {
        // == on an interface type compares references, so two distinct objects with equal contents
        // never match. Two null references do match.
        Selected = e.Equipment == equipment;
    }

    public override void OnSelect( BaseEventData eventData )
    {
        base.OnSelect( eventData );

        // Focus previews only under controller input; the event carries equipment but no character
        // or type.
        if( InputConsolidated.IsControllerInUse )
        {
            GameEvents.Events.instance.Raise( new GameEvents.PreviewEquipmentEvent()
            {
                Equipment = equipment
            } );
        }
    }

    protected override void onClick()
    {
        GameEvents.Events.instance.Raise( new GameEvents.SelectEquipmentEvent()
        {
            Equipment = equipment
        } );
    }
}
