/*
 * Shows a tier comparison indicator once both an item and a character are known, using
 * TierCompareAsset.GetItemCompareAsset. Either setter may come first, since each recomputes.
 * Hovering the indicator raises a help event carrying the comparison asset.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class EquipmentTierIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject tierIndicator;

    private IEquipment item;
    private Character character;

    private TierCompareAsset itemComparison;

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
        // Help is raised only while a comparison exists; a null comparison from the last update
        // suppresses it.
        if( e.HoverObject == tierIndicator && itemComparison != null )
        {
            GameEvents.Events.instance.Raise( new GameEvents.ShowHelpEvent()
            {
                DisplayItem = itemComparison
            } );
        }
    }

    public void SetEquipment(IEquipment item)
    {
        this.item = item;
        updateIndicator();
    }

    public void SetCharacter( Character details )
    {
        character = details;
        updateIndicator();
    }


    private void updateIndicator()
    {
        // If the item or character is missing, the indicator is hidden. With no indicator
        // assigned, nothing happens.
        if( tierIndicator && character != null  && item != null )
        {
            itemComparison = TierCompareAsset.GetItemCompareAsset(item, character);

            // No comparison for this pair hides the indicator instead of showing an empty one.
            if(itemComparison == null)
            {
                tierIndicator.SetActive( false );
                return;
            }

            tierIndicator.SetActive( true );
            tierIndicator.SendMessage("SetDisplayItem", itemComparison);
        }
        else if( tierIndicator)
        {
            tierIndicator.SetActive( false );
        }
    }
}
