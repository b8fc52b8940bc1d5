/*
 * Builds a grid of equipment slots and picks a prefab for each. Missing items use the empty
 * prefab, weapon and armor items use their own prefabs, and anything else uses the grid's default.
 * SetEquipment shows a given list as it is. SetCharacter shows one slot per type from
 * CharacterUtils.GetEquipmentSlots, holding the first inventory item of that type. Either way, the
 * first slot then becomes the initial selection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EquipmentSlotsGrid : ItemGrid
{
    [SerializeField]
    private GameObject weaponSlotPrefab;
    [SerializeField]
    private GameObject armorSlotPrefab;
    [SerializeField]
    private GameObject emptySlotPrefab;
    [SerializeField]
    private GameObject lockedSlotPrefab;

    private Character character;
    private InitialSelect select;

    protected override void Awake()
    {
        // The InitialSelect component is fetched or created before base.Awake, so it exists before
        // any grid call.
        select = UIUtils.GetOrAddComponent<InitialSelect>( gameObject );
        base.Awake();
    }

    public void SetEquipment( List<IEquipment> equipment )
    {
        clearGrid( false );

        foreach( IEquipment e in equipment )
        {
            addSlot( e.Type, e );
        }

        if( parent.childCount > 0 )
        {
            // With no slots, initialSelection keeps its earlier value, and Select still runs.
            select.initialSelection = parent.GetChild( 0 ).gameObject;
        }

        select.Select();
    }

    public void SetCharacter( Character character )
    {
        this.character = character;
        clearGrid( false );

        foreach( EquipmentType type in CharacterUtils.GetEquipmentSlots() )
        {
            IEquipment e = character.Inventory.Where( i => i.Type == type ).FirstOrDefault();
            addSlot( type, e );
        }

        if( parent.childCount > 0 )
        {
            select.initialSelection = parent.GetChild( 0 ).gameObject;
        }

        select.Select();
    }

    private GameObject addSlot( EquipmentType type, IEquipment item )
    {
        GameObject g = null;

        // A null item with no empty prefab falls through to the type-based branch and is sent
        // SetEquipment with null.
        if( item == null && emptySlotPrefab )
        {
            g = addToGrid( emptySlotPrefab );
            // An empty slot gets only its type and no item or character.
            g.SendMessage( "SetType", type );
        }
        else
        {
            if( type == EquipmentType.Weapon && weaponSlotPrefab )
            {
                g = addToGrid( weaponSlotPrefab );
                // This message requires a receiver, so Unity logs an error if the weapon prefab
                // has no SetCharacter handler. The optional send below repeats it when a character
                // is set.
                g.SendMessage( "SetCharacter", character );
            }
            else if( type == EquipmentType.Armor && armorSlotPrefab )
            {
                g = addToGrid( armorSlotPrefab );
            }
            else
            {
                g = addToGrid();
            }

            if( g != null )
            {
                g.SendMessage( "SetEquipment", item );
            }

            // character persists from the last SetCharacter call, so the SetEquipment path reuses
            // it when one was set earlier.
            if( character != null )
            {
                g.SendMessage( "SetCharacter", character, SendMessageOptions.DontRequireReceiver );
            }
        }

        return g;
    }
}
