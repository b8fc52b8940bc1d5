/*
 * A list button for one purchasable item: clicking raises ShowPurchaseableEvent with its item,
 * which the merchant screen turns into a selection or an add or remove. It highlights itself when
 * a show event names its item, destroys itself when that item is bought, and updates its active
 * marker from isInSelected, 0.1 seconds after add and remove events.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShowPurchaseableButton : PurchaseableButton {
    [SerializeField]
    private GameObject active;

    protected override void onClick() {
        GameEvents.Events.instance.Raise(new GameEvents.ShowPurchaseableEvent { Purchaseable = selected });
    }

    public override void SetPurchaseable(IPurchaseable details) {
        base.SetPurchaseable(details);
        setActive();
    }

    protected override void onBuyPurchaseable(GameEvents.BuyPurchaseableEvent e) {
        if (e.Purchaseable == selected) {
            Destroy(gameObject);
        }
    }

    protected override void onShowPurchaseable(GameEvents.ShowPurchaseableEvent e) {
        // Buttons without an item ignore the event; a null event deselects every button.
        if (selected != null) {
            Selected = (e.Purchaseable == selected);
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        setActive();
    }

    protected override void onAddPurchaseable(GameEvents.AddPurchaseableEvent e) {
        DG.Tweening.DOVirtual.DelayedCall(0.1f, () => {
            setActive();
        });
    }

    protected override void onRemovePurchaseable(GameEvents.RemovePurchaseableEvent e) {
        DG.Tweening.DOVirtual.DelayedCall(0.1f, () => {
            setActive();
        });
    }

    void setActive() {
        if (active) {
            active.SetActive(isInSelected);
        }
    }
}
