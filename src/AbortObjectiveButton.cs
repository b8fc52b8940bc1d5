/*
 * Lets the player abort the current objective, but only one that starts from Home. The button is
 * enabled or disabled each time it is enabled, and a click asks for confirmation before raising an
 * objective-completed event with Aborted status.
 */
using I2.Loc;
using System;
using UnityEngine;

public class AbortObjectiveButton : ButtonUI
{
    /// <summary>
    /// True only when an objective is running and its asset's start point is Home; any other start
    /// point or no objective keeps the button inert.
    /// </summary>
    private bool isActive
    {
        get { return GameState.CurrentObjective != null && GameState.CurrentObjective.Asset.StartPoint == Objective.Start.Home; }
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        // Evaluated only on enable, so the state is not refreshed if the objective changes while
        // the button stays visible.
        Interactable = isActive;
    }
    protected override void onClick()
    {
        // Rechecked here because the objective may have changed since OnEnable set Interactable.
        if (isActive)
        {
            GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent {
                Message = ScriptLocalization.code_abort_objective_confirm,
                Action = (abort) =>
                {
                    if (abort)
                    {
                        // GameState.CurrentObjective is read when the player answers the dialog,
                        // not when the button was clicked.
                        GameEvents.Events.instance.Raise(new GameEvents.ObjectiveCompletedEvent { Objective = GameState.CurrentObjective, Status = Objective.Status.Aborted });
                    }
                }});
        }
        
    }
}
