/*
 * Button whose click raises a ShowScreenEvent for PanelScreenManager's screen type.
 */
using UnityEngine;
using GameEvents;
using static GameEvents.Events;

public class StartCampaignButton : ButtonUI
{
    protected override void onClick()
    {
        Events.instance.Raise(new ShowScreenEvent<PanelScreenManager.Screen>());
    }
}
