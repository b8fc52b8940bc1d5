/*
 * Acts as a selectable button for one IDisplay. Clicking raises ShowDisplayItemEvent with that
 * item. Each enabled button hears the event and marks itself selected only when its own item is
 * the one raised, so one click selects this button and deselects the others.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameEvents;

public class DisplayItemButton : ButtonUI, IPointerClickHandler {
    IDisplay displayItem;

    protected override void OnEnable() {
        base.OnEnable();
        Events.instance.AddListener<ShowDisplayItemEvent>(onShowDisplayItem);
    }

    protected override void OnDisable() {
        base.OnDisable();
        Events.instance.RemoveListener<ShowDisplayItemEvent>(onShowDisplayItem);
    }

    public void SetEquipment(IEquipment item) {
        if (item is IDisplay) {
            SetDisplayItem((IDisplay)item);
        }
    }

    public void SetUsableItem(IUsable item) {
        if (item is IDisplay) {
            SetDisplayItem((IDisplay)item);
        }
    }

    public void SetDisplayItem(IDisplay item) {
        displayItem = item;
    }

    private void onShowDisplayItem(ShowDisplayItemEvent e) {
        // Comparing interface-typed values uses reference equality, so only the same instance
        // counts as a match.
        Selected = displayItem == e.DisplayItem;
    }

    protected override void onClick() {
        // A button with no item raises nothing.
        if (displayItem != null) {
            Events.instance.Raise(new ShowDisplayItemEvent() {
                DisplayItem = displayItem
            });
        }
    }
}
