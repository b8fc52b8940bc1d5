/*
 * Fills the grid with one cell per equipment asset, using the locked prefab for assets not yet
 * unlocked whenever that prefab is assigned. Each cell receives its asset through SendMessage. Its
 * button raises ShowDatabaseEquipmentEvent on both click and select, so the asset's details appear
 * either way.
 */
using System;
using System.Collections.Generic;
using GameEvents;
using UnityEngine;

public class EquipmentAssetGrid : ItemGrid
{
	[SerializeField]
	private GameObject lockedPrefab;

	public void SetEquipment(IEnumerable<EquipmentAsset> items)
	{
		clearGrid(false);
		foreach (EquipmentAsset item in items)
		{
			addItem(item);
		}
		setScrollSize();
	}

	private void addItem(EquipmentAsset asset)
	{
		// Null assets are skipped without notice, and so is every asset when the item prefab or
		// the parent is missing.
		if ((UnityEngine.Object)asset != (UnityEngine.Object)null && (bool)gridItemPrefab && (bool)parent)
		{
			GameObject prefab = (GameState.IsEquipmentUnlocked(asset.ID) || !lockedPrefab) ? gridItemPrefab : lockedPrefab;
			GameObject gameObject = addToGrid(prefab, PoolManager.Object.None);
			gameObject.SendMessage("SetDisplayItem", asset);
			ButtonUI componentInChildren = gameObject.GetComponentInChildren<ButtonUI>();
			addButtonClickItem(componentInChildren, asset);
		}
	}

	private void addButtonClickItem(ButtonUI button, EquipmentAsset asset)
	{
		if ((bool)button)
		{
			button.OnClick = (Action)delegate
			{
				Events.instance.Raise(new ShowDatabaseEquipmentEvent
				{
					Asset = asset
				});
			};
			button.OnSelectEvent = (Action)delegate
			{
				Events.instance.Raise(new ShowDatabaseEquipmentEvent
				{
					Asset = asset
				});
			};
		}
	}
}
