/*
 * For a weapon, finds the WeaponClass asset matching its class and passes it to the holder. The
 * holder is shown only when such an asset exists, and other items hide it.
 */
using System.Linq;
using UnityEngine;

public class WeaponDisplay : MonoBehaviour
{
    [SerializeField]
    private GameObject weaponClassHolder;

    public void SetEquipment( IEquipment item )
    {
        if( weaponClassHolder == null )
        {
            return;
        }

        if( item is Weapon )
        {
            Weapon w = (Weapon)item;
            WeaponClass c = AssetFinder.AllWeaponClasses.Where( wc => wc.Class == w.Class ).FirstOrDefault();
            weaponClassHolder.SetActive( c != null );
            // The holder is active only when c is non-null, so this check keeps a null class from
            // being sent.
            if( weaponClassHolder.activeInHierarchy )
            {

                weaponClassHolder.SendMessage( "SetDisplayItem", c );
            }
        }
        else
        {
            weaponClassHolder.SetActive( false );
        }
    }
}
