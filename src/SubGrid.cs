/*
 * Fills a grid of subs, using a locked placeholder for locked subs, then pads the grid with more
 * placeholders. The padding target is the count of all subs that have an unlock level above zero
 * or a rent cost above zero.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SubGrid : ItemGrid {
	[SerializeField] GameObject lockedSubPrefab;

	protected override void Awake() {
		base.Awake();
	}

	void OnDisable() {
		
	}

	public void SetSubs(List<Sub> subs) {
		clearGrid(false);

		foreach(var asset in subs) {
			// Locked subs fall back to the normal item when no locked prefab is assigned.
			if(lockedSubPrefab && asset.Locked) {
				addToGrid(lockedSubPrefab, PoolManager.Object.None);
			} else {
				addToGrid().SendMessage("SetSub", asset);
			}
		}

		// With four such subs and two children after the loop, two placeholders are added; the
		// loop ends only once the parent's child count reaches that target.
		while(parent.childCount < AssetFinder.AllSubs.Count(s=> s.UnlockLevel > 0 || s.CostRent > 0)) {
			addToGrid(lockedSubPrefab, PoolManager.Object.None);
		}
		setScrollSize();
	}
}
