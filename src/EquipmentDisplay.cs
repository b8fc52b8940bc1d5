/*
 * Fills a panel of optional child objects for one equipment item: stats, equipped marker, tier
 * label, weapon class and comparison grid. Each unassigned reference is skipped, and the children
 * get their data through SendMessage. Items arrive through SetEquipment or through the three
 * adapter methods, which pass on only IEquipment. When showSelected is set, ShowDisplayItemEvent
 * also drives it. The stored item is reused when the equipped marker is hovered. SetCharacter only
 * stores the character, so it must come before SetEquipment for the weapon class display to
 * receive it.
 */
using TMPro;
using UnityEngine;
using System.Linq;

public class EquipmentDisplay : MonoBehaviour
{
    [SerializeField]
    private GameObject parent;
    [SerializeField]
    private GameObject stats;
    [SerializeField]
    private GameObject equipped;
    [SerializeField]
    private GameObject weaponClassDisplay;
    [SerializeField]
    private GameObject tierHolder;
    [SerializeField]
    private GameObject characterCompareGrid;
    [SerializeField]
    private TextMeshProUGUI tierDisplay;
    [SerializeField]
    private bool showSelected;

    private IEquipment equipment;
    private Character character;

    public void SetCharacter( Character details )
    {
        character = details;
    }

    public void SetEquipment( IEquipment item )
    {
        equipment = item;

        if( parent )
        {
            // A null item hides the parent and returns, so the other children keep whatever state
            // they had.
            parent.SetActive( item != null );
        }

        if( item == null )
        {
            return;
        }

        if( stats )
        {
            stats.gameObject.SetActive( item != null );
            if( item != null )
            {
                stats.SendMessage( "SetEquipment", item );
            }
        }

        if( equipped )
        {
            equipped.SetActive( GameState.instance.IsItemEquipped( equipment ) );

            // HoverHelp is added the first time it is needed so the marker can raise
            // TriggerHelpEvent. hoverObject is the marker itself, which onTriggerHelp compares
            // against.
            HoverHelp help = equipped.GetComponent<HoverHelp>();
            if( help == null )
            {
                help = equipped.AddComponent<HoverHelp>();
            }
            if( help != null )
            {
                help.hoverObject = equipped;
            }
        }
        if ( tierHolder )
        {
            // Only positive tiers are shown. For example, tier 2 is formatted into the code_tier
            // string, and tier 0 hides the holder.
            tierHolder.SetActive( equipment.Tier > 0 );
        }
        if( equipment.Tier > 0 && tierDisplay )
        {
            tierDisplay.text = string.Format( I2.Loc.ScriptLocalization.code_tier, equipment.Tier );
        }

        if( item is Weapon && weaponClassDisplay )
        {
            Weapon w = (Weapon)item;
            // A weapon whose class is None hides the class display and also the tier holder,
            // overriding the tier visibility set above. A class with no matching asset leaves the
            // display as it was.
            if( w.Class != Weapon.ClassType.None )
            {
                WeaponClass c = AssetFinder.AllWeaponClasses.Where( wc => wc.Class == w.Class ).FirstOrDefault();
                if( c != null )
                {
                    weaponClassDisplay.SetActive( true );
                    if( character != null )
                    {
                        // The character is sent before the class item, so the receiver has it when
                        // it handles SetDisplayItem.
                        weaponClassDisplay.SendMessage( "SetCharacter", character );
                    }
                    weaponClassDisplay.SendMessage( "SetDisplayItem", c );
                }
            }
            else
            {
                weaponClassDisplay.SetActive( false );
                if( tierHolder )
                {
                    tierHolder.SetActive( false );
                }
            }
        }
        else if( weaponClassDisplay )
        {
            weaponClassDisplay.SetActive( false );
        }

        if( characterCompareGrid )
        {
            characterCompareGrid.SendMessage( "SetEquipment", item );
        }
    }

    public void SetUsableItem( IUsable item )
    {
        if( item is IEquipment )
        {
            SetEquipment( (IEquipment)item );
        }
    }

    public void SetDisplayItem( IDisplay item )
    {
        if( item is IEquipment )
        {
            SetEquipment( (IEquipment)item );
        }
    }

    public void SetPurchaseable( IPurchaseable purchaseable )
    {
        if( purchaseable is IEquipment )
        {
            SetEquipment( (IEquipment)purchaseable );
        }
    }

    private void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.ShowDisplayItemEvent>( onSelectItem );
        GameEvents.Events.instance.AddListener<GameEvents.TriggerHelpEvent>( onTriggerHelp );
    }
    private void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowDisplayItemEvent>( onSelectItem );
        GameEvents.Events.instance.RemoveListener<GameEvents.TriggerHelpEvent>( onTriggerHelp );
    }

    private void onSelectItem( GameEvents.ShowDisplayItemEvent e )
    {
        // Only panels marked showSelected follow selection, and events without equipment are
        // ignored.
        if( showSelected && e.Equipment != null )
        {
            SetEquipment( e.Equipment );
        }
    }

    private void onTriggerHelp( GameEvents.TriggerHelpEvent e )
    {
        // Help appears only while the marker is visible in the hierarchy. The text combines the
        // Name from GameState.HasItem for this item with the asset name.
        if( e.HoverObject == equipped && equipment != null && equipped.activeInHierarchy )
        {
            GameEvents.Events.instance.Raise( new GameEvents.ShowHelpEvent()
            {
                Title = I2.Loc.ScriptLocalization.equipped,
                Text = string.Format( I2.Loc.ScriptLocalization.code_item_equipped_warning, GameState.instance.HasItem(equipment).Name, equipment.Asset.Name),
                GO = e.HoverObject
            } );
        }
    }
}
