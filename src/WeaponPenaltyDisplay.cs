/*
 * Shows the penalties of a weapon class: a panel with a title, one grid row per penalty term, and
 * hover help listing the translated terms. Input arrives as equipment (a weapon is resolved to its
 * WeaponClass by class), as a WeaponClass, or as a display item routed to either; anything else
 * hides the panel. Once a character is set, the panel appears only if character.IsWeaponPenalty
 * holds for the class. SetCharacter re-runs the check with the last stored class, so the call
 * order does not matter. The icon and description label are taken from the panel's children in
 * Awake.
 */
using I2.Loc;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeaponPenaltyDisplay : ItemGrid, ICharacter
{
    [SerializeField]
    private bool showHelp = true;
    [SerializeField]
    private GameObject penalty;

    private Weapon weapon;
    private WeaponClass weaponClass;

    private Character character;

    private Sprite penaltyIcon;
    private TextMeshProUGUI penaltyDesc;

    protected override void Awake()
    {
        if( penalty )
        {
            if( penaltyIcon == null )
            {
                // The first Image under the panel supplies the icon reused in the help event.
                Image i = penalty.GetComponentInChildren<Image>();

                if( i )
                {
                    penaltyIcon = i.sprite;
                }
            }

            if( penaltyDesc == null )
            {
                penaltyDesc = penalty.GetComponentInChildren<TextMeshProUGUI>();
            }

            HoverHelp help = penalty.GetComponent<HoverHelp>();
            // HoverHelp is added only when showHelp is set. An existing HoverHelp is pointed at
            // the panel only under the same flag.
            if( help == null && showHelp )
            {
                help = penalty.AddComponent<HoverHelp>();
            }

            if( help && showHelp )
            {
                help.hoverObject = penalty;
            }
        }

        // Clears whatever rows the grid holds before any class has been set.
        if( parent && gridItemPrefab )
        {
            clearGrid( false );
        }
    }

    private void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.TriggerHelpEvent>( onTriggerHelp );
    }

    private void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.TriggerHelpEvent>( onTriggerHelp );
    }

    public void SetDisplayItem( IDisplay item )
    {
        if( item is IEquipment )
        {
            SetEquipment( item as IEquipment );
        }
        else if( item is WeaponClass )
        {
            SetWeaponClass( item as WeaponClass );
        }
        else
        {
            if( penalty )
            {
                penalty.SetActive( false );
            }
        }
    }

    public void SetEquipment( IEquipment item )
    {
        if( item is Weapon )
        {
            weapon = (Weapon)item;
            // If no class asset matches, FirstOrDefault gives null, and SetWeaponClass hides the
            // panel.
            SetWeaponClass( AssetFinder.AllWeaponClasses.Where( c => c.Class == weapon.Class ).FirstOrDefault() );
        }
        else
        {
            if( penalty )
            {
                penalty.SetActive( false );
            }
        }
    }

    public void SetWeaponClass( WeaponClass klass )
    {
        // A class with an empty Penalty array hides the panel just as a null class does.
        if( klass != null && penalty && klass.Penalty.Length > 0 )
        {
            // With no character, penalties are always shown. With a character that has no penalty
            // for this class, the panel hides and weaponClass is left as it was.
            if( character != null && !character.IsWeaponPenalty( klass.Class ) )
            {
                penalty.SetActive( false );
                return;
            }
            penalty.SetActive( true );
            // The class is stored before the title is built, because getPenaltyTitle reads this
            // field.
            weaponClass = klass;
            if( penaltyDesc )
            {
                penaltyDesc.text = getPenaltyTitle();
            }

            if( parent && gridItemPrefab )
            {
                clearGrid( false );

                // Inside the loop, penalty is the term string, which shadows the panel field; each
                // term gets its own translated row.
                foreach( string penalty in klass.Penalty )
                {
                    addToGrid().GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.GetTermTranslation( penalty );
                }
            }
        }
        else if( penalty )
        {
            penalty.SetActive( false );
        }
    }

    public void SetCharacter( Character details )
    {
        character = details;
        if( weaponClass != null )
        {
            SetWeaponClass( weaponClass );
        }
    }

    private void onTriggerHelp( GameEvents.TriggerHelpEvent e )
    {
        // Hover help is raised whenever the panel is hovered, regardless of showHelp.
        if( e.HoverObject == penalty )
        {
            GameEvents.Events.instance.Raise( new GameEvents.ShowHelpEvent()
            {
                Title = getPenaltyTitle(),
                Text = getPenaltyDescription(),
                Icon = penaltyIcon,
                GO = e.HoverObject
            } );
        }
    }

    private string getPenaltyTitle()
    {
        if( weaponClass != null )
        {
            // The class name is inserted into code_wc_penalty; with no class, the generic title is
            // used.
            return string.Format( I2.Loc.ScriptLocalization.code_wc_penalty, weaponClass.Name );
        }
        else
        {
            return I2.Loc.ScriptLocalization.code_wc_penalty_generic;
        }
    }

    private string getPenaltyDescription()
    {
        if( weaponClass != null )
        {
            // Each penalty term is translated and put on its own line; for example, terms a and b
            // become "translated a\ntranslated b".
            return string.Join( "\n", weaponClass.Penalty.Select( p => LocalizationManager.GetTranslation( p ) ) );
        }

        // With no class there is nothing to list, so the help text is empty.
        return "";
    }
}
