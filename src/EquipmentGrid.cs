/*
 * Fills an ItemGrid with one slot per equipment item, optionally bound to a character, and drops
 * some consecutive entries that share an ID. SetCharacter stores the character and shows its
 * inventory. UpdateCharacter pushes a character to the existing slots without rebuilding them.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class EquipmentGrid : ItemGrid
{
    [SerializeField]
    private bool includeDuplicates;
    [SerializeField]
    private bool includeEquipped;

    private Character character;

    public void SetEquipment( List<IEquipment> equipment )
    {
        clearGrid( false );

        IEquipment previous = null;
        int items = 0;

        foreach( IEquipment e in equipment )
        {
            // The comparison is only with the last kept entry, so the filter works only when
            // entries with equal IDs are adjacent in the list.
            bool sameTier = previous != null && previous.ID == e.ID;
            bool notInCharacter = character == null || !character.HasEquipment( e );
            bool inPlayerInventory = GameState.instance != null && GameState.instance.IsItemEquipped( e );
            bool duplicate = previous != null && sameTier && GameState.instance != null && GameState.instance.IsItemEquipped( previous );

            // Applies only to items not on the character whose ID equals the previous kept
            // entry's. For A1 and A2 with the same ID, A2 is skipped when both are equipped or
            // when neither is; if only one is equipped, both stay.
            if( notInCharacter && sameTier && inPlayerInventory && duplicate )
            {
                continue;
            }

            if( notInCharacter && sameTier && !inPlayerInventory && !duplicate )
            {
                continue;
            }

            previous = e;
            items++;

            GameObject newSlot = addToGrid();
            if( character != null )
            {
                newSlot.SendMessage( "SetCharacter", character, SendMessageOptions.DontRequireReceiver );
            }
            newSlot.SendMessage( "SetEquipment", e );
        }

        // The scroll size uses the number of slots actually added, not the input count.
        setScrollSize( items );

        if( empty )
        {
            // The empty indicator depends on the input list's count, so a list with entries never
            // counts as empty.
            empty.SetActive( equipment.Count == 0 );
        }
    }

    public void SetCharacter( Character character )
    {
        this.character = character;
        SetEquipment( character.Inventory );
    }

    public void UpdateCharacter( Character character )
    {
        foreach( Transform t in parent )
        {
            // DontRequireReceiver lets slots without a SetCharacter handler pass silently.
            t.gameObject.SendMessage( "SetCharacter", character, SendMessageOptions.DontRequireReceiver );
        }
    }

    public void SetSub( Sub sub )
    {
    }
}
