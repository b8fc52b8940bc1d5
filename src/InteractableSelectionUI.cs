/*
 * Adds interaction to the shared hover and click selection behaviour. Start takes a collider from
 * the children when none is set and finds an IInteractable in the parents. Holding "Toggle
 * Outline" shows the outline. Hovering raises a ClearPathEvent, and a click calls Interact with
 * this transform when CanInteract allows it.
 */
using UnityEngine;

public class InteractableSelectionUI : SelectionUI
{
    IInteractable interactable;
    protected override void Awake() {
        base.Awake();
    }
    protected override void Start() {
        if(coll == null) {
            coll = GetComponentInChildren<Collider2D>();
        }
        // Looked up before base.Start, and never refreshed after that.
        interactable = GetComponentInParent<IInteractable>();
        base.Start();
    }
    void Update () {
        if(interactable != null) {
            if(InputConsolidated.IsButtonDown("Toggle Outline")) {
                toggleOutline(true);
            }
            if(InputConsolidated.IsButtonUp("Toggle Outline")) {
                toggleOutline(false);
            }
        }
    }
    protected override void onStartHover() {
        GameEvents.Events.instance.Raise(new GameEvents.ClearPathEvent());
    }
    protected override void onClick() {
        if(interactable != null && interactable.CanInteract) {
            interactable.Interact(transform);
        }
    }
    protected override Color getColor() {
        if(interactable != null) {
            return new Color(1.0f, 0.7f, 0.0f);
        }
        return base.getColor();
    }
}
