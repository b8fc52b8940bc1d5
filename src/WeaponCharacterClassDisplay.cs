/*
 * For a weapon, shows a holder and sends it, through SetClasses, every character class from
 * GameState whose Weapons include the weapon's class. Any other item hides the holder, and nothing
 * happens when no holder is assigned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeaponCharacterClassDisplay : MonoBehaviour
{
    [SerializeField]
    private GameObject characteClassHolder;

    public void SetEquipment( IEquipment item )
    {
        if( characteClassHolder == null )
        {
            return;
        }

        if( item is Weapon )
        {
            characteClassHolder.SetActive( true );
            Weapon w = (Weapon)item;

            // Where is deferred, so the classes are enumerated only when the receiver iterates
            // them.
            IEnumerable<CharacterClass> weaponClasses = GameState.instance.GetAllClasses().Where( c => c.Weapons.Contains( w.Class ) );
            // The holder is activated above but may still be inactive through a parent; in that
            // case no message is sent.
            if( characteClassHolder.activeInHierarchy )
            {
                characteClassHolder.SendMessage( "SetClasses", weaponClasses );
            }
        }
        else
        {
            characteClassHolder.SetActive( false );
        }
    }
}
