/*
 * A list button for one sellable inventory item that behaves like the purchase button: clicking
 * raises ShowPurchaseableEvent, a matching show event highlights it, and a buy event for its item
 * destroys it. Its active marker follows isInSelected, and each enable, add or remove re-runs that
 * and sets Interactable to true after a 0.1 second delay.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShowSellableButton : PurchaseableButton {
    [SerializeField]
    private GameObject active;

	protected override void OnEnable () {
        base.OnEnable();
        // The marker is set at once and again after the delay, when Interactable is also turned
        // on.
        setActive();
        DG.Tweening.DOVirtual.DelayedCall(0.1f, () => {
            setActive();
            Interactable = true;
        });
	}

    protected override void onClick() {
        GameEvents.Events.instance.Raise(new GameEvents.ShowPurchaseableEvent { Purchaseable = selected });
    }

    protected override void onShowPurchaseable(GameEvents.ShowPurchaseableEvent e) {
        if (selected != null) {
            Selected = (e.Purchaseable == selected);
        }
    }

    protected override void onBuyPurchaseable(GameEvents.BuyPurchaseableEvent e) {
        if (e.Purchaseable == selected) {
            Destroy(gameObject);
        }
    }

    protected override void onAddPurchaseable(GameEvents.AddPurchaseableEvent e) {
        DG.Tweening.DOVirtual.DelayedCall(0.1f, () => {
            setActive();
            Interactable = true;
        });
    }

    protected override void onRemovePurchaseable(GameEvents.RemovePurchaseableEvent e) {
        DG.Tweening.DOVirtual.DelayedCall(0.1f, () => {
            setActive();
            Interactable = true;
        });
    }

    void setActive() {
        if (active) {
            active.SetActive(isInSelected);
        }
    }
}
