/*
 * A button standing for one equipment type, optionally with the item currently in it. A click
 * raises ShowEquipmentChooserEvent for its type and item. Every instance listens for that event
 * and is Selected only when the event's type matches its own, so one button per type stays
 * highlighted. Under controller focus it raises PreviewEquipmentChooserEvent.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class EquipmentTypeButton : ButtonUI
{
    [SerializeField]
    private TextMeshProUGUI typeDisplay;

    private IEquipment equipment;
    private EquipmentType type;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        GameEvents.Events.instance.AddListener<GameEvents.ShowEquipmentChooserEvent>( onSelectItem );
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowEquipmentChooserEvent>( onSelectItem );
    }


    public override void OnSelect( BaseEventData eventData )
    {
        base.OnSelect(eventData);

        if( InputConsolidated.IsControllerInUse )
        {
            // Focus previews only under controller input, so browsing with a controller shows the
            // chooser contents without a click.
            GameEvents.Events.instance.Raise( new GameEvents.PreviewEquipmentChooserEvent()
            {
                Equipment = equipment,
                Type = type
            } );
        }
    }

    public void SetEquipment(IEquipment equipment)
    {
        this.equipment = equipment;
        // The type is read from the item, so a null item throws here. The label is updated only by
        // SetType.
        type = equipment.Type;
    }

    public void SetType(EquipmentType type)
    {
        this.type = type;

        if( typeDisplay )
        {
            // The localization key is the enum name in lower case; for example,
            // EquipmentType.Armor looks up "armor".
            typeDisplay.text = LocalizationManager.GetTranslation( type.ToString().ToLower() );
        }
    }

    private void onSelectItem(GameEvents.ShowEquipmentChooserEvent e)
    {
        // Matching is by type alone, so the event's equipment plays no part in highlighting.
        Selected = e.Type == type;
    }

    protected override void onClick()
    {
        GameEvents.Events.instance.Raise( new GameEvents.ShowEquipmentChooserEvent()
        {
            Equipment = equipment,
            Type = type
        } );
    }
}
