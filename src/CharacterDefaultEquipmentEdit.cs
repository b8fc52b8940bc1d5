/*
 * Lets the player cycle through the default equipment assets of one configured type for a
 * character with next and previous buttons, and sends each choice as a preview event. SetCharacter
 * must run first. It builds the item list: a leading null entry meaning "no item", then each
 * default asset of this type that matches the character's gender. It also points the index at the
 * character's current item of that type. Each click moves the index with wraparound, and
 * setCurrentItem turns the chosen asset into an equipment instance before raising
 * PreviewEquipmentEvent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterDefaultEquipmentEdit : MonoBehaviour
{
    [SerializeField]
    private ButtonUI nextButton;
    [SerializeField]
    private ButtonUI prevButton;
    [SerializeField]
    private EquipmentType type;

    private List<EquipmentAsset> items;
    private int itemIndex;

    /// <summary>
    /// ElementAtOrDefault yields null for the leading null entry and for an index outside the list,
    /// such as -1 from IndexOf.
    /// </summary>
    protected EquipmentAsset currentItem { get { return items.ElementAtOrDefault( itemIndex ); } }

    protected Character character;

    private void Awake()
    {
        // Callbacks are wired here, but items stays null until SetCharacter runs, so a click
        // before then fails on items.Count().
        nextButton.OnClick = onClickNext;
        prevButton.OnClick = onClickPrevious;    
    }

    private void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.TriggerHelpEvent>( onTriggerHelp );
    }

    private void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.TriggerHelpEvent>( onTriggerHelp );
    }

    private void onTriggerHelp( GameEvents.TriggerHelpEvent e )
    {
        if ( e.HoverObject == nextButton.gameObject || e.HoverObject == prevButton.gameObject )
        {
            onShowHelp( e.HoverObject );
        }
    }

    private void onClickPrevious()
    {
        // After SetCharacter the list always holds at least the null entry. With three entries
        // (null, A, B), Previous from index 0 wraps to 2.
        if ( items.Count() > 0 )
        {
            itemIndex--;
            if ( itemIndex < 0 )
            {
                itemIndex = items.Count() - 1;
            }
        }

        setCurrentItem();
    }

    private void onClickNext()
    {
        if ( items.Count() > 0 )
        {
            // With three entries, Next from index 2 wraps to 0, the null entry, which previews no
            // item.
            itemIndex++;
            if ( itemIndex >= items.Count() )
            {
                itemIndex = 0;
            }
        }

        setCurrentItem();
    }

    private void setCurrentItem()
    {
        // Stays null for the "no item" entry or an out-of-range index, so the event previews an
        // empty slot for this type.
        IEquipment equipment = null;

        if ( currentItem != null )
        {
            equipment = Utils.CreateEquipmentInstance(currentItem, character.Gender);
        }

        GameEvents.Events.instance.Raise( new GameEvents.PreviewEquipmentEvent()
        {
            Character = character,
            Equipment = equipment,
            Type = type
        } );
    }

    private void addItems( IEnumerable<EquipmentAsset> toAdd )
    {
        items.AddRange( toAdd );
    }

    private void addItem( EquipmentAsset toAdd )
    {
        items.Add( toAdd );
    }

    private void setIndex( IEquipment equipment )
    {
        if ( equipment != null )
        {
            // IndexOf gives -1 when the character's asset is not among the defaults; currentItem
            // is then null, and the next Next click moves to index 0.
            itemIndex = items.IndexOf( equipment.Asset );
        }
        else
        {
            itemIndex = 0;
        }
    }

    private void setIndex( EquipmentAsset asset )
    {
        if ( asset != null )
        {
            itemIndex = items.IndexOf( asset );
        }
        else
        {
            itemIndex = 0;
        }
    }

    public void SetCharacter( Character details )
    {
        character = details;
        items = new List<EquipmentAsset>();
        itemIndex = 0;
        SetEditItems( character );
    }

    private void SetEditItems( Character character )
    {
        // Index 0 is reserved for "no item", so the player can always cycle back to an empty slot.
        addItem( null );
        
        addItems( AssetFinder.AllEquipment.Where( e =>
            e.Type == type
            && e.Default
            && e.HasGender( character.Gender )
        ) );

        // The starting index comes from the character's first Body entry of this type; with none,
        // the index stays at 0.
        setIndex( character.Body
            .Where( e => e.Type == type )
            .FirstOrDefault() );
    }

    private void onShowHelp( GameObject buttonObject )
    {
    }
}
