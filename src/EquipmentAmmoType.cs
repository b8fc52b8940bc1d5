/*
 * Shows or hides an ammo help indicator for an item. Only an Equipment whose ammo type and
 * equipment type both match an AmmoHelpAsset turns it on and receives that asset. Any other item,
 * including null, hides it, and nothing happens when no indicator is assigned.
 */
using TMPro;
using UnityEngine;
using System.Linq;

public class EquipmentAmmoType : MonoBehaviour
{
    [SerializeField]
    private GameObject indicator;

    public void SetEquipment( IEquipment item )
    {
        if( indicator )
        {
            if( item is Equipment )
            {
                Equipment e = (Equipment)item;
                // When several help assets match, the first in AssetFinder's order is used.
                AmmoHelpAsset help = AssetFinder.AllAmmoHelp.FirstOrDefault( h => h.AmmoType == e.AmmoType && h.EquipmentType == e.Type );
                if( help != null )
                {
                    indicator.SetActive( true );
                    indicator.SendMessage( "SetDisplayItem", help );
                }
                else
                {
                    indicator.SetActive( false );
                }
            }
            else
            {
                indicator.SetActive( false );
            }
        }
    }
}
