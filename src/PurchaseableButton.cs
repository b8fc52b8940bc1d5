/*
 * Base for buttons that hold one purchaseable. SetPurchaseable stores it and makes the button
 * interactable. While enabled, the button listens for show, add, remove and buy events, and
 * subclasses handle show and buy. An add or remove event makes the button non-interactable. With a
 * controller in use, selecting a button that holds a purchaseable raises a preview event for it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;

public abstract class PurchaseableButton : ButtonUI
{
	
	protected IPurchaseable selected;

	protected abstract void onShowPurchaseable(GameEvents.ShowPurchaseableEvent e);
	protected abstract void onBuyPurchaseable(GameEvents.BuyPurchaseableEvent e);
	
	protected bool isInTeam {
		get {
			// True only when selected is a Character that matches a GameState.Team member by ==.
			return selected is Character && GameState.Team.Where(c => c == (Character)selected).Any();
		}
	}

	protected bool isInSelected {
		get {
			// False whenever PurchaseableScreen.Buying is null; otherwise true only if the list
			// holds selected.
			return PurchaseableScreen.Buying != null && PurchaseableScreen.Buying.Where(c => c == selected).Any();
		}
	}

	public virtual void SetPurchaseable(IPurchaseable details) {
		selected = details;
		Interactable = true;
	}

	/// <summary>
	/// A null character is ignored, so the stored purchaseable and the interactable state stay as
	/// they were.
	/// </summary>
	public void SetCharacter(Character details) {
		if (details != null) {
			SetPurchaseable(details);
		}
	}

	protected override  void OnEnable () {
		base.OnEnable(); 
		GameEvents.Events.instance.AddListener<GameEvents.ShowPurchaseableEvent>(onShowPurchaseable);
		GameEvents.Events.instance.AddListener<GameEvents.AddPurchaseableEvent>(onAddPurchaseable);
		GameEvents.Events.instance.AddListener<GameEvents.RemovePurchaseableEvent>(onRemovePurchaseable);
		GameEvents.Events.instance.AddListener<GameEvents.BuyPurchaseableEvent>(onBuyPurchaseable);
		// Re-enabling makes a button that holds a purchaseable interactable again, even if an add
		// or remove event turned it off earlier.
		Interactable = selected != null;
	}
	
	protected override void OnDisable () {
		base.OnDisable();
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowPurchaseableEvent>(onShowPurchaseable);
		GameEvents.Events.instance.RemoveListener<GameEvents.AddPurchaseableEvent>(onAddPurchaseable);
		GameEvents.Events.instance.RemoveListener<GameEvents.RemovePurchaseableEvent>(onRemovePurchaseable);
		GameEvents.Events.instance.RemoveListener<GameEvents.BuyPurchaseableEvent>(onBuyPurchaseable);
	}

	protected virtual void onAddPurchaseable(GameEvents.AddPurchaseableEvent e) {
		Interactable = false;
	}

	protected virtual void onRemovePurchaseable(GameEvents.RemovePurchaseableEvent e) {
		Interactable = false;
	}

	public override void OnSelect(BaseEventData eventData)
	{
		if (InputConsolidated.IsControllerInUse && selected != null) {
			GameEvents.Events.instance.Raise(new GameEvents.PreviewPurchaseableEvent { Purchaseable = selected } );
		}
		base.OnSelect(eventData);
	}

}
