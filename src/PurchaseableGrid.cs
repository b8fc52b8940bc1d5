/*
 * Rebuilds the grid from a list of purchaseables and picks a prefab for each one. Fuel rewards get
 * the fuel prefab, equipment gets the equipment prefab, and characters get the default prefab.
 * Rewards first send their inner equipment or character. Each created entry that is active in the
 * hierarchy then receives the purchaseable itself. Null items are skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PurchaseableGrid : ItemGrid
{
	
	[SerializeField]
	private GameObject equipmentButtonPrefab;
	
	[SerializeField]
	private GameObject fuelButtonPrefab;
	
	public void SetPurchaseables(List<IPurchaseable> purchaseables) {
		clearGrid();
		foreach (IPurchaseable p in purchaseables) {
			if (p != null) {
				GameObject selectable = null;
				if (p is MissionReward) {
					MissionReward mr = (MissionReward)p;
					if (mr.Fuel > 0) {
						if (fuelButtonPrefab) {
							selectable = addToGrid(fuelButtonPrefab);
						}
					} else if (mr.Equipment != null && mr.Equipment.Asset != null) {
						selectable = addToGrid(equipmentButtonPrefab);
						selectable.SendMessage("SetEquipment", mr.Equipment);
					} else if (mr.Character != null) {
						selectable = addToGrid();
						selectable.SendMessage("SetCharacter", mr.Character);
					}
				}

				// Fuel rewards without a fuel prefab, and rewards with nothing usable, fall
				// through to the type checks. A purchaseable of neither type logs an error and
				// gets no entry.
				if (selectable == null) {
					if (p is Equipment) {
						selectable = addToGrid(equipmentButtonPrefab);
					} else if (p is Character) {
						selectable = addToGrid();
					} else {
						Debug.LogError("purchaseable is not assigned correctly");
					}
				}
				
				if (selectable && selectable.activeInHierarchy) {
					selectable.SendMessage("SetPurchaseable", p);
				}
			}
		}
		// The scroll size uses the full list count, which includes nulls and skipped items.
		setScrollSize(purchaseables.Count);
	}
	

}
